using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BririDor.Hardware.Windows
{
    internal static class Text
    {
        /// <summary>
        /// Filler strings that OEM firmware leaves in the SMBIOS fields instead of a real name.
        /// </summary>
        private static readonly HashSet<string> Placeholders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "To be filled by O.E.M.", "Default string", "System manufacturer", "System Product Name",
            "Not Specified", "None", "O.E.M.", "Not Applicable",
        };

        /// <summary>
        /// Whitespace runs become one space; a blank result is null.
        /// </summary>
        public static string Collapse(string s)
        {
            if (s == null) return null;
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return s.Length == 0 ? null : s;
        }

        public static string NullIfPlaceholder(string s)
        {
            s = Collapse(s);
            return s != null && Placeholders.Contains(s) ? null : s;
        }
    }
}
