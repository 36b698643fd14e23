/*
 * Holds the state shared by the JSON stream classes and the path helpers they use. Content type
 * and Error live here, and ValidateMarkup and ThrowIfError act on them at the start and end of
 * parsing. ToJsonPath turns user paths written with slashes, dots, brackets or a leading "$" into
 * the internal "/json/..." form, and ConvertDollarPath does the "$" step first. NormalizeMap
 * applies ToJsonPath to every key of a column map. The static helpers read the parser's name stack
 * by index and are passed the parser itself.
 */
using System;

namespace SharePointConnector {
  /// <summary>Base class for the JSON stream processors: content type checks, error state and element path conversion.</summary>
  internal class JsonStreamBase {
    protected internal string contentType;

    public JsonStreamBase() {
    }

    /// <summary>
    /// Handlers save exceptions here instead of throwing. ThrowIfError raises them later.
    /// </summary>
    public System.Exception Error;

    public void SetContentType(string symbol) {
      // The stored type is checked and cleared by the next ValidateMarkup.
      contentType = AttributeMatcher.DN(symbol);
    }

    /// <summary>Throws the error recorded while parsing, if there is one.</summary>
    public void ThrowIfError() {
      if (this.Error != null) {
        // A ParseException is passed through unchanged. Any other exception is wrapped and keeps
        // only its message.
        if (this.Error is ParseException) {
          throw (ParseException)this.Error;
        }
        throw new ParseException("JSON parsing error.", AttributeMatcher.GetMessage(this.Error));
      }
    }

    /// <summary>
    /// ToJsonPath replaces each "*" with this character.
    /// </summary>
    public static string WildcardChar = "%";

    #region Data

    public static int ModeDefault = 0;

    public static int ModeArray = 1;

    /// <summary>Holds the character set of the data.</summary>
    protected internal string charset = "utf-8";

    /// <summary>Whether map values are converted to lower case.</summary>
    protected internal bool lowerCase = true;

    protected internal string contentPrefix = "";

    /// <summary>
    /// Capacities for NormalizeMap, which takes the first entry larger than twice the map size.
    /// </summary>
    internal static int[] PrimeSizes = new int[] { 11, 23, 31, 43, 61, 83, 101, 127, 149, 163, 181, 211, 233, 251, 271, 293, 313, 347, 373, 401 };
    #endregion
    #region Methods

    public static bool IsArrayAt(JsonParser indexes, int index) {
      // There is no parent entry before index 0, so the result is false. Otherwise the test is
      // whether the entry just before index is "[".
      if (index < 1) {
        return false;
      }
      if (indexes.f(index - 1).Equals("[")) {
        return true;
      }
      return false;
    }

    public static bool IsNestedArrayAt(JsonParser indexes, int index) {
      // Looks two entries back. With names a, [, {, b the result for index 3 is true.
      if (index < 2) {
        return false;
      }
      if (indexes.f(index - 2).Equals("[")) {
        return true;
      }
      return false;
    }

