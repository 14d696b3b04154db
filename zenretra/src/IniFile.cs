using System;
using System.Collections.Generic;
using System.IO;

namespace zenretra
{
    /// <summary>
    /// Reads an ini file: [Section] headers and key=value lines, keys and sections without regard
    /// to case.
    /// </summary>
    class IniFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith(";"))
                {
                    values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public bool KeyExists(string key, string section)
        {
            return values.ContainsKey(section + "\n" + key);
        }

        public string Read(string key, string section)
        {
            string value;
            return values.TryGetValue(section + "\n" + key, out value) ? value : "";
        }
    }
}
