/*
 * Runs an SCP transfer in either direction as a resumable state machine. y(bool) builds the "scp
 * -f" or "scp -t" command line, and AC logs it and passes it with "exec" to session.o. RA then
 * dispatches on base.l: value 1 runs Z, which reads SCP header lines ("T" times, "D"/"E" directory
 * bounds, "C" file) and collects the file bytes that AE delivers. Value 2 runs Gl, which walks a
 * queue of IIl entries built by QueueDirectory and QueueFile and emits the matching headers and
 * data. Both directions share the G state, the current paths, fileSize, transferred, and
 * inputBuffer, which AE fills with non-data bytes for ReadResponse and ConsumeResponses. When dhl
 * is set each call makes one pass and returns; otherwise Z and Gl loop to the end and throw the
 * stored error.
 */
using System;
using System.IO;

namespace rxo220k {
	/// <summary>
	/// Represents an SCP command that copies a file or a directory tree between the
	/// local machine and the remote site.
	/// </summary>
	internal sealed class III : IlU {
		/// <summary>
		/// When false, Z will not replace an existing local file, and ICv is opened with
		/// !overwrite; only Rv and AD assign it in this class.
		/// </summary>
		private bool overwrite = false;
		private bool recursive = false;
		/// <summary>
		/// Only warnings coded 1104, and only in multi-file downloads, are logged instead of
		/// rethrown.
		/// </summary>
		private bool continueOnWarning = true;
		private bool preserveTimes = false;
		/// <summary>
		/// Set only after Z opened its own ICv; cleanup calls Lh on the output only when this is
		/// true, so a caller-supplied downloadDevice is not handled that way.
		/// </summary>
		private bool createdLocalFile = false;
		/// <summary>
		/// True from the acknowledgement of a "C" header until AE has counted fileSize bytes; AE
		/// writes file data only while this is true and base.l is 1.
		/// </summary>
		private bool receiving = false;
		/// <summary>
		/// Gl calls base.V.ee() blockSize / 20 times after each file header, so the default 20
		/// gives one round.
		/// </summary>
		private int blockSize = 20;
		/// <summary>
		/// Seconds, filled from a "T" header in Z or by UpdateFileTime in read mode before an
		/// upload; in "T" parsing, 0 means not yet set.
		/// </summary>
		private int modifiedTime = 0;
		private int accessTime = 0;
		/// <summary>
		/// -1 until a "C" header or queue entry supplies the size; AE and Gl compare transferred
		/// against it to detect the end of a file.
		/// </summary>
		private long fileSize = -1;
		private long transferred = 0;
		private String command = "";
		private String remoteDirectory = "";
		private String remoteFile = "";
		private String localPath = "";
		/// <summary>
		/// Mode string placed in every outgoing "C" header; during a download it takes the mode of
		/// the incoming file.
		/// </summary>
		private String fileMode = "0600";
		private String directoryMode = "0700";
		private String currentLocalPath = "";
		private String currentFileName = "";
		private String currentRemotePath = "";
		private String response = "";
		/// <summary>
		/// Holds every byte AE receives outside file data; ReadResponse and ConsumeResponses remove
		/// replies from its front.
		/// </summary>
		private IKH inputBuffer = new IKH();
		/// <summary>
		/// Names from "D" headers, removed again on "E"; BuildPath joins them under localPath or
		/// the remote parent to form the current location.
		/// </summary>
		private ICC directoryStack = new ICC();
		/// <summary>
		/// When non-null, Z writes into this instead of creating a file at currentLocalPath.
		/// </summary>
		private ICm downloadDevice = null;
		private ICm uploadDevice = null;
		private ICm currentOutput = null;
		/// <summary>
		/// Null between uploads; Gl builds it on its first call and resets it at the end, which
		/// lets repeated non-blocking calls skip the setup.
		/// </summary>
		private ICC uploadQueue = null;

		/// <summary> Implements a secure copy (SCP) command.
		/// 
		/// </summary>
		public III(String text)
			: base(text) {
		}

		/// <summary>Sets whether directories are copied recursively.</summary>
		public void V(bool value) {
			recursive = value;
		}

		/// <summary>Sets whether warnings from the remote site are logged instead of
		/// ending a multi-file transfer.</summary>
		public void i(bool value) {
			continueOnWarning = value;
		}

		/// <summary>Sets whether file time stamps are preserved during the transfer.</summary>
		public void o(bool value) {
			preserveTimes = value;
		}

		/// <summary>Sets the block size expected by the client.</summary>
		public void K(int value) {
			// Only whole multiples of 20 matter, because Gl uses blockSize / 20: 45 gives two
			// rounds, and anything below 20 gives none.
			blockSize = value;
		}

		/// <summary>Sets the mode used for directories created on the remote site.</summary>
		public void B(string value) {
			directoryMode = value;
		}

		/**
		 * Returns the value of the flag indicating whether or not recursive copying
		 * is expected by the remote site.
		 * @return Returns true if recursive copying is expected by the remote site.
		 */
		public bool l() {
			return recursive;
		}

		/// <summary>Gets whether warnings from the remote site are logged instead of
		/// ending a multi-file transfer.
		/// 
		/// </summary>
		/// <returns> Returns true if warnings are only logged.
		/// </returns>
		public bool B() {
			return continueOnWarning;
		}

