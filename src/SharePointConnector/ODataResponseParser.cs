/*
 * Parses a verbose OData JSON response into ResultEntry objects and hands each completed entry to
 * an IRequestOperation. FeedChunk passes text to a JsonElementReader. Its ParserHandler turns each
 * element start into a ResolveNextState transition pushed on stateStack, and each element end into
 * an ApplyValue call with the buffered text. Entries are emitted per results item, or once at the
 * end of the root in single-entry mode. Parse failures and service error payloads are kept in
 * errorCode and errorMessage; GetError reports them and FeedChunk checks them before taking more
 * input.
 */
using System;

namespace SharePointConnector {
internal class ODataResponseParser {
	private XmlStateReader stateStack;
	private JsonElementReader jsonReader;
	private string currentName;
	private TextBuffer textBuffer;
	private IRequestOperation operation;
	private ResultEntry currentEntry;
	/// <summary>
	/// nestedEntry collects the object value of the current property; resultEntry collects one
	/// element of a nested results array.
	/// </summary>
	private ResultEntry nestedEntry;
	private ResultEntry resultEntry;
	/// <summary>
	/// In single-entry mode the root object itself is the entry, and it is emitted when the root
	/// ends.
	/// </summary>
	private bool singleEntry;
	private string errorCode;
	private string errorMessage;

	public ODataResponseParser(IRequestOperation operation, bool singleEntry) {
		this.singleEntry = singleEntry;
		this.operation = operation;
		CreateParser();
		ResetState();
	}

	public void FeedChunk(string chunk) {
		// A recorded error blocks further input: the next chunk throws it instead of being parsed.
		if (!AttributeMatcher.IsNullOrEmpty(errorMessage)) {
			throw new ConnectorException("", errorMessage);
		}
		jsonReader.SetText(chunk);
		jsonReader.U();
	}

	public ConnectorException GetError() {
		// After ResetState errorCode is null and errorMessage empty, so null is returned until a
		// service error payload or a parse failure fills one of them.
		if (!AttributeMatcher.IsNullOrEmpty(errorCode) || !AttributeMatcher.IsNullOrEmpty(errorMessage)) {
			return SharePointErrorMessages.CreateException(errorCode, errorMessage);
		}
		return null;
	}

	/// <summary>
	/// Returns the state for a starting element from its parent's state. 0xff marks an element with
	/// no meaning here, and its children also get 0xff because that state has no case. Example:
	/// json, d, results, an item and its __metadata lead through 1, 17, 33, 49 and 65.
	/// </summary>
	protected internal int ResolveNextState(int state, String name) {
		int nextState = 0xff;
		switch (state) {
			case 0:
				if (AttributeMatcher.EqualsIgnoreCase(name, "json")) {
					nextState = 1;
				}
				break;
			case 1:
				if (AttributeMatcher.EqualsIgnoreCase(name, "error")) {
					nextState = 18;
				} else {
					if (AttributeMatcher.EqualsIgnoreCase(name, "d")) {
						nextState = 17;
					}
					// This check comes after the d check, so in single-entry mode every child of
					// the root except error becomes an entry at state 49.
					if (singleEntry) {
						nextState = 49;
						currentEntry = new ResultEntry();
					}
				}
				break;
			case 17:
				if (AttributeMatcher.EqualsIgnoreCase(name, "results")) {
					nextState = 33;
				}
				break;
			case 18:
				// Inside error, code goes to 35, and the child of message goes to 50, whose value
				// field supplies errorMessage.
				if (AttributeMatcher.EqualsIgnoreCase(name, "message")) {
					nextState = 34;
				} else if (AttributeMatcher.EqualsIgnoreCase(name, "code")) {
					nextState = 35;
				}
				break;
			case 33:
				currentEntry = new ResultEntry();
				nextState = 49;
				break;
			case 34:
				currentEntry = new ResultEntry();
				nextState = 50;
				break;
			case 49:
				if (AttributeMatcher.EqualsIgnoreCase(name, "__metadata")) {
					nextState = 65;
				} else {
					// Any other property of an item is state 66. Its children decide below whether
					// the property holds metadata, a deferred link, a results array or a plain
					// object.
					nextState = 66;
				}
				break;
			case 65:
				nextState = 81;
				break;
			case 66:
				if (AttributeMatcher.EqualsIgnoreCase(name, "__metadata")) {
					nextState = 82;
					// nestedEntry is created by the first child that needs it and is attached to
					// currentEntry when the property ends.
					if (nestedEntry == null) {
						nestedEntry = new ResultEntry();
					}
				} else if (AttributeMatcher.EqualsIgnoreCase(name, "__deferred")) {
					nextState = 84;
					if (nestedEntry == null) {
						nestedEntry = new ResultEntry();
					}
				} else if (AttributeMatcher.EqualsIgnoreCase(name, "results")) {
					if (nestedEntry == null) {
						nestedEntry = new ResultEntry();
					}
					nestedEntry.IsCollection = true;
					nextState = 85;
				} else {
					if (nestedEntry == null) {
						nestedEntry = new ResultEntry();
					}
					nextState = 83;
				}
				break;
			case 82:
				nextState = 97;
				break;
			case 84:
				nextState = 98;
				break;
			case 83:
				nextState = 99;
				break;
			case 85:
				nextState = 100;
				break;
			// Each element of a nested results array starts a resultEntry, whose fields land at
			// state 113.
			case 100:
				if (resultEntry == null) {
					resultEntry = new ResultEntry();
				}
				nextState = 113;
				break;
		}
		return nextState;
	}

