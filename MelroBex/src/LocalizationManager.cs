/*
 * Static front end to the native localization store: strings are fetched by numeric or text code,
 * and languages are returned as LanguageInfo objects. Each single-language lookup fills a fresh
 * native LangInfo record by reference and copies it into an immutable LanguageInfo through
 * ToLanguageInfo. GetLanguagesList asks for a count and reads each index in turn.
 */
using System.Text.RegularExpressions;

namespace MelroBex
{
	public class LocalizationManager
	{
		public class LanguageInfo
		{
			public readonly string iShortCode;
			public readonly string iFullCode;
			public readonly string iDisplayName;
			public readonly int iWindowsId;
			public readonly string iOSXId;

			public LanguageInfo(string aShortCode, string aFullCode, string aDisplayName, int aWindowsId, string aOSXId)
			{
				iShortCode = aShortCode;
				iFullCode = aFullCode;
				iDisplayName = aDisplayName;
				iWindowsId = aWindowsId;
				iOSXId = aOSXId;
			}

			/// <summary>
			/// Short code "en" with display name "English" gives "en(English)".
			/// </summary>
			public override string ToString()
			{
				return iShortCode + "(" + iDisplayName + ")";
			}
		};

		public static string GetString(int aCode) => SolveriaCommon.LocalizationManager_Get(aCode);

		/// <summary>
		/// Placeholders are filled before line breaks are normalized, so line breaks inside
		/// inserted values are converted too. For the text "Total: {0}\nDone" with the value 3 and
		/// newlineCharacter ' ', the result is "Total: 3 Done".
		/// </summary>
		public static string GetString(string code, char newlineCharacter = '\n', params object[] values)
		{
			string localized = SolveriaCommon.LocalizationManager_GetCode(code);

			// Replace format values with their specified values
			for (int i = 0; i < values.Length; i++)
			{
				localized = localized.Replace("{" + i + "}", values[i].ToString());
			}

			// Replace all newlines with provided newline character
			Regex newlineRegex = new Regex(@"(\r\n|\r|\n|\\r|\\n)");
			localized = newlineRegex.Replace(localized, new string(newlineCharacter, 1));

			return localized;
		}

		public static void ReloadLocalizations(bool aOnlyWhenLanguageChanged)
		{
			SolveriaCommon.LocalizationManager_ReloadLocalizations(aOnlyWhenLanguageChanged);
		}

		public static LanguageInfo GetLang(string aIdentificator = null)
		{
			SolveriaCommon.LangInfo langInfo = new SolveriaCommon.LangInfo();
			SolveriaCommon.LocalizationManager_GetLang(ref langInfo, aIdentificator);
			return ToLanguageInfo(langInfo);
		}

		public static LanguageInfo GetLangFromWindows(int aWindowsLangCode)
		{
			SolveriaCommon.LangInfo langInfo = new SolveriaCommon.LangInfo();
			SolveriaCommon.LocalizationManager_GetLangFromWindows(ref langInfo, aWindowsLangCode);
			return ToLanguageInfo(langInfo);
		}

		public static LanguageInfo GetLangFromOSX(string aOSXId)
		{
			SolveriaCommon.LangInfo langInfo = new SolveriaCommon.LangInfo();
			SolveriaCommon.LocalizationManager_GetLangFromOSX(ref langInfo, aOSXId);
			return ToLanguageInfo(langInfo);
		}

		public static LanguageInfo[] GetLanguagesList()
		{
			var langInfo = new SolveriaCommon.LangInfo()
			{
				iShortCode = "de",
				iWindowsId = 12345,
				iFullCode = "deDe",
				iOSXId = "osx",
				iDisplayName = "Deutchland"
			};
			// The same LangInfo is reused for every index; an index that native code reports as
			// unavailable aborts the whole list with ArgumentException.
			int size = SolveriaCommon.LocalizationManager_GetLanguagesCount();
			var res = new LanguageInfo[size];
			for (int i = 0; i < size; ++i)
			{
				bool available = SolveriaCommon.LocalizationManager_GetLanguage(ref langInfo, i);
				if (!available)
				{
					throw new System.ArgumentException("Language is not available");
				}
				res[i] = ToLanguageInfo(langInfo);
			}
			return res;
		}

		static LanguageInfo ToLanguageInfo(SolveriaCommon.LangInfo aSource)
		{
			return new LanguageInfo(
				aSource.iShortCode, aSource.iFullCode,
				aSource.iDisplayName, aSource.iWindowsId,
				aSource.iOSXId);
		}
	}

}
