namespace SharePointConnector
{
    internal partial class HdfsOperationNames
    {
        /// <summary>
        /// The WebHDFS operations (the "op" query parameter of a request).
        /// </summary>
        internal enum WebHdfsOperation
        {
            OPEN,
            /// <summary>
            /// Open and ListStatus share the values of OPEN and LISTSTATUS, so ToString on such a
            /// value may give either name; GETFILESTATUS is still 1.
            /// </summary>
            Open = OPEN,
            GETFILESTATUS,
            LISTSTATUS,
            ListStatus = LISTSTATUS,
            GETHOMEDIRECTORY,
            GETTRASHROOT,
            GETFILECHECKSUM,
            GETCONTENTSUMMARY,
            CONCAT,
            TRUNCATE,
            APPEND,
            CREATE,
            SETPERMISSION,
            SETOWNER,
            RENAME,
            MKDIRS,
            DELETE,
            CREATESYMLINK,
            CREATESNAPSHOT,
            DELETESNAPSHOT,
            RENAMESNAPSHOT
        }
    }
}
