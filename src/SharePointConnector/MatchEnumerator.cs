/*
 * Steps through a precomputed MatchCollection with its own position. Reset, called by the
 * constructor, rewinds and then moves onto the first match, so the current match is already the
 * first one and HasCurrent tells whether there was any. The first MoveNext then goes to the second
 * match.
 */
using System;
using System.Text.RegularExpressions;

namespace SharePointConnector
{
  internal sealed class MatchEnumerator
  {
    private MatchCollection matches;

    private int position;

    private Match current;

    private int start;

    private int end;

    private int previousEnd;

    private bool hasCurrent;

    private String input = "";

    public MatchEnumerator(String input, MatchCollection matches)
    {
      this.input = input;
      this.matches = matches;
      this.Reset();
    }

    public bool HasCurrent()
    {
      return this.hasCurrent;
    }

    public bool MoveNext()
    {
      bool found = false;

      if (this.matches != null)
      {
        found = this.position < this.matches.Count;

        if (found)
        {
          this.current = this.matches[this.position++];
          // previousEnd keeps where the prior match ended, 0 before the first.
          this.previousEnd = this.end;
          this.start = this.current.Index;
          this.end = this.start + this.current.Length;
        }
        else
        {
          this.current = null;
        }
      }

      return found;
    }

    public bool f()
    {
      return this.HasCurrent();
    }

    public String q(int group)
    {
      return this.GroupValue(group);
    }

    public String GroupValue(int group)
    {
      // Needs a current match; once MoveNext returns false, current is null.
      return this.current.Groups[group].Value;
    }

    public void Reset()
    {
      this.position = 0;
      this.current = null;
      this.start = 0;
      this.end = 0;
      this.previousEnd = 0;
      this.hasCurrent = this.MoveNext();
    }
  }
}
