using System;

namespace App.Licensing
{
	/// <summary>
	/// A binary parameter value.
	/// </summary>
	internal sealed class BinaryValue
	{
		public readonly byte[] Data;

		public BinaryValue(byte[] data) {
			Data = data;
		}
	}
}
