using System.Collections.Generic;
using System.Text;

namespace SharePointActions
{
    /// <summary>
    /// UserGroup.asmx client: users added to a group or a role in one call, groups and roles
    /// created one call each. Users, groups and roles are kept as lists of fields by index; a
    /// setter past the end of the list extends it.
    /// </summary>
    internal class UserGroupClient : SPClient
    {
        /// <summary>
        /// This is the namespace for UserGroup.asmx, used in place of the lists namespace.
        /// </summary>
        private const string DirectoryNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/";
        private readonly List<Dictionary<string, string>> users = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> groups = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> roles = new List<Dictionary<string, string>>();

        /// <summary>
        /// Without a callback no events are raised and no rows are written.
        /// </summary>
        public UserGroupClient() : base(null)
        {
        }

        public UserGroupClient(object callback) : base(callback)
        {
        }

        /// <summary>
        /// AddUser only appends an empty entry; a setter at a higher index extends the list by
        /// itself.
        /// </summary>
        public void AddUser()
        {
            users.Add(new Dictionary<string, string>());
        }

        public void SetUserName(int index, string value)
        {
            Set(users, index, "Name", value);
        }

        public void SetUserLoginName(int index, string value)
        {
            Set(users, index, "LoginName", value);
        }

        public void SetUserEmail(int index, string value)
        {
            Set(users, index, "Email", value);
        }

        public void SetUserNotes(int index, string value)
        {
            Set(users, index, "Notes", value);
        }

        public string GetUserName(int index)
        {
            return Get(users, index, "Name");
        }

        public string GetUserLoginName(int index)
        {
            return Get(users, index, "LoginName");
        }

        public string GetUserEmail(int index)
        {
            return Get(users, index, "Email");
        }

        public string GetUserNotes(int index)
        {
            return Get(users, index, "Notes");
        }

        public void AddGroup()
        {
            groups.Add(new Dictionary<string, string>());
        }

        public void SetGroupName(int index, string value)
        {
            Set(groups, index, "Name", value);
        }

        public void SetGroupDescription(int index, string value)
        {
            Set(groups, index, "Description", value);
        }

        public void SetGroupOwnerLogin(int index, string value)
        {
            Set(groups, index, "OwnerLogin", value);
        }

        public void SetGroupDefaultLogin(int index, string value)
        {
            Set(groups, index, "DefaultLogin", value);
        }

        /// <summary>
        /// 0 for a user owner, 1 for a group owner.
        /// </summary>
        public void SetGroupOwnerType(int index, int type)
        {
            // The type is stored as text. AddGroups sends "user" only for "0"; any other value,
            // including unset, is sent as "group".
            Set(groups, index, "OwnerType", type.ToString());
        }

        public string GetGroupName(int index)
        {
            return Get(groups, index, "Name");
        }

        public string GetGroupDescription(int index)
        {
            return Get(groups, index, "Description");
        }

        public string GetGroupOwnerLogin(int index)
        {
            return Get(groups, index, "OwnerLogin");
        }

        public string GetGroupDefaultLogin(int index)
        {
            return Get(groups, index, "DefaultLogin");
        }

        public int GetGroupOwnerType(int index)
        {
            // An unset or non-numeric type reads as 0.
            return Utils.ParseInt(Get(groups, index, "OwnerType"), 0);
        }

        /// <summary>
        /// Only roles are cleared; users and groups are kept.
        /// </summary>
        public void ResetRoles()
        {
            roles.Clear();
        }

        public void SetRoleName(int index, string value)
        {
            Set(roles, index, "Name", value);
        }

        public void SetRoleDescription(int index, string value)
        {
            Set(roles, index, "Description", value);
        }

        public void SetRolePermissions(int index, long value)
        {
            Set(roles, index, "Permissions", value.ToString());
        }

        public void AddUsersToGroup(string group)
        {
            // The users stay in the list after the call, so a later call sends the same users
            // again.
            CallSoap("UserGroup.asmx", DirectoryNamespace, "AddUserCollectionToGroup", Element("groupName", group) + UsersXml());
        }

        public void AddUsersToRole(string role)
        {
            CallSoap("UserGroup.asmx", DirectoryNamespace, "AddUserCollectionToRole", Element("roleName", role) + UsersXml());
        }

        /// <summary>
        /// Creates each group; the callback writes once, after the last one.
        /// </summary>
        public void AddGroups()
        {
            foreach (Dictionary<string, string> group in groups)
            {
                // An unset value is sent as an empty element, because Escape turns null into "".
                CallSoap("UserGroup.asmx", DirectoryNamespace, "AddGroup", Element("groupName", Value(group, "Name"))
                    + Element("ownerIdentifier", Value(group, "OwnerLogin")) + Element("ownerType", Value(group, "OwnerType") == "0" ? "user" : "group")
                    + Element("defaultUserLoginName", Value(group, "DefaultLogin")) + Element("description", Value(group, "Description")));
                if (callback is IUserGroupEvents)
                {
                    ((IUserGroupEvents)callback).OnGroup("", Value(group, "Name"), Value(group, "Description"), Value(group, "OwnerLogin"), Value(group, "OwnerType"));
                }
            }
            // The write happens at most once, and only when at least one group exists.
            if (callback is IResultWriter && proc != null && groups.Count > 0)
            {
                ((IResultWriter)callback).Write(proc);
            }
        }

        /// <summary>
        /// Creates each role; the callback writes one row per role.
        /// </summary>
        public void AddRoles()
        {
            foreach (Dictionary<string, string> role in roles)
            {
                CallSoap("UserGroup.asmx", DirectoryNamespace, "AddRole", Element("roleName", Value(role, "Name"))
                    + Element("description", Value(role, "Description")) + Element("permissionMask", Utils.DefaultIfNull(Value(role, "Permissions"), "0")));
                if (callback is IResultWriter && proc != null)
                {
                    foreach (KeyValuePair<string, string> field in role)
                    {
                        // The keys are lower-cased here, so columns are "name", "description" and
                        // "permissions".
                        proc.GetOutputTable().Put(field.Key.ToLowerInvariant(), field.Value);
                    }
                    ((IResultWriter)callback).Write(proc);
                }
            }
        }

        private string UsersXml()
        {
            StringBuilder xml = new StringBuilder("<usersInfoXml><Users>");
            foreach (Dictionary<string, string> user in users)
            {
                xml.Append("<User");
                foreach (KeyValuePair<string, string> field in user)
                {
                    // Each field set on a user becomes an attribute, in the order it was first
                    // set.
                    xml.Append(" ").Append(field.Key).Append("=\"").Append(Escape(field.Value)).Append("\"");
                }
                xml.Append(" />");
            }
            return xml.Append("</Users></usersInfoXml>").ToString();
        }

        private static void Set(List<Dictionary<string, string>> entries, int index, string name, string value)
        {
            // Gaps are filled with empty entries: index 3 on an empty list adds four entries.
            while (entries.Count <= index)
            {
                entries.Add(new Dictionary<string, string>());
            }
            entries[index][name] = value;
        }

        private static string Get(List<Dictionary<string, string>> entries, int index, string name)
        {
            // This returns null for an index past the end or for a field that was never set.
            return index < entries.Count ? Value(entries[index], name) : null;
        }

        private static string Value(Dictionary<string, string> entry, string name)
        {
            string value;
            return entry.TryGetValue(name, out value) ? value : null;
        }
    }
}
