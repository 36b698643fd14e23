/*
 * Decorates an IDocumentEditor with trace messages through ConnectionSettings3.Trace before and
 * after each operation, and forwards the call unchanged. Start messages list the nodes involved;
 * finish messages name only the owner and the operation. An exception from the inner editor skips
 * the finish message, since nothing here catches it.
 */
using System;

namespace SharePointConnector
{
    internal class LoggingStorage : IDocumentEditor, IStorage
	{
		public LoggingStorage(IDocumentEditor inner, IDocumentEditor owner)
		{
			this.inner = inner;
			// The label comes from fS applied to the owning editor, not to inner.
			this.name = AttributeMatcher.fS(owner);
		}
		public void OpenStream(RequestDescriptor node)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("read", new RequestDescriptor[]
			{
				node
			}));
			this.inner.OpenStream(node);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("read", Array.Empty<RequestDescriptor>()));
		}
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("listResources", new RequestDescriptor[]
			{
				node
			}));
			FilteredFileList result = this.inner.ListChildren(node);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("listResources", Array.Empty<RequestDescriptor>()));
			return result;
		}
		public void Close()
		{
			// Close is traced as "interrupt" and Release as "close". The other labels follow the
			// operation, such as "read" for OpenStream and "listResources" for ListChildren.
			ConnectionSettings3.Trace("Executing " + this.Describe("interrupt", Array.Empty<RequestDescriptor>()));
			this.inner.Close();
			ConnectionSettings3.Trace("Finished executing " + this.Describe("interrupt", Array.Empty<RequestDescriptor>()));
		}
		public bool DeleteNode(RequestDescriptor node)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("delete", new RequestDescriptor[]
			{
				node
			}));
			bool result = this.inner.DeleteNode(node);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("delete", Array.Empty<RequestDescriptor>()));
			return result;
		}
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("copy", new RequestDescriptor[]
			{
				source,
				target
			}));
			this.inner.CopyNode(source, target);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("copy", Array.Empty<RequestDescriptor>()));
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("move", new RequestDescriptor[]
			{
				source,
				target
			}));
			this.inner.MoveNode(source, target);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("move", Array.Empty<RequestDescriptor>()));
		}
		public void UploadNode(RequestDescriptor node, ByteSource2 content)
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("upload", new RequestDescriptor[]
			{
				node
			}));
			this.inner.UploadNode(node, content);
			ConnectionSettings3.Trace("Finished executing " + this.Describe("upload", Array.Empty<RequestDescriptor>()));
		}
		public void Release()
		{
			ConnectionSettings3.Trace("Executing " + this.Describe("close", Array.Empty<RequestDescriptor>()));
			this.inner.Release();
			ConnectionSettings3.Trace("Finished executing " + this.Describe("close", Array.Empty<RequestDescriptor>()));
		}
		/// <summary>
		/// Builds text such as "&lt;name&gt;#copy. Node#a.csv: '/dir/a.csv' Node#b.csv:
		/// '/x/b.csv'", with one Node# part per node in argument order. A URI gets a leading "/"
		/// when IC(text, "/", false) is false.
		/// </summary>
		private string Describe(string operation, params RequestDescriptor[] nodes)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append(this.name).Append("#").Append(operation).Append(".");
			foreach (RequestDescriptor node in nodes)
			{
				string text = node.GetUri();
				if (!AttributeMatcher.IC(text, "/", false))
				{
					text = "/" + text;
				}
				buffer.Append(" ").Append("Node#").Append(node.GetFileName()).Append(": ").Append("'").Append(text).Append("'");
			}
			return buffer.ToString();
		}
		private readonly IDocumentEditor inner;
		private readonly string name;
	}
}
