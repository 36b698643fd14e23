/*
 * Holds spreadsheet command handlers and the helpers they share, plus three small utilities: a
 * cursor over regex matches, a string pool keyed by StringBuilder slices, and a cell range parser.
 * IyS turns a request into an IyP options object (w) and checks the file kind (c). The Iyy, Iyn,
 * IyG and Iyf commands each call these, open a workbook through ISo, change cells or sheets, save,
 * and call u() on the workbook in a finally block. IyH and IyE put the same ISC cell interface on
 * two engines. IyH works over an IQW workbook that allows random access and writing. IyE works
 * over an IQJ reader that only moves forward and refuses every write.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EvdeFen.Sql;

namespace rxo220k {

/// <summary>
/// Cursor over a MatchCollection. The constructor primes it with the first match, and r() then
/// steps through the rest in order.
/// </summary>
internal sealed class IyQ
{
  public IyQ(string input, MatchCollection matches)
  {
    this.input = input;
    this.matches = matches;
    K();
  }

  /// <summary>
  /// Reports whether the collection had at least one match when the constructor or the last K()
  /// ran; it does not change as r() advances.
  /// </summary>
  public bool a()
  {
    return hasMatch;
  }

  /// <summary>
  /// Moves to the next match and records its start, end and the previous end. When the matches run
  /// out, current becomes null and the method returns false. With a null collection it always
  /// returns false and changes nothing.
  /// </summary>
  public bool r()
  {
    bool found = false;
    if (matches != null)
    {
      found = index < matches.Count;
      if (found)
      {
        current = matches[index++];
        previousEnd = end;
        start = current.Index;
        end = start + current.Length;
      }
      else
      {
        current = null;
      }
    }
    return found;
  }

  /// <summary>
  /// Reads a group from the current match, so call it only after r() has returned true; current is
  /// null once the matches are used up.
  /// </summary>
  public string t(int group)
  {
    return current.Groups[group].Value;
  }

  /// <summary>
  /// Puts the cursor back before the first match and consumes that match at once through r(). After
  /// a reset, a second r() call returns the second match, not the first.
  /// </summary>
  public void K()
  {
    index = 0;
    current = null;
    start = 0;
    end = 0;
    previousEnd = 0;
    hasMatch = r();
  }

  private MatchCollection matches;

  private int index;

  private Match current;

  private int start;

  private int end;

  private int previousEnd;

  private bool hasMatch;

  private string input = "";
}

/// <summary>
/// String pool: returns one shared string for each distinct character run taken from a
/// StringBuilder, so repeated runs do not allocate again. Entries are chained per bucket, and the
/// bucket count doubles as entries are added.
/// </summary>
internal class IyD
{
  private sealed class Entry
  {
    public Entry(string value, int hash, Entry next)
    {
      Value = value;
      Hash = hash;
      Next = next;
    }

    public string Value;

    public int Hash;

    public Entry Next;
  }

  public IyD()
  {
    mask = 31;
    buckets = new Entry[mask + 1];
    // The seed is mixed into every hash, so bucket placement depends on what Jly.M() returns.
    seed = (int)Jly.M();
  }

  /// <summary>
  /// Hashes text[start..end) with a shift-and-xor loop, then looks it up in that hash's bucket. A
  /// hit returns the stored string, and a miss copies the run into a new pooled string. An empty or
  /// reversed range returns "" and adds nothing.
  /// </summary>
  public string K(StringBuilder text, int start, int end)
  {
    int length = end - start;
    if (length <= 0)
    {
      return "";
    }
    int hash = seed + length;
    hash += text[start] ^ hash << 7;
    for (int i = start + 1; i < end; i++)
    {
      hash += text[i] ^ hash << 7;
    }
    hash -= hash >> 17;
    hash -= hash >> 11;
    hash -= hash >> 5;
    // The hash can be negative, but masking with the positive mask always gives a slot from 0 to
    // mask.
    for (Entry entry = buckets[hash & mask]; entry != null; entry = entry.Next)
    {
      if (entry.Hash == hash && c(entry.Value, text, start, end))
      {
        return entry.Value;
      }
    }
    return Add(text.ToString(start, length), hash);
  }

  /// <summary>
  /// Pushes the new entry onto the head of its bucket chain. The check runs before count
  /// increments, so the first rehash comes on the 32nd add, which makes 64 buckets, and the next
  /// comes on the 64th add.
  /// </summary>
  private string Add(string value, int hash)
  {
    int slot = hash & mask;
    Entry entry = new Entry(value, hash, buckets[slot]);
    buckets[slot] = entry;
    if (count++ == mask)
    {
      Rehash();
    }
    return value;
  }

  /// <summary>
  /// Relinks every existing entry into a table twice the size using its stored hash, so no string
  /// is hashed again. Each chain's order can reverse in the new buckets.
  /// </summary>
  private void Rehash()
  {
    int newMask = (mask << 1) + 1;
    Entry[] newBuckets = new Entry[newMask + 1];
    foreach (Entry head in buckets)
    {
      Entry next;
      for (Entry entry = head; entry != null; entry = next)
      {
        int slot = entry.Hash & newMask;
        next = entry.Next;
        entry.Next = newBuckets[slot];
        newBuckets[slot] = entry;
      }
    }
    buckets = newBuckets;
    mask = newMask;
  }

  /// <summary>
  /// Compares a pooled string with a StringBuilder slice character by character; a length mismatch
  /// fails at once.
  /// </summary>
  public static bool c(string value, StringBuilder text, int start, int end)
  {
    int length = end - start;
    if (length != value.Length)
    {
      return false;
    }
    for (int i = 0; i < length; i++)
    {
      if (value[i] != text[start + i])
      {
        return false;
      }
    }
    return true;
  }

  private Entry[] buckets;

  private int count;

  private int mask;

  private int seed;
}

/// <summary>
/// Rectangular cell range with inclusive bounds: v to T are rows and H to D are columns, and all
/// four are -1 when unset.
/// </summary>
internal class IyX
{
  private static int IndexOfColon(string s)
  {
    for (int length = s.Length, i = 0; i < length; i++)
    {
      if (s[i] == ':')
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Parses "first:second" or a single cell. Iyo.f packs a cell into a long, with the column in the
  /// low 32 bits and the row in the high 32. Each axis is ordered low to high only when the second
  /// value is non-negative and smaller. For example, first row 5 and column 3 with second row 2 and
  /// column 1 gives v=2, T=5, H=1, D=3. A negative second value leaves that axis in the order
  /// given.
  /// </summary>
  public static IyX p(string s)
  {
    IyX range = new IyX();
    int colon = -1;
    if ((colon = IndexOfColon(s)) != -1)
    {
      string first = JIt.o(s, 0, colon);
      string second = JIt.K(s, colon + 1);
      long cell = Iyo.f(first);
      int firstColumn = (int)cell;
      int firstRow = (int)(cell >> 32 & 0xffffffffL);
      cell = Iyo.f(second);
      int secondColumn = (int)cell;
      int secondRow = (int)(cell >> 32 & 0xffffffffL);
      if (secondRow >= 0 && secondRow < firstRow)
      {
        range.v = secondRow;
        range.T = firstRow;
      }
      else
      {
        range.v = firstRow;
        range.T = secondRow;
      }
      if (secondColumn >= 0 && secondColumn < firstColumn)
      {
        range.H = secondColumn;
        range.D = firstColumn;
      }
      else
      {
        range.H = firstColumn;
        range.D = secondColumn;
      }
    }
    else
    {
      // With no colon the range covers one cell, so start and end match on both axes.
      long cell = Iyo.f(s);
      range.H = range.D = (int)cell;
      range.v = range.T = (int)(cell >> 32 & 0xffffffffL);
    }
    return range;
  }

  public int v = -1;

  public int H = -1;

  public int D = -1;

  public int T = -1;

  public IyX()
  {
  }

  /// <summary>
  /// The parameter order is start row, start column, end row, end column. The fields are assigned
  /// in a different order, so check the mapping before editing.
  /// </summary>
  public IyX(int startRow, int startColumn, int endRow, int endColumn)
  {
    v = startRow;
    H = startColumn;
    D = endColumn;
    T = endRow;
  }

  /// <summary>
  /// True only while every bound is still -1, as in a default-constructed range such as E.
  /// </summary>
  public bool M()
  {
    return v == -1 && T == -1 && H == -1 && D == -1;
  }

  /// <summary>
  /// Returns a new range with the same four bounds, so changes to the copy leave this one
  /// unchanged.
  /// </summary>
  public IyX K()
  {
    return new IyX(v, H, T, D);
  }

  /// <summary>
  /// Tests containment with inclusive bounds on both axes. An empty range (all -1) contains only
  /// the cell (-1, -1).
  /// </summary>
  public bool d(int row, int column)
  {
    return row >= v && row <= T && column >= H && column <= D;
  }

  /// <summary>
  /// Shared empty range; since the fields are public and mutable, writing to it would change it for
  /// every user.
  /// </summary>
  public static IyX E = new IyX();
}

/// <summary>
/// Close command: passes the request's options to ISo.t, then releases the user connection if one
/// is attached, and finally reports success.
/// </summary>
internal class Iyy : IyS, IXl
{
  public string FY()
  {
    return "";
  }

  public void FI(IDn request)
  {
    // ISo.t runs before the try, so failures there are not wrapped in the "Close" error.
    ISo.t(IyS.w(request));
    try
    {
      if (request.nj("connection") != null)
      {
        IDataConnection connection = (IDataConnection) request.nj("connection");
        IyS.dtk.p(connection.GetConnectionProperty("_userconnection"));
      }
    }
    catch (Exception exception)
    {
      // Any failure while reading or releasing the connection becomes an IDH tagged "Close", and
      // in that case success is not written.
      throw new IDH("Close", WnC.vp(exception));
    }
    request.CO("success", "true");
    request.ns();
  }
}

/// <summary>
/// Shared helpers for the spreadsheet commands: request parsing, the file kind check, column lookup
/// and row writing.
/// </summary>
internal class IyS
{
  /// <summary>
  /// Accepts when the handle passes both WnC.mU and ISo.e, or when the file is a stream. Otherwise
  /// a file value is required, and the version must be exactly "2007", or "AUTO" with the file
  /// found in dtj. The comparisons are case-sensitive, so "auto" is rejected.
  /// </summary>
  protected static bool c(IDn request)
  {
    string handle = request.nO("handle");
    if (!WnC.mU(handle) && ISo.e(handle))
    {
      return true;
    }
    if (i(request))
    {
      return true;
    }
    string version = t(request, "version", "AUTO");
    string file = WnC.x(request.nO("file"));
    if (WnC.mU(file))
    {
      // This throws only after the handle and stream shortcuts have both failed, so a stream
      // request never reaches this file check.
      throw Iym.l("ExcelException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.");
    }
    bool supported = version.CompareTo("2007") == 0;
    if (!supported && version.CompareTo("AUTO") == 0)
    {
      supported = file != null && Array.IndexOf(dtj, file.ToLower()) > -1;
    }
    return supported;
  }

  protected static bool i(IDn request)
  {
    return request.nj("file") is Stream;
  }

  /// <summary>
  /// Makes names distinct by comparing lowercase keys and appending a numeric suffix to the
  /// original-case name until seen.g rejects the key. It rewrites the caller's array in place and
  /// returns that same array.
  /// </summary>
  protected static string[] o(string[] names)
  {
    ISy<string, string> seen = new ISy<string, string>();
    for (int index = 0; index < names.Length; index++)
    {
      string name = names[index];
      string key = name.ToLower();
      int suffix = 0;
      while (seen.g(key))
      {
        key = name.ToLower() + (++suffix);
      }
      if (suffix > 0)
      {
        name += suffix;
      }
      names[index] = name;
      seen.y(name.ToLower(), "");
    }
    return names;
  }

  /// <summary>
  /// Builds the options every command uses. A stream request sets J and keeps the stream in dtt
  /// with no path, while a path request clears J and stores the path in dtr. IyH and IyE later read
  /// J to choose how to open the file and to refuse writes on streams.
  /// </summary>
  protected static IyP w(IDn request)
  {
    IyP options = new IyP();
    ParseHeaderLocation(request, options);
    ParseTypeDetection(request, options);
    object file = request.nj("file");
    if (file is Stream)
    {
      options.J = true;
      options.dtr = null;
      options.dtt = file;
    }
    else
    {
      options.J = false;
      options.dtr = request.nO("file");
      options.dtt = null;
    }
    options.A = request.nO("handle");
    options.h = WnC.Ef(request.nO("CloseFile"), true);
    options.E = t(request, "logfile", "");
    options.L = WnC.Ef(request.nO("overwrite"), false);
    options.dtu = false;
    options.D = false;
    string emptyValueMode = request.nO("emptyvaluemode");
    // "readasnull" sets dtu, and the readers then turn an empty cell string into null.
    if (!WnC.mU(emptyValueMode) && emptyValueMode.ToLower().Equals("readasnull"))
    {
      options.dtu = true;
    }
    string nullValueMode = request.nO("nullvaluemode");
    // "readasempty" sets D, and the readers then turn a null cell into "". In IyH.Fn it also turns
    // values listed in NullValues into "".
    if (!WnC.mU(nullValueMode) && nullValueMode.ToLower().Equals("readasempty"))
    {
      options.D = true;
    }
    options.U = WnC.Ef(request.nO("ignorecalcerror"), false);
    options.Q = false;
    if (WnC.Ef(request.nO("hascrosssheetreferences"), false))
    {
      options.Q = true;
    }
    options.y = ParseCulture("Current", CultureInfo.InvariantCulture);
    options.u = request.nO("Dimension");
    options.W = WnC.Cx(request.nO("NullValues"), ',');
    return options;
  }

  /// <summary>
  /// Parses a key/value property string into a map. An entry with no value is stored under
  /// "default_property_key_name" with the key as its value, which ParseHeaderLocation treats as the
  /// setting for the whole workbook.
  /// </summary>
  protected static JIR<string, string> V(string value)
  {
    JIR<string, string> properties = new JIR<string, string>();
    if (WnC.mU(value))
    {
      return properties;
    }
    Jlf keys = new Jlf();
    Jlf values = new Jlf();
    WnC.iS(value, keys, values);
    for (int index = 0; index < keys.N(); index++)
    {
      string key = WnC.mp((string) keys.y(index));
      string item = (string) values.y(index);
      if (WnC.mU(item))
      {
        properties.hn("default_property_key_name", key);
      }
      else
      {
        properties.hn(key, item);
      }
    }
    return properties;
  }

  /// <summary>
  /// Opens the workbook read-only with ISo.c, reads the header list of the named sheet or range,
  /// and calls u() on the workbook in finally, even when reading throws.
  /// </summary>
  protected static JlH<ISa> p(IDn request, string sheetName)
  {
    ISP workbook = null;
    try
    {
      workbook = ISo.c(w(request), false);
      workbook.y();
      return u(workbook, sheetName).q();
    }
    finally
    {
      if (workbook != null)
      {
        workbook.u();
      }
    }
  }

  /// <summary>
  /// Returns one value slot per column. Each semicolon-separated name goes to the first column it
  /// matches under WnC.Ep and takes the value at the same position. Columns with no match stay
  /// null, and an empty names string leaves all of them null.
  /// </summary>
  protected static string[] e(string[] columns, string names, string values)
  {
    string[] result = new string[columns.Length];
    if (!WnC.mU(names))
    {
      string[] nameList = WnC.CH(names, ";");
      string[] valueList = WnC.CH(values, ";");
      if (nameList == null)
      {
        return result;
      }
      for (int index = 0; index < nameList.Length; index++)
      {
        string name = nameList[index];
        for (int column = 0; column < columns.Length; column++)
        {
          if (WnC.Ep(name, columns[column]))
          {
            result[column] = valueList[index];
            break;
          }
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Maps column names to indexes, preferring a header whose K matches and using its e. Names
  /// without a header match are looked up through sheet.N, except "RowId", which keeps the array
  /// default 0.
  /// </summary>
  protected static int[] B(ISm sheet, string[] columns)
  {
    if (columns == null)
    {
      return new int[0];
    }
    JlH<ISa> headers = sheet.q();
    int[] indexes = new int[columns.Length];
    bool found = false;
    for (int index = 0; index < columns.Length; index++)
    {
      found = false;
      for (int header = 0; header < headers.H(); header++)
      {
        ISa column = headers.p(header);
        if (WnC.Ep(column.K, columns[index]))
        {
          indexes[index] = column.e;
          found = true;
          break;
        }
      }
      if (!found && !WnC.Ep("RowId", columns[index]))
      {
        indexes[index] = sheet.N(columns[index]);
      }
    }
    return indexes;
  }

  /// <summary>
  /// Short hex id built from a new Guid's 32-bit hash, so it has at most eight hex digits and can
  /// collide.
  /// </summary>
  protected static string y()
  {
    return Guid.NewGuid().GetHashCode().ToString("x");
  }

  /// <summary>
  /// Collects every value stored under name. Entries that are the same reference as aUS.Q stay null
  /// in the result.
  /// </summary>
  protected static string[] a(IDn request, string name)
  {
    IDt table = request.nj();
    int count = table.nn(name);
    string[] values = new string[count];
    for (int index = 0; index < count; index++)
    {
      string value = table.CA(name, index);
      if (aUS.Q != (object) value)
      {
        values[index] = table.CA(name, index);
      }
    }
    return values;
  }

  /// <summary>
  /// Splits "sheet#range" at the first '#'. Without a '#', it tries the name as a named range,
  /// whose text before "!" is the sheet and whose text after it is the range, stripped of "$". If
  /// that lookup is empty or has no "!" after position 0, the whole name is the sheet and the range
  /// is "".
  /// </summary>
  protected static string[] M(ISP workbook, string name)
  {
    string sheetName = name;
    string range = "";
    int index = -1;
    if ((index = name.IndexOf('#')) > -1)
    {
      sheetName = JIt.o(name, 0, index);
      range = JIt.K(name, index + 1);
    }
    else
    {
      string namedRange = workbook.Uh(name);
      if (!WnC.mU(namedRange))
      {
        index = namedRange.IndexOf("!");
        if (index > 0)
        {
          sheetName = JIt.o(namedRange, 0, index);
          sheetName = JRo.x(sheetName);
          range = WnC.iQ(JIt.K(namedRange, index + 1), "$", "");
        }
      }
    }
    return new string[]{
      sheetName, range
    };
  }

  /// <summary>
  /// Selects the sheet and narrows it to the range part only when that part is non-empty.
  /// </summary>
  protected static ISm u(ISP workbook, string name)
  {
    string[] parts = M(workbook, name);
    string sheetName = parts[0];
    ISm sheet = workbook.UI(sheetName);
    if (!WnC.mU(parts[1]))
    {
      sheet.J(parts[1]);
    }
    return sheet;
  }

  /// <summary>
  /// Converts a 0-based index to 1-based, the inverse of u(int); IyG uses u to turn a 1-based RowId
  /// into a row index.
  /// </summary>
  protected static int r(int index)
  {
    return index + 1;
  }

  protected static int u(int index)
  {
    return index - 1;
  }

  /// <summary>
  /// Writes one row. Column index -1 skips that value. With allowFormulas, a value beginning "=" is
  /// stored as a formula without the "=". Otherwise the cell type comes from types[index] through
  /// ToTypeName, falling back to "string" when types is missing or too short.
  /// </summary>
  protected void v(ISf cells, int row, int[] columns, string[] values, string[] types, bool allowFormulas)
  {
    cells.Fz(row);
    for (int index = 0; index < columns.Length; index++)
    {
      if (columns[index] != -1)
      {
        cells.Um(columns[index]);
        // The non-short-circuit & evaluates both sides; the null check on the left still guards
        // StartsWith.
        if ((values[index] != null && values[index].StartsWith("=")) & allowFormulas)
        {
          cells.UX(values[index].Substring(1));
        }
        else
        {
          string type;
          if (types != null && types.Length > index)
          {
            type = ToTypeName(WnC.EC(types[index], 16));
          }
          else
          {
            type = "string";
          }
          cells.UO(type);
          cells.UQ(values[index]);
        }
      }
    }
  }

  /// <summary>
  /// Returns the request value, or defaultValue when WnC.mU rejects that value.
  /// </summary>
  protected static string t(IDn request, string name, string defaultValue)
  {
    string value = request.nO(name);
    if (WnC.mU(value))
    {
      value = defaultValue;
    }
    return value;
  }

  /// <summary>
  /// Starts from vertical orientation with no header and fills per-sheet maps from headerlocation,
  /// whose default is "NONE". "top" means vertical with a header, and "left" means horizontal with
  /// a header. "none" and any unknown value mean vertical with no header, while "nonevertical"
  /// means horizontal with no header. The default key sets the workbook-wide S and k.
  /// </summary>
  private static void ParseHeaderLocation(IDn request, IyP options)
  {
    JIR<string, string> locations = V(t(request, "headerlocation", "NONE"));
    JlP keys = locations.x();
    options.S = "vertical";
    options.k = false;
    options.dts = new JIR<string, bool>();
    options.e = new JIR<string, string>();
    while (keys.PmQ())
    {
      string key = WnC.mt((string) keys.PmP());
      if (locations.ContainsKey(key))
      {
        string location = locations.q(key).ToLower();
        bool hasHeader = false;
        string orientation = "vertical";
        if (location.CompareTo("top") == 0)
        {
          orientation = "vertical";
          hasHeader = true;
        }
        else if (location.CompareTo("none") == 0)
        {
          orientation = "vertical";
          hasHeader = false;
        }
        else if (location.CompareTo("left") == 0)
        {
          orientation = "horizontal";
          hasHeader = true;
        }
        else if (location.CompareTo("nonevertical") == 0)
        {
          orientation = "horizontal";
          hasHeader = false;
        }
        if (WnC.Ep("default_property_key_name", key))
        {
          options.S = orientation;
          options.k = hasHeader;
        }
        else
        {
          options.dts.hn(key, hasHeader);
          options.e.hn(key, orientation);
        }
      }
    }
  }

  /// <summary>
  /// F is -1 unless a scheme says otherwise. "none" gives 0, and "rowscan" gives whatever WnC.EC
  /// returns for rowScandepth, with -1 as the fallback. IyH and IyE use column formats only when F
  /// is -1, so a rowscan value of -1 behaves like "columnformat".
  /// </summary>
  private static void ParseTypeDetection(IDn request, IyP options)
  {
    options.F = -1;
    string scheme = t(request, "typedetectionscheme", "");
    if (!WnC.mU(scheme))
    {
      if (WnC.Ep(scheme, "none"))
      {
        options.F = 0;
        return;
      }
      if (WnC.Ep(scheme, "rowscan"))
      {
        options.F = WnC.EC(request.nO("rowScandepth"), -1);
        return;
      }
      if (WnC.Ep(scheme, "columnformat"))
      {
        options.F = -1;
      }
    }
  }

  /// <summary>
  /// "Current" selects the current culture and "invariant" selects the invariant one. Any other
  /// non-empty name builds a CultureInfo, which can throw for an unknown name.
  /// </summary>
  private static CultureInfo ParseCulture(string name, CultureInfo defaultCulture)
  {
    if (!WnC.mU(name))
    {
      if (JIt.o(name, "Current"))
      {
        return CultureInfo.CurrentCulture;
      }
      if (name.ToLowerInvariant().Equals("invariant"))
      {
        return CultureInfo.InvariantCulture;
      }
      return new CultureInfo(name);
    }
    else
    {
      return defaultCulture;
    }
  }

  /// <summary>
  /// Maps a numeric format code to a cell type name: 16 and any unlisted code give "string"; 2, 7,
  /// 8, 10, 11, 12 and 15 give "double"; 3 gives "bool"; 5, 6 and 17 give "datetime". v passes 16
  /// as the WnC.EC fallback, so an unreadable code becomes "string".
  /// </summary>
  private static string ToTypeName(int format)
  {
    switch (format)
    {
      case 16:
        return "string";
      case 2:
      case 7:
      case 8:
      case 10:
      case 11:
      case 12:
      case 15:
        return "double";
      case 3:
        return "bool";
      case 5:
      case 6:
      case 17:
        return "datetime";
      default:
        return "string";
    }
  }

  /// <summary>
  /// Accepted file kinds for version "AUTO", compared after lowercasing.
  /// </summary>
  public static string[] dtj = new string[]{
    ".xlsx", ".xlsm"
  };

  /// <summary>
  /// Shared across all command instances; Iyy passes the user connection property to it on close.
  /// </summary>
  protected static JRP dtk = new JRP();
}

/// <summary>
/// Create-file command: opens or creates the workbook with all sheets loaded and writes column
/// names across row 0 of the given sheet. Column formats are applied by position, and the workbook
/// is then saved with UG(false).
/// </summary>
internal class Iyn : IyS, IXl
{
  public string FY()
  {
    return "";
  }

  public void FI(IDn request)
  {
    if (!IyS.c(request))
    {
      throw Iym.l("CreateException", "This Excel file version is not supported.");
    }
    string file = request.nO("file");
    bool overwrite = WnC.Ef(request.nO("overwrite"), false);
    IyP options = IyS.w(request);
    options.Q = true;
    ISP workbook = null;
    try
    {
      workbook = ISo.H(options, false);
      // When WnC.p reports the file and overwrite is false, the command throws before loading
      // anything; otherwise the existing file is loaded with y() before the header row is written.
      if (WnC.p(file))
      {
        if (!overwrite)
        {
          throw Iym.l("CreateException", "File exists and overwrite was set to false.");
        }
        workbook.y();
      }
      Iyo.q("sheet", request);
      ISf cells = workbook.Uj(request.nO("sheet")).K();
      string columnNames = request.nO("columnnames");
      string[] names = new string[0];
      if (!WnC.mU(columnNames))
      {
        names = WnC.CH(columnNames, ",");
      }
      string columnFormats = request.nO("columnformats");
      string[] formats = new string[0];
      if (!WnC.mU(columnFormats))
      {
        formats = WnC.CH(columnFormats, ",");
      }
      // Formats are applied only where formats has an entry at the same index, so a shorter format
      // list leaves the later columns unformatted.
      for (int i = 0; i < names.Length; i++)
      {
        cells.Um(i);
        cells.Fz(0);
        cells.UQ(names[i]);
        if (formats.Length > i && formats[i] != null)
        {
          cells.UY(formats[i]);
        }
      }
      workbook.UG(false);
    }
    finally
    {
      // u() is skipped when options.A passes ISo.e, so a workbook opened under that handle is not
      // released here.
      if (workbook != null && !ISo.e(options.A))
      {
        workbook.u();
      }
    }
  }
}

/// <summary>
/// Delete-rows command: checks version, stream, sheet and a positive count. It then either clears
/// the sheet's full row span or deletes count rows at each 1-based RowId, recalculates unless told
/// not to, saves, and writes the file and sheet name back into the request.
/// </summary>
internal class IyG : IyS, IXl
{
  public string FY()
  {
    return "";
  }

  public void FI(IDn request)
  {
    if (!IyS.c(request))
    {
      throw Iym.l("DeleteRowException", "This Excel file version is not supported.");
    }
    string sheetName = request.nO("sheet");
    if (IyS.i(request))
    {
      throw Iym.l("DeleteRowException", "The stream data could not be modified");
    }
    if (WnC.mU(sheetName))
    {
      throw Iym.l("DeleteRowException", "You must specify a sheet");
    }
    Jlf rowIds = new Jlf();
    Iyo.q("count", request);
    // The count must be a positive integer; when WnC.EC cannot parse it, the fallback -1 trips the
    // same error.
    int count = WnC.EC(request.nO("count"), -1);
    if (count <= 0)
    {
      throw Iym.l("DeleteRowException", "The row count to delete from the document was not a positive integer.");
    }
    Iyo.t("rowid", request.nj());
    int rowIdCount = request.nQ("rowid");
    if (rowIdCount != 0)
    {
      int rowId = -1;
      for (int i = 0; i < rowIdCount; i++)
      {
        // RowIds are 1-based, and any value below 0 stops the command before the workbook is
        // opened.
        rowId = WnC.EC(request.CQ("RowId", i), -1);
        if (rowId < 0)
        {
          throw Iym.l("DeleteRowException", "The RowId [{0}] is invalid.", new object[]{
            rowId
          });
        }
        rowIds.Add(rowId);
      }
    }
    bool recalculate = WnC.Ef(request.nO("recalculate"), true);
    IyP options = IyS.w(request);
    ISP workbook = null;
    try
    {
      workbook = ISo.H(options, false);
      workbook.y();
      ISm sheet = IyS.u(workbook, sheetName);
      ISf cells = sheet.K();
      if (rowIdCount == 0)
      {
        sheet.o();
        // With no RowIds, it deletes from X.v for T - v + 1 rows. For example, v=1 and T=10
        // deletes 10 rows starting at index 1.
        cells.IQ(cells.X.v, cells.X.T - cells.X.v + 1);
      }
      else
      {
        // Each listed row id deletes count rows starting at its 0-based index. Later ids are
        // shifted up by the rows already deleted above them.
        Jlf deletedIndexes = new Jlf();
        foreach (object rowId in rowIds)
        {
          int rowIndex = IyS.u((int) rowId);
          int shift = 0;
          for (int d = 0; d < deletedIndexes.N(); d++)
          {
            int deletedIndex = (int) deletedIndexes.y(d);
            if (deletedIndex < rowIndex)
            {
              // With count 2 and RowIds 5 then 10, the first deletes indexes 4 and 5. For index 9
              // the shift is min(2, 5) = 2, so rows are deleted from index 7. Capping at the gap
              // handles blocks that overlap an earlier deletion.
              shift += Math.Min(count, rowIndex - deletedIndex);
            }
          }
          cells.IQ(rowIndex - shift, count);
          deletedIndexes.Add(rowIndex);
          request.CO("RowId#", "" + rowId);
        }
      }
      if (recalculate)
      {
        workbook.g();
      }
      string file = request.nO("file");
      // CloseFile defaults to false here, unlike in w, and it picks UG(true) or UC(true) for
      // saving.
      if (WnC.Ef(request.nO("CloseFile"), false))
      {
        workbook.UG(true);
      }
      else
      {
        workbook.UC(true);
      }
      request.CO("file", file);
      request.CO("sheet", sheet.d());
      request.CX("Updated workbook: " + file, "" + count + " rows deleted from " + sheet.d());
    }
    finally
    {
      if (workbook != null && !ISo.e(options.A))
      {
        workbook.u();
      }
    }
  }
}

/// <summary>
/// Create-sheet command: loads the workbook when the file already exists, adds a sheet named by
/// "sheet" (default "sheet1"), and saves with UG(false).
/// </summary>
internal class Iyf : IyS, IXl
{
  public string FY()
  {
    return "";
  }

  public void FI(IDn request)
  {
    if (!IyS.c(request))
    {
      throw Iym.l("CreateException", "This Excel file version is not supported.");
    }
    string file = request.nO("file");
    IyP options = IyS.w(request);
    options.Q = true;
    ISP workbook = null;
    try
    {
      workbook = ISo.H(options, false);
      if (WnC.p(file))
      {
        workbook.y();
      }
      Iyo.o("sheet", request.nj());
      workbook.UW(IyS.t(request, "sheet", "sheet1"));
      workbook.UG(false);
    }
    finally
    {
      if (workbook != null && !ISo.e(options.A))
      {
        workbook.u();
      }
    }
  }
}

/// <summary>
/// ISC cell access over an IQW workbook engine. It registers itself for engine callbacks and keeps
/// a row and column cursor. It caches the sheet list and named ranges, and it refuses every write
/// when the source is a stream.
/// </summary>
internal class IyH : ISC, IQI
{
  public IyH(IQW workbook, IyP options)
  {
    this.workbook = workbook;
    this.options = options;
    // Column-format typing is on only when type detection resolved to -1.
    useColumnFormat = options.F == -1;
    Initialize();
  }

  /// <summary>
  /// Stream sources are attached with sH and then opened with an empty path; file sources open the
  /// path in dtr.
  /// </summary>
  public void Fh()
  {
    if (options.J)
    {
      workbook.sH((Stream) options.dtt);
      workbook.sw("");
      return;
    }
    workbook.sw(options.dtr);
  }

  /// <summary>
  /// Resets and disposes the engine, then closes a caller-supplied stream and ignores any error
  /// from that close.
  /// </summary>
  public void FL()
  {
    workbook.e("ResetWorkbook");
    workbook.Dispose();
    if (options.J)
    {
      Stream stream = (Stream) options.dtt;
      try
      {
        stream.Close();
      }
      catch (Exception)
      {
      }
    }
  }

  /// <summary>
  /// Overwrite holds when either the argument or the overwrite option is set, and the workbook is
  /// always saved to the original path dtr.
  /// </summary>
  public void Fs(bool overwrite)
  {
    EnsureWritable();
    workbook.o(overwrite || options.L);
    workbook.sg(options.dtr);
  }

  /// <summary>
  /// For an existing file, it appends a sheet at index count and selects it. Otherwise it selects
  /// sheet 0 of the new workbook. In both cases the selected sheet is then given the new name, and
  /// the sheet cache is dropped.
  /// </summary>
  public void FA(string sheetName)
  {
    EnsureWritable();
    if (WnC.p(options.dtr))
    {
      int count = workbook.N();
      workbook.Z(count);
      workbook.y(count);
    }
    else
    {
      workbook.y(0);
    }
    workbook.c(sheetName);
    sheets = null;
  }

  /// <summary>
  /// Selects the sheet through Fb, which throws for an unknown name, then removes it and drops the
  /// cached sheet list.
  /// </summary>
  public void FR(string sheetName)
  {
    EnsureWritable();
    Fb(sheetName);
    workbook.M();
    sheets = null;
  }

  /// <summary>
  /// Sheet info is built once and cached; FA and FR drop it, as they add or remove a sheet.
  /// </summary>
  public ISH[] Fs()
  {
    if (sheets == null)
    {
      int count = workbook.N();
      sheets = new ISH[count];
      for (int i = 0; i < count; i++)
      {
        workbook.y(i);
        ISH sheet = new ISH();
        sheet.k = workbook.i();
        sheet.Q = workbook.o();
        // j is the negation of the engine's l() flag for the selected sheet.
        sheet.j = !workbook.l();
        sheets[i] = sheet;
      }
    }
    return sheets;
  }

  /// <summary>
  /// Parses the engine's "ListNamedRanges" text once. Entries are split on ";" and then on "=". Any
  /// entry without exactly two parts, or whose reference contains "#REF!", is skipped.
  /// </summary>
  public JIR<string, string> FA()
  {
    if (namedRanges == null)
    {
      namedRanges = new JIR<string, string>();
      string list = workbook.e("ListNamedRanges");
      if (!WnC.mU(list))
      {
        foreach (string entry in WnC.CH(list, ";"))
        {
          string[] parts = WnC.CH(entry, "=");
          if (parts.Length == 2 && !parts[1].Contains("#REF!"))
          {
            string name = WnC.mt(parts[0]);
            namedRanges.hn(name, parts[1]);
          }
        }
      }
    }
    return namedRanges;
  }

  public string Fk(string name)
  {
    return workbook.e("NamedRange=" + name);
  }

  public string FR()
  {
    return workbook.e("RefDimension");
  }

  public int Fk()
  {
    return column;
  }

  public int Fn()
  {
    return row;
  }

  /// <summary>
  /// Reads the current cell. Calculation errors become null when ignorecalcerror is set. Null
  /// becomes "" under D, and "" becomes null under dtu. Values listed in NullValues become "" under
  /// D and null otherwise. Any other value is converted with FU() and the 1904 date flag, and the
  /// type argument is not used.
  /// </summary>
  public string Fn(string type)
  {
    string value = workbook.t();
    if (options.U && JRo.y(workbook.J(), value))
    {
      value = null;
    }
    if (value == null)
    {
      if (options.D)
      {
        value = "";
      }
    }
    else if (value.Equals(""))
    {
      if (options.dtu)
      {
        value = null;
      }
    }
    else if (WnC.Ex(options.W, value))
    {
      if (options.D)
      {
        value = "";
      }
      else
      {
        value = null;
      }
    }
    else
    {
      bool isDate = WnC.Ep(workbook.e("numberFormatCategory"), "Date&Time");
      string columnType = Iyo.M(workbook.t(column), isDate);
      string cellType = Iyo.M(workbook.S(), isDate);
      // When the column format says string but the cell holds a double, the value is first
      // formatted with the culture from options.y.
      if (useColumnFormat && WnC.Ep(cellType, "double") && WnC.Ep(columnType, "string"))
      {
        value = Iyo.f(value, options.y);
      }
      value = Iyo.u(value, FU(), f(), CultureInfo.InvariantCulture);
    }
    return value;
  }

  /// <summary>
  /// Same rules as Fn but reads through workbook.w(). A whitespace-only string counts as empty, and
  /// NullValues is not checked.
  /// </summary>
  public string FF()
  {
    string value = workbook.w();
    if (options.U && JRo.y(workbook.J(), value))
    {
      value = null;
    }
    if (value == null)
    {
      if (options.D)
      {
        value = "";
      }
    }
    else if (value.Trim().Equals(""))
    {
      if (options.dtu)
      {
        value = null;
      }
    }
    else
    {
      bool isDate = WnC.Ep(workbook.e("numberFormatCategory"), "Date&Time");
      string columnType = Iyo.M(workbook.t(column), isDate);
      string cellType = Iyo.M(workbook.S(), isDate);
      if (useColumnFormat && WnC.Ep(cellType, "double") && WnC.Ep(columnType, "string"))
      {
        value = Iyo.f(value, options.y);
      }
      value = Iyo.u(value, FU(), f(), CultureInfo.InvariantCulture);
    }
    return value;
  }

  /// <summary>
  /// Type name from the column format in column-format mode, otherwise from the cell's own format.
  /// The date flag comes from the "Date&amp;Time" number format category.
  /// </summary>
  public string FU()
  {
    return Iyo.M(useColumnFormat ? workbook.t(column) : workbook.S(), WnC.Ep(workbook.e("numberFormatCategory"), "Date&Time"));
  }

  /// <summary>
  /// Moving the row or column selects the single cell at the new cursor, so reads and writes that
  /// follow act on it.
  /// </summary>
  public void FF(int row)
  {
    this.row = row;
    workbook.K(this.row, column, 1, 1);
  }

  public void FU(int column)
  {
    this.column = column;
    workbook.K(row, this.column, 1, 1);
  }

  public void Fv(string value)
  {
    EnsureWritable();
    workbook.B(value);
  }

  public void FD(string type)
  {
    EnsureWritable();
    workbook.H(Iyo.r(type));
  }

  public void FE(string formula)
  {
    EnsureWritable();
    workbook.g(formula);
  }

  /// <summary>
  /// Applies the format to the whole current column, not to one cell.
  /// </summary>
  public void FT(string format)
  {
    EnsureWritable();
    workbook.S(column, format);
  }

  public void Fv()
  {
    workbook.u();
  }

  /// <summary>
  /// CE, CT, Cb and Cz pass their range straight to the engine and refuse stream sources. IyE's
  /// messages name them insertRows, insertColumns, deleteRows and deleteColumns.
  /// </summary>
  public void CE(int start, int count)
  {
    EnsureWritable();
    workbook.J(start, count);
  }

  public void CT(int start, int count)
  {
    EnsureWritable();
    workbook.c(start, count);
  }

  public void Cb(int start, int count)
  {
    EnsureWritable();
    workbook.i(start, count);
  }

  public void Cz(int start, int count)
  {
    EnsureWritable();
    workbook.d(start, count);
  }

  /// <summary>
  /// Finds the sheet by exact Q match under WnC.Ep and throws "Sheet is invalid" if none matches.
  /// It then selects the sheet and loads only that one, with ReadNullAsEmpty off.
  /// </summary>
  public void Fb(string sheetName)
  {
    ISH[] allSheets = Fs();
    int index = -1;
    for (int i = 0; i < allSheets.Length; i++)
    {
      if (WnC.Ep(sheetName, allSheets[i].Q))
      {
        index = i;
        break;
      }
    }
    if (index == -1)
    {
      throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{
        sheetName
      });
    }
    workbook.y(index);
    workbook.e("ReadNullAsEmpty=false");
    workbook.e("LoadSelectedSheet");
  }

  /// <summary>
  /// Any engine error while reading the Use1904Dates setting is treated as false.
  /// </summary>
  public bool f()
  {
    try
    {
      return WnC.Ef(workbook.e("Use1904Dates"), false);
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>
  /// Logs formula errors at level 3 only when a log file is set; the code is not logged.
  /// </summary>
  public void Gj(int code, string message)
  {
    if (!WnC.mU(options.E))
    {
      WXv.x(options.E).w(3, "Formula Error: {0}", new string[]{
        message
      });
    }
  }

  /// <summary>
  /// Only the function name and parameter reach the log; the argument array is not written.
  /// </summary>
  public void OF(string function, string parameter, string[] arguments)
  {
    if (!WnC.mU(options.E))
    {
      WXv.x(options.E).w(3, "Custom function: {0}, function parameter: {1}", new string[]{
        function, parameter
      });
    }
  }

  private void EnsureWritable()
  {
    if (options.J)
    {
      throw Iym.l("ExcelException", "The stream data could not be modified");
    }
  }

  /// <summary>
  /// Runs once from the constructor. DeleteOnSave is the inverse of the CloseFile option, and the
  /// load-all-sheets and calculation error settings come from options Q and U.
  /// </summary>
  private void Initialize()
  {
    workbook.w((IQI) this);
    workbook.e("DeleteOnSave=" + (!options.h));
    SetLoadAllSheets(options.Q);
    SetIgnoreCalculationErrors(options.U);
  }

  private void SetLoadAllSheets(bool flag)
  {
    if (flag)
    {
      workbook.e("LoadAllSheet=true");
      return;
    }
    else
    {
      workbook.e("LoadAllSheet=false");
      return;
    }
  }

  private void SetIgnoreCalculationErrors(bool flag)
  {
    if (flag)
    {
      workbook.e("IgnoreCalculationErrors=true");
      return;
    }
    else
    {
      workbook.e("IgnoreCalculationErrors=false");
      return;
    }
  }

  private IQW workbook;

  private IyP options;

  private int column;

  private int row;

  private ISH[] sheets;

  private JIR<string, string> namedRanges;

  private bool useColumnFormat;
}

/// <summary>
/// ISC cell access over a forward-only IQJ reader. Cells must be requested in row order, then
/// column order. A cell before the reader's position reads as null, and once the data is exhausted
/// every read returns null.
/// </summary>
internal class IyE : ISC, IQa
{
  public IyE(IQJ reader, IyP options)
  {
    this.reader = reader;
    this.options = options;
    useColumnFormat = options.F == -1;
  }

  /// <summary>
  /// The 1904 date flag is read once on open and reused by every value conversion.
  /// </summary>
  public void Fh()
  {
    if (options.J)
    {
      reader.M((Stream) options.dtt);
    }
    else
    {
      reader.c(options.dtr);
    }
    use1904Dates = l();
  }

  public void FL()
  {
    reader.r();
  }

  public void Fs(bool overwrite)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.save");
  }

  public void FA(string sheetName)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.create");
  }

  public void FR(string sheetName)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.delete");
  }

  /// <summary>
  /// No sheet list or named range map is available in this mode; callers get null.
  /// </summary>
  public ISH[] Fs()
  {
    return null;
  }

  public JIR<string, string> FA()
  {
    return null;
  }

  public string Fk(string name)
  {
    return reader.S("NamedRange=" + name);
  }

  public string FR()
  {
    return reader.S("Dimension");
  }

  /// <summary>
  /// Switches the reader only when the name differs from currentSheet, then resets the cursor to
  /// 0,0. Selecting the same sheet again does not move the reader back or clear endOfData.
  /// </summary>
  public void Fb(string sheetName)
  {
    if (!WnC.Ep(currentSheet, sheetName))
    {
      reader.w(sheetName);
      endOfData = !reader.V();
      currentSheet = sheetName;
    }
    row = 0;
    column = 0;
  }

  public int Fk()
  {
    return column;
  }

  public int Fn()
  {
    return row;
  }

  /// <summary>
  /// Moves the reader forward to the cursor cell. A cell already passed, or missing from the data,
  /// reads as null before the empty and null rules are applied. Reaching the end sets endOfData,
  /// and every later call returns null.
  /// </summary>
  public string Fn(string type)
  {
    if (endOfData)
    {
      return null;
    }
    string value = null;
    int position = FindCell(row, column);
    if (position == EndOfData)
    {
      endOfData = true;
    }
    else if (position == CellFound)
    {
      value = reader.f();
    }
    if (value == null)
    {
      if (options.D)
      {
        value = "";
      }
    }
    else if (value.Equals(""))
    {
      if (options.dtu)
      {
        value = null;
      }
    }
    else
    {
      value = Iyo.u(value, type, use1904Dates, CultureInfo.InvariantCulture);
    }
    return value;
  }

  /// <summary>
  /// Same as Fn but reads through reader.M() and always converts as "string".
  /// </summary>
  public string FF()
  {
    if (endOfData)
    {
      return null;
    }
    string value = null;
    int position = FindCell(row, column);
    if (position == EndOfData)
    {
      endOfData = true;
    }
    else if (position == CellFound)
    {
      value = reader.M();
    }
    if (value == null)
    {
      if (options.D)
      {
        value = "";
      }
    }
    else if (value.Equals(""))
    {
      if (options.dtu)
      {
        value = null;
      }
    }
    else
    {
      value = Iyo.u(value, "string", use1904Dates, CultureInfo.InvariantCulture);
    }
    return value;
  }

  /// <summary>
  /// Returns "string" at the end of data or for a cell the reader has already passed. Otherwise the
  /// type comes from the format of the current column or of the cell, depending on useColumnFormat.
  /// </summary>
  public string FU()
  {
    if (endOfData)
    {
      return "string";
    }
    int position = FindCell(row, column);
    if (position == EndOfData)
    {
      endOfData = true;
      return "string";
    }
    if (position == CellFound)
    {
      return Iyo.B(useColumnFormat ? reader.y(reader.u()) : reader.N());
    }
    else
    {
      return "string";
    }
  }

  /// <summary>
  /// Only stores the cursor; the reader moves on the next read through FindCell.
  /// </summary>
  public void FF(int row)
  {
    if (row != this.row)
    {
      this.row = row;
    }
  }

  public void FU(int column)
  {
    if (column != this.column)
    {
      this.column = column;
    }
  }

  public void Fv(string value)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellValue");
  }

  public void FD(string type)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellType");
  }

  public void FE(string formula)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellFormula");
  }

  public void FT(string format)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setColFormat");
  }

  public void Fv()
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.recalculate");
  }

  public void CE(int start, int count)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.insertRows");
  }

  public void CT(int start, int count)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.insertColumns");
  }

  public void Cb(int start, int count)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.deleteRows");
  }

  public void Cz(int start, int count)
  {
    new IDH("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.deleteColumns");
  }

  /// <summary>
  /// Reads the reader's "Use1904" setting, which Fh caches in use1904Dates.
  /// </summary>
  public bool l()
  {
    return WnC.Ef(reader.S("Use1904"), false);
  }

  /// <summary>
  /// Logs at level 1 only when a log file is configured.
  /// </summary>
  public void GW(int code, string message)
  {
    if (!WnC.mU(options.E))
    {
      WXv.x(options.E).w(1, "Error: {0}", new string[]{
        message
      });
    }
  }

  /// <summary>
  /// Checks the reader's current cell before each advance, so a cell already under the reader is
  /// found without moving. For example, with the reader at row 2, column 3, target (2,1) returns
  /// CellPassed, while target (2,5) advances until it reaches or passes column 5. When reader.V()
  /// returns false, the result is EndOfData.
  /// </summary>
  private int FindCell(int targetRow, int targetColumn)
  {
    do
    {
      int currentRow = reader.H();
      int currentColumn = reader.u();
      if (currentRow > targetRow || currentRow == targetRow && currentColumn > targetColumn)
      {
        return CellPassed;
      }
      if (currentRow == targetRow && currentColumn == targetColumn)
      {
        return CellFound;
      }
    }
    while (reader.V());
    return EndOfData;
  }

  private IQJ reader;

  private IyP options;

  private bool useColumnFormat;

  private bool endOfData;

  private string currentSheet;

  private bool use1904Dates;

  /// <summary>
  /// Both start at -1 until Fb resets them to 0.
  /// </summary>
  private int row = -1;

  private int column = -1;

  private static int CellFound = 1;

  private static int EndOfData = 2;

  private static int CellPassed = 3;
}
}
