/*
 * Parses an xlsx package and turns one sheet's cells into row arrays for a JRD target.
 * Construction loads the workbook, relations, shared strings, styles and each sheet's table parts,
 * reusing any parts a JRJ cache supplies. S opens the chosen sheet through package.u, passing this
 * object. The callbacks zX, Qm, hA and zY then build each row and hand it to target.zC. EnsureMode
 * chooses once between a fixed array sized by the range and a growing list, and skipped row
 * numbers are sent as rows holding only their number.
 */
using System;
using System.Globalization ;

namespace rxo220k {
 internal sealed partial class JRl: JRa {
  
  
  private readonly object syncRoot = new object () ;
  private azz package ;
  private azy workbook ;
  private azE [] sheetTables ;
  private azn workbookRelations ;
  private azS sharedStrings ;
  private azf sheetReader ;
  private azG styles ;
  private JRD target ;
  /// <summary>
  /// Row under construction in fixed-width mode; slot 0 holds the row number.
  /// </summary>
  private Object [] rowValues ;
  private JRR range ;
  /// <summary>
  /// Format code per style text, filled lazily by Qm; Initialize resets it to an empty map.
  /// </summary>
  private JIR < string , int > formatTypes ;
  private bool date1904 = false ;
  /// <summary>
  /// Last row number handed to the target; zX uses it to emit the skipped rows.
  /// </summary>
  private int lastRow = 0 ;
  private JRm options ;
  private JIa < Object > rowList ;
  /// <summary>
  /// Starts unset as J. EnsureMode picks N for a fixed array or M for a list on the first row or
  /// column call, and K resets it.
  /// </summary>
  private JRl.Et mode = JRl.Et.J ;
  private bool fixedWidth = false ;
  private bool extendedMode = false ;
  
  
  
  public JRl ( String path , bool extended ) : base () {
   extendedMode = extended ;
   package = new azz ( syncRoot ) ;
   package.d ( path ) ;
   Initialize ( null ) ;
   return ;
  }
  
  
  
  public JRl ( String path , JRJ cache , bool extended ) : base () {
   extendedMode = extended ;
   package = new azz ( syncRoot ) ;
   package.d ( path ) ;
   Initialize ( cache ) ;
   return ;
  }
  
  
  
  /// <summary>
  /// With workbookOnly only the workbook and, if asked, the table parts are loaded; relations,
  /// shared strings and styles stay null although S and Qm use them.
  /// </summary>
  public JRl ( String path , bool workbookOnly , bool loadTables ) : base () {
   package = new azz ( syncRoot ) ;
   package.d ( path ) ;
   if ( workbookOnly ) {
    LoadSheets ( loadTables ) ;
   } else {
    Initialize ( null ) ;
   }
   return ;
  }
  
  
  
  public JRl ( JWl stream , bool extended ) : base () {
   extendedMode = extended ;
   package = new azz ( syncRoot ) ;
   package.c ( stream ) ;
   Initialize ( null ) ;
   return ;
  }
  
  
  
  /// <summary>
  /// Collects the loaded parts, table parts included, into a JRJ for another reader to reuse.
  /// </summary>
  public JRJ l () {
   JRJ cache = new JRJ () ;
   cache.d = workbook ;
   cache.N = workbookRelations ;
   cache.W = sharedStrings ;
   cache.I = styles ;
   cache.a = sheetTables ;
   return cache ;
  }
  
  
  
  /// <summary>
  /// A name the workbook maps to a sheet, or one with no defined name, is returned unchanged.
  /// Otherwise the defined name's text replaces it, and JRC.EE.N then tries to parse that text as a
  /// reference.
  /// </summary>
  public String q ( String name ) {
   String result = name ;
   if ( workbook != null && WnC.mU ( workbook.p ( name ) ) ) {
    String definedName = workbook.M ( name ) ;
    if ( ! WnC.mU ( definedName ) ) {
     result = definedName ;
    }
   }
   return result ;
  }
  
  
  
  /// <summary>
  /// Returns an empty array rather than null when no workbook or sheet list is loaded.
  /// </summary>
  public ISH [] B () {
   if ( workbook != null ) {
    JIa < azy.Eh > sheets = workbook.B () ;
    if ( sheets != null ) {
     ISH [] result = new ISH [sheets.XD ()] ;
     for ( int i = 0 ; i < sheets.XD () ; i++ ) {
      azy.Eh sheet = sheets.XG ( i ) ;
      ISH info = new ISH () ;
      info.Q = sheet.o ;
      info.j = sheet.s ;
      result [ i ] = info ;
     }
     return result ;
    }
   }
   return new ISH [0] ;
  }
  
  
  
