/*
 * Default factory: fast reader, fast header reader and the shared row append command.
 */
namespace SharePointConnector
{
   internal sealed class TextCommandFactory : CommandFactory
   {
      public ICommand CreateReadCommand() {
         return new FastGetReader();
      }

      public ICommand CreateHeaderCommand() {
         return new FastGetHeaderReader();
      }

      public ICommand CreateAppendCommand() {
         return new AppendRowCommand();
      }
   }
}
