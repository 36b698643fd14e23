/*
 * Builds an EDI document segment by segment and sends the encoded bytes both to an output stream
 * and to an optional listener. Callers nest the calls: StartInterchange, then GetErrorLevel (which
 * opens a functional group), StartTransaction, AddSegment with element and component writes, and
 * the matching End methods. The level field records the nesting: 0 nothing open, 1 interchange, 2
 * group, 3 transaction. Each segment stays in currentSegment until the next structural call passes
 * it to WritePendingSegment, which validates it, formats it for the active standard and encodes
 * it. Envelope headers are kept so their trailers can be built with the group, transaction and
 * segment counts, and OpenOutput and CloseOutput bracket the stream, opening it only from level 0.
 */
using System;
using System.IO;
using System.Text;

namespace SharePointConnector
{
	internal class EdiDocumentWriter : LoopProcessor
	{
        #region "Private Fields"
        /// <summary>
        /// Chooses what WriteSuffix writes after a segment: 0 nothing, 1 CR, 2 LF, any other value
        /// CR LF. The setter changes it only while level is 0.
        /// </summary>
        private int segmentSuffix;
		/// <summary>
		/// 0 refuses to open an existing output file, and 2 passes true as WritableFile's second
		/// argument. The setter turns any value outside 0..2 into 0.
		/// </summary>
		private int fileWriteMode;
		/// <summary>
		/// Set once the format preamble has been written, so later interchanges to the same output
		/// skip it. SetOutputFile clears it again.
		/// </summary>
		private bool headerWritten;
		/// <summary>
		/// Nesting depth: 0 none, 1 interchange, 2 functional group, 3 transaction. The delimiter
		/// and suffix setters take effect only at 0.
		/// </summary>
		private int level;
		/// <summary>
		/// The level that was in effect when the current transaction started. EndTransaction
		/// restores it, and EndInterchange uses it to decide whether a group is still open under
		/// the transaction.
		/// </summary>
		private int previousLevel;
		/// <summary>
		/// Groups opened in the current interchange. The interchange trailer receives it, or
		/// transactionCount when no group was opened.
		/// </summary>
		private int groupCount;
		/// <summary>
		/// Transactions in the current group (reset when a group opens). The group trailer receives
		/// it.
		/// </summary>
		private int transactionCount;
		/// <summary>
		/// Segments in the current transaction, counting the header and the trailer. The
		/// transaction trailer receives it.
		/// </summary>
		private int segmentCount;
		/// <summary>
		/// Running index stamped on each segment by BeginSegment. Only ResetCounters sets it back
		/// to zero.
		/// </summary>
		private int segmentIndex;
		/// <summary>
		/// Zero-based position of the next element in currentSegment.
		/// </summary>
		private int elementIndex;
		/// <summary>
		/// Starts at -1 because WriteComponent pre-increments it, so the first component lands at
		/// index 0; subComponentIndex works the same way.
		/// </summary>
		private int componentIndex;
		private int subComponentIndex;
		/// <summary>
		/// True between StartElement and EndElement. Only an open element makes EndElement advance
		/// elementIndex.
		/// </summary>
		private bool elementOpen;
		/// <summary>
		/// Stack of the names of open loops, created fresh for each transaction. EndLoop pops the
		/// last name.
		/// </summary>
		private CertificateList loops;
		/// <summary>
		/// Segment being filled that has not been written yet. It is null after each
		/// WritePendingSegment.
		/// </summary>
		private EdiSegment currentSegment;
		/// <summary>
		/// The three headers are kept so their trailers can be built from them, and so
		/// CompleteEnvelopeSegment can recognise them by reference.
		/// </summary>
		private EdiSegment interchangeHeader;
		private EdiSegment groupHeader;
		private EdiSegment transactionHeader;
		/// <summary>
		/// Schema of the open transaction. While it is null, AddSegment builds segments without a
		/// schema.
		/// </summary>
		private TransactionSchema transactionSchema;
		private ByteSource output;
		/// <summary>
		/// When true, CloseOutput closes the stream and drops it; otherwise it only flushes it.
		/// </summary>
		private bool ownsOutput;
		/// <summary>
		/// Receives errors, validation errors and each encoded byte chunk. It may be null, in which
		/// case those calls do nothing.
		/// </summary>
		private IEdiListener listener;
		/// <summary>
		/// Structured writer used for loop markers under standard 6 and handed to
		/// EdifactWriter.FormatSegment. Reset recreates it.
		/// </summary>
		private EdiLogWriter logWriter;
		private bool includeUna;
		private bool transactionOnly;
		/// <summary>
		/// Exposed through GetAllowSpaceDelimiter/SetCheckQualifiers and passed to every segment
		/// format call.
		/// </summary>
		private bool includeEmptyElements;
		private bool expandQualifierValues;
		private string controllingAgency;
		private string encoding;
		private bool crossFieldValidation;
		private bool fieldDatatypeValidation;
		/// <summary>
		/// For an output stream that is already set when the document opens, decides whether
		/// CloseOutput closes it.
		/// </summary>
		private bool closeStreamAfterInterchange;
		/// <summary>
		/// When true and no output file is set, no in-memory builder is created and the bytes reach
		/// only the listener.
		/// </summary>
		private bool noDefaultOutput;
		/// <summary>
		/// Copied from EdifactWriter.Prefix when an interchange starts under standard 6, and used
		/// by StartLoop as the attribute prefix.
		/// </summary>
		private string loopPrefix = "";
		private string outputFile = "";
		/// <summary>
		/// Collects the bytes of each owned in-memory output when CloseOutput closes it. Reset
		/// clears it.
		/// </summary>
		private ByteBuffer outputBuffer = new ByteBuffer();
        #endregion

