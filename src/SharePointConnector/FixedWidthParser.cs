namespace SharePointConnector { using System;

/// <summary>
/// A non-state-reliant transformation between csv and fixed-width
/// readers/writers. Must be attached to a FixedParser in order to know what the buffer width
/// is.
/// </summary>
internal class FixedWidthParser : IStreamListener
{
	private readonly RowSinkBase sink;
	private readonly int[] widths;
	private int fieldIndex;
	private readonly TextBuffer buffer;

	private bool rowEnded;

	private bool trimValues;

	/// <summary>
	/// Write out the char array to the downstream LHS reference.
	/// </summary>
	/// <param name="a"> The char array to write.</param>
	public void ProcessCharArray(char[] a)
	{
		this.ProcessBlock(a, 0, a.Length);
	}

	/// <summary>
	/// Allows writing out a sub-portion of the supplied char array.
	/// </summary>
	/// <param name="a"> The char array to write out with a start and a count</param>
	public void ProcessBlock(char[] a, int b, int c)
	{
		for (int d = b; d < b + c; d++)
		{
			ProcessChar(a[d]);
		}
	}
	void IStreamListener.Write(char[] a, int b, int c) { ProcessBlock(a, b, c); }
	void IStreamListener.End() { FinishRecord(); }

	/// <summary>
	/// Begins a new record, clears the internal buffer, and resets all 'private'
	/// state.  Must be called after any Writing is done.
	/// </summary>
	public void ResetState()
	{
		buffer.SetLength(0);
		fieldIndex = 0;
		rowEnded = false;
	}

	/// <summary>
	/// Causes a final flush and autoFill to take place on the final output from
	/// the writers.
	/// </summary>
	public void FinishRecord()
	{
		if (buffer.Length() > 0)
		{
			FlushField();
		}
		if (!this.rowEnded)
		{
			EndRecord();
		}
	}

	/// <summary>
	/// Writes the current field that has been accumulated in the internal field buffer
	/// to the LHS reference.
	/// </summary>
	private void FlushField()
	{
		string a = buffer.ToString();
		if (trimValues)
		{
			a = a.Trim();
		}
		sink.AddField(a);
		buffer.SetLength(0);
		fieldIndex++;
	}

	/// <summary>
	/// Processes a zero-length field that is expected by Fixed-width. In Fixed Width,
	/// we need to push nulls to the LHS writer if it has more fields expected
	/// than what fit in this record.
	/// </summary>
	private void WriteEmptyField()
	{
		sink.AddField(null);
		fieldIndex++;
	}

	private void EndRecord()
	{
		sink.EndRow();
		fieldIndex = 0;
		rowEnded = true;
	}

	/// <summary>
	/// Processes a character and decides how and where to write it to.  This method
	/// is the guts of the state machine, and will do some of the auto-filling of the fixed-width
	/// reader.
	/// </summary>
	private void ProcessChar(char a)
	{
		// A '\r' and '\n' pair ends one row because rowEnded suppresses the second break. A blank
		// line therefore adds no row.
		if (a == '\n' || a == '\r')
		{
			if (!rowEnded)
			{
				if (fieldIndex < widths.Length)
				{
					FlushField();
				}
				EndRecord();
			}
		}
		else
		{
			if (fieldIndex < widths.Length)
			{
				rowEnded = false;
				// A zero width gives a null field, and the character then goes into the next
				// field's buffer without a width check.
				if (widths[fieldIndex] == 0)
				{
					WriteEmptyField(); //Process a zero-length field
					if (fieldIndex < widths.Length)
					{
						buffer.Append(a);
					}
				}
				else
				{
					// When a field is full it is flushed on the next character, so the last field
					// in a row is emitted only at the line break or FinishRecord.
					if (buffer.Length() < widths[fieldIndex])
					{
						buffer.Append(a);
					}
					else
					{
						// flush the field and continue processing
						FlushField();
						// Don't forget to process the current char
						if (fieldIndex < widths.Length)
						{
							buffer.Append(a);
						}
					}
				}
			}
		}
	}
}

}
