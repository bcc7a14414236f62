using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Configuration
{
    /// <summary>An INI file of [section] and key=value lines; keys and sections match without case, as Windows does.</summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>The value of the key, or "" when the file, section or key is missing.</summary>
        public string ReadValue(string section, string key)
        {
            if (!File.Exists(_path))
                return string.Empty;
            var inSection = false;
            foreach (var raw in File.ReadAllLines(_path))
            {
                var line = raw.Trim();
                if (line.StartsWith("["))
                    inSection = IsSection(line, section);
                else if (inSection && IsKey(line, key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }

        public void WriteValue(string section, string key, string value)
        {
            var lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            var entry = key + "=" + value;
            var inSection = false;
            var insertAt = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    inSection = IsSection(line, section);
                    if (inSection)
                        insertAt = i + 1;
                }
                else if (inSection && IsKey(line, key))
                {
                    lines[i] = entry;
                    File.WriteAllLines(_path, lines);
                    return;
                }
                else if (inSection && line.Length > 0)
                    insertAt = i + 1;
            }
            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
                lines.Insert(insertAt, entry);
            File.WriteAllLines(_path, lines);
        }

        private static bool IsSection(string line, string section)
        {
            return string.Equals(line.Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string line, string key)
        {
            var eq = line.IndexOf('=');
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