		/**
		 * Returns the value of the flag indicating whether or not the transfer will
		 * preserve file time stamps.
		 * @return Returns true if file time stamps are to be preserved during the
		 * transfer.
		 */
		public bool r() {
			return preserveTimes;
		}

		/// <summary>Gets the block size expected by the client port.
		/// 
		/// </summary>
		/// <returns> Returns the block size expected by the client.
		/// </returns>
		public int o() {
			return blockSize;
		}

		/**
		 * Returns the file transfer command.
		 * @return Returns the file transfer command.
		 */
		public string K() {
			return command;
		}

		/**
		 * Returns the modification time of the current file.
		 * @return Returns the formatted modification time.
		 */
		public string i() {
			// FormatTime multiplies the stored seconds by 1000 before formatting.
			return FormatTime(modifiedTime);
		}

		/**
		 * Returns the access time of the current file.
		 * @return Returns the formatted access time.
		 */
		public string M() {
			return FormatTime(accessTime);
		}

		/**
		 * Returns the remote directory.
		 * @return Returns a String representing the remote directory.
		 */
		public string a() {
			return remoteDirectory;
		}

		/**
		 * Returns the remote file name.
		 * @return Returns the remote file name.
		 */
		public string f(){
			return remoteFile;
		}

		/**
		 * Returns the local directory or file.
		 * @return Returns a String representing the local directory or file.
		 */
		public string H(){
			return localPath;
		}

		/**
		 * Returns the mode used for directories.
		 */
		public string w(){
			return directoryMode;
		}

		/**
		 * Returns the device that receives downloaded data.
		 */
		public ICm S() {
			return downloadDevice;
		}

		/**
		 * Returns the device that supplies uploaded data.
		 */
		public ICm y() {
			return uploadDevice;
		}

		/**
		 * Builds the command line sent to the remote site.
		 */
		public void y(bool fromRemote) {
			// For example, remoteDirectory "/home/u" and remoteFile "a.txt" give "/home/u/a.txt";
			// an empty directory leaves just the file name.
			String path = AppendSeparator(remoteDirectory, '/') + remoteFile;
			// Both branches end in a space, so exactly one space separates the options from the
			// path; a download with times and recursion gives "-fpr ".
			String options = (fromRemote ? "-f" : "-t")
									 + (preserveTimes ? "p" : "")
									 + (recursive ? "r " : " ");
			if(!fromRemote && uploadDevice == null) {
				if(HasWildcard(localPath) ||
					 (new ICJ(localPath)).pA()) {
					path = AppendSeparator(GetParent(path), '/');
				}
			}
			// QuotePath adds quotes only when the path holds a space or a backslash.
			command = "scp " + options + QuotePath(path);
		}

		/// <summary>
		/// Returns every field to its declared initial value and replaces the buffer and the stack
		/// with new objects, so no header, path or byte count from an earlier transfer carries
		/// over.
		/// </summary>
		public override void Rv() {
			overwrite = false;
			recursive = false;
			continueOnWarning = true;
			preserveTimes = false;
			createdLocalFile = false;
			receiving = false;
			blockSize = 20;
			modifiedTime = 0;
			accessTime = 0;
			fileSize = -1;
			transferred = 0;
			command = "";
			remoteDirectory = "";
			remoteFile = "";
			localPath = "";
			currentLocalPath = "";
			currentFileName = "";
			currentRemotePath = "";
			response = "";
			fileMode = "0600";
			directoryMode = "0700";
			downloadDevice = null;
			uploadDevice = null;
			currentOutput = null;
			inputBuffer = new IKH();
			directoryStack = new ICC();
			uploadQueue = null;
		}

		/// <summary>
		/// Copies only settings, the built command and the devices. Progress fields, the buffers,
		/// the directory stack and the upload queue stay as they are. The cast throws if source is
		/// any other IlU type.
		/// </summary>
		public override void AD(IlU source) {
			this.overwrite = ((III)source).overwrite;
			this.recursive = ((III)source).recursive;
			this.continueOnWarning = ((III)source).continueOnWarning;
			this.preserveTimes = ((III)source).preserveTimes;
			this.blockSize = ((III)source).blockSize;
			this.command = ((III)source).command;
			this.remoteDirectory = ((III)source).remoteDirectory;
			this.remoteFile = ((III)source).remoteFile;
			this.localPath = ((III)source).localPath;
			this.directoryMode = ((III)source).directoryMode;
			this.fileMode = ((III)source).fileMode;
			this.downloadDevice = ((III)source).downloadDevice;
			this.uploadDevice = ((III)source).uploadDevice;
			this.currentOutput = ((III)source).currentOutput;
		}

		/// <summary>
		/// Nothing happens unless dhl is set; base.l values other than 1 and 2 are ignored.
		/// </summary>
		public override void RA() {
			if(this.dhl) {
				switch(base.l) {
					case 1: {
							Z();
							break;

						}
					case 2: {
							Gl();
							break;

						}
					default: {
							break;

						}
				}
			}
		}