  public JIR < string , string > r () {
   if ( workbook != null ) {
    return workbook.l () ;
   }
   return new JIR < string , string > () ;
  }
  
  
  
  /// <summary>
  /// Merges every sheet's table-name map into one map.
  /// </summary>
  public JIR < string , string > o () {
   JIR < string , string > result = new JIR < string , string > () ;
   if ( sheetTables != null ) {
    for ( int i = 0 ; i < sheetTables.Length ; i++ ) {
     JIR < string , string > tables = sheetTables [ i ].u () ;
     foreach ( string name in sheetTables [ i ].u ().M () ) {
      result.hn ( name , tables.q ( name ) ) ;
     }
    }
   }
   return result ;
  }
  
  
  
  public void x ( JRm value ) {
   options = value ;
   return ;
  }
  
  
  
  /// <summary>
  /// An empty reference leaves any earlier range in place.
  /// </summary>
  public void p ( String reference ) {
   if ( ! WnC.mU ( reference ) ) {
    int [] bounds = JRo.e ( reference ) ;
    range = new JRR ( bounds [ 0 ] , bounds [ 1 ] , bounds [ 2 ] , bounds [ 3 ]
    ) ;
    }
   return ;
  }
  
  
  
  /// <summary>
  /// Closes any open sheet reader first and throws for an unknown sheet name. The target and range
  /// are set before sheetReader.o is called.
  /// </summary>
  public void S ( String sheetName , JRD receiver ) {
   if ( sheetReader != null ) {
    sheetReader.zF () ;
   }
   String relationId = workbook.p ( sheetName ) ;
   if ( WnC.mU ( relationId ) ) {
    throw Iym.l (
     "" , "Sheet is invalid: {0}" , new object [] { sheetName }
     ) ;
   }
   String sheetPath = workbookRelations.w ( relationId ) ;
   sheetReader = package.u ( sheetPath , this ) ;
   if ( extendedMode ) {
    sheetReader.K ( true ) ;
   }
   sheetReader.M ( workbook.t () ) ;
   target = receiver ;
   if ( range != null ) {
    ApplyRange ( range ) ;
   }
   if ( sheetReader != null ) {
    sheetReader.o () ;
   }
   return ;
  }
  
  
  
  public void K () {
   if ( package != null ) {
    package.g () ;
   }
   if ( workbook != null ) {
    workbook.zF () ;
   }
   if ( workbookRelations != null ) {
    workbookRelations.zF () ;
   }
   if ( sharedStrings != null ) {
    sharedStrings.zF () ;
   }
   if ( styles != null ) {
    styles.zF () ;
   }
   if ( sheetReader != null ) {
    sheetReader.zF () ;
   }
   mode = JRl.Et.J ;
   return ;
  }
  
  
  
  public bool i () {
   return sheetReader != null && sheetReader.o () ;
  }
  
  
  
