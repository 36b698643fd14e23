using System;

namespace SharePointConnector
{
    sealed class AmazonErrorPaths
    {
        private AmazonErrorPaths()
        {
        }

        /// <summary>
        /// Define xpath to retrieve server error code, for etracting XML error code returned by the server
        /// </summary>
        public static String[] ErrorCodeXPaths = new String[]{
                "/ErrorResponse/Error/Code"
            };
        /// <summary>
        /// Define xpath to retrieve server error message, for etracting XML error message returned by the server
        /// </summary>
        public static String[] ErrorMessageXPaths = new String[]{
                "/ErrorResponse/Error/Message"
        };
        /// <summary>
        /// Define xpath to retrieve server error message, for etracting Json error message returned by the server
        /// </summary>
        public static String[] JsonMessageXPaths = new String[]{
                "/json/Message"
            };
        
        public static String AmazonPrefixNamespace = "<ns prefix='amz' name='http://www.ns.example/ns?AmazonOps/v1/'/>";
        public static String DefaultNamespace = "<ns name='http://www.ns.example/ns?AmazonOps/v1/'/>";
    }
}
