/*
 * Runs one remote command on a session channel and streams standard input to it. RequestExec sends
 * the optional terminal request and the exec request. RunExecution then steps through B: setup,
 * chunks from StdInStream, chunks from the file at the stdin file path, then finishing. A
 * non-interactive channel runs every step in one call and rethrows any stored error, while an
 * interactive one advances one step per call. Errors are kept in N and reported through hay.K, and
 * OnClose sets finished, which ends WaitForCommandExit.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class ExecChannel : SessionChannelBase
	{
		private ReadableFile stdInFile;

		public ExecChannel(string connection) : base(connection)
		{
			// Exec channels start non-interactive, unlike the base class default of true.
			SetInteractive(false);
		}

		public override void Reset()
		{
			SetInteractive(false);
			base.Reset();
		}

		public override void RequestExec(IChannelRequests requests)
		{
			base.RequestExec(requests);
			if (IsInteractive())
			{
				requests.o(this, GetTerminalType(), GetTerminalWidth(), GetTerminalHeight(), IsForwardingEnabled(), ByteArrayHelper.vn(GetTerminalModes()));
			}
			requests.T(this, "exec", GetCommand());
			SetFinished(false);
			B = 0;
		}

		public override void CopyFrom(ChannelBase source)
		{
			base.CopyFrom(source);
		}

		public override void ProcessPending()
		{
			// Does nothing while B is 0, so an interactive run must begin with a direct
			// RunExecution call.
			if (IsInteractive() && B != 0)
			{
				RunExecution();
			}
		}

		public string RunExecution()
		{
			do
			{
				try
				{
					// An error stored by an earlier step is rethrown into the catch below, which
					// ends the run at step 3.
					if (B != 0 && N != null)
					{
						throw N;
					}
					switch (B)
					{
						case 0:
						{
							N = null;
							if (IsInteractive())
							{
								hax = hay.PX();
							}
							B = 1;
							break;
						}

						case 1:
						case 2:
						{
							bool chunkSent = false;
							// Step 1 sends at most one 16384-byte chunk from StdInStream per pass;
							// only when that stream is absent or yields nothing does it open the
							// stdin file and move to step 2.
							if (B == 1)
							{
								if (StdInStream != null)
								{
									try
									{
										byte[] buffer = new byte[16384];
										int count = StdInStream.WX(buffer, 0, buffer.Length);
										if (count > 0)
										{
											f(buffer, 0, count);
											chunkSent = true;
										}
									}
									catch (IOException streamError)
									{
										throw new CodecException(305, "Could not send std in to executing command: " + CodecException.D(streamError));
									}
								}
								if (!chunkSent)
								{
									if (!ByteArrayHelper.fA(GetStdInFilePath()))
									{
										try
										{
											stdInFile = new ReadableFile(GetStdInFilePath());
											hay.sO("[StdInFile] Start sending \"" + StdInFilePath + "\".");
											StdInBytesSent = 0L;
										}
										catch (Exception openError)
										{
											throw new CodecException(305, "An I/O exception has occurred: " + CodecException.D(openError));
										}
									}
									B = 2;
								}
							}
							// A 40000-byte file goes out as 16384, 16384 and 7232 bytes, with
							// StdInBytesSent reaching 40000; the fourth read returns 0, which
							// closes the file.
							if (!chunkSent && stdInFile != null)
							{
								try
								{
									byte[] fileBuffer = new byte[16384];
									int fileCount = stdInFile.WX(fileBuffer, 0, fileBuffer.Length);
									if (fileCount > 0)
									{
										f(fileBuffer, 0, fileCount);
										StdInBytesSent += fileCount;
										hay.sO("[StdInFile] " + StdInBytesSent + " bytes sent for \"" + StdInFilePath + "\".");
										chunkSent = true;
									}
									else
									{
										hay.sO("[StdInFile] Finish sending \"" + StdInFilePath + "\".");
									}
								}
								catch (IOException readError)
								{
									throw new CodecException(305, "An I/O exception has occurred: " + CodecException.D(readError));
								}
								if (!chunkSent)
								{
									try
									{
										stdInFile.XA();
									}
									catch (Exception)
									{ }
									stdInFile = null;
								}
							}
							if (!chunkSent)
							{
								StdInFilePath = "";
								B = 3;
							}
							break;
						}
					}
				}
				catch (Exception ex)
				{
					// Wrapped so that a null stdInFile or a failing close cannot replace the
					// original error.
					try
					{
						stdInFile.XA();
					}
					catch (Exception)
					{ }
					stdInFile = null;
					if (ex is CodecException)
					{
						N = (CodecException)ex;
					}
					else
					{
						N = new CodecException(ex);
					}
					hay.K(hax, N.D(), N.y());
					B = 3;
				}
				if (B == 3)
				{
					iG();
					// Waits for the exit only when iW() is set and its XS() is positive; B returns
					// to 0 for the next command.
					if (iW() != null && iW().XS() > 0)
					{
						WaitForCommandExit();
					}
					B = 0;
					break;
				}
			}
			while (!IsInteractive());
			// Only non-interactive callers get the error thrown; interactive ones rely on the
			// hay.K report.
			if (!IsInteractive() && N != null)
			{
				throw N;
			}
			return hax;
		}

		public void WaitForCommandExit()
		{
			// Calls hay.XF() until OnClose sets finished; if hay.cO() turns false first, error
			// 1001 is thrown.
			while (!IsFinished())
			{
				hay.XF();
				if (IsFinished())
				{
					break;
				}
				if (!hay.cO())
				{
					throw new CodecException(1001, "Command execution failed: server disconnected before the process exited.");
				}
			}
			try
			{
				Wy();
			}
			catch (CodecException error)
			{
				hay.K(hax, error.D(), error.y());
			}
		}

		public override void OnClose()
		{
			SetFinished(true);
			if (IsInteractive())
			{
				// Interactive callers get the stored error, or code 0 with an empty message,
				// together with the exit status.
				int code = (N != null ? N.D() : 0);
				string message = (N != null ? N.y() : "");
				hay.r(hax, code, message, GetExitStatus());
			}
			FileOps.D(j);
			T();
		}
	}
}
