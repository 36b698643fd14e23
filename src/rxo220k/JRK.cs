/*
 * Appends rows to an existing worksheet part by streaming it through a temp file. K records the
 * sheet name, column map and row count and loads the workbook parts. e copies the sheet XML up to
 * the sheetData boundary, widening the dimension ref on the way. Each S call appends one row, and
 * t writes the closing markup plus the rest of the original part, then points the sheet's path at
 * the temp file. V closes everything and deletes the temp file. Calls must come in that order,
 * since each uses fields the previous one set.
 */
using System ;

namespace rxo220k {
 internal class JRK {
  
  
  private azz package = null ;
  private azy workbook = null ;
  private azn workbookRelations = null ;
  private azU sheetPart = null ;
  private String tempPath = null ;
  /// <summary>
  /// Bytes from the sheetData boundary onward in the last header buffer, which Finish writes after
  /// the new rows.
  /// </summary>
  private JRK.Tail tail = null ;
  private JWJ output = null ;
  /// <summary>
  /// Scan result that found the sheetData boundary; its W and o flags decide whether an opening
  /// sheetData tag still has to be written.
  /// </summary>
  private JRK.EL scanResult = null ;
  /// <summary>
  /// Largest column index seen in the column names; w writes cells from 0 up to it.
  /// </summary>
  private int maxColumn = 0 ;
  /// <summary>
  /// Row count given to K, added to the dimension's last row.
  /// </summary>
  private int rowIndex = 0 ;
  /// <summary>
  /// Rows appended so far; each new row's number is the original last row plus this count.
  /// </summary>
  private int rowsWritten = 0 ;
  /// <summary>
  /// Old dimension ref found while copying the header; p reads its last row.
  /// </summary>
  private String dimension = null ;
  private readonly Object syncRoot = new Object () ;
  private String sheetName = "" ;
  private String encoding = "utf-8" ;
  /// <summary>
  /// Maps a column index to its position in each row's values and types lists.
  /// </summary>
  private JIR < int , int > columnMap = new JIR <
   int , int > () ;
  /// <summary>
  /// Starts at Int32.MaxValue so the first real index lowers it; columns below it are written
  /// blank.
  /// </summary>
  private int minColumn = Int32.MaxValue ;
  
  
  
  public JRK () : base () {
   package = new azz ( syncRoot ) ;
  }
  
  
  
  public JRK ( string path ) : base () {
   package = new azz ( syncRoot ) ;
   package.d ( path ) ;
  }
  
  
  
