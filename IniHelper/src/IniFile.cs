using System;
using System.Collections.Generic;
using System.IO;

namespace IniHelper
{
    /// <summary>
    /// Reads and writes values of an INI text file ("[section]" lines followed by "key=value"
    /// lines). Section and key names are compared without regard to case.
    /// </summary>
    public class IniFile
    {
        private string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns the value of key in section, or "" when the file, the section or the key is
        /// missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(_path))
            {
                return "";
            }
            string current = null;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (current != null && String.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int pos = line.IndexOf('=');
                    if (pos > 0 && String.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(pos + 1).Trim();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Sets key in section to value, adding the key, the section or the file where missing.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            int sectionLine = -1;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (sectionLine >= 0)
                    {
                        break;
                    }
                    if (String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionLine = i;
                        insertAt = i + 1;
                    }
                }
                else if (sectionLine >= 0)
                {
                    int pos = line.IndexOf('=');
                    if (pos > 0 && String.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(_path, lines);
                        return;
                    }
                    if (line.Length > 0)
                    {
                        insertAt = i + 1;
                    }
                }
            }
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(_path, lines);
        }
    }
}
