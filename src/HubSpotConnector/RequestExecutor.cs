namespace HubSpotConnector
{
    internal class RequestExecutor : RequestBase
    {
        string method;

        /// <summary>
        /// Constructs a new RestMessageHandler for handling the message from the server.
        /// </summary>
        public RequestExecutor()
        {
        }

        /// <summary>
        /// Constructs a new RestMessageHandler for handling the message from the server.
        /// </summary>
        /// <param name="c">Settings containing the configuration received by the processor.</param>
        public RequestExecutor(IConnectionSettings c) : base(c)
        {
        }

        /// <summary>
        /// Creates the HTTP request used to send messages to the server.
        /// </summary>
        /// <returns>The HTTP request.</returns>
        public override IHttpRequest CreateHttpRequest()
        {
            HttpRequest2 c = new HttpRequest2(M, false);
            c.H.x(gv.atp);
            c.Th();

            return c;
        }

        /// <summary>
        /// Sets the HTTP method of the request.
        /// </summary>
        /// <param name="c">String containing the HTTP method.</param>
        public override void SetMethod(string c)
        {
            method = c;
            base.SetMethod(c);
        }

        /// <summary>
        /// Handles an error returned by the server.
        /// </summary>
        /// <param name="c">Exception returned by the server</param>
        public override void HandleError(System.Exception c)
        {
            string message = "";
            if (c != null)
            {
                message = StringUtil.GetMessage(c);
            }

            // Only a 401 carrying this exact message text is turned into an invalid credentials
            // error; other 401s go to the base handler.
            bool missingCredentials = HttpContext.G() == 401 && StringUtil.Contains(message, "Authentication credentials not found. This API supports ", true);
            // The method is stored by SetMethod, so a 204 is only treated as success for POST or
            // DELETE.
            bool emptySuccess = HttpContext.G() == 204 && (StringUtil.EqualsIgnoreCase(method, "post") || StringUtil.EqualsIgnoreCase(method, "delete"));

            // a not found response is reported as a not found error
            if (HttpContext.G() == 404)
            {
                throw new NotFoundException(message);
            }

            if (emptySuccess)
            {
                // an empty response to a post or delete counts as success
                M.GetRow().SetValue("Success", "true");
                // Produces one result row holding Success true in place of the empty body.
                ResponseHelper.q(M, 1);
            }
            else
            {
                if (missingCredentials)
                {
                    throw new UnauthorizedException("401", "Invalid credentials");
                }
                base.HandleError(c);
            } // end of else
        } // end of HandleError
    } // end of class
}
