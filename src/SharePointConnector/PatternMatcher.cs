/*
 * Holds a regex pattern and options built from bit flags, and runs the static Regex methods on
 * each input.
 */
using System;
using System.Text.RegularExpressions;

namespace SharePointConnector
{
  internal sealed class PatternMatcher
  {
    public PatternMatcher(String pattern) : this(pattern, 0)
    {
    }

    private RegexOptions options = RegexOptions.None;

    private String pattern = "";

    public PatternMatcher(String pattern, int flags)
    {
      // Bit 1 gives Singleline, and only when bit 1 is clear does bit 2 give Multiline. Bit 4 adds
      // IgnoreCase and CultureInvariant is always set, so flags 7 yield Singleline, IgnoreCase and
      // CultureInvariant.
      if ((flags & 1) == 1)
      {
        this.options |= RegexOptions.Singleline;
      }
      else if ((flags & 2) == 2)
      {
        this.options |= RegexOptions.Multiline;
      }
      if ((flags & 4) == 4)
      {
        this.options |= RegexOptions.IgnoreCase;
      }
      this.options |= RegexOptions.CultureInvariant;
      this.pattern = pattern;
    }

    public MatchEnumerator Match(String input)
    {
      return new MatchEnumerator(input, Regex.Matches(input, this.pattern, this.options));
    }

    /// <summary>
    /// Whether the pattern occurs in the input.
    /// </summary>
    public bool jSE(String input)
    {
      return Regex.IsMatch(input, this.pattern, this.options);
    }

    public MatchEnumerator jSF(String input)
    {
      return this.Match(input);
    }
  }
}