		/// <summary>
		/// K() returns the text built by y, so y must run before AC, or an empty command is logged
		/// and passed on.
		/// </summary>
		public override void AC(Ilt session) {
			base.AC(session);
			base.V.AF("SCP command: " + K());
			session.o(this, "exec", K());
		}

		/// <throws>  SecureFTPException </throws>
		/// <summary>  Copies files or a directory from the remote site to the local machine.
		/// 
		/// </summary>
		///   <returns>
		///   the reference value of the running command
		///   </returns>
		public string Z() {
			String remote = AppendSeparator(remoteDirectory, '/') + remoteFile;
			bool multiple = recursive || HasWildcard(remote);
			// Setup runs only when base.l is 0; base.l stays 1 until the finish block resets it,
			// so later non-blocking calls resume the state machine.
			if(base.l == 0) {
				directoryStack.Clear();
				base.l = 1;
				base.c = null;
				if(this.dhl) {
					dhn = base.V.Rs();
				}
				// Ack is a single zero byte; handing it to e here and after each accepted header
				// is the SCP sink's ready reply.
				e(Ack);
			}
			while(((base.V == null || base.V.LD()) &&
				(xn() == false) && base.V.B() == false)) {
				// Once an error is stored, the loop calls xH, spins base.V.ee() until xn() holds
				// and leaves, without handling further headers.
				if(base.c != null) {
					/* clear input */
					xH();
					while(xn() == false) {
						base.V.ee();
					}
					break;
				}
				try {
					bool proceed = true;
					// proceed lets one pass chain several states; a state that must wait for more
					// input leaves it false, so control returns to the outer loop.
					while(proceed) {
						proceed = false;
						switch(this.G) {
							case 0: {
									// Per-entry fields are cleared so that values from the
									// previous file cannot appear in the next header's events.
									createdLocalFile = false;
									receiving = false;
									fileSize = -1;
									transferred = 0;
									currentLocalPath = "";
									currentFileName = "";
									currentRemotePath = "";
									response = "";
									this.G = 1;
									break;

								}
							case 1: {
									try {
										response = ReadResponse(false);
									}
									catch(IKy warning) {
										// A warning is rethrown as a new IKy with the same code
										// and message unless it is a logged 1104 in a multi-file
										// copy.
										if(continueOnWarning && multiple && warning.l() == 1104) {
											if(base.V != null) {
												base.V.N(dhn, warning.l(), warning.B());
											}
										}
										else {
											throw new IKy(warning.l(), warning.B());
										}
									}
									// While IKD.Tf accepts the reply, the state stays 1 and the
									// next pass reads again.
									if(IKD.Tf(response))
										break;
									// When xn() turned true during the read, one non-waiting
									// ReadResponse drains whatever reply is still buffered.
									if(xn()) {
										try {
											ReadResponse(true);
										}
										catch(IKy warning) {
											if(continueOnWarning && multiple && warning.l() == 1104) {
												base.V.N(dhn, warning.l(), warning.B());
											}
											else {
												throw new IKy(warning.l(), warning.B());
											}
										}
										break;
									}
									this.G = 2;
									proceed = true;
									break;

								}
							case 2: {
									// Only the first two nonzero numeric tokens count. For "T100 0
									// 200 0", modifiedTime becomes 100; the "0" parses but leaves
									// accessTime unset; "200" sets it; the last token hits the
									// break. Non-numeric tokens are skipped by the catch.
									if(response.StartsWith("T", System.StringComparison.Ordinal) == true) {
										ICD tokens = new ICD(IKD.gp(response, 1), " ", false);
										modifiedTime = 0;
										accessTime = 0;
										while(tokens.N() == true) {
											String token = tokens.H();
											if(token.Trim().Length == 0)
												continue;
											try {
												if(modifiedTime == 0) {
													modifiedTime = int.Parse(token);
												}
												else if(accessTime == 0) {
													accessTime = int.Parse(token);
												}
												else
													break;
											}
											catch(System.Exception) {
												/* Ignore */
											}
										}
										// Times describe the header that follows, so the state
										// returns to 0 to read it without clearing the times
										// again.
										e(Ack);
										this.G = 0;
										proceed = true;
										break;
									}
									else if(response.StartsWith("E", System.StringComparison.Ordinal) == true) {
										/* end of a directory */
										currentRemotePath = BuildPath(GetParent(remote), directoryStack, '/');
										currentLocalPath = BuildPath(localPath, directoryStack, LocalSeparator);
										base.V.b(dhn, 1, currentLocalPath, "", currentRemotePath);
										directoryStack.a(directoryStack.c() - 1);
										e(Ack);
										this.G = 0;
										proceed = true;
										break;
									}

									// The remaining headers carry mode, size and name separated by
									// spaces, as in "C0644 1234 report.txt"; the name is
									// everything after the second space, so it may contain spaces.
									String line = response.Trim();

									int space = line.IndexOf(' ');
									String mode = IKD.V(line, 1, space);
									String rest = IKD.gp(line, space + 1);
									space = rest.IndexOf(' ');
									long size = IKD.gL(IKD.V(rest, 0, space), 10);
									String name = IKD.gp(rest, space + 1);
									if(response.StartsWith("D", System.StringComparison.Ordinal) == true) {
										/* start of a directory */
										if(!IsPlainName(name))
											throw new IKy(1103, "SCP protocol error. Invalid directory name: " + name);
										// The name is pushed before the paths are built, so with
										// localPath "C:\dl" and stack [a, b] the local path is
										// "C:\dl\a\b\".
										directoryStack.Add(name);
										currentRemotePath = BuildPath(GetParent(remote), directoryStack, '/');
										currentLocalPath = BuildPath(localPath, directoryStack, LocalSeparator);
										directoryMode = mode;
										base.V.I(dhn, 1, currentLocalPath, "", currentRemotePath, new String[] { mode });
										//create Dir
										ICJ directory = new ICJ(currentLocalPath);
										directory.ph();
										e(Ack);
										this.G = 0;
										proceed = true;
										break;
									}
									else if(response.StartsWith("C", System.StringComparison.Ordinal) == true) {
										/* start of a file */
										if(!IsPlainName(name))
											throw new IKy(1103, "SCP protocol error. Invalid file name: " + name);
										// currentRemotePath names the remote directory; the file
										// name is kept separately in currentFileName.
										currentRemotePath = BuildPath(GetParent(remote), directoryStack, '/');
										currentFileName = name;
										bool isDirectory = false;

										// In a single-file copy, localPath itself is the target
										// unless its ICJ answers pA(), in which case the incoming
										// name is appended as in a multi-file copy.
										if(multiple == false) {
											currentLocalPath = localPath;
											isDirectory = (new ICJ(currentLocalPath)).pA();
										}
										if(multiple || isDirectory == true) {
											currentLocalPath = BuildPath(localPath, directoryStack, LocalSeparator) + currentFileName;
										}
										base.V.I(dhn, 1, currentLocalPath, currentFileName, currentRemotePath, new String[] { mode });
										/* size of the incoming file */
										fileSize = size;
										/* mode of the incoming file */
										fileMode = mode;
									}
									else
										throw new IKy(1103, "SCP protocol error. " + IKD.gp(response, 1));
									// If base.V.B() has turned true, the entry stops here and
									// state 3 is not entered.
									if(base.V.B() == true)
										break;
									this.G = 3;
									proceed = true;
									break;

								}
							case 3: {
									// A caller-supplied downloadDevice takes precedence; local
									// file checks and creation happen only without one.
									currentOutput = downloadDevice;

									if(currentOutput == null) {
										ICJ existing = new ICJ(currentLocalPath);
										// An existing file with overwrite off ends a single-file
										// copy with 1102. In a multi-file copy the file is logged,
										// a warning goes to SendWarning, and the state returns to
										// 0 for the next header.
										if(overwrite == false && existing.M() == true) {
											String message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
											if(multiple == true) {
												base.V.N(dhn, 1102, message);
											}
											else {
												throw new IKy(1102, message);
											}
											SendWarning(message);
											this.G = 0;
											proceed = true;
											break;
										}
										/* now open local file before sending ack */
										try {
											// The file is opened before the ready reply, so an
											// open failure is reported before any data is
											// accepted.
											currentOutput = new ICv(currentLocalPath, !overwrite);
										}
										catch(System.IO.IOException ex) {
											String message = "Cannot create file: " + IKy.a(ex);
											if(multiple == true) {
												base.V.N(dhn, 306, message);
											}
											else
												throw new IKy(306, message);
											SendWarning(message);
											this.G = 0;
											proceed = true;
											break;
										}
										createdLocalFile = true;
									}
									/* ready to receive data */
									receiving = true;
									/* send one zero byte */
									e(Ack);
									// In state 4 the bytes arrive through AE; each pass only waits
									// and checks whether AE has cleared receiving.
									this.G = 4;
									proceed = true;
									break;

								}
							case 4: {
									base.V.ee();
									if(!base.V.LD()) {
										throw new IKy(1001, "Encountered error while waiting for packet: server disconnected.");
									}
									// The file ends either when AE has counted fileSize bytes or
									// when an error is stored; both paths reply, report the end
									// and move to cleanup.
									if(receiving == false || base.c != null) {
										/* send zero delimiter */
										e(Ack);
										base.V.b(dhn, 1, currentLocalPath, currentFileName, currentRemotePath);
										this.G = 5;
									}
									break;

								}
						}
					}
				}
				catch(System.Exception ex) {
					// Non-IKy exceptions are wrapped so base.c always holds an IKy; state 5
					// releases the output, and the next loop pass sees base.c and drains.
					if(ex is IKy) {
						base.c = (IKy)ex;
					}
					else
						base.c = new IKy(ex);
					base.V.N(dhn, base.c.l(), base.c.B());
					this.G = 5;
				}
				if(this.G == 5) {
					// The same lock on b guards AE's writes, so the output is never released while
					// a packet is being written into it.
					lock(this.b) {
						if(currentOutput != null) {
							try {
								currentOutput.Ls();
							}
							catch(System.IO.IOException ex) {
								// A failure of Ls becomes error 304 only if no earlier error
								// exists, so the first error is the one reported and thrown.
								if(base.c == null) {
									base.c = new IKy(304, "Cannot write LocalFile: " + IKy.a(ex));
									base.V.N(dhn, 304, base.c.B());
								}
							}
							if(createdLocalFile) {
								try {
									currentOutput.Lh();
								}
								catch(System.IO.IOException) {
									/* Ignore */
								}
							}
							currentOutput = null;
						}
					}
					// Runs after every entry; it changes the file time only when preserveTimes is
					// set.
					this.UpdateFileTime(currentLocalPath, false);
					this.G = 0;
				}
				if(this.dhl)
					break;
			}
			// dhl and base.c are read before base.w() so the report and the throw use the values
			// of this run.
			bool nonBlocking = this.dhl;
			IKy error = base.c;

			if(xn()) {
				// downloadDevice is released at the end only when base.V.hE() is true.
				if((downloadDevice != null) && (base.V != null) && (base.V.hE() == true)) {
					try {
						downloadDevice.Lh();
					}
					catch(System.IO.IOException) {
						/* Ignore */
					}
				}
				// Resetting base.l lets the next Z call start with fresh setup; a non-blocking run
				// reports code 0 and an empty message when no error was stored.
				base.l = 0;
				if(nonBlocking == true) {
					int code = (error != null) ? error.l() : 0;
					String message = (error != null) ? error.B() : "";
					base.V.j(dhn, code, message, localPath, remoteFile, remoteDirectory);
				}
				base.w();
			}
			if(nonBlocking == false && error != null) {
				throw error;
			}
			// dhn is assigned from base.V.Rs() only in non-blocking mode.
			return dhn;
		}

