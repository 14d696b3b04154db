// Stands in for the add-in core's native localization manager (LocalizationManager_*): string tables read from
// "<code>.txt" files in the localization folder (Config LocalizationDirPath), one "Code=Text" line per string,
// "#" starts a comment. The current language is config.ini "lang" (empty means "cs"); codes missing from its
// table come from the English table, and codes missing there come back as the code itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		// short code, culture name, Windows LCID
		static readonly string[][] s_languages =
		{
			new[] { "cs", "cs-CZ", "1029" }, new[] { "en", "en-GB", "2057" }, new[] { "de", "de-DE", "1031" },
			new[] { "sl", "sl-SI", "1060" }, new[] { "hr", "hr-HR", "1050" }, new[] { "fr", "fr-FR", "1036" },
			new[] { "es", "es-ES", "3082" }, new[] { "pl", "pl-PL", "1045" },
		};

		static readonly object s_locLock = new object();
		static Dictionary<string, string> s_table;
		static string s_tableLang;

		static string CurrentLang()
		{
			string lang = s_config.Get("lang");
			return lang.Length == 0 ? "cs" : lang;
		}

		static Dictionary<string, string> ReadTable(string dir, string lang, Dictionary<string, string> into)
		{
			string file = Path.Combine(dir, lang + ".txt");
			if (!File.Exists(file))
				return into;
			foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
			{
				int eq = line.IndexOf('=');
				if (line.TrimStart().StartsWith("#") || eq <= 0)
					continue;
				into[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
			}
			return into;
		}

		static Dictionary<string, string> Table()
		{
			lock (s_locLock)
			{
				if (s_table == null)
				{
					string dir = Setting(s_config, 7);
					s_tableLang = CurrentLang();
					s_table = ReadTable(dir, s_tableLang, ReadTable(dir, "en", new Dictionary<string, string>()));
				}
				return s_table;
			}
		}

		public static string LocalizationManager_GetCode(string code)
		{
			string text;
			return code != null && Table().TryGetValue(code, out text) ? text : (code ?? "");
		}

		public static string LocalizationManager_Get(int code) => LocalizationManager_GetCode(code.ToString(CultureInfo.InvariantCulture));

		public static void LocalizationManager_ReloadLocalizations(bool onlyWhenLanguageChanged)
		{
			lock (s_locLock)
			{
				s_config.Load(s_config.Path);
				if (!onlyWhenLanguageChanged || s_tableLang != CurrentLang())
					s_table = null;
			}
		}

		static void Fill(ref LangInfo info, string[] lang)
		{
			lang = lang ?? s_languages[1];
			info.iShortCode = lang[0];
			info.iFullCode = lang[1];
			info.iWindowsId = int.Parse(lang[2]);
			info.iOSXId = lang[0];
			try { info.iDisplayName = CultureInfo.GetCultureInfo(lang[1]).NativeName; }
			catch (CultureNotFoundException) { info.iDisplayName = lang[1]; }
		}

		public static void LocalizationManager_GetLang(ref LangInfo info, string identificator)
		{
			string id = identificator ?? CurrentLang();
			Fill(ref info, s_languages.FirstOrDefault(l => string.Equals(l[0], id, StringComparison.OrdinalIgnoreCase) || string.Equals(l[1], id, StringComparison.OrdinalIgnoreCase)));
		}

		public static void LocalizationManager_GetLangFromWindows(ref LangInfo info, int lcid)
		{
			Fill(ref info, s_languages.FirstOrDefault(l => l[2] == lcid.ToString(CultureInfo.InvariantCulture)));
		}

		public static void LocalizationManager_GetLangFromOSX(ref LangInfo info, string osxId)
		{
			LocalizationManager_GetLang(ref info, osxId ?? "");
		}

		public static int LocalizationManager_GetLanguagesCount() => s_languages.Length;

		public static bool LocalizationManager_GetLanguage(ref LangInfo info, int index)
		{
			if (index < 0 || index >= s_languages.Length)
				return false;
			Fill(ref info, s_languages[index]);
			return true;
		}
	}
}
