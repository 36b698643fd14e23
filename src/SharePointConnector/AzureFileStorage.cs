/*
 * Exposes an Azure file share through IDocumentEditor and IStorage, with working download and
 * listing operations. The constructor builds one AzureFileClient and configures its timeout,
 * keep-alive, credentials, cloud endpoint, security, proxy, firewall and SSL, and every later call
 * reuses it. Each operation splits the node URI into a share name and a resource path, selects the
 * share on the client, and then downloads or pages through directory entries. Delete returns
 * false, while copy, move and upload throw. Close aborts the worker and interrupts transfers,
 * whereas Release finishes the worker and disposes the client.
 */
using System;

namespace SharePointConnector
{
	class AzureFileStorage : IDocumentEditor, IStorage
	{
		private readonly ConnectionSettings3 conn;
		private readonly ResponseHandler m_worker;
		private AzureFileClient api;

		public AzureFileStorage(ConnectionSettings3 conn, ResponseHandler parentWorker)
		{
			this.conn = conn;
			m_worker = parentWorker;
			Initialize(conn);
		}

		public void OpenStream(RequestDescriptor node)
		{
			String commandPath = node.GetUri();
			// The share name is derived from the start of the URI; an empty result stops the
			// download before any client call.
			String fileShareName = StoragePathHelper.GetContainerName(commandPath, conn.GetConnection());
			if (AttributeMatcher.IsNullOrEmpty(fileShareName))
			{
				throw new ProviderException("Could not find Azure file share!");
			}
			// Resource path will be the portion of the string after the share name
			String resourcePath = AttributeMatcher.DQ(StringHelper.Substring(commandPath, fileShareName.Length), '/');

			if (AttributeMatcher.IsNullOrEmpty(resourcePath))
			{
				throw new ProviderException("Could not find resource path!");
			}

			api.J(fileShareName);
			// From this call on, the client's LogMessage sends messages to m_worker rather than to
			// the sanitized logger, so m_worker must be an ILogHandler for the cast in
			// SetLogTarget to succeed.
			api.SetLogTarget(m_worker);
			api.p(resourcePath);
		}

		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			String commandPath = node.GetUri();
			String fileShareName = StoragePathHelper.GetContainerName(commandPath, conn.GetConnection());
			if (AttributeMatcher.IsNullOrEmpty(fileShareName))
			{
				throw new ProviderException("Could not find Azure file share!");
			}
			// Resource path will be the portion of the string after the share name
			String resourcePath = AttributeMatcher.DQ(StringHelper.Substring(commandPath, fileShareName.Length), '/');

			api.J(fileShareName);

			String path = commandPath;
			// Ensures children are joined with exactly one slash, so "share/dir" becomes
			// "share/dir/" and entries become "share/dir/name".
			if (!path.EndsWith("/"))
			{
				path = path + "/";
			}

			FilteredFileList storageNodes = ConnectionStringParser2.BuildFileFilter(conn);

			try
			{
				do
				{
					// Each pass fetches one page of entries for the resource path, and the loop
					// repeats while api.D() returns a non-empty value.
					api.U(resourcePath);

					for (var i = 0; i < api.L(); i++)
					{
						String name = api.GetEntryName(i);
						
						// Entries with an empty name are skipped, so they never appear in the
						// result.
						if (!AttributeMatcher.IsNullOrEmpty(name))
						{
							long lastModifiedDate = !AttributeMatcher.IsNullOrEmpty(api.T(i)) ? DateTimeValue2.G(api.T(i)).jv() : -1;
							// An entry counts as a file when api.h(i) is 0; a missing timestamp
							// gives -1 as the last-modified value.
							storageNodes.Add(new RequestDescriptor(conn.GetStorageType(), path + name, name, api.h(i) == 0, lastModifiedDate));
						}
					}
				} while (!AttributeMatcher.IsNullOrEmpty(api.D()));
			}
			catch (Exception x)
			{
				ConnectionStringParser2.LogException(conn.GetLogger(), x);
				// A failure whose message contains "ResourceNotFound" is logged and swallowed, so
				// the nodes gathered before it, possibly none, are returned. Any other failure is
				// logged and rethrown wrapped in ProviderException.
				if (AttributeMatcher.GetMessage(x).Contains("ResourceNotFound"))
				{
					//ignore.
				}
				else
				{
					throw new ProviderException(x);
				}
			}

			return storageNodes;
		}

		public void Close()
		{
			if (m_worker != null)
			{
				m_worker.Abort();
			}

			// api is assigned during construction, so it is present here even when m_worker is
			// null.
			api.InterruptTransfer();
		}