  /// <summary>
  /// Only the first bounds take effect, and only when p set no range.
  /// </summary>
  public void Ok ( int left , int right , int top , int bottom ) {
   if ( range == null ) {
    range = new JRR ( left , right , top , bottom ) ;
    ApplyRange ( range ) ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Example: lastRow 3 and row 6 give a gap of 3, so rows 4 and 5 go to the target holding just
  /// their number before row 6 starts. In fixed mode slot 0 is the row number and cells are stored
  /// at their column number.
  /// </summary>
  public void zX ( int row ) {
   int gap = row - lastRow ;
   EnsureMode () ;
   if ( fixedWidth ) {
    if ( gap > 1 ) {
     for ( int i = 0 ; i < gap - 1 ; i++ ) {
      Object[] empty = new Object [range.F + 1] ;
      empty [0] = lastRow + 1 + i ;
      target.zC ( empty ) ;
     }
    }
    rowValues = new Object [range.F + 1] ;
    rowValues [0] = row ;
   } else {
    if ( gap > 1 ) {
     for ( int i = 0 ; i < gap - 1 ; i++ ) {
      Object[] empty = new Object [1] ;
      empty [0] = lastRow + 1 + i ;
      target.zC ( empty ) ;
     }
    }
    rowList = new JIa < Object > () ;
    rowList.Add ( row ) ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// In list mode the list is turned into the array passed on; lastRow is updated only after the
  /// row is sent.
  /// </summary>
  public void zY ( int row ) {
   if ( mode == JRl.Et.M ) {
    rowValues = new Object [rowList.XD ()] ;
    rowValues = rowList.u () ;
   }
   target.zC ( rowValues ) ;
   lastRow = row ;
   return ;
  }
  
  
  
  /// <summary>
  /// Drops null values, columns beyond the fixed array and, when options.n is set, '#' texts that
  /// JRo.y matches with "FORMULA". The type attribute picks the conversion. "s" looks up a shared
  /// string by index, "str" and "inlineStr" keep the text, and "b" gives true only for "1".
  /// Anything else is converted by the style's format code.
  /// </summary>
  public void Qm (
   int row , int column , Object value ,
   String style , String type ) {
   if ( value == null ) {
    return ;
   }
   if ( mode == JRl.Et.N && column >= rowValues.Length ) {
    return ;
   }
   if ( options != null && options.n && value != null && value is
     String && ((String) value).StartsWith ( "#" ) 
     && JRo.y ( "FORMULA" , (String) value ) ) {
    return ;
   }
   Object cell ;
   if ( "s".Equals ( type ) ) {
    int index = Int32.Parse ( (String) value ) ;
    cell = sharedStrings.c ( index ) ;
    SetValue ( column , cell ) ;
   } else if ( "str".Equals ( type ) || "inlineStr".Equals ( type )
    ) {
    SetValue ( column , value ) ;
   } else if ( "b".Equals ( type ) ) {
    if ( "1".Equals ( value ) ) {
     cell = true ;
    } else {
     cell = false ;
    }
    SetValue ( column , cell ) ;
   } else {
    if ( style != null ) {
     int format ;
     // The format code is cached per style text. options.e selects styles.M, falling back to JRo.M
     // when it returns -99; otherwise JRo.w of the style's format is used.
     if ( formatTypes.ContainsKey ( style ) ) {
      format = formatTypes.q ( style ) ;
     } else {
      int styleIndex = Int32.Parse ( style ) ;
      if ( options != null && options.e ) {
       format = styles.M ( styleIndex ) ;
       if ( format == - 99 ) {
        format = JRo.M ( styles.q ( styleIndex ) ) ;
       }
      } else {
       format = JRo.w ( styles.q ( styleIndex ) ) ;
      }
      formatTypes.hn ( style , format ) ;
     }
     // Above 11 only 16 (text kept) and 17 (time span) are handled. Up to 11, 8 gives a double, 11
     // an int, and 6 and 5 dates. Every other code falls through to the general numeric parse
     // below.
     if ( format > 11 ) {
      TimeSpan span ;
      switch ( format ) {
      case 16 :
       SetValue ( column , value ) ;
       return ;
      case 17 :
       span = JRl.SerialDate.ToTimeSpan (
        Double.Parse ( (String) value ,
        NumberFormatInfo.InvariantInfo ) , date1904
        ) ;
       cell = WSP.S ( span ) ;
       SetValue ( column , cell ) ;
       return ;
      }
     } else {
      DateTime date ;
      switch ( format ) {
      case 8 :
       // With options.o the raw text is kept, and text that fails to parse is kept as text too.
       if ( options != null && options.o ) {
        SetValue ( column , value ) ;
       } else {
        try {
         cell = Double.Parse ( (String) value ,
          NumberFormatInfo.InvariantInfo ) ;
         SetValue ( column , cell ) ;
        } catch ( Exception ) {
         SetValue ( column , value ) ;
        }
       }
       return ;
      case 11 :
       if ( options != null && options.o ) {
        SetValue ( column , value ) ;
       } else {
        try {
         cell = Int32.Parse ( (String) value ) ;
         SetValue ( column , cell ) ;
        } catch ( Exception ) {
         SetValue ( column , value ) ;
        }
       }
       return ;
      case 6 :
       date = JRl.SerialDate.ToDateTime (
        Double.Parse ( (String) value ,
        NumberFormatInfo.InvariantInfo ) , date1904
        ) ;
       cell = new WSy ( date ) ;
       SetValue ( column , cell ) ;
       return ;
      case 5 :
       date = JRl.SerialDate.ToDateTime (
        Double.Parse ( (String) value ,
        NumberFormatInfo.InvariantInfo ) , date1904
        ) ;
       cell = WSD.w ( date ) ;
       SetValue ( column , cell ) ;
       return ;
      }
     }
    }
    // With options.e a whole number inside the Int32 range is parsed again as an int, e.g. "3"
    // becomes int 3 while "2.5" stays double 2.5; non-numeric text is stored as given.
    if ( options != null && options.o ) {
     SetValue ( column , value ) ;
    } else {
     try {
      double number = Double.Parse ( (String) value ,
       NumberFormatInfo.InvariantInfo ) ;
      if ( options != null && options.e && number % 1.0 == 0 && number >= Int32.MinValue && number <= Int32.MaxValue ) {
       cell = Int32.Parse ( (String) value ) ;
      } else {
       cell = number ;
      }
     } catch ( Exception ) {
      SetValue ( column , value ) ;
      return ;
     }
     SetValue ( column , cell ) ;
    }
   }
   return ;
  }
  
  
  
  /// <summary>
  /// A missing style reports format code 16; otherwise the code is computed as in Qm but not
  /// cached.
  /// </summary>
  public void hA ( int column , String style ) {
   EnsureMode () ;
   int format ;
   if ( style != null ) {
    int styleIndex = Int32.Parse ( style ) ;
    if ( options != null && options.e ) {
     format = styles.M ( styleIndex ) ;
     if ( format == - 99 ) {
      format = JRo.M ( styles.q ( styleIndex ) ) ;
     }
    } else {
     format = JRo.w ( styles.q ( styleIndex ) ) ;
    }
   } else {
    format = 16 ;
   }
   target.hk ( column , format ) ;
  }
  
  
  
  /// <summary>
  /// Parts present in the cache are kept and only missing ones are loaded. Table parts are not
  /// taken from the cache, so every construction loads them again.
  /// </summary>
  private void Initialize ( JRJ cache ) {
   if ( cache != null ) {
    workbook = cache.d ;
    workbookRelations = cache.N ;
    sharedStrings = cache.W ;
    styles = cache.I ;
   }
   if ( workbook == null ) {
    workbook = package.V () ;
    workbook.zn () ;
   }
   if ( sheetTables == null ) {
    azE[] tables = new azE [workbook.B ().XD ()] ;
    for ( int i = 0 ; i < tables.Length ; i++ ) {
     // Sheet i's relations come from package.i with the text of i + 1. Table targets have "../"
     // stripped, e.g. "../tables/table1.xml" becomes "tables/table1.xml" and
     // "xl/../tables/table1.xml" becomes "xl/tables/table1.xml".
     azn relations = package.i ( String.Concat (
      i + 1
      ) ) ;
     relations.zn () ;
     JIa < String > relationIds = relations.x () ;
     JIa < String > tableParts = new JIa < String > () ;
     for ( int r = 0 ; r < relationIds.XD () ; r++ ) {
      String relationId = relationIds.XG ( r ) ;
      String partPath =
       relations.w ( relationId ) ;
      if ( partPath.StartsWith ( "xl/../tables/" ) ||
        partPath.StartsWith ( "../tables/" ) ) {
       tableParts.Add (
        partPath.Replace (
        "../" , ""
        ) ) ;
      }
     }
     tables [i] = package.o (
      workbook.B ().XG ( i ).o , tableParts ) ;
     tables [i].zn () ;
    }
    sheetTables = tables ;
   }
   if ( workbookRelations == null ) {
    workbookRelations = package.d () ;
    workbookRelations.zn () ;
   }
   if ( sharedStrings == null ) {
    sharedStrings = package.u () ;
    if ( extendedMode ) {
     sharedStrings.S ( true ) ;
    }
    sharedStrings.zn () ;
   }
   if ( styles == null ) {
    styles = package.p () ;
    styles.zn () ;
   }
   // The flag read here chooses the 1462-day shift in SerialDate.
   if ( workbook != null ) {
    date1904 = workbook.p () ;
   }
   formatTypes = new JIR < string , int > () ;
   return ;
  }
  
  
  
  /// <summary>
  /// Same table discovery as Initialize, without loading the other parts.
  /// </summary>
  private void LoadSheets ( bool loadTables ) {
   if ( workbook == null ) {
    workbook = package.V () ;
    workbook.zn () ;
   }
   if ( loadTables ) {
    sheetTables = new azE [workbook.B ().XD ()] ;
    for ( int i = 0 ; i < sheetTables.Length ; i++ ) {
     azy.Eh sheet = workbook.B ().XG ( i ) ;
     azn relations =
      package.i ( String.Concat ( i + 1 ) ) ;
     relations.zn () ;
     JIa < String > relationIds = relations.x () ;
     JIa < String > tableParts = new JIa < String > () ;
     for ( int r = 0 ; r < relationIds.XD () ; r++ ) {
      String relationId = relationIds.XG ( r ) ;
      String partPath = relations.w ( relationId ) ;
      if ( partPath.StartsWith ( "xl/../tables/" ) ||
        partPath.StartsWith ( "../tables/" ) ) {
       tableParts.Add (
        partPath.Replace (
        "../" , ""
        ) ) ;
      }
     }
     sheetTables [i] = package.o ( sheet.o , tableParts ) ;
     sheetTables [i].zn () ;
    }
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Sets lastRow to the range's top bound U so gap filling in zX counts from there; target must
  /// already be set.
  /// </summary>
  private void ApplyRange ( JRR bounds ) {
   if ( bounds != null ) {
    target.On ( bounds.y , bounds.F , bounds.U , bounds.B ) ;
    lastRow = bounds.U ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// In list mode missing columns are padded with nulls, e.g. a list of 2 entries and column 4 gets
  /// nulls at 2 and 3 and then the value; a lower column overwrites its slot.
  /// </summary>
  private void SetValue ( int column , Object value ) {
   if ( fixedWidth ) {
    rowValues [column] = value ;
   } else {
    int index = column ;
    if ( index == rowList.XD () ) {
     rowList.Add ( value ) ;
    } else if ( index < rowList.XD () ) {
     rowList.K ( index , value ) ;
    } else {
     int missing = index - rowList.XD () ;
     for ( int i = 0 ; i < missing ; i++ ) {
      rowList.Add ( null ) ;
     }
     rowList.Add ( value ) ;
    }
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Chooses the layout once until K resets mode: JRo.q on the range decides fixed width, and the
  /// target is told which layout follows.
  /// </summary>
  private void EnsureMode () {
   if ( JRl.Et.J == mode ) {
    if ( JRo.q ( range ) ) {
     mode = JRl.Et.N ;
     fixedWidth = true ;
    } else {
     mode = JRl.Et.M ;
     fixedWidth = false ;
    }
    target.zI ( fixedWidth ) ;
   }
   return ;
  }
  
  
  private static class SerialDate {
   
   
   
   public static DateTime ToDateTime ( double serial ,
     bool date1904 ) {
    // Serials above 2958465.99 map to DateTime.MaxValue instead of being converted.
    if ( serial > 2958465.99 ) {
     return DateTime.MaxValue ;
    }
    // The 1904 date system is shifted by 1462 days onto the same base.
    if ( date1904 ) {
     serial = serial + 1462 ;
    }
    // Serials below 60 get one extra day, so serials 59 and 60 both become 60 before conversion.
    if ( serial < 60 ) {
     serial++ ;
    }
    return JRl.SerialDate.FromSerial ( serial ) ;
   }
   
   
   
   public static TimeSpan ToTimeSpan ( double serial ,
     bool date1904 ) {
    if ( serial > 2958465.99 ) {
     return TimeSpan.MaxValue ;
    }
    if ( date1904 ) {
     serial = serial + 1462 ;
    }
    if ( serial < 60 ) {
     serial++ ;
    }
    return JRl.SerialDate.SpanFromSerial ( serial ) ;
   }
   
   
   
   /// <summary>
   /// Rounds to whole milliseconds half away from zero, adds the fixed epoch offset and returns the
   /// result as ticks.
   /// </summary>
   public static DateTime FromSerial ( double serial ) {
    int msPerDay = 24 * 60 * 60 * 1000 ;
    const long ticksPerMs =
     TimeSpan.TicksPerMillisecond ;
    const long ticksPerDay = TimeSpan.TicksPerDay ;
    const long epochTicks =
     693593 * ticksPerDay ;
    long value ;
    value = (long) ( serial * msPerDay + ( serial >= 0 ? 0.5
     : - 0.5 ) ) ;
    // For negative values the whole days stay negative but the time of day counts forward. -1.25
    // days is -108000000 ms; subtracting its remainder -21600000 twice gives -64800000 ms, i.e.
    // -0.75 days.
    if ( value < 0 ) {
     value = value - value % msPerDay * 2 ;
    }
    value = value + epochTicks / ticksPerMs ;
    value *= ticksPerMs ;
    return new DateTime ( value ) ;
   }
   
   
   
   /// <summary>
   /// Uses the same arithmetic as FromSerial, so the span's ticks include the epoch offset, not
   /// just the time of day.
   /// </summary>
   public static TimeSpan SpanFromSerial ( double serial ) {
    int msPerDay = 24 * 60 * 60 * 1000 ;
    const long ticksPerMs =
     TimeSpan.TicksPerMillisecond ;
    const long ticksPerDay = TimeSpan.TicksPerDay ;
    const long epochTicks =
     693593 * ticksPerDay ;
    long value ;
    value = (long) ( serial * msPerDay + ( serial >= 0 ? 0.5
     : - 0.5 ) ) ;
    if ( value < 0 ) {
     value = value - value % msPerDay * 2 ;
    }
    value = value + epochTicks / ticksPerMs ;
    value *= ticksPerMs ;
    return new TimeSpan ( value ) ;
   }
   
   
  }
  
  
 }
}