		/// <throws>  SecureFTPException </throws>
		/// <summary>  Copies files or a directory from the local machine to the remote site.
		/// 
		/// </summary>
		///   <returns>
		///   the reference value of the running command
		///   </returns>
		public string Gl() {
			// Setup runs once per upload, when no queue exists yet.
			if(uploadQueue == null) {
				String remote = AppendSeparator(remoteDirectory, '/') + remoteFile;
				bool multiple = false;
				base.l = 2;
				base.c = null;
				if(this.dhl) {
					dhn = base.V.Rs();
				}
				/* queue of entries to send */
				uploadQueue = new ICC();
				// A supplied stream becomes one queue entry without a local path. Its size comes
				// from LA(), and an IOException there leaves the entry's default size. For
				// "/up/data.bin", t is "data.bin" and G is "/up".
				if(uploadDevice != null) {
					IIl streamEntry = new IIl();
					streamEntry.N = uploadDevice;
					/* number of bytes known from beginning */
					try {
						streamEntry.A = uploadDevice.LA();
					}
					catch(System.IO.IOException) { /* ignore */
					}
					this.UpdateFileTime("", true);
					streamEntry.O = "";
					streamEntry.t = GetName(remote);
					streamEntry.G = GetParent(remote);
					// i decides whether Lh is called on this entry's device once it has been sent.
					streamEntry.i = base.V.hE();
					uploadQueue.Add(streamEntry);
				}
				else {
					string directory = "";
					string pattern = "*";
					// "C:\src\*.log" yields directory "C:\src" and pattern "*.log"; a plain
					// directory is copied with pattern "*".
					if(HasWildcard(localPath)) {
						/* get directory content */
						multiple = true;
						directory = GetParent(localPath);
						pattern = GetName(localPath);
					}
					else {
						ICJ local = new ICJ(localPath);
						if(local.pA()) {
							/* get directory recursively */
							multiple = true;
							directory = localPath;
						}
					}
					if(multiple) {
						// y already pointed a multi-file upload at the remote parent, so the
						// queued remote paths are built from that parent too.
						remote = GetParent(remote);
						QueueDirectory(pattern, directory, remote);
					}
					else {
						QueueFile(localPath, remote);
					}
				}
			}
			// The head entry is removed only in state 5, so a non-blocking call resumes on the
			// same entry.
			while((uploadQueue.c() > 0) &&
				(base.V.B() == false)) {
				IIl current = (IIl)uploadQueue.x(0);
				try {
					// A stored error is rethrown for each remaining entry, so each pass drops one
					// entry until the queue is empty.
					if(base.c != null)
						throw base.c;
					switch(this.G) {
						case 0: {
								fileSize = current.A;
								transferred = 0;
								this.G = 1;
								break;

							}
						case 1: {
								// QueueDirectory sets H only on directory entries. c true sends
								// "D<mode> 0 <name>", false sends "E"; neither waits for a reply,
								// and ConsumeResponses drops those replies later.
								if(current.H.Length > 0) {
									/* directories have no length: send "D" or "E" */
									string line = "";
									if(current.c == true) {
										String[] mode = new String[] { directoryMode };
										base.V.I(dhn, 0, current.O, "", current.t, mode);
										line = (("D" + mode[0]) + " 0 " + QuotePath(current.H) + IKB.P);
										e(IKD.TM(line));
									}
									else {
										line = "E" + IKB.P;
										e(IKD.TM(line));
										base.V.b(dhn, 0, current.O, "", current.t);
									}
									this.G = 5;
									break;
								}
								// Loads the times from the local file, or from the current time,
								// before the optional "T" line.
								this.UpdateFileTime(current.O, true);
								String[] fileModes = new String[] { fileMode };
								base.V.I(dhn, 0, current.O, current.t, current.G, fileModes);
								if(this.preserveTimes == true) {
									// For example, "T1700000000 0 1700000000 0" followed by a
									// newline; the reply must pass IKD.Tf or the entry fails with
									// 1103.
									String times = "T" + modifiedTime + " 0 " + accessTime + " 0\n";
									e(IKD.TM(times));
									String timesReply = ReadResponse(false);
									if(IKD.Tf(timesReply) != true)
										throw new IKy(1103, "SCP protocol error. " + timesReply + ".");
								}
								// The mode always comes from fileMode, not from the local file: a
								// 1234-byte report.txt gives "C0600 1234 report.txt".
								string header = "C" + fileModes[0] + " " + Convert.ToString(current.A) + " " + QuotePath(current.t) + IKB.P;
								e(IKD.TM(header));
								string headerReply = ReadResponse(false);
								if(IKD.Tf(headerReply) != true)
									throw new IKy(1103, "SCP protocol error. " + headerReply + ".");
								for(int round = 0; round < blockSize / 20; round++) {
									base.V.ee();
								}
								base.V.jY(0);
								transferred = 0;
								this.G = 4;
								break;

							}
					}
					// Each pass checks the connection, drops pending replies through
					// ConsumeResponses and sends at most 1024 bytes.
					if(this.G == 4) {
						if(!base.V.LD()) {
							String message = "Encountered error while waiting for packet: server disconnected.";
							throw new IKy(1001, message);
						}
						try {
							this.ConsumeResponses();
						}
						catch(IKy warning) {
							throw new IKy(warning.l(), warning.B());

						}
						if(base.V.B() != true) {
							// Transfer file
							byte[] buffer = new byte[1024];
							int count = 0;
							try {
								count = current.N.QW(buffer, 0, buffer.Length);
							}
							catch(System.Exception ex) {
								throw new IKy(ex);
							}
							if(count >= 0) {
								x(buffer, 0, count);
								base.V.jY(0);
								transferred += count;
								// RA is called only when transferred lands exactly on a multiple
								// of 262144, which takes 256 full 1024-byte reads.
								if((transferred % 262144L) == 0)
									RA();
								byte[] chunk = IKD.d(buffer, 0, count);
								// For example, 512 of 2048 bytes gives 25; a zero-length file
								// reports -1.
								int percent = ((fileSize != 0) ? ((int)(((double)transferred / fileSize) * 100.0)) : -1);
								base.V.M(dhn, 0, current.O, current.t, current.G, transferred, percent, chunk);
								/* Transfer complete */
								if(transferred >= fileSize) {
									base.V.b(dhn, 0, current.O, current.t, current.G);
									e(Ack);
									ReadResponse(false);
									this.G = 5;
								}
							}
						}
					}
				}
				catch(System.Exception ex) {
					if(ex is IKy) {
						base.c = (IKy)ex;
					}
					else
						base.c = new IKy(ex);
					base.V.N(dhn, base.c.l(), base.c.B());
					this.G = 5;
				}
				if(this.G == 5) {
					// Devices opened by QueueFile always have i set; a supplied stream is released
					// only when base.V.hE() was true at setup.
					if(current.i) {
						try {
							current.N.Lh();
						}
						catch(System.IO.IOException) {
							/* Ignore */
						}
					}
					uploadQueue.a(0);
					// After the last entry the loop calls xH and waits for xn(), so the finish
					// block below sees the ended state.
					if(uploadQueue.c() == 0) {
						/* clear input */
						xH();
						while(xn() == false) {
							base.V.ee();
						}
					}
					this.G = 0;
				}
				if(this.dhl)
					break;
			}
			bool nonBlocking = this.dhl;
			IKy error = base.c;
			if(xn()) {
				// Clearing uploadQueue makes the next Gl call build a new queue.
				base.l = 0;
				uploadQueue = null;
				if(nonBlocking == true) {
					int code = (error != null) ? error.l() : 0;
					String message = (error != null) ? error.B() : "";
					base.V.W(dhn, code, message, localPath, remoteFile, remoteDirectory);
				}
				base.w();
			}
			if(nonBlocking == false && error != null) {
				throw error;
			}
			return dhn;
		}

