namespace SharePointConnector
{
    /// <summary>
    /// The permissions of a web or a list over SOAP (Permissions.asmx GetPermissionCollection):
    /// T(objectName, objectType) hands one record per permission to the fallback sink.
    /// </summary>
    internal class PermissionClient : SharePointOnlineConnection
    {
        private readonly TextBuilder resultPath = new TextBuilder();

        public PermissionClient(object owner)
        : base(owner)
        {
            this.InitializeEndpoints();
        }

        public void T(string objectName, string objectType)
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("GetPermissionCollection", this.resultPath);
            this.AddHttpHeader("objectName", objectName ?? "");
            this.AddHttpHeader("objectType", objectType);
            this.SendRequestWithPaths(this.PermissionsEndpoint.GetText(), this.resultPath.GetText() + "/GetPermissionCollection/Permissions/*/");
        }
    }
}
