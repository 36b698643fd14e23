/*
 * Refreshes an OAuth access token and wraps single Box API calls. RefreshTokenAction posts a
 * refresh_token grant with the sensitive values masked, and the ErrorHandler row callback copies
 * the new tokens into outputs. BoxRequest takes its method, endpoint and body through setters;
 * Send then makes the call with the usual bearer and As-User headers and keeps the status code and
 * the reply.
 */
namespace SharePointConnector {
    using System;
    
    
    internal class RefreshTokenAction : ICommand, IAuthOperation, ResultReceiver {

        public void Execute(ConnectionContext request) {
            string accessTokenUrl = request.GetInput("access_token_url");
            string refreshToken = request.GetInput("refresh_token");
            string clientId = request.GetInput("client_id");
            string clientSecret = request.GetInput("client_secret");

            // The body carries the refresh token, client id and secret. For refresh token r, id c
            // and secret s it reads
            // grant_type=refresh_token&refresh_token=r&client_id=c&client_secret=s.
            string urlParams = "grant_type=refresh_token&refresh_token="
                        + (refreshToken
                            + ("&client_id="
                            + (clientId
                            + ("&client_secret=" + clientSecret))));

            HttpRequest httpRequest = new HttpRequest(request.GetInput(), DataTypeConverter.GetLogger(request));
            // These names are marked sensitive, and masking is switched on for inputs and outputs.
            // The output names are added only when they are missing, so the list never holds them
            // twice.
            httpRequest.GetSensitiveInputs().Add("client_id");
            httpRequest.GetSensitiveInputs().Add("client_secret");
            httpRequest.GetSensitiveInputs().Add("refresh_token");
            httpRequest.GetSensitiveInputs().Add("code");
            httpRequest.SetMaskInputs(true);

            if (!httpRequest.GetSensitiveOutputs().Contains("access_token")) {
                httpRequest.GetSensitiveOutputs().Add("access_token");
            }
            if (!httpRequest.GetSensitiveOutputs().Contains("refresh_token")) {
                httpRequest.GetSensitiveOutputs().Add("refresh_token");
            }
            httpRequest.SetMaskOutputs(true);
            httpRequest.f("application/json");

            HttpCall httpRequestHandler = new HttpCall(httpRequest);
            httpRequestHandler.n(urlParams);

            httpRequest.SetUrl(accessTokenUrl);
            HttpClient httpResponseHandler = new HttpClient();
            string RESULT = httpResponseHandler.D(httpRequestHandler, "POST");
            ErrorHandler responseHandler = new ErrorHandler(request);
            responseHandler.ga(this);
            responseHandler.D(RESULT, "/json");
        }
        
        // ErrorHandler hands each row of the reply to its observer as a ResultReceiver.
        void ResultReceiver.jjP(ConnectionContext request) { CopyTokenOutputs(request); }

        /// <summary>
        /// Copies access_token, refresh_token and expires_in from the reply row into the outputs
        /// and pushes the row. A null expires_in becomes an empty ExpiresIn.
        /// </summary>
        public void CopyTokenOutputs(ConnectionContext request) {
            JsonNodeBuilder result = request.GetOutput();
            request.SetOutput("OAuthAccessToken",
                result.jlu("access_token"));
            request.SetOutput("OAuthRefreshToken",
                result.jlu("refresh_token"));
            string expSec = result.jlu("expires_in");
            request.SetOutput("ExpiresIn", (expSec ?? ""));
            request.PushRecord();
        }
        
        public string GetLookupKey() {
            return null;
        }
        
        public void OnResponseBatch(ItemList<JsonNodeBuilder> rs) {
        }
    }

    /// <summary>
    /// SetEndpoint, SetMethod and SetRequestBody must be called before Send, because Send reads
    /// url, method and requestBody. GetStatusCode and GetResponseBody only reflect a call once Send
    /// has run.
    /// </summary>
    internal class BoxRequest {
        
        public static string[] ResponseMessagePaths = new string[] {
                "/json/message",
                "/json/context_info/errors/*/message"};
        
        public static string[] ResponseStatusPaths = new string[] {
                "/json/status"};
        
        private ConnectionContext context;
        
        private JsonNodeBuilder record;
        
        private HttpClient response;

        private int statusCode;
        
        private string requestBody = "";
        
        private string method = "";
        
        private string url = "";

        public BoxRequest(ConnectionContext request) {
            this.context = request;
            this.record = request.CreateInput();
            AttributeMatcher.CopyAttributes(this.context.GetInput(), record, false);
            AttributeMatcher.JT(record, ResponseStatusPaths, ResponseMessagePaths);
        }

        public void Send() {
            HttpRequest client = new HttpRequest(record, DataTypeConverter.GetLogger(context));
            client.s(("Bearer " + record.jlu("accesstoken")));
            client.f("*/*");
            client.AddHeader("Expect", "100-Continue");
            client.AddHeader("Proxy-Connection", "Keep-Alive");
            client.SetUrl(url);

            string asUserId = context.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }

            response = new HttpClient();
            HttpCall connection = new HttpCall(client);
            connection.f(response);
            connection.n(this.requestBody);
            try {
                connection.y(this.method);
            } finally {
                connection.o();
            }
            // The status is read after the connection's o has run, and only when the call did not
            // throw.
            this.statusCode = connection.Z();
        }

        public string GetResponseBody() {
            return response.T();
        }

        public void SetEndpoint(string path) {
            this.url = "https://api.box.com/2.0/" + path;
        }

        public void SetMethod(string requestMethod) {
            this.method = requestMethod;
        }

        public void SetRequestBody(string data) {
            this.requestBody = data;
        }

        public int GetStatusCode() {
            return this.statusCode;
        }
    }
}