		private void QueueDirectory(String pattern, String localDir, String remoteDir) {
			// An empty directory, as from a wildcard with no parent, is read as ".".
			if(localDir.Equals("")) localDir = ".";
			ICJ directory = null;
			try {
				directory = (new ICJ(localDir)).pL();
			}
			catch(System.IO.IOException ex) {
				String message = "Cannot open LocalFile: " + IKy.a(ex);
				base.V.N(dhn, 303, message);
				return;
			}
			String[] names = directory.pu();
			if(names == null)
				return;
			// With recursion on, each subdirectory is queued as a "D" entry, then its contents,
			// then an "E" entry, so a folder "a" holding "x.txt" yields [D a, file a/x.txt, E a].
			// Without recursion, subdirectories are skipped.
			for(int index = 0; index < names.Length; index++) {
				String name = names[index];
				String localEntry = AppendSeparator(localDir, LocalSeparator) + name;
				String remoteEntry = AppendSeparator(remoteDir, '/') + name;
				try {
					ICJ file = new ICJ(localEntry);
					if(file.pA()) {
						if(recursive) {
							IIl entry = new IIl();
							entry.O = localEntry;
							entry.t = remoteEntry;
							entry.H = name;
							entry.c = true;
							uploadQueue.Add(entry);
							QueueDirectory(pattern, localEntry, remoteEntry);
							entry = new IIl();
							entry.O = localEntry;
							entry.t = remoteEntry;
							entry.H = name;
							entry.c = false;
							uploadQueue.Add(entry);
						}
					}
					else if(IKU.S(name, pattern, !(LocalSeparator == '/'))) {
						QueueFile(localEntry, remoteEntry);
					}
				}
				catch(IKy error) {
					// Error 1001 aborts the whole walk; other errors are logged, and the remaining
					// names are still processed.
					if(error.l() == 1001) {
						throw error;
					}
					base.V.N(dhn, error.l(), error.B());
				}
			}
		}

