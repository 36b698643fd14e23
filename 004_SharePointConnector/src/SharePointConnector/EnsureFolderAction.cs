namespace SharePointConnector
{
	internal class EnsureFolderAction : ICommand
	{
		/// <summary>Execution</summary>
		public void Run(ActionContext context)
		{
			BatchServiceClient client;
			client = new BatchServiceClient(this);
			ActionHelper.D(context, client);
			if (StringUtil.f())
			{
				StringUtil.yD(context, null);
				client.e("UsePlatformHTTPClient=true");
			}
			string cookies = client.e("HttpCookies");
			if (!StringUtil.DT(cookies)) client.e("HttpCookies=" + cookies);
			string url = context.zH("url");
			string list = StringUtil.gB(context.zH("list"), "");
			string folder = "";
			if (!StringUtil.DT(url))
			{
				string[] parts = StringUtil.In(url, true, "/");
				if (parts.Length < 4) throw ErrorMessages3.CreateException("SharePointException", "Invalid URL: {0}", url);
				if (list == "") list = parts[(parts.Length - 4)];
				folder = parts[(parts.Length - 2)];
			}
			else
			{
				throw ErrorMessages3.CreateException("SharePointException", "URL is null or empty.");
			}
			try
			{
				client.h(list);
				client.h(folder, url);
			}
			catch (SoapException e) { ActionHelper.D(context, client, e); ActionHelper.T(context, e); }
			catch (ConnectorException e) { ActionHelper.D(context, client, e); throw; }
			ActionHelper.y(context, client);
			context.cO("Success", "true");
			context.RF();
		}
		public string GetDescription()
		{
			return GetPathPrefix();
		}
		protected internal virtual string GetPathPrefix()
		{
			string prefix = ""; return prefix;
		}
		public EnsureFolderAction(){}
	}
}