    /// <summary>Converts an element path to the internal form that starts with /json, with '*' turned into the wildcard character.</summary>
    public static string ToJsonPath(string inElementPathName, bool isJsonElement) {
      if (inElementPathName == null) {
        return "";
      }

      try {
        // Any exception from the "$" conversion is ignored, and the string is used as given.
        inElementPathName = JsonStreamBase.ConvertDollarPath(inElementPathName, true);
      }
      catch (System.Exception) {
      }
      TextBuffer temp_buf = new TextBuffer("/");
      int state = 1;
      int preEscapedData = -1;
      for (int c = 0; c < inElementPathName.Length; c++) {
        bool next_char_exists = c + 1 < inElementPathName.Length;
        char current_char = inElementPathName[c];
        char next_char = next_char_exists ? inElementPathName[c + 1] : '?';
        switch (state) {

          case 1:
            if (next_char_exists && current_char == '[' && next_char == '\'') {
              state = 5;
              c++;//skip quote
            }
            else if (current_char == '[') {
              state = 4;// capturing array
            }
            else if (current_char == '/' || current_char == '.') { } else {
              state = 2;// capturing element name
              temp_buf.Append(current_char);
            }
            break;
          case 2:
            if (current_char == '[') {
              state = 6; // going to capture array, push back char.
              c--; // push back: process '[' for capturing array
            }
            else if (current_char == '/' || current_char == '.') {
              state = 1;
              temp_buf.Append('/');
            }
            else {
              temp_buf.Append(current_char);
            }
            break;
          case 4:
            if (current_char == ']') {
              state = 6;
            }
            else {
              // When isJsonElement is set, a backslash, slash or "[" inside a bracketed name is
              // escaped with a backslash so it is not read as a separator.
              if (isJsonElement) {
                if (current_char == '\\' || current_char == '/' || current_char == '[') {
                  temp_buf.Append("\\").Append(current_char);
                  break;
                }
              }
              temp_buf.Append(current_char);
            }
            break;
          case 5:
            if (next_char_exists && current_char == '\'' && next_char == ']') {
              state = 6;
              c++;//skip quote
            }
            else {
              if (isJsonElement) {
                if (current_char == '\\' || current_char == '/' || current_char == '[') {
                  temp_buf.Append("\\").Append(current_char);
                  break;
                }
              }
              temp_buf.Append(current_char);
            }
            break;
          case 6:
            if (current_char == '[') {
              state = 3;
              // Records where this bracket group starts so that a backslash can be inserted there
              // if a name character follows.
              preEscapedData = temp_buf.Length(); //Save position in buffer where escaped data could have been added
              temp_buf.Append('[');
            }
            else if (current_char == '/' || current_char == '.' || current_char == '\\') {
              state = 1;
              temp_buf.Append("/");
            }
            else if (isJsonElement && preEscapedData != -1) {
              temp_buf.Insert(preEscapedData, "\\");
              preEscapedData = -1;
              state = 2;
              temp_buf.Append(current_char);
            }
            else {
              state = 2; // add
              temp_buf.Append(current_char);
            }
            break;
          case 3:
            if (current_char == ']') {
              state = 6;
              temp_buf.Append(']');
              break;
            }

            temp_buf.Append((current_char));
            break;
        }

      }

      // A bracket left open at the end of the input is closed.
      if (state == 3) {
        temp_buf.Append("]");
      }

      inElementPathName = temp_buf.ToString();

      // The prefix is compared case-insensitively and added only when missing, so "json/items" and
      // "items" both give "/json/items".
      if (!inElementPathName.ToLower().StartsWith("/json")) {
        inElementPathName = "/json" + inElementPathName;
      }
      // A single trailing slash is dropped, so "items/" gives "/json/items".
      if (inElementPathName.EndsWith("/")) {
        inElementPathName = StringHelper.Substring(inElementPathName, 0, inElementPathName.Length - 1);
      }
      // Wildcards are replaced last, including any inside brackets.
      return inElementPathName.Replace("*", "%");
    }

    public PropertyDictionary NormalizeMap(PropertyDictionary map, bool toLower, bool isJsonElement) {
      // A null map gives an empty dictionary rather than null.
      if (map == null) {
        return new PropertyDictionary(1);
      }

      // Five entries give 10, and the table then gives 11. From 201 entries up no prime is larger,
      // so the size stays at twice the count.
      int size = map.D() * 2;
      for (int c = 0; c < JsonStreamBase.PrimeSizes.Length; c++) {
        if (JsonStreamBase.PrimeSizes[c] > size) {
          size = JsonStreamBase.PrimeSizes[c];
          break;
        }
      }

      PropertyDictionary elementMap = new PropertyDictionary(size);
      IDataValueProvider keys = map.GetKeys();
      while (keys.HasValue()) {
        string name = (string)keys.GetValue();
        string value = (string)map.Get(name);
        string newName = JsonStreamBase.ToJsonPath(name, isJsonElement);
        elementMap.J(newName, toLower ? value.ToLower() : value);
      }
      return elementMap;
    }

