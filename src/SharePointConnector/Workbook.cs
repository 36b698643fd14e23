/*
 * Keeps a spreadsheet workbook in memory and reads and writes it as a SpreadsheetML zip package.
 * The workbook holds worksheets, a SheetEngine for defined names, and shared strings, styles,
 * theme, image and pivot cache parts. OpenFile clears all state and hands xl/workbook.xml to the
 * nested WorkbookXmlReader, whose callbacks add the sheets and pivot caches. It then gives the
 * remaining parts to their readers and loads each sheet, either fully or only its related parts,
 * depending on fullSaveMode. SaveFile either rewrites loaded parts inside the existing package or
 * builds a whole new package. Most cell operations act on the sheet at position selectedSheet,
 * using the shared selection and activeCell ranges; sheets are addressed both by list position and
 * by their stored sheetId.
 */
using SharePointConnector;
namespace SharePointConnector {
	internal class Workbook : IWorkbookLookup {
		/// <summary>
		/// Path given to OpenFile; the non-full save path copies from it and points the archive
		/// back at it when it finishes.
		/// </summary>
		private System.String fileName;
		/// <summary>
		/// Worksheets in tab order. A position in this list is the "index" taken by GetSheetAt,
		/// GetSheetName and SelectSheet, which is distinct from each sheet's own sheetId.
		/// </summary>
		private MessageList sheets;
		/// <summary>
		/// Selection on the active sheet, set by SelectRange as inclusive first and last rows and
		/// columns, and passed with activeCell to RemapMergedRange after every structural change.
		/// </summary>
		private CellRange2 selection = new CellRange2(0, 0);
		/// <summary>
		/// Range that the active-cell accessors and setters pass to the active sheet;
		/// FillActiveRange walks it cell by cell.
		/// </summary>
		private CellRange2 activeCell = new CellRange2(0, 0);
		/// <summary>
		/// Written as the calcId attribute of calcPr when a full save builds workbook.xml; the
		/// reader replaces it with the loaded calcPr value.
		/// </summary>
		private System.String calcId = "125725";
		/// <summary>
		/// Written into dc:creator of docProps/core.xml on a full save; the reader replaces it with
		/// the text of a loaded creator element.
		/// </summary>
		private System.String creator = "nsoftware";
		/// <summary>
		/// Written as activeTab of workbookView. BuildWorkbookXml moves it to the first visible
		/// sheet when it points at a hidden one, and RemoveSheet sets it to 0 when it falls out of
		/// range.
		/// </summary>
		private System.Int32 activeTab;
		/// <summary>
		/// List position, not sheetId, of the sheet GetActiveSheet returns.
		/// </summary>
		private System.Int32 selectedSheet;
		private System.Int32 dpi = 96;
		/// <summary>
		/// Parses xl/workbook.xml and docProps/core.xml and keeps the raw text of top-level
		/// workbook elements for the in-place rewrite.
		/// </summary>
		private Workbook.WorkbookXmlReader workbookReader;
		/// <summary>
		/// Holds defined names plus the workbook-wide flags the reader sets: isInitialized from
		/// date1904, showFormulas from refMode R1C1, and isClean.
		/// </summary>
		private SheetEngine engine;
		/// <summary>
		/// When false, a full save to an existing file stops with error 514.
		/// </summary>
		private System.Boolean overwrite;
		/// <summary>
		/// Package used to read parts of the opened file and to write parts of the saved one.
		/// </summary>
		private ZipArchiveWriter archive;
		/// <summary>
		/// True: OpenFile loads every sheet and SaveFile builds a complete new package. False:
		/// OpenFile loads only sheet relationship parts and SaveFile rewrites loaded parts in the
		/// existing package.
		/// </summary>
		private System.Boolean fullSaveMode = true;
		private System.Boolean notifyChanges = true;
		private System.Boolean calcChainKept = true;
		/// <summary>
		/// Created anew by each OpenFile and left null before that, so LoadSheet,
		/// LoadSheetRelationsOnly and the in-place save need a file to have been opened. It
		/// resolves relationship ids (sheet code names, pivot cache ids) to part paths.
		/// </summary>
		private RelationshipTable relationships;
		/// <summary>
		/// Shared strings table; it receives sharedStringLimit through Select on construction and
		/// in ClearWorkbook, and a full save resets it before the sheets are serialized.
		/// </summary>
		private WorksheetReader sharedStrings;
		private StyleSheetManager styles;
		private ContentTypesWriter contentTypes;
		/// <summary>
		/// Returned by GetExternalLinks and written into the package by WriteImages during a full
		/// save.
		/// </summary>
		private EmbeddedImages images;
		/// <summary>
		/// Receives the loaded theme1.xml. A full save writes the built-in default theme when
		/// theme.HasItems() is true and this node's concatenated text otherwise.
		/// </summary>
		private TextNode theme;
		/// <summary>
		/// Set through SetRecalculation. Together with fullSaveMode it makes OpenFile call
		/// archive.CloseInput once all parts have been read.
		/// </summary>
		private System.Boolean persisting = true;
		private System.Boolean trimValues = true;
		private System.Boolean showBlankCells;
		/// <summary>
		/// SetSharedStringLimit only stores this value; it reaches the shared strings table at the
		/// next ClearWorkbook, which OpenFile runs first.
		/// </summary>
		private System.Int32 sharedStringLimit;
		/// <summary>
		/// When true, the row and column style-index setters only mark rows or columns with style
		/// 3, and ApplyPendingStyles performs the engine and sheet updates at save time. When
		/// false, the setters act at once.
		/// </summary>
		private System.Boolean autoAdjustReferences;
		/// <summary>
		/// Zero means the defaultThemeVersion attribute is left out of workbookPr.
		/// </summary>
		private System.Int32 defaultThemeVersion;
		/// <summary>
		/// Set through SetReadOnly and copied onto each sheet just before a full save builds that
		/// sheet's XML.
		/// </summary>
		private System.Boolean extraContent;
		/// <summary>
		/// One ReportState per pivotCache element, in document order. Entry ai gets relationship id
		/// rId(sheetCount + ai + 1) on a full save.
		/// </summary>
		private MessageList pivotCaches;
		/// <summary>
		/// Root start tag with namespaces, used when no workbook has been loaded. The reader
		/// replaces it with the loaded root element's text; BuildWorkbookXml and
		/// WorkbookXmlReader.BuildXml both emit it and close with &lt;/workbook&gt;.
		/// </summary>
		private System.String workbookElement = ((System.String)("<workbook"
			 + " xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main"
			 + "\""
			 + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships"
			 + "\""
			 + " xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006"
			 + "\" mc:Ignorable=\"x15\"" + " xmlns:x15=\"http://schemas.microsoft.com/office/spreadsheetml/2010/11/main"
			 + "\">"));

		///
		///<summary>
		///The constructor.
		///</summary>
		///
		public Workbook() {
			// The engine and reader get this workbook as their owner. The sheet list must exist
			// before SetSheetCount below, which appends through AddSheet.
			this.engine = new SheetEngine(this);
			this.sheets = new MessageList();
			this.sharedStrings = new WorksheetReader();
			this.styles = new StyleSheetManager();
			this.archive = new ZipArchiveWriter();
			this.workbookReader = new Workbook.WorkbookXmlReader(this);
			this.theme = new TextNode();
			this.contentTypes = new ContentTypesWriter();
			this.images = new EmbeddedImages();
			this.pivotCaches = new MessageList();
			// Each AddSheet call appends here, so the three sheets get ids 1, 2, 3 from
			// NextSheetId and names Sheet1, Sheet2, Sheet3 from NextSheetName.
			this.SetSheetCount(3);
			// sharedStringLimit still has its default value of 0 at this point.
			this.sharedStrings.Select(this.sharedStringLimit);
			this.defaultThemeVersion = 0;
		}

		///
		///<summary>
		///Clears the class.
		///</summary>
		///
		public void ClearWorkbook() {
			// Resets the engine and each sheet and pivot cache before the lists are emptied.
			// Afterwards the sheet list is empty, so GetActiveSheet and everything built on it
			// need sheets to be added again, which the reader does during OpenFile.
			this.engine.Reset();
			{
				System.Int32 ai = 0;
				for (; (ai < this.sheets.o()); ai++)
					((Worksheet)this.sheets.T(ai)).Reset();
			}
			this.sheets.Clear();
			this.sharedStrings.Reset();
			this.styles.Reset();
			this.theme.Clear();
			this.workbookReader.ResetElements();
			// Finishes the archive as part of the reset, before any new package is opened.
			this.archive.Finish();
			// Reapplies the current sharedStringLimit; besides the constructor, this is the only
			// place a value stored by SetSharedStringLimit reaches the table.
			this.sharedStrings.Select(this.sharedStringLimit);
			{
				System.Int32 ai = 0;
				for (; (ai < this.pivotCaches.o()); ai++)
					((ReportState)this.pivotCaches.T(ai)).Reset();
			}
			this.pivotCaches.Clear();
		}

		public void SetPackageStream(ByteSource2 data) {
			this.archive.SetInputStream(data);
		}

		public void SetCompression(System.Boolean value) {
			// Forwards the flag to the archive's SetCloseStreamAfterCompress.
			this.archive.SetCloseStreamAfterCompress(value);
		}

		public void SetRecalculation(System.Boolean value) {
			this.persisting = value;
		}

		public void SetReadOnly(System.Boolean value) {
			// Only stored here; BuildSheetXml later copies it onto each sheet through
			// SetExtraContent.
			this.extraContent = value;
		}

		public System.String GetPackageName() {
			return this.archive.GetCloseStreamAfterCompress();
		}

		public System.Boolean IsPersisting() {
			return this.persisting;
		}

		public System.Int32 GetSheetCount() {
			return this.sheets.o();
		}

