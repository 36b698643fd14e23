/*
 * Interns substrings of a StringBuilder in a chained hash table, so a repeated character range
 * returns the same string object without building a new one. Intern hashes the range with a
 * per-pool seed and looks in bucket hash & mask. Only when no entry there has the same hash and
 * characters does Add create the string and push it onto that bucket's chain. Grow doubles the
 * table as entries accumulate.
 */
using System;
using System.Text;

namespace SharePointConnector
{
  internal class StringPool2
  {
    private PoolEntry[] buckets;

    private int count;

    /// <summary>
    /// Table size minus one. The size stays a power of two, so hash &amp; mask is a valid bucket
    /// index even for a negative hash.
    /// </summary>
    private int mask;

    private int seed;

    public StringPool2()
    {
      this.mask = 31;
      this.buckets = new StringPool2.PoolEntry[this.mask + 1];
      this.seed = (int)ArrayUtil.jEF();
    }

    public String Intern(StringBuilder buffer, int start, int end)
    {
      int length = end - start;

      if (length <= 0)
      {
        return "";
      }

      int hash = this.seed + length;
      hash += buffer[start] ^ hash << 7;

      for (var index = start + 1; index < end; index++)
      {
        hash += buffer[index] ^ hash << 7;
      }

      hash -= hash >> 17;
      hash -= hash >> 11;
      hash -= hash >> 5;

      for (var entry = this.buckets[hash & this.mask]; entry != null; entry = entry.Next)
      {
        if (entry.Hash == hash && MatchesAt(entry.Text, buffer, start, end))
        {
          return entry.Text;
        }
      }

      return this.Add(buffer.ToString(start, length), hash);
    }

    private string Add(String text, int hash)
    {
      int bucket = hash & this.mask;
      StringPool2.PoolEntry entry = new StringPool2.PoolEntry(text, hash, this.buckets[bucket]);
      this.buckets[bucket] = entry;

      // count++ compares the old count: adding the 32nd entry to 32 buckets sees 31 == mask and
      // grows to 64 buckets, mask 63.
      if (count++ == this.mask)
      {
        this.Grow();
      }

      return text;
    }

    private void Grow()
    {
      int newMask = (this.mask << 1) + 1;
      StringPool2.PoolEntry[] newBuckets = new StringPool2.PoolEntry[newMask + 1];

      foreach (var head in this.buckets)
      {
        var entry = head;

        while (entry != null)
        {
          // Stored hashes are reused, so no text is hashed again.
          int bucket = entry.Hash & newMask;
          StringPool2.PoolEntry next = entry.Next;
          entry.Next = newBuckets[bucket];
          newBuckets[bucket] = entry;
          entry = next;
        }
      }

      this.buckets = newBuckets;
      this.mask = newMask;
    }

    public static bool MatchesAt(String text, StringBuilder buffer, int start, int end)
    {
      int length = end - start;

      if (length != text.Length)
      {
        return false;
      }

      for (int index = 0; index < length; index++)
      {
        if (text[index] != buffer[start + index])
        {
          return false;
        }
      }

      return true;
    }

    private sealed class PoolEntry
    {
      public String Text;

      public int Hash;

      public PoolEntry Next;

      public PoolEntry(String text, int hash, StringPool2.PoolEntry next)
      {
        this.Text = text;
        this.Hash = hash;
        this.Next = next;
      }
    }
  }
}
