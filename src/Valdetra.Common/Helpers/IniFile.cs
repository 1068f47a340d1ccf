// Reads and writes key=value lines in the [sections] of a plain INI file.
namespace Valdetra.Common.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns the key's value, or "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (IsSection(line))
                {
                    currentSection = SectionName(line);
                }
                else if (IsSameName(currentSection, section) && IsSameName(KeyName(line), key))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets the key's value, adding the key, the section or the file when missing.
        /// </summary>
        public void Write(string key, string value, string section)
        {
            var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            string newLine = key + "=" + value;

            string currentSection = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (IsSection(line))
                {
                    currentSection = SectionName(line);
                }

                if (!IsSameName(currentSection, section))
                {
                    continue;
                }

                if (IsSameName(KeyName(line), key))
                {
                    lines[i] = newLine;
                    File.WriteAllLines(path, lines);
                    return;
                }

                if (line.Length > 0)
                {
                    sectionEnd = i;
                }
            }

            if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd + 1, newLine);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(newLine);
            }

            File.WriteAllLines(path, lines);
        }

        private static bool IsSection(string line)
        {
            return line.StartsWith("[") && line.EndsWith("]");
        }

        private static string SectionName(string line)
        {
            return line.Substring(1, line.Length - 2).Trim();
        }

        private static string KeyName(string line)
        {
            int index = line.IndexOf('=');
            return index < 0 ? null : line.Substring(0, index).Trim();
        }

        private static bool IsSameName(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
