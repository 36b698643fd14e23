using System;

namespace SharePointConnector
{
	/// <summary>
	/// Classes that send Web HTTP requests and receive responses.
	/// </summary>
	internal class HttpCallHandler : FileSource, IClientListener, ICharSink
	{

		/// <summary>
		/// Web HTTP call. </summary>
		protected internal HttpCall Request;

		/// <summary>
		/// HTTP request. </summary>
		protected internal HttpRequest Url;

		/// <summary>
		/// Character output stream. </summary>
		protected internal IStreamListener Writer;

		/// <summary>
		/// Response callback. </summary>
		protected internal IResponseCallback Handler;

		/// <summary>
		/// The exception encountered while processing the response. </summary>
		protected internal Exception PendingException;

		/// <summary>
		/// Character processor corresponding to the response character code. </summary>
		private StreamingDecoder decoder;

		/// <summary>
		/// Character code read in advance. </summary>
		private string charset;

		/// <summary>
		/// Raw data. </summary>
		protected internal ByteBuilder RawData = new ByteBuilder();

		/// <summary>
		/// Maximum byte size to hold when caching raw bytes internally. </summary>
		private int maxRawBytes = 1024;

		/// <summary>
		/// Creates a handler using the request's character encoding. </summary>
		/// <param name="request"> HTTP request </param>
		/// <param name="writer"> Character output stream </param>
		public HttpCallHandler(HttpRequest request, IStreamListener writer) : this(request, writer, (string)null)
		{
		}

		/// <summary>
		/// This constructor is used to output responses in the specified character encoding. </summary>
		/// <param name="request"> HTTP request </param>
		/// <param name="writer"> Character output stream </param>
		/// <param name="encoding"> Character encoding to be read. </param>
		public HttpCallHandler(HttpRequest request, IStreamListener writer, string encoding)
		{
			Writer = writer;
			Url = request;
			Request = new HttpCall(request);
			Request.f(this);
			charset = encoding;
			// At first the decoder uses the request's encoding; a Content-Type charset in the
			// response may replace it.
			decoder = new StreamingDecoder(4096, request.GetCharset(), charset, this);
		}

		/// <summary>
		/// Perform HTTP GET request. </summary>
		public void o()
		{
			Invoke("GET");
		}

		/// <summary>
		/// Perform HTTP POST request. </summary>
		public void Post()
		{
			Invoke("POST");
		}

		/// <summary>
		/// Sets the body text of the request. </summary>
		public void o(string body)
		{
			Request.n(body);
		}

		/// <summary>
		/// Specify methed of HTTP request </summary>
		public virtual void Invoke(string method)
		{
			try
			{
				Request.y(method);
			}
			catch (Exception ex)
			{
				NotifyException(ex);
				return;
			}
			finally
			{
				Request.o();
			}

			// Report an exception cached during the callbacks
			NotifyException(PendingException);
		}

		/// <summary>
		/// Notify the callback of the exception, and if there is no way to notify the exception, throw it to the caller. </summary>
		/// <param name="ex"> Exception to notify (null if not present) </param>
		private void NotifyException(Exception ex)
		{
			// Notify the callback if one is specified
			if (Handler != null)
			{
				// The handler receives at most about maxRawBytes of the raw body along with the
				// exception.
				Handler.OnComplete(Request.Z(), RawData.ToArray(), ex == null ? null : ToConnectorException(ex));
			}
			else
			{
				// Throw if there is no callback
				if (ex != null)
				{
					throw ToConnectorException(ex);
				}
			}
		}

		/// <summary>
		/// Convert the exception to a connector exception. </summary>
		/// <param name="ex"> Exception to be converted. </param>
		private Exception ToConnectorException(Exception ex)
		{
			if (ex is HttpStatusException)
			{
				return (HttpStatusException)ex;
			}
			else if (ex is ExceptionBase)
			{
				// These two types are thrown directly from inside the conversion rather than
				// returned.
				throw (ExceptionBase) ex;
			}
			else if (ex is ItemNotFoundException)
			{
				throw (ItemNotFoundException) ex;
			}
			else if (ex is ConnectorException)
			{
				string message = AttributeMatcher.GetMessage(ex);
				// A connection reset becomes an HttpStatusException, and an HTTP 401 becomes an
				// ExceptionBase with code 401.
				if (AttributeMatcher.Ia(message, "Connection reset", true))
				{
					return new HttpStatusException("", message);
				}
				// Handling if status of HTTP is 401
				else if (AttributeMatcher.Ia(message, "HTTP protocol error. 401", true))
				{
					return new ExceptionBase("401", AttributeMatcher.GetMessage(ex));
				}
				return (ConnectorException)ex;
			}
			return new ProviderException(!AttributeMatcher.IsNullOrEmpty(AttributeMatcher.GetMessage(ex)) ? AttributeMatcher.GetMessage(ex) : AttributeMatcher.ff(ex));
		}