        /// <summary>
        /// The first argument becomes the listener only if it implements IEdiListener. It is
        /// assigned before Reset so that the EdiLogWriter created there receives it. The defaults
        /// are set after Reset.
        /// </summary>
        public EdiDocumentWriter(object i, object c) : base(c)
		{
			if (i != null && i is IEdiListener)
			{
				listener = (IEdiListener) i;
			}
			Reset();
			encoding = "ascii";
			includeUna = true;
			transactionOnly = false;
			includeEmptyElements = true;
			expandQualifierValues = false;
			controllingAgency = "UN";
			crossFieldValidation = false;
			fieldDatatypeValidation = false;
			closeStreamAfterInterchange = false;
			noDefaultOutput = false;
		}

        /// <summary>
        /// With a true flag, closes all open levels (writing their trailers) and the output. Any
        /// exception raised here is swallowed.
        /// </summary>
        public override void OnFinish(bool iIP)
		{
			try
			{
				if(iIP)
				{
					CloseOutput();
				}
			}
			catch(Exception )
			{
			}
		}

        /// <summary>
        /// GetOutputComments/SetDateSixDigits read and write crossFieldValidation, which makes
        /// WritePendingSegment also run ValidateCrossFields.
        /// </summary>
        public bool GetOutputComments()
		{
			return crossFieldValidation;
		}
		public void SetDateSixDigits(bool i)
		{
			crossFieldValidation = i;
		}
        public bool FieldDatatypeValidationEnabled()
		{
			return fieldDatatypeValidation;
		}
		public void FieldDatatypeValidationEnabled(bool i)
		{
			fieldDatatypeValidation = i;
		}
		
