/*
 * Reads a workbook from a file path. Each reader hR creates gets a fresh JRl that receives the
 * parts the previous one loaded, so those parts are parsed only once. zG looks a name up in the
 * workbook's defined names and then in the sheets' table names. If nothing is cached yet, it loads
 * the parts with a short-lived reader first.
 */
using System ;

namespace rxo220k {
 internal sealed class JRQ: JRC {
  
  
  private readonly String path ;
  private JRJ cache ;
  private bool extendedMode ;
  
  
  
  public JRQ ( String file , bool extended ) :
   base () {
   path = file ;
   cache = null ;
   extendedMode = extended ;
  }
  
  
  
  public override JRG hR ( String sheet ,
    JRn settings ) {
   JRl reader ;
   if ( cache == null ) {
    reader = new JRl ( path , extendedMode ) ;
   } else {
    reader = new JRl ( path , cache , extendedMode ) ;
   }
   // The cache is replaced by the new reader's parts, so later calls reuse them.
   cache = reader.l () ;
   reader.x ( settings.O ) ;
   reader.p ( settings.gco ) ;
   return JRC.EE.N ( reader , sheet , settings ) ;
  }
  
  
  
  public override string zG ( String name ) {
   azy workbook = null ;
   azE[] tables = null ;
   if ( cache == null ) {
    JRl reader = null ;
    // The temporary reader is closed with K in finally even when loading throws; only the parts
    // handed to cache are kept.
    try {
     reader = new JRl ( path , extendedMode ) ;
     cache = reader.l () ;
     workbook = cache.d ;
     tables = cache.a ;
    } finally {
     if ( reader != null ) {
      reader.K () ;
     }
    }
   } else {
    workbook = cache.d ;
    tables = cache.a ;
   }
   String result = workbook.M ( name ) ;
   // Tables are searched only when the workbook gives null, and the first sheet whose table map
   // has the name wins.
   if ( result == null && tables != null ) {
    for ( int i = 0 ; i <
      tables.Length ; i++ ) {
     JIR < string , string > names =
      tables [i].u () ;
     if ( names.ContainsKey ( name ) ) {
      result = names.q ( name ) ;
      break ;
     }
    }
   }
   return result ;
  }
  
 }
}
