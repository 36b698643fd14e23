/*
 * Lists one folder from a JSON FileStatuses response. o sets the URL, path and repeat element on
 * the context's properties and hands itself to XI as the row handler. nP turns each FileStatus row
 * into a JJz under basePath.
 */
namespace rxo220k
{
	internal class JJa : IDy
	{
		private JJy nodes;
		private string basePath;
		public JJy o(JKI context, string path, string baseUrl)
		{
			this.basePath = path;
			this.nodes = JKW.J(context);
			IDt props = context.u();
			props.CR("baseurl", baseUrl);
			props.CR("Path", basePath.Length == 0 ? "/" : basePath);
			props.CR("repeatelementxpath", "/json/FileStatuses/FileStatus");
			// The added slash lets nP append names directly, so 'dir' plus 'a.txt' gives
			// 'dir/a.txt'.
			if (!WnC.mU(basePath) && !basePath.EndsWith("/"))
			{
				basePath += "/";
			}
			context.B().XI(new IHX(IHW.DI.J), props, this);
			return nodes;
		}
		public void nP(IDt row)
		{
			string name = row.nk("pathSuffix");
			bool isFile = WnC.Ep(row.nk("type"), "FILE");
			if (!(isFile && WnC.mU(name)))
			{
				this.nodes.Add(new JJz(JJv.N, basePath + name, name, isFile, WnC.EW(row.nk("modificationtime"), -1)));
			}
		}
	}
}
