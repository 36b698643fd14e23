namespace dgp220t
{
	/// <summary>
	/// Base of the engine's byte streams.
	/// </summary>
	internal abstract class eVz
	{
		public abstract void Dw();

		public abstract void Dh();

		public abstract void DF(int value);

		public abstract int DF();

		public abstract bool tD();

		public abstract void DJ(int count);

		public abstract int hJ(byte[] buffer, int offset, int count);
	}
}