  /// <summary>
  /// Throws when the sheet name is empty. Workbook, relations and sheet part are created only on
  /// the first call and kept for later ones.
  /// </summary>
  public void K ( string name ,
    JlH < string > columns , int row ) {
   if ( WnC.mU ( name ) ) {
    throw new IDH (
     "ExcelFastWriter" ,
     "The sheetName must be specified " +
     "when using the ExcelFastWriter" ) ;
   }
   SetSheetName ( name ) ;
   e ( columns ) ;
   Z ( row ) ;
   if ( workbook == null ) {
    workbook = package.V () ;
    workbook.zn () ;
   }
   if ( workbookRelations == null ) {
    workbookRelations = package.d () ;
    workbookRelations.zn () ;
   }
   if ( sheetPart == null ) {
    sheetPart = new azU ( package.M () ) ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Needs K first, since GetSheetPath uses the workbook and relations K loads; Finish later reads
  /// the remaining bytes of sheetPart.
  /// </summary>
  public void e () {
   JlG file = JlG.M ( "evdefen" , ".xml" ) ;
   tempPath = file.u () ;
   output = new JWJ ( file ) ;
   sheetPart.zO ( GetSheetPath ( sheetName ) ) ;
   CopyHeader ( (JWl) output ) ;
   return ;
  }
  
  
  
  /// <summary>
  /// Appends one row built by w to the temp file.
  /// </summary>
  public void S ( JlH < string > values ,
    JlH < string > types ) {
   r ( values , types , output ) ;
   return ;
  }
  
  
  
  /// <summary>
  /// Must follow e: Finish writes the tail and the rest of the original part, then ReplacePart maps
  /// the sheet's path to the temp file.
  /// </summary>
  public void t () {
   Finish ( output ) ;
   ReplacePart () ;
   return ;
  }
  
  
  
  /// <summary>
  /// Closes the package, workbook parts and output, then deletes the temp file when WnC.p reports
  /// it.
  /// </summary>
  public void V () {
   if ( package != null ) {
    package.g () ;
   }
   if ( workbook != null ) {
    workbook.zF () ;
   }
   if ( workbookRelations != null ) {
    workbookRelations.zF () ;
   }
   if ( output != null ) {
    output.zQ () ;
   }
   if ( WnC.p ( tempPath ) ) {
    WnC.Yq ( tempPath ) ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Returns element 3 of JRo.e's result, the row after the colon as FormatRange writes it, or 0
  /// when no dimension was found.
  /// </summary>
  public int p () {
   if ( ! WnC.mU ( dimension ) ) {
    return JRo.e ( dimension ) [3] ;
   }
   return 0 ;
  }
  
  
  
  /// <summary>
  /// The opening sheetData tag goes out before the first row only when the original sheet had the
  /// self-closing form; clearing o makes that happen once.
  /// </summary>
  protected void r ( JlH < string > values ,
    JlH < string > types , JWl writer ) {
   if ( writer != null ) {
    if ( GetScanResult ().W && GetScanResult ().o ) {
     writer.bI ( WnC.Wg (
      "<sheetData>" , encoding ) ) ;
     GetScanResult ().o = false ;
    }
    byte[] row = WnC.Wg (
     w ( values , types ) , encoding ) ;
    writer.bI ( row ) ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Decodes the chunk, scans it and writes the bytes before any match. On a dimension ref it
  /// writes the widened range in place of the old value and scans on from after it. When the
  /// boundary is found the rest of the buffer is kept as the tail. Otherwise the unconsumed bytes
  /// move to the buffer front for the next read.
  /// </summary>
  protected JRK.EL i ( byte[] buffer , int offset ,
    int count , JWl writer ) {
   int length = count ;
   int consumed = 0 ;
   // Outside UTF-8 an odd byte count drops the last byte so a two-byte unit is never decoded in
   // halves; that byte stays unconsumed and is read again with the next chunk.
   if (
    ! WnC.Ep ( encoding ,
    "utf-8"
    ) && ( count & 1 ) != 0 ) {
    length = count - 1 ;
   }
   char[] chars = WnC.p ( buffer , offset , length , encoding ) .ToCharArray () ;
   JRK.EL result = this.Scan ( chars , length ) ;
   writer.J ( buffer , offset , result.l ) ;
   // Example: for ref "A1:C5", l ends just after ref=" and refLength is 5, so the old value's 5
   // bytes are skipped and the new range is written in their place.
   if ( ! WnC.mU ( result.C ) ) {
    int refLength = WnC.Wg ( result.C , encoding ).Length ;
    dimension = result.C ;
    consumed = result.l + refLength ;
    String newRange = ExpandDimension (
     result.C , minColumn , maxColumn , rowIndex ) ;
    writer.bI ( WnC.Wg (
     newRange ,
     encoding
     ) ) ;
    result = ScanRest ( buffer , result.l + refLength , count - result.l -
     refLength , consumed , writer ) ;
   }
   if ( result.T ) {
    tail = new JRK.Tail () ;
    tail.Buffer = buffer ;
    int skip = 0 ;
    // For the self-closing form the tail skips the tag through its first '>', since Finish writes
    // separate opening and closing tags.
    if ( result.W ) {
     string rest = WnC.p ( buffer , result.l , count - result.l , encoding ) ;
     skip = WnC.Wg ( rest.Substring ( 0 , rest.IndexOf ( '>' ) + 1 ) ,
      encoding ).Length ;
    }
    tail.Offset = result.l + skip ;
    tail.Count = count - result.l - skip ;
    SetScanResult ( result ) ;
   } else {
    this.ShiftBuffer ( buffer , result.l , count ) ;
   }
   return result ;
  }
  
  
  
  private void SetSheetName ( string name ) {
   sheetName = name ;
   return ;
  }
  
  
  
  /// <summary>
  /// Scans the bytes after the old ref value. Scan's l is relative to offset, so consumed is added,
  /// e.g. 120 + 5 plus a boundary 300 bytes further on gives l = 425.
  /// </summary>
  private JRK.EL ScanRest ( byte[] buffer , int offset , int count ,
    int consumed , JWl writer ) {
   int length = count ;
   if ( ! WnC.Ep ( encoding , "utf-8"
     ) && ( count & 1 ) != 0 ) {
    length = count - 1 ;
   }
   char[] chars = WnC.p (
    buffer , offset , length , encoding ) .ToCharArray () ;
   JRK.EL result = this.Scan ( chars , length ) ;
   writer.J ( buffer , offset , result.l ) ;
   result.l = result.l + consumed ;
   return result ;
  }
  
  
  
  /// <summary>
  /// Needs the scan state and tail set when CopyHeader reached the boundary. For a self-closing
  /// original, both sheetData tags are written here if no row wrote the opening one. The tail and
  /// the remaining bytes of the sheet part then follow in 4096-byte chunks.
  /// </summary>
  private void Finish ( JWl writer ) {
   if ( GetScanResult ().W ) {
    if ( GetScanResult ().o ) {
     writer.bI ( WnC.Wg ( "<sheetData>" , encoding ) ) ;
     GetScanResult ().o = false ;
    }
    writer.bI ( WnC.Wg ( "</sheetData>" , encoding ) ) ;
   }
   writer.J ( tail.Buffer , tail.Offset , tail.Count ) ;
   if ( sheetPart != null ) {
    byte[] buffer = new byte [4096] ;
    int read ;
    while ( ( read = sheetPart.J ( buffer , 0 , 4096 ) ) > 0 ) {
     writer.J ( buffer , 0 , read ) ;
    }
   }
   if ( writer != null ) {
    writer.zQ () ;
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Each read lands after the kept bytes, so a tag split across reads is scanned again whole;
  /// copying stops once the boundary is found.
  /// </summary>
  private void CopyHeader ( JWl writer ) {
   byte[] buffer = new byte [4096] ;
   int read ;
   int kept = 0 ;
   while ( ( read =
       sheetPart.J ( buffer , kept , 4096 - kept ) ) > 0 ) {
    read += kept ;
    JRK.EL result = i ( buffer , 0 , read , writer ) ;
    // kept is what i did not consume, e.g. a read of 4096 with l 4090 keeps the 6 bytes of a
    // partial tag.
    kept = read - result.l ;
    if ( result.T ) {
     break ;
    }
   }
   return ;
  }
  
  
  
  /// <summary>
  /// The sheet's path is passed through sheetPart.F to r and H. The last entry counted by nI then
  /// gets that path and the temp file path before c is called.
  /// </summary>
  private void ReplacePart () {
   String path = GetSheetPath ( sheetName ) ;
   sheetPart.F.r ( path ) ;
   sheetPart.F.H () ;
   int last = sheetPart.F.nI () - 1 ;
   sheetPart.F.M ( last , path ) ;
   sheetPart.F.J ( last , tempPath ) ;
   sheetPart.F.c () ;
   return ;
  }
  
  
  
  /// <summary>
  /// Returns an empty path when the name is empty or until K has loaded the workbook and relations.
  /// </summary>
  private String GetSheetPath ( string name ) {
   String path = "" ;
   if ( ! WnC.mU ( name ) && workbookRelations != null && workbook != null ) {
    path = workbookRelations.w ( workbook.d ( name , true ) ) ;
   }
   return path ;
  }
  
  
  /// <summary>
  /// Copies the bytes from from up to end to the front and zero-fills the rest, e.g. from 4090 and
  /// end 4096 moves 6 bytes.
  /// </summary>
  private byte[] ShiftBuffer ( byte[] buffer , int from , int end ) {
   for ( int i = 0 ; i < buffer.Length ; i++ ) {
    if ( from < buffer.Length && from < end ) {
     buffer [i] = buffer [from++] ;
    } else {
     buffer [i] = 0 ;
    }
   }
   return buffer ;
  }
  
  
  
  /// <summary>
  /// Character state machine: state 0 waits for '&lt;', state 1 matches "&lt;/sheetData&gt;", state
  /// 2 matches "&lt;sheetData/&gt;" and state 3 reads the value of a dimension ref. The loop ends
  /// at the first boundary or dimension value. l is count when no tag is pending; otherwise it is
  /// count minus the encoded bytes from start, leaving a partial or matched tag unconsumed.
  /// </summary>
  private JRK.EL Scan ( char[] chars , int count ) {
   JRK.EL result = new JRK.EL () ;
   int matched = 0 ;
   int pos = 0 ;
   int length = chars.Length ;
   int state = 0 ;
   int start = 0 ;
   while ( pos < length && ( ! result.T && WnC.mU ( result.C ) ) ) {
    switch ( state ) {
    case 0 :
     if ( chars [pos] == '<' ) {
      state = 1 ;
      start = pos ;
      matched++ ;
     }
     pos++ ;
     break ;
    // matched counts the tag's characters so far, including '<'; "</sheetData>" reaches 11 before
    // its '>'.
    case 1 :
     if ( matched == 1 && chars [pos] == 's' ) {
      state = 2 ;
      matched++ ;
     } else if ( matched == 1 && chars [pos] == 'd' ) {
      state = 3 ;
      matched++ ;
     } else if ( matched == 1 && chars [pos] == '/' || ( matched == 2 && chars [pos] == 's' || ( matched == 3 && chars [pos] == 'h' || ( matched == 4 && chars [pos] == 'e' || ( matched == 5 && chars [pos] == 'e' || ( matched == 6 && chars [pos] == 't' || ( matched == 7 && chars [pos] == 'D' || ( matched == 8 && chars [pos] == 'a' || ( matched == 9 && chars [pos] == 't' || matched == 10 && chars [pos] == 'a' ) ) ) ) ) ) ) ) ) {
      matched++ ;
     } else if ( matched == 11 && chars [pos] == '>' ) {
      result.T = true ;
      matched = 0 ;
     } else {
      if ( chars [pos] == ' ' ) {
       break ;
      }
      state = 0 ;
      matched = 0 ;
     }
     pos++ ;
     break ;
    // An opening "<sheetData>" fails at its '>' and drops back to state 0, so existing rows are
    // copied through and the boundary becomes the closing tag.
    case 2 :
     if ( matched == 2 && chars [pos] == 'h' || ( matched == 3 && chars [pos] == 'e' || ( matched == 4 && chars [pos] == 'e' || ( matched == 5 && chars [pos] == 't' || ( matched == 6 && chars [pos] == 'D' || ( matched == 7 && chars [pos] == 'a' || ( matched == 8 && chars [pos] == 't' || ( matched == 9 && chars [pos] == 'a' || matched == 10 && chars [pos] == '/' ) ) ) ) ) ) ) ) {
      matched++ ;
     } else if ( matched == 11 && chars [pos] == '>' ) {
      result.T = true ;
      result.W = true ;
      matched = 0 ;
     } else {
      if ( chars [pos] == ' ' ) {
       break ;
      }
      state = 0 ;
      matched = 0 ;
     }
     pos++ ;
     break ;
    case 3 :
     if ( matched == 2 && chars [pos] == 'i' || ( matched == 3 && chars [pos] == 'm' || ( matched == 4 && chars [pos] == 'e' || ( matched == 5 && chars [pos] == 'n' || ( matched == 6 && chars [pos] == 's' || ( matched == 7 && chars [pos] == 'i' || ( matched == 8 && chars [pos] == 'o' || ( matched == 9 && chars [pos] == 'n' || ( matched == 10 && chars [pos] == ' ' || ( matched == 11 && chars [pos] == 'r' || ( matched == 12 && chars [pos] == 'e' || ( matched == 13 && chars [pos] == 'f' || ( matched == 14 && chars [pos] == '=' || matched == 15 && chars [pos] == '"' ) ) ) ) ) ) ) ) ) ) ) ) ) {
      matched++ ;
     } else if ( matched >= 16 ) {
      if ( chars [pos] == '"' ) {
       // start moves past the 16 characters of the dimension tag up to and including the quote, so
       // the value is taken and l ends right after the opening quote.
       start = start + 16 ;
       result.C = new string ( chars , start , matched - 16
        ) ;
       matched = 0 ;
      } else {
       matched++ ;
      }
     } else {
      state = 0 ;
      matched = 0 ;
     }
     pos++ ;
     break ;
    }
   }
   if ( state == 0 ) {
    result.l = count ;
   } else {
    result.l = count - ByteCount ( chars , start , length , encoding ) ;
   }
   return result ;
  }
  
  
  
  /// <summary>
  /// Writes one row with a cell for every column from 0 to maxColumn, and columns with no mapped
  /// value get an empty inline string. The cell type comes from the types list through GetCellType,
  /// and non-inline values go in a v element.
  /// </summary>
  protected String w ( JlH < string > values ,
    JlH < string > types ) {
   JWR row = new JWR () ;
   row.zj ( "<row>" ) ;
   rowsWritten++ ;
   for ( int column = 0 ; column <= maxColumn ; column++ ) {
    String cellType = "inlineStr" ;
    String text = "" ;
    if ( column >= minColumn && columnMap.ContainsKey ( column
       ) ) {
     cellType = GetCellType ( WnC.EC ( types.p ( columnMap.q ( column )
       ) , - 99 ) ) ;
     text = WnC.Nm ( values.p ( columnMap.q ( column ) ) ) ;
    }
    row.zj ( "<c r=\"" ) ;
    row.zj ( Iyo.H ( column ) ) ;
    // The row number is the original last row plus rowsWritten, which already counts this row,
    // e.g. last row 5 makes the first appended row 6.
    row.zj (
     ( p () + rowsWritten ).ToString () ) ;
    row.zj ( "\" t=\"" ) ;
    row.zj ( cellType ) ;
    row.zj ( "\">" ) ;
    if ( WnC.Ep ( cellType , "inlineStr" ) ) {
     if ( IsEmpty ( text ) ) {
      row.zj ( "<is></is></c>" ) ;
     } else {
      row.zj ( "<is><t>" ).zj ( text ).zj ( "</t></is></c>" ) ;
     }
    } else if ( IsEmpty ( text ) ) {
     row.zj ( "</c>" ) ;
    } else {
     row.zj ( "<v>" ).zj ( text ).zj ( "</v></c>" ) ;
    }
   }
   row.zj ( "</row>" ) ;
   return row.ToString () ;
  }
  
  
  
  /// <summary>
  /// Unlisted codes, including the -99 fallback passed to WnC.EC, give inlineStr.
  /// </summary>
  private static String GetCellType ( int dataType ) {
   switch ( dataType ) {
   case 2 :
   case 7 :
   case 8 :
   case 10 :
   case 11 :
   case 12 :
   case 15 :
   case 21 :
    return "n" ;
   case 3 :
    return "b" ;
   case 5 :
   case 6 :
   case 17 :
    return "d" ;
   default :
    return "inlineStr" ;
   }
  }
  
  
  
  private static int ByteCount ( char[] chars , int start ,
    int end , string encoding ) {
   int count = WnC.Wg ( new string ( chars , start ,
     end - start ) , encoding ).Length ;
   return count ;
  }
  
  
  
  /// <summary>
  /// A single NUL character also counts as empty.
  /// </summary>
  private static bool IsEmpty ( String text ) {
   if ( text == null || text.Length == 0 || ( text.Length == 1 && text [0] == 0 ) ) {
    return true ;
   }
   return false ;
  }
  
  
  
  /// <summary>
  /// Scan result: C holds a found dimension value, T marks the sheetData boundary, and W marks its
  /// self-closing form. o says the opening tag is still to be written, and l counts bytes consumed.
  /// </summary>
  public sealed class EL {
   
   public String C = "" ;
   public bool T = false ;
   public bool W = false ;
   public bool o = true ;
   public int l = 0 ;
   public EL () : base () {
   }
  }
  
  private void SetScanResult ( JRK.EL result ) {
   scanResult = result ;
   return ;
  }
  
  
  
  private JRK.EL GetScanResult () {
   return scanResult ;
  }
  
  
  /// <summary>
  /// Holds the buffer and the span that Finish writes after the new rows.
  /// </summary>
  private sealed class Tail {
   
   public byte[] Buffer ;
   public int Offset ;
   public int Count ;
   public Tail () : base () {
   }
  }
  
  
  
  /// <summary>
  /// Empty column names are skipped, so their values are never written; each name's Iyo.t index
  /// maps back to its list position.
  /// </summary>
  protected void e ( JlH < string > columns ) {
   for ( int i = 0 ; i < columns.H () ; i++ ) {
    if ( WnC.mU ( columns
      .p ( i ) ) == false ) {
     int index = Iyo.t ( columns.p ( i ) ) ;
     maxColumn =
      System.Math.Max ( maxColumn , index ) ;
     minColumn = System.Math.Min (
      minColumn , index ) ;
     columnMap.hn ( index , i ) ;
    }
   }
   return ;
  }
  
  
  
  /// <summary>
  /// Widens the old range: the first column becomes the smaller of the old first column minus one
  /// and firstColumn. The last column becomes the larger of the old last column minus one and
  /// lastColumn, and addedRows is added to the last row.
  /// </summary>
  private String ExpandDimension ( String reference , int firstColumn ,
    int lastColumn , int addedRows ) {
   int[] bounds = JRo.e ( reference ) ;
   bounds [0] = System.Math.Min (
    bounds [0] - 1 , firstColumn ) ;
   bounds [1] = System.Math.Max (
    bounds [1] - 1 , lastColumn ) ;
   bounds [3] =
    bounds [3] + addedRows ;
   return this.FormatRange ( bounds ) ;
  }
  
  
  
  /// <summary>
  /// Formats first column, first row, ':', last column, last row; an array that is not four long
  /// gives an empty string.
  /// </summary>
  private String FormatRange ( int[] bounds ) {
   JWR text = new JWR () ;
   if ( bounds != null && bounds.Length == 4 ) {
    text.zj ( Iyo.H ( bounds [0] ) ).zj ( WnC.mB (
      bounds [2] ) ).zj ( ":" ).zj ( Iyo.H (
      bounds [1] ) ).zj ( WnC.mB (
      bounds [3] ) ) ;
   }
   return text.ToString () ;
  }
  
  
  
  protected void Z ( int row ) {
   rowIndex = row ;
   return ;
  }
  
 }
}