		private void QueueFile(String localFile, String remote) {
			ICJ file = new ICJ(localFile);
			// A file that fails M() is logged as 305 and left out; the rest of the upload
			// continues.
			if(!file.M()) {
				base.V.N(dhn, 305, "Could not open file \"" + localFile + "\".");
				return;
			}
			ICm device = null;
			/* use local file and close it after transfer completes */
			try {
				device = new ICU(localFile);
			}
			catch(System.IO.IOException ex) {
				String message = "Cannot open LocalFile: " + IKy.a(ex);
				base.V.N(dhn, 303, message);
				return;
			}
			IIl entry = new IIl();
			entry.N = device;
			entry.O = localFile;
			entry.t = GetName(remote);
			entry.G = GetParent(remote);
			entry.A = file.S();
			// The device was opened here, so Gl must release it after sending.
			entry.i = true;
			uploadQueue.Add(entry);
		}

		private void SendWarning(String message) {
			IKH packet = new IKH();
			packet.K(1);
			packet.u(message);
			packet.y(IKB.E);
			e(packet.p());
		}

		/* Helper for scp client: Read through incoming packet buffer for response */
		private String ReadResponse(bool noWait) {
			String result = "";
			while(!xn() | noWait) {
				lock(b) {
					base.V.ee();
					if(inputBuffer.f() > 0) {
						int end = -1;
						/* success */
						if(inputBuffer.ww(0) == 0) {
							inputBuffer.u(0, 1);
							break;
						}
						/* warning or fatal error */
						if(inputBuffer.ww(0) == 1 || inputBuffer.ww(0) == 2) {
							end = inputBuffer.Z(IKB.E);
							// end > 0 requires the delimiter to be present; an incomplete warning
							// stays buffered until more bytes arrive.
							if(end > 0) {
								String message = IKD.TB(inputBuffer.c(1, end));
								int code = inputBuffer.ww(0) == 1 ? 1104 : 1103;
								inputBuffer.u(0, end + 1);
								throw new IKy(code, message);
							}
						}
						else {
							end = inputBuffer.Z(IKB.E);
							if(end > 0) {
								result = IKD.TB(inputBuffer.c(0, end));
								inputBuffer.u(0, end + 1);
								break;
							}
						}
					}
				}
				if(noWait) {
					return result;
				}
				// A dropped connection ends the wait with 1001 instead of looping forever.
				if(base.V != null && !base.V.LD()) {
					throw new IKy(1001, "Encountered error while waiting for packet: server disconnected.");
				}
			}
			return result;
		}

