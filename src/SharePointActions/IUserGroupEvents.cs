namespace SharePointActions
{
    /// <summary>
    /// Events of UserGroupClient.
    /// </summary>
    internal interface IUserGroupEvents
    {
        /// <summary>
        /// Receives an error code with its text.
        /// </summary>
        void OnError(int code, string description);

        /// <summary>
        /// AddGroups passes an empty id and the owner type as the stored "0" or "1".
        /// </summary>
        void OnGroup(string id, string name, string description, string ownerLogin, string ownerType);

        void OnRole(string id, bool hidden, string name, string description, long permissions, string type);

        void OnUser(string id, string name, bool isSiteAdmin, bool isDomainGroup, string loginName, string email, string notes, string sid);
    }
}
