using System;

namespace rxo220k
{
	// <summary>
	// Forwards storage operations to another storage implementation and turns the copy of a folder
	// into copies of the files it contains.
	// </summary>
	internal class JWz : JJQ, WzU
	{
		private readonly JJQ inner;
        private readonly JKI context;
        
        // <param name="inner"> the storage to forward to </param>
        // <param name="context"> the connection context </param>
        public JWz(JJQ inner, JKI context)
		{
            this.inner = inner;
            this.context = context;
		}
		
		// Forwards to the wrapped storage.

        public void zW(JJz item)
		{
			inner.zW(item);
		}

		// Forwards to the wrapped storage.

        public JJy zh(JJz item)
		{
			return inner.zh(item);
		}
		
		// Forwards to the wrapped storage.

        public void PmC()
		{
			inner.PmC();
		}
		
		// Forwards to the wrapped storage.

        public bool zL(JJz item)
		{
			return inner.zL(item);
		}
		
		// If the source is a folder, every file below it is copied into the destination folder;
		// otherwise the single file is copied into the destination folder.
		public void hU(JJz source, JJz destination)
		{
			if (source.w())
			{
				bool includeSubdirectories = WnC.Ef(context.zD("IncludeSubdirectories"), false);
				int retrievalDepth = WnC.EC(context.zD("DirectoryRetrievalDepth"), - 1);
				JIa<JJz> items;
				try
				{
					context.u().CR("DirectoryRetrievalDepth", "-1");
					context.u().CR("IncludeSubdirectories", "true");
					items = inner.zh(source);
				}
				finally
				{
					context.u().CR("IncludeSubdirectories", "" + includeSubdirectories);
					context.u().CR("DirectoryRetrievalDepth", "" + retrievalDepth);
				}

				if (items != null)
				{
					int sourceLength = source.g().Length;
					using (JIK<JJz> iterator = items.J())
					{
						while (iterator.MoveNext())
						{
							JJz item = iterator.get_Current();
							if (item.a())
							{
								string target = WnC.ir(destination.g() + "/" + source.J() + "/" + item.g().Substring(sourceLength), "\\/+", "/");
								if (target.EndsWith("/"))
								{
									target = JIt.o(target, 0, target.Length - 1);
								}

								inner.hU(item, new JJz(JJv.Zma, target, item.J(), item.a()));
							}
						}
					}
				}
			}
			else
			{
                string fileName = destination.g();
				if (!fileName.EndsWith("/"))
				{
					fileName += "/";
				}

				fileName += source.J();
				
				inner.hU(source, new JJz(JJv.Zma, fileName, source.J(), source.a()));
			}
		}

		// Forwards to the wrapped storage.

        public void hv(JJz source, JJz destination)
		{
			inner.hv(source, destination);
		}
		
		// Forwards to the wrapped storage.

        public void hD(JJz item, JWl input)
		{
			inner.hD(item, input);
		}

		// Forwards to the wrapped storage.

        public void UL()
		{
			inner.UL();
		}
	}
}
