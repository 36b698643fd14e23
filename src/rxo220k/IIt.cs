/*
 * Extracts BZip2 data, one decompressed output per call to J, from either a supplied ICm stream
 * (dkf) or the archive file named by v. OpenInputStream creates the IIP decoder lazily, e reads
 * the signature once per stream, and ExtractEntry starts each section with H(false), writes it
 * under the name from GetOutputFilename and counts sections in iter. After each J, R becomes 0
 * while the decoder still reports input; otherwise R becomes 1 and the decoder is closed.
 */
using System;
namespace rxo220k
{
	
	internal sealed class IIt:IIU, IaJ
	{
		private int iter;
		private bool readInProgress;
		private bool _mergeData;
		private IIP InternalInputStream;
		
		private int _blockSize = 9;
		
		private string m_baseDirForFiles = "";
		private string m_fNameSpec = "";
		private byte[] m_pwBytes = IKC.S;
		
		/// <summary>
		/// Keeps thisObj as dkj only when it is an IaI.
		/// </summary>
		public IIt(object thisObj, object userComponent):base(userComponent)
		{
			if (thisObj is IaI)
				dkj = (IaI) thisObj;
		}
		
		/// <summary>
		/// Named settings: reads return the current value as text and writes set it. BlockSize
		/// reads and writes _blockSize, which defaults to 9.
		/// </summary>
		protected internal override string Iv(IKQ pArgs)
		{
			if (pArgs.S("writetoprogressevent"))
			{
				if (pArgs.e())
					return H().ToString() ?? "";
				else
				{
					w(pArgs.a());
					return "";
				}
			}
			else if (pArgs.S("BlockSize"))
			{
				if (pArgs.e())
					return "" + _blockSize;
				else
				{
					_blockSize = pArgs.w();
					return "";
				}
			}
			else if (pArgs.S("MergeExtractedData"))
			{
				if (pArgs.e())
					return _mergeData.ToString() ?? "";
				else
				{
					_mergeData = pArgs.a();
					return "";
				}
			}
			else
				return base.Iv(pArgs);
		}
		
		public void  d(string baseDirForFiles)
		{
			if (R == 2)
				l(125, "Component is busy.");
			
			m_baseDirForFiles = J(baseDirForFiles);
		}
		
		public override void  RQ(string abortCheck)
		{
			base.RQ(abortCheck);
			kC();
		}

		/// <summary>
		/// Closes the decoder and clears the reference even when closing fails, in which case the
		/// failure is rethrown wrapped in IKy. The next OpenInputStream then builds a new decoder.
		/// </summary>
		protected internal override void kC()
		{
			if (InternalInputStream != null)
			{
				try
				{
					InternalInputStream.Lh();
				}
				catch (System.Exception ex)
				{
					throw new IKy(ex);
				}
				finally
				{
					InternalInputStream = null;
				}
			}
		}
		
		/// <summary>
		/// Switching the source stream drops the current decoder, so the next open uses s.
		/// </summary>
		public void  i(ICm s)
		{
			dkf = s;
			kC();
		}
		
		/// <summary>
		/// Reads the signature if needed, extracts one section, then sets R from whether more input
		/// remains.
		/// </summary>
		public void  J()
		{
			if (B())
				l(125, "Component is busy.");
			
			I = false;
			
			e();
			ExtractEntry();
			
			if (g())
				R = 0;
			else
			{
				R = 1;
				if (InternalInputStream != null)
					InternalInputStream.Lh();
			}
		}
		
		
		/// <summary>
		/// Opens the decoder if needed, ignoring any IKy from that, and reports whether it has more
		/// input. Returns false when no decoder could be made.
		/// </summary>
		public bool g()
		{
			try
			{
				OpenInputStream();
			}
			catch (IKy ex)
			{
			}
			if (InternalInputStream == null)
				return false;
			return InternalInputStream.e();
		}

		/// <summary>
		/// Needs dkf or a non-empty v. The signature is read only when no read is in progress and
		/// input remains. On IKy the decoder is closed unless it wraps a caller's dkf stream, then
		/// cleared, and the error is rethrown.
		/// </summary>
		public void  e()
		{
			if (B())
				l(125, "Component is busy.");
			
			if (dkf == null && v.Equals(""))
				l(119, "A valid archive filename must be specified.");
			
			if (!readInProgress)
			{
				try
				{
					OpenInputStream();
					if (g())
						InternalInputStream.u();
					readInProgress = true;
				}
				catch (IKy ioEx)
				{
					if (InternalInputStream != null)
					{
						if (dkf == null)
							InternalInputStream.Lh();
						InternalInputStream = null;
					}
					throw ioEx;
				}
			}
		}
		
		public void  OL(byte[] inFileData, int inSize, int byteLimit)
		{
			r(inFileData, byteLimit, v, dko);
		}