        public int FileWriteMode()
		{
			return fileWriteMode;
		}
		/// <summary>
		/// For example, 5 or -1 both end up as 0.
		/// </summary>
		public void FileWriteMode(int i)
		{
			fileWriteMode = i;
			if (fileWriteMode < 0 || fileWriteMode > 2)
			{
				fileWriteMode = 0;
			}
		}
		public bool TransactionOnly()
		{
			return transactionOnly;
		}
		public void TransactionOnly(bool i)
		{
			transactionOnly = i;
		}
		public bool GetAllowSpaceDelimiter()
		{
			return includeEmptyElements;
		}
		public void SetCheckQualifiers(bool i)
		{
			includeEmptyElements = i;
		}
		public bool ExpandQualifierValues()
		{
			return expandQualifierValues;
		}
		public void ExpandQualifierValues(bool i)
		{
			expandQualifierValues = i;
		}
        public string UNH2ControllingAgency()
		{
			return controllingAgency;
		}
		public void UNH2ControllingAgency(string i)
		{
			controllingAgency = i;
		}
        public string Encoding()
		{
			return encoding;
		}
		public void Encoding(string i)
		{
			encoding = i;
		}
		/// <summary>
		/// Clearing headerWritten makes the next interchange written to the new file start with the
		/// preamble again.
		/// </summary>
		public void SetOutputFile(string i)
		{
			outputFile = i;
			headerWritten = false;
		}
        /// <summary>
        /// Returns segmentSuffix.
        /// </summary>
        public int GetDateSixDigits()
		{
			return segmentSuffix;
		}
		/// <summary>
		/// Ignored once a document is open (level != 0), so the suffix cannot change partway
		/// through.
		/// </summary>
		public void SegmentSuffix(int i)
		{
			if (level == 0)
			{
				segmentSuffix = i;
			}
		}
		public bool IncludeUna()
		{
			return includeUna;
		}
		public void IncludeUna(bool i)
		{
			includeUna = i;
		}
		/// <summary>
		/// Lets a caller mark the preamble as already written so that StartInterchange skips it.
		/// </summary>
		public void SetHeaderWritten(bool i)
		{
			headerWritten = i;
		}
        /// <summary>
        /// Forwards the flag to the format object, cast to X12Writer under standard 2 or
        /// EdifactWriter under standard 6. Other standards ignore it.
        /// </summary>
        public void ApplyTransactionFlag(bool i)
		{
			if (GetEdiStandard() == 2 && base.UNH2ControllingAgency() != null)
			{
				((X12Writer) base.UNH2ControllingAgency()).SetTransactionFlag(i);
			}
			if (GetEdiStandard() == 6 && base.UNH2ControllingAgency() != null)
			{
				((EdifactWriter) base.UNH2ControllingAgency()).SetTransactionFlag(i);
			}
		}
        public bool CloseStreamAfterInterchange()
		{
			return closeStreamAfterInterchange;
		}
		public void CloseStreamAfterInterchange(bool i)
		{
			closeStreamAfterInterchange = i;
		}
        /// <summary>
        /// Sets noDefaultOutput.
        /// </summary>
        public void SetIsaRepetition(bool i)
		{
			noDefaultOutput = i;
		}
        /// <summary>
        /// Calls Reset. This closes any held output and clears the counters along with
        /// segmentSuffix, fileWriteMode, outputFile and the collected bytes.
        /// </summary>
        public void GetJsonPrefix()
		{
			Reset();
		}
		/// <summary>
		/// Closes any levels still open, which writes their trailers and closes the previous
		/// output, then opens the output and begins the interchange header. The header is only
		/// begun: it stays pending until the next structural call, so its fields can still be
		/// written.
		/// </summary>
		public void StartInterchange(string i)
		{
			IEdiFormat k = base.UNH2ControllingAgency();
			CodecException h = null;
            CloseLevels(0);

            if (GetEdiStandard() == 6)
			{
				loopPrefix = ((EdifactWriter) k).Prefix;
			}

            try
			{
				OpenOutput();
					
				// With no segment delimiter, no writer suffix and no format suffix, nothing would
				// separate the segments, so every standard except 2 rejects that setup. For
				// example, segment delimiter 0 with segmentSuffix 1 is accepted.
				if (GetEdiStandard() != 2 && base.IncludeUna().GetSegmentDelimiter() == 0 && segmentSuffix == 0 && k.GetSuffixLength() <= 0)
				{
					throw new CodecException(1010, "Suffix is required when segment delimiter is empty.");
				}
						
				k.BeginInterchange(i);
				// The preamble is written at most once per output while includeUna is on.
				if (includeUna && !headerWritten)
				{
					headerWritten = true;
					WriteRaw(k.GetPreamble());
				}
				// Set to 1 after OpenOutput has run, because OpenOutput acts only at level 0.
				level = 1;
				if (k.HasInterchangeHeader())
				{
					interchangeHeader = new EdiSegment();
					k.BuildInterchangeHeader(interchangeHeader);
					BeginSegment(interchangeHeader);
				}
				// Starts the group count for the new interchange.
				groupCount = 0;
			}
			catch (CodecException hj)
			{
				h = hj;
			}
			finally
			{
				if (h != null)
				{
					OnError(h.GetCode(), h.GetMessage());
				}
			}
			if (h != null)
			{
				throw h;
			}
		}
        /// <summary>
        /// Opens a functional group. It first closes any open transaction or group, flushes the
        /// pending segment (such as the interchange header), then begins a group header and resets
        /// the transaction count.
        /// </summary>
        public void GetErrorLevel()
		{
			CodecException h = null;
			IEdiFormat i = base.UNH2ControllingAgency();
            CloseLevels(1);

            try
			{
				OpenOutput();
				if (currentSegment != null)
				{
					// Under standard 5, a level-1 pending segment with no fields is not written;
					// BeginSegment then replaces it, so it is dropped.
					if (level != 1 || GetEdiStandard() != 5 || currentSegment.GetFieldCount() > 0)
					{
						WritePendingSegment();
					}
				}
				level = 2;
				groupHeader = new EdiSegment();
				i.BuildGroupHeader(groupHeader);
				BeginSegment(groupHeader);
				transactionCount = 0;
				groupCount++;
			}
			catch (CodecException hj)
			{
				h = hj;
			}
			finally
			{
				if (h != null)
				{
					OnError(h.GetCode(), h.GetMessage());
				}
			}
			if (h != null)
			{
				throw h;
			}
		}
        /// <summary>
        /// Closes an open transaction (not the group), flushes the pending segment, looks up the
        /// schema, raises the level to 3 and begins the transaction header when the format has one.
        /// </summary>
        public void StartTransaction(string k)
		{
			CodecException i = null;
			IEdiFormat h = base.UNH2ControllingAgency();
            CloseLevels(2);

            try
			{
				OpenOutput();
				if (currentSegment != null)
				{
					if (level != 1 || GetEdiStandard() != 5 || currentSegment.GetFieldCount() > 0)
					{
						WritePendingSegment();
					}
				}
				transactionSchema = FindSchemaSegment(k);
				// A missing schema is reported with code 1005 but not thrown, so the transaction
				// goes on with transactionSchema null.
				if (transactionSchema == null)
				{
					string j = "Could not find schema for transaction set " + k;
					OnError(1005, j);
				}
				// Remembers whether a group was open so that EndTransaction and EndInterchange can
				// return to it.
				previousLevel = level;
				level = 3;
				if (h.HasTransactionHeader())
				{
					transactionHeader = new EdiSegment();
					// Standards 1 and 2 receive this writer's controlling agency string before the
					// header is built.
					if (h.GetStandard() == 1)
					{
						((EdifactFormat) h).SetControllingAgency(this.UNH2ControllingAgency());
					}
					else if (h.GetStandard() == 2)
					{
						((X12Writer) h).SetControllingAgency(this.UNH2ControllingAgency());
					}
					h.BuildTransactionHeader(transactionSchema, k, transactionHeader);
					BeginSegment(transactionHeader);
					// The header counts as the first segment, so the count starts at 1.
					segmentCount = 1;
				}
				else
				{
					segmentCount = 0;
				}
				transactionCount++;
				loops = new CertificateList();
			}
			catch (CodecException he)
			{
				i = he;
			}
			finally
			{
				if (i != null)
				{
					OnError(i.GetCode(), i.GetMessage());
				}
			}
			if (i != null)
			{
				throw i;
			}
		}
        /// <summary>
        /// A TA1 segment is allowed only directly inside an interchange. Other tags need an open
        /// transaction unless ONe is true. The previous segment is flushed first. With a schema,
        /// the tag is looked up in the transaction and then in the format, and an unknown tag
        /// throws. tem replaces the tag and han sets the description.
        /// </summary>
        public void AddSegment(string i, string tem, string han, bool ONe)
		{
			if (i.Equals("TA1"))
			{
				if (level != 1)
				{
					throw EdiErrors.InvalidState("Cannot create a new TA1 segment before creating a interchange first.");
				}
			}
			else
			{
				if (level != 3 && !ONe)
				{
					throw EdiErrors.InvalidState("Cannot create a new segment before creating a transaction first.");
				}
			}
			if (currentSegment != null)
			{
				WritePendingSegment();
			}
			if (transactionSchema != null)
			{
				SegmentSchema reu = transactionSchema.FindSegment(i);
				if (reu == null)
				{
					reu = base.UNH2ControllingAgency().FindSegmentSchema(i);
				}
				if (reu == null)
				{
					throw EdiErrors.UnknownSegment(i);
				}
				EdiSegment et = new EdiSegment();
				et.SetSchema(reu);
				if (!EdiErrors.IsEmpty(tem))
				{
					et.SetTag(tem);
				}
				if (!EdiErrors.IsEmpty(han))
				{
					et.SetDescription(han);
				}
				BeginSegment(et);
			}
			else
			{
				// Without a schema, tem replaces the tag when it is not empty, otherwise i is
				// used.
				EdiSegment eu = new EdiSegment();
				eu.SetTag(EdiErrors.IsEmpty(tem) ? i : tem);
				if (!EdiErrors.IsEmpty(han))
				{
					eu.SetDescription(han);
				}
				BeginSegment(eu);
			}
			// Every added segment counts toward the transaction trailer, TA1 included.
			segmentCount++;
		}
        public void FlushSegment()
		{
			WritePendingSegment();
		}

