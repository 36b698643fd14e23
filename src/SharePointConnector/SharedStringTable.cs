using System;

namespace SharePointConnector
{
	/// <summary>
	/// Shared string table of a workbook.
	/// </summary>
	internal class SharedStringTable
	{
		/// <summary>
		/// Parse state: 0 outside a run, 1 inside rPh (phonetic text, ignored), 2 inside an r run.
		/// </summary>
		private int mode;

		private RtfDocument currentItem;

		/// <summary>
		/// Index of the current run within the item; starts at -1 so the first run or plain t
		/// becomes 0.
		/// </summary>
		private int runIndex;

		private MessageList items;

		private int defaultFontId;

		/// <summary>
		/// Only the first source set is kept; later SetAttributeSource calls are ignored.
		/// </summary>
		private IncrementalXmlParser attributeSource;

		#region Init

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SharedStringTable"/> class.
		/// </summary>
		public SharedStringTable()
		{
			items=new MessageList();
		}

		#endregion Init

		#region GetEntry(int a)

		/// <summary>
		/// Gets shared string item by index.
		/// </summary>
		/// <param name="a">Index of shared string.</param>
		/// <returns>Shared string with attributes.</returns>
		public RtfDocument GetEntry(int a)
		{
			return (RtfDocument)items.T(a);
		}

		#endregion GetEntry(int a)

		#region AddEntry(string a)

		/// <summary>
		/// Adds a shared string item.
		/// </summary>
		/// <param name="a">Shared string.</param>
		/// <returns>Index of shared string.</returns>
		public int AddEntry(string a)
		{
			// A plain entry uses the same text for its text and cache, and the default font id
			// known at the time of the call.
			RtfDocument row=new RtfDocument(defaultFontId);
			row.text=a;
			row.rtfCache=a;
			// The new index is the count before adding, so indexes are zero-based and follow
			// insertion order.
			int c=items.o();
			items.Add(row);
			return c;
		}

		#endregion AddEntry(string a)

		#region SetDefaultFontId(int a)

		public void SetDefaultFontId(int a)
		{
			defaultFontId=a;
		}

		#endregion SetDefaultFontId(int a)

		#region ToXml()

