using System;
using System.Linq;

namespace GalvaTro.Util
{
    public static class VersionHelper
    {
        /// <summary>
        /// Turns a version text such as "V1.2.3.4" or "1.2.3" into a number that orders like the
        /// version: a leading letter prefix is dropped, up to four dotted parts are read (missing
        /// parts count 0) and each takes four decimal places, so 1.2.3.4 is 1000200030004.
        /// Empty or unreadable text gives 0.
        /// </summary>
        public static long VersionToValue(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return 0;
            var text = version.Trim().TrimStart('V', 'v').Trim();
            var parts = text.Split('.');
            long value = 0;
            for (var i = 0; i < 4; i++)
            {
                long part = 0;
                if (i < parts.Length)
                {
                    var digits = new string(parts[i].TakeWhile(char.IsDigit).ToArray());
                    if (digits.Length > 0) part = Math.Min(long.Parse(digits.Length > 4 ? digits.Substring(digits.Length - 4) : digits), 9999);
                }
                value = value * 10000 + part;
            }
            return value;
        }
    }
}
