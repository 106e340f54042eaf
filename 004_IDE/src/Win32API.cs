using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IDE
{
    /// <summary>
    /// Windows calls the IDE uses. The INI reader is managed so old-format projects open on any OS.
    /// </summary>
    public static class Win32API
    {
        public const int SHCNE_ASSOCCHANGED = 0x08000000;

        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Reads key of [section] (names ignore case, first match wins, surrounding quotes are
        /// dropped) into retVal, cut to size-1 characters; def when the file or key is missing.
        /// Returns the number of characters copied.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            string value = def ?? "";
            if (File.Exists(filePath))
            {
                string curSection = null;
                foreach (string raw in File.ReadAllLines(filePath, Encoding.Default))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        curSection = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(curSection, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = line.Substring(eq + 1).Trim();
                        if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        {
                            value = value.Substring(1, value.Length - 2);
                        }
                        break;
                    }
                }
            }
            if (value.Length > size - 1)
            {
                value = value.Substring(0, Math.Max(0, size - 1));
            }
            retVal.Length = 0;
            retVal.Append(value);
            return value.Length;
        }
    }
}