		/// <summary>
		/// Builds the XML of the shared string table.
		/// </summary>
		/// <returns>The sst element with all shared string items.</returns>
		public string ToXml()
		{
			TextBuffer tempBuilder=new TextBuffer();
			
			//sst start
			tempBuilder.Append("<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"");
			// uniqueCount is the number of items, so duplicate strings added twice are counted
			// twice.
			tempBuilder.Append(SpreadsheetHelpers.FormatWith(" uniqueCount=\"{0}\">",new string[]{SpreadsheetHelpers.IntToText(items.o())}));
			
			for(int m=0;m<items.o();m++)
			{
				tempBuilder.Append("<si><t>");
				RtfDocument row=(RtfDocument)items.T(m);
				// Only the plain text is written; run formatting kept in properties is not written
				// back.
				tempBuilder.Append(SpreadsheetHelpers.EscapeXml(row.text));
				tempBuilder.Append("</t></si>");
			}
			
			//sst end
			tempBuilder.Append("</sst>");
			return tempBuilder.ToString();
		}

		#endregion ToXml()

		#region Clear()

		/// <summary>
		/// Clears all shared string items.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		#endregion Clear()

		#region SetAttributeSource(IncrementalXmlParser a)

		/// <summary>
		/// Sets the source of the attributes of the current xml element.
		/// </summary>
		/// <param name="a">Attribute source.</param>
		public void SetAttributeSource(IncrementalXmlParser a)
		{
			// Once set, the source stays fixed for the life of the table.
			if(attributeSource==null)
			{
				attributeSource=a;
			}
		}

		#endregion SetAttributeSource(IncrementalXmlParser a)

		#region OnStartElement(string a)

		/// <summary>
		/// Event handler for start xml tag.
		/// </summary>
		/// <param name="a">Xml tag.</param>
		protected internal void OnStartElement(string a)
		{
			// Must be called before any nested element of the same item, since later branches use
			// currentItem.
			if(a.Equals("si"))
			{
				//row start
				currentItem=new RtfDocument(defaultFontId);
				runIndex=-1;
				mode=0;
			}
			else if(a.Equals("rPh"))
			{
				mode=1;
			}//In case that the with Chinese or Japanese Ruby.
			else if(a.Equals("r"))
			{
				mode=2;
				// Each r starts a new run, so format keys below end in the run index, for example
				// "sz_2" for the third run.
				runIndex++;
			}
			else if(a.Equals("t") && mode==0)
			{
				//if t element appears in r element, there are several
				//formatting name-value pairs to be processed in OnEndElement().
				//So the following code will not be executed.
				runIndex++;
			}
			
			//format tags
			if(mode==2)
			{
				if(a.Equals("rFont") || a.Equals("charset") || a.Equals("family")
					|| a.Equals("shadow") || a.Equals("condense") || a.Equals("extend")
					|| a.Equals("sz") || a.Equals("vertAlign") || a.Equals("scheme"))
				{
					string e=GetAttribute("val");
					if(e!=null)
					{
						currentItem.properties.J(a+"_"+runIndex,e);
					}
				}
				else if(a.Equals("b") || a.Equals("i") || a.Equals("strike") || a.Equals("outline"))
				{
					string e=GetAttribute("val");
					currentItem.properties.J(a+"_"+runIndex,e==null?"true":e);
				}
				else if(a.Equals("color"))
				{
					string c=GetAttribute("rgb");
					if(c!=null)//rgb
					{
						currentItem.properties.J("color_rgb_"+runIndex,c);
					}
				}
				else if(a.Equals("u"))
				{
					// A u tag with no val means single underline.
					string e=GetAttribute("val");
					currentItem.properties.J(a+"_"+runIndex,e==null?"single":e);
				}
			}
		}

		#endregion OnStartElement(string a)

		#region OnEndElement(string a, string c)

		/// <summary>
		/// Event handler for end xml tag.
		/// </summary>
		/// <param name="a">Xml tag.</param>
		/// <param name="c">Characters</param>
		protected internal void OnEndElement(string a, string c)
		{
			if(a.Equals("si"))
			{
				//row end
				currentItem.properties.J("count",runIndex+"");
				items.Add(currentItem);
				currentItem=null;
				mode=0;
			}
			else if(a.Equals("t"))
			{
				// Text in rPh (mode 1) is left out, so phonetic readings never join the cell text.
				if(mode==0 || mode==2)//for global string int the cell element.
				{
					if(currentItem.text==null)
					{
						currentItem.text=SpreadsheetHelpers.UnescapeXml(c);
					}
					else
					{
						// Runs are joined in order to form the full item text; each run's own text
						// is also kept under its t_ key.
						currentItem.text+=SpreadsheetHelpers.UnescapeXml(c);
					}
					currentItem.properties.J("t_"+runIndex,SpreadsheetHelpers.UnescapeXml(c));
				}
			}
			else if(a.Equals("r"))
			{
				mode=0;
			}
			else if(a.Equals("rPh"))
			{
				mode=0;
			}
		}

		#endregion OnEndElement(string a, string c)

		#region GetAttribute(string a)

		/// <summary>
		/// Gets the attribute value.
		/// </summary>
		/// <param name="a">Attribute Name.</param>
		/// <returns>Attribute Value</returns>
		private string GetAttribute(string a)
		{
			// Requires SetAttributeSource to have been called before the first format tag.
			int size=attributeSource.v();
			string attribute=null;
			for(int i=0;i<size;i++)
			{
				// The last attribute with a matching name wins.
				if(a.Equals(attributeSource.GetAttributeName(i)))
				{
					attribute=attributeSource.e(i);
				}
			}
			return attribute;
		}

		#endregion GetAttribute(string a)
	}
}
