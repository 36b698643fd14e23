/*
 * Keeps the handle from the last result row received; it stays empty if no row arrives.
 */
namespace SharePointConnector
{
   internal sealed class HandleResultReader : IConnectionCommand
   {
      public string Handle = "";

      public void ReceiveRow(JsonNodeBuilder result) {
         Handle = result.GetAttribute("handle");
      }
   }
}