        /// <summary>
        /// Flushes the last segment and writes the trailer, counting the trailer itself. For
        /// example, a header plus 4 segments gives 5, and the trailer makes it 6.
        /// </summary>
        public void EndTransaction()
		{
			WritePendingSegment();
			IEdiFormat i = base.UNH2ControllingAgency();
			if (level == 3 && i.HasTransactionTrailer())
			{
				segmentCount++;
				currentSegment = new EdiSegment();
				i.BuildTransactionTrailer(transactionSchema, transactionHeader, currentSegment, segmentCount);
				WritePendingSegment();
			}
			transactionSchema = null;
			transactionHeader = null;
			// In transaction-only mode each transaction ends the document: level drops to 0 and
			// the output is closed. Otherwise the level before the transaction comes back.
			if (TransactionOnly())
			{
				level = 0;
				CloseOutput();
			}
			else
			{
				level = previousLevel;
			}
		}

        /// <summary>
        /// Ends an open transaction first and then requires level 2. Standard 5 writes no group
        /// trailer.
        /// </summary>
        public void EndFunctionalGroup()
		{
			WritePendingSegment();
			if (level == 3)
			{
				EndTransaction();
			}
			if (level != 2)
			{
				throw EdiErrors.InvalidState("There is no open functional group");
			}
			IEdiFormat i = base.UNH2ControllingAgency();
			if (i.GetStandard() != 5)
			{
				currentSegment = new EdiSegment();
				i.BuildGroupTrailer(groupHeader, currentSegment, transactionCount);
				WritePendingSegment();
			}
			level = 1;
			groupHeader = null;
		}

        /// <summary>
        /// Ends whatever is open inside the interchange. At level 3 without a group (previousLevel
        /// != 2) only the transaction is ended. The trailer gets groupCount, or transactionCount
        /// when no group was opened: for example, 3 transactions with no groups give 3. The output
        /// is closed afterwards.
        /// </summary>
        public void EndInterchange()
		{
			WritePendingSegment();
			if (level == 2)
			{
				EndFunctionalGroup();
			}
			else if (level == 3)
			{
				if (previousLevel == 2)
				{
					EndFunctionalGroup();
				}
				else
				{
					EndTransaction();
				}
			}
			IEdiFormat i = base.UNH2ControllingAgency();
			if (level == 1 && i.HasInterchangeTrailer())
			{
				currentSegment = new EdiSegment();
				i.BuildInterchangeTrailer(interchangeHeader, currentSegment, groupCount == 0 ? transactionCount : groupCount);
				WritePendingSegment();
			}
			level = 0;
			interchangeHeader = null;
			CloseOutput();
		}

        /// <summary>
        /// With ijw true it targets the element just closed (elementIndex - 1), which is how
        /// WriteField attaches its extra value. The field is created if the segment does not yet
        /// have it at that position.
        /// </summary>
        public void SetElementValue(string tpo, bool ijw)
		{
			int t6 = ijw ? elementIndex - 1 : elementIndex;
			EdiField abc = null;
			if (t6 < currentSegment.GetFieldCount())
			{
				abc = currentSegment.GetField(t6);
			}
			if (abc == null)
			{
				currentSegment.AddField(t6);
				abc = currentSegment.GetField(t6);
			}
			abc.SetValue(tpo);
		}
        /// <summary>
        /// Allowed only inside a transaction. The pending segment is flushed so the marker falls
        /// between segments, then the name is pushed. When MatchLoopFilter returns nonzero,
        /// standard 2 writes an opening loop tag as raw text (followed by the suffix), and standard
        /// 6 opens a log object and array.
        /// </summary>
        public void StartLoop(string qiw)
		{
			if (level != 3)
			{
				throw EdiErrors.InvalidState("Cannot start a loop before creating a transaction first.");
			}
			if (currentSegment != null)
			{
				WritePendingSegment();
			}
			loops.Add(qiw);
			if (GetEdiStandard() == 2)
			{
				if (MatchLoopFilter(qiw, "*") != 0)
				{
					string tam = "<" + qiw + " type=\"Loop\">";
					WriteRaw(tam);
				}
			}
			if (GetEdiStandard() == 6)
			{
				if (MatchLoopFilter(qiw, "*") != 0)
				{
					logWriter.BeginObject();
					logWriter.WriteAttribute(loopPrefix, "Loop", 2);
					logWriter.WriteValue(qiw);
					logWriter.BeginArray();
				}
			}
		}
        /// <summary>
        /// Throws when no loop is open. Otherwise it flushes the pending segment, pops the
        /// innermost loop name and writes the closing marker that matches StartLoop's.
        /// </summary>
        public void EndLoop()
		{
			if (loops.Count == 0)
			{
				throw EdiErrors.InvalidState("No loop need to end.");
			}
			if (currentSegment != null)
			{
				WritePendingSegment();
			}
			string tbw = (string) CollectionHelper.Last(loops);
			loops.RemoveAt(loops.Count - 1);
			if (GetEdiStandard() == 2)
			{
				if (MatchLoopFilter(tbw, "*") != 0)
				{
					WriteRaw("</" + tbw + ">");
				}
			}
			if (GetEdiStandard() == 6)
			{
				if (MatchLoopFilter(tbw, "*") != 0)
				{
					logWriter.EndArray();
					logWriter.EndObject();
				}
			}
		}
        /// <summary>
        /// Writes one simple element at the current position and advances to the next.
        /// </summary>
        public void WriteElement(string tbb)
		{
			EnsureSegment();
			StartElement();
			currentSegment.SetElement(elementIndex, tbb);
			EndElement();
		}

