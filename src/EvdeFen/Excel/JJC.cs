/*
 * Wraps another storage and forwards every operation unchanged except listing, which it makes
 * recursive. zh reads IncludeSubdirectories and DirectoryRetrievalDepth, then AddNodes adds each
 * entry. For an entry whose a() is false, AddNodes lists it through the wrapped storage one level
 * deeper. Results collect in _nodes, which each zh call replaces with a new list.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	sealed class JJC :JJQ, WzU
	{
		readonly JJQ _storage;

		readonly JKI _conn;

		JJy _nodes;

		bool _includeSubdirectories;

		int _directoryRetrievalDepth;

		public JJC(JJQ storage, JKI conn)
		{
			this._storage = storage;
			_conn = conn;
		}

		public void zW(JJz node)
		{
			_storage.zW(node);
		}

		public JJy zh(JJz node)
		{
			_nodes = JKW.B();
			_includeSubdirectories = WnC.Ef(_conn.zD("IncludeSubdirectories"), false);
			_directoryRetrievalDepth = WnC.EC(_conn.zD("DirectoryRetrievalDepth"), -1);

			AddNodes(_storage.zh(node), 0);

			return _nodes;
		}

		public void PmC()
		{
			_storage.PmC();
		}

		public bool zL(JJz node)
		{
			return _storage.zL(node);
		}

		public void hU(JJz source,JJz target)
		{
			_storage.hU(source,target);
		}

		public void hv(JJz source,JJz target)
		{
			_storage.hv(source,target);
		}

		public void hD(JJz node,JWl stream)
		{
			_storage.hD(node,stream);
		}

		public void UL()
		{
			_storage.UL();
		}

		void AddNodes(JIa<JJz> nodes, int depth)
		{
			using (JIK<JJz> enum1 = nodes.J()) {
				while (enum1.MoveNext()) {
					JJz node = enum1.get_Current();
					_nodes.Add(node);
					if (!node.a() && _includeSubdirectories) {
						// A depth of -1, the default, means no limit. With a depth of 1, top-level
						// entries are at depth 0, so their children are listed and added but are
						// not expanded further.
						if (_directoryRetrievalDepth == -1 || depth < _directoryRetrievalDepth) {
							this.AddNodes(_storage.zh(node), depth + 1);
						}
					}
				}
			}
		}
	}
}
