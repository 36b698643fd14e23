/*
 * Appends rows, deletes rows and creates worksheets in .xlsx/.xlsm workbooks, and closes
 * per-connection state, all through helpers inherited from Qim. Qic and QiY check the version and
 * extension with G, get a workbook from D, select the sheet with M, and write through Qix, which
 * passes each call to an imk engine. QiG instead builds a fresh Qix and saves it directly. Without
 * BufferChanges each change is saved at once; with it the workbook stays in the static workbooks
 * map until QiV's close saves it to its own file. Both static maps are read and written only while
 * holding the shared lock Q, and errors are built by QiH.Q, which can swap in a translated
 * message.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace rxo150M {
  internal partial class Qim {
    /// <summary>
    /// Compared against the lowered extension in G, so an upper-case extension such as .XLSX still
    /// matches.
    /// </summary>
    private static string[] supportedExtensions = new string[]{".xlsx",".xlsm"};
    /// <summary>
    /// Output pattern used by r to format date/time cells.
    /// </summary>
    private static of dateFormatter = new of("yyyy-MM-dd'T'HH:mm:ss.S");
    /// <summary>
    /// Reader cache keyed by connection id, then by table name, filled by x and emptied by C and A.
    /// </summary>
    private static oJ<string, oJ<string, QiW>> tables = new oJ<string, oJ<string, QiW>>();
    /// <summary>
    /// Workbooks kept between calls for a connection; D adds one only when BufferChanges is set,
    /// and A saves and removes it.
    /// </summary>
    private static oJ<string, Qix> workbooks = new oJ<string, Qix>();

    /// <summary>
    /// Single lock that guards both static maps.
    /// </summary>
    protected internal static object Q = new object();

    /// <summary>
    /// True only when version is exactly "2007" or "AUTO" and the extension from Wo.sv is in
    /// supportedExtensions; any other version returns false without the extension being checked.
    /// </summary>
    protected internal static bool G(Hm settings) {
      string version = settings.us("version");
      string extension = Wo.sv(settings.us("file"));
      bool supported = false;
      bool otherVersion = version.CompareTo("2007") != 0 && version.CompareTo("AUTO") != 0;
      if (!otherVersion) {
        supported = extension != null && System.Array.IndexOf(Qim.supportedExtensions, extension.ToLower()) > -1;
      }
      return supported;
    }

    /// <summary>
    /// Returns the cached reader for this connection and table, or builds one, calls e on it and
    /// caches it through x.
    /// </summary>
    protected internal QiW O(string table, Hm settings) {
      string connectionId = settings.us("connectionid");
      if (Wo.sE(connectionId)) {
        throw QiH.Q("CoreException", "The connection Id was not specified.");
      }

      object lockObject;
      // The lock covers only the cache lookup; the reader is built and e is called after it is
      // released.
      System.Threading.Monitor.Enter(lockObject = Q);
      try {
        if (Qim.tables.ContainsKey(connectionId) && Qim.tables.C(connectionId).ContainsKey(table)) {
          return Qim.tables.C(connectionId).C(table);
        }
      } finally {
        System.Threading.Monitor.Exit(lockObject);
      }

      Qim.oo headerLocation = this.J(settings);
      // Passing false means D only looks in the cache and never opens the file, so a null here
      // means no buffered workbook exists for the connection.
      Qix workbook = this.D(settings, false);
      QiW reader;
      // A buffered workbook always gets Qin; otherwise Qin is used for NoneVertical or Left
      // headers and Qid for every other header location.
      if (workbook != null) {
        reader = new Qin(settings);
      } else {
        if (Qim.oo.NoneVertical == headerLocation || Qim.oo.Left == headerLocation) {
          reader = new Qin(settings);
        } else {
          reader = new Qid(settings);
        }
      }

      reader.e();
      this.x(connectionId, table, reader);
      return reader;
    }

    /// <summary>
    /// Returns the cached workbook for the connection; when none is cached and create is true it
    /// opens one with f, and otherwise returns null.
    /// </summary>
    protected internal Qix D(Hm settings, bool create) {
      string connectionId = settings.us("connectionid");
      if (Wo.sE(connectionId)) {
        throw QiH.Q("CoreException", "The connection Id was not specified.");
      }
      object lockObject;
      System.Threading.Monitor.Enter(lockObject = Qim.Q);
      try {
        if (Qim.workbooks.ContainsKey(connectionId)) {
          return Qim.workbooks.C(connectionId);
        } else {
          if (create) {
            Qix workbook = this.f(settings);
            bool bufferChanges = Wo.b(settings.us("BufferChanges"), false);
            if (bufferChanges) {
              // Only buffered workbooks are cached, so without BufferChanges each call opens a new
              // workbook that the caller must save itself.
              Qim.workbooks.W(connectionId, workbook);
            }
            return workbook;
          }
        }
      } finally {
        System.Threading.Monitor.Exit(lockObject);
      }
      return null;
    }

    /// <summary>
    /// Calls va on every cached reader of the connection and drops them, then saves any buffered
    /// workbook to the file it was opened from, overwriting it, and drops it too.
    /// </summary>
    protected internal void A(string connectionId) {
      object lockObject;
      System.Threading.Monitor.Enter(lockObject = Qim.Q);
      try {
        if (Qim.tables.ContainsKey(connectionId)) {
          for (ox keys = Qim.tables.C(connectionId).M(); keys.vt();) {
            QiW reader = Qim.tables.C(connectionId).C((string)keys.vs());
            if (reader != null) {
              reader.va();
            }
          }
          Qim.tables.O(connectionId);
        }

        if (Qim.workbooks.ContainsKey(connectionId)) {
          Qix workbook = Qim.workbooks.C(connectionId);
          // Clears LoadAllSheet before the save, the same step V and QiY take before they save.
          workbook.V(false);
          this.C(workbook, workbook.U(), true);
          Qim.workbooks.O(connectionId);
        }
      } finally {
        System.Threading.Monitor.Exit(lockObject);
      }
    }

    /// <summary>
    /// Calls va on one cached reader and removes it, leaving the connection's other tables cached.
    /// </summary>
    protected internal void C(string table, Hm settings) {
      string connectionId;

      object lockObject;
      System.Threading.Monitor.Enter(lockObject = Qim.Q);
      try {
        connectionId = settings.us("connectionid");
        if (Qim.tables.ContainsKey(connectionId) && Qim.tables.C(connectionId).ContainsKey(table)) {
          QiW reader = Qim.tables.C(connectionId).C(table); 
          if (reader != null) {
            reader.va();
          }
          Qim.tables.C(connectionId).O(table);
        }
      } finally {
        System.Threading.Monitor.Exit(lockObject);
      }
    }

    /// <summary>
    /// Creates the connection's inner map on its first table; a reader already stored under the
    /// same table name is passed to W again with the new one.
    /// </summary>
    protected internal void x(string connectionId, string table, QiW reader) {
      object lockObject;
      System.Threading.Monitor.Enter(lockObject = Qim.Q);
      try {
        if (Qim.tables.ContainsKey(connectionId)) {
          Qim.tables.C(connectionId).W(table, reader);
        } else {
          Qim.tables.W(connectionId, new oJ<string, QiW>());
          Qim.tables.C(connectionId).W(table, reader);
        }
      } finally {
        System.Threading.Monitor.Exit(lockObject);
      }
    }

    /// <summary>
    /// Writes each cell/value pair into the workbook, optionally recalculates, saves unless
    /// BufferChanges is set, and reports file, sheet, range and the 1-based RowId back through
    /// settings.
    /// </summary>
    protected internal void V(Qix workbook, Hm settings, string range, int row) {
      Qim.oo headerLocation = this.J(settings);
      bool allowFormula = Wo.b(settings.us("allowformula"), false);
      // Cell names are rewritten for the target row by ResolveCells before any count checks run.
      string[] cells = this.ResolveCells(this.GetValues(settings, "cell"), row, headerLocation);
      string[] values = this.GetValues(settings, "value");
      string[] dataTypes = this.GetValues(settings, "dataType");
      // Values may outnumber nothing: the counts must be equal, and an empty cell list is rejected
      // first.
      if (cells.Length == 0) {
        throw QiH.Q("CoreException", "No cells specified");
      }
      if (cells.Length != values.Length) {
        throw QiH.Q("CoreException", "The cells and values must match.");
      }
      for (int index = 0; index < cells.Length; ++index) {
        // A value is treated as a formula only when it starts with "=" and allowformula is set;
        // the "=" is dropped before it is passed to n.
        if (values[index] != null && values[index].StartsWith("=") && allowFormula) {
          workbook.e(cells[index]);
          workbook.n(values[index].Substring(1));
        } else {
          workbook.e(cells[index]);
          // Data types are optional per cell; a missing entry uses type code 0, the same code H
          // gives empty or unknown names.
          if (dataTypes != null && dataTypes.Length > index) {
            workbook.p(this.H(dataTypes[index]));
          } else {
            workbook.p(0);
          }
          workbook.A(values[index]);
        }
      }

      bool recalculate = Wo.b(settings.us("recalculate"), false);
      if (recalculate) {
        workbook.ew();
      }

      string file = settings.us("file");
      bool bufferChanges = Wo.b(settings.us("BufferChanges"), false);
      if (!bufferChanges) {
        workbook.V(false);
        this.C(workbook, file, true);
      }
      // Re-sets "file" on settings, this time as an output, next to the sheet, range and RowId
      // outputs.
      settings.uc("file", file); 
      settings.uc("sheet", workbook.G());
      settings.uc("range", range);
      // Turns the 0-based row back into 1-based: row 4 is reported as RowId "5".
      settings.uc("RowId", "" + (row + 1));
      settings.uI("Updated workbook: " + file, "Cell updated in " + workbook.G());
    }

    /// <summary>
    /// Opens the workbook named by the "file" setting, with LoadAllSheet on only when
    /// hascrosssheetreferences is set.
    /// </summary>
    protected internal Qix f(Hm settings) {
      Qix workbook = new Qix(settings.us("logfile"));
      bool ignoreCalcError = Wo.b(settings.us("ignorecalcerror"), false);
      bool loadAllSheets = false;
      string file = settings.us("file");
      if (Wo.b(settings.us("hascrosssheetreferences"), false)) {
        loadAllSheets = true;
      }
      // Both engine flags are set before C hands the file name to the engine.
      workbook.V(loadAllSheets);
      workbook.M(ignoreCalcError);
      workbook.C(file);
      return workbook;
    }

    /// <summary>
    /// Passes the overwrite flag to the engine and then the target file name; used by every save
    /// path here.
    /// </summary>
    protected internal void C(Qix workbook, string file, bool overwrite) {
      workbook.W(overwrite);
      workbook.f(file);
    }

    /// <summary>
    /// Resolves the sheet text to a sheet name and an optional range, makes that sheet current on
    /// the workbook, and returns the range.
    /// </summary>
    protected internal string M(string sheet, Qix workbook) { 
      string sheetName = sheet;
      string range = "";
      int index = -1;
      // The form "sheet#range" is split at the '#' position; with no '#' the whole text is first
      // looked up as a named range.
      if ((index = sheet.IndexOf('#')) > -1) {
        sheetName = rU.t(sheet, 0, index);
        range = rU.M(sheet, index + 1);
      } else {
        string namedRange = workbook.r(sheet);
        if (!Wo.sE(namedRange)) {
          // A named range is split at its "!" only when "!" is past the first character; otherwise
          // the input text stays the sheet name and the range stays empty.
          index = namedRange.IndexOf("!");
          if (index > 0) {
            sheetName = rU.t(namedRange, 0, index);
            // Surrounding single quotes are removed from the sheet part of a named range.
            if (sheetName.StartsWith("'") && sheetName.EndsWith("'")) {
              sheetName = rU.t(sheetName, 1, sheetName.Length - 1);
            }
            range = Wo.O(rU.M(namedRange, index + 1), "$", "");
          }
        }
      }

      int sheetIndex;
      // Each sheet is made current in turn until rU.i matches its name, so on success the matched
      // sheet is left selected for the caller.
      for (sheetIndex = 0; sheetIndex < workbook.e(); sheetIndex++) {
        workbook.l(sheetIndex);
        if (rU.i(sheetName, workbook.G())) {
          break;
        }
      }
      // Reaching the sheet count means nothing matched; the error quotes the original text.
      if (sheetIndex == workbook.e()) {
        throw QiH.Q("CoreException", "Sheet is invalid: {0}", sheet);
      }
      return range;
    }

    /// <summary>
    /// Maps headerlocation to an oo value: an empty or missing setting gives None, while a
    /// non-empty value that matches none of the known words gives NoneVertical.
    /// </summary>
    protected internal Qim.oo J(Hm settings) {
      string location = settings.us("headerlocation");
      if (!Wo.sE(location)) {
        string lowered = location.ToLower();
        if (lowered.CompareTo("top") == 0) {
          return Qim.oo.Top;
        } else {
          if (lowered.CompareTo("bottom") == 0) {
            return Qim.oo.Bottom;
          } else {
            if (lowered.CompareTo("none") == 0) { 
              return Qim.oo.None;
            } else {
              if (lowered.CompareTo("left") == 0) {
                return Qim.oo.Left;
              } else {
                if (lowered.CompareTo("right") == 0) {
                  return Qim.oo.Right;
                } else {
                  if (lowered.CompareTo("nonevertical") == 0) {
                    return Qim.oo.NoneVertical;
                  } else {
                   return Qim.oo.NoneVertical;
                  }
                }
              }
            }
          }
        }
      }
      return Qim.oo.None;
    }

    /// <summary>
    /// Names an od type; Error and any other value fall back to "string".
    /// </summary>
    protected internal string p(Qim.od type) {
      switch(type) {
        case Qim.od.String: 
          return "string";
        case Qim.od.Double: 
          return "double";
        case Qim.od.Bool: 
          return "bool";
        case Qim.od.DateTime: 
          return "datetime";
        default: 
          return "string";
      }
    }

    /// <summary>
    /// Gives the engine type code for a data type name: 1 for double or datetime, 2 for bool, and 0
    /// for empty or anything else.
    /// </summary>
    protected internal int H(string dataType) {
      if (Wo.sE(dataType)) {
        return 0;
      } else {
        if (rU.i(dataType, "double") || rU.i(dataType, "datetime")) {
          return 1;
        } else {
          if (rU.i(dataType, "bool")) {
            return 2;
          } else {
            return 0;
          }
        }
      }
    }

    /// <summary>
    /// Makes names unique in place by appending a counter to later duplicates and returns the same
    /// array.
    /// </summary>
    protected internal string[] k(string[] names) {
      Qio<string, string> seen = new Qio<string, string>();
      for (int index = 0; index < names.Length; ++index) {
        string name = names[index];
        string key = name.ToLower();
        int suffix = 0;
        // The counter grows until the key is not yet recorded; if seen.C is true for keys stored
        // by seen.V, then Id, id, ID become Id, id1, ID2.
        while (seen.C(key)) {
          key = name.ToLower() + (++suffix);
        }

        if (suffix > 0) {
          name = name + suffix;
        }

        names[index] = name;
        // The suffixed name is the one recorded, so a later plain name equal to it, such as id1,
        // is renamed in turn.
        seen.V(name.ToLower(), "");
      }
      return names;
    }

    /// <summary>
    /// Fills gaps in range from defaults: a fully unset range is replaced by the defaults object
    /// itself, otherwise each negative bound is copied over in place.
    /// </summary>
    protected internal Qik J(Qik range, Qik defaults) {
      if (range.U()) {
        range = defaults;
      } else {
        if (range.bey < 0) {
          range.bey = defaults.bey;
        }
        if (range.d < 0) {
          range.d = defaults.d;
        }
        if (range.c < 0) {
          range.c = defaults.c;
        }
        if (range.s < 0) {
          range.s = defaults.s;
        }
      }
      return range;
    }


    /// <summary>
    /// Collects every indexed value of a parameter, such as cell# or value#, in index order; an
    /// absent parameter gives an empty array.
    /// </summary>
    private string[] GetValues(Hm settings, string name) {
      PG parameters = settings.vN();
      int count = parameters.vv(name);
      string[] values = new string[count];
      for (int index = 0; index < count; ++index) {
        values[index] = parameters.vj(name, index);
      }
      return values;
    }

    /// <summary>
    /// Rewrites each cell name for the target row based on the header location; the header
    /// locations Bottom and Right leave names unchanged.
    /// </summary>
    private string[] ResolveCells(string[] cells, int row, Qim.oo headerLocation) {
      if ((cells.Length) <= 0) {
        return cells;
      }
      string[] resolved = new string[cells.Length];
      for (int index = 0; index < resolved.Length; index++) {
        string cell = cells[index];
        if (cell == null || cell.Length == 0) {
          throw QiH.Q("CoreException", "The cell name cannot be null");
        }
        switch(headerLocation) {
          case Qim.oo.Top:
          case Qim.oo.None:
            // With header location None a name that passes Qif.A is kept as given; every other Top
            // or None name is lowered and given the 1-based row, so "B" at row 4 becomes "b5".
            if (!(((headerLocation == Qim.oo.None)) && Qif.A(cell))) {
              cell = cell.ToLower() + (row + 1);
            }
            break;
          case Qim.oo.Left:
          case Qim.oo.NoneVertical:
            // In the vertical layouts the first character of the name is replaced by Qif.p of the
            // row.
            cell = Qif.p(row) + rU.M(cell, 1);
            break;
        }
        resolved[index] = cell; 
      }
      return resolved;
    }

    /// <summary>
    /// Classifies the current cell from the engine's type code, using the number format category to
    /// tell dates from plain numbers.
    /// </summary>
    public Qim.od e(Qix workbook) { 
      int cellType = workbook.ee();
      switch(cellType) {
        case 0: 
        case 4: 
          return Qim.od.String; 
        case 2: 
          return Qim.od.Bool; 
        case 3: 
          return Qim.od.Error;
        case 1: 
          if ("Date&Time".Equals(workbook.f())) {
            return Qim.od.DateTime;
          } else {
            return Qim.od.Double;
          }
        default:
          return Qim.od.String;
      }
    }

    /// <summary>
    /// Formats a raw cell value for output according to its type; anything unparsed, and String or
    /// Error values, are returned unchanged.
    /// </summary>
    public string r(string value, Qim.od type, bool use1904Dates) {
      double[] number = new double[1];

      switch(type) {
        case Qim.od.Bool: 
          // Only "0" is false; every other value, including the empty string, becomes "TRUE".
          if (value.Equals("0")) {
            return "FALSE";
          } else {
            return "TRUE";
          }
        case Qim.od.DateTime: 
          // Dates are parsed into number[0] by Qif.J and converted with the workbook's 1904
          // setting; when parsing fails the switch breaks and the raw text is returned.
          if (Qif.J(value, number)) {
            System.DateTime date = Qif.x(number[0], use1904Dates);
            return dateFormatter.p(date);
          }
          break;
        case Qim.od.Double: 
          if (Qif.J(value, number)) {
            return number[0] + "";
          }
          break;
      }
      return value;
    }
  }




  /// <summary>
  /// Appends one row, or one column for vertical layouts, after the sheet's data or at an explicit
  /// RowId, then writes the cells through V.
  /// </summary>
  internal class Qic : Qim, Ui {
    /// <summary>
    /// Returns the operation's description and its inputs and outputs as markup.
    /// </summary>
    public string o() {
      string o = "<rsb:info desc='Append a record to an excel sheet.'>" +
                    "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />" +
                    "<input name=file desc='The path to the Excel workbook.' required=true/>" +
                    "<input name=sheet desc='The name of the Excel worksheet.' required='true' default='sheet1'/>" +
                    "<input name=RowId     desc='The index of the row appended to the document' default='range.right+1'/>" +
                    "<input name=cell#   desc='The cells you want to update.' required='true'/>" +
                    "<input name=value#  desc='The values you want to set to the range.' default='' required='true'/>" +
                    "<input name=allowformula    desc='If true, the cell value starts with equal sign(=) will be treated as formula.' default='true'/>" +
                    "<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>" +
                    "<input name=ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" +
                    "<input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' />" +
                    "<output name=file   desc='The name of Excel workbook updated.'/>" +
                    "<output name=sheet  desc='The name of the Excel worksheet updated.'/>" +
                    "<output name=RowId     desc='The index of the row appended to the document'/>" +
                    "</rsb:info>";
      return o;
    }

    public void h(Hm settings) {
      if (Qim.G(settings)) {
        string sheet = settings.us("sheet");
        if (Wo.sE(sheet)) {
          throw QiH.Q("AppendException", "You must specify a sheet");
        }
        Qix workbook = this.D(settings, true);
        // M also makes the named sheet current, which the row calls below depend on.
        string range = this.M(sheet, workbook);
        workbook.ev();
        string rowId = settings.us("RowId");
        Qim.oo headerLocation = this.J(settings);
        int row = 0;
        if (!Wo.sE(rowId)) {
          // RowId is 1-based; RowId 1 gives row 0, and anything below 1 is rejected.
          row = Wo.sG(rowId) - 1;
          if (row < 0) {
            throw QiH.Q("AppendException", "The RowId [{0}] is invalid.", rowId);
          }

          // Bottom and Right match no case, so no insert call is made and the row is used as
          // given.
          switch(headerLocation) {
            case Qim.oo.Left: //left
            case Qim.oo.NoneVertical: // nonevertical
              workbook.e(row, 1);
              break;
            case Qim.oo.Top: //top
            case Qim.oo.None: //none
              workbook.G(row, 1);
              break;
          }
        } else {
          // Bounds come from the given range, with missing parts taken from the sheet's
          // RefDimension.
          Qik bounds = this.J(Qik.H(range), Qik.H(workbook.A()));
          switch(headerLocation) {
            case Qim.oo.Left: //left
            case Qim.oo.NoneVertical: // nonevertical
              // Vertical layouts append after the last column (s), the others after the last row
              // (d); for Bottom and Right row stays 0.
              row = bounds.s + 1;
              workbook.e(row, 1); //left
              break;
            case Qim.oo.Top: //top
            case Qim.oo.None: //none
              row = bounds.d + 1;
              workbook.G(row, 1); //top
              break;
          }
        }
        this.V(workbook, settings, range, row);
      } else {
        throw QiH.Q("AppendException", "This Excel file version is not supported.");
      }
    }
  }



  /// <summary>
  /// Rectangular cell range bounds, where bey and d are the first and last row and c and s the
  /// first and last column; -1 marks an unset bound.
  /// </summary>
  internal class Qik {
    public static Qik V = new Qik();
    public int bey = -1;
    public int c = -1;
    public int s = -1;
    public int d = -1;

    /// <summary>
    /// Returns the index of the first ':', or -1 when there is none.
    /// </summary>
    private static int FindColon(string text) {
      int length = text.Length;
      int index = 0;
      while (index < length) {
        if (text[index] == ':') {
          return index;
        }
        index++;
      }
      return -1;
    }

    /// <summary>
    /// Parses "first:last" or a single cell into bounds, ordering each pair so the smaller value
    /// comes first.
    /// </summary>
    public static Qik H(string cellRange) {
      Qik result = new Qik();
      int colon = -1;
      if ((colon = Qik.FindColon(cellRange)) != -1) {
        string first = rU.t(cellRange, 0, colon);
        string last = rU.M(cellRange, colon + 1);

        // Qif.H packs a cell position into a long: the low 32 bits hold the column and the high 32
        // bits the row.
        long position = Qif.H(first);
        int firstColumn = (int)position;
        int firstRow = (int)((position >> 32) & 0xffffffff);

        position = Qif.H(last);
        int lastColumn = (int)position;
        int lastRow = (int)((position >> 32) & 0xffffffff);

        // A negative last value is never swapped, so an open end stays in d or s for J to fill
        // later; for first row 7 and last row 3 the result is bey 3, d 7.
        if (lastRow >= 0 && lastRow < firstRow) {
          result.bey = lastRow;
          result.d = firstRow;
        } else {
          result.bey = firstRow;
          result.d = lastRow;
        }

        if (lastColumn >= 0 && lastColumn < firstColumn) {
          result.c = lastColumn;
          result.s = firstColumn;
        } else {
          result.c = firstColumn;
          result.s = lastColumn;
        }
      } else {
        string first = cellRange;
        long position = Qif.H(first);
        // A single cell gives equal first and last bounds in both directions.
        result.c = result.s = (int)position;
        result.bey = result.d =  (int)((position >> 32) & 0xffffffff);
      }
      return result;
    }

    /// <summary>
    /// Row count, inclusive: bey 2 and d 5 give 4.
    /// </summary>
    public int W() {
      return (this.d - this.bey) + 1;
    }

    /// <summary>
    /// Column count, inclusive, from c to s.
    /// </summary>
    public int O() {
      return (this.s - this.c) + 1;
    }

    /// <summary>
    /// True only when all four bounds still hold their -1 default.
    /// </summary>
    public bool U() {
      return this.bey == -1 && this.d == -1 && this.c == -1 && this.s == -1;
    }
  }

  /// <summary>
  /// Closes a connection by releasing its cached readers and saving any buffered workbook.
  /// </summary>
  internal class QiV : Qim, Ui {
    public string o() {
      string o = "<rsb:info desc='Close an Excel connection.'>" +
                   "<input name=connectionid   desc='The connection id.'/>" +
                   "<output name=success  desc='True if the connection is closed successfully.'/>" +
                   "</rsb:info>";
      return o;
    }

    public void h(Hm settings) {
      string connectionId = settings.us("connectionid");
      // Without a connection id nothing is done and no success output is set.
      if (!Wo.sE(connectionId)) {
        this.A(connectionId);
        settings.uc("success", "true");
        settings.vB();
      }
    }
  }



  /// <summary>
  /// Creates a new workbook file with one named sheet and an optional header row of column names.
  /// </summary>
  internal class QiG : Qim, Ui {
    public string o() {
      string o = "<rsb:info desc='Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.'>" +
                  "<input name=file desc='The path to the Excel workbook.' required=true/>" +
                  "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />" +
                  "<input name=overwrite   desc='Indicates whether to overwrite the file if it already exists.' value='true,false' default='false'/>" +
                  "<input name=sheet       desc='The name of the Excel worksheet to create inside the workbook.' default='sheet1' required='true'/>" +
                  "<input name=columnnames desc='Comma-separated list of column names if are creating an empty spreadsheet, that is, not specifying &apos;feed&apos;. Column names cannot contain whitespace.'/>" +
                  "<output name=file       desc='The name of Excel workbook updated.' />" +
                  "<output name=sheet      desc='The name of the Excel worksheet to created inside the workbook. May be different from the &apos;sheet&apos; specified if the name conflicts with one already existing.' />" +
                  "</rsb:info>";
      return o;
    }

    public void h(Hm settings) {
      if (Qim.G(settings)) {
        Qix workbook = new Qix(settings.us("logfile"));
        string file = settings.us("file");
        bool overwrite = Wo.b(settings.us("overwrite"), false);
        // An existing file is rejected unless overwrite is set; the same flag is passed on to the
        // save.
        if (Wo.sy(file)) {
          if (!overwrite) {
            throw QiH.Q("CreateException", "File exists and overwrite was set to false.");
          }
        }
        workbook.O(settings.us("sheet"));
        string columnNames = settings.us("columnnames");
        string[] columns = new string[0];
        if (!Wo.sE(columnNames)) {
          // Column names are written left to right in row 0, one cell per name.
          columns = Wo.LR(columnNames, ",");
        }

        for (int index = 0; index < columns.Length; ++index) {
          workbook.R(0, index, 1, 1);
          workbook.A(columns[index]);
        }
        this.C(workbook, file, overwrite);
      } else {
        throw QiH.Q("CreateException", "This Excel file version is not supported.");
      }
    }
  }



  /// <summary>
  /// Deletes count rows, or columns for vertical layouts, starting at a 1-based RowId, then
  /// optionally recalculates and saves.
  /// </summary>
  internal class QiY : Qim, Ui {
    public string o() {
      string o = "<rsb:info desc='Delete the row by RowId in an Excel worksheet.'>" +
                "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />" +
                "<input name=file desc='The path to the Excel workbook.' required=true/>" +
                "<input name=sheet desc='The name of the Excel worksheet.' required='true' default='sheet1'/>" +
                "<input name=RowId              desc='The start row index to de deleted from the document. Starts from 1.' required='true'/>" +
                "<input name=count           desc='The count of rows to be deleted from the document.' required='true'/>" +
                "<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>" +
                "<input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" +
                "<input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' />" +
                "<output name=file           desc='The name of Excel workbook updated.'/>" +
                "<output name=sheet          desc='The name of the Excel worksheet updated.'/>" +
              "</rsb:info>";
      return o;
    }

    public void h(Hm settings) {
      if (Qim.G(settings)) {
        string sheet = settings.us("sheet");
        if (Wo.sE(sheet)) {
          throw QiH.Q("DeleteRowException", "You must specify a sheet");
        }
        // Both numbers default to -1 when not given, which fails the checks below.
        int rowId = Wo.A(settings.us("RowId"), -1);
        if (rowId < 0) {
          throw QiH.Q("DeleteRowException", "The RowId [{0}] is invalid.", rowId);
        }
        int count = Wo.A(settings.us("count"), -1);
        if (count <= 0) {
          throw QiH.Q("DeleteRowException", "The row count to delete from the document was not a positive integer.");
        }
        Qix workbook = this.D(settings, true);
        this.M(sheet, workbook);
        workbook.ev();
        Qim.oo headerLocation = this.J(settings);
        // Bottom and Right match no case, so nothing is deleted, though the workbook is still
        // saved.
        switch(headerLocation) {
          case Qim.oo.Left: //left
          case Qim.oo.NoneVertical: // nonevertical
            workbook.f(rowId - 1, count);
            break;
          case Qim.oo.Top: //top
          case Qim.oo.None: //none
            workbook.A(rowId - 1, count);
            break;
        }

        bool recalculate = Wo.b(settings.us("recalculate"), false);
        if (recalculate) {
          workbook.ew();
        }

        string file = settings.us("file");
        bool bufferChanges = Wo.b(settings.us("BufferChanges"), false);
        if (!bufferChanges) {
          workbook.V(false);
          this.C(workbook, file, true);
        }
        settings.uc("file", file);
        settings.uc("sheet", workbook.G());
        settings.uI("Updated workbook: " + file, ""+count+" rows deleted from " + workbook.G());
      } else {
        throw QiH.Q("DeleteRowException", "This Excel file version is not supported.");
      }
    }
  }



  /// <summary>
  /// Wraps an imk engine, turning each workbook operation into an engine call or a named engine
  /// setting, and logs formula errors to an optional file.
  /// </summary>
  internal class Qix : Qia {
    private imk engine;
    private string logFile;
    private string fileName;

    public Qix(string logFilePath) {
      engine = new imk();
      // Hands this object to the engine, which is where vI and K take part.
      engine.p(this);
      logFile = logFilePath;
      // Sets InsertWithFormat to false for every workbook created here.
      engine.i("InsertWithFormat=false");
    }

    public int e() {
      int count = engine.n();
      return count;
    }

    public string G() {
      string name = engine.T();
      return name;
    }

    public string A() {
      string dimension = engine.i("RefDimension");
      return dimension;
    }

    public string f() {
      string category = engine.i("NumberFormatCategory");
      return category;
    }

    public string r(string name) {
      string range = engine.i("NamedRange=" + name);
      return range;
    }

    /// <summary>
    /// Returns the name last passed to C, or null if C was never called.
    /// </summary>
    public string U() {
      return fileName;
    }

    public string p() {
      string ranges = engine.i("ListNamedRanges");
      return ranges;
    }

    /// <summary>
    /// Reports false when the engine raises HG for this setting; eK treats every exception the same
    /// way.
    /// </summary>
    public bool z() {
      try {
        return Wo.b(engine.i("EmptyRows"), false);
      } catch (HG) {
        return false;
      }
    }

    public bool eK() {
      try {
        return Wo.b(engine.i("Use1904Dates"), false);
      } catch (System.Exception) {
        return false;
      }
    }


    public int ee() {
      int cellType = engine.V();
      return cellType;
    }

    public string ey() {
      string value = engine.l();
      return value;
    }

    public void e(string cell) {
      engine.C(cell);
    }

    public void p(int dataType) {
      engine.S(dataType);
    }

    public void A(string value) {
      engine.A(value);
    }

    public void n(string formula) {
      engine.H(formula);
    }

    public void l(int sheetIndex) {
      engine.Y(sheetIndex);
    }

    public void V(bool loadAllSheets) {
      if (loadAllSheets) {
        engine.i("LoadAllSheet=true");
      } else {
        engine.i("LoadAllSheet=false");
      }
    }

    public void M(bool ignoreErrors) {
      if (ignoreErrors) {
        engine.i("IgnoreCalculationErrors=true");
      } else {
        engine.i("IgnoreCalculationErrors=false");
      }
    }

    public void ew() {
      engine.e();
    }

    public void e(int column, int count) {
      engine.G(column, count);
    }

    public void G(int row, int count) {
      engine.W(row, count);
    }

    public void W(bool overwrite) {
      engine.V(overwrite);
    }

    public void O(string sheet) {
      engine.n(sheet);
    }

    public void A(int row, int count) {
      engine.e(row, count);
    }

    public void R(int row, int column, int rowCount, int columnCount) {
      engine.x(row, column, rowCount, columnCount);
    }

    public void f(string file) {
      engine.T(file);
    }

    public void f(int column, int count) {
      engine.A(column, count);
    }

    /// <summary>
    /// Records the file name before handing it to the engine, so A can later save back to the same
    /// path.
    /// </summary>
    public void C(string file) {
      fileName = file;
      engine.l(file);
    }

    /// <summary>
    /// Sets ReadNullAsEmpty to false and sends LoadSelectedSheet; the callers do this right after M
    /// has made the target sheet current.
    /// </summary>
    public void ev() {
      engine.i("ReadNullAsEmpty=false");
      engine.i("LoadSelectedSheet");
    }

    /// <summary>
    /// Logging happens only when a log file was given; the message is written at level 3 and the
    /// numeric code is not logged.
    /// </summary>
    public void vI(int code, string message) {
      if (!Wo.sE(logFile)) {
        Bf log = Bf.W(logFile);
        log.V(3, "Formula Error: {0}", message);
      }
    }

    public void K(string function, string parameter, string[] arguments) {
      if (!Wo.sE(logFile)) {
        Bf log = Bf.W(logFile);
        log.V(3, "Custom function: {0}, function parameter: {1}", function, parameter);
      }
    }
  }



  /// <summary>
  /// Builds HG errors and keeps a table of translated messages keyed by the exact English text.
  /// </summary>
  internal class QiH : ia {
    public static QiH p = new QiH();

    /// <summary>
    /// Keys include placeholders such as {0}, so a message is translated only when its text matches
    /// exactly.
    /// </summary>
    private oJ<string, string> translations = null;

    protected internal QiH() {
      translations = new oJ<string, string>();
      translations.W("You must specify a sheet", "シートを指定する必要があります");
      translations.W("The RowId [{0}] is invalid.", "無効なRowID[{0}]が見つかりました。");
      translations.W("This Excel file version is not supported.", "このバージョンのファイルはサポートされていません。");
      translations.W("The connection Id was not specified.", "接続IDを指定する必要があります。");
      translations.W("No cells specified", "\"excelUpdateRow\"で属性\"cell#\"が必要です。");
      translations.W("The cells and values must match.", "セルと値が一致する必要があります。");
      translations.W("Sheet is invalid: {0}", "シートは無効です：{0}");
      translations.W("The cell name cannot be null", "セル名をnullにすることはできません");
      translations.W("File exists and overwrite was set to false.", "ファイルが存在し、上書きがfalseに設定されました。"); 
      translations.W("The row count to delete from the document was not a positive integer.", "ドキュメントから削除する行数には、正の値を指定する必要があります。");
      translations.W("Enable SupportEnhancedSQL to support queries.", "クエリーをサポートするには、SupportEnhancedSQLを有効にしてください。");
      translations.W("The operation to execute was not specified.", "executeOperationに対して操作が指定されていませんでした。");
      translations.W("The operation [{0}] is not supported.", "操作[{0}]はサポートされていません。");
      translations.W("You must specify an Excel file: Set the ExcelFile property to an .xlsx file.", "接続するExcelファイルを指定する必要があります。");
      translations.W("Test connection failed: {0}", "接続テストに失敗しました:{0}");
    }

    /// <summary>
    /// Returns the translation only when language equals Wk.F and the message is in the table; in
    /// every other case the message is returned as given.
    /// </summary>
    public string B(string language, string message) {
      string result = message;
      if (language.Equals(Wk.F)) {
        string translated = translations.C(message);
        if (translated != null) {
          result = translated;              
        }
      }
      return result;
    }

    /// <summary>
    /// Passes the shared instance p to Wk.e together with the category, message and arguments.
    /// </summary>
    public static HG Q(string category, string message, params object[] args) {
      HG error = Wk.e(QiH.p, category, message, args);
      return error;
    }
  }
}