	protected internal void ApplyValue(int state, String name, String value) {
		// The literal null becomes a C# null; every other text is unescaped before use.
		if (AttributeMatcher.EqualsIgnoreCase("null", value)) {
			value = null;
		} else {
			value = AttributeMatcher.DecodeEscapes(value, true);
		}
		switch (state) {
			case 1:
				if (singleEntry) {
					EmitEntry(currentEntry);
					currentEntry = null;
					nestedEntry = null;
					break;
				}
				break;
			case 35:
				if (AttributeMatcher.EqualsIgnoreCase("code", name)) {
					errorCode = value;
				}
				break;
			case 50:
				if (AttributeMatcher.EqualsIgnoreCase("value", name)) {
					errorMessage = value;
				}
				break;
			case 49:
				// End of one results item: it is emitted, and all partial entries are cleared for
				// the next item.
				if (!singleEntry) {
					EmitEntry(currentEntry);
					currentEntry = null;
					nestedEntry = null;
					resultEntry = null;
				}
				break;
			case 81:
				if (AttributeMatcher.EqualsIgnoreCase("id", name)) {
					currentEntry.Id = value;
					break;
				}
				if (AttributeMatcher.EqualsIgnoreCase("uri", name)) {
					currentEntry.Uri = value;
					break;
				}
				if (AttributeMatcher.EqualsIgnoreCase("type", name)) {
					currentEntry.EntryType = value;
				}
				break;
			case 66:
				// A property with children stores its nestedEntry and a leaf stores its text, so
				// Names and Values stay aligned one to one.
				if (!name.StartsWith("_metadata")) {
					currentEntry.Names.Add(name);
					if (nestedEntry != null) {
						currentEntry.Values.Add(nestedEntry);
						nestedEntry = null;
					} else {
						currentEntry.Values.Add(value);
					}
				}
				break;
			case 83:
				if (!name.StartsWith("_metadata")) {
					nestedEntry.Names.Add(name);
					nestedEntry.Values.Add(value);
				}
				break;
			case 97:
				if (AttributeMatcher.EqualsIgnoreCase("id", name)) {
					nestedEntry.Id = value;
					break;
				}
				if (AttributeMatcher.EqualsIgnoreCase("uri", name)) {
					nestedEntry.MetadataUri = value;
					break;
				}
				if (AttributeMatcher.EqualsIgnoreCase("type", name)) {
					nestedEntry.EntryType = value;
				}
				break;
			case 98:
				if (AttributeMatcher.EqualsIgnoreCase("uri", name)) {
					nestedEntry.MetadataUri = value;
				}
				break;
			case 113:
				resultEntry.Names.Add(name);
				resultEntry.Values.Add(value);
				break;
			// End of one nested array element: after its fields were collected at 113, it is added
			// to nestedEntry under an empty name.
			case 100:
				if (resultEntry != null) {
					nestedEntry.Names.Add("");
					nestedEntry.Values.Add(resultEntry);
					resultEntry = null;
				}
				break;
		}
	}

	protected internal void OnStateChanged(int state, String name) {

	}

	protected internal void EmitEntry(ResultEntry entry) {
		if (operation != null) {
			operation.ParseResponse(entry);
		}
	}

	private void CreateParser() {
		jsonReader = new JsonElementReader(new ParserHandler(this));
	}

	private void ResetState() {
		this.stateStack = new XmlStateReader();
		textBuffer = new TextBuffer();
		currentName = "";
		errorMessage = "";
	}

	private sealed class ParserHandler : IJsonParserHandler {
		private ODataResponseParser owner;

		public ParserHandler(ODataResponseParser owner) {
			this.owner = owner;
		}

		public void OnText(string text) {
			owner.textBuffer.Append(text);
		}

		public void OnEndElement(string name) {
			try {
				owner.ApplyValue((int) owner.stateStack.v(), name, owner.textBuffer.ToString());
				owner.stateStack.J();
			}
			catch (ConnectorException parseError) {
				// Only the first failure is kept, so its message is not overwritten. The text
				// buffer is cleared in every case so the next value starts empty.
				if (AttributeMatcher.IsNullOrEmpty(owner.errorMessage)) {
					owner.errorMessage = AttributeMatcher.DX("The XML could not be parsed: {0}", AttributeMatcher.GetMessage(parseError));
				}
			}
			owner.textBuffer.SetLength(0);
		}

		public void OnAttribute(int index, string qname) { }

		public void OnComment(string text) { }

		public void OnDoctype(string text) { }

		public void OnStartDocument() { }

		public void OnEndDocument() { }

		public void OnStartElement(string name) {
			try {
				owner.currentName = name;
				int state = owner.ResolveNextState(owner.stateStack.a() == 0 ? 0 : (int) owner.stateStack.v(), owner.currentName);
				owner.OnStateChanged(state, owner.currentName);
				owner.stateStack.Push(state);
			} catch (ConnectorException parseError) {
				if (AttributeMatcher.IsNullOrEmpty(owner.errorMessage)) {
					owner.errorMessage = AttributeMatcher.DX("The XML could not be parsed: {0}", AttributeMatcher.GetMessage(parseError));
				}
			}
		}

		void IJsonParserHandler.OnValue(string text) {
			OnText(text);
		}

		void IJsonParserHandler.OnEnd(string name) {
			OnEndElement(name);
		}

		void IJsonParserHandler.OnNamespace(int index, string qname) {
			OnAttribute(index, qname);
		}

		void IJsonParserHandler.OnComment(string text) {
			OnComment(text);
		}

		void IJsonParserHandler.OnDeclaration(string text) {
			OnDoctype(text);
		}

		void IJsonParserHandler.OnDocumentStart() {
			OnStartDocument();
		}

		void IJsonParserHandler.OnDocumentEnd() {
			OnEndDocument();
		}

		void IJsonParserHandler.OnStart(string name) {
			OnStartElement(name);
		}
	}
}
}