        /// <summary>
        /// An element that is still open is closed first, which advances the position. A segment
        /// with a schema refuses a position for which the schema has no element definition.
        /// </summary>
        public void StartElement()
		{
			EnsureSegment();
			if (elementOpen)
			{
				EndElement();
			}
			if (currentSegment.GetElementDefinition(elementIndex) == null && currentSegment.GetSchema() != null)
			{
				throw new CodecException(1010, "Transaction schema does not include a data element at position " + elementIndex);
			}
			componentIndex = -1;
			subComponentIndex = -1;
			elementOpen = true;
		}

        /// <summary>
        /// Calling it twice is harmless, because only an open element advances the position.
        /// </summary>
        public void EndElement()
		{
			EnsureSegment();
			if (elementOpen)
			{
				elementIndex++;
				elementOpen = false;
			}
		}

        /// <summary>
        /// Requires repetition support from the format and a nonzero repetition character. When the
        /// element is already closed, the position steps back onto it: after WriteElement at
        /// position 2 (index now 3), it moves back to 2, and the next WriteElement fills the
        /// repetition at 2 before moving on to 3 again.
        /// </summary>
        public void RepeatElement()
		{
			EnsureSegment();
			if (!base.UNH2ControllingAgency().SupportsRepetition())
			{
				throw new CodecException(1010, "The current EDI standard/version does not support repeatable elements.");
			}
			if (base.IncludeUna().GetRepetitionChar() == 0)
			{
				throw new CodecException(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
			}
			if (!elementOpen)
			{
				elementIndex--;
			}
			currentSegment.GetField(elementIndex).AddRepetition();
			componentIndex = -1;
			subComponentIndex = -1;
		}
        /// <summary>
        /// Requires an open element. Each call writes the next component, and the sub-component
        /// position restarts for it.
        /// </summary>
        public void WriteComponent(string tull)
		{
			EnsureSegment();
			if (!elementOpen)
			{
				throw new CodecException(1010, "StartElement must be called before calling WriteComponentString.");
			}
			currentSegment.SetComponent(elementIndex, ++componentIndex, tull);
			subComponentIndex = -1;
		}
        /// <summary>
        /// Writes the next sub-component of the component most recently begun by WriteComponent.
        /// </summary>
        public void WriteSubComponent(string tull)
		{
			EnsureSegment();
			if (!elementOpen)
			{
				throw new CodecException(1010, "StartElement must be called before calling WriteComponentString.");
			}
			currentSegment.SetSubComponent(elementIndex, componentIndex, ++subComponentIndex, tull);
		}

        /// <summary>
        /// Only under standard 2: a pending segment that has fields is flushed, then an opening or
        /// closing FunctionalGroup tag is written as raw text.
        /// </summary>
        public void WriteGroupMarker(bool len)
		{
			if (GetEdiStandard() == 2)
			{
				if (currentSegment != null && currentSegment.GetFieldCount() > 0)
				{
					WritePendingSegment();
				}
				WriteRaw("<" + (len ? "FunctionalGroup" : "/FunctionalGroup") + ">");
			}
		}

        /// <summary>
        /// Dispatches on the key name. A query returns the current value as text, a set returns "",
        /// and unknown keys go to the base class. The delimiter setters change nothing once a
        /// document is open.
        /// </summary>
        protected internal override string GetOrSetOption(EdiSettingKey pv)
        {
            if (pv.Is("ElementDelimiter"))
            {
                if (pv.IsQuery())
                {
                    return ElementDelimiter().ToString() ?? "";
                }
                else
                {
                    ElementDelimiter(GetDelimiterChar(pv));
                }
            }
            else if (pv.Is("SegmentDelimiter"))
            {
                if (pv.IsQuery())
                {
                    return SegmentDelimiter().ToString() ?? "";
                }
                else
                {
                    SegmentDelimiter(ReadDelimiterValue(pv, true));
                }
            }
            else if (pv.Is("ComponentDelimiter"))
            {
                if (pv.IsQuery())
                {
                    return this.ComponentDelimiter().ToString() ?? "";
                }
                else
                {
                    ComponentDelimiter(GetDelimiterChar(pv));
                }
            }
            else if (pv.Is("ReleaseChar"))
            {
                if (pv.IsQuery())
                {
                    return this.ReleaseChar().ToString() ?? "";
                }
                else
                {
                    ReleaseChar(GetDelimiterChar(pv));
                }
            }
            else if (pv.Is("RepetitionChar"))
            {
                if (pv.IsQuery())
                {
                    return RepetitionChar().ToString() ?? "";
                }
                else
                {
                    RepetitionChar(GetDelimiterChar(pv));
                }
            }
            else if (pv.Is("IncludeUNA"))
            {
                if (pv.IsQuery())
                {
                    return IncludeUna().ToString() ?? "";
                }
                else
                {
                    IncludeUna(pv.GetBool());
                }
            }
            else if (pv.Is("EdifactSyntaxVersion"))
            {
                if (pv.IsQuery())
                {
                    // Only standard 1 keeps a syntax version. Other standards report "1" and
                    // ignore a set.
                    return GetSyntaxVersion();
                }
                else
                {
                    SetSyntaxVersion(pv.GetString());
                }
            }
            else if (pv.Is("SegmentSuffix"))
            {
                if (pv.IsQuery())
                {
                    return Convert.ToString(GetDateSixDigits());
                }
                else
                {
                    SegmentSuffix(pv.GetInt());
                }
            }
            else if (pv.Is("encoding"))
            {
                if (pv.IsQuery())
                {
                    return this.Encoding();
                }
                else
                {
                    Encoding(pv.GetString());
                }
            }
            else if (pv.Is("CloseStreamAfterInterchange"))
            {
                if (pv.IsQuery())
                {
                    return this.CloseStreamAfterInterchange().ToString() ?? "";
                }
                else
                {
                    CloseStreamAfterInterchange(pv.GetBool());
                }
            }
            else if (pv.Is("CrossFieldValidationEnabled"))
            {
                if (pv.IsQuery())
                {
                    return this.GetOutputComments().ToString() ?? "";
                }
                else
                {
                    SetDateSixDigits(pv.GetBool());
                }
            }
            else if (pv.Is("FieldDatatypeValidationEnabled"))
            {
                if (pv.IsQuery())
                {
                    return this.FieldDatatypeValidationEnabled().ToString() ?? "";
                }
                else
                {
                    FieldDatatypeValidationEnabled(pv.GetBool());
                }
            }
            else if (pv.Is("TransactionOnly"))
            {
                if (pv.IsQuery())
                {
                    return this.TransactionOnly().ToString() ?? "";
                }
                else
                {
                    TransactionOnly(pv.GetBool());
                }
            }
            else if (pv.Is("IncludeEmptyElements"))
            {
                if (pv.IsQuery())
                {
                    return this.GetAllowSpaceDelimiter().ToString() ?? "";
                }
                else
                {
                    SetCheckQualifiers(pv.GetBool());
                }
            }
            else if (pv.Is("ExpandQualifierValues"))
            {
                if (pv.IsQuery())
                {
                    return this.ExpandQualifierValues().ToString() ?? "";
                }
                else
                {
                    ExpandQualifierValues(pv.GetBool());
                }
            }
            else if (pv.Is("UNH2ControllingAgency"))
            {
                if (pv.IsQuery())
                {
                    return this.UNH2ControllingAgency();
                }
                else
                {
                    UNH2ControllingAgency(pv.GetString());
                }
            }
            else
            {
                return base.GetOrSetOption(pv);
            }
            return "";
        }

        /// <summary>
        /// Before writing, the position moves forward until the schema definition matches the
        /// field's definition. For example, a field matching position 3 while at 1 leaves positions
        /// 1 and 2 unset, and running past the schema's element count throws. Repeats are separated
        /// by RepeatElement so that they land on the same element, and vol is finally set on the
        /// element just written.
        /// </summary>
        public void WriteField(EdiField e, string vol)
        {
            SegmentSchema pcn = currentSegment.GetSchema();
            ElementDefinition twd = e.GetDefinition();
            if (twd != null && pcn != null)
            {
                ElementDefinition qbu = currentSegment.GetElementDefinition(elementIndex);
                while (!qbu.Matches(twd))
                {
                    elementIndex++;
                    if (elementIndex >= pcn.GetElementCount()) { throw EdiErrors.UnknownSegment(e.GetName()); }
                    qbu = currentSegment.GetElementDefinition(elementIndex);
                }
            }
            if (e.IsComposite())
            {
                int wl2 = e.GetRepeatCount();
                if (wl2 > 0)
                {
                    StartElement();
                    for (int beg = 0; beg < wl2; beg++)
                    {
                        e.SelectRepeat(beg);
                        if (beg > 0)
                        {
                            RepeatElement();
                        }
                        ChildList ddj = e.GetComponents();
                        if (ddj == null || ddj.GetCount() <= 0)
                        {
                            WriteComponent(e.GetValue());
                        }
                        else
                        {
                            for (int msk = 0; msk < ddj.GetCount(); msk++)
                            {
                                CompositeElement dqd = ddj.GetAt(msk);
                                // When Clear() is true, the component is written empty and its
                                // text, or each of its children, goes in as sub-components.
                                bool obh = dqd.Clear();

                                WriteComponent(obh ? "" : dqd.GetText());

                                if (obh)
                                {
                                    if (dqd.GetChildCount() <= 0)
                                    {
                                        WriteSubComponent(dqd.GetText());
                                    }
                                    else
                                    {
                                        for (int bty = 0; bty < ((ChildList) dqd).GetCount(); bty++)
                                        {
                                            CompositeElement hrs = dqd.GetAt(bty);
                                            WriteSubComponent(hrs.GetText());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    EndElement();
                }
                else
                {
                    StartElement();
                    ChildList kzb = e.GetComponents();
                    if (kzb == null || kzb.GetCount() <= 0)
                    {
                        WriteComponent(e.GetValue());
                    }
                    else
                    {
                        for (int nyg = 0; nyg < kzb.GetCount(); nyg++)
                        {
                            CompositeElement cat = kzb.GetAt(nyg);
                            bool dem = cat.Clear();

                            WriteComponent(dem ? "" : cat.GetText());
                            if (dem)
                            {
                                if (cat.GetChildCount() <= 0)
                                {
                                    WriteSubComponent(cat.GetText());
                                }
                                else
                                {
                                    for (int wub = 0; wub < ((ChildList) cat).GetCount(); wub++)
                                    {
                                        CompositeElement kbj = cat.GetAt(wub);
                                        WriteSubComponent(kbj.GetText());
                                    }
                                }
                            }
                        }
                    }
                    EndElement();
                }
            }
            else
            {
                int wl2 = e.GetRepeatCount();
                if (wl2 > 0)
                {
                    for (int dqt = 0; dqt < wl2; dqt++)
                    {
                        e.SelectRepeat(dqt);
                        if (dqt > 0)
                        {
                            RepeatElement();
                        }
                        WriteElement(e.GetValue());
                    }
                }
                else
                {
                    WriteElement(e.GetValue());
                }
            }
            this.SetElementValue(vol, true);
        }
        /// <summary>
        /// Clears the configuration set for output as well as the counters. Any held output is
        /// closed, with IOException ignored.
        /// </summary>
        private void Reset()
		{
			segmentSuffix = 0;
			fileWriteMode = 0;
			headerWritten = false;
			previousLevel = 0;
			transactionSchema = null;
			loops = null;
			outputFile = "";
			outputBuffer.Clear();
			base.SetDepth(0);
			this.ResetCounters();
			if (output != null)
			{
				try
				{
					output.Close();
				}
				catch (IOException)
				{
				}
				output = null;
			}
			logWriter = new EdiLogWriter(listener, settings);
		}

        /// <summary>
        /// Clears the per-document state. BeginSegment sets the component positions to -1 before
        /// anything is written.
        /// </summary>
        private void ResetCounters()
		{
			level = 0;
			segmentIndex = 0;
			segmentCount = 0;
			groupCount = 0;
			transactionCount = 0;
			currentSegment = null;
			groupHeader = null;
			interchangeHeader = null;
			transactionHeader = null;
			elementIndex = 0;
			componentIndex = 0;
			subComponentIndex = 0;
			elementOpen = false;
		}

		/// <summary>
		/// The delimiters live in the object returned by base.IncludeUna(). Each setter here acts
		/// only at level 0.
		/// </summary>
		protected internal char ComponentDelimiter()
		{
			return base.IncludeUna().GetComponentDelimiter();
		}
		protected internal void ComponentDelimiter(char pns)
		{
			if (level == 0)
			{
				base.IncludeUna().SetComponentDelimiter(pns);
			}
		}
		protected internal char ElementDelimiter()
		{
			return base.IncludeUna().GetElementDelimiter();
		}
		protected internal void ElementDelimiter(char ica)
		{
			if (level == 0)
			{
				base.IncludeUna().SetElementDelimiter(ica);
			}
		}
		protected internal char SegmentDelimiter()
		{
			return base.IncludeUna().GetSegmentDelimiter();
		}
		protected internal void SegmentDelimiter(char len)
		{
			if (level == 0)
			{
				base.IncludeUna().SetSegmentDelimiter(len);
			}
		}
		protected internal char RepetitionChar()
		{
			return base.IncludeUna().GetRepetitionChar();
		}
		protected internal void RepetitionChar(char pre)
		{
			if (level == 0)
			{
				base.IncludeUna().SetRepetitionChar(pre);
			}
		}
		protected internal char ReleaseChar()
		{
			return base.IncludeUna().GetReleaseChar();
		}
		protected internal void ReleaseChar(char pso)
		{
			if (level == 0)
			{
				base.IncludeUna().SetReleaseChar(pso);
			}
		}
		/// <summary>
		/// Only standard 1 has a syntax version; other standards report "1".
		/// </summary>
		private string GetSyntaxVersion()
		{
			if (GetEdiStandard() == 1)
			{
				return ((EdifactFormat) base.UNH2ControllingAgency()).GetSyntaxVersion();
			}
			return "1";
		}
		private void SetSyntaxVersion(string eft)
		{
			if (GetEdiStandard() == 1)
			{
				((EdifactFormat) base.UNH2ControllingAgency()).SetSyntaxVersion(eft);
			}
		}
		/// <summary>
		/// Does nothing while a document is open. In mode 0 an existing output file is refused with
		/// code 306. A stream created here is owned and closed later. A stream that is already set
		/// is owned only when closeStreamAfterInterchange is on. With no file and noDefaultOutput,
		/// the output stays null and the bytes reach only the listener.
		/// </summary>
		private void OpenOutput()
		{
			if (level != 0)
			{
				return;
			}
			if (outputFile.Length > 0 && FileWriteMode() == 0 && EdiErrors.FileExists(outputFile))
			{
				throw new CodecException(306, "File \"" + outputFile + "\" exists and FileWriteMode is not set to overwrite or append.");
			}
			ResetCounters();
			ownsOutput = false;
			if (output == null)
			{
				if (outputFile.Length > 0)
				{
					try
					{
						output = new WritableFile(outputFile, FileWriteMode() == 2);
					}
					catch (FileNotFoundException f9b)
					{
						throw new CodecException(306, "An I/O exception has occurred: " + CodecException.Describe(f9b));
					}
				}
				else if (!noDefaultOutput)
				{
					output = new ByteBuilder();
				}
				ownsOutput = true;
			}
			else
			{
				ownsOutput = closeStreamAfterInterchange;
			}
		}
		/// <summary>
		/// Closes the open levels, then flushes. An owned in-memory builder has its bytes appended
		/// to outputBuffer before it is closed. An IOException becomes code 306.
		/// </summary>
		private void CloseOutput()
		{
			CloseLevels(0);
			try
			{
				if (output != null)
				{
					output.Flush();
					if (ownsOutput)
					{
						if (output is ByteBuilder)
						{
							outputBuffer.Append(((ByteBuilder) output).GetBytes());
						}
						output.Close();
						output = null;
					}
				}
			}
			catch (IOException)
			{
				throw new CodecException(306, "Error writing data.");
			}
		}
        /// <summary>
        /// Ends the innermost level until level is at most afg. For example, from a transaction
        /// inside a group, CloseLevels(1) runs EndTransaction and then EndFunctionalGroup.
        /// </summary>
        private void CloseLevels(int afg)
		{
			while (level > afg)
			{
				CloseCurrentLevel();
			}
		}
		private void EnsureSegment()
		{
			if (currentSegment == null)
			{
				throw new CodecException(1010, "A new segment must be started before writing elements or components to it.");
			}
		}
        private void CloseCurrentLevel()
		{
            WritePendingSegment();
			switch (level)
			{
                default:
                    return;
                case 1:
                    EndInterchange();
                    return;
                case 2:
                    EndFunctionalGroup();
                    return;
                case 3:
                    EndTransaction();
                    return;
            }
		}
        /// <summary>
        /// Does nothing when no segment is pending. Otherwise it completes the envelope fields,
        /// validates when the base error level is nonzero, formats for the standard, encodes,
        /// writes to the output and the listener, and adds the suffix. Standard 2 passes the suffix
        /// into FormatSegment, and standards 2 and 6 get no WriteSuffix call. The finally block
        /// clears the segment and positions even when writing fails.
        /// </summary>
        private void WritePendingSegment()
		{
            System.Text.StringBuilder rcF = new System.Text.StringBuilder();
            string tjU = "";
			int n8x = 0;
			try
			{
				if (currentSegment != null)
				{
					CompleteEnvelopeSegment();
					if (base.GetErrorLevel() != 0)
					{
						currentSegment.SetTypeValidation(FieldDatatypeValidationEnabled());
						currentSegment.Validate((IValidationHandler) this, true);
						
						if (GetOutputComments())
						{
							currentSegment.ValidateCrossFields(this);
						}
					}
					if (GetEdiStandard() == 2)
					{
						// Same mapping as WriteSuffix: 1 gives "\r", 2 gives "\n", any other
						// nonzero value gives "\r\n".
						if (segmentSuffix == 1)
						{
							tjU = "\r";
						}
						else if (segmentSuffix == 2)
						{
							tjU = "\n";
						}
						else if (segmentSuffix != 0)
						{
							tjU = "\r\n";
						}
						X12Writer xqy = (X12Writer) base.UNH2ControllingAgency();
						xqy.SetCommentMode(GetCommentMode());
						xqy.FormatSegment(currentSegment, tjU, GetAllowSpaceDelimiter(), ExpandQualifierValues(), rcF);
					}
					else if (GetEdiStandard() == 6)
					{
						((EdifactWriter) base.UNH2ControllingAgency()).FormatSegment(currentSegment, GetAllowSpaceDelimiter(), ExpandQualifierValues(), rcF, logWriter);
					}
					else
					{
						if (GetEdiStandard() == 5)
						{
							// Under standard 5, FHS at level 1, BHS at level 2 or MSH at level 3
							// sets the flag passed as Format's second argument.
							if (level == 1 && EdiErrors.TagEquals(currentSegment.GetTag(), "FHS") || (level == 2 && EdiErrors.TagEquals(currentSegment.GetTag(), "BHS") || level == 3 && EdiErrors.TagEquals(currentSegment.GetTag(), "MSH")))
							{
								n8x = 1;
							}
						}
						currentSegment.Format(base.IncludeUna(), n8x, GetAllowSpaceDelimiter(), rcF);
					}
					byte[] dfg = ByteArrayHelper.Encode(rcF.ToString(), Encoding());
					if (output != null)
					{
						output.Write(dfg);
					}
					this.WriteToSink(dfg);
					currentSegment = null;
					if (GetEdiStandard() != 6 && GetEdiStandard() != 2)
					{
						WriteSuffix();
					}
				}
				return;
			}
			catch (IOException bh6)
			{
				throw EdiErrors.FromIOException(bh6);
			}
			finally
			{
				currentSegment = null;
				elementIndex = 0;
				componentIndex = -1;
				subComponentIndex = -1;
			}
		}
        /// <summary>
        /// Compares by reference with the stored headers, so only those exact objects get their
        /// envelope fields completed, just before they are written.
        /// </summary>
        private void CompleteEnvelopeSegment()
		{
			if (currentSegment == interchangeHeader || currentSegment == groupHeader || currentSegment == transactionHeader)
			{
				base.UNH2ControllingAgency().CompleteEnvelope(currentSegment);
			}
		}
        private void BeginSegment(EdiSegment wu)
		{
			currentSegment = wu;
			subComponentIndex = -1;
			componentIndex = -1;
			elementIndex = 0;
			elementOpen = false;
			wu.SetIndex(segmentIndex++);
		}
        /// <summary>
        /// The bytes are written through WriteBytes, which adds the segment suffix, so raw text
        /// such as the preamble or loop tags is followed by it too.
        /// </summary>
        private void WriteRaw(string tam)
		{
			byte[] xqx = ByteArrayHelper.Encode(tam, Encoding());
			WriteBytes(xqx, 0, xqx.Length);
		}
        /// <summary>
        /// Null or zero-length input writes nothing, not even the suffix.
        /// </summary>
        private void WriteBytes(byte[] rc5, int tjP, int rco)
		{
			try
			{
				if (rc5 != null && rco > 0)
				{
					if (output != null)
					{
						output.Write(rc5, tjP, rco);
					}
					this.WriteToSink(rc5);
					WriteSuffix();
				}
			}
			catch (IOException bh3)
			{
				throw EdiErrors.FromIOException(bh3);
			}
		}
        private void WriteSuffix()
		{
            byte[] xqv;
			if (segmentSuffix == 1)
			{
				xqv = ByteArrayHelper.Encode("\r", Encoding());
			}
			else if (segmentSuffix == 2)
			{
				xqv = ByteArrayHelper.Encode("\n", Encoding());
			}
			else if (segmentSuffix != 0)
			{
				xqv = ByteArrayHelper.Encode("\r\n", Encoding());
			}
			else
			{
				return;
			}
			if (output != null)
			{
				output.Write(xqv);
			}
			this.WriteToSink(xqv);
		}
		/// <summary>
		/// Errors reach only the listener and are dropped when there is none.
		/// </summary>
		public override void OnError(int i, string s)
		{
			if (listener != null)
			{
				listener.OnError(i, s);
			}
		}
		/// <summary>
		/// Passes all arguments to ReportError except the fifth, ninth and tenth.
		/// </summary>
		public override void WriteSegment(int i, string s, int i2, string s2, string s3, string s4, string s5, int i3, int i4, int i5)
		{
			ReportError(i, s, i2, s2, s4, s5, i3);
		}
		public virtual void ReportError(int i, string s, int i2, string s2, string s3, string s4, int i3)
		{
			if (listener != null)
			{
				listener.OnValidationError(i, s, i2, s2, s3, s4, i3);
			}
		}
		/// <summary>
		/// Virtual, so a subclass can capture each encoded chunk instead of, or besides, the
		/// listener.
		/// </summary>
		public virtual void WriteToSink(byte[] b)
		{
			if (listener != null)
			{
				listener.OnOutput(b);
			}
		}

    }
}
