/*
 * Forwards every operation to the wrapped storage, except move, which it carries out as a copy
 * followed by a delete of the source.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	class JJD :JJQ, WzU
	{
		readonly JJQ _storage;

		public JJD(JJQ storage)
		{
			this._storage = storage;
		}

		public void zW(JJz node)
		{
			_storage.zW(node);
		}

		public JJy zh(JJz node)
		{
			return _storage.zh(node);
		}

		public void PmC()
		{
			_storage.PmC();
		}

		public bool zL(JJz node)
		{
			return _storage.zL(node);
		}

		public void hU(JJz node,JJz newNode)
		{
			_storage.hU(node,newNode);
		}

		public void hv(JJz node,JJz newNode)
		{
			// If the copy throws, the delete is never reached and the source stays in place; the
			// delete's bool result is discarded.
			this.hU(node, newNode);
			this.zL(node);
		}

		public void hD(JJz node,JWl stream)
		{
			_storage.hD(node,stream);
		}

		public void UL()
		{
			_storage.UL();
		}
	}
}
