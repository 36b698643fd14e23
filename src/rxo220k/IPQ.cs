/*
 * Event receiver that ignores every event except body data. QC decodes incoming direction-1 bytes
 * through decoder, and Xn passes the decoded characters on to writer.
 */
using System;
namespace rxo220k
{
	internal class IPQ : IQB, IBa, Wyo
	{
		private IDH error;

		private WyP writer;

		private WnW decoder;

		public void Gk(int statusCode, string description)
		{
		}

		public void OT(string connectionEvent, int statusCode, string description)
		{
		}

		public void Gn(int statusCode, string description)
		{
		}

		public void RD(int direction)
		{
		}

		public void Gh(int errorCode, string description)
		{
		}

		public void GL(string field, string value)
		{
		}

		public void OD(int logLevel, string message, string logType)
		{
		}

		public void GF(string location, bool[] accept)
		{
		}

		public void R(string name, string value, string expires, string domain, string path, bool secure)
		{
		}

		public void PC(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}

		public void RT(string message)
		{
		}

		public void Rb(int direction)
		{
		}

		public void Ob(string httpVersion, int statusCode, string description)
		{
		}

		/// <summary>
		/// After the first failure no more bytes are decoded; an IDH is kept as it is, and any
		/// other exception is wrapped in WSG.
		/// </summary>
		public void QC(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (direction != 1 || error != null)
			{
				return;
			}
			try
			{
				decoder.e(text, 0, text.Length);
			}
			catch (Exception ex)
			{
				error = ((ex is IDH) ? ((IDH)ex) : new WSG(ex));
			}
		}

		public void Xn(char[] data, int start, int length)
		{
			writer.Xv(data, start, length);
		}
	}
}
