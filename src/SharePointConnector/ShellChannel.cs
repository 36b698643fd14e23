/*
 * Runs a shell on a session channel and can drive it by prompts. When an expected prompt or
 * pattern is set, DeliverStdout answers a matching first or second prompt with its paired
 * response; otherwise it sets finished from whether the expected prompt or pattern matches.
 * RequestShell and RunSteps block on hay.XF() until that flag is set, after sending the shell
 * request or a command. An optional dataTransform rewrites stdout and stderr bytes before
 * delivery.
 */
namespace SharePointConnector
{
	internal sealed class ShellChannel : SessionChannelBase
	{
		private IDataTransform dataTransform;

		private byte[] firstPrompt = Defaults.N;

		private byte[] firstResponse = Defaults.N;

		private byte[] secondPrompt = Defaults.N;

		private byte[] secondResponse = Defaults.N;

		private byte[] expectedPrompt = Defaults.N;

		private string expectedPromptPattern = "";

		private ByteComparer receivedBuffer = new ByteComparer();

		public ShellChannel(string connection) : base(connection)
		{
		}

		public void SetFirstPrompt(byte[] value)
		{
			firstPrompt = value;
		}

		public void SetFirstResponse(byte[] value)
		{
			firstResponse = value;
		}

		public void SetSecondPrompt(byte[] value)
		{
			secondPrompt = value;
		}

		public void SetSecondResponse(byte[] value)
		{
			secondResponse = value;
		}

		public void SetExpectedPrompt(byte[] value)
		{
			expectedPrompt = value;
		}

		public void SetExpectedPromptPattern(string value)
		{
			expectedPromptPattern = value;
		}

		public byte[] GetFirstPrompt()
		{
			return firstPrompt;
		}

		public byte[] GetFirstResponse()
		{
			return firstResponse;
		}

		public byte[] GetSecondPrompt()
		{
			return secondPrompt;
		}

		/// <summary>
		/// Hides the base GetTerminalHeight and returns secondResponse, so the terminal request in
		/// RequestShell reads the height through base.GetTerminalHeight().
		/// </summary>
		public new byte[] GetTerminalHeight()
		{
			return secondResponse;
		}

		public byte[] GetExpectedPrompt()
		{
			return expectedPrompt;
		}

		public string GetExpectedPromptPattern()
		{
			return expectedPromptPattern;
		}

		/// <summary>
		/// Hides the base member and returns receivedBuffer, so GetStdInFilePath() inside this
		/// class means the buffer.
		/// </summary>
		public new ByteComparer GetStdInFilePath()
		{
			return receivedBuffer;
		}

		public void SetDataTransform(IDataTransform value)
		{
			dataTransform = value;
		}

		/// <summary>
		/// Hides the base IsFinished and returns dataTransform, so code here reads the finished
		/// flag through base.IsFinished(); SetFinished is not hidden.
		/// </summary>
		public new IDataTransform IsFinished()
		{
			return dataTransform;
		}

		public override void Reset()
		{
			// Restores the shell defaults (interactive, vt100, 80 by 24, no forwarding) before
			// base.Reset; dataTransform is kept.
			base.SetInteractive(true);
			SetTerminalType("vt100");
			SetTerminalWidth(80);
			SetTerminalHeight(24);
			base.SetForwardingEnabled(false);
			SetTerminalModes(Defaults.N);
			firstPrompt = Defaults.N;
			firstResponse = Defaults.N;
			secondPrompt = Defaults.N;
			secondResponse = Defaults.N;
			expectedPrompt = Defaults.N;
			expectedPromptPattern = "";
			receivedBuffer.n();
			base.Reset();
		}

		public override void RequestShell(IChannelRequests requests)
		{
			base.RequestShell(requests);
			if (IsInteractive())
			{
				requests.o(this, GetTerminalType(), GetTerminalWidth(), base.GetTerminalHeight(), IsForwardingEnabled(), ByteArrayHelper.vn(GetTerminalModes()));
			}
			requests.T(this, "shell", null);
			// With an expectation set, this waits until DeliverStdout sees the initial prompt and
			// sets finished, then clears finished and the buffer before the first command.
			if (expectedPrompt.Length != 0 || (expectedPromptPattern != null && expectedPromptPattern.Length > 0))
			{
				while (!base.IsFinished())
				{
					hay.XF();
				}
			}
			SetFinished(false);
			GetStdInFilePath().n();
			B = 0;
		}

		public override void CopyFrom(ChannelBase source)
		{
			ShellChannel other = (ShellChannel)source;
			firstPrompt = other.firstPrompt;
			firstResponse = other.firstResponse;
			secondPrompt = other.secondPrompt;
			secondResponse = other.secondResponse;
			expectedPrompt = other.expectedPrompt;
			expectedPromptPattern = other.expectedPromptPattern;
			receivedBuffer = other.receivedBuffer;
			dataTransform = other.dataTransform;
			base.CopyFrom(source);
		}

		public override void ProcessPending()
		{
			if (IsInteractive())
			{
				RunSteps();
			}
		}

