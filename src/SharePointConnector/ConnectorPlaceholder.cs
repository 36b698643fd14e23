/*
 * Declares an empty internal class with no members or behavior.
 */
#nullable disable
namespace SharePointConnector
{
  internal class ConnectorPlaceholder
  {
  }
}
