/*
 * Stores a regular expression pattern with RegexOptions built from flag bits; a() runs
 * Regex.Matches over an input with those options and wraps the input and the matches in an IyQ.
 */
using System.Text.RegularExpressions;

namespace rxo220k
{
    internal sealed class IyC
    {
        private RegexOptions options;

        private string pattern = "";

        public IyC(string re)
            : this(re, 0)
        {
        }

        public IyC(string re, int eFlags)
        {
            options = RegexOptions.None;
            // Bit 1 (Singleline) takes precedence over bit 2 (Multiline), so eFlags 3 yields only
            // Singleline.
            if ((eFlags & 1) == 1)
            {
                options |= RegexOptions.Singleline;
            }
            else if ((eFlags & 2) == 2)
            {
                options |= RegexOptions.Multiline;
            }

            if ((eFlags & 4) == 4)
            {
                options |= RegexOptions.IgnoreCase;
            }

            options |= RegexOptions.CultureInvariant;

            pattern = re;
        }

        public IyQ a(string input)
        {
            return new IyQ(input, Regex.Matches(input, pattern, options));
        }
    }
}
