using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Growable text buffer; Append appends and returns the buffer so calls chain.
	/// </summary>
	internal sealed class TextBuffer
	{
		private readonly StringBuilder text;

		public TextBuffer()
		{
			text = new StringBuilder();
		}

		public TextBuffer(int capacity)
		{
			text = new StringBuilder(capacity);
		}

		public TextBuffer Append(object value)
		{
			text.Append(value);
			return this;
		}

		public char CharAt(int index)
		{
			return text[index];
		}

		public int s()
		{
			return text.Length;
		}

		public void n(int length)
		{
			text.Length = length;
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
