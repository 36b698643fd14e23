/*
 * Abstract base for extracting entries from an archive. It keeps the entry list m_entries, a mask
 * of excluded attribute bits in m_iLocalOptions, a '|'-separated skip list in m_skipFiles and a
 * base output directory. u and je both run K, which calls kP when R is not 1, then kQ, marks which
 * entries are selected and sums their Z() into dkp. K then calls jt to pass each selected entry to
 * the subclass's RO, and ends with kO. The pattern helpers r, p, N, S and jo decide whether a name
 * matches listed names, folder prefixes or wildcards, folding case when IIU.G is false.
 */
using System;
using System.Globalization;

namespace rxo220k
{
	internal abstract class IIo:IIU
	{
		protected internal int m_iLocalOptions;
		private bool m_extractFilesOnly;
		protected internal bool m_bSkipDirs;
		
		protected internal abstract void  RO(int i);
		
		public abstract void  km();
		
		public abstract void  kP();
		
		protected internal abstract void  kQ();
		
		protected internal abstract void  kO();
		
		
		protected internal string m_baseDirForFiles = "";
		
		protected internal ICC m_entries = new ICC();
		
		protected internal bool[] m_wasSkipped = new bool[0];
		
		protected internal string m_skipFiles = "";
		
		public IIo(object userComponent):base(userComponent)
		{
			base.s = true;
			m_bSkipDirs = true;
		}
		
		/// <summary>
		/// Before handing on to base.c and base.RQ, UnlockSource sets J(-1L) and u(-1L) on every
		/// entry. An IOException goes to S.
		/// </summary>
		public override void  RQ(string abortCheck)
		{
			if (B())
				l(125, "Component is busy.");

			try
			{
				UnlockSource();
				
				base.c();
				base.RQ(abortCheck);
			}
			catch (System.IO.IOException ioe)
			{
				S(ioe);
			}
		}
		
		protected internal void UnlockSource()
		{
			for (int i = 0; i < m_entries.c(); i++)
			{
				((IWR) m_entries.i(i)).J(- 1L);
				((IWR) m_entries.i(i)).u(- 1L);
			}
		}
		
		public void  t(string skipFiles)
		{
			if (B())
				l(125, "Component is busy.");
			
			m_skipFiles = skipFiles;
		}
		
		private void  SetLocalOptions(int i)
		{
			if (B())
				l(125, "Component is busy.");
			
			m_iLocalOptions = i;
		}
		
		/// <summary>
		/// Tries IaU.u on strOpts first. If that throws, the letters are matched case-insensitively
		/// to the bits H 0x0002, S 0x0004, A 0x0020 and R 0x0001, which are the FileAttributes
		/// Hidden, System, Archive and ReadOnly values. Example: "rh" gives 0x0003.
		/// </summary>
		private void  SetExcludedAttributes(string strOpts)
		{
			int opts;
			
			try
			{
				int iOpts = IaU.u(strOpts);
				SetLocalOptions(iOpts);
			}
			catch (System.Exception ignore)
			{
				opts = 0;
				strOpts = strOpts.ToUpper(CultureInfo.InvariantCulture);
				if (strOpts.IndexOf('H', 0) != - 1)
					opts |= 0x0002;
				if (strOpts.IndexOf('S') != - 1)
					opts |= 0x0004;
				if (strOpts.IndexOf('A') != - 1)
					opts |= 0x0020;
				if (strOpts.IndexOf('R') != - 1)
					opts |= 0x0001;
				SetLocalOptions(opts);
			}
		}
		
		/// <summary>
		/// Reverse of SetExcludedAttributes for the four letter bits, always in H, S, A, R order;
		/// other bits are not shown. Example: 0x0023 gives "HAR".
		/// </summary>
		public string w()
		{
			string strOpts;
			
			strOpts = "";
			
			if ((m_iLocalOptions & 0x0002) == 0x0002)
				strOpts += "H";
			if ((m_iLocalOptions & 0x0004) == 0x0004)
				strOpts += "S";
			if ((m_iLocalOptions & 0x0020) == 0x0020)
				strOpts += "A";
			if ((m_iLocalOptions & 0x0001) == 0x0001)
				strOpts += "R";
			return strOpts;
		}
		
