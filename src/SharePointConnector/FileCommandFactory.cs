/*
 * Factory used when neither ExcelFile nor URI is set; it pairs the fast reader and fast header
 * command with row appending.
 */
namespace SharePointConnector
{
   internal sealed class FileCommandFactory : CommandFactory
   {
      public ICommand CreateReadCommand() {
         return new FastGetReader();
      }

      public ICommand CreateHeaderCommand() {
         return new GetFastHeaderCommand();
      }

      public ICommand CreateAppendCommand() {
         return new AppendRowCommand();
      }
   }
}