		/* Helper for scp upload: consume responses already received */
		private void ConsumeResponses() {
			// Works like ReadResponse but never waits: success bytes and plain lines are dropped,
			// warnings and errors are thrown, and incomplete lines stay buffered.
			if(inputBuffer.f() > 0) {
				int end = -1;
				if(inputBuffer.ww(0) == 0) {
					/* success*/
					inputBuffer.u(0, 1);
					return;
				}
				if(inputBuffer.ww(0) == 1 || inputBuffer.ww(0) == 2) {
					/* warning or fatal error */
					end = inputBuffer.Z(IKB.E);
					if(end > 0) {
						String message = IKD.TB(inputBuffer.c(1, end));
						int code = inputBuffer.ww(0) == 1 ? 1104 : 1103;
						inputBuffer.u(0, end + 1);
						throw new IKy(code, message);
					}
				}
				else {
					end = inputBuffer.Z(IKB.E);
					if(end > 0) {
						inputBuffer.u(0, end + 1);
					}
				}
			}
		}

		private void UpdateFileTime(String path, bool read) {
			// Read mode fills both times from the local file's q() or from the current time, in
			// seconds; with preserveTimes off both become 0.
			if(read) {
				modifiedTime = accessTime = 0;
				if(preserveTimes) {
					if(new ICJ(path).M()) {
						/* modification time of the local file */
						ICJ file = new ICJ(path);
						modifiedTime = (int)(file.q() / 1000);
						accessTime = modifiedTime;
					}
					else {
						/* current time */
						modifiedTime = (int)(new lGn().l() / 1000);
						accessTime = modifiedTime;
					}
				}
				return;
			}

			try {
				if(preserveTimes) {
					// The long multiplier keeps the result from overflowing: 1700000000 seconds is
					// 1700000000000 ms, far beyond int range.
					long time = modifiedTime * 1000L;
					new ICJ(path).f(time);
				}
			}
			catch(System.Exception) {
				// A failure here is only logged as 1105 and never stops the transfer.
				base.V.N(dhn, 1105, "Failed to set the file time.(file:" + path + ")");
			}
		}

