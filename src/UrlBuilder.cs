using System;
using System.Text;

/// <summary>
/// Builds a URL: Append adds text, AddQueryParameter adds a query parameter (encoded, with "?" or "&amp;"),
/// GetLength is the length and SetLength cuts the text to a length.
/// </summary>
internal class UrlBuilder
{
    private readonly StringBuilder text;

    public UrlBuilder()
    {
        text = new StringBuilder();
    }

    public UrlBuilder(string start)
    {
        text = new StringBuilder(start ?? "");
    }

    public UrlBuilder Append(string s)
    {
        text.Append(s);
        return this;
    }

    public UrlBuilder Append(object value) => Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));

    public void AddQueryParameter(string name, string value)
    {
        text.Append(text.ToString().IndexOf('?') < 0 ? '?' : '&');
        text.Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
    }

    public int GetLength() => text.Length;

    public void SetLength(int length) => text.Length = length;

    /// <summary>Puts the text in place of the characters from start to end (exclusive).</summary>
    public UrlBuilder Replace(int start, int end, string s)
    {
        text.Remove(start, end - start).Insert(start, s);
        return this;
    }

    public int LastIndexOf(string s) => text.ToString().LastIndexOf(s, StringComparison.Ordinal);

    public override string ToString() => text.ToString();
}
