/*
 * Token from JRI, with c holding the kind code and T the text; k is one shared instance of kind 4
 * with empty text, returned for end of input and empty results.
 */
using System ;

namespace rxo220k {
 internal sealed class JRW {
  
  
  public static JRW k = new JRW ( 4 , "" ) ;
  public int c ;
  public string T = "" ;
  
  
  public JRW ( int kind , String text ) : base () {
   c = kind ;
   T = text ;
  }
  
 }
}