		public string RunSteps()
		{
			// Step 0 sends the command and moves to step 2, step 2 waits for the prompt, and step
			// 3 reports. A non-interactive channel loops through all of them in one call; an
			// interactive one takes one step per call.
			do
			{
				try
				{
					switch (B)
					{
						case 0:
						{
							// While fA holds for the command, step 0 sends nothing and B stays 0.
							if (!ByteArrayHelper.fA(GetCommand()))
							{
								if (IsInteractive())
								{
									hax = hay.PX();
								}
								byte[] commandBytes = ByteArrayHelper.vC(GetCommand());
								f(commandBytes, 0, commandBytes.Length);
								B = 2;
							}
							break;
						}

						case 2:
						{
							if (expectedPrompt.Length != 0 || (expectedPromptPattern != null && expectedPromptPattern.Length > 0))
							{
								// Interactive channels call hay.XF() once per step;
								// non-interactive ones loop until finished.
								do
								{
									hay.XF();
								}
								while (!IsInteractive() && !base.IsFinished());
								if (base.IsFinished())
								{
									B = 3;
								}
							}
							else
							{
								B = 3;
							}
							break;
						}

						case 3:
						{
							break;
						}
					}
				}
				catch (System.Exception ex)
				{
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
					// Interactive runs report the stored error, or code 0, with the exit status,
					// and then clear the command.
					if (IsInteractive())
					{
						int code = (N != null ? N.D() : 0);
						string message = (N != null ? N.y() : "");
						hay.r(hax, code, message, GetExitStatus());
						base.SetCommand("");
					}
					B = 0;
					break;
				}
			}
			while (!IsInteractive());
			if (!IsInteractive() && N != null)
			{
				throw N;
			}
			return hax;
		}

		public override void DeliverStderr(byte[] data)
		{
			if (hay != null)
			{
				hay.x(hax, this, data);
			}
		}

		public override void DeliverStdout(byte[] data)
		{
			base.DeliverStdout(data);
			// receivedBuffer.a() is checked against firstPrompt, then secondPrompt; finished is
			// recomputed only when neither matches, so a later chunk can turn it back to false.
			if (expectedPrompt.Length != 0 || (expectedPromptPattern != null && expectedPromptPattern.Length > 0))
			{
				receivedBuffer.h(data);
				if (MatchesPrompt(receivedBuffer.a(), firstPrompt))
				{
					base.m(this.AppendLineTerminator(firstResponse));
				}
				else
				{
					if (MatchesPrompt(receivedBuffer.a(), secondPrompt))
					{
						base.m(this.AppendLineTerminator(secondResponse));
					}
					else
					{
						SetFinished(MatchesPrompt(receivedBuffer.a(), expectedPrompt) || MatchesPromptPattern(receivedBuffer.a(), expectedPromptPattern));
					}
				}
				receivedBuffer.m(data);
			}
		}

		public override void OnData(LabelBuilder packet)
		{
			byte[] data = packet.IC();
			// The transform runs before DeliverStdout, so prompt matching sees the transformed
			// bytes.
			if (dataTransform != null)
			{
				data = dataTransform.D(data);
			}
			this.DeliverStdout(data);
		}

		public override void OnExtendedData(LabelBuilder packet)
		{
			int dataType = packet.G();
			if (dataType == 1)
			{
				byte[] data = packet.IC();
				if (dataTransform != null)
				{
					data = dataTransform.D(data);
				}
				DeliverStderr(data);
				return;
			}
			hay.K(hax, 304, "Unexpected channel extended data type: " + dataType + ".");
		}

		private byte[] AppendLineTerminator(byte[] data)
		{
			// With terminator \n, a response yes is sent as yes\n, and an empty response as a bare
			// \n.
			string text = ByteArrayHelper.vn(data);
			if (!text.EndsWith(GetLineTerminator(), System.StringComparison.Ordinal))
			{
				text += GetLineTerminator();
			}
			return ByteArrayHelper.vC(text);
		}

		private bool MatchesPrompt(byte[] received, byte[] prompt)
		{
			// An empty prompt never matches, which is how unset first and second prompts are
			// skipped.
			if (prompt.Length == 0)
			{
				return false;
			}
			bool matched = ByteComparer.b(received, prompt);
			if (!matched)
			{
				// The match is retried with trailing spaces (byte 32) removed, but only when some
				// but not all bytes are spaces: $ followed by two spaces is retried as $, while
				// all-space input is not retried.
				int length = received.Length;
				while (length > 0 && received[length - 1] == 32)
				{
					--length;
				}
				if (length > 0 && length < received.Length)
				{
					byte[] trimmed = new byte[length];
					ArrayCopier.D(received, 0, trimmed, 0, length);
					matched = ByteComparer.b(trimmed, prompt);
				}
			}
			return matched;
		}

		private bool MatchesPromptPattern(byte[] received, string pattern)
		{
			if (pattern != null && pattern.Length > 0)
			{
				PromptMatcher matcher = new PromptMatcher(pattern, 2);
				return matcher.K(ByteArrayHelper.vn(received));
			}
			return false;
		}
	}
}
