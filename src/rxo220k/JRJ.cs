/*
 * Bundle of already parsed workbook parts that JRl.l fills, so that another reader can take them
 * instead of parsing again; every field starts null.
 */
namespace rxo220k {
 internal class JRJ {
  
  
  internal azy d = null ;
  internal azn N = null ;
  internal azS W = null ;
  internal azE [] a = null ;
  internal azG I = null ;
  
  public JRJ () : base () {
  }
  
 }
}
