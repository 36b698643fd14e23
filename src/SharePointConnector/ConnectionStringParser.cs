using System.Text;

namespace SharePointConnector {
  /// <summary>
  /// Reads the pairs of a connection string one by one: pairs are separated by ';', a value may
  /// be quoted with " or ' (a doubled quote stands for itself), and a name without '=' has a null
  /// value.
  /// </summary>
  internal class ConnectionStringParser {
    private readonly string text;
    private int position;

    public ConnectionStringParser(string text) { this.text = text ?? ""; }

    /// <summary>The next pair, or null at the end.</summary>
    public ConnectionStringPair Next() {
      while (position < text.Length && (text[position] == ';' || char.IsWhiteSpace(text[position]))) position++;
      if (position >= text.Length) return null;
      int start = position;
      while (position < text.Length && text[position] != '=' && text[position] != ';') position++;
      string name = text.Substring(start, position - start).Trim();
      if (position >= text.Length || text[position] == ';') return new ConnectionStringPair(name, null);
      position++;
      while (position < text.Length && text[position] == ' ') position++;
      StringBuilder value = new StringBuilder();
      if (position < text.Length && (text[position] == '"' || text[position] == '\'')) {
        char quote = text[position++];
        while (position < text.Length) {
          char ch = text[position++];
          if (ch == quote) {
            if (position < text.Length && text[position] == quote) { value.Append(quote); position++; continue; }
            break;
          }
          value.Append(ch);
        }
        while (position < text.Length && text[position] != ';') position++;
        return new ConnectionStringPair(name, value.ToString());
      }
      start = position;
      while (position < text.Length && text[position] != ';') position++;
      return new ConnectionStringPair(name, text.Substring(start, position - start).Trim());
    }
    public ConnectionStringPair y() { return Next(); }
  }
}
