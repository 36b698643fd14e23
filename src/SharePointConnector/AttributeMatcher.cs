using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SharePointConnector {
  /// <summary>
  /// String, name and file helpers shared by the engine (also called StringUtil by some callers).
  /// </summary>
  internal static class AttributeMatcher {
    // ---- null / empty tests
    public static bool IsNullOrEmpty(string s) { return s == null || s.Length == 0; }
    public static bool NT(string s) { return IsNullOrEmpty(s); }
    public static bool Z(string path) { return !IsNullOrEmpty(path) && File.Exists(path); }
    public static bool IsDirectory(string path) { return !IsNullOrEmpty(path) && Directory.Exists(path); }
    public static bool IsQuestionMark(string s) { return "?".Equals(s); }
    /// <summary>True for a value that is set and not false ("false", "0"): a flag that is on, a path that was found.</summary>
    public static bool IsTrue(string s) { return !IsNullOrEmpty(s) && !EqualsIgnoreCase(s.Trim(), "false") && s.Trim() != "0"; }
    public static bool IsHidden(string name) { return !IsNullOrEmpty(name) && name.StartsWith("_"); }
    public static bool fI(string s) { double d; return !IsNullOrEmpty(s) && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d); }
    public static bool Nh(char c) { return char.IsLetter(c); }

    // ---- comparisons
    public static bool EqualsIgnoreCase(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    public static bool AreEqual(string a, string b) { return EqualsIgnoreCase(a, b); }
    public static bool gJ(string a, string b) { return string.Equals(a, b, StringComparison.Ordinal); }
    public static bool gX(string a, string b) { return gJ(a, b); }
    public static int NU(string a, string b) { return string.CompareOrdinal(a, b); }
    public static bool IC(string a, string b, bool ignoreCase) { return string.Equals(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal); }
    /// <summary>A LIKE match: '%' in pattern stands for any run of characters, the rest is literal.</summary>
    public static bool Jq(string pattern, string text, bool ignoreCase) {
      if (pattern == null || text == null) return false;
      string re = "^" + Regex.Escape(pattern).Replace("%", ".*") + "$";
      return Regex.IsMatch(text, re, (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None) | RegexOptions.Singleline);
    }
    public static bool yR(string pattern, string path) { return Jq(pattern, path, false); }
    /// <summary>A wildcard match: '*' any run of characters, '?' one character, ignoring case.</summary>
    public static bool yI(string pattern, string text) {
      if (pattern == null || text == null) return false;
      string re = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
      return Regex.IsMatch(text, re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
    public static bool fh(string s) { return s != null && (s.IndexOf('*') >= 0 || s.IndexOf('?') >= 0); }
    public static bool Ia(string s, string part, bool ignoreCase) {
      if (s == null || part == null) return false;
      return s.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
    }
    public static bool StartsWith(string s, string prefix, bool ignoreCase) {
      return s != null && prefix != null && s.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }
    public static bool EndsWith(string s, string suffix, bool ignoreCase) {
      return s != null && suffix != null && s.EndsWith(suffix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }
    public static bool IL(string s, string suffix, bool ignoreCase) { return EndsWith(s, suffix, ignoreCase); }
    public static bool EndsWithAny(string[] suffixes, string s) {
      foreach (string x in suffixes) if (EndsWith(s, x, true)) return true;
      return false;
    }
    public static bool Iw(string[] values, string s, bool ignoreCase) {
      if (values == null) return false;
      foreach (string v in values) if (IC(v, s, ignoreCase)) return true;
      return false;
    }
    public static bool gc(string[] values, string s) { return Iw(values, s, true); }

    // ---- defaults and conversions
    public static string Coalesce(string a, string b) { return IsNullOrEmpty(a) ? b : a; }
    public static bool ParseBool(string s, bool def) { return ToBoolean(s, def); }
    public static bool ToBool(string s, bool def) { return ToBoolean(s, def); }
    public static bool ToBoolean(string s, bool def) {
      if (IsNullOrEmpty(s)) return def;
      s = s.Trim();
      if (EqualsIgnoreCase(s, "true") || EqualsIgnoreCase(s, "yes") || s == "1" || EqualsIgnoreCase(s, "on")) return true;
      if (EqualsIgnoreCase(s, "false") || EqualsIgnoreCase(s, "no") || s == "0" || EqualsIgnoreCase(s, "off")) return false;
      return def;
    }
    public static int ParseInt(string s, int def) {
      int v;
      return !IsNullOrEmpty(s) && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
    }
    public static int NJ(string s) { return int.Parse(s.Trim(), CultureInfo.InvariantCulture); }
    public static long yg(string s) {
      s = s.Trim();
      if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
      return long.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }
    public static string DR(long v) { return v.ToString(CultureInfo.InvariantCulture); }
    public static string Df(object o) { return o == null ? "" : Convert.ToString(o, CultureInfo.InvariantCulture); }
    public static string Dy(bool b) { return b.ToString(); }
    public static string BoolToString(bool b) { return b.ToString(); }
    public static string ToLower(string s) { return s == null ? null : s.ToLowerInvariant(); }
    public static string ToLower(bool b) { return b ? "true" : "false"; }

    // ---- property-name keys: names are kept case-insensitively as their lower-case form
    public static string ToLookupKey(string name) { return ToLower(name); }
    public static string ToEntryName(string name) { return ToLower(name); }
    public static string ToKey(string name) { return ToLower(name); }
    public static string ToName(string name) { return ToLower(name); }
    public static string DA(string name) { return ToLower(name); }
    public static string DN(string name) { return ToLower(name); }
    public static string NormalizeName(string name) { return name == null ? null : ToLower(name.Trim()); }
    public static string NormalizePropertyName(string name) { return NormalizeName(name); }
    public static string Normalize(string name) { return NormalizeName(name); }
    public static string Quote(string s) { return "\"" + s + "\""; }
    public static string[] DA(string s, char separator) { return s == null ? new string[0] : s.Split(separator); }

    // ---- trimming / escaping
    public static string Trim(string s) { return s == null ? null : s.Trim(); }
    public static string JS(char[] chars, int start, int length) { return new string(chars, start, length); }
    public static string JS(byte[] bytes, int start, int length) { return Encoding.UTF8.GetString(bytes, start, length); }
    /// <summary>URL-encodes a query value.</summary>
    public static string DS(string s) { return Uri.EscapeDataString(s ?? ""); }
    /// <summary>URL-encodes one part of a path.</summary>
    public static string DV(string s) { return Uri.EscapeDataString(s ?? ""); }
    /// <summary>URL-encodes a path segment ('/' too).</summary>
    public static string DB(string s) { return Uri.EscapeDataString(s ?? ""); }
    /// <summary>Percent-encodes one character (in upper-case hex when upper).</summary>
    public static string JX(char c, int width, bool upper) {
      string hex = ((int)c).ToString(upper ? "X" : "x").PadLeft(Math.Max(width, 2), '0');
      return "%" + hex;
    }
    /// <summary>Decodes the escapes of a read JSON or XML value (\n, \uXXXX, &amp;amp; ...); trim drops outer blanks.</summary>
    public static string DecodeEscapes(string s, bool trim) {
      if (s == null) return null;
      if (s.IndexOf('\\') >= 0) {
        StringBuilder sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++) {
          char c = s[i];
          if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
          char n = s[++i];
          switch (n) {
            case 'n': sb.Append('\n'); break;
            case 't': sb.Append('\t'); break;
            case 'r': sb.Append('\r'); break;
            case 'b': sb.Append('\b'); break;
            case 'f': sb.Append('\f'); break;
            case 'u':
              if (i + 4 < s.Length) { sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; } else sb.Append(n);
              break;
            default: sb.Append(n); break;
          }
        }
        s = sb.ToString();
      }
      if (s.IndexOf('&') >= 0) s = UnescapeEntities(s);
      return trim ? s.Trim() : s;
    }
    /// <summary>Drops the character c from both ends.</summary>
    public static string DQ(string s, char c) { return s == null ? null : s.Trim(c); }
    public static string GetOsName() { return Environment.OSVersion.Platform.ToString(); }
    public static string Dc(string s) { return s == null ? null : s.Trim(); }
    public static string DK(string s) { return s == null ? null : s.Trim(); }
    public static string Np(string s) { return s == null ? null : s.Trim(); }
    public static string Dg(string s) { return s == null ? null : s.Trim().ToUpperInvariant(); }
    public static string Dl(string s) { return s == null ? null : Uri.UnescapeDataString(s).Trim(); }
    public static string Encode(string s) { return Uri.EscapeDataString(s ?? ""); }
    public static string Dh(object o) {
      string s = o == null ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
      return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    }
    /// <summary>Decodes XML text: the entities, then the _xHHHH_ escapes OOXML uses for characters XML can't carry.</summary>
    public static string DJ(string s) {
      if (s == null) return s;
      if (s.IndexOf('&') >= 0) s = UnescapeEntities(s);
      if (s.IndexOf("_x", StringComparison.Ordinal) < 0) return s;
      return Regex.Replace(s, "_x([0-9A-Fa-f]{4})_", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
    }
    public static string yN(string s) { return DJ(s); }

    // ---- replace / format / split
    public static string Replace(string s, string oldText, string newText) {
      if (IsNullOrEmpty(s) || IsNullOrEmpty(oldText)) return s;
      return s.Replace(oldText, newText ?? "");
    }
    public static string Ie(string s, string pattern, string replacement) { return s == null ? null : Regex.Replace(s, pattern, replacement); }
    public static string DX(string format, params string[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }
    public static string Format(string format, params object[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }
    public static string DM(string format, params object[] args) { return Format(format, args); }
    public static string[] Split(string s, string separator) {
      if (s == null) return new string[0];
      return s.Split(new string[] { separator }, StringSplitOptions.None);
    }
    public static string[] Split(string s, bool removeEmpty, string separator) {
      if (s == null) return new string[0];
      return s.Split(new string[] { separator }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
    }
    public static string[] Split(string s, bool removeEmpty, char separator) { return Split(s, removeEmpty, separator.ToString()); }
    public static string[] Split(string s, bool removeEmpty, string separator, bool trim) {
      string[] parts = Split(s, removeEmpty, separator);
      if (trim) for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
      return parts;
    }
    public static string[] SplitTrimmed(string s, bool removeEmpty, char separator, bool trim, bool dropEmptyAfterTrim) {
      List<string> list = new List<string>();
      foreach (string p in Split(s, removeEmpty, separator.ToString(), trim)) {
        if (dropEmptyAfterTrim && p.Length == 0) continue;
        list.Add(p);
      }
      return list.ToArray();
    }
    /// <summary>Splits "a=1;b;c=3" into names and values (a value is null when the entry has none).</summary>
    public static void JV(string text, ObjectList names, ObjectList values) {
      foreach (string entry in Split(text, true, ";")) {
        int eq = entry.IndexOf('=');
        names.Add(eq < 0 ? entry : entry.Substring(0, eq));
        values.Add(eq < 0 ? null : entry.Substring(eq + 1));
      }
    }

    // ---- joining and splitting
    public static string[] J(string s, bool removeEmpty, char separator, bool trim) { return Split(s, removeEmpty, separator.ToString(), trim); }
    public static string e(string separator, string[] parts, int from, int to) {
      return string.Join(separator, parts, from, Math.Max(0, Math.Min(to, parts.Length) - from));
    }
    public static string DD(string separator, IEnumerable<string> parts) { return string.Join(separator, parts); }
    public static string Jw(string format, bool quote, object[] args) { return Format(format, args); }
    public static List<string> yX(string[] values) { return new List<string>(values ?? new string[0]); }

    // ---- copying attributes between records
    /// <summary>Copies every attribute of source into target; without overwrite target keeps the ones it has.</summary>
    public static void CopyAttributes(JsonNodeBuilder source, JsonNodeBuilder target, bool overwrite) {
      if (source == null || target == null) return;
      foreach (string name in source.GetNames()) {
        if (!overwrite && target.jlk(name) > 0) continue;
        for (int i = 0; i < source.jlk(name); i++) target.dS(name, source.GetValueAt(name, i), i);
      }
    }
    /// <summary>Keeps where a response holds its error message and code (as "errormessagepath"/"errorcodepath").</summary>
    public static void JT(JsonNodeBuilder settings, string[] messagePaths, string[] codePaths) {
      for (int i = 0; messagePaths != null && i < messagePaths.Length; i++) settings.dS("errormessagepath", messagePaths[i], i);
      for (int i = 0; codePaths != null && i < codePaths.Length; i++) settings.dS("errorcodepath", codePaths[i], i);
    }
    /// <summary>A cursor over the keys of a dictionary.</summary>
    public static IDataValueProvider fB(PropertyDictionary properties) { return properties.GetKeys(); }
    public static IDataValueProvider fQ<K, V>(ValueMap<K, V> map) { return map.GetKeys(); }
    public static IEnumerable<string> gK(PropertyDictionary properties) {
      IDataValueProvider keys = properties.GetKeys();
      while (keys.HasValue()) yield return Convert.ToString(keys.GetValue());
    }

    // ---- bytes / text
    public static byte[] fA(string s) { return Encoding.UTF8.GetBytes(s ?? ""); }
    public static byte[] DW(string s, string encoding) { return Encoding.GetEncoding(NormalizeEncodingName(encoding)).GetBytes(s ?? ""); }
    public static string gN(byte[] b, int start, int length, string encoding) { return Encoding.GetEncoding(NormalizeEncodingName(encoding)).GetString(b, start, length); }
    public static string fN(byte[] b) { return b == null ? null : Encoding.UTF8.GetString(b); }
    public static string yI(byte[] b) { return b == null ? null : Convert.ToBase64String(b); }
    public static string yR(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? "")); }
    public static string yR(byte[] b) { return yI(b); }
    /// <summary>The UTF-8 bytes of s as base64 text.</summary>
    public static string Base64Encode(string s) { return yI(Encoding.UTF8.GetBytes(s ?? "")); }
    /// <summary>The arrays joined end to end, in order.</summary>
    public static byte[] ge(byte[][] parts) {
      int length = 0;
      foreach (byte[] part in parts) length += part.Length;
      byte[] result = new byte[length];
      int offset = 0;
      foreach (byte[] part in parts) { Buffer.BlockCopy(part, 0, result, offset, part.Length); offset += part.Length; }
      return result;
    }
    public static string yy(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
    public static byte[] yl(string s) { return Convert.FromBase64String(s); }
    public static string yS(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
    public static bool yf(string s) {
      try { Convert.FromBase64String(s); return true; } catch (FormatException) { return false; }
    }
    /// <summary>The bytes as lower-case hex.</summary>
    public static string fg(byte[] b) {
      StringBuilder sb = new StringBuilder(b.Length * 2);
      foreach (byte x in b) sb.Append(x.ToString("x2"));
      return sb.ToString();
    }
    /// <summary>The charset a byte order mark names ("" when there is none).</summary>
    public static string Je(byte[] b, int offset, int length) {
      if (length >= 3 && b[offset] == 0xEF && b[offset + 1] == 0xBB && b[offset + 2] == 0xBF) return "UTF-8";
      if (length >= 2 && b[offset] == 0xFF && b[offset + 1] == 0xFE) return "UTF-16LE";
      if (length >= 2 && b[offset] == 0xFE && b[offset + 1] == 0xFF) return "UTF-16BE";
      return "";
    }
    /// <summary>Reads a stream to its end.</summary>
    public static byte[] T(Stream stream) {
      MemoryStream buffer = new MemoryStream();
      stream.CopyTo(buffer);
      return buffer.ToArray();
    }
    public static string NormalizeEncodingName(string name) { return IsNullOrEmpty(name) ? "utf-8" : name.Trim(); }

    // ---- exceptions
    /// <summary>The first exception of the given type in the chain of inner exceptions.</summary>
    public static Exception yB(Exception e, Type type) {
      for (; e != null; e = e.InnerException) if (type.IsInstanceOfType(e)) return e;
      return null;
    }
    public static string GetMessage(Exception e) { return e == null ? "" : (e.Message ?? e.GetType().Name); }
    public static string GetExceptionMessage(Exception e) { return GetMessage(e); }
    public static string ExceptionToString(Exception e) { return e == null ? "" : e.ToString(); }

    // ---- files
    public static string K() { return Guid.NewGuid().ToString(); }
    public static string D() { return Path.GetTempPath(); }
    public static string D(string path) { return GetFileName(path); }
    public static string h(string folder, string name) { return Path.Combine(folder, name); }
    public static string gD(string path) {
      string p = (path ?? "").TrimEnd('/', '\\');
      int i = Math.Max(p.LastIndexOf('/'), p.LastIndexOf('\\'));
      return i < 0 ? "" : p.Substring(0, i + 1);
    }
    public static bool gZ(string path) { return IsDirectory(path); }
    /// <summary>Deletes a directory with its content; true when it is gone.</summary>
    public static bool gU(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); return !Directory.Exists(path); }
    public static void L(string source, string target, bool overwrite) {
      if (overwrite && File.Exists(target)) File.Delete(target);
      File.Move(source, target);
    }
    public static string ReadFile(string path) { return File.ReadAllText(path); }
    /// <summary>Waits on a lock object for up to the given milliseconds.</summary>
    public static void Dp(object syncRoot, int milliseconds) {
      lock (syncRoot) System.Threading.Monitor.Wait(syncRoot, milliseconds);
    }
    public static string CombinePath(string a, string b) { return Path.Combine(a, b); }
    public static string GetTempDirectory() { return Path.GetTempPath(); }
    public static string NewGuid() { return Guid.NewGuid().ToString(); }
    public static string GetFileName(string path) { return Path.GetFileName((path ?? "").TrimEnd('/', '\\')); }
    public static string U(string path) { return IsNullOrEmpty(path) ? "" : Path.GetExtension(path); }
    /// <summary>Deletes a file; true when it is gone.</summary>
    public static bool gp(string path) { if (File.Exists(path)) File.Delete(path); return !File.Exists(path); }
    public static void DeleteFile(string path) { gp(path); }
    public static string[] ListFiles(string folder, string pattern) { return Directory.GetFiles(folder, pattern); }
    public static string[] GetDirectories(string folder, string pattern) { return Directory.GetDirectories(folder, pattern); }
    /// <summary>XML's five named entities replaced by their characters.</summary>
    public static string UnescapeEntities(string s) {
      if (s == null || s.IndexOf('&') < 0) return s;
      return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
    }
    /// <summary>A "byte string": each byte one char (ISO-8859-1).</summary>
    public static string DU(byte[] b) { return b == null ? null : Encoding.GetEncoding("ISO-8859-1").GetString(b); }
    /// <summary>The reverse of DU: each char one byte (ISO-8859-1).</summary>
    public static byte[] fg(string s) { return Encoding.GetEncoding("ISO-8859-1").GetBytes(s ?? ""); }
    /// <summary>Text of a byte range (UTF-8).</summary>
    public static string JM(byte[] b, int offset, int length) { return Encoding.UTF8.GetString(b, offset, length); }
    public static string gN(byte[] b) { return fN(b); }
    public static int ParseInt(string s) { return ParseInt(s, 0); }
    /// <summary>Trims the given characters from both ends.</summary>
    public static string DK(string s, string chars) { return s == null ? null : (IsNullOrEmpty(chars) ? s.Trim() : s.Trim(chars.ToCharArray())); }
    /// <summary>The name (text) of an object; "" for null.</summary>
    public static string fS(object o) { return o == null ? "" : Convert.ToString(o, CultureInfo.InvariantCulture); }
    /// <summary>Files of a folder that match a pattern.</summary>
    public static string[] p(string folder, string pattern) { return Directory.Exists(folder) ? Directory.GetFiles(folder, IsNullOrEmpty(pattern) ? "*" : pattern) : new string[0]; }
    /// <summary>The last-modified time of a file, in milliseconds since 1970 (UTC).</summary>
    public static long y(string path) { return new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds(); }
    /// <summary>
    /// A certificate store type name as its number (USER 0, MACHINE 1, PFXFILE 2, PFXBLOB 3, JKSFILE 4,
    /// JKSBLOB 5, PEMKEY_FILE 6, PEMKEY_BLOB 7, PUBLIC_KEY_FILE 8, PUBLIC_KEY_BLOB 9, SSHPUBLIC_KEY_BLOB 10,
    /// P7BFILE 11, P7BBLOB 12, SSHPUBLIC_KEY_FILE 13, PPKFILE 14, PPKBLOB 15, XMLFILE 16, XMLBLOB 17,
    /// JWKFILE 18, JWKBLOB 19, AUTO 99); -1 when unknown.
    /// </summary>
    public static int fl(string name) {
      string[] names = { "USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB", "PEMKEY_FILE", "PEMKEY_BLOB",
        "PUBLIC_KEY_FILE", "PUBLIC_KEY_BLOB", "SSHPUBLIC_KEY_BLOB", "P7BFILE", "P7BBLOB", "SSHPUBLIC_KEY_FILE",
        "PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB", "JWKFILE", "JWKBLOB" };
      string n = (name ?? "").Trim().ToUpperInvariant().Replace("CST", "");
      for (int i = 0; i < names.Length; i++) if (names[i] == n || names[i].Replace("_", "") == n.Replace("_", "")) return i;
      return n == "AUTO" ? 99 : -1;
    }
    public static void AddRange<T>(ICollection<T> target, IEnumerable<T> items) { foreach (T item in items) target.Add(item); }
    public static void AddRange<T>(ItemList<T> target, IEnumerable<T> items) { foreach (T item in items) target.Add(item); }
    /// <summary>The name of the platform the process runs on ("Windows" on Windows).</summary>
    public static string o() {
      PlatformID p = Environment.OSVersion.Platform;
      if (p == PlatformID.Win32NT || p == PlatformID.Win32Windows || p == PlatformID.Win32S || p == PlatformID.WinCE) return "Windows";
      return p == PlatformID.MacOSX ? "Mac" : "Unix";
    }
    /// <summary>Whether a test run drives the connection (no test run here).</summary>
    public static bool f() { return false; }
    /// <summary>A local path or file URI as a path: "file://" dropped, '\' turned into '/'.</summary>
    public static string f(string path) {
      if (path == null) return null;
      if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring(7);
      return path.Replace('\\', '/');
    }
    /// <summary>Waits on a lock object for at most ms milliseconds.</summary>
    public static void f(object lockObj, int ms) { Dp(lockObj, ms); }
    /// <summary>A sorted copy of the names (ordinal).</summary>
    public static string[] yp(string[] names) {
      if (names == null) return null;
      string[] copy = (string[])names.Clone();
      Array.Sort(copy, StringComparer.Ordinal);
      return copy;
    }
    /// <summary>Hook a test run uses to look at a context; nothing to do otherwise.</summary>
    public static void yD(ConnectionContext context, string[] names) { }
    /// <summary>The message of an exception.</summary>
    public static string ff(Exception e) { return e == null ? "" : e.Message; }
    /// <summary>
    /// URL-encodes a string: all but the unreserved characters (A-Z a-z 0-9 - _ . ~) percent-encoded;
    /// plusAsSpace reads '+' as a space first.
    /// </summary>
    public static string Ny(string s, bool plusAsSpace) {
      if (s == null) return null;
      if (plusAsSpace) s = s.Replace('+', ' ');
      return Uri.EscapeDataString(s);
    }
    /// <summary>The host of a URL (with the port when withPort and the URL names one).</summary>
    public static string Nf(string url, bool withPort) {
      Uri uri = new Uri(url);
      return withPort && !uri.IsDefaultPort ? uri.Host + ":" + uri.Port : uri.Host;
    }
    /// <summary>Checks that a string is an absolute URI; throws ParseException when it is not.</summary>
    public static void gJ(string uri) {
      Uri parsed;
      if (!Uri.TryCreate(uri, UriKind.Absolute, out parsed)) throw new ParseException("", "The URI " + uri + " is not valid.");
    }
    /// <summary>Certificate bytes as base64 text, wrapped in PEM markers when pem is true.</summary>
    public static string gN(byte[] b, bool pem) {
      string text = Convert.ToBase64String(b ?? new byte[0]);
      return pem ? "-----BEGIN CERTIFICATE-----\n" + text + "\n-----END CERTIFICATE-----" : text;
    }
    /// <summary>
    /// A log line with the values of the named URL parameters (comma-separated) replaced by mask
    /// (default "*****"); caseSensitive compares the names exactly.
    /// </summary>
    public static string gy(string sensitiveParams, string msg, string mask, bool caseSensitive) {
      if (string.IsNullOrEmpty(sensitiveParams) || msg == null) return msg;
      foreach (string name in sensitiveParams.Split(',')) {
        string n = name.Trim();
        if (n.Length == 0) continue;
        msg = Regex.Replace(msg, "([?&;\\s]" + Regex.Escape(n) + "=)[^&;\\s]*", "$1" + (mask ?? "*****"), caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
      }
      return msg;
    }
    /// <summary>The same, with the parameter names given as a list.</summary>
    public static string gy(ItemList<string> sensitiveParams, string msg, string mask, bool caseSensitive) {
      return sensitiveParams == null ? msg : gy(string.Join(",", sensitiveParams.f()), msg, mask, caseSensitive);
    }
    /// <summary>Sorts a list in place.</summary>
    public static void DJ<T>(ItemList<T> list, IComparer<T> comparer) {
      List<T> items = new List<T>(list);
      items.Sort(comparer);
      for (int i = 0; i < items.Count; i++) list.Set(i, items[i]);
    }
    /// <summary>True when a (from aStart) and b (from bStart) hold the same text, ignoring case.</summary>
    public static bool o(string a, int aStart, string b, int bStart) {
      if (a == null || b == null || a.Length < aStart || b.Length < bStart) return false;
      return string.Equals(a.Substring(aStart), b.Substring(bStart), StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>A whole number, or def when the text is none.</summary>
    public static long ParseLong(string s, long def) { long v; return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def; }
    /// <summary>Splits s at sep; trim trims the parts, dropEmpty leaves empty parts out.</summary>
    public static string[] h(string s, bool trim, string sep, bool dropEmpty) {
      if (s == null) return new string[0];
      List<string> parts = new List<string>();
      foreach (string part in s.Split(new[] { sep }, StringSplitOptions.None)) {
        string p = trim ? part.Trim() : part;
        if (!dropEmpty || p.Length > 0) parts.Add(p);
      }
      return parts.ToArray();
    }
    public static string[] h(string s, bool trim, char sep, bool dropEmpty) { return h(s, trim, sep.ToString(), dropEmpty); }
    /// <summary>The names of the files of a directory that match a pattern ('*', '?').</summary>
    public static string[] U(string dir, string pattern) {
      if (!Directory.Exists(dir)) return new string[0];
      string[] files = Directory.GetFiles(dir, pattern);
      for (int i = 0; i < files.Length; i++) files[i] = Path.GetFileName(files[i]);
      return files;
    }
    /// <summary>The keys of a column map (a PropertyDictionary), or none.</summary>
    public static IDataValueProvider fB(object properties) {
      PropertyDictionary map = properties as PropertyDictionary;
      return (map ?? new PropertyDictionary()).GetKeys();
    }
    /// <summary>The charset a byte order mark names; found[0] tells whether there is one, bomLength[0] its length.</summary>
    public static string Je(byte[] data, bool[] found, int[] bomLength) {
      string charset = data == null ? "" : Je(data, 0, data.Length);
      int length = charset == "UTF-8" ? 3 : (charset.Length > 0 ? 2 : 0);
      if (found != null && found.Length > 0) found[0] = length > 0;
      if (bomLength != null && bomLength.Length > 0) bomLength[0] = length;
      return charset;
    }
    /// <summary>The first value that is neither null nor empty, else null.</summary>
    public static string Coalesce(string[] values) {
      foreach (string v in values ?? new string[0]) if (!IsNullOrEmpty(v)) return v;
      return null;
    }
    /// <summary>The keys of a property map.</summary>
    public static IDataValueProvider GetKeys(PropertyDictionary properties) { return properties.GetKeys(); }
    /// <summary>Text of bytes in the named encoding.</summary>
    public static string De(byte[] data, string encoding) { return Encoding.GetEncoding(NormalizeEncodingName(encoding)).GetString(data ?? new byte[0]); }
    /// <summary>A stream reading the named file through the context's file access.</summary>
    public static ByteSource2 D(ConnectionContext context, string name) { return FileSaver.o(context, name, 2); }
    /// <summary>The keys of a header map, sorted by ordinal order ignoring case.</summary>
    public static string[] go(PropertyDictionary headers) {
      List<string> keys = new List<string>(gK(headers));
      keys.Sort(StringComparer.OrdinalIgnoreCase);
      return keys.ToArray();
    }
    /// <summary>
    /// As JT, and where a reply says the token expired: the value at each expired path compared
    /// with the expired value by match (e.g. CONTAINS), kept as "expiredtokenpath",
    /// "expiredtokenvalue" and "expiredtokenmatch".
    /// </summary>
    public static void f(JsonNodeBuilder settings, string[] messagePaths, string[] codePaths, string[] expiredPaths, string[] expiredValues, string match) {
      JT(settings, messagePaths, codePaths);
      for (int i = 0; expiredPaths != null && i < expiredPaths.Length; i++) settings.dS("expiredtokenpath", expiredPaths[i], i);
      for (int i = 0; expiredValues != null && i < expiredValues.Length; i++) settings.dS("expiredtokenvalue", expiredValues[i], i);
      settings.cB("expiredtokenmatch", match);
    }
    /// <summary>Adds the items to the list.</summary>
    public static void Dc<T>(ItemList<T> list, T[] items) { AddRange(list, items); }
    /// <summary>A path segment URL-encoded.</summary>
    public static string yK(string s) { return s == null ? null : DS(s); }
    /// <summary>The text of a file.</summary>
    public static string e(string path) { return ReadFile(path); }
    /// <summary>Text without its trailing line breaks.</summary>
    public static string fD(string s) { return s == null ? null : s.TrimEnd('\r', '\n'); }
    /// <summary>The items as a list.</summary>
    public static ItemList<string> yJ(string[] items) { return new ItemList<string>(items ?? new string[0]); }
    /// <summary>Certificate text (PEM or base64) as base64, wrapped in PEM markers when pem is true.</summary>
    public static string gN(string certificate, bool pem) {
      if (certificate == null) return null;
      string text = Regex.Replace(certificate, "-----(BEGIN|END) [A-Z ]+-----|\\s", "");
      return pem ? "-----BEGIN CERTIFICATE-----\n" + text + "\n-----END CERTIFICATE-----" : text;
    }
  }
}
