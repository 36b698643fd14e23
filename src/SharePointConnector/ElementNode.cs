namespace SharePointConnector
{
	/// <summary>
	/// A buffered row of ArrayAwareJsonWriter: the element at the row path o(), its attributes h(),
	/// the entries of the elements inside it (K(), f(i)) and the rows nested below it (f()).
	/// T() tells for each entry path whether it is a single value (itl), a single element with
	/// children (itm) or repeated under one parent (j).
	/// </summary>
	internal class ElementNode
	{
		public const int itl = 1;
		public const int itm = 2;
		public const int j = 3;

		private readonly bool root;
		private readonly ElementNode parent;
		private readonly string path;
		private readonly NodeEntry self;
		private readonly ItemList<NodeEntry> entries = new ItemList<NodeEntry>();
		private readonly ItemList<NodeEntry> open = new ItemList<NodeEntry>();
		private readonly ItemList<ElementNode> children = new ItemList<ElementNode>();

		public ElementNode(bool root) : this(root, null, "", "")
		{
		}

		private ElementNode(bool root, ElementNode parent, string path, string name)
		{
			this.root = root;
			this.parent = parent;
			this.path = path;
			this.self = new NodeEntry(path, name);
		}

		/// <summary>The node this one is nested in; null for the root.</summary>
		public ElementNode D()
		{
			return parent;
		}

		/// <summary>Starts a nested row for the element at path a and returns it.</summary>
		public ElementNode D(string a, string name)
		{
			ElementNode node = new ElementNode(false, this, a, name);
			children.Add(node);
			return node;
		}

		/// <summary>Opens an entry for the element at path a, inside the open entry that contains it.</summary>
		public void y(string a, string name)
		{
			while (open.GetCount() > 0 && !a.StartsWith(open.Get(open.GetCount() - 1).D() + "/"))
			{
				open.h(open.GetCount() - 1);
			}
			NodeEntry entry = new NodeEntry(a, name);
			if (open.GetCount() > 0)
			{
				open.Get(open.GetCount() - 1).Z().Add(entry);
			}
			else
			{
				entries.Add(entry);
			}
			open.Add(entry);
		}

		/// <summary>Adds an attribute to the entry opened last, or to the row itself when none is open.</summary>
		public void f(string name, string value)
		{
			(open.GetCount() > 0 ? open.Get(open.GetCount() - 1) : self).AddAttribute(name, value);
		}

		/// <summary>Sets the text of the open entry at path a and closes it.</summary>
		public void o(string a, string value)
		{
			for (int i = open.GetCount() - 1; i >= 0; i--)
			{
				if (open.Get(i).D() == a)
				{
					open.Get(i).SetValue(value);
					while (open.GetCount() > i)
					{
						open.h(open.GetCount() - 1);
					}
					return;
				}
			}
		}

		public bool y()
		{
			return children.GetCount() > 0;
		}

		public ItemList<ElementNode> f()
		{
			return children;
		}

		/// <summary>Drops the nested rows once they are written.</summary>
		public void e()
		{
			children.Clear();
		}

		/// <summary>Drops everything buffered; the root also forgets its own entries.</summary>
		public void p()
		{
			children.Clear();
			open.Clear();
			if (root)
			{
				entries.Clear();
			}
		}

		public string o()
		{
			return path;
		}

		public NodeEntry h()
		{
			return self;
		}

		public int K()
		{
			return entries.GetCount();
		}

		public NodeEntry f(int index)
		{
			return entries.Get(index);
		}

		public ValueMap<string, int> T()
		{
			ValueMap<string, int> kinds = new ValueMap<string, int>();
			AddKinds(entries, kinds);
			return kinds;
		}

		private static void AddKinds(ItemList<NodeEntry> siblings, ValueMap<string, int> kinds)
		{
			ValueMap<string, int> counts = new ValueMap<string, int>();
			foreach (NodeEntry entry in siblings)
			{
				counts.MI(entry.D(), counts.D(entry.D()) + 1);
			}
			foreach (NodeEntry entry in siblings)
			{
				int kind = counts.D(entry.D()) > 1 ? j : (entry.U() ? itm : itl);
				if (kinds.D(entry.D()) != j)
				{
					kinds.MI(entry.D(), kind);
				}
				AddKinds(entry.Z(), kinds);
			}
		}
	}
}
