namespace SharePointConnector
{
	internal class CreateListAction : ICommand, IResultHandler
	{
		private ListServiceClient client;
		/// <summary>Execution</summary>
		public void Run(ActionContext context)
		{
			this.client = new ListServiceClient();
			ActionHelper.D(context, this.client);
			if (StringUtil.f())
			{
				StringUtil.yD(context, null);
				((SharePointOnlineConnection)this.client).GetOptionValue("UsePlatformHTTPClient=true");
			}
			ActionHelper.h("name", context);
			try
			{
				this.client.SetFallbackSink(this);
				this.client.gf(context.zH("name"));
			}
			catch (SoapException e) { ActionHelper.D(context, this.client, e); ActionHelper.T(context, e); }
			catch (ConnectorException e) { ActionHelper.D(context, this.client, e); throw; }
			ActionHelper.y(context, this.client);
		}
		public string GetDescription()
		{
			string description = ""; return description;
		}
		public void ResolveResult(ActionContext context)
		{
			context.cO("name", context.zH("name"));
			context.cO("@affectedrows", "1");
			context.RF();
		}
		public CreateListAction(){}
	}
}