		public bool DeleteNode(RequestDescriptor node)
		{
			// Deletion is reported as unsuccessful rather than thrown, unlike the copy, move and
			// upload operations below.
			return false;
		}

		public void CopyNode(RequestDescriptor node, RequestDescriptor newNode)
		{
			throw new ProviderException("The 'COPY' operation is not supported for this storage.");
		}

		public void MoveNode(RequestDescriptor srcNode, RequestDescriptor tgtNode)
		{
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}

		public void UploadNode(RequestDescriptor node, ByteSource2 src)
		{
			throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
		}

		public void Release()
		{
			if (m_worker != null)
			{
				m_worker.Finish();
			}

			api.Dispose();
		}

		#region S T O R A G E   N O D E   S O U R C E   M E T H O D S
		public static StorageKind[] GetSupportedTypes()
		{
			// Returns the supported resource types for this storage node source.
			return new StorageKind[] { StorageKind.AzureFile };
		}

		private void Initialize(ConnectionSettings3 conn)
		{
			api = new AzureFileClient(conn);

			api.AddOption("FollowRedirects=1");
			// 60 is the fallback value handed to ParseInt when the Timeout property does not
			// supply one.
			api.e(AttributeMatcher.ParseInt(conn.GetConnectionProperty("Timeout"), 60));
			api.AddOption("KeepAlive=" + AttributeMatcher.Dy(AttributeMatcher.ToBoolean(conn.GetConnectionProperty("UseHTTPKeepAlive"), true)));
			api.AddOption("TransferredDataLimit=10000000");

			string authType = conn.GetConnectionProperty("AuthScheme");
			string account = conn.GetConnectionProperty("AzureStorageAccount");
			string accessKey = conn.GetConnectionProperty("AzureAccessKey");
			string sharedAccessSignature = conn.GetConnectionProperty("AzureSharedAccessSignature");

			bool isSAS = AttributeMatcher.Iw(new string[] { "AzureStorageSAS", "AccessKey" }, authType, true);

			// The account is checked before any credential, so a missing account is reported even
			// when a key or signature is also missing.
			if (AttributeMatcher.IsNullOrEmpty(account))
			{
				throw new ProviderException("AzureStorageAccount is required to connect to Azure File Storage.");
			}

			api.f(account);

			// The access key branch is tried first, and the shared access signature branch is
			// reached only when it is not chosen. If neither applies, construction fails with the
			// exception below.
			if (AuthValidator.K(isSAS, "AccessKey", authType, accessKey))
			{
				AuthValidator.q(accessKey, "AzureAccessKey");

				try
				{
					AttributeMatcher.yf(accessKey);
				}
				catch (Exception)
				{
					// yf is called only as a format check; its exception is replaced by a message
					// naming the property.
					throw new ProviderException("The provided AzureAccessKey is not a valid Base-64 string.");
				}

				api.y(accessKey);
			}
			else if (AuthValidator.K(isSAS, "AzureStorageSAS", authType, sharedAccessSignature))
			{
				AuthValidator.q(sharedAccessSignature, "AzureSharedAccessSignature");
				api.AddOption("SharedAccessSignature=" + sharedAccessSignature);
			}
			else
			{
				throw new ProviderException("One of the following properties is required to authenticate with Azure Blob Storage: \r\nAzureAccessKey\r\nAzureSharedAccessSignature");
			}

			// The endpoint is set after the credentials, followed by the shared security, proxy,
			// firewall and SSL settings in that order.
			ApplyEndpoint(api, conn);

			ConnectionConfigurator.ApplySecurityOptions(api, conn);
			ConnectionConfigurator.ApplyProxy(api, conn);
			ConnectionConfigurator.ApplyFirewall(api, conn);
			ConnectionConfigurator.ApplySslSettings(api, conn);
		}

		private static void ApplyEndpoint(AzureFileClient p_api, ConnectionSettings3 p_conn)
		{
			// The root endpoint depends on the Azure environment.
			string env = AttributeMatcher.Coalesce(p_conn.GetProperty("AzureEnvironment"), "GLOBAL");
			string endpoint = ".core.windows.net";

			// Both government environments share one suffix, and comparisons ignore case, so
			// "china" selects ".core.chinacloudapi.cn". Unrecognized names keep the global suffix.
			if (AttributeMatcher.EqualsIgnoreCase(env, "USGOVT") || AttributeMatcher.EqualsIgnoreCase(env, "USGOVTDOD"))
			{
				endpoint = ".core.usgovcloudapi.net";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(env, "GERMANY"))
			{
				endpoint = ".core.cloudapi.de";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(env, "CHINA"))
			{
				endpoint = ".core.chinacloudapi.cn";
			}

			p_api.AddOption("Endpoint=" + endpoint);
		}
		#endregion
	}
}
