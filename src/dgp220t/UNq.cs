/*
 * Parses line-based configuration text one character at a time and reports it through
 * IConfigParserEvents. [name] opens a section, key = value sets a pair, a value of { opens an
 * unnamed nested section that } closes, and # starts a comment. Bytes go to reader, which is built
 * with this object, and v passes each character of a range to Q. Q moves through twelve numbered
 * states and collects text in buffer. Before the first section, a leading include or includedir
 * word parses other files with a fresh UNq that shares the callback and the include path list. At
 * the end of input, U flushes a pending value and closes the last open section.
 */
using System;

namespace dgp220t {
	internal sealed class UNq : Nb {
		/// <summary>
		/// States: 0 line start before any section, 1 section name, 2 inside a section, 3 key, 4
		/// waiting for =, 5 value, 6 and 7 comments returning to 0 and 2, 8 command word, 9 include
		/// file name, 10 include folder, 11 skipping an unknown command line.
		/// </summary>
		private int state;
		private IConfigParserEvents callback;
		private bA reader;
		private TextBuffer buffer;
		/// <summary>
		/// Stays -1 until the first [name] is read. After that, each new [name] and the end of
		/// input first send EndSection for the section before.
		/// </summary>
		private int entityCount;
		/// <summary>
		/// The list is created on the first k call, and a nested include parser shares this same
		/// list object.
		/// </summary>
		private ItemList<string> includePaths;
		private bool escapedBrace = false;
		/// <summary>
		/// tagName holds the last key reported and is quoted when a key is not followed by =.
		/// </summary>
		private String tagName = "";

		public UNq(IConfigParserEvents _cb) {
			callback = _cb;
			reader = new bA(1024, this);
			state = 0;
			entityCount = -1;
			buffer = new TextBuffer(100);
		}

		public void k(String _includeFilePath) {
			if (includePaths == null) {
				includePaths = new ItemList<string>();
			}
			includePaths.Add(_includeFilePath);
		}

		/**
		 * Parse a given file; its folder is added to the include paths.
		 */
		public void I(String _fileName) {
			eLL file = new eLL(_fileName);
			// Throws unless eLL reports both T() and QQ() for the given name.
			if (!(file.T() && file.QQ())) {
				throw new Exception("Unable to open the file '" + _fileName + "'");
			}
			file = new eLL(_fileName).g();
			// The file's folder joins the include paths, so a bare include name can be found in
			// that folder.
			String folder = file.U();
			if (folder != null && folder.Length > 0) {
				k(folder);
			}
			A(_fileName);
		}

		public void U(eRb _input) {
			byte[] buff = new byte[1024];
			int len = -1;
			while ((len = _input.s(buff)) > -1)
			    reader.O(buff, 0, len);
			// Input that ends inside a value with no line break still delivers the value: "k=v" at
			// the very end gives SetValue("v"), followed by EndSection if any section was opened.
			if (buffer.s() > 0 && state == 5) {
				callBackOnFieldDef(buffer.ToString());
				buffer.n(0);
				state = 2;
			}
			if (entityCount > -1) {
				callBackOnFieldEnd();
			}
		}

		public void A(String _fileName) {
			epG input = new epG(_fileName);
			try {
				U(input);
			} finally {
				// input.vv() runs even when parsing throws.
				input.vv();
			}
		}

