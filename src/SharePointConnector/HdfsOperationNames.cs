/*
 * Maps each WebHdfsOperation value to the name HdfsRequestParams.AddParams sends as the op query
 * parameter, which is the first parameter of every request URL.
 */
namespace SharePointConnector
{
	internal partial class HdfsOperationNames
	{

		public static string GetOperationName(HdfsOperationNames.WebHdfsOperation op)
		{
			switch (op)
			{
				case HdfsOperationNames.WebHdfsOperation.OPEN:
					return "OPEN";
				case HdfsOperationNames.WebHdfsOperation.GETFILESTATUS:
					return "GETFILESTATUS";
				case HdfsOperationNames.WebHdfsOperation.LISTSTATUS:
					return "LISTSTATUS";
				case HdfsOperationNames.WebHdfsOperation.GETHOMEDIRECTORY:
					return "GETHOMEDIRECTORY";
				case HdfsOperationNames.WebHdfsOperation.GETTRASHROOT:
					return "GETTRASHROOT";
				case HdfsOperationNames.WebHdfsOperation.GETFILECHECKSUM:
					return "GETFILECHECKSUM";
				case HdfsOperationNames.WebHdfsOperation.GETCONTENTSUMMARY:
					return "GETCONTENTSUMMARY";
				case HdfsOperationNames.WebHdfsOperation.CONCAT:
					return "CONCAT";
				case HdfsOperationNames.WebHdfsOperation.TRUNCATE:
					return "TRUNCATE";
				case HdfsOperationNames.WebHdfsOperation.APPEND:
					return "APPEND";
				case HdfsOperationNames.WebHdfsOperation.CREATE:
					return "CREATE";
				case HdfsOperationNames.WebHdfsOperation.SETPERMISSION:
					return "SETPERMISSION";
				case HdfsOperationNames.WebHdfsOperation.SETOWNER:
					return "SETOWNER";
				case HdfsOperationNames.WebHdfsOperation.RENAME:
					return "RENAME";
				case HdfsOperationNames.WebHdfsOperation.MKDIRS:
					return "MKDIRS";
				case HdfsOperationNames.WebHdfsOperation.CREATESYMLINK:
					return "CREATESYMLINK";
				case HdfsOperationNames.WebHdfsOperation.CREATESNAPSHOT:
					return "CREATESNAPSHOT";
				case HdfsOperationNames.WebHdfsOperation.RENAMESNAPSHOT:
					return "RENAMESNAPSHOT";
				case HdfsOperationNames.WebHdfsOperation.DELETESNAPSHOT:
					return "DELETESNAPSHOT";
				case HdfsOperationNames.WebHdfsOperation.DELETE:
					return "DELETE";
				// An unlisted value gives an empty string, and AddParam skips empty values, so the
				// URL then carries no op parameter at all.
				default:
					return "";
			}
		}
	}
}
