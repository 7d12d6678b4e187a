/*
 * Reads and writes INI-style key=value entries by loading the whole file as lines in the system
 * default encoding. Section and key names are trimmed and compared case-insensitively.
 * GetIniKeyValue and WriteIniKey use the static FilePath, so it must be set before they are
 * called; the ByPath pair takes the path directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TorlaTo
{
    /// <summary>
    /// ini配置文件读写
    /// </summary>
    public class IniUtility
    {
        /// <summary>
        /// Shared by every caller in the process, so the last assignment wins. A relative name
        /// resolves against the current directory.
        /// </summary>
        public static string FilePath = "";

        public static string GetIniKeyValue(string section, string key)
        {
            // Missing keys come back as "", and values are capped at 1023 characters.
            return GetIniKeyValueByPath(section, key, "", 1024, FilePath);
        }

        public static void WriteIniKey(string section, string key, string value)
        {
            WriteIniKeyByPath(section, key, value, FilePath);
        }

        public static string GetIniKeyValueByPath(string section, string key, string defaultValue, int size, string path)
        {
            string value = defaultValue;
            // Stays null until the first [section] header, so lines before any header never match.
            string current = null;
            if (File.Exists(path))
            {
                foreach (string raw in File.ReadAllLines(path, Encoding.Default))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (current != null && current.ToLower() == section.ToLower() && line.Contains("="))
                    {
                        if (line.Substring(0, line.IndexOf('=')).Trim().ToLower() == key.ToLower())
                        {
                            // The value is everything after the first '=', so for key a the line
                            // "a=b=c" gives "b=c". The first match stops the scan.
                            value = line.Substring(line.IndexOf('=') + 1).Trim();
                            break;
                        }
                    }
                }
            }
            // A value of size characters or more is cut to size-1: with size 4, "abcd" gives
            // "abc".
            return value.Length < size ? value : value.Substring(0, size - 1);
        }

        public static void WriteIniKeyByPath(string section, string key, string value, string path)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            // sectionAt holds the header line of the first matching section. end is where a new
            // key goes: the next header after that section, or the end of the file.
            int sectionAt = -1;
            int end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Reaching another header after the matched section ends the search without
                    // finding the key.
                    if (sectionAt >= 0)
                    {
                        end = i;
                        break;
                    }
                    if (line.Substring(1, line.Length - 2).Trim().ToLower() == section.ToLower())
                    {
                        sectionAt = i;
                    }
                }
                else if (sectionAt >= 0 && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim().ToLower() == key.ToLower())
                {
                    // The existing line is replaced by key=value, without its original spacing,
                    // and the file is written at once.
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines, Encoding.Default);
                    return;
                }
            }
            // If the section is missing, its header is appended at the end of the file and the key
            // goes directly after it.
            if (sectionAt < 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            // Inserting before the next header keeps the key inside its section: [A], x=1, [B]
            // plus key y in A gives [A], x=1, y=2, [B].
            lines.Insert(end, key + "=" + value);
            File.WriteAllLines(path, lines, Encoding.Default);
        }
    }
}
