/*
 * Implements storage calls against the Drive v3 REST API on top of JJI: download, listing, delete,
 * move and copy. Each call first maps nodes to Drive file ids with ResolveNode. Requests are built
 * by g with the bearer token from the connection properties. Folder copies recurse: a folder is
 * created under the target, its direct files are copied in one batch request, and subfolders go
 * through hU again. Any IDH failure leads to deleting the partial copy. Upload throws.
 */
using System;

namespace rxo220k
{
	internal class JJW : JJQ, WzU
	{
		private readonly JKI storageContext;
		private readonly JKR writer;
		private readonly JJI driveClient;
		public JJW(JKI context, JKR writer)
		{
			storageContext = context;
			this.writer = writer;
			driveClient = new JJI(context);
		}
		public static JJv[] S()
		{
			return new JJv[]
			{
				JJv.Q
			};
		}
		public void zW(JJz node)
		{
			node = driveClient.ResolveNode(node, false);
			driveClient.Download(node.g(), node.u("GoogleDriveInternalId"), writer);
		}
		public JJy zh(JJz node)
		{
			// Without IncludeSubdirectories, only direct children are listed. With it,
			// DirectoryRetrievalDepth applies, where -1 means no depth limit in FolderTree.
			int depth = (storageContext.r("IncludeSubdirectories", false) ? storageContext.N("DirectoryRetrievalDepth", -1) : 0);
			return driveClient.ListFolder(node.g(), depth);
		}
		public bool zL(JJz node)
		{
			try
			{
				string fileId = driveClient.ResolveNode(node, false).u("GoogleDriveInternalId");
				// A node that resolves to no id is reported as not deleted.
				if (WnC.mU(fileId))
				{
					return false;
				}
				WQv request = new WQv(g("/files/" + fileId + "?supportsAllDrives=true", storageContext.u()));
				request.y();
				return JKW.B(request.t());
			}
			catch (Exception e)
			{
				JKW.p(storageContext.J(), e);
			}
			return false;
		}
		public void hv(JJz source, JJz target)
		{
			if (target.a())
			{
				throw new WSG("[GDrive Storage][MOVE] The destination path, " + target.g() + " must point to a folder.");
			}
			// Parents is required because removeParents must name the folders the file sits in
			// now. The update swaps them for the target in one call.
			source = driveClient.ResolveNode(source, true);
			string targetId = driveClient.ResolveNode(target, false).u("GoogleDriveInternalId");
			string resource = "/files/" + source.u("GoogleDriveInternalId");
			JIa<WnJ> parameters = new JIa<WnJ>();
			parameters.Add(new WnJ("supportsAllDrives", "true"));
			parameters.Add(new WnJ("addParents", targetId));
			parameters.Add(new WnJ("removeParents", source.u("Parents")));
			WQv request = new WQv(g(resource + Wfy.K(parameters), storageContext.u()));
			request.B();
		}
		public void hD(JJz a, JWl b)
		{
			throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
		}
		public void hU(JJz source, JJz target)
		{
			if (source.w())
			{
				// Targets that pass a() are rejected, the same check that sorts listing entries
				// into the files list below.
				if (target.a())
				{
					throw new WSG("[GDrive Storage][COPY] The destination path, " + target.g() + " must point to a folder.");
				}
				source = driveClient.ResolveNode(source, false);
				string targetId = driveClient.ResolveNode(target, false).u("GoogleDriveInternalId");
				// The new folder's node has an id but no path. That is enough for ResolveNode, for
				// the recursive calls and for the cleanup in the catch.
				JJz copyFolder = this.CreateFolder(source.J(), targetId);
				try
				{
					// Depth 0 lists direct children only. Deeper levels are copied through the
					// recursive hU calls.
					JJy listing = driveClient.ListFolder(source.g(), 0);
					JIa<JJz> files = new JIa<JJz>();
					JIa<JJz> folders = new JIa<JJz>();
					using (JIK<JJz> it = listing.J())
					{
						while (it.MoveNext())
						{
							JJz item = it.get_Current();
							if (item.a())
							{
								files.Add(item);
							}
							else
							{
								folders.Add(item);
							}
						}
					}
					this.BatchCopyFiles(copyFolder, files);
					using (JIK<JJz> it = folders.J())
					{
						while (it.MoveNext())
						{
							JJz folder = it.get_Current();
							this.hU(folder, copyFolder);
						}
					}
				}
				catch (IDH ex)
				{
					// Tries to delete the partial copy before reporting the failure with both
					// paths.
					this.zL(copyFolder);
					throw new WSG("[GDrive Storage][COPY] Failed to copy from \"" + source.g() + "\" to \"" + target.g() + "\".\r\n" + WnC.vp(ex));
				}
				return;
			}
			this.CopyFile(source, target);
		}
		/// <summary>
		/// Posts the folder metadata with its one parent and reads the new id from /json/id in the
		/// response.
		/// </summary>
		private JJz CreateFolder(string name, string parentId)
		{
			WQv request = new WQv(g("/files?supportsAllDrives=true", storageContext.u()));
			WDm body = new WDm();
			body.M("json/name", name, WDC<WDK>.P);
			body.M("json/mimeType", "application/vnd.google-apps.folder", WDC<WDK>.P);
			body.M("json/parents[0]", parentId, WDC<WDK>.P);
			request.K(body.ToString());
			string response = new WBX().r(request);
			IBS json = new IBS();
			json.V(true);
			json.a(response);
			json.c();
			json.N("/json/id");
			string folderId = WnC.Cf(json.V(), true);
			JJz folder = new JJz(JJv.Q, null, name, false);
			folder.u("GoogleDriveInternalId", folderId);
			return folder;
		}
		private void CopyFile(JJz source, JJz target)
		{
			string sourceId = driveClient.ResolveNode(source, false).u("GoogleDriveInternalId");
			string targetId = driveClient.ResolveNode(target, false).u("GoogleDriveInternalId");
			WQv request = new WQv(g("/files/" + sourceId + "/copy?supportsAllDrives=true", storageContext.u()));
			request.K("{\"parents\":[\"" + targetId + "\"]}");
			request.J();
		}
		/// <summary>
		/// Copies all files with one multipart/mixed request. Each part is a copy call into the new
		/// folder, numbered by content-id from 1. In test mode the boundary is fixed so recorded
		/// traffic stays stable. A part with an error code and message raises IDH, which hU
		/// catches.
		/// </summary>
		private void BatchCopyFiles(JJz folder, JIa<JJz> files)
		{
			bool testMode = !WnC.mU(WnC.Es(storageContext.zb("HTTPTestFile"), storageContext.zb("GenerateHTTPTestFile")));
			WBS batchRequest = g("", storageContext.u());
			batchRequest.mu("https://www.googleapis.com/batch/drive/v3");
			string boundary = testMode ? "guid" : WnC.V();
			batchRequest.Fc("multipart/mixed; boundary=batch_" + boundary);
			string folderId = folder.u("GoogleDriveInternalId");
			int contentId = 1;
			string token = storageContext.u().nk("token");
			JWR body = new JWR();
			using (JIK<JJz> it = files.J())
			{
				while (it.MoveNext())
				{
					JJz file = it.get_Current();
					string part = "{\"parents\":[\"" + folderId + "\"]}";
					body.zj("--batch_").zj(boundary).zj("\r\n").zj("Content-Type: application/http\r\nContent-Transfer-Encoding: binary\r\ncontent-id: ").zj(contentId++).zj("\r\n\r\n").zj("POST https://www.googleapis.com/drive/v3/files/").zj(file.u("GoogleDriveInternalId")).zj("/copy?supportsAllDrives=true\r\n").zj("Authorization: Bearer ").zj(token).zj("\r\n").zj("Content-Length: ").zj(WnC.vq(part).Length).zj("\r\n").zj("Content-Type: application/json; charset=UTF-8\r\n\r\n").zj(part).zj("\r\n");
				}
			}
			body.zj("--batch_").zj(boundary).zj("--\r\n");
			WQv request = new WQv(batchRequest);
			request.K(body.ToString());
			string response = new WBX().r(request);
			IBG parts = new IBG();
			parts.S("Content-Type: " + request.o());
			parts.V(response);
			parts.N();
			for (int n = 0; n < parts.J(); n++)
			{
				string partText = parts.w(n);
				// Each part's JSON starts at its first '{', after the embedded HTTP status and
				// headers.
				string partJson = JIt.K(partText, partText.IndexOf("{"));
				IBS json = new IBS();
				json.V(true);
				json.a(partJson);
				json.c();
				if (json.Z("/json/error/code") && json.Z("/json/error/message"))
				{
					json.N("/json/error/code");
					string code = WnC.Cf(json.V(), true);
					json.N("/json/error/message");
					string message = WnC.Cf(json.V(), true);
					throw new IDH(code, message);
				}
			}
		}
		public void PmC()
		{
			if (writer != null)
			{
				writer.t();
			}
			driveClient.CloseRequest();
		}
		public void UL()
		{
			if (writer != null)
			{
				writer.w();
			}
			driveClient.ReleaseRequest();
		}
		/// <summary>
		/// Points the request at the v3 base URL, adds the bearer token and JSON content type, and
		/// gives the paths of the error message and code in responses.
		/// </summary>
		protected internal static WBS g(string resource, IDt props)
		{
			WBS request = new WBS(props);
			request.mu("https://www.googleapis.com/drive/v3" + resource);
			request.N("Bearer " + props.nk("token"));
			request.Fc("application/json");
			request.FN("/json/error/message");
			request.Ft("/json/error/code");
			return request;
		}
	}
}
