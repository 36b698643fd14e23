/*
 * Parses a sheet-qualified range such as "Sheet1!A1:C9" into the sheet name and a JRX of bounds. g
 * returns null when the text has neither '#' nor '!' or when any parsing step throws. The end cell
 * may use '*' wildcards that become -1 bounds.
 */
using System ;

namespace rxo220k {
 internal sealed class JRy {
  
  
  public readonly string W ;
  public readonly JRX J ;
  /// <summary>
  /// Set true by the only constructor, so every instance g returns has it true.
  /// </summary>
  public readonly bool v ;
  
  
  private JRy ( string sheet , JRX bounds ) : base () {
   this.W = sheet ;
   J = bounds ;
   v = true ;
  }
  
  
  private static bool IsReference ( String text ) {
   return text != null && ( text.IndexOf ( "#" ) != -1 || ! ( text
     .IndexOf ( "!" ) ==
     - 1 ) ) ;
  }
  
  
  public static JRy g ( string text ) {
   if ( ! IsReference ( text ) ) {
    return null ;
   }
   try {
    // '#' is the separator when present, even if a '!' also appears.
    int separator = text.IndexOf ( "#" ) ;
    if ( separator == - 1 ) {
     separator = text.IndexOf ( "!" ) ;
    }
    string sheet = JRo.x (
     JIt.o ( text , 0 , separator ) ) ;
    string[] parts = WnC.CH ( JIt.K ( text , separator + 1
      ) , ":" ) ;
    int[] start = new int [2] ;
    int startPart = 0 ;
    int endPart = 1 ;
    int firstSlot = 0 ;
    int secondSlot = 1 ;
    start = JRo.r ( parts [startPart] ) ;
    // With no ':' the single cell is both start and end, e.g. "S!B3".
    if ( parts.Length == 1 ) {
     endPart = 0 ;
    }
    int[] end = new int [2] ;
    // Slot 0 holds the number part and slot 1 the letter part. "**" leaves both open as -1, "*7"
    // gives row 7 with an open column, and "C*" gives the column from JRo.u("C") with an open row.
    if ( parts [endPart].Equals ( "**" ) ) {
     end [firstSlot] = - 1 ;
     end [secondSlot] = - 1 ;
    } else if ( parts [endPart].StartsWith ( "*" )
      ) {
     end [secondSlot] = - 1 ;
     string number = parts [endPart].Substring ( 1
      ) ;
     end [firstSlot] = Int32.Parse ( number ) ;
    } else if ( parts [endPart].EndsWith ( "*" )
      ) {
     string letters = parts [endPart].Substring ( 0 ,
      parts [endPart].Length - 1 ) ;
     end [secondSlot] = JRo.u ( letters ) ;
     end [firstSlot] = - 1 ;
    } else {
     end = JRo.r ( parts [endPart] ) ;
    }
    return new JRy ( sheet , new JRX (
      start [secondSlot] , end [secondSlot] , start [firstSlot] , end [firstSlot]
      ) ) ;
   } catch ( Exception ) {
    return null ;
   }
  }
  
 }
}
