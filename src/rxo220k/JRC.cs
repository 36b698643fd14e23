/*
 * Base for workbook sources that caches sheet readers per source and sheet pair. T returns the
 * reader built earlier for the same pair and calls the subclass's hR only on a miss. a shuts down
 * every cached reader and empties the cache. A separate name-to-value map is written by r and read
 * by N. EE.N picks a JRH reader when the resolved sheet text parses as a JRy reference, and a JRf
 * reader otherwise.
 */
using System ;

namespace rxo220k {
 internal abstract class JRC {
  
  
  /// <summary>
  /// Cache entries, searched linearly by their key text.
  /// </summary>
  private readonly JIa < JRC.CacheEntry > entries = new JIa < JRC.CacheEntry > () ;
  private JIR < string , string > values = new JIR < string , string > () ;
  
  
  
  protected JRC () : base () {
  }
  
  
  
  public abstract JRG hR ( String sheet , JRn settings ) ;
  
  
  
  public abstract string zG ( String name ) ;
  
  
  
  /// <summary>
  /// On a cache hit the offset, limit, range and options passed now are ignored; the reader
  /// returned keeps the settings it was built with.
  /// </summary>
  public JRG T ( String source , String sheet , int offset ,
    int limit , String range , JRm options ) {
   JRC.CacheEntry found = null ;
   JRC.CacheKey key = new JRC.CacheKey ( source , sheet ) ;
   JRn settings ;
   // The loop does not stop at the first match, so the last matching entry is the one used.
   for ( int i = 0 ; i < entries.XD () ; i++ ) {
    if ( WnC.Ep ( key.Text , entries.XG ( i ).Key.Text ) ) {
     found = entries.XG ( i ) ;
    }
   }
   if ( found != null ) {
    return found.Reader ;
   }
   settings = new JRn () ;
   settings.W = limit ;
   settings.N = offset ;
   settings.gco = range ;
   settings.O = options ;
   found = new JRC.CacheEntry () ;
   found.Key = key ;
   found.Reader = hR ( sheet , settings ) ;
   entries.Add ( found ) ;
   return found.Reader ;
  }
  
  
  
  /// <summary>
  /// Each reader gets Pmm, and those of type JRE also get V, before the list is cleared; a later T
  /// call then builds fresh readers.
  /// </summary>
  public void a () {
   for ( int i = 0 ; i < entries.XD () ; i++ ) {
    JRC.CacheEntry entry = entries.XG ( i ) ;
    entry.Reader.Pmm () ;
    if ( entry.Reader is JRE ) {
     ( (JRE) entry.Reader ).V () ;
    }
   }
   entries.Clear () ;
  }
  
  
  
  /// <summary>
  /// Any existing entry is removed first so hn always inserts, leaving at most one value per name.
  /// </summary>
  public void r ( String name , String value ) {
   if ( values.ContainsKey ( name ) ) {
    values.M ( name ) ;
   }
   values.hn ( name , value ) ;
  }
  
  
  
  /// <summary>
  /// Returns null for a name never set.
  /// </summary>
  public String N ( String name ) {
   if ( values.ContainsKey ( name ) ) {
    return values.q ( name ) ;
   }
   return null ;
  }
  
  
  private sealed class CacheEntry {
   
   public JRC.CacheKey Key ;
   public JRG Reader ;
   public CacheEntry () : base () {
   }
  }
  
  
  private sealed class CacheKey {
   
   public readonly string Text ;
   public CacheKey ( String source , String sheet ) : base () {
    // The key joins the two texts with an underscore, e.g. source "book" and sheet "Data" give
    // "book_Data".
    Text = source + "_" + sheet ;
   }
  }
  
  
  public static class EE {
   
   public static JRG N ( JRl reader , String sheet , JRn settings ) {
    // JRy.g gives null when the text has neither '#' nor '!' or fails to parse, which selects the
    // plain per-sheet reader.
    JRy reference = JRy.g ( reader.q ( sheet ) ) ;
    if ( reference != null ) {
     return new JRH ( reference , settings , reader ) ;
    }
    return new JRf ( sheet , settings , reader ) ;
   }
  }
  
 }
}
