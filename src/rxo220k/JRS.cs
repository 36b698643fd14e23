/*
 * Describes one result column: index 0 is the row-number column "RowId" with type code 11, and any
 * other index takes its name from JRo.t and type code 16 until M overrides it.
 */
namespace rxo220k {
 internal sealed class JRS {
  
  
  public readonly string gcn ;
  public readonly int c ;
  private int columnType ;
  
  
  
  public JRS ( int index ) : base () {
   if ( index == 0 ) {
    gcn = "RowId" ;
    columnType = 11 ;
   } else {
    gcn = JRo.t ( index ) ;
    columnType = 16 ;
   }
   c = index ;
  }
  
  public void M ( int type ) {
   columnType = type ;
  }
  
  public int V () {
   return columnType ;
  }
  
 }
}
