using System;
using System.Data;
using EvdeFen.Sql;
using SharePointConnector;

namespace SharePointConnector
{
	/// <summary>
	/// Copies one item, or a batch when ObjectPathsAggregate is set.
	/// </summary>
	internal class CopyCommand : ICommand, IAuthOperation
	{
		public string GetOutputText()
		{
			return null;
		}

		public void Execute(ActionContext context)
		{
			this.fromPath=context.GetAttribute("from_path");
			this.toPath=context.GetAttribute("to_path");
			this.autorename=StringUtil.ToBool(context.GetAttribute("autorename"),false);
			this.allowOwnershipTransfer=StringUtil.ToBool(context.GetAttribute("allow_ownership_transfer"),false);
			this.aggregate=context.GetAttribute("ObjectPathsAggregate");
			this.connection=(DataConnection)context.GetObject("connection");
			// autorename is sent in both single and batch bodies; allow_ownership_transfer only in
			// the single body.
			this.body.Set("/json/autorename",StringUtil.BoolToString(this.autorename).ToLower());
			if(!StringUtil.IsNullOrEmpty(this.aggregate))
			{
				// A name ending in "#TEMP" is a temp table with from_path and to_path columns;
				// anything else is used as the entries JSON as it stands.
				if(this.aggregate.EndsWith("#TEMP"))
				{
					TempTableReader reader;
					try
					{
						reader=this.connection.GetTempTables().Open(new SqlTable(this.aggregate));
					}
					catch(System.Exception ex)
					{
						throw new ProviderException(ex);
					}
					if(reader.GetRowCount()>0)
					{
						int fromColumn = reader.GetOrdinal("from_path");
						int toColumn = reader.GetOrdinal("to_path");
						int index = 0;
						while(reader.Read())
						{
							string from=reader.GetString(fromColumn);
							string to=reader.GetString(toColumn);
							// Entries are numbered from 0 in row order, so entry i matches the
							// i-th row read.
							this.body.Set("/json/entries["+index+"]/from_path","\""+from+"\"");
							this.body.Set("/json/entries["+index+"]/to_path","\""+to+"\"");
							index++;
						}
					}
				}
				else
				{
					this.body.Set("/json/entries",this.aggregate);
				}
				// Batch requests go to copy_batch_v2 and return early so the single-item fields
				// are never added.
				this.Send(this.body.ToString(),context,"https://api.dropboxapi.com/2/files/copy_batch_v2");
				return;
			}
			this.body.Set("/json/allow_ownership_transfer",StringUtil.BoolToString(this.allowOwnershipTransfer).ToLower());
			this.body.Set("/json/from_path","\""+this.fromPath+"\"");
			this.body.Set("/json/to_path","\""+this.toPath+"\"");
			this.Send(this.body.ToString(),context,"https://api.dropboxapi.com/2/files/copy_v2");
		}

		private void Send(string content,ActionContext context,string url)
		{
			DropboxRequest request=new DropboxRequest(context);
			request.ApplySettings(content,url);
			request.dialect.RegisterObserver(this);
			request.ExecuteWithHandling("post");
			// A success row is pushed only on HTTP 200; other statuses push no row.
			if(request.transport.GetStatusCode()==200)
			{
				context.SetOutput("success","true");
				context.PushRecord();
			}
		}

		public void OnRequestContext(ActionContext context)
		{
		}

		public void OnRecordList(ItemList2<ConnectionSettings> records)
		{
		}

		internal DataConnection connection=null;

		private JsonBodyBuilder body=new JsonBodyBuilder();

		private bool allowOwnershipTransfer;

		private bool autorename;

		private string fromPath;

		private string toPath;

		private string aggregate;
	}
}
