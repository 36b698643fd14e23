namespace SharePointConnector
{
    /// <summary>
    /// Users, groups and roles over SOAP (UserGroup.asmx). Each call hands one record per role or
    /// user to the fallback sink: GetUserRoles(user) and GetGroupRoles(group) the roles of a user or a group,
    /// ApplyCredentials the roles of the site, w() the users of the group or role set by the
    /// settings UserGroup / UserRole, else of the site.
    /// </summary>
    internal class ListServiceClient : SharePointOnlineConnection
    {
        private readonly TextBuilder resultPath = new TextBuilder();

        private string userGroup = "";

        private string userRole = "";

        public ListServiceClient()
        : this(null)
        {
        }

        public ListServiceClient(object owner)
        : base(owner)
        {
            this.InitializeEndpoints();
        }

        public void GetUserRoles(string userName)
        {
            this.Call("GetRoleCollectionFromUser", "userLoginName", userName, "/Roles/*/");
        }

        public void GetGroupRoles(string groupName)
        {
            this.Call("GetRoleCollectionFromGroup", "groupName", groupName, "/Roles/*/");
        }

        public new void ApplyCredentials()
        {
            this.Call("GetRoleCollectionFromWeb", null, null, "/Roles/*/");
        }

        public void w()
        {
            if (!AttributeMatcher.IsNullOrEmpty(this.userGroup))
            {
                this.Call("GetUserCollectionFromGroup", "groupName", this.userGroup, "/Users/*/");
            }
            else if (!AttributeMatcher.IsNullOrEmpty(this.userRole))
            {
                this.Call("GetUserCollectionFromRole", "roleName", this.userRole, "/Users/*/");
            }
            else
            {
                this.Call("GetUserCollectionFromSite", null, null, "/Users/*/");
            }
        }

        private void Call(string method, string name, string value, string records)
        {
            base.ApplyCredentials();
            this.BuildSoapRequest(method, this.resultPath);
            if (name != null)
            {
                this.AddHttpHeader(name, value);
            }
            this.SendRequestWithPaths(this.UserGroupEndpoint.GetText(), this.resultPath.GetText() + "/" + method + records);
        }

        protected internal override string ProcessSetting(SettingPair setting)
        {
            if (setting.NameIs("UserGroup"))
            {
                if (setting.HasNoValue())
                {
                    return this.userGroup;
                }
                this.userGroup = setting.GetValueString();
                return "";
            }
            if (setting.NameIs("UserRole"))
            {
                if (setting.HasNoValue())
                {
                    return this.userRole;
                }
                this.userRole = setting.GetValueString();
                return "";
            }
            return base.ProcessSetting(setting);
        }
    }
}
