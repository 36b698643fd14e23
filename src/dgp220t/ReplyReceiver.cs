using System.Threading;

namespace dgp220t
{
	/// <summary>
	/// Receiver of one reply message: the dispatcher writes into it (hi) while a reader takes the
	/// bytes out (DG), waiting until they arrive.
	/// </summary>
	internal abstract class ReplyReceiver
	{
		/// <summary>Milliseconds a read waits for data; 0 waits without limit.</summary>
		public static int s = 60000;

		protected internal int a;

		protected internal int U = -1;

		protected internal int M;

		protected internal readonly object y = new object();

		protected internal readonly UkU N;

		protected ReplyReceiver(UkU connection)
		{
			N = connection;
		}

		public static ReplyReceiver X(int kind, ServerConnection session)
		{
			return new UNx(session);
		}

		public static void f(object monitor)
		{
			Monitor.PulseAll(monitor);
		}

		public static void Q(object monitor, int millis)
		{
			Monitor.Wait(monitor, millis);
		}

		/// <summary>
		/// Sets the whole message's length.
		/// </summary>
		public void W(int length)
		{
			M = length;
		}

		/// <summary>
		/// True once every byte of the message has been read.
		/// </summary>
		public bool R()
		{
			return M > 0 && U + 1 >= M;
		}

		public int Q()
		{
			return U;
		}

		public void R(int position)
		{
			U = position;
		}

		public abstract int hi(byte[] buffer, int offset, int length);

		public abstract int DG(byte[] buffer);
	}
}
