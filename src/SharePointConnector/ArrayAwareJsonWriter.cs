/*
 * Buffers elements into a tree of ElementNode objects while Writer.K() holds, then writes that
 * tree as flattened path/value pairs. StartElement opens a new node for elements at depth
 * Writer.D().Length and records deeper elements as entries of the current node. EndElement stores
 * their text and leaves the node. FlushNodes writes the root's children when the document closes
 * or when their count reaches BatchThreshold. WriteNode and WriteEntry pick an output form per
 * entry by category, joining repeated paths into one buffered value and also writing indexed
 * copies such as name[0]. Exceptions are stored in Error, and every later event is then ignored.
 */
using System;

namespace SharePointConnector
{
	internal class ArrayAwareJsonWriter : XmlStream
	{
		/// <summary>
		/// Zero turns indexing off (see IsIndexingEnabled), a negative value means no limit, and a
		/// positive value caps the indices written: with 2, only x[0] and x[1] are written.
		/// </summary>
		protected internal int ArrayLimit;
		protected internal bool TrackPaths;
		private bool emptyAsNull;
		protected internal int CompletedItems;
		/// <summary>
		/// WriteEntry adds indices only while its depth argument is below this value, so with 1
		/// only top-level repeats get [n] and repeats nested inside an indexed entry do not.
		/// </summary>
		private int maxIndexDepth = 1;
		protected internal bool FlattenChildren = true;
		/// <summary>
		/// FlushNodes writes the root's children once at least this many have been collected.
		/// </summary>
		protected internal int BatchThreshold = 100;
		protected internal ValueStack PendingValues = new ValueStack();
		/// <summary>
		/// Separates the occurrences of a repeated path with CRLF inside its joined buffer.
		/// </summary>
		private bool separateWithNewLines = true;
		protected internal ElementNode CurrentNode = new ElementNode(true);
		/// <summary>
		/// Paths written whole or joined rather than split into children, each stored with an empty
		/// value.
		/// </summary>
		private ValueMap<string, string> flattenedValues = new ValueMap<string, string>();
		/// <summary>
		/// Maps a path built from local names to the same path built from qualified names; filled
		/// only when TrackPaths is set.
		/// </summary>
		private ValueMap<string, string> flattenedNames = new ValueMap<string, string>();
		public ArrayAwareJsonWriter(ConnectionContext a) : base(a)
		{
			Writer.T(true);
		}
		public override void CloseDocument()
		{
			// Pairs with the "/" node StartElement pushes at depth zero, so the final flush works
			// from the node returned by D().
			if (HasSingleCharPath && Writer.K() && CurrentNode.D() != null)
			{
				CurrentNode = CurrentNode.D();
			}
			// Forced flush: everything still buffered is written whatever BatchThreshold is,
			// before the base class closes.
			FlushNodes(true);
			CurrentNode.p();
			base.CloseDocument();
		}
		public override ValueMap<string, string> GetFlattenedPaths()
		{
			return Writer.f();
		}
		public override ValueMap<string, string> GetFlattenedValues()
		{
			return flattenedValues;
		}
		public override ValueMap<string, string> GetFlattenedNames()
		{
			return flattenedNames;
		}
		public override void SetPathMap(PropertyDictionary a)
		{
			throw new ParseException("XmlStreamFlatten", "ElementMap is not available here.  Please use XmlStream, XmlStreamIndexed or XmlStreamAggregates");
		}
		public override void StartElement(string a, string c, string d, bool e)
		{
			// After the first captured exception, later events are skipped.
			if (((XmlStreamBase)this).Error != null) return;
			if (HasSingleCharPath && !Writer.K() && CurrentPath.y() == 0)
			{
				CurrentNode = CurrentNode.D("/", "");
			}
			string f = null;
			string g = null;
			// Both paths are read before base.StartElement changes CurrentPath, so the map key is
			// the parent path plus the new local name. For example, with "/a" mapped to "/ns:a"
			// and c = "ns:b", the entry for "/a/b" becomes "/ns:a/ns:b".
			if (TrackPaths)
			{
				f = CurrentPath.ToString();
				g = flattenedNames.ContainsKey((object)f) ? flattenedNames.D(f) : f;
			}
			base.StartElement(a, c, d, e);
			if (TrackPaths)
			{
				flattenedNames.MI(f + "/" + LocalName, g + "/" + c);
			}
			if (!Writer.K()) return;
			try
			{
				// At record depth a new node becomes current; deeper elements become entries,
				// unless the element is empty and PendingText is non-empty.
				if (CurrentPath.y() == Writer.D().Length)
				{
					CurrentNode = CurrentNode.D(CurrentPath.ToString(), LocalName);
				}
				else if (!e || AttributeMatcher.IsNullOrEmpty(base.PendingText))
				{
					CurrentNode.y(CurrentPath.ToString(), LocalName);
				}
				if (AttributesEnabled)
				{
					for (int i = Parser.v(), t = 0; t < i; t++)
					{
						CurrentNode.f(Parser.GetAttributeName(t), Parser.e(t));
					}
				}
			}
			catch (System.Exception z)
			{
				((XmlStreamBase)this).Error = z;
			}
		}
		public override void EndElement(string a, string c, string d, bool e)
		{
			if (((XmlStreamBase)this).Error != null) return;
			try
			{
				if (Writer.K())
				{
					// The entry name drops any prefix before the first colon, so "ns:item" becomes
					// "item".
					if (ValueText2.Length() > 0 && CurrentPath.y() == Writer.D().Length)
					{
						CurrentNode.y(CurrentPath.ToString(), c.IndexOf(':') > 0 ? StringHelper.Substring(c, c.IndexOf(':') + 1) : c);
					}
					if (!e || AttributeMatcher.IsNullOrEmpty(base.PendingText))
					{
						// With emptyAsNull set, an empty element is stored as null instead of "".
						CurrentNode.o(CurrentPath.ToString(), emptyAsNull && IsEmptyElement ? null : ValueText2.ToString());
					}
					if (CurrentPath.y() == Writer.D().Length)
					{
						CurrentNode = CurrentNode.D();
					}
				}
				base.EndElement(a, c, d, e);
			}
			catch (System.Exception f)
			{
				((XmlStreamBase)this).Error = f;
			}
		}
		protected internal override void FlushPending()
		{
			FlushNodes(false);
		}
		protected internal virtual void FlushNodes(bool a)
		{
			// Without force, nodes are written only when the current node is the root, has
			// children, and holds at least BatchThreshold of them; with 100, the 100th child
			// triggers writing all 100.
			if (a || (CurrentNode.D() == null && CurrentNode.y() && CurrentNode.f().D() >= BatchThreshold))
			{
				this.CompletedItems = 0;
				if (CurrentNode.y())
				{
					ItemList<ElementNode> c = CurrentNode.f();
					for (int d = 0; d < c.D(); d++)
					{
						this.WriteNode(c.T(d));
					}
				}
				CurrentNode.e();
			}
		}
		protected internal virtual void WriteNode(ElementNode a)
		{
			Writer.h(a.o());
			// The index and buffer maps are created per node, so array indices restart at 0 for
			// each node written.
			ValueMap<string, int> c = a.T();
			ValueMap<string, int> d = new ValueMap<string, int>();
			ValueMap<string, TextBuffer> e = new ValueMap<string, TextBuffer>();
			this.WriteAttributes(a.o(), a.h());
			for (int f = 0; f < a.K(); f++)
			{
				WriteEntryFromRoot(a.f(f), c, d, e, 0);
			}
			// Each repeated path is written once here, after every entry, with all its occurrences
			// joined.
			if (e.h() > 0)
			{
				IDataValueProvider g = e.f();
				while (g.HasValue())
				{
					string i = (string)g.GetValue();
					WriteValue(i, e.D(i).ToString());
				}
			}
			if (a.y())
			{
				ItemList<ElementNode> t = a.f();
				for (int z = 0; z < t.D(); z++)
				{
					this.WriteNode(t.T(z));
				}
			}
			// CompletedItems counts only the nodes for which Writer.o() is true; FlushNodes resets
			// it to 0.
			if (Writer.o())
			{
				this.CompletedItems++;
			}
			Writer.h();
			base.FlushPending();
		}
		private void WriteEntryFromRoot(NodeEntry a, ValueMap<string, int> c, ValueMap<string, int> d, ValueMap<string, TextBuffer> e, int f)
		{
			this.WriteEntry(a.D(), a, c, d, e, f);
		}
		protected internal virtual void WriteEntry(string a, NodeEntry c, ValueMap<string, int> d, ValueMap<string, int> e, ValueMap<string, TextBuffer> f, int g)
		{
			// A key absent from the category map gives -1; an entry whose category matches none of
			// the branches below writes nothing.
			int i = d.ContainsKey((object)c.D()) ? d.D(c.D()) : -1;
			if (i == ElementNode.itl)
			{
				// Only an entry at record depth gets the typed write that passes c.y().
				if (Writer.K() && Writer.D().Length == a.Length)
				{
					WriteTypedValue(a, c.y(), c.T());
				}
				else
				{
					WriteValue(a, c.T());
				}
				this.WriteAttributes(a, c);
				return;
			}
			else if (i == ElementNode.itm)
			{
				// With FlattenChildren, each child gets its own "parent/child" path; otherwise the
				// entry's whole text goes under its own path.
				if (this.FlattenChildren)
				{
					this.WriteAttributes(a, c);
					if (c.U())
					{
						foreach (NodeEntry z in c.Z())
						{
							this.WriteEntry(a + "/" + z.y(), z, d, e, f, g);
						}
					}
				}
				else
				{
					flattenedValues.MI(a, "");
					WriteValue(a, c.T());
					return;
				}
			}
			else if (i == ElementNode.j)
			{
				// Every occurrence is appended to the buffer, so the joined value is written even
				// past ArrayLimit.
				flattenedValues.MI(a, "");
				if (!f.ContainsKey((object)a))
				{
					f.MI(a, new TextBuffer());
				}
				TextBuffer ab = f.D(a);
				if (separateWithNewLines && ab.Length() > 0)
				{
					ab.Append("\r\n");
				}
				ab.Append(c.T());
				if (this.IsIndexingEnabled() && g < maxIndexDepth)
				{
					// First occurrence gets 0, later ones count up. Three "tag" entries with
					// ArrayLimit 2 write tag[0] and tag[1]; the third gets 2, is not written on
					// its own, but is still in the joined "tag" value.
					int ac = 0;
					if (!e.ContainsKey((object)a))
					{
						e.MI(a, ac);
					}
					else
					{
						ac = e.D(a) + 1;
						e.MI(a, ac);
					}
					if (this.ArrayLimit < 0 || ac < this.ArrayLimit)
					{
						a = string.Concat(new object[]{
							a,
							"[",
							ac,
							"]"
						});
						// A leaf writes only its first value under the indexed path.
						if (!c.U())
						{
							WriteValue(a, c.f().Get(0));
							this.WriteAttributes(a, c);
							return;
						}
						if (!this.FlattenChildren)
						{
							flattenedValues.MI(a, "");
							WriteValue(a, c.T());
							return;
						}
						this.WriteAttributes(a, c);
						foreach (NodeEntry af in c.Z())
						{
							// Depth increases here, which stops indexing below maxIndexDepth.
							this.WriteEntry(a + "/" + af.y(), af, d, e, f, g + 1);
						}
					}
				}
			}
		}
		/// <summary>
		/// These base hooks are left empty, so values reach Writer only through WriteNode.
		/// </summary>
		protected internal override void WriteAttributes(){}
		protected internal override void HandleText(string a){}
		protected internal override void WriteElementValue(string a, string c, string d, bool e){}
		protected internal virtual void OnValueText(string a, string c)
		{
		}
		protected internal virtual void WriteValue(string a, string c)
		{
			Writer.y(a, c);
		}
		protected internal virtual void WriteTypedValue(string a, string c, string d)
		{
			Writer.D(a, c, d);
		}
		protected internal void WriteAttributes(string a, NodeEntry c)
		{
			// Each attribute is written as path@name.
			if (!AttributesEnabled || !c.K()) return;
			for (int d = c.h().GetCount(), e = 0; e < d; e++)
			{
				WriteValue(a + "@" + c.h().Get(e), c.J().Get(e));
			}
		}
		private bool IsIndexingEnabled()
		{
			return this.ArrayLimit != 0;
		}
	}
}