    /// <summary>
    /// Only a string that starts with "$" is changed. The "$" is dropped and dots become slashes,
    /// while brackets and their quotes are copied, and process_array decides whether a leading
    /// bracket is treated as one. "$.items[0].name" gives "/items[0]/name", and "$['a.b']" gives
    /// "/['a.b']".
    /// </summary>
    public static string ConvertDollarPath(string sql_path, bool process_array) {
      if (sql_path.IndexOf('$') == 0) {
        sql_path = StringHelper.Substring(sql_path, 1);
        TextBuffer temp_buf = new TextBuffer("/");
        int state = 1;
        for (int c = 0; c < sql_path.Length; c++) {
          bool next_char_exists = c + 1 < sql_path.Length;
          char current_char = sql_path[c];
          char next_char = next_char_exists ? sql_path[c + 1] : '?';
          switch (state) {

            case 1:
              if (process_array && next_char_exists && current_char == '[' && next_char == '\'') {
                state = 5;
                temp_buf.Append("['");
                c++;//skip quote
              }
              else if (process_array && current_char == '[') {
                state = 4;// capturing array
                temp_buf.Append("[");
              }
              else if (current_char == '.') {
                //DO nothing, skip
              } else {
                state = 2;// capturing element name
                temp_buf.Append(current_char);
              }
              break;
            case 2:
              if (current_char == '[') {
                state = 6; // going to capture array, push back char.
                c--; // push back: process '[' for capturing array
              }
              else if (current_char == '.') {
                state = 1;
                temp_buf.Append('/');
              }
              else {
                temp_buf.Append(current_char);
              }
              break;
            case 3:
            case 4:
              if (current_char == ']') {
                state = 6;
                temp_buf.Append(']');
                break;
              }

              temp_buf.Append(current_char);
              break;
            case 5:
              if (next_char_exists && current_char == '\'' && next_char == ']') {
                state = 6;
                c++;//skip quote
                temp_buf.Append("']");
              }
              else {
                temp_buf.Append(current_char);
              }
              break;
            case 6:
              if (current_char == '[') {
                state = 3;
                temp_buf.Append('[');
              }
              else if (current_char == '.') {
                state = 1;
                temp_buf.Append("/");
              }
              else {
                state = 2; // add
                temp_buf.Append((current_char));
              }
              break;
          }

        }

        // An unfinished bracket is closed in the same style it was opened in.
        if (state == 3 || state == 4) {
          temp_buf.Append("]");
        }
        else if (state == 5) {
          temp_buf.Append("']");
        }

        return temp_buf.ToString();
      }
      return sql_path;
    }

    public static string GetPathSegment(JsonParser indexes, int index, string value) {
      // At index 0 the value is returned as given, even if null.
      if (index == 0) {
        return value;
      }
      if (value == null) {
        value = indexes.f(index);
      }
      // An empty name directly inside an object is replaced by JsonConstants.A.
      if ("{".Equals(indexes.f(index - 1)) && AttributeMatcher.IsNullOrEmpty(value)) {
        return JsonConstants.A;
      }
      return value;
    }
    #endregion

    /// <summary>Checks that the content type is JSON and clears it.</summary>
    protected internal void ValidateMarkup() {
      // Checks the content type for the "json" marker, or contentPrefix when that is set. It is
      // then cleared, so a content type applies to a single parse call.
      if (contentType != null && !contentType.Contains(AttributeMatcher.Coalesce(contentPrefix, "json"))) {
        throw XmlErrors.J("500", "Invalid JSON markup. Expected json, but instead found [{0}].", new Object[]{contentType});
      }
      if (contentType != null) {
        contentType = null;
      }
    }

  }
}
