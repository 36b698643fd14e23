/*
 * Opens a workbook from a stream and serves every sheet through one shared JRl parser: each hR
 * call pushes that call's options and range into the parser before wrapping it in a JRE, and zG
 * resolves names through the parser's workbook part.
 */
using System ;

namespace rxo220k {
 internal sealed class JRB: JRC {
  
  
  private readonly JWl stream ;
  private readonly JRl reader ;
  
  
  
  public JRB ( JWl source , bool extended ) :
   base () {
   stream = source ;
   reader = new JRl ( stream , extended ) ;
  }
  
  
  
  public override JRG hR ( String sheet ,
    JRn settings ) {
   reader.x ( settings.O ) ;
   reader.p ( settings.gco ) ;
   return new JRE ( sheet , settings , reader ) ;
  }
  
  
  
  public override string zG ( String name ) {
   return reader.l ().d.M ( name ) ;
  }
  
 }
}
