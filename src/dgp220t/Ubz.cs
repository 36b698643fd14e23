namespace dgp220t
{
	/// <summary>
	/// A byte source: b and u start and end a read, B and y set and give what is left, x skips,
	/// q reads.
	/// </summary>
	internal interface Ubz
	{
		void b();

		void u();

		void B(int value);

		int y();

		void x(byte[] buffer, int count);

		int q(byte[] buffer, int offset, int count);
	}
}
