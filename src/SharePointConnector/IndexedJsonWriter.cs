/*
 * Writes XML elements as path/value pairs, tracking the current output path in PathBuilder and
 * inserting "[n]/" segments for repeated children inside a record. SetPathMap scans the path-map
 * keys to set three flags and fills IndexRemap, which turns an unindexed path into its mapped
 * indexed form. StartElement extends the path, then writes the element's attributes; EndElement
 * calls the base first, then PathBuilder.i(). ProcessValue and WriteAttribute try three things in
 * turn: a key with the current repeat count appended, a direct indexed key in the map, then a
 * plain write or a hand-off to the base class.
 */
using System;

namespace SharePointConnector
{
	internal class IndexedJsonWriter : XmlStream
	{
		/// <summary>
		/// Set when any map key has '[' after its first character.
		/// </summary>
		protected internal bool HasIndexedArray;
		/// <summary>
		/// Set when IndexOf("[0]") is less than Length-3: "/a[0]/b" (2 &lt; 4) qualifies, "/a[0]"
		/// (2 &lt; 2) does not.
		/// </summary>
		protected internal bool HasFirstIndex;
		protected internal bool HasTrailingIndex;
		protected internal PathBuilder PathBuilder;
		protected internal TextBuffer ValueBuilder;
		private bool attributesPending;
		protected internal ValueMap<string, string> IndexRemap = new ValueMap<string, string>();
		/// <summary>
		/// Holds the parent path, captured before base.StartElement extends CurrentPath.
		/// </summary>
		protected internal string CurrentName = "";
		public IndexedJsonWriter(ConnectionContext a) : base(a)
		{
			PathBuilder = new PathBuilder(WriterOptions);
			ValueBuilder = PathBuilder.w();
		}
		public override void SetPathMap(PropertyDictionary a)
		{
			LoadPathMap(a, false);
			if (HasPathMap)
			{
				IDataValueProvider c = base.PathLookup.GetKeys();
				while (c.HasValue())
				{
					string d = (string)c.GetValue();
					string e = "";
					// A '@' at index 0 is not treated as an attribute separator.
					int f = d.IndexOf('@');
					if (f > 0)
					{
						e = StringHelper.Substring(d, f);
						d = StringHelper.Substring(d, 0, f);
					}
					if (!HasTrailingIndex && d.EndsWith("]"))
					{
						HasTrailingIndex = true;
					}
					if (d.IndexOf('[') > 0)
					{
						this.HasIndexedArray = true;
						if (d.IndexOf("[0]") < d.Length - 3)
						{
							this.HasFirstIndex = true;
							string g = AttributeMatcher.Replace(d, "[0]", "");
							if (d.EndsWith("[0]"))
							{
								d = StringHelper.Substring(d, 0, d.Length - 3);
							}
							this.IndexRemap.MI(g + e, d + e);
						}
					}
				}
			}
		}
		public override void StartElement(string a, string c, string d, bool e)
		{
			if (((XmlStreamBase)this).Error != null) return;
			attributesPending = false;
			CurrentName = CurrentPath.ToString();
			base.StartElement(a, c, d, e);
			if (!Writer.K()) return;
			try
			{
				// Inside a record, a repeated child whose parent was already seen gets
				// "[count]/name", such as "[2]/item"; otherwise only the name is added. At or
				// above record depth, the builder is rebuilt from CurrentPath.
				if (PathBuilder.y() > Writer.D().Length)
				{
					if (this.PathSegments.GetCount(this.PathSegments.Depth() - 2) > 0 && CurrentName.Length > Writer.D().Length
						&& (PendingText != null || base.OpenedPaths.ContainsKey((object)CurrentName)))
					{
						PathBuilder.o(string.Concat(new object[]{
							"[",
							this.PathSegments.GetCount(this.PathSegments.Depth() - 2),
							"]/",
							LocalName
						}));
					}
					else
					{
						PathBuilder.f(LocalName);
					}
				}
				else
				{
					PathBuilder.f();
					PathBuilder.o(CurrentPath.ToString());
				}
				// Set only after the path is updated and cleared on each StartElement, so
				// WriteAttributes handles only the element just opened.
				attributesPending = true;
				WriteAttributes();
			}
			catch (System.Exception f)
			{
				((XmlStreamBase)this).Error = f;
			}
		}
		public override void EndElement(string a, string c, string d, bool e)
		{
			if (((XmlStreamBase)this).Error != null) return;
			try
			{
				base.EndElement(a, c, d, e);
				PathBuilder.i();
			}
			catch (System.Exception f)
			{
				((XmlStreamBase)this).Error = f;
			}
		}
		protected internal override void WriteAttributes()
		{
			// Outside a record, attributes go through the base class.
			if (!Writer.K())
			{
				base.WriteAttributes();
				return;
			}
			if (!attributesPending) return;
			for (int a = Parser.v(), c = 0; c < a; c++)
			{
				string d;
				// An opened, repeated element deeper than the record puts its count before the
				// attribute name; two i() calls then undo both additions, leaving the builder as
				// it was.
				if (this.PathSegments.CurrentCount() > 0 && CurrentPath.y() > Writer.D().Length && base.OpenedPaths.ContainsKey((object)CurrentPath.ToString()))
				{
					PathBuilder.p(this.PathSegments.CurrentCount());
					PathBuilder.a(Parser.GetAttributeName(c));
					d = PathBuilder.ToString();
					PathBuilder.i();
					PathBuilder.i();
				}
				else
				{
					PathBuilder.a(Parser.GetAttributeName(c));
					d = PathBuilder.ToString();
					PathBuilder.i();
				}
				base.ProcessRepeatAttributes(d, c);
				WriteAttribute(d, Parser.GetAttributeName(c), Parser.e(c));
			}
		}
		protected internal override void HandleText(string a)
		{
			this.ProcessValue(a, false);
		}
		protected internal override void ProcessValue(string a, bool c)
		{
			// Remap first, then try "path[count]": "/a/b" with count 3 looks up "/a/b[3]".
			string d = PathBuilder.ToString();
			if (this.HasFirstIndex && this.IndexRemap.ContainsKey(d))
			{
				d = this.IndexRemap.D(d);
			}
			if (HasTrailingIndex)
			{
				string e = string.Concat(new object[]{
					d,
					"[",
					this.PathSegments.CurrentCount(),
					"]"
				});
				if (base.PathLookup.ContainsKey((object)e))
				{
					Writer.D(e, (string)base.PathLookup.Get(e), IsEmptyElement ? null : ValueText2.ToString());
				}
			}
			// With c set, only the trailing-index lookup runs.
			if (c) return;
			if (this.HasIndexedArray && base.PathLookup.ContainsKey((object)d))
			{
				// Empty elements are written as null rather than text.
				Writer.D(d, (string)base.PathLookup.Get(d), IsEmptyElement ? null : ValueText2.ToString());
				if (d.IndexOf('[') > 0)
				{
					base.ProcessValue(a, true);
				}
				return;
			}
			if (RecordValues && Writer.K())
			{
				// In a record, a path not in the map is written directly, while mapped or repeat
				// paths go to the base class.
				if (HasRepeatPaths && CurrentPath.m())
				{
					base.ProcessValue(a, false);
					return;
				}
				if (!HasPathMap || !base.PathLookup.ContainsKey((object)d))
				{
					Writer.y(d, IsEmptyElement ? null : ValueText2.ToString());
				}
				else
				{
					base.ProcessValue(a, false);
					return;
				}
			}
			base.ProcessValue(a, true);
		}
		protected internal override void WriteAttribute(string a, string c, string d)
		{
			if (this.HasFirstIndex && this.IndexRemap.ContainsKey(a))
			{
				a = this.IndexRemap.D(a);
			}
			if (HasTrailingIndex)
			{
				// The count goes before the '@': "/a/b@id" with count 1 becomes "/a/b[1]@id".
				string e = string.Concat(new object[]{
					StringHelper.Substring(a, 0, a.LastIndexOf('@')),
					"[",
					this.PathSegments.CurrentCount(),
					"]@",
					c
				});
				if (base.PathLookup.ContainsKey((object)e))
				{
					Writer.D(e, (string)base.PathLookup.Get(e), d);
				}
			}
			if (this.HasIndexedArray && base.PathLookup.ContainsKey((object)a))
			{
				Writer.D(a, (string)base.PathLookup.Get(a), d);
				if (a.IndexOf("[") > 0)
				{
					CurrentPath.a(c);
					string f = CurrentPath.ToString();
					CurrentPath.i();
					base.WriteElementValue(f, c, d, true);
				}
				return;
			}
			if (RecordValues && Writer.K())
			{
				Writer.y(a, d);
				return;
			}
			// Outside a record, a mapped attribute is handed to the base class under CurrentPath
			// plus its name.
			if (HasPathMap)
			{
				CurrentPath.a(c);
				string g = CurrentPath.ToString();
				CurrentPath.i();
				base.WriteElementValue(g, c, d, true);
			}
		}
	}
}
