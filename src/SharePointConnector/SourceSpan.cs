namespace SharePointConnector
{
	/// <summary>
	/// Start and end positions of a span of text.
	/// </summary>
	internal class SourceSpan
	{
		private int startColumn;

		private int endLine;

		private int endColumn;

		private int startLine;

		#region Init

		/// <summary>
		/// Initializes a new instance of SourceSpan class.
		/// </summary>
		/// <param name="startLine">Start line.</param>
		/// <param name="startColumn">Start column.</param>
		/// <param name="endLine">End line.</param>
		/// <param name="endColumn">End column.</param>
		public SourceSpan(int startLine,int startColumn,int endLine,int endColumn)
		{
			this.startLine=startLine;
			this.startColumn=startColumn;
			this.endLine=endLine;
			this.endColumn=endColumn;
		}

		#endregion Init

		#region StartColumn()

		public int StartColumn()
		{
			return startColumn;
		}

		#endregion StartColumn()

		#region EndLine()

		public int EndLine()
		{
			return endLine;
		}

		#endregion EndLine()

		#region EndColumn()

		public int EndColumn()
		{
			return endColumn;
		}

		#endregion EndColumn()

		#region StartLine()

		public int StartLine()
		{
			return startLine;
		}

		#endregion StartLine()
	}
}