		/// <summary>
		/// m_baseDirForFiles is swapped to the output name for the callbacks and restored in
		/// finally, where R returns to 1 and readInProgress is cleared. A skipped section, or one
		/// that J declines, is still read until the decoder returns -1. Merging applies only from
		/// the second section on.
		/// </summary>
		private void  ExtractEntry()
		{
			if (dkf == null && v.Equals(""))
				l(119, "A valid archive stream or filename must be specified.");

			string saveBaseDir;
			saveBaseDir = m_baseDirForFiles;
		
			string auditFilename = GetOutputFilename();
			m_baseDirForFiles = auditFilename;
			
			try
			{
				dko = 0;
				OpenInputStream();
				dkp = InternalInputStream.i();
				
				if (g())
					InternalInputStream.H(false);
				R = 3;
				
				bool[] wasSkipped = new bool[1];
				string saveBaseDir2 = m_baseDirForFiles;
				
				f(iter, wasSkipped);
				// f may change m_baseDirForFiles, so the output name is recomputed unless IKD.gM
				// holds for the new and saved values.
				if (!IKD.gM(m_baseDirForFiles, saveBaseDir2))
				{
					auditFilename = GetOutputFilename();
				}
				
				bool boolWasSkipped;
				boolWasSkipped = wasSkipped[0];
				
				if (boolWasSkipped)
				{
					DrainInputStream();
				}
				else
				{
					long tfFileTime = ICa.q(System.DateTime.Now.Ticks);
					if (!J(auditFilename, auditFilename,(ICm)InternalInputStream, tfFileTime, 0, iter != 0 && _mergeData))
					{
						DrainInputStream();
					}
				}
				
				//  Don't call the completion callback if the entry was skipped.
				if (!I && !boolWasSkipped)
				{
					M(iter);
					jG(0);
				}

				iter++;
			}
			catch (System.Exception ex)
			{
				try
				{
					if (InternalInputStream != null)
						InternalInputStream.Lh();
					InternalInputStream = null;
				}
				catch (System.Exception ignore)
				{
				}
				
				S(ex);
			}
			finally
			{
				m_baseDirForFiles = saveBaseDir;
				R = 1;
				readInProgress = false;
			}
		}
		
		/// <summary>
		/// Reads and discards bytes until LW returns -1.
		/// </summary>
		private void  DrainInputStream()
		{
			if (InternalInputStream != null)
			{
				do
				{
				}
				while (InternalInputStream.LW() != -1);
			}
		}
		
		/// <summary>
		/// Builds a decoder only when none exists: over dkf with its close flag taken from b, or
		/// over the file v with its size from f.S(). A new decoder resets iter and readInProgress.
		/// An IOException closes any partial decoder and is rethrown as IKy.
		/// </summary>
		private void  OpenInputStream()
		{
			if (InternalInputStream == null)
			{
				try
				{
					if (dkf != null)
					{
						InternalInputStream = new IIP(dkf);
						InternalInputStream.c(b);
					}
					else if (v.Length > 0)
					{
						ICJ f = new ICJ(v);
						InternalInputStream = new IIP(new ICU(v), f.S());
					}
				}
				catch (System.IO.IOException ioEx)
				{
					try
					{
						if (InternalInputStream != null)
						{
							InternalInputStream.Lh();
						}
					}
					catch (System.Exception ignore)
					{
					}
					
					throw new IKy(ioEx);
				}
				
				iter = 0;
				readInProgress = false;
			}
		}
		
		/// <summary>
		/// With m_fNameSpec empty, the result is m_baseDirForFiles as it stands, or "" when both
		/// are empty. Otherwise the name is m_fNameSpec followed by the last part of v (or of
		/// m_baseDirForFiles when its r part is empty), minus a .bz2 ending in any case, with iter
		/// and "_" inserted from the second section on unless merging. Example: if g yields
		/// "data.BZ2" and iter is 2, the name ends in "2_data". An empty result becomes "noname".
		/// </summary>
		private string GetOutputFilename()
		{
			if (m_fNameSpec.Length == 0 && m_baseDirForFiles.Length == 0)
			{
				return "";
			}
			
			//  baseDir will get prepended to the input filename.
			string baseDir = "";
			if (m_fNameSpec.Length > 0)
			{
				f(m_fNameSpec);
				baseDir = m_fNameSpec;
			}

			string s2;
			s2 = r(m_baseDirForFiles);
			if (m_fNameSpec.Length == 0 && m_baseDirForFiles.Length > 0)
				baseDir += m_baseDirForFiles;
			else
			{
				bool hasBaseFilename = s2.Length == 0 && m_baseDirForFiles.Length > 0;

				string fileOnlyLastPart = g(hasBaseFilename ? m_baseDirForFiles : v);

				// Remove the .bz2 extension.
				if (fileOnlyLastPart.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".bz2", System.StringComparison.Ordinal))
				{
					fileOnlyLastPart = IKD.V(fileOnlyLastPart, 0, fileOnlyLastPart.Length - 4);
				}
				
				if (iter > 0 && !hasBaseFilename && !_mergeData)
					baseDir += iter + "_";

				baseDir += fileOnlyLastPart;
			}
			
			if (baseDir.Length == 0)
				baseDir = "noname";
			
			return baseDir;
		}
	}
}
