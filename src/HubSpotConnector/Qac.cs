namespace HubSpotConnector
{
    /// <summary>
    /// The next page of a paged read: VJ sets its token; the reader takes it after each page.
    /// </summary>
    internal class Qac
    {
        private string next;

        public void VJ(string token) => next = token;

        internal string Take()
        {
            string token = next;
            next = null;
            return token;
        }
    }
}