		public bool t()
		{
			return m_extractFilesOnly;
		}
		
		public void  y(bool ExtractFilesOnly)
		{
			m_extractFilesOnly = ExtractFilesOnly;
		}
		
		public void  g(bool fRecurse)
		{
			base.s = fRecurse;
		}
		
		public void  d(bool tfSkipDirs)
		{
			if (B())
				l(125, "Component is busy.");
			
			m_bSkipDirs = tfSkipDirs;
		}
		
		public bool o()
		{
			return m_bSkipDirs;
		}
		
		/// <summary>
		/// Stores J of the path and appends IIU.dkk unless the given path is empty or already ends
		/// in '/' or '\'. The check uses the argument, not the result of J.
		/// </summary>
		public virtual void  H(string baseDirForFiles)
		{
			m_baseDirForFiles = J(baseDirForFiles);
			
			if (!baseDirForFiles.Equals("") && !jg(baseDirForFiles))
			{
				m_baseDirForFiles += IIU.dkk;
			}
		}
		
		/// <summary>
		/// Handles three named settings. When args.e() is true the current value is returned as
		/// text; otherwise the value is set and an empty string is returned. Other names go to the
		/// base.
		/// </summary>
		protected internal override string Iv(IKQ args)
		{
			if (args.S("excludedattributes"))
			{
				if (args.e())
					return w() ?? "";
				else
				{
					SetExcludedAttributes(args.q());
					return "";
				}
			}
			else if (args.S("GuiAvailable"))
			{
				if (args.e())
					return hj().ToString() ?? "";
				else
				{
					jX(args.a());
					return "";
				}
			}
			else if (args.S("ExtractFilesOnly"))
			{
				if (args.e())
					return t().ToString() ?? "";
				else
				{
					y(args.a());
					return "";
				}
			}
			else
				return base.Iv(args);
		}
		
		/// <summary>
		/// With a non-empty name and dke set, the name is prefixed with the base directory and
		/// passed to f. If a directory already exists there, an archive name ending in '/' returns
		/// true (calling f on it with tfLastModTime when E is set); any other archive name throws
		/// IKy 112. All other cases go to J with a last argument of false, and an IOException goes
		/// to S and gives false.
		/// </summary>
		protected internal bool o(string entryFilename, string zipfilename, ICm streamToExtract, long tfLastModTime, int options)
		{
			if (!entryFilename.Equals("") && dke)
			{
				entryFilename = m_baseDirForFiles + entryFilename;
				f(entryFilename);
				
				if (jy(entryFilename))
				{
					if (!zipfilename.EndsWith("/", System.StringComparison.Ordinal))
					{
						throw new IKy(112, "Can't write file " + entryFilename + ": a directory of that name already exists.");
					}
					if (base.E)
						(new ICJ(entryFilename)).f(tfLastModTime);

					return true;
				}
			}
			
			try
			{
				return (J(entryFilename, zipfilename, streamToExtract, tfLastModTime, options, false));
			}
			catch (System.IO.IOException ex)
			{
				S(ex);
			}
			return false;
		}
		
		/// <summary>
		/// Returns true for an entry to leave out: its attribute bits overlap m_iLocalOptions, its
		/// name resolves to the same path as v, or it matches m_skipFiles with substitution on.
		/// Callers store the negation in m_wasSkipped.
		/// </summary>
		protected internal bool w(int i)
		{
			
			// Ignore any entry with an empty filename.  Don't even
			// count it.
			if (((IWR) m_entries.i(i)).M().Equals(""))
			{
				return false;
			}
			
			if ((m_iLocalOptions & ((IWR) m_entries.i(i)).c()) != 0)
			{
				return true;
			}
			
			if (!v.Equals(""))
			{
				string entryFilename;
				entryFilename = (new ICJ(((IWR) m_entries.i(i)).M())).K();
				
				string baseObjectFilename;
				baseObjectFilename = (new ICJ(v)).K();
				
				if (entryFilename.Equals(baseObjectFilename))
				{
					return true;
				}
			}
			
			return r(((IWR) m_entries.i(i)).M(), m_skipFiles, true);
		}
		