		/// <summary>
		/// Matches names case-insensitively in tab order and returns the first match's sheetId, not
		/// its position. Returns -1 when no name matches.
		/// </summary>
		public System.Int32 FindSheetIndex(System.String name) {
			{
				System.Int32 f = 0;
				for (; (f < this.GetSheetCount()); f++) {
					if (StringHelper.EqualsIgnoreCase(name, this.GetSheetAt(f).GetSheetName())) {
						return this.GetSheetAt(f).GetSheetId();
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Linear search by sheetId; returns null when no sheet carries that id.
		/// </summary>
		public Worksheet GetSheetById(System.Int32 index) {
			{
				System.Int32 y = 0;
				for (; (y < this.GetSheetCount()); y++) {
					if (this.GetSheetAt(y).GetSheetId() == index) {
						return this.GetSheetAt(y);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Takes a list position; positions out of range give an empty string instead of an
		/// exception.
		/// </summary>
		public System.String GetSheetName(System.Int32 index) {
			if ((index >= 0) && (index < this.GetSheetCount())) {
				return this.GetSheetAt(index).GetSheetName();
			}
			return "";
		}

		/// <summary>
		/// Takes a sheetId; an unknown id gives an empty string.
		/// </summary>
		public System.String GetSheetNameById(System.Int32 index) {
			Worksheet sheet = this.GetSheetById(index);
			if (sheet != null) {
				return sheet.GetSheetName();
			}
			return "";
		}

		/// <summary>
		/// Returns the GetMaxRow of the sheet with this sheetId, or 0 for an unknown id.
		/// IWorkbookLookup.GetMaxRowCount routes here.
		/// </summary>
		public System.Int32 GetSheetStateById(System.Int32 index) {
			Worksheet sheet = this.GetSheetById(index);
			if (sheet != null) {
				return sheet.GetMaxRow();
			}
			return 0;
		}

		/// <summary>
		/// Returns the GetMaxColumn of the sheet with this sheetId, or 0 for an unknown id.
		/// IWorkbookLookup.GetMaxColumnCount routes here.
		/// </summary>
		public System.Int32 GetSheetLevelById(System.Int32 index) {
			Worksheet sheet = this.GetSheetById(index);
			if (sheet != null) {
				return sheet.GetMaxColumn();
			}
			return 0;
		}

		/// <summary>
		/// Looks the sheet up by sheetId and returns null for an unknown id. A cell of type 1 has
		/// its value cast to string; it comes back as a double when TryParseDouble succeeds (for
		/// example "2.5" gives 2.5) and as the string otherwise. Cells of other types return their
		/// raw value.
		/// </summary>
		public System.Object GetCellValue(System.Int32 sheetIndex, System.Int32 rowIndex, System.Int32 colIndex) {
			Worksheet sheet = this.GetSheetById(sheetIndex);
			if ((sheet != null) && (sheet.GetSheetId() == sheetIndex)) {
				System.Object obj = sheet.GetRawValue(rowIndex, colIndex);
				System.Int32 t = sheet.GetCellType(rowIndex, colIndex);
				if ((obj != null) && (t == 1)) {
					// One-element array used as the output slot of TryParseDouble.
					System.Double[] d = new System.Double[1];
					if (SpreadsheetHelpers.TryParseDouble(((System.String)obj), d)) {
						return d[0];
					} else {
						return obj;
					}
				} else {
					return obj;
				}
			} else {
				return null;
			}
		}

		/// <summary>
		/// Stores the text through the sheet with this sheetId; an unknown id is silently ignored.
		/// </summary>
		public void SetCellText(System.Int32 sheetIndex, System.Int32 rowIndex, System.Int32 colIndex, System.String value) {
			Worksheet aa = this.GetSheetById(sheetIndex);
			if (aa != null) {
				aa.SetCellValue(rowIndex, colIndex, ((System.Object)value));
			}
		}

		/// <summary>
		/// Sets the cell's type, not its value; an unknown sheetId is ignored.
		/// IWorkbookLookup.SetCellStyleIndex routes here.
		/// </summary>
		public void SetCellNumber(System.Int32 sheetIndex, System.Int32 rowIndex, System.Int32 colIndex, System.Int32 t) {
			Worksheet af = this.GetSheetById(sheetIndex);
			if (af != null) {
				af.SetCellType(rowIndex, colIndex, t);
			}
		}

		/// <summary>
		/// Explicit IWorkbookLookup mapping: GetSheetId turns a name into a sheetId and
		/// GetSheetNameByIndex takes a list position, while the remaining members take sheetIds.
		/// </summary>
		int IWorkbookLookup.GetSheetId(System.String name) { return this.FindSheetIndex(name); }
		System.String IWorkbookLookup.GetSheetNameByIndex(System.Int32 index) { return this.GetSheetName(index); }
		System.Int32 IWorkbookLookup.GetMaxRowCount(System.Int32 sheet) { return this.GetSheetStateById(sheet); }
		System.Int32 IWorkbookLookup.GetMaxColumnCount(System.Int32 sheet) { return this.GetSheetLevelById(sheet); }
		void IWorkbookLookup.SetCellValue(System.Int32 sheet, System.Int32 row, System.Int32 column, System.String value) { this.SetCellText(sheet, row, column, value); }
		void IWorkbookLookup.SetCellStyleIndex(System.Int32 sheet, System.Int32 row, System.Int32 column, System.Int32 type) { this.SetCellNumber(sheet, row, column, type); }
		/// <summary>
		/// Positional access with no bounds check of its own.
		/// </summary>
		public Worksheet GetSheetAt(System.Int32 index) {
			return (Worksheet)this.sheets.T(index);
		}

		public System.Int32 GetActiveTab() {
			return this.activeTab;
		}

		public System.Int32 GetSelectedSheet() {
			return this.selectedSheet;
		}

		public System.Int32 GetDpi() {
			return this.dpi;
		}

		///
		///<summary>
		///Gets the current worksheet object.
		///</summary>
		///
		public Worksheet GetActiveSheet() {
			// selectedSheet is a position, so inserting or removing sheets ahead of it changes
			// which sheet this returns; AddSheet and RemoveSheet remap the ranges for that reason.
			return this.GetSheetAt(this.selectedSheet);
		}

		///
		///<summary>
		///Gets the Defined Names object.
		///</summary>
		///
		public SheetEngine GetDefinedNames() {
			return this.engine;
		}

		public System.Boolean IsActiveSheetVisible() {
			// Returns the active sheet's UsesEmptyStringForBlank; SetActiveSheetFlag sets the same
			// property.
			return this.GetActiveSheet().UsesEmptyStringForBlank();
		}

		public System.Boolean IsFullSaveMode() {
			return this.fullSaveMode;
		}

		public System.Boolean IsCalcChainKept() {
			return this.calcChainKept;
		}

		public System.Boolean IsNotifyEnabled() {
			return this.notifyChanges;
		}

		public System.String GetActiveSheetTitle() {
			return this.GetActiveSheet().GetCellData();
		}

		public System.String GetActiveSheetNote() {
			return this.GetActiveSheet().GetDimension();
		}

		///
		///<summary>
		///The shared strings table. (No public setter).
		///</summary>
		///
		public WorksheetReader GetSharedStrings() {
			return this.sharedStrings;
		}

		///
		///<summary>
		///The Styles table. (No public setter).
		///</summary>
		///
		public StyleSheetManager GetStyles() {
			return this.styles;
		}

		public System.Boolean IsTrimValues() {
			return this.trimValues;
		}

		public System.Boolean ShowsBlankCells() {
			return this.showBlankCells;
		}

		public EmbeddedImages GetExternalLinks() {
			return this.images;
		}

		public void SetActiveTab(System.Int32 value) {
			// Not range-checked; BuildWorkbookXml still moves it off a hidden sheet at save time.
			this.activeTab = value;
		}

		///
		///<summary>
		///Specify the number of worksheets.
		///</summary>
		///
		public void SetSheetCount(System.Int32 value) {
			// Trims from the last position and grows by appending. For example, going from 5 to 3
			// removes positions 4 and then 3. A target of 0 ends with error 513 once one sheet is
			// left, because RemoveSheet refuses to remove the last sheet.
			while (value < this.GetSheetCount()) {
				this.RemoveSheet((this.GetSheetCount() - 1));
			}
			while (value > this.GetSheetCount()) {
				// GetSheetCount() is never a valid insert position, so AddSheet appends.
				this.AddSheet(this.GetSheetCount());
			}
		}

		///
		///<summary>
		///Specify the current sheet.
		///</summary>
		///
		public void SelectSheet(System.Int32 value) {
			if (value < 0 || value >= this.GetSheetCount()) {
				throw new EngineException(505, "Invalid sheet index.");
			} else {
				this.selectedSheet = value;
				// Re-anchors the shared selection and active cell on the newly selected sheet.
				this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
			}
		}

		public void SetCellFormat(System.Int32 cell, System.String value) {
			Worksheet sheet = this.GetActiveSheet();
			// Gets the CellFormat2 stored under this integer key, or creates one, then sets its
			// value and stores it back, so an existing format object is updated rather than
			// replaced.
			CellFormat2 c = (CellFormat2)sheet.GetColumnStyle(cell);
			if (c == null) {
				c = new CellFormat2();
			}
			c.SetValue(value);
			sheet.SetColumnStyle(cell, c);
		}

		public void SetActiveSheetFlag(System.Boolean value) {
			this.GetActiveSheet().SetEmptyStringForBlank(value);
		}

		public void SetFullSaveMode(System.Boolean value) {
			this.fullSaveMode = value;
		}

		public void SetCalcChainKept(System.Boolean value) {
			this.calcChainKept = value;
		}

		public void SetNotifyChanges(System.Boolean value) {
			this.notifyChanges = value;
			// Passes the same flag to the workbook reader, the styles and the shared strings
			// through SetCheckPendingException, so all of them see one setting.
			this.workbookReader.SetCheckPendingException(value);
			this.styles.SetCheckPendingException(value);
			this.sharedStrings.SetCheckPendingException(value);
		}

		public void SetNameFilter(System.String value) {
			FileSink externalLink = null;
			// A null or empty value passes null to AttachContext; any other value is wrapped in a
			// FileSink first.
			if ((value != null) && (value.Length > 0)) {
				externalLink = new FileSink(value);
			}
			this.engine.AttachContext(((CalcContext)externalLink));
		}

		public void SetDpi(System.Int32 value) {
			this.dpi = value;
		}

		public System.Boolean ActiveSheetHasRange() {
			// Asks the active sheet whether AreAllCellsSet holds for the activeCell range.
			return this.GetActiveSheet().AreAllCellsSet(this.activeCell);
		}

		public void SetTrimValues(System.Boolean value) {
			this.trimValues = value;
		}

		public void SetShowBlankCells(System.Boolean value) {
			this.showBlankCells = value;
		}

		public void SetSharedStringLimit(System.Int32 value) {
			// Only stored; it takes effect at the next ClearWorkbook.
			this.sharedStringLimit = value;
		}

		public void SetAutoAdjustReferences(System.Boolean value) {
			this.autoAdjustReferences = value;
		}

		///
		///<summary>
		///Set the selection of currently selected sheet.
		///</summary>
		///
		public void SelectRange(System.Int32 topRow, System.Int32 leftCol, System.Int32 numRows, System.Int32 numCols) {
			this.selection.firstRow = topRow;
			this.selection.firstColumn = leftCol;
			// Bounds are inclusive. For example, top 2, left 1, 3 rows and 2 columns give rows
			// 2..4 and columns 1..2.
			this.selection.lastRow = ((topRow + numRows) - 1);
			this.selection.lastColumn = ((leftCol + numCols) - 1);
			// kind is reset to 0 on each call.
			this.selection.kind = 0;
			this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
		}

		///
		///<summary>
		///Opens an Excel file for processing.
		///</summary>
		///
		public void OpenFile(System.String fileName) {
			// Clearing first keeps sheets, names, pivot caches and stored reader elements of a
			// previous file out of the new workbook.
			ClearWorkbook();
			this.fileName = fileName;
			this.relationships = new RelationshipTable();
			try {
				// An EngineException raised while opening is rethrown with code 501 and the
				// original message prefixed; other exception types pass through unchanged.
				this.archive.SaveToFile(fileName);
			} catch (EngineException e) {
				throw new EngineException(501, ("Error loading file: " + AttributeMatcher.GetMessage(e)));
			}
			// xl/workbook.xml is read first because its callbacks fill the sheet and pivot cache
			// lists that the loops below walk. The workbook relationships must also be read before
			// those loops, because sheet code names and cache ids resolve through them.
			this.workbookReader.Initialize(this.archive.CreateEntryWriter("xl/workbook.xml"));
			// core.xml goes through the same reader, which is how a creator element ends up in the
			// creator field.
			this.workbookReader.Initialize(this.archive.CreateEntryWriter("docProps/core.xml"));
			this.relationships.Initialize(this.archive.CreateEntryWriter("xl/_rels/workbook.xml.rels"));
			this.sharedStrings.Initialize(this.archive.CreateEntryWriter("xl/sharedStrings.xml"));
			this.styles.Initialize(this.archive.CreateEntryWriter("xl/styles.xml"));
			this.contentTypes.Initialize(this.archive.CreateEntryWriter("[Content_Types].xml"));
			this.theme.Accept(this.archive.CreateEntryWriter("xl/theme/theme1.xml"));
			// Called for its effect on the styles; the return value is not used.
			this.styles.GetDefaultCellFormat();
			if (this.fullSaveMode) {
				{
					System.Int32 counter = 0;
					for (; (counter < this.sheets.o()); counter++) {
						this.LoadSheet(counter);
					}
				}
			} else {
				{
					System.Int32 counter = 0;
					for (; (counter < this.sheets.o()); counter++) {
						this.LoadSheetRelationsOnly(counter);
					}
				}
			}
			{
				// Derives each pivot cache's part names from its relationship target. For example,
				// "pivotCache/pivotCacheDefinition1.xml" gives "pivotCacheDefinition1.xml", then
				// "pivotCacheDefinition1.xml.rels", then "pivotCacheRecords1.xml".
				System.Int32 ax = 0;
				for (; (ax < this.pivotCaches.o()); ax++) {
					ReportState mo = (ReportState)this.pivotCaches.T(ax);
					System.String mpp = this.relationships.GetTargetById(mo.GetDescription());
					// When the target has no '/', LastIndexOf gives -1 and the whole target is
					// kept.
					System.String mr = StringHelper.Substring(mpp, ((mpp.LastIndexOf('/')) + 1));
					mo.SetPath(mr);
					mo.NameSlot.Accept(this.archive.CreateEntryWriter(("xl/pivotCache/" + mr)));
					System.String mq = (mr + ".rels");
					mo.SetLabel(mq);
					mo.NoteSlot.Accept(this.archive.CreateEntryWriter(("xl/pivotCache/_rels/" + mq)));
					System.String ms = mr.Replace("pivotCacheDefinition", "pivotCacheRecords");
					mo.SetNotes(ms);
					mo.DescriptionSlot.Accept(this.archive.CreateEntryWriter(("xl/pivotCache/" + ms)));
				}
			}
			// The input stays open in the in-place mode, whose SaveFile branch writes entries back
			// through the same archive.
			if (this.fullSaveMode && this.persisting) {
				this.archive.CloseInput();
			}
		}

		/// <summary>
		/// Does nothing for positions out of range or for sheets already loaded. A target starting
		/// with "/" is package-absolute and loses the slash; any other target is relative to xl/.
		/// So "worksheets/sheet2.xml" becomes "xl/worksheets/sheet2.xml".
		/// </summary>
		public void LoadSheet(System.Int32 t) {
			if ((t > -1) && ((t < this.sheets.o()))) {
				Worksheet sheet = this.GetSheetAt(t);
				if (!sheet.IsLoaded()) {
					System.String g = this.relationships.GetTargetById(sheet.GetCodeName());
					if (g.StartsWith("/")) {
						g = StringHelper.Substring(g, 1);
					} else {
						g = ("xl/" + g);
					}
					sheet.ReadSheet(this.archive.CreateEntryWriter(g));
					// The relationships part is named from the sheet's file name only and always
					// lies under xl/worksheets/_rels. For example, ".../sheet2.xml" gives
					// "xl/worksheets/_rels/sheet2.xml.rels".
					System.String v = (("xl/worksheets/_rels/" + StringHelper.Substring(g, ((g.LastIndexOf('/')) + 1))
						 + ".rels"));
					sheet.LoadParts(this.archive, v);
				}
			}
		}

		/// <summary>
		/// Resolves the same paths as LoadSheet but skips ReadSheet, handing only the sheet's
		/// relationships part to LoadParts.
		/// </summary>
		public void LoadSheetRelationsOnly(System.Int32 t) {
			if ((t > -1) && ((t < this.sheets.o()))) {
				Worksheet sheet = this.GetSheetAt(t);
				if (!sheet.IsLoaded()) {
					System.String j = this.relationships.GetTargetById(sheet.GetCodeName());
					if (j.StartsWith("/")) {
						j = StringHelper.Substring(j, 1);
					} else {
						j = ("xl/" + j);
					}
					System.String k = (("xl/worksheets/_rels/" + StringHelper.Substring(j, ((j.LastIndexOf('/')) + 1))
						 + ".rels"));
					sheet.LoadParts(this.archive, k);
				}
			}
		}

		///
		///<summary>
		///Saves the currently open Excel file to a new file.
		///</summary>
		///
		public void SaveFile(System.String fileName) {
			// Runs first in both modes, so row and column changes deferred by autoAdjustReferences
			// reach the engine and the sheets before any part is written.
			this.ApplyPendingStyles();
			if (!this.fullSaveMode) {
				// Another file than the one open gets a copy of it, rewritten in the same way.
				System.Boolean copy = !AttributeMatcher.IsNullOrEmpty(fileName) && fileName != this.fileName;
				// For example, with "a.xlsx" open, saving to "b.xlsx" copies a.xlsx over b.xlsx,
				// then writes into the copy and leaves a.xlsx unchanged.
				if (copy) {
					System.IO.File.Copy(this.fileName, fileName, true);
					// From here on, archive writes go into the copy.
					this.archive.SaveToFile(fileName);
				}
				try {
					this.UpdatePackageInPlace();
					// workbook.xml is rewritten only when the engine holds named formulas. It is
					// rebuilt from the stored top-level elements, with definedNames regenerated.
					if (this.engine.CountNamedFormulas() > 0) {
						try {
							this.archive.WriteEntry("xl/workbook.xml", AttributeMatcher.fA(this.workbookReader.BuildXml()));
						} catch (System.Exception e) {
							throw new EngineException(e);
						}
					}
				} finally {
					// The archive is pointed back at the open file even when writing fails, so
					// later saves start from the original.
					if (copy) {
						this.archive.SaveToFile(this.fileName);
					}
				}
			}
			// The in-place save ends here; everything below builds a complete new package.
			if (!this.fullSaveMode) {
				return;
			}
			// The overwrite check is skipped for a null or empty name.
			if ((fileName != null) && (fileName.Length > 0) && (new LocalFile(fileName).Exists() && !this.overwrite)) {
				throw new EngineException(514, "The specified file exists and Overwrite is set to False.");
			}
			this.archive.Finish();
			try {
				this.archive.SaveAsFile(fileName);
				// The shared strings and styles are reset here, and their parts are added only
				// after every sheet has been serialized.
				this.sharedStrings.Reset();
				this.styles.Reset();
				this.archive.AddEntry("xl/workbook.xml", AttributeMatcher.fA(this.BuildWorkbookXml()));
				this.archive.AddEntry("docProps/app.xml", AttributeMatcher.fA(this.BuildAppPropertiesXml()));
				this.archive.AddEntry("docProps/core.xml", AttributeMatcher.fA(this.BuildCorePropertiesXml()));
				this.archive.AddEntry("_rels/.rels", AttributeMatcher.fA(this.BuildRootRelationshipsXml()));
				this.archive.AddEntry("xl/_rels/workbook.xml.rels", AttributeMatcher.fA(this.BuildWorkbookRelationshipsXml()));
				this.archive.AddEntry("[Content_Types].xml", AttributeMatcher.fA(this.contentTypes.BuildContentTypes(this.sheets, this.pivotCaches)));
				// Default styles are added before the sheets are serialized.
				this.styles.AddDefaultStyles();
				{
					System.Int32 ai = 0;
					for (; (ai < this.sheets.o()); ai++) {
						((Worksheet)this.sheets.T(ai)).SaveRelationships(this.archive, (ai + 1));
						this.archive.AddEntry(SpreadsheetHelpers.FormatWith("xl/worksheets/sheet{0}.xml", new System.String[] {SpreadsheetHelpers.IntToText((ai + 1))}), AttributeMatcher.fA(this.BuildSheetXml(ai)));
					}
				}
				{
					System.Int32 ai = 0;
					for (; (ai < this.pivotCaches.o()); ai++) {
						ReportState pivotCache = (ReportState)this.pivotCaches.T(ai);
						// Each pivot cache part is written only when its slot's HasItems() is
						// false, under the names OpenFile derived.
						if (!pivotCache.NameSlot.HasItems()) {
							this.archive.AddEntry(("xl/pivotCache/" + pivotCache.GetPath()), AttributeMatcher.fA(pivotCache.NameSlot.Concatenate()));
						}
						if (!pivotCache.NoteSlot.HasItems()) {
							this.archive.AddEntry(("xl/pivotCache/_rels/" + pivotCache.GetLabel()), AttributeMatcher.fA(pivotCache.NoteSlot.Concatenate()));
						}
						if (!pivotCache.DescriptionSlot.HasItems()) {
							this.archive.AddEntry(("xl/pivotCache/" + pivotCache.GetNotes()), AttributeMatcher.fA(pivotCache.DescriptionSlot.Concatenate()));
						}
					}
				}
				this.images.WriteImages(this.archive);
				this.archive.AddEntry("xl/sharedStrings.xml", AttributeMatcher.fA(this.sharedStrings.GetText()));
				// The default theme is written when theme.HasItems() is true; otherwise the stored
				// theme text is written.
				this.archive.AddEntry("xl/theme/theme1.xml", AttributeMatcher.fA((this.theme.HasItems() ? this.BuildDefaultThemeXml() : this.theme.Concatenate())));
				this.archive.AddEntry("xl/styles.xml", AttributeMatcher.fA(this.styles.BuildStyleSheetXml()));
				this.archive.EndProgressEvents();
			} catch (System.Exception exc) {
				// Any failure while building the package is rethrown as error 507 with the
				// original message appended.
				throw new EngineException(507, ("Save document error: " + AttributeMatcher.GetMessage(exc)));
			}
		}

		///
		///<summary>
		///Creates a new worksheet.
		///</summary>
		///
		public Worksheet AddSheet(System.Int32 index) {
			// The new sheet takes the first free SheetN name and the highest existing sheetId plus
			// one. With ids 1, 2, 3, removing sheet 2 and adding a sheet gives id 4, not 2.
			Worksheet newSheet = new Worksheet(this, this.NextSheetName(), this.NextSheetId());
			// A negative or too large index appends to the end.
			if (index < 0 || index >= this.GetSheetCount()) {
				this.sheets.Add(newSheet);
			} else {
				this.sheets.D(newSheet, index);
				// Inserting at the selected position pushes the previously active sheet right, so
				// selectedSheet now names the new sheet and the ranges are remapped onto it.
				if (index == this.selectedSheet) {
					this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
				}
			}
			return newSheet;
		}

		///
		///<summary>
		///Deletes a worksheet.
		///</summary>
		///
		public void RemoveSheet(System.Int32 index) {
			// Checked before the index is used: a workbook with one sheet always raises 513.
			if (this.GetSheetCount() <= 1) {
				throw new EngineException(513, "A workbook must contain at least one visible worksheet.");
			}
			// The engine is told the sheetId before the sheet leaves the list.
			this.engine.RemoveSheet(this.GetSheetAt(index).GetSheetId());
			this.sheets.h(index);
			// Clamps the selection. For example, with 3 sheets and sheet 2 selected, removing
			// position 2 leaves 2 sheets and selects position 1.
			if (this.selectedSheet >= this.GetSheetCount()) {
				this.selectedSheet = (this.sheets.o() - 1);
			}
			this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
			// An out-of-range activeTab goes back to 0 rather than to the last sheet.
			if (this.activeTab >= this.GetSheetCount()) {
				this.activeTab = 0;
			}
		}

		public void MoveSheetBefore(System.Int32 index) {
			// Calls CopySheetTo on the sheet at index, passing the active sheet; an index out of
			// range does nothing, and the list order is not changed here.
			Worksheet workingSheet = this.GetActiveSheet();
			if (index < this.sheets.o() && index >= 0) {
				((Worksheet)this.sheets.T(index)).CopySheetTo(workingSheet);
			}
		}

		public void SetSelectionFromReference(System.String name) {
			if (name == null || name.Length == 0) {
				return;
			}
			// Expects "Sheet!Cell", for example "Data!B3". Anything that does not split into
			// exactly two parts on "!" is ignored.
			System.String[] str = StringHelper.Split(name, "!");
			if (str.Length != 2) {
				return;
			}
			// The sheet name is matched case-insensitively. An unknown name gives sheetId -1, and
			// GetSheetById then usually returns null.
			Worksheet sheet = this.GetSheetById(this.FindSheetIndex(str[0]));
			CellRange2 tmpRef = new CellRange2(0, 0);
			CellRange2.ParseReference(str[1], tmpRef);
			// Only a single-cell reference on an existing sheet is applied, through
			// CopyDrawingRange with the active sheet and activeCell.
			if (sheet != null && tmpRef.IsSingleCell()) {
				sheet.CopyDrawingRange(this.GetActiveSheet(), this.activeCell, tmpRef);
			}
		}

		/// <summary>
		/// Collects defined names into three parallel lists that are aligned by position. forUpdate
		/// comes from the caller: false from BuildWorkbookXml and true from the reader's BuildXml.
		/// </summary>
		private void WriteDefinedNames(TextBuffer sb, System.Boolean forUpdate) {
			MessageList name = new MessageList();
			MessageList range = new MessageList();
			MessageList sheetNum = new MessageList();
			this.engine.CollectReferences(name, range, sheetNum, forUpdate, false);
			// The definedNames block is written only when name.v() is false.
			if (!name.v()) {
				sb.Append("<definedNames>");
				{
					System.Int32 ai = 0;
					for (; (ai < name.o()); ai++) {
						System.String s = "";
						// localSheetId appears only when the matching sheetNum entry is non-empty.
						if (!AttributeMatcher.IsNullOrEmpty(((System.String)sheetNum.T(ai)))) {
							s = (("localSheetId=\"" + sheetNum.T(ai).ToString()) + "\" ");
						}
						// Names and ranges are XML-escaped. For example, this produces
						// <definedName localSheetId="0" name="Total">Sheet1!$A$1</definedName>.
						sb.Append(((((("<definedName " + s) + "name=\"") + SpreadsheetHelpers.EscapeXml(((System.String)name.T(ai)))) + "\">"
							 + SpreadsheetHelpers.EscapeXml(((System.String)range.T(ai)))) + "</definedName>"));
					}
				}
				sb.Append("</definedNames>");
			}
		}

		/// <summary>
		/// Emits the children in the sequence the SpreadsheetML workbook schema requires:
		/// fileVersion, workbookPr, bookViews, sheets, definedNames, calcPr, pivotCaches.
		/// </summary>
		private System.String BuildWorkbookXml() {
			TextBuffer definedNames = new TextBuffer();
			this.WriteDefinedNames(definedNames, false);
			System.String calcPr = ("<calcPr calcId=\"" + this.calcId + "\"");
			// refMode R1C1 is written when the engine's showFormulas flag is set, which mirrors
			// how the reader sets that flag.
			if (this.engine.showFormulas) {
				calcPr = (calcPr + " refMode=\"R1C1\"");
			}
			calcPr = (calcPr + "/>");
			System.String wbPr = ("<workbookPr "
				 + (this.engine.isInitialized ? "date1904=\"1\" " : ""));
			if (this.defaultThemeVersion != 0) {
				wbPr = ((((wbPr + "defaultThemeVersion=\"") + this.defaultThemeVersion) + "\""));
			}
			wbPr = (wbPr + "/>");
			// A hidden active tab is moved to the first visible sheet, and this changes the field
			// itself. If no sheet is visible, activeTab stays as it was.
			if (!this.GetSheetAt(this.activeTab).IsVisible()) {
				{
					System.Int32 ai = 0;
					for (; (ai < this.sheets.o()); ai++) {
						if (this.GetSheetAt(ai).IsVisible()) {
							this.activeTab = ai;
							break;
						}
					}
				}
			}
			return this.workbookElement
				 + "\r\n"
				 + "  <fileVersion appName=\"xl\" lastEdited=\"5\" lowestEdited=\"5\" rupBuild=\"9303\" />\r\n"
				 + wbPr
				 + "  <bookViews>\r\n"
				 + "    <workbookView xWindow=\"480\" yWindow=\"120\" windowWidth=\"27795\" windowHeight=\"12585\" activeTab=\"" + this.activeTab + "\"/>\r\n"
				 + "  </bookViews>\r\n"
				 + "  <sheets>\r\n"
				 + this.BuildSheetsXml()
				 + "  </sheets>\r\n"
				 + definedNames.ToString()
				 + calcPr
				 + this.BuildPivotCachesXml()
				 + "</workbook>";
		}

		/// <summary>
		/// sheetId and r:id are both renumbered from the position ai+1, not taken from GetSheetId.
		/// For example, a hidden third sheet gives &lt;sheet name="X" sheetId="3" state="hidden"
		/// r:id="rId3"/&gt;.
		/// </summary>
		private System.String BuildSheetsXml() {
			System.String r = "";
			{
				System.Int32 ai = 0;
				for (; (ai < this.sheets.o()); ai++) {
					r = (r + SpreadsheetHelpers.FormatWith("<sheet name=\"{0}\" sheetId=\"{1}\" {2} r:id=\"rId{1}\"/>", new System.String[] {SpreadsheetHelpers.EscapeXml(this.GetSheetAt(ai).GetSheetName()), SpreadsheetHelpers.IntToText((ai + 1)), (this.GetSheetAt(ai).IsVisible() ? "" : "state=\"hidden\"")}));
				}
			}
			return r;
		}

		private System.String BuildPivotCachesXml() {
			TextBuffer sb = new TextBuffer();
			// Relationship ids continue after the sheets. With 3 sheets and 2 caches, the caches
			// get rId4 and rId5, matching BuildRelationshipEntries.
			System.Int32 cacheCount = this.pivotCaches.o();
			if (cacheCount > 0) {
				sb.Append("<pivotCaches>");
				System.Int32 sheetCount = this.sheets.o();
				{
					System.Int32 ai = 0;
					for (; (ai < cacheCount); ai++) {
						sb.Append(SpreadsheetHelpers.FormatWith("<pivotCache cacheId=\"{0}\" r:id=\"rId{1}\"/>", new System.String[] {SpreadsheetHelpers.EscapeXml(((ReportState)this.pivotCaches.T(ai)).GetName()), SpreadsheetHelpers.IntToText(((ai + 1) + sheetCount)
						)}));
					}
				}
				sb.Append("</pivotCaches>");
			}
			return sb.ToString();
		}

		private System.String BuildCorePropertiesXml() {
			// Fixed core properties text, with only the creator field taken from the workbook.
			return "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\" xmlns:dcmitype=\"http://purl.org/dc/dcmitype/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n"
				 + "  <dc:creator>" + this.creator + "</dc:creator>\r\n"
				 + "  <cp:lastModifiedBy></cp:lastModifiedBy>\r\n"
				 + "  <dcterms:created xsi:type=\"dcterms:W3CDTF\">2006-09-13T11:21:51Z</dcterms:created>\r\n"
				 + "  <dcterms:modified xsi:type=\"dcterms:W3CDTF\">2006-09-13T11:21:55Z</dcterms:modified>\r\n"
				 + "</cp:coreProperties>";
		}

		private System.String BuildAppPropertiesXml() {
			// The sheet count is written twice, and both copies must equal the number of lpstr
			// entries from BuildSheetTitlesXml.
			return "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\" xmlns:vt=\"http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes\">\r\n"
				 + "  <Application>Microsoft Excel</Application>\r\n"
				 + "  <DocSecurity>0</DocSecurity>\r\n"
				 + "  <ScaleCrop>false</ScaleCrop>\r\n"
				 + "  <HeadingPairs>\r\n"
				 + "    <vt:vector size=\"2\" baseType=\"variant\">\r\n"
				 + "      <vt:variant>\r\n"
				 + "        <vt:lpstr>Worksheets</vt:lpstr>\r\n"
				 + "      </vt:variant>\r\n"
				 + "      <vt:variant>\r\n"
				 + "        <vt:i4>" + this.GetSheetCount() + "</vt:i4>\r\n"
				 + "      </vt:variant>\r\n"
				 + "    </vt:vector>\r\n"
				 + "  </HeadingPairs>\r\n"
				 + "  <TitlesOfParts>\r\n"
				 + "    <vt:vector size=\"" + this.GetSheetCount() + "\" baseType=\"lpstr\">\r\n"
				 + this.BuildSheetTitlesXml()
				 + "    </vt:vector>\r\n"
				 + "  </TitlesOfParts>\r\n"
				 + "  <LinksUpToDate>false</LinksUpToDate>\r\n"
				 + "  <SharedDoc>false</SharedDoc>\r\n"
				 + "  <HyperlinksChanged>false</HyperlinksChanged>\r\n"
				 + "  <AppVersion>14.0300</AppVersion>\r\n"
				 + "</Properties>";
		}

		private System.String BuildSheetTitlesXml() {
			System.String r = "";
			{
				System.Int32 ai = 0;
				for (; (ai < this.sheets.o()); ai++) {
					r = (r + SpreadsheetHelpers.FormatWith("<vt:lpstr>{0}</vt:lpstr>", new System.String[] {SpreadsheetHelpers.EscapeXml(this.GetSheetAt(ai).GetSheetName())}));
				}
			}
			return r;
		}

		private System.String BuildRootRelationshipsXml() {
			// Three fixed package-level relationships pointing at the workbook, core and app parts
			// that SaveFile writes.
			return "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">\r\n"
				 + "  <Relationship Id=\"rId3\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties\" Target=\"docProps/app.xml\" />\r\n"
				 + "  <Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties\" Target=\"docProps/core.xml\" />\r\n"
				 + "  <Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\" />\r\n"
				 + "</Relationships>";
		}

		private System.String BuildSheetXml(System.Int32 index) {
			TextBuffer sb = new TextBuffer();
			// extraContent is copied onto the sheet before it writes; a full save passes false as
			// the second argument, while UpdatePackageInPlace passes true.
			this.GetSheetAt(index).SetExtraContent(this.extraContent);
			this.GetSheetAt(index).WriteSheetXml(sb, false);
			return sb.ToString();
		}

		private System.String BuildWorkbookRelationshipsXml() {
			return ((("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">\r\n" + this.BuildRelationshipEntries()) + "</Relationships>"));
		}

		/// <summary>
		/// Numbering runs sheets, then pivot caches, then styles, theme and shared strings. With 3
		/// sheets and 1 cache: rId1-rId3 are sheets, rId4 the cache, rId5 styles, rId6 theme, rId7
		/// sharedStrings.
		/// </summary>
		private System.String BuildRelationshipEntries() {
			TextBuffer sb = new TextBuffer();
			System.Int32 rCount = 0;
			for (; (rCount < this.sheets.o()); rCount++) {
				sb.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{0}.xml\"/>", new System.String[] {SpreadsheetHelpers.IntToText((rCount + 1))}));
			}
			{
				System.Int32 py = 0;
				for (; (py < this.pivotCaches.o()); py++, rCount++) {
					ReportState pivotCache = (ReportState)this.pivotCaches.T(py);
					sb.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition\" Target=\"pivotCache/{1}\"/>", new System.String[] {SpreadsheetHelpers.IntToText((rCount + 1)), SpreadsheetHelpers.EscapeXml(pivotCache.GetPath())}));
				}
			}
			sb.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\" />", new System.String[] {SpreadsheetHelpers.IntToText((rCount + 1))}));
			rCount++;
			sb.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme\" Target=\"theme/theme1.xml\" />", new System.String[] {SpreadsheetHelpers.IntToText((rCount + 1))}));
			rCount++;
			sb.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\" />", new System.String[] {SpreadsheetHelpers.IntToText((rCount + 1))}));
			return sb.ToString();
		}

		private System.String BuildDefaultThemeXml() {
			// Four typeface strings are built from byte arrays through AttributeMatcher.fN and
			// each is used in both the major and the minor font lists; every other value is
			// literal.
			System.String s1 = AttributeMatcher.fN(new System.Byte[] {239, 188, 173, 239, 188, 179, 32, 239, 188, 176, 227, 130, 180, 227, 130, 183, 227, 131, 131, 227, 130, 175});
			System.String s2 = AttributeMatcher.fN(new System.Byte[] {235, 167, 145, 236, 157, 128, 32, 234, 179, 160, 235, 148, 149});
			System.String s3 = AttributeMatcher.fN(new System.Byte[] {229, 174, 139, 228, 189, 147});
			System.String s4 = AttributeMatcher.fN(new System.Byte[] {230, 150, 176, 231, 180, 176, 230, 152, 142, 233, 171, 148});
			return "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office Theme\">\r\n"
				 + "  <a:themeElements>\r\n"
				 + "    <a:clrScheme name=\"Office\">\r\n"
				 + "      <a:dk1>\r\n"
				 + "        <a:sysClr val=\"windowText\" lastClr=\"000000\" />\r\n"
				 + "      </a:dk1>\r\n"
				 + "      <a:lt1>\r\n"
				 + "        <a:sysClr val=\"window\" lastClr=\"FFFFFF\" />\r\n"
				 + "      </a:lt1>\r\n"
				 + "      <a:dk2>\r\n"
				 + "        <a:srgbClr val=\"1F497D\" />\r\n"
				 + "      </a:dk2>\r\n"
				 + "      <a:lt2>\r\n"
				 + "        <a:srgbClr val=\"EEECE1\" />\r\n"
				 + "      </a:lt2>\r\n"
				 + "      <a:accent1>\r\n"
				 + "        <a:srgbClr val=\"4F81BD\" />\r\n"
				 + "      </a:accent1>\r\n"
				 + "      <a:accent2>\r\n"
				 + "        <a:srgbClr val=\"C0504D\" />\r\n"
				 + "      </a:accent2>\r\n"
				 + "      <a:accent3>\r\n"
				 + "        <a:srgbClr val=\"9BBB59\" />\r\n"
				 + "      </a:accent3>\r\n"
				 + "      <a:accent4>\r\n"
				 + "        <a:srgbClr val=\"8064A2\" />\r\n"
				 + "      </a:accent4>\r\n"
				 + "      <a:accent5>\r\n"
				 + "        <a:srgbClr val=\"4BACC6\" />\r\n"
				 + "      </a:accent5>\r\n"
				 + "      <a:accent6>\r\n"
				 + "        <a:srgbClr val=\"F79646\" />\r\n"
				 + "      </a:accent6>\r\n"
				 + "      <a:hlink>\r\n"
				 + "        <a:srgbClr val=\"0000FF\" />\r\n"
				 + "      </a:hlink>\r\n"
				 + "      <a:folHlink>\r\n"
				 + "        <a:srgbClr val=\"800080\" />\r\n"
				 + "      </a:folHlink>\r\n"
				 + "    </a:clrScheme>\r\n"
				 + "    <a:fontScheme name=\"Office\">\r\n"
				 + "      <a:majorFont>\r\n"
				 + "        <a:latin typeface=\"Cambria\" />\r\n"
				 + "        <a:ea typeface=\"\" />\r\n"
				 + "        <a:cs typeface=\"\" />\r\n"
				 + "        <a:font script=\"Jpan\" typeface=\"" + s1 + "\" />\r\n"
				 + "        <a:font script=\"Hang\" typeface=\"" + s2 + "\" />\r\n"
				 + "        <a:font script=\"Hans\" typeface=\"" + s3 + "\" />\r\n"
				 + "        <a:font script=\"Hant\" typeface=\"" + s4 + "\" />\r\n"
				 + "        <a:font script=\"Arab\" typeface=\"Times New Roman\" />\r\n"
				 + "        <a:font script=\"Hebr\" typeface=\"Times New Roman\" />\r\n"
				 + "        <a:font script=\"Thai\" typeface=\"Tahoma\" />\r\n"
				 + "        <a:font script=\"Ethi\" typeface=\"Nyala\" />\r\n"
				 + "        <a:font script=\"Beng\" typeface=\"Vrinda\" />\r\n"
				 + "        <a:font script=\"Gujr\" typeface=\"Shruti\" />\r\n"
				 + "        <a:font script=\"Khmr\" typeface=\"MoolBoran\" />\r\n"
				 + "        <a:font script=\"Knda\" typeface=\"Tunga\" />\r\n"
				 + "        <a:font script=\"Guru\" typeface=\"Raavi\" />\r\n"
				 + "        <a:font script=\"Cans\" typeface=\"Euphemia\" />\r\n"
				 + "        <a:font script=\"Cher\" typeface=\"Plantagenet Cherokee\" />\r\n"
				 + "        <a:font script=\"Yiii\" typeface=\"Microsoft Yi Baiti\" />\r\n"
				 + "        <a:font script=\"Tibt\" typeface=\"Microsoft Himalaya\" />\r\n"
				 + "        <a:font script=\"Thaa\" typeface=\"MV Boli\" />\r\n"
				 + "        <a:font script=\"Deva\" typeface=\"Mangal\" />\r\n"
				 + "        <a:font script=\"Telu\" typeface=\"Gautami\" />\r\n"
				 + "        <a:font script=\"Taml\" typeface=\"Latha\" />\r\n"
				 + "        <a:font script=\"Syrc\" typeface=\"Estrangelo Edessa\" />\r\n"
				 + "        <a:font script=\"Orya\" typeface=\"Kalinga\" />\r\n"
				 + "        <a:font script=\"Mlym\" typeface=\"Kartika\" />\r\n"
				 + "        <a:font script=\"Laoo\" typeface=\"DokChampa\" />\r\n"
				 + "        <a:font script=\"Sinh\" typeface=\"Iskoola Pota\" />\r\n"
				 + "        <a:font script=\"Mong\" typeface=\"Mongolian Baiti\" />\r\n"
				 + "        <a:font script=\"Viet\" typeface=\"Times New Roman\" />\r\n"
				 + "        <a:font script=\"Uigh\" typeface=\"Microsoft Uighur\" />\r\n"
				 + "        <a:font script=\"Geor\" typeface=\"Sylfaen\" />\r\n"
				 + "      </a:majorFont>\r\n"
				 + "      <a:minorFont>\r\n"
				 + "        <a:latin typeface=\"Calibri\" />\r\n"
				 + "        <a:ea typeface=\"\" />\r\n"
				 + "        <a:cs typeface=\"\" />\r\n"
				 + "        <a:font script=\"Jpan\" typeface=\"" + s1 + "\" />\r\n"
				 + "        <a:font script=\"Hang\" typeface=\"" + s2 + "\" />\r\n"
				 + "        <a:font script=\"Hans\" typeface=\"" + s3 + "\" />\r\n"
				 + "        <a:font script=\"Hant\" typeface=\"" + s4 + "\" />\r\n"
				 + "        <a:font script=\"Arab\" typeface=\"Arial\" />\r\n"
				 + "        <a:font script=\"Hebr\" typeface=\"Arial\" />\r\n"
				 + "        <a:font script=\"Thai\" typeface=\"Tahoma\" />\r\n"
				 + "        <a:font script=\"Ethi\" typeface=\"Nyala\" />\r\n"
				 + "        <a:font script=\"Beng\" typeface=\"Vrinda\" />\r\n"
				 + "        <a:font script=\"Gujr\" typeface=\"Shruti\" />\r\n"
				 + "        <a:font script=\"Khmr\" typeface=\"DaunPenh\" />\r\n"
				 + "        <a:font script=\"Knda\" typeface=\"Tunga\" />\r\n"
				 + "        <a:font script=\"Guru\" typeface=\"Raavi\" />\r\n"
				 + "        <a:font script=\"Cans\" typeface=\"Euphemia\" />\r\n"
				 + "        <a:font script=\"Cher\" typeface=\"Plantagenet Cherokee\" />\r\n"
				 + "        <a:font script=\"Yiii\" typeface=\"Microsoft Yi Baiti\" />\r\n"
				 + "        <a:font script=\"Tibt\" typeface=\"Microsoft Himalaya\" />\r\n"
				 + "        <a:font script=\"Thaa\" typeface=\"MV Boli\" />\r\n"
				 + "        <a:font script=\"Deva\" typeface=\"Mangal\" />\r\n"
				 + "        <a:font script=\"Telu\" typeface=\"Gautami\" />\r\n"
				 + "        <a:font script=\"Taml\" typeface=\"Latha\" />\r\n"
				 + "        <a:font script=\"Syrc\" typeface=\"Estrangelo Edessa\" />\r\n"
				 + "        <a:font script=\"Orya\" typeface=\"Kalinga\" />\r\n"
				 + "        <a:font script=\"Mlym\" typeface=\"Kartika\" />\r\n"
				 + "        <a:font script=\"Laoo\" typeface=\"DokChampa\" />\r\n"
				 + "        <a:font script=\"Sinh\" typeface=\"Iskoola Pota\" />\r\n"
				 + "        <a:font script=\"Mong\" typeface=\"Mongolian Baiti\" />\r\n"
				 + "        <a:font script=\"Viet\" typeface=\"Arial\" />\r\n"
				 + "        <a:font script=\"Uigh\" typeface=\"Microsoft Uighur\" />\r\n"
				 + "        <a:font script=\"Geor\" typeface=\"Sylfaen\" />\r\n"
				 + "      </a:minorFont>\r\n"
				 + "    </a:fontScheme>\r\n"
				 + "    <a:fmtScheme name=\"Office\">\r\n"
				 + "      <a:fillStyleLst>\r\n"
				 + "        <a:solidFill>\r\n"
				 + "          <a:schemeClr val=\"phClr\" />\r\n"
				 + "        </a:solidFill>\r\n"
				 + "        <a:gradFill rotWithShape=\"1\">\r\n"
				 + "          <a:gsLst>\r\n"
				 + "            <a:gs pos=\"0\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"50000\" />\r\n"
				 + "                <a:satMod val=\"300000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"35000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"37000\" />\r\n"
				 + "                <a:satMod val=\"300000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"100000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"15000\" />\r\n"
				 + "                <a:satMod val=\"350000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "          </a:gsLst>\r\n"
				 + "          <a:lin ang=\"16200000\" scaled=\"1\" />\r\n"
				 + "        </a:gradFill>\r\n"
				 + "        <a:gradFill rotWithShape=\"1\">\r\n"
				 + "          <a:gsLst>\r\n"
				 + "            <a:gs pos=\"0\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:shade val=\"51000\" />\r\n"
				 + "                <a:satMod val=\"130000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"80000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:shade val=\"93000\" />\r\n"
				 + "                <a:satMod val=\"130000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"100000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:shade val=\"94000\" />\r\n"
				 + "                <a:satMod val=\"135000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "          </a:gsLst>\r\n"
				 + "          <a:lin ang=\"16200000\" scaled=\"0\" />\r\n"
				 + "        </a:gradFill>\r\n"
				 + "      </a:fillStyleLst>\r\n"
				 + "      <a:lnStyleLst>\r\n"
				 + "        <a:ln w=\"9525\" cap=\"flat\" cmpd=\"sng\" algn=\"ctr\">\r\n"
				 + "          <a:solidFill>\r\n"
				 + "            <a:schemeClr val=\"phClr\">\r\n"
				 + "              <a:shade val=\"95000\" />\r\n"
				 + "              <a:satMod val=\"105000\" />\r\n"
				 + "            </a:schemeClr>\r\n"
				 + "          </a:solidFill>\r\n"
				 + "          <a:prstDash val=\"solid\" />\r\n"
				 + "        </a:ln>\r\n"
				 + "        <a:ln w=\"25400\" cap=\"flat\" cmpd=\"sng\" algn=\"ctr\">\r\n"
				 + "          <a:solidFill>\r\n"
				 + "            <a:schemeClr val=\"phClr\" />\r\n"
				 + "          </a:solidFill>\r\n"
				 + "          <a:prstDash val=\"solid\" />\r\n"
				 + "        </a:ln>\r\n"
				 + "        <a:ln w=\"38100\" cap=\"flat\" cmpd=\"sng\" algn=\"ctr\">\r\n"
				 + "          <a:solidFill>\r\n"
				 + "            <a:schemeClr val=\"phClr\" />\r\n"
				 + "          </a:solidFill>\r\n"
				 + "          <a:prstDash val=\"solid\" />\r\n"
				 + "        </a:ln>\r\n"
				 + "      </a:lnStyleLst>\r\n"
				 + "      <a:effectStyleLst>\r\n"
				 + "        <a:effectStyle>\r\n"
				 + "          <a:effectLst>\r\n"
				 + "            <a:outerShdw blurRad=\"40000\" dist=\"20000\" dir=\"5400000\" rotWithShape=\"0\">\r\n"
				 + "              <a:srgbClr val=\"000000\">\r\n"
				 + "                <a:alpha val=\"38000\" />\r\n"
				 + "              </a:srgbClr>\r\n"
				 + "            </a:outerShdw>\r\n"
				 + "          </a:effectLst>\r\n"
				 + "        </a:effectStyle>\r\n"
				 + "        <a:effectStyle>\r\n"
				 + "          <a:effectLst>\r\n"
				 + "            <a:outerShdw blurRad=\"40000\" dist=\"23000\" dir=\"5400000\" rotWithShape=\"0\">\r\n"
				 + "              <a:srgbClr val=\"000000\">\r\n"
				 + "                <a:alpha val=\"35000\" />\r\n"
				 + "              </a:srgbClr>\r\n"
				 + "            </a:outerShdw>\r\n"
				 + "          </a:effectLst>\r\n"
				 + "        </a:effectStyle>\r\n"
				 + "        <a:effectStyle>\r\n"
				 + "          <a:effectLst>\r\n"
				 + "            <a:outerShdw blurRad=\"40000\" dist=\"23000\" dir=\"5400000\" rotWithShape=\"0\">\r\n"
				 + "              <a:srgbClr val=\"000000\">\r\n"
				 + "                <a:alpha val=\"35000\" />\r\n"
				 + "              </a:srgbClr>\r\n"
				 + "            </a:outerShdw>\r\n"
				 + "          </a:effectLst>\r\n"
				 + "          <a:scene3d>\r\n"
				 + "            <a:camera prst=\"orthographicFront\">\r\n"
				 + "              <a:rot lat=\"0\" lon=\"0\" rev=\"0\" />\r\n"
				 + "            </a:camera>\r\n"
				 + "            <a:lightRig rig=\"threePt\" dir=\"t\">\r\n"
				 + "              <a:rot lat=\"0\" lon=\"0\" rev=\"1200000\" />\r\n"
				 + "            </a:lightRig>\r\n"
				 + "          </a:scene3d>\r\n"
				 + "          <a:sp3d>\r\n"
				 + "            <a:bevelT w=\"63500\" h=\"25400\" />\r\n"
				 + "          </a:sp3d>\r\n"
				 + "        </a:effectStyle>\r\n"
				 + "      </a:effectStyleLst>\r\n"
				 + "      <a:bgFillStyleLst>\r\n"
				 + "        <a:solidFill>\r\n"
				 + "          <a:schemeClr val=\"phClr\" />\r\n"
				 + "        </a:solidFill>\r\n"
				 + "        <a:gradFill rotWithShape=\"1\">\r\n"
				 + "          <a:gsLst>\r\n"
				 + "            <a:gs pos=\"0\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"40000\" />\r\n"
				 + "                <a:satMod val=\"350000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"40000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"45000\" />\r\n"
				 + "                <a:shade val=\"99000\" />\r\n"
				 + "                <a:satMod val=\"350000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"100000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:shade val=\"20000\" />\r\n"
				 + "                <a:satMod val=\"255000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "          </a:gsLst>\r\n"
				 + "          <a:path path=\"circle\">\r\n"
				 + "            <a:fillToRect l=\"50000\" t=\"-80000\" r=\"50000\" b=\"180000\" />\r\n"
				 + "          </a:path>\r\n"
				 + "        </a:gradFill>\r\n"
				 + "        <a:gradFill rotWithShape=\"1\">\r\n"
				 + "          <a:gsLst>\r\n"
				 + "            <a:gs pos=\"0\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:tint val=\"80000\" />\r\n"
				 + "                <a:satMod val=\"300000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "            <a:gs pos=\"100000\">\r\n"
				 + "              <a:schemeClr val=\"phClr\">\r\n"
				 + "                <a:shade val=\"30000\" />\r\n"
				 + "                <a:satMod val=\"200000\" />\r\n"
				 + "              </a:schemeClr>\r\n"
				 + "            </a:gs>\r\n"
				 + "          </a:gsLst>\r\n"
				 + "          <a:path path=\"circle\">\r\n"
				 + "            <a:fillToRect l=\"50000\" t=\"50000\" r=\"50000\" b=\"50000\" />\r\n"
				 + "          </a:path>\r\n"
				 + "        </a:gradFill>\r\n"
				 + "      </a:bgFillStyleLst>\r\n"
				 + "    </a:fmtScheme>\r\n"
				 + "  </a:themeElements>\r\n"
				 + "  <a:objectDefaults />\r\n"
				 + "  <a:extraClrSchemeLst />\r\n"
				 + "</a:theme>";
		}

		/// <summary>
		/// Only sheets whose IsLoaded is true are rewritten. Unloaded sheets keep the XML already
		/// in the package, and sheet paths are resolved the same way as in LoadSheet.
		/// </summary>
		private void UpdatePackageInPlace() {
			try {
				{
					System.Int32 s = 0;
					for (; (s < this.sheets.o()); s++) {
						Worksheet wksht = (Worksheet)this.sheets.T(s);
						if (wksht.IsLoaded()) {
							TextBuffer sb = new TextBuffer();
							wksht.WriteSheetXml(sb, true);
							System.String ss = this.relationships.GetTargetById(wksht.GetCodeName());
							if (ss.StartsWith("/")) {
								ss = StringHelper.Substring(ss, 1);
							} else {
								ss = ("xl/" + ss);
							}
							this.archive.WriteEntry(ss, AttributeMatcher.fA(sb.ToString()));
						}
					}
				}
				// The shared strings and styles are always rewritten, whether or not any sheet
				// was.
				this.archive.WriteEntry("xl/sharedStrings.xml", AttributeMatcher.fA(this.sharedStrings.GetText()));
				this.archive.WriteEntry("xl/styles.xml", AttributeMatcher.fA(this.styles.BuildStyleSheetXml()));
			} catch (System.Exception se) {
				// Any write failure is wrapped in an EngineException.
				throw new EngineException(se);
			}
			// Runs after the try block, so it runs only when all writes succeeded.
			this.archive.SetFileName("xl/calcChain.xml");
		}

		private System.String NextSheetName() {
			// Tries Sheet1 through Sheet(count+1) and takes the first unused name. With sheets
			// "Sheet1" and "Sheet3", the count is 2, Sheet1 is taken and Sheet2 is returned.
			System.Int32 nCount = (this.GetSheetCount() + 1);
			{
				System.Int32 ai = 1;
				for (; (ai <= nCount); ai++) {
					if ((this.FindSheetByName(("Sheet" + ai)) == null)) {
						return ("Sheet" + ai);
					}
				}
			}
			return ("Sheet");
		}

		private System.Int32 NextSheetId() {
			// Returns the highest sheetId plus one. Ids 1, 4, 2 give 5, and an empty list gives 1.
			System.Int32 tmp = 0;
			{
				System.Int32 f = 0;
				for (; (f < this.GetSheetCount()); f++) {
					if (this.GetSheetAt(f).GetSheetId() > tmp) {
						tmp = this.GetSheetAt(f).GetSheetId();
					}
				}
			}
			return tmp + 1;
		}

		/// <summary>
		/// Exact, case-sensitive match, unlike the case-insensitive FindSheetIndex; returns null
		/// when nothing matches.
		/// </summary>
		private Worksheet FindSheetByName(System.String name) {
			System.Int32 k = this.GetSheetCount();
			{
				System.Int32 j = 0;
				for (; (j < k); j++) {
					Worksheet mCL = (Worksheet)this.sheets.T(j);
					if (mCL.GetSheetName().Equals(name)) {
						return mCL;
					}
				}
			}
			return null;
		}

		public System.Boolean IsActiveCellLocked() {
			// This accessor and the ones below it pass activeCell to a single Worksheet query and
			// return its result; here that query is HasCellFormat.
			return this.GetActiveSheet().HasCellFormat(this.activeCell);
		}

		public System.Boolean IsActiveCellWrapped() {
			return this.GetActiveSheet().HasRowFormat(this.activeCell);
		}

		public System.Boolean IsActiveCellUnderlined() {
			return this.GetActiveSheet().HasColumnFormat(this.activeCell);
		}

		public System.Boolean IsActiveCellBold() {
			return this.GetActiveSheet().IsInMergedCell(this.activeCell);
		}

		public System.Boolean IsActiveCellItalic() {
			return this.GetActiveSheet().IsInMergedRows(this.activeCell);
		}

		public System.Boolean IsActiveCellStrikethrough() {
			return this.GetActiveSheet().IsInMergedColumns(this.activeCell);
		}

		public System.Boolean IsActiveCellMerged() {
			return this.GetActiveSheet().IsDrawingAt(this.activeCell);
		}

		public System.String GetActiveCellFormula() {
			return this.GetActiveSheet().GetStringValue(this.activeCell);
		}

		public System.String GetActiveCellNumberFormat() {
			return this.GetActiveSheet().GetCellText(this.activeCell);
		}

		public System.Int32 GetActiveCellStyleId() {
			return this.GetActiveSheet().GetCellType(this.activeCell);
		}

		public System.Int32 GetCellStyleId(System.Int32 borderNum) {
			// Passes the integer key straight to the active sheet's GetColumnStyleType; activeCell
			// is not involved.
			return this.GetActiveSheet().GetColumnStyleType(borderNum);
		}

		public void SetActiveCellStyleId(System.Int32 value) {
			this.GetActiveSheet().SetRangeType(this.activeCell, value);
		}

		public void SetActiveCellFormula(System.String value) {
			this.GetActiveSheet().SetRangeValue(this.activeCell, value);
		}

		public void SetActiveRowHeight(System.Int32 borderNum) {
			Worksheet a = this.GetActiveSheet();
			// Sets the active sheet's column count and then clears its merged ranges.
			a.SetColumnCount(borderNum);
			a.ClearMergedRanges();
		}

		public void SetActiveColumnWidth(System.Int32 borderNum) {
			Worksheet a = this.GetActiveSheet();
			// Sets the active sheet's row count and then clears its merged ranges.
			a.SetRowCount(borderNum);
			a.ClearMergedRanges();
		}

		public System.Int32 GetRowCount() {
			// Returns the number of merged ranges on the active sheet; GetCellFormula(n) gives the
			// reference text of the n-th one.
			return this.GetActiveSheet().GetMergedRangeCount();
		}

		public System.String GetCellFormula(System.Int32 n) {
			return this.GetActiveSheet().GetMergedRange(n).ToReference();
		}

		public System.Int32 GetColumnWidth(System.Int32 numFont) {
			return this.GetActiveSheet().GetLastColumnInRow(numFont);
		}

		public System.Int32 GetRowHeight(System.Int32 numFont) {
			return this.GetActiveSheet().GetLastRowInColumn(numFont);
		}

		public void SetCellStyleIndex(System.Int32 borderLineStyle, System.Int32 colorIndex) {
			// Deferred path: the call only marks the range with style 3, and ApplyPendingStyles
			// does the real work at save time.
			if (this.autoAdjustReferences) {
				this.GetActiveSheet().SetColumnStyleIndex(borderLineStyle, colorIndex, 3);
			} else {
				// Immediate path: the engine's InsertRows runs before the sheet's RemoveColumns
				// with the same pair of numbers, in the same order ApplyPendingStyles uses.
				this.engine.InsertRows(this.GetActiveSheet().GetSheetId(), borderLineStyle, colorIndex);
				this.GetActiveSheet().RemoveColumns(borderLineStyle, colorIndex);
				this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
			}
		}

		public void SetCellNumberFormatIndex(System.Int32 pattern, System.Int32 colorIndex) {
			if (this.autoAdjustReferences) {
				// Deferred path: the call only marks rows with style 3, and ApplyPendingStyles
				// does the real work at save time.
				this.GetActiveSheet().SetRowStyleIndex(pattern, colorIndex, 3);
			} else {
				// Immediate path: the engine's InsertColumns runs before the sheet's RemoveRows
				// with the same pair of numbers.
				this.engine.InsertColumns(this.GetActiveSheet().GetSheetId(), pattern, colorIndex);
				this.GetActiveSheet().RemoveRows(pattern, colorIndex);
				this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
			}
		}

		public void SetCellFontIndex(System.Int32 fontNum, System.Int32 color) {
			// Has no deferred path: the engine's DeleteRows and the sheet's InsertColumns always
			// run at once, whatever autoAdjustReferences holds.
			this.engine.DeleteRows(this.GetActiveSheet().GetSheetId(), fontNum, color);
			this.GetActiveSheet().InsertColumns(fontNum, color);
			this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
		}

		public void SetCellBorderIndex(System.Int32 fontNum, System.Int32 style) {
			// Also runs at once: the engine's DeleteColumns, then the sheet's InsertRows, then a
			// remap.
			this.engine.DeleteColumns(this.GetActiveSheet().GetSheetId(), fontNum, style);
			this.GetActiveSheet().InsertRows(fontNum, style);
			this.GetActiveSheet().RemapMergedRange(this.selection, this.activeCell);
		}

		public System.String GetActiveCellText() {
			return this.GetActiveSheet().GetNumberFormat(this.activeCell);
		}

		public System.String GetActiveCellAddress() {
			// Uses only the top-left corner of activeCell for the engine lookup.
			return ((System.String)this.engine.GetCellText(this.GetActiveSheet().GetSheetId(), this.activeCell.firstRow, this.activeCell.firstColumn));
		}

		public System.String FindDefinedValue(System.String name) {
			// A named formula wins. When none exists, every sheet's tables are searched
			// case-insensitively; the break leaves only the inner loop, so a match on a later
			// sheet replaces an earlier one.
			System.String s = ((System.String)this.engine.GetNamedFormulaText(name));
			if ((s == null || s.Equals(""))) {
				{
					System.Int32 ai = 0;
					for (; (ai < this.GetSheetCount()); ai++) {
						Worksheet sheet = this.GetSheetAt(ai);
						{
							System.Int32 j = 0;
							for (; (j < sheet.GetTableCount()); j++) {
								if (StringHelper.EqualsIgnoreCase(sheet.GetTableName(j), name)) {
									s = sheet.GetTableReference(j);
									break;
								}
							}
						}
					}
				}
			}
			return s;
		}

		public void FillActiveRange(System.String value) {
			// Walks activeCell inclusively; rows 2..3 by columns 1..2 fill 4 cells. Each cell gets
			// its text through the engine and then the sheet's default cell type.
			System.Int32 d = this.GetActiveSheet().GetSheetId();
			{
				System.Int32 ai = this.activeCell.firstRow;
				for (; (ai <= this.activeCell.lastRow); ai++) {
					{
						System.Int32 j = this.activeCell.firstColumn;
						for (; (j <= this.activeCell.lastColumn); j++) {
							this.engine.SetCellText(d, ai, j, ((System.String)value));
							this.GetActiveSheet().ApplyDefaultCellType(ai, j);
						}
					}
				}
			}
		}

		public void RemoveDefinedName(System.String secretKey) {
			this.engine.RemoveNamedFormula(secretKey);
		}

		public void ParseAndSetDefinedName(System.String definedName) {
			if ((definedName == null || definedName.Equals(""))) {
				return;
			}
			// For example, "Total=Sheet1!$A$1" defines Total. Input containing a second "=" splits
			// into three parts and is ignored, and the name is defined without a local sheet id.
			System.String[] name = StringHelper.Split(definedName, "=");
			if (name.Length == 2) {
				this.engine.DefineName(name[0], name[1], true, null);
			}
		}

		///
		///<summary>
		///Gets a list of defined names.
		///</summary>
		///
		public System.String BuildNameSummary() {
			// Builds "name=range" pairs separated by ";" with no trailing separator. For example:
			// "Sheet2!Total=$B$4;Rate=$C$1".
			TextBuffer sb = new TextBuffer();
			MessageList name = new MessageList();
			MessageList range = new MessageList();
			MessageList sheetNum = new MessageList();
			this.engine.CollectReferences(name, range, sheetNum, false, true);
			{
				System.Int32 ai = 0;
				for (; (ai < name.o()); ai++) {
					if (!AttributeMatcher.IsNullOrEmpty(((System.String)sheetNum.T(ai)))) {
						// sheetNum is parsed to an int (0 when unparsable) and used as a list
						// position. An empty resulting name adds no prefix.
						System.String t = this.GetSheetName(SpreadsheetHelpers.ParseIntOrDefault(((System.String)sheetNum.T(ai)), 0));
						if (!AttributeMatcher.IsNullOrEmpty(t)) {
							sb.Append(t);
							sb.Append("!");
						}
					}
					sb.Append(((System.String)name.T(ai)));
					sb.Append("=");
					sb.Append(((System.String)range.T(ai)));
					if ((ai != name.o() - 1)) {
						sb.Append(";");
					}
				}
			}
			return sb.ToString();
		}

		public void SetNamesAsValues(System.Boolean value) {
			// Forwards the flag to the engine's Recalculate.
			this.engine.Recalculate(value);
		}

		public void SetDataValidation(ISheetLocator value) {
			// Passes the locator to the engine's PublishEvent.
			this.engine.PublishEvent(value);
		}

		public void SetOverwrite(System.Boolean value) {
			this.overwrite = value;
		}

		///
		///<summary>
		///Sets the name of the current (Excel) sheet.
		///</summary>
		///
		public void SetSheetName(System.String value) {
			// Checks run in order: null or empty, more than 31 characters, any of / \ : ? * [ ],
			// then duplicates. Each failure raises error 515.
			if ((value == null || value.Equals(""))) {
				throw new EngineException(515, "Sheet name cannot be null or empty.");
			}
			if (value.Length > 31) {
				throw new EngineException(515, "Sheet name cannot exceed 31 characters.");
			}
			if (value.Contains("/") || value.Contains("\\") || value.Contains(":") || value.Contains("?") || value.Contains("*") || value.Contains("[") || value.Contains("]")) {
				throw new EngineException(515, "The sheet name must not contain any of the following characters: /\\:?*[]");
			}
			{
				System.Int32 ai = 0;
				for (; (ai < this.sheets.o()); ai++) {
					// The active sheet is skipped, so renaming it to its own name passes. The
					// comparison is case-sensitive.
					if (ai != this.selectedSheet) {
						if (((Worksheet)this.sheets.T(ai)).GetSheetName().Equals(value)) {
							throw new EngineException(515, "A sheet with this name already exists.");
						}
					}
				}
			}
			this.GetActiveSheet().SetSheetName(value);
		}

		///
		///<summary>
		///Gets the text value of a cell note.
		///</summary>
		///
		public System.String GetActiveCellComment() {
			return this.GetActiveSheet().GetCommentText(this.activeCell);
		}

		///
		///<summary>
		///Clears a cell comment.
		///</summary>
		///
		public void ClearActiveCellFormat() {
			// Removes the comment at activeCell.
			this.GetActiveSheet().RemoveComment(this.activeCell);
		}

		public System.Boolean HasActiveCellComment() {
			return this.GetActiveSheet().HasComment(this.activeCell);
		}

		public System.String GetActiveSheetComment() {
			return this.GetActiveSheet().GetSheetHeader();
		}

		private void ApplyPendingStyles() {
			// Does nothing unless autoAdjustReferences deferred the changes.
			if (!this.autoAdjustReferences) {
				return;
			}
			{
				System.Int32 WL = 0;
				for (; (WL < this.sheets.o()); WL++) {
					Worksheet OH = (Worksheet)this.sheets.T(WL);
					MessageList zk = ((MessageList)OH.GetRowsWithStyle(0x03));
					{
						// Walks the marked rows from the last list entry to the first, so that,
						// when indexes are listed in ascending order, each removal shifts only
						// rows already handled.
						System.Int32 Cq = (zk.o() - 1);
						for (; (Cq >= 0); Cq--) {
							System.Int32 OE = ((System.Int32)zk.T(Cq));
							// Each marked row goes through the engine's InsertColumns and then the
							// sheet's RemoveRows, one row at a time, matching the immediate path
							// of SetCellNumberFormatIndex.
							this.engine.InsertColumns(OH.GetSheetId(), OE, 1);
							OH.RemoveRows(OE, 1);
						}
					}
					MessageList Iz = ((MessageList)OH.GetColumnsWithStyle(0x03));
					{
						System.Int32 tU = (Iz.o() - 1);
						for (; (tU >= 0); tU--) {
							System.Int32 rS = ((System.Int32)Iz.T(tU));
							// Marked columns are paired the same way, with the engine's InsertRows
							// and then the sheet's RemoveColumns.
							this.engine.InsertRows(OH.GetSheetId(), rS, 1);
							OH.RemoveColumns(rS, 1);
						}
					}
					// One remap per sheet after all its rows and columns are processed.
					OH.RemapMergedRange(this.selection, this.activeCell);
				}
			}
		}

		///<summary>
		///This class interprets Excel workbooks.
		///<p><b>Tip:</b> This class acts as a SAX2 ContentHandler and is used to
		///process the XML in the "xl/workbook.xml" and "docProps/core.xml" files.</p>
		///</summary>
		internal sealed class WorkbookXmlReader : XmlTreeHandler {
			private Workbook workbook;
			/// <summary>
			/// Local names of preserved top-level elements, in document order; elementXml holds
			/// each one's captured text at the same position.
			/// </summary>
			private MessageList elementNames;
			private MessageList elementXml;
			public WorkbookXmlReader(Workbook owner) {
				workbook = owner;
				this.elementNames = new MessageList();
				elementXml = new MessageList();
			}

			///
			///<summary>
			///Clears fields for next file segment.
			///</summary>
			///
			public void ResetElements() {
				this.elementNames.Clear();
				elementXml.Clear();
			}

			protected internal override void OnStartElement(System.String uri, System.String localName, System.String eName, System.Boolean pop) {
				if (localName.Equals("sheet")) {
					// Sheets are appended in document order, which becomes tab order. Int32.Parse
					// throws when sheetId is not a number.
					Worksheet sheet = new Worksheet(workbook, SpreadsheetHelpers.UnescapeXml(this.GetOptionValue("name")), ((System.Int32)(System.Int32.Parse(this.GetOptionValue("sheetId")))));
					// The relationship id becomes the sheet's code name, which LoadSheet later
					// resolves to a part path.
					sheet.SetCodeName(this.GetOptionValue("id"));
					if (this.GetOptionValue("state").Equals("hidden")) {
						sheet.SetVisible(false);
					}
					workbook.sheets.Add(sheet);
				} else if (localName.Equals("workbookView")) {
					try {
						// activeTab falls back to 0 through ParseInt; any exception is wrapped in
						// an EngineException.
						workbook.SetActiveTab(AttributeMatcher.ParseInt(this.GetOptionValue("activeTab"), 0));
					} catch (System.Exception exc) {
						throw new EngineException(exc);
					}
				} else if (localName.Equals("workbookPr")) {
					System.Boolean is1904 = false;
					// Only the value "1" (case-insensitive) turns date1904 on; any other value
					// leaves the flag false.
					if (StringHelper.EqualsIgnoreCase(this.GetOptionValue("date1904"), "1")) {
						is1904 = true;
					}
					workbook.engine.isInitialized = is1904;
					System.String themeVersion = this.GetOptionValue("defaultThemeVersion");
					if (themeVersion != null && !themeVersion.Equals("")) {
						workbook.defaultThemeVersion = System.Int32.Parse(themeVersion);
					}
				} else if (localName.Equals("calcPr")) {
					workbook.calcId = this.GetOptionValue("calcId");
					workbook.engine.showFormulas = (((System.String)this.GetOptionValue("refMode")).Equals("R1C1"));
					System.String calcCompleted = this.GetOptionValue("calcCompleted");
					// isClean is set only when calcCompleted is absent or empty; otherwise it
					// keeps its previous value.
					if (calcCompleted == null || calcCompleted.Length <= 0) {
						workbook.engine.isClean = true;
					}
				} else if (localName.Equals("pivotCache")) {
					ReportState pivotCache = new ReportState();
					// cacheId becomes the name written back in pivotCaches, and the relationship
					// id becomes the description OpenFile resolves to a part path.
					pivotCache.SetName(this.GetOptionValue("cacheId"));
					pivotCache.SetDescription(this.GetOptionValue("id"));
					workbook.pivotCaches.Add(pivotCache);
				} else if (localName.Equals("workbook")) {
					// The root element text replaces the default root tag, so it is emitted again
					// on save.
					workbook.workbookElement = this.GetCurrentText();
				}
				// The same set of top-level names is marked here and recorded in OnEndElement.
				if (localName.Equals("fileVersion") || localName.Equals("fileSharing") || localName.Equals("workbookPr") || localName.Equals("workbookProtection") || localName.Equals("bookViews") || localName.Equals("sheets") || localName.Equals("functionGroups") || localName.Equals("externalReferences") || localName.Equals("definedNames") || localName.Equals("calcPr") || localName.Equals("oleSize") || localName.Equals("customWorkbookViews") || localName.Equals("pivotCaches") || localName.Equals("smartTagPr") || localName.Equals("smartTagTypes") || localName.Equals("webPublishing") || localName.Equals("fileRecoveryPr") || localName.Equals("webPublishObjects")) {
					this.MarkPreserved();
				}
			}

			protected internal override void OnEndElement(System.String uri, System.String localName, System.String value, System.Boolean pop) {
				if (localName.Equals("definedName")) {
					// Hidden names and built-in names with the _xlnm. prefix are not loaded into
					// the engine.
					if (!"1".Equals(this.GetCurrentElementValue("hidden")) && !((System.String)this.GetCurrentElementValue("name")).StartsWith("_xlnm.")) {
						workbook.engine.DefineName(SpreadsheetHelpers.UnescapeXml(this.GetCurrentElementValue("name")), SpreadsheetHelpers.UnescapeXml(this.GetCurrentRawText()), true, this.GetCurrentElementValue("localSheetId"));
					}
				} else if (localName.Equals("creator")) {
					// Takes the creator text from docProps/core.xml, which goes through this same
					// reader.
					workbook.creator = this.GetCurrentRawText();
				}
				if (localName.Equals("fileVersion") || localName.Equals("fileSharing") || localName.Equals("workbookPr") || localName.Equals("workbookProtection") || localName.Equals("bookViews") || localName.Equals("sheets") || localName.Equals("functionGroups") || localName.Equals("externalReferences") || localName.Equals("definedNames") || localName.Equals("calcPr") || localName.Equals("oleSize") || localName.Equals("customWorkbookViews") || localName.Equals("pivotCaches") || localName.Equals("smartTagPr") || localName.Equals("smartTagTypes") || localName.Equals("webPublishing") || localName.Equals("fileRecoveryPr") || localName.Equals("webPublishObjects")) {
					// Recorded on the closing tag so the element's complete text is captured.
					this.elementNames.Add(localName);
					elementXml.Add(this.GetCurrentText());
				}
			}

			/// <summary>
			/// Emits an XML declaration, the stored root tag and the recorded elements in their
			/// original order, then &lt;/workbook&gt;. The definedNames entry is regenerated from
			/// the engine with forUpdate true, so a definedNames block is produced only where the
			/// loaded file had one.
			/// </summary>
			public System.String BuildXml() {
				TextBuffer sbWorkbook = new TextBuffer();
				sbWorkbook.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
				sbWorkbook.Append(workbook.workbookElement);
				{
					System.Int32 u = 0;
					for (; (u < this.elementNames.o()); u++) {
						if (this.elementNames.T(u).Equals("definedNames")) {
							workbook.WriteDefinedNames(sbWorkbook, true);
						} else {
							sbWorkbook.Append(((System.String)elementXml.T(u)));
						}
					}
				}
				sbWorkbook.Append("</workbook>");
				return sbWorkbook.ToString();
			}
		}
	}

}
