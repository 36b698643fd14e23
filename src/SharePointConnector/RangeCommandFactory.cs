/*
 * Range-based factory, chosen for horizontal or per-sheet layouts and for queries with formula
 * columns.
 */
namespace SharePointConnector
{
   internal sealed class RangeCommandFactory : CommandFactory
   {
      public ICommand CreateReadCommand()
      {
         return new SelectCommand();
      }

      public ICommand CreateHeaderCommand()
      {
         return new GetHeaderCommand();
      }

      public ICommand CreateAppendCommand()
      {
         return new AppendRowCommand();
      }
   }
}