		/// <summary>
		/// Returns the HTTP request object.
		/// </summary>
		/// <returns> HTTP request object </returns>
		public HttpCall p()
		{
			return Request;
		}

		/// <summary>
		/// </summary>
		/// <param name="name"> Write-back attribute name </param>
		public void SetWriteBackAttribute(string name)
		{
			Request.n(name);
		}

		public void OnConnected(int count, string scheme)
		{
		}

		public void OnConnectionStatus(string authscheme, int status, string statusline)
		{
		}

		public void OnDisconnected(int index, string url)
		{
		}

		public void OnEndTransfer(int retrycount)
		{
		}

		public void OnError(int index, string url)
		{
		}

		/// <summary>
		/// Updates the character decoder according to the response header's Content-Type field. </summary>
		/// <param name="name"> Header field name. </param>
		/// <param name="value"> Header field value. </param>
		public virtual void OnHeader(string name, string value)
		{
			if (AttributeMatcher.EqualsIgnoreCase(name, "Content-Type"))
			{
				if (Handler != null)
				{
					Handler.OnContentType(value);
				}

				if (value.ToLower().Contains("charset"))
				{
					// The 8 skips the text "charset="; for "text/xml; charset=utf-8; x" the result
					// is "utf-8".
					string cCharset = StringHelper.Substring(value, value.ToLower().IndexOf("charset") + 8 /*charset=*/);
					if (cCharset.Contains(";"))
					{
						cCharset = StringHelper.Substring(cCharset, 0, cCharset.IndexOf(";"));
					}
					// windows-31j is mapped to shift_jis before the decoder is built.
					if (AttributeMatcher.EqualsIgnoreCase(cCharset, "windows-31j"))
					{
						cCharset = "shift_jis";
					}
					try
					{
						// If the charset is unsupported, the previous decoder is kept and no error
						// is raised.
						decoder = new StreamingDecoder(4096, cCharset, charset, this);
					}
					catch (Exception) // unsupported encoding
					{
					}
				}
			}
		}

		public void OnLog(int status, string statusline, string statustext)
		{
		}

		public void OnRedirect(string name, bool[] allow)
		{
		}

		public void OnCookie(string cScheme, string cHost, string cRealm, string cUsername, string cPassword, bool cResult)
		{
		}

		public void OnStatus(string messageline, int timeout, string result)
		{
		}

		public void OnTransfer(int cPacketType, long cDataReceivedTime, int cSeq, byte[] cData)
		{
			// Only packets of type 1 are handled as body data; all other packet types are ignored.
			if (cPacketType == 1)
			{
				try
				{
					// Keep raw bytes up to the limit
					if (RawData.GetLength() < maxRawBytes)
					{
						RawData.AppendBytes(cData);
					}

					// Stop decoding once an exception occurred
					if (PendingException == null)
					{
						// Once an exception has been saved, later chunks are no longer decoded,
						// though raw bytes are still kept up to the limit.
						decoder.Write(cData, 0, cData.Length);
					}
				}
				catch (Exception ex)
				{
					PendingException = ex;
				}
			}
		}

		public void OnStartTransfer(int retcode)
		{
		}

		public void OnTlsStatus(string cMessage)
		{
		}

		public void OnServerCertificate(byte[] cDigest, string cContentMd5, string cUri, string cEntityTag, bool[] cResult)
		{
		}

		/// <summary>
		/// Called to notify a character from the HTTP server.
		/// </summary>
		/// <param name="chars"> Character information </param>
		/// <param name="offset"> Starting position of characters to use </param>
		/// <param name="count"> Number of characters to use </param>
		public virtual void WriteChars(char[] chars, int offset, int count)
		{
			if (Writer != null)
			{
				Writer.Write(chars, offset, count);
			}
		}

		public void D()
		{
			Request.D();
		}

		public void T()
		{
			Request.o();
		}
	}

}
