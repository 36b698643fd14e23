/*
 * Splits a number-format string into tokens one at a time. y looks at the next character and
 * dispatches to the quoted-text, bracket, digit-run or marker readers, which all advance one
 * shared position through the text. Escapes, quoted text and '_' padding give kind 2 and bracket
 * contents give kind 1. Digit runs, AM/PM-style markers, exponents and other single characters
 * give kind 3. The end of input gives the shared JRW.k.
 */
using System ;

namespace rxo220k {
 internal sealed class JRI {
  
  
  public static String[] d =
   {
   "AM/PM" ,
   "am/pm" ,
   "A/P" ,
   "a/p" } ;
  
  /// <summary>
  /// Two-character forms come before the bare letters so that "E+" is matched whole rather than as
  /// "E" followed by "+".
  /// </summary>
  public static String[] R =
  {
  "E+" ,
  "E-" ,
  "e+" ,
  "e-" ,
  "E" ,
  "e" } ;
  
  private string text ;
  private int position ;
  private JRW current ;
  
  
  
  public JRI ( String format ) : base () {
   text = format ;
   position = 0 ;
   current = JRW.k ;
  }
  
  
  
  /// <summary>
  /// current is reset to JRW.k before dispatch, so a branch that finds nothing usable returns the
  /// end token.
  /// </summary>
  public JRW y () {
   if ( g () ) {
    current = JRW.k ;
    return JRW.k ;
   }
   char c = Peek () ;
   current = JRW.k ;
   // The backslash is consumed and the next character is returned as literal text, e.g. "\-"
   // yields kind 2 "-".
   if ( c == '\\' ) {
    if ( ! g () ) {
     Next () ; current =
      new JRW ( 2 , Next ()
      .ToString () ?? "" ) ;
    }
   } else if ( c == '"' ) {
    Next () ; current = e () ;
   } else if ( c == '[' ) {
    Next () ; current = N () ;
   } else if ( c == '_' ) {
    // An underscore and the character after it become one space, e.g. "_)" yields " ".
    Next () ;
    if ( ! g () ) {
     Next () ; current =
      new JRW ( 2 , " " ) ;
    }
   } else if ( c == '*' ) {
    Next () ;
    if ( ! g () ) {
     current = new JRW (
      3 , String.Concat ( c , Next () ) ) ;
    }
   } else if ( Char.IsDigit ( c ) ) {
    current = H () ;
   } else {
    // u only peeks, so a marker match is skipped here by its length; anything else is consumed as
    // a single-character token.
    current = u () ;
    if ( current.c == 3 ) {
     position += current.T.Length ;
    } else {
     Next () ;
     current =
      new JRW ( 3 , c.ToString () ?? "" ) ;
    }
   }
   return current ;
  }
  
  
  
  /// <summary>
  /// Markers are tried in array order and the first prefix match wins; position is not moved.
  /// </summary>
  public JRW u () {
   for ( int i = 0 ; i < d.Length ; i++ ) {
    string marker = d [i] ;
    if ( position < text.Length && JIt.K ( text , position )
      .StartsWith ( marker ) ) {
     return new JRW ( 3 , marker ) ;
    }
   }
   for ( int i = 0 ; i < R.Length ; i++ ) {
    string exponent = R [i] ;
    if ( position < text.Length && JIt.K ( text , position )
      .StartsWith ( exponent ) ) {
     return new JRW ( 3 , exponent ) ;
    }
   }
   return JRW.k ;
  }
  
  private char Next () {
   if ( g () ) {
    throw new Exception (
     "End of input text was reached." ) ;
   }
   return text [position++] ;
  }
  
  private char Peek () {
   return text [position] ;
  }
  
  public bool g () {
   return position >= text.Length ;
  }
  
  /// <summary>
  /// Steps back one character; H uses it to leave the non-digit that ended a run for the next y
  /// call.
  /// </summary>
  public void J () {
   position-- ;
  }
  
  /// <summary>
  /// Reads up to the closing quote, which is consumed. An unterminated quote takes the rest of the
  /// text, and empty quotes give JRW.k.
  /// </summary>
  public JRW e () {
   char c ;
   JWR buffer = new JWR () ;
   while ( ! g () ) {
    c = Next () ;
    if ( c == '"' ) {
     break ;
    }
    buffer.zj ( c ) ;
   }
   if ( buffer.w () <= 0 ) {
    return JRW.k ;
   }
   return new JRW ( 2 , buffer.ToString () ) ;
  }
  
  /// <summary>
  /// Works like e but ends at ']' and returns kind 1, e.g. "[Red]" gives "Red".
  /// </summary>
  public JRW N () {
   char c ;
   JWR buffer = new JWR () ;
   while ( ! g () ) {
    c = Next () ;
    if ( c == ']' ) {
     break ;
    }
    buffer.zj ( c ) ;
   }
   if ( buffer.w () <= 0 ) {
    return JRW.k ;
   }
   return new JRW ( 1 , buffer.ToString () ) ;
  }
  
  /// <summary>
  /// Collects consecutive digits, e.g. "00.0" gives "00" and leaves position on the '.'.
  /// </summary>
  public JRW H () {
   JWR buffer = new JWR () ;
   while ( ! g () ) {
    char c = Next () ;
    if ( Char.IsDigit ( c ) ) {
     buffer.zj ( c ) ;
    } else {
     J () ;
     break ;
    }
   }
   if ( buffer.w () <= 0 ) {
    return JRW.k ;
   }
   return new JRW ( 3 , buffer.ToString () ) ;
  }
  
 }
}
