/*
 * Holds five text values and three TextNode slots. Each setter stores into one private field that
 * only its matching getter reads, such as SetName into TableName and SetDescription into ItemKind.
 * Reset sets all five values to null and clears the slots in place, so references to the slots
 * stay valid.
 */
using System;

namespace SharePointConnector
{
	sealed class ReportState
	{
		public void SetName(System.String value)
		{
			TableName = value;
		}
		public void SetDescription(System.String value)
		{
			ItemKind = value;
		}
		public void SetPath(System.String value)
		{
			TypeName = value;
		}
		public void SetLabel(System.String value)
		{
			ColumnName = value;
		}
		public void SetNotes(System.String value)
		{
			DataTypeName = value;
		}
		
		public void Reset()
		{
			SetName(null);
			SetDescription(null);
			SetPath(null);
			SetLabel(null);
			SetNotes(null);

			NameSlot.Clear();
			DescriptionSlot.Clear();
			NoteSlot.Clear();
		}
		public string GetName()
		{
			return TableName;
		}
		public string GetDescription()
		{
			return ItemKind;
		}
		public string GetPath()
		{
			return TypeName;
		}
		public string GetLabel()
		{
			return ColumnName;
		}
		public string GetNotes()
		{
			return DataTypeName;
		}

		public TextNode NameSlot = new TextNode();
		public TextNode DescriptionSlot = new TextNode();
		public TextNode NoteSlot = new TextNode();

		private System.String TableName;
		private System.String ItemKind;
		private System.String TypeName;
		private System.String ColumnName;
		private System.String DataTypeName;
	}
}
