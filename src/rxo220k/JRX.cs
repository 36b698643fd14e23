/*
 * Immutable set of four bounds; as JRy fills it, M and J come from the letter parts of the start
 * and end cells and u and N from their number parts.
 */
namespace rxo220k {
 internal sealed class JRX {
  
  
  
  public readonly int M ;
  public readonly int J ;
  public readonly int u ;
  public readonly int N ;
  
  
  public JRX ( int first , int second , int third , int fourth )
   : base () {
   M = first ;
   J = second ;
   u = third ;
   N = fourth ;
  }
  
 }
}