		/// <summary>
		/// Returns true when the entry's input cannot be used: an empty filename, or a file that
		/// fails to open for reading, which is reported with code 111. Entries with ja() data
		/// return false but need a non-empty H(), else IKy 124 is thrown; directories also return
		/// false. The file is opened and closed at once just to test that it can be read.
		/// </summary>
		protected internal bool H(string inputFilename, int entryIndex)
		{
			if (((IWR) m_entries.i(entryIndex)).ja() != null)
			{
				if (((IWR) m_entries.i(entryIndex)).H().Length == 0)
					throw new IKy(124, "Must specify a compressed name when using the InputStream functionality.");

				return false;
			}

			if (inputFilename.Equals(""))
				return true;

			if ((new ICJ(inputFilename)).pA())
				return false;
			
			try
			{
				if (dkh)
				{
					System.IO.Stream inputStrm = new System.IO.FileStream(inputFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
					
					inputStrm.Close();
				}
				else
				{
					ICm inputStrm = new ICU(inputFilename);
					inputStrm.Lh();
				}
				return false;
			}
			catch (System.IO.IOException openEx)
			{
				c("Could not open file for read.", 111, entryIndex, inputFilename);
				return true;
			}
		}
		
		/// <summary>
		/// m_wasSkipped grows when it is too short but is never shrunk, so only its first
		/// m_entries.c() slots are meaningful. Entries with an empty H() get M set from g(M()). dkp
		/// sums ja().d.Length for stream entries and Z() for the others, over the entries w does
		/// not exclude. Always returns true.
		/// </summary>
		protected internal bool c()
		{
			if (B())
				l(125, "Component is busy.");
			
			base.c();
			dko = 0;
			dkp = 0;
			
			if (m_wasSkipped.Length < m_entries.c())
				m_wasSkipped = new bool[m_entries.c()];
			
			for (int i = 0; i < m_entries.c(); i++)
			{
				if (((IWR) m_entries.i(i)).H().Equals(""))
				{
					((IWR) m_entries.i(i)).M(g(((IWR) m_entries.i(i)).M()));
				}
				
				bool wasSkipped;
				wasSkipped = w(i);
				m_wasSkipped[i] = !wasSkipped;
				if (!wasSkipped)
				{
					if (((IWR) m_entries.i(i)).ja() != null)
					{
						dkp += ((IWR) m_entries.i(i)).ja().d.Length;
					}
					else
					{
						dkp += ((IWR) m_entries.i(i)).Z();
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns false when base.Rz does; otherwise returns the result of c().
		/// </summary>
		protected internal override bool Rz()
		{
			if (B())
				l(125, "Component is busy.");
			
			base.c();
			
			if (!base.Rz())
				return false;
			
			return c();
		}
		
		
		private void  jt(bool treatAsFilenamePatterns)
		{
			
			R = 3;

			for (int i = 0; i < m_entries.c(); i++)
			{
				if (I)
					break;
				
				bool[] skipThis = new bool[]{treatAsFilenamePatterns?!m_wasSkipped[i]:false};
				f(i, skipThis);
				if (!skipThis[0] && ((((IWR) m_entries.i(i)).c() & m_iLocalOptions) == 0))
				{
					RX(i);
					
					try
					{
						if (t())
						{
							((IWR) m_entries.i(i)).g(g(((IWR) m_entries.i(i)).M()));
						}
						RO(i);
					}
					catch (IKy ex)
					{
						R = 1;
						c(ex.B(), ex.l(), i, ((IWR) m_entries.i(i)).M());
						R = 3;
					}
					
					M(i);
				}
			}
			
			R = 1;
		}
		
		
		
		protected internal virtual void  RX(int localIndex)
		{
		}
		
		/// <summary>
		/// Drives one extraction run. A failure anywhere clears m_entries, calls base.c() and goes
		/// to S, so the entry list must be rebuilt afterwards.
		/// </summary>
		private void  K(bool treatAsFilenamePatterns, string filenameOrPatterns)
		{
			try
			{
				I = false;
				
				if (B())
					l(125, "Component is busy.");
				
				if (R != 1)
				{
					kP();
				}
				
				kQ();
				
				dko = 0;
				dkp = 0;
				
				// Here m_wasSkipped[i] is true for entries to extract: H() matches
				// filenameOrPatterns and does not match m_skipFiles, both without substitution.
				// Only those entries add Z() to dkp; without patterns every entry adds.
				if (treatAsFilenamePatterns)
				{
					if (m_wasSkipped.Length < m_entries.c())
						m_wasSkipped = new bool[m_entries.c()];
					
					for (int i = 0; i < m_entries.c(); i++)
					{
						m_wasSkipped[i] = r(((IWR) m_entries.i(i)).H(), filenameOrPatterns, false) && (!r(((IWR) m_entries.i(i)).H(), m_skipFiles, false));
						if (m_wasSkipped[i])
							dkp += ((IWR) m_entries.i(i)).Z();
					}
				}
				else
				{
					for (int i = 0; i < m_entries.c(); i++)
						dkp += ((IWR) m_entries.i(i)).Z();
				}
				
				jt(treatAsFilenamePatterns);
				
				kO();
			}
			catch (System.Exception ex)
			{
				m_entries.Clear();
				base.c();
				S(ex);
			}
		}
		
		public virtual void  u()
		{
			K(false, "");
		}
		
		public virtual void  je(string filenamePatterns)
		{
			K(true, filenamePatterns);
		}
		
		protected internal virtual void  kX()
		{
			m_entries.Add(new IWR());
		}
		
		/// <summary>
		/// Restores defaults: calls RQ with an empty string, empties the entry list, and resets the
		/// options set through t, H, g and d to the values the constructor and field initialisers
		/// give.
		/// </summary>
		public virtual void  kY()
		{
			RQ("");
			m_entries.Clear();
			SetLocalOptions(0);

			base.e(false);
			base.w(false);
			
			t("");
			H("");
			g(true);
			d(true);
			
			y("");
			
			I = false;
		}
		public override void  jO(bool bVerbose)
		{
			kY();
			base.jO(bVerbose);
		}
		
		/// <summary>
		/// Returns true on the first trimmed, non-empty pattern that matches. A pattern matches
		/// exactly through p, or as a folder pattern ending in a separator that matches the start
		/// of the name or the name plus a separator, or by the last-part rules below. When
		/// doSubstitution is set, the pattern and the name are each rebuilt from the K() of their
		/// r() part plus their g() part, and an IOException there skips that pattern.
		/// </summary>
		protected internal bool r(string entryName, string patterns, bool doSubstitution)
		{
			ICD dirMatch = new ICD(patterns, "|");
			while (dirMatch.N())
			{
				string pattern = dirMatch.H().Trim();
				if (pattern.Length != 0)
				{
					
					if (doSubstitution)
					{
						if (!r(pattern).Equals(""))
						{
							try
							{
								string thePath = (new ICJ(r(pattern))).K();
								if (!jg(thePath))
								{
									thePath += IIU.dkk;
								}
								pattern = thePath + g(pattern);
							}
							catch (System.IO.IOException e1)
							{
								continue;
							}
						}
						
						//  Substitute properties for the string in the entry too.
						if (!r(entryName).Equals(""))
						{
							try
							{
								string thePath = (new ICJ(r(entryName))).K();
								if (!jg(thePath))
								{
									thePath += IIU.dkk;
								}
								entryName = thePath + g(entryName);
							}
							catch (System.IO.IOException e2)
							{
								continue;
							}
						}
					}
					
					if (p(entryName, pattern))
					{
						return true;
					}
					
					if (jg(pattern))
					{
						// Example: the pattern "docs/" and the entry "docs/a.txt" compare "docs/"
						// with "docs/" and match.
						if (pattern.Length <= entryName.Length)
						{
							//  the pattern could be a folder name, so check if the substring matches
							//  if it does then we'll return that it's a match and the application will skip it.
							if (p(IKD.V(entryName, 0, pattern.Length), pattern))
							{
								return true;
							}
						}
						else
						{
							if (!jg(entryName))
							{
								//  See if the pattern + a '/' or a '\' will match entryName
								//  for directory entries that don't come with a file separator
								//  e.g. c:/mydir  and c:/mydirother
								//  this would be considered a match with the pattern c:/mydir/
								//  so we're checking c:/mydir/ with c:/mydir and c:/mydir\
								if (p(entryName + "\\", pattern) || p(entryName + "/", pattern))
								{
									return true;
								}
							}
						}
					}
					
					//  See if it matches without the directory path in the pattern
					string fileOnlyPattern = g(pattern);
					// When the pattern is more than its g part, the r parts must match (or, with
					// m_bSkipDirs, the entry's r part must start with a wildcard pattern's r
					// part), and the entry's g part must then match fileOnlyPattern as a wildcard.
					// A pattern equal to its g part matches only when it has wildcards.
					if (!fileOnlyPattern.Equals(pattern))
					{
						if (p(r(pattern), r(entryName)) || (m_bSkipDirs && N(r(entryName), r(pattern)) && jo(pattern)))
						{
							string directoryOnly = g(entryName);
							if (directoryOnly.Length > 0 && S(directoryOnly, fileOnlyPattern))
							{
								return true;
							}
						}
					}
					else if (jo(pattern) && S(g(entryName), pattern))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Tests equality after turning IIU.dkk into '/' and, when IIU.G is false, upper-casing
		/// with the invariant culture. Example with IIU.G false: "A/b" and "a/B" are equal.
		/// </summary>
		protected internal bool p(string s1, string s2)
		{
			s1 = s1.Replace(IIU.dkk, '/');
			s2 = s2.Replace(IIU.dkk, '/');
			if (!IIU.G)
			{
				s1 = s1.ToUpper(CultureInfo.InvariantCulture);
				s2 = s2.ToUpper(CultureInfo.InvariantCulture);
			}
			
			return s1.Equals(s2);
		}
		/// <summary>
		/// Ordinal prefix test with the same case rule as p, but separators are not normalised.
		/// </summary>
		protected internal bool N(string fnToSearchIn, string fnToLookFor)
		{
			if (!IIU.G)
			{
				fnToSearchIn = fnToSearchIn.ToUpper(CultureInfo.InvariantCulture);
				fnToLookFor = fnToLookFor.ToUpper(CultureInfo.InvariantCulture);
			}
			
			return fnToSearchIn.StartsWith(fnToLookFor, System.StringComparison.Ordinal);
		}
		/// <summary>
		/// Folds case like p, then defers to IKU.a with the second argument as the pattern.
		/// </summary>
		protected internal bool S(string fnToSearchIn, string fnWildcardPattern)
		{
			if (!IIU.G)
			{
				fnToSearchIn = fnToSearchIn.ToUpper(CultureInfo.InvariantCulture);
				fnWildcardPattern = fnWildcardPattern.ToUpper(CultureInfo.InvariantCulture);
			}
			
			return IKU.a(fnToSearchIn, fnWildcardPattern);
		}
		
		/// <summary>
		/// True for '?' or '*' anywhere, or for '[' not preceded by a backslash. Example: [ab].txt
		/// gives true and a\[1] gives false.
		/// </summary>
		protected internal bool jo(string filepath)
		{
			
			int i;
			for (i = 0; i < filepath.Length; i++)
			{
				char c = filepath[i];
				if (c == '?' || c == '*')
				{
					return true;
				}
				else if (c == '[' && (i == 0 || filepath[i - 1] != '\\'))
				{
					return true;
				}
			}
			return false;
		}
		
		protected internal bool jy(string pathname)
		{
			ICJ t = new ICJ(pathname);
			return t.pA();
		}
		
		/// <summary>
		/// True only for a non-empty path ending in '/' or '\'.
		/// </summary>
		protected internal bool jg(string pathname)
		{
			if (pathname.Length == 0)
				return false;
			
			char c = pathname[pathname.Length - 1];
			return c == '/' || c == '\\';
		}

		protected internal override bool kG()
		{
			return true;
		}
		
		protected internal static int s = 256;
	}
}
