/*
 * Records whether the last result row's success attribute equals TRUE, ignoring case.
 */
namespace SharePointConnector
{
   internal sealed class SuccessResultReader : IConnectionCommand
   {
      private bool Success;

      public void ReceiveRow(JsonNodeBuilder result) {
         string value = result.GetAttribute("success");
         Success = AttributeMatcher.EqualsIgnoreCase("TRUE", value);
      }
   }
}