		public void Q(char _theCharacter) {
			switch (state) {
				case 0:
					if (isSpaceCharacter(_theCharacter)) {
						break;
					}

					if ('[' == _theCharacter) {
						state = 1;
					} else if ('#' == _theCharacter) {
						state = 6;
					} else {
						buffer.Append(_theCharacter);
						state = 8;
					}

					break;
				case 1:
					if (']' == _theCharacter) {
						// A closing ] first ends the previous section, except for the first one.
						// Everything collected since [, spaces included, becomes the section name.
						if (entityCount > -1) {
							callBackOnFieldEnd();
						}
						entityCount++;
						callBackOnEntityBegin(buffer.ToString());
						buffer.n(0);
						state = 2;
					} else {
						buffer.Append(_theCharacter);
					}
					break;
				case 2:
					if (isSpaceCharacter(_theCharacter)) {
						break;
					} else if ('#' == _theCharacter && buffer.s() == 0) {
						state = 7;
					} else if ('[' == _theCharacter) {
						state = 1;
					} else if ('}' == _theCharacter) {
						callBackOnFieldEnd();
						state = 2;
					} else {
						buffer.Append(_theCharacter);
						state = 3;
					}
					break;
				case 3:
					// A key ends at = or at a space or tab; a line break inside a key throws.
					if (isEndChar(_theCharacter)) {
						throw new Exception("Invalid format. It expects no EOL in tag name.");
					}
					if ('=' == _theCharacter) {
						callBackOnFieldName(buffer.ToString());
						buffer.n(0);
						state = 5;
					} else if (isSpaceOrTabChar(_theCharacter)) {
						callBackOnFieldName(buffer.ToString());
						buffer.n(0);
						state = 4;
					} else {
						buffer.Append(_theCharacter);
					}
					break;
				case 4:
					if (isSpaceOrTabChar(_theCharacter)) {
						break;
					} else if ('=' == _theCharacter) {
						state = 5;
					} else {
						throw new Exception(
							"Invalid format. It expects a '=' but found '" + _theCharacter + "'. Tag is: " + tagName);
					}
					break;
				case 5:
					// Leading spaces and tabs are skipped until the value has its first character.
					if (isSpaceOrTabChar(_theCharacter) && 0 == buffer.s()) {
						break;
					} else {
						// A { right after % is kept as text. For "a = x%{y}", the % sets
						// escapedBrace, the } is kept as well, and the line break yields
						// SetValue("x%{y}").
						if ('{' == _theCharacter) {
							if (buffer.s() > 0) {
								char last = buffer.CharAt(buffer.s() - 1);
								if ('%' == last) {
									escapedBrace = true;
									buffer.Append(_theCharacter);
									break;
								}
							}
							// Any other { opens an unnamed section, reported with a null name.
							callBackOnEntityBegin((String) null);
							state = 2;
						} else if ('}' == _theCharacter) {
							if (escapedBrace) {
								buffer.Append(_theCharacter);
								escapedBrace = false;
							} else {
								callBackOnFieldEnd();
								state = 2;
							}
						} else if (isEndChar(_theCharacter)) {
							callBackOnFieldDef(buffer.ToString());
							buffer.n(0);
							state = 2;
						} else {
							buffer.Append(_theCharacter);
						}
					}
					break;
				case 6:
					if (isEndChar(_theCharacter)) {
						state = 0;
					}
					break;
				case 7:
					if (isEndChar(_theCharacter)) {
						state = 2;
					}
					break;
				case 8:
					// A space or tab ends the command word, and the word decides between
					// includedir, include and an unknown command.
					if (isSpaceOrTabChar(_theCharacter)) {
						String command = buffer.ToString();
						buffer.n(0);
						if (SubstringUtil.A(command, "includedir")) {
							state = 10;
						} else if (SubstringUtil.A(command, "include")) {
							state = 9;
						} else {
							// Any other word skips to the end of the line and then continues in
							// state 2, as if inside a section.
							state = 11;
						}
					} else {
						if (isEndChar(_theCharacter)) {
							throw new Exception("Invalid 'include' command. It expects a filename.");
						}
						buffer.Append(_theCharacter);
					}
					break;
				case 9:
					if (isEndChar(_theCharacter)) {
						String fileName = buffer.ToString();
						buffer.n(0);
						// The rest of the line after the first space, further spaces included, is
						// taken as the file name.
						includeFile(fileName);
						state = 0;
					} else {
						buffer.Append(_theCharacter);
					}
					break;
				case 10:
					if (isEndChar(_theCharacter)) {
						String dir = buffer.ToString();
						buffer.n(0);
						includeDir(dir);
						state = 0;
					} else {
						buffer.Append(_theCharacter);
					}
					break;
				case 11:
					if (isEndChar(_theCharacter)) {
						state = 2;
					}
					break;
			}
		}

		public void v(char[] arr, int _pos, int _end) {
			if (arr != null) {
				for (int i = _pos; i < _end; i++) {
					Q(arr[i]);
				}
			}
		}

		private void callBackOnEntityBegin(String entityName) {
			if (callback != null) {
				callback.BeginSection(entityName);
			}
		}

		private void callBackOnFieldEnd() {
			if (callback != null) {
				callback.EndSection();
			}
		}

		private void callBackOnFieldName(String fieldName) {
			if (callback != null) {
				callback.SetKey(fieldName);
				tagName = fieldName;
			}
		}

		private void callBackOnFieldDef(String value) {
			if (callback != null) {
				callback.SetValue(value);
			}
		}

		/**
		 * Parse the included file, looking it up in the include paths
		 * when it is given without a folder.
		 */
		private void includeFile(String filename) {
			eLL file = new eLL(filename);
			String name = file.Q();
			String folder = file.U();
			// When StringUtil.pv holds for the folder part, the name is joined to each include
			// path in order, and the first candidate for which T() holds is used.
			if (StringUtil.pv(folder)) {
				if (includePaths != null) {
					for (int j = 0; j < includePaths.Mx(); j++) {
						eLL candidate = new eLL(StringUtil.Q(includePaths.lb(j), name));
						if (candidate.T()) {
							file = candidate;
							break;
						}
					}
				}
			}

			// A file that still fails T() is skipped without an error. An included file is parsed
			// by a separate UNq, so its sections are closed at its own end, and this parser
			// returns to state 0 even if that parse throws.
			if (file.T()) {
				try {
					getIncludeParser().A(file.H());
				} finally {
					state = 0;
				}
			}
		}

		private void includeDir(String _dir) {
			eLL dir = new eLL(_dir);
			// Each name that dir.QJ() gives is passed to includeFile in the given order; a folder
			// failing T() or QU() is ignored.
			if (dir.T() && dir.QU()) {
				String[] files = dir.QJ();
				if (files != null) {
					for (int i = 0; i < files.Length; i++) {
						includeFile(files[i]);
					}
				}
			}
		}

		private UNq getIncludeParser() {
			UNq parser = new UNq(callback);
			// The nested parser shares the same list object but starts from its own state 0 and
			// entityCount -1.
			parser.includePaths = includePaths;
			return parser;
		}

		/// <summary>
		/// Only \r and \n count as line ends, so in "\r\n" the \r ends a value and the \n is then
		/// skipped as white space in state 2.
		/// </summary>
		private static bool isSpaceCharacter(char _theCharacter) {
			return isSpaceOrTabChar(_theCharacter) || isEndChar(_theCharacter);
		}
		private static bool isSpaceOrTabChar(char _theCharacter) {
			return _theCharacter == ' ' || _theCharacter == '\t';
		}
		private static bool isEndChar(char _theCharacter) {
			return _theCharacter == '\r' || _theCharacter == '\n';
		}
	}
}
