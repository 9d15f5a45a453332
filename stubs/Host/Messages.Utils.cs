// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System;
using System.Text;

namespace ZALRELIN.Device.Base
{
    public static partial class StringUtils
    {
        /// <summary>Equal strings, with null and empty taken as the same.</summary>
        public static bool EqualsIgnoreNull(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty);
        }

        /// <summary>Same length and the same strings in the same order (null arrays equal only each other).</summary>
        public static bool StringArrayEquals(string[] a, string[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!string.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }
    }
}

namespace ZALRELIN.Common
{
    public static partial class PhoneNumberUtils
    {
        const int MinMatch = 7;

        /// <summary>
        /// Whether two phone numbers are the same number written differently. Separators are
        /// ignored. Loosely, the last seven digits must match; strictly, the shorter number must
        /// be the end of the longer one, and what is left over may only be a country code (up to
        /// three digits after "+" or "00") or a trunk "0".
        /// </summary>
        public static bool compare(string a, string b, bool useStrictComparison)
        {
            string da = Digits(a);
            string db = Digits(b);
            if (da.Length == 0 || db.Length == 0)
                return da.Length == 0 && db.Length == 0 && string.Equals(a ?? string.Empty, b ?? string.Empty);
            if (da == db)
                return true;
            if (!useStrictComparison)
            {
                if (da.Length < MinMatch || db.Length < MinMatch)
                    return false;
                return da.Substring(da.Length - MinMatch) == db.Substring(db.Length - MinMatch);
            }
            string longer = da.Length >= db.Length ? da : db;
            string shorter = da.Length >= db.Length ? db : da;
            string longerRaw = da.Length >= db.Length ? a : b;
            string shorterRaw = da.Length >= db.Length ? b : a;
            // A national number "0151..." against "+49151...": drop the trunk 0.
            if (shorter.StartsWith("0") && !shorterRaw.TrimStart().StartsWith("+"))
                shorter = shorter.Substring(1);
            if (shorter.Length < MinMatch || !longer.EndsWith(shorter))
                return false;
            string prefix = longer.Substring(0, longer.Length - shorter.Length);
            if (prefix.Length == 0)
                return true;
            bool international = longerRaw.TrimStart().StartsWith("+");
            if (!international && prefix.StartsWith("00"))
            {
                prefix = prefix.Substring(2);
                international = true;
            }
            return international ? prefix.Length <= 3 : prefix == "0";
        }

        static string Digits(string number)
        {
            StringBuilder sb = new StringBuilder();
            if (number != null)
            {
                foreach (char c in number)
                {
                    if (c >= '0' && c <= '9')
                        sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
