namespace HubSpotConnector
{
    /// <summary>
    /// The next page of a paged read: SetNext sets its token; the reader takes it after each page.
    /// </summary>
    internal class PageProvider
    {
        private string next;

        public void SetNext(string token) => next = token;

        internal string Take()
        {
            string token = next;
            next = null;
            return token;
        }
    }
}
