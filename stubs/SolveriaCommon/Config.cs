// Stands in for the add-in core's native config (Config_*): one process-wide ini file with sections. Keys are
// looked up in every section, case-insensitively; "lang" is also read as [Settings] Language (the key the updater
// reads from the same config.ini), and written as Language. Missing keys give "". Setting a key writes the ini back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal class IniConfig
		{
			public string Path = "";
			public readonly List<string> Lines = new List<string>();

			public void Load(string path)
			{
				lock (this)
				{
					Path = path ?? "";
					Lines.Clear();
					if (Path.Length > 0 && File.Exists(Path))
						Lines.AddRange(File.ReadAllLines(Path, Encoding.UTF8));
				}
			}

			// Index of the line holding the key, or -1.
			int Find(string key)
			{
				for (int i = 0; i < Lines.Count; i++)
				{
					string l = Lines[i].Trim();
					int eq = l.IndexOf('=');
					if (eq > 0 && !l.StartsWith(";") && !l.StartsWith("#") && string.Equals(l.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
						return i;
				}
				return -1;
			}

			public string Get(string key)
			{
				lock (this)
				{
					int i = Find(key);
					if (i < 0 && string.Equals(key, "lang", StringComparison.OrdinalIgnoreCase))
						i = Find("Language");
					if (i < 0)
						return "";
					string l = Lines[i];
					return l.Substring(l.IndexOf('=') + 1).Trim();
				}
			}

			public bool Set(string key, string value)
			{
				lock (this)
				{
					int i = Find(key);
					if (i < 0 && string.Equals(key, "lang", StringComparison.OrdinalIgnoreCase))
						i = Find("Language");
					if (i >= 0)
						Lines[i] = Lines[i].Substring(0, Lines[i].IndexOf('=') + 1) + value;
					else
					{
						int s = Lines.FindIndex(l => l.Trim().Equals("[Settings]", StringComparison.OrdinalIgnoreCase));
						if (s < 0)
						{
							Lines.Add("[Settings]");
							s = Lines.Count - 1;
						}
						Lines.Insert(s + 1, (string.Equals(key, "lang", StringComparison.OrdinalIgnoreCase) ? "Language" : key) + "=" + value);
					}
					if (Path.Length == 0)
						return true;
					try
					{
						File.WriteAllLines(Path, Lines, new UTF8Encoding(false));
						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}
			}
		}

		internal static readonly IniConfig s_config = new IniConfig();
		static readonly string[] s_settingSlots = { "IFCFBFile", "TexturesDir", "ObjectsDir", "ProgramDataSolveRiaPath", "UserDataDir", "CEFBinaryPath", "DLLPath", "LocalizationDirPath" };

		// CodeBase, not Location: a shadow-copied assembly still finds the files beside the original.
		internal static string AssemblyDir => System.IO.Path.GetDirectoryName(new Uri(typeof(SolveriaCommon).Assembly.CodeBase).LocalPath);

		public static void Config_Initialize(string iniFile)
		{
			s_config.Load(iniFile);
		}

		/// <summary>A new config object reads the ini file again (App.ReloadLocalization reads a changed lang through one).</summary>
		public static IntPtr Config_Create()
		{
			s_config.Load(s_config.Path);
			return NewHandle(s_config);
		}

		public static void Config_Delete(IntPtr config) => FreeHandle(config);

		public static string Config_GetSetting(IntPtr config, int slot) => Setting(Deref<IniConfig>(config), slot);

		internal static string Setting(IniConfig c, int slot)
		{
			if (slot < 0 || slot >= s_settingSlots.Length)
				return "";
			string v = c.Get(s_settingSlots[slot]);
			if (v.Length == 0 && slot == 6)
				v = AssemblyDir;
			if (v.Length == 0 && slot == 7)
				v = System.IO.Path.Combine(AssemblyDir, "Localization");
			return v;
		}

		public static string Config_GetProperty(IntPtr config, string name) => Deref<IniConfig>(config).Get(name);

		public static bool Config_GetBoolProperty(IntPtr config, string name, bool defaultValue)
		{
			switch (Deref<IniConfig>(config).Get(name).ToLowerInvariant())
			{
				case "1": case "true": case "yes": case "on": return true;
				case "0": case "false": case "no": case "off": return false;
				default: return defaultValue;
			}
		}

		public static bool Config_SetProperty(IntPtr config, string name, string value) => Deref<IniConfig>(config).Set(name, value);
	}
}