		public override void AE(lfS packet) {
			byte[] data = packet.kp();
			if(base.l == 1 && this.receiving == true) {
				try {
					// The write is capped at the bytes the file still needs: fileSize 1000,
					// transferred 900 and a 300-byte packet give a count of 100.
					int count = (int)System.Math.Min(fileSize - transferred, data.Length);
					transferred += count;
					lock(this.b) {
						if(currentOutput != null) {
							currentOutput.Qh(data, 0, count);
						}
					}
					data = IKD.d(data, 0, count);
					int percent = ((fileSize != 0) ? ((int)(((double)transferred / fileSize) * 100.0)) : -1);
					base.V.M(dhn, 1, currentLocalPath, currentFileName, currentRemotePath, transferred, percent, data);
					/* Transfer complete */
					if(transferred >= fileSize) {
						receiving = false;
					}
				}
				catch(System.IO.IOException ex) {
					// A write failure stores 304 and stops receiving, so Z's next pass ends the
					// file and drains.
					String message = "Cannot write LocalFile: " + IKy.a(ex);
					base.V.N(dhn, 304, message);
					base.c = new IKy(304, message);
					receiving = false;
				}
			}
			else if(data.Length != 0) {
				// Bytes outside a file body are queued for the reply readers; empty packets are
				// ignored.
				inputBuffer.y(data);
				return;
			}
		}

		private string FormatTime(int seconds) {
			return (new lGn(seconds * 1000L).B("MM/dd/yyyy HH:mm:ss"));
		}

		/// <summary>
		/// "/home/u" with parts [a, b] and '/' gives "/home/u/a/b/"; the result always ends with a
		/// separator when at least one part is present.
		/// </summary>
		private static string BuildPath(String path, ICC parts, char separator) {
			path = AppendSeparator(path, separator);
			for(int index = 0; index < parts.c(); index++) {
				path = path + (String)parts.x(index) + separator;
			}
			return path;
		}

		private static String AppendSeparator(String path, char separator) {
			if(IKD.Tf(path)) {
				return "";
			}
			char last = path[path.Length - 1];
			// A path already ending in either separator is left as is, so "C:\dl\" stays the same
			// while "C:\dl" gains the given separator.
			if(last == LocalSeparator || last == '/') {
				return path;
			}
			return path + separator;
		}

		private static String QuotePath(String path) {
			if(IKD.Tf(path)) {
				return path;
			}
			// A path already enclosed in quotes is kept, and so is one with no space or backslash;
			// "my docs/a.txt" becomes "\"my docs/a.txt\"".
			if(path[0] == '"' && path[path.Length - 1] == '"') {
				return path;
			}
			if(path.IndexOf(' ') < 0 && path.IndexOf('\\') < 0) {

				return path;
			}

			return "\"" + path + "\"";
		}

		private static bool IsPlainName(String name) {
			// Rejects ".", ".." and any name holding '/', '\\' or LocalSeparator, so each accepted
			// header adds exactly one level below the current directory.
			if(name == null || name.Length == 0 || name == "." || name == "..") {
				return false;
			}
			return name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(LocalSeparator) < 0;
		}

		private static bool HasWildcard(String path) {
			for(int index = 0; index < path.Length; index++) {
				char current = path[index];
				// '<' counts as a wildcard along with '?' and '*'.
				if(current == '?' || current == '*' || current == '<') {
					return true;
				}
			}
			return false;
		}

		private static int LastSeparatorIndex(String path) {
			// Either separator counts, and the later one wins: "a/b\c" gives 3; -1 means no
			// separator.
			int backslash = path.LastIndexOf('\\');
			int slash = path.LastIndexOf('/');
			if(backslash > slash) slash = backslash;
			return slash;
		}

		private static String GetParent(String path) {
			int index = LastSeparatorIndex(path);
			// "/file" gives "/", "file" gives "", "C:\file" gives "C:\" because the colon check
			// keeps the separator after a drive, and "/a/b" gives "/a".
			if(index == 0) return IKD.V(path, 0, 1); /* root */
			if(index == -1) return ""; /* no separator */
			if(index > 1 && path[index - 1] == ':') return IKD.V(path, 0, index + 1);
			return IKD.V(path, 0, index);
		}

		private static String GetName(String path) {
			int index = LastSeparatorIndex(path);
			/* no separator: entry has no path */
			if(index == -1) {
				return path;
			}
			// "/a/b.txt" gives "b.txt"; a path ending in a separator gives an empty name.
			return IKD.gp(path, index + 1);
		}

		/// <summary>
		/// One zero byte, shared by every instance.
		/// </summary>
		private static byte[] Ack = new byte[1];
		private static char LocalSeparator = ICJ.pM();

	}
}
