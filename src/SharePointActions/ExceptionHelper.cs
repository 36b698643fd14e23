namespace SharePointActions
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Builds the SharePoint error an action throws for a request it refuses before sending
        /// anything; the title names the kind of error and the message is what the caller sees.
        /// </summary>
        public static EvdeFenSharePointException RaiseSharePointException(string title, string message)
        {
            return new EvdeFenSharePointException(0, message);
        }
    }
}
