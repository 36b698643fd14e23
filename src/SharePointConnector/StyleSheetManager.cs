/*
 * Reads a SpreadsheetML styles part through start and end element callbacks into tables of number
 * formats, fonts, fills, borders and cell formats, and writes a full styleSheet document back out
 * from those tables. OnStartElement sets the section field that tells OnEndElement which table an
 * element belongs to, starts the record being filled, and marks the elements whose raw markup is
 * kept. OnEndElement then reads the attributes and stores each finished record. GetCellFormat
 * flattens a cell format index into a CellFormat2 by resolving its font, fill, border and number
 * format ids, and AddCellFormat goes the other way. Each keeps a one-entry memo of its last
 * result, which Reset clears along with the tables.
 */
using System;


namespace SharePointConnector
{
	internal class StyleSheetManager : XmlTreeHandler
	{
		/// <summary>
		/// Tracks which part of the stylesheet the parser is in: 0 outside any tracked list, 1
		/// cellStyleXfs, 2 cellXfs, 3 borders, 4 fonts, 5 fills, 6 numFmts, and 7 to 10 the left,
		/// right, top and bottom edges of the current border. OnEndElement relies on it to route
		/// elements such as color and xf, which occur under several parents.
		/// </summary>
		private int section;

		/// <summary>
		/// Holds the cellStyleXfs entries in document order; entry 0 is the one the cellStyles
		/// handler turns into the default format.
		/// </summary>
		private MessageList cellStyleFormats = new MessageList();

		/// <summary>
		/// Holds the index whose result GetCellFormat last built and kept in cachedFormat; -1 marks
		/// an empty cache.
		/// </summary>
		private int cachedFormatIndex = -1;

		/// <summary>
		/// Holds the index AddCellFormat returned for lastAddedFormat, so an equal format added
		/// again right away gets the same index without touching any table.
		/// </summary>
		private int lastFormatIndex = -1;

		/// <summary>
		/// Set on each font start tag, filled by the end handlers of its children such as sz and
		/// name, then stored and nulled when the font closes inside fonts.
		/// </summary>
		private FontInfo currentFont;

		private FontTable fonts = new FontTable();

		/// <summary>
		/// The fill and border being built follow the same life cycle as currentFont, within the
		/// fills and borders sections.
		/// </summary>
		private FillInfo currentFill;

		private BorderInfo currentBorder;

		private BorderTable borders = new BorderTable();

		/// <summary>
		/// Holds the xf being built; the section decides whether it ends up in cellStyleFormats or
		/// cellFormats.
		/// </summary>
		private CellFormatInfo currentCellFormat;

		/// <summary>
		/// Built from the first cellStyleXfs entry when cellStyles ends. It stays null if that list
		/// is empty or the result equals CellFormat2.Empty, and AddDefaultStyles then uses
		/// CellFormat2.Empty instead.
		/// </summary>
		private CellFormat2 defaultFormat;

		/// <summary>
		/// Holds the uncloned result kept for GetCellFormat; callers only ever receive clones of
		/// it.
		/// </summary>
		private CellFormat2 cachedFormat;

		/// <summary>
		/// Holds a clone of the format last passed to AddCellFormat, which is compared with the
		/// next call's argument.
		/// </summary>
		private CellFormat2 lastAddedFormat;

		/// <summary>
		/// These hold the raw markup of the colors, cellStyles, dxfs, tableStyles and top-level
		/// extLst elements, captured at their end tags. BuildStyleSheetXml writes them back
		/// unchanged, or a fallback when one is null.
		/// </summary>
		private string colorsXml;

		private string cellStylesXml;

		private string dxfsXml;

		private string tableStylesXml;

		private string extLstXml;

		private NumberFormatTable numberFormats = new NumberFormatTable();

		private FillTable fills = new FillTable();

		private CellFormatTable cellFormats = new CellFormatTable();

		/// <summary>
		/// Maps a format code to its display category. A key must match the code text exactly,
		/// including the &amp;quot; and &amp;lt; entity forms some keys contain, so the same code
		/// written with plain quotes finds no entry.
		/// </summary>
		public static LookupTable<string, string> FormatCategoryByCode;

		/// <summary>
		/// Maps a built-in number format id, as text, to its format code. Ids not listed here, such
		/// as 5 to 8 or 23 to 30, have no built-in code.
		/// </summary>
		public static LookupTable<string, string> BuiltInFormatCodes;

		/// <summary>
		/// Set to 200 by the static constructor and restored to that by Reset.
		/// </summary>
		public static int MaxFormatCount;

		/// <summary>
		/// Runs once, before the type is first used, so every instance shares the same two lookup
		/// tables.
		/// </summary>
		static StyleSheetManager()
		{
			FormatCategoryByCode = new LookupTable<string, string>();
			BuiltInFormatCodes = new LookupTable<string, string>();
			MaxFormatCount = 200;
			InitializeBuiltInFormats();
			InitializeFormatCategories();
		}

		private static void InitializeBuiltInFormats()
		{
			// The table is cleared first so that it holds exactly the entries listed below.
			BuiltInFormatCodes.Clear();
			// Id "0" maps to the empty code, which FormatCategoryByCode in turn maps to General.
			BuiltInFormatCodes.Set("0", "");
			BuiltInFormatCodes.Set("1", "0");
			BuiltInFormatCodes.Set("2", "0.00");
			BuiltInFormatCodes.Set("3", "#,##0");
			BuiltInFormatCodes.Set("4", "#,##0.00");
			BuiltInFormatCodes.Set("9", "0%");
			BuiltInFormatCodes.Set("10", "0.00%");
			BuiltInFormatCodes.Set("11", "0.00E+00");
			BuiltInFormatCodes.Set("12", "# ?/?");
			BuiltInFormatCodes.Set("13", "# ??/??");
			BuiltInFormatCodes.Set("14", "m/d/yyyy");
			BuiltInFormatCodes.Set("15", "d-mmm-yy");
			BuiltInFormatCodes.Set("16", "d-mmm");
			BuiltInFormatCodes.Set("17", "mmm-yy");
			BuiltInFormatCodes.Set("18", "h:mm AM/PM");
			BuiltInFormatCodes.Set("19", "h:mm:ss AM/PM");
			BuiltInFormatCodes.Set("20", "h:mm");
			BuiltInFormatCodes.Set("21", "h:mm:ss");
			BuiltInFormatCodes.Set("22", "m/d/yyyy h:mm");
			BuiltInFormatCodes.Set("31", "yyyy/m/d");
			BuiltInFormatCodes.Set("37", "#,##0_);(#,##0)");
			BuiltInFormatCodes.Set("38", "#,##0_);[Red](#,##0)");
			BuiltInFormatCodes.Set("39", "#,##0.00_);(#,##0.00)");
			BuiltInFormatCodes.Set("40", "#,##0.00_);[Red](#,##0.00)");
			BuiltInFormatCodes.Set("45", "mm:ss");
			BuiltInFormatCodes.Set("46", "[h]:mm:ss");
			BuiltInFormatCodes.Set("47", "mm:ss.0");
			BuiltInFormatCodes.Set("48", "##0.0E+0");
			BuiltInFormatCodes.Set("49", "@");
		}

		private static void InitializeFormatCategories()
		{
			// Codes are matched as whole strings, so a variant such as "h:mm;@" needs its own
			// entry next to "h:mm". A second Set for a key that already exists would replace its
			// category.
			FormatCategoryByCode.Clear();
			FormatCategoryByCode.Set("", "General");
			FormatCategoryByCode.Set("0", "General");
			FormatCategoryByCode.Set("0.00%", "Percentage");
			FormatCategoryByCode.Set("0.00E+00", "Scientific");
			FormatCategoryByCode.Set("# ?/?", "Fraction");
			FormatCategoryByCode.Set("# ??/??", "Fraction");
			FormatCategoryByCode.Set("m/d/yyyy", "Date&Time");
			FormatCategoryByCode.Set("d-mmm-yy", "Date&Time");
			FormatCategoryByCode.Set("d-mmm", "Date&Time");
			FormatCategoryByCode.Set("yyyy/m/d", "Date&Time");
			FormatCategoryByCode.Set("0.00;[Red]0.00", "Number");
			FormatCategoryByCode.Set("0.00_);\\(0.00\\)", "Number");
			FormatCategoryByCode.Set("0.00_);[Red]\\(0.00\\)", "Number");
			FormatCategoryByCode.Set("#,##0.00;[Red]#,##0.00", "Number");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0.00", "Currency");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0.00;[Red]&quot;$&quot;#,##0.00", "Currency");
			FormatCategoryByCode.Set("mmm-yy", "Date&Time");
			FormatCategoryByCode.Set("[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy", "Date&Time");
			FormatCategoryByCode.Set("m/d;@", "Date&Time");
			FormatCategoryByCode.Set("m/d/yy;@", "Date&Time");
			FormatCategoryByCode.Set("mm/dd/yy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]d\\-mmm;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]d\\-mmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]mmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]mmmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]mmmm\\ d\\,\\ yyyy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]m/d/yy\\ h:mm\\ AM/PM;@", "Date&Time");
			FormatCategoryByCode.Set("h:mm AM/PM", "Date&Time");
			FormatCategoryByCode.Set("h:mm:ss AM/PM", "Date&Time");
			FormatCategoryByCode.Set("h:mm", "Date&Time");
			FormatCategoryByCode.Set("m/d/yy\\ h:mm;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]mmmmm;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]mmmmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]d\\-mmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("m/d/yyyy;@", "Date&Time");
			FormatCategoryByCode.Set("yyyy/m/d;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]d\\-mmm\\-yyyy;@", "Date&Time");
			FormatCategoryByCode.Set("[$-F400]h:mm:ss\\ AM/PM", "Date&Time");
			FormatCategoryByCode.Set("h:mm;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]h:mm\\ AM/PM;@", "Date&Time");
			FormatCategoryByCode.Set("h:mm:ss;@", "Date&Time");
			FormatCategoryByCode.Set("[$-409]h:mm:ss\\ AM/PM;@", "Date&Time");
			FormatCategoryByCode.Set("mm:ss.0;@", "Date&Time");
			FormatCategoryByCode.Set("[h]:mm:ss;@", "Date&Time");
			FormatCategoryByCode.Set("[$-40C]d\\-mmm;@", "Date&Time");
			FormatCategoryByCode.Set("#\\ ???/???", "Fraction");
			FormatCategoryByCode.Set("#\\ ?/2", "Fraction");
			FormatCategoryByCode.Set("#\\ ?/4", "Fraction");
			FormatCategoryByCode.Set("#\\ ?/8", "Fraction");
			FormatCategoryByCode.Set("#\\ ??/16", "Fraction");
			FormatCategoryByCode.Set("#\\ ?/10", "Fraction");
			FormatCategoryByCode.Set("#\\ ??/100", "Fraction");
			FormatCategoryByCode.Set("00000", "Special");
			FormatCategoryByCode.Set("0.00", "Number");
			FormatCategoryByCode.Set("00000\\-0000", "Special");
			FormatCategoryByCode.Set("[&lt;=9999999]###\\-####;\\(###\\)\\ ###\\-####", "Special");
			FormatCategoryByCode.Set("000\\-00\\-0000", "Special");
			FormatCategoryByCode.Set("h:mm:ss", "Date&Time");
			FormatCategoryByCode.Set("m/d/yyyy h:mm", "Date&Time");
			FormatCategoryByCode.Set("#,##0", "Number");
			FormatCategoryByCode.Set("#,##0_);(#,##0)", "Number");
			FormatCategoryByCode.Set("#,##0_);[Red](#,##0)", "Number");
			FormatCategoryByCode.Set("#,##0.00_);(#,##0.00)", "Number");
			FormatCategoryByCode.Set("#,##0.00", "Number");
			FormatCategoryByCode.Set("#,##0.00_);[Red](#,##0.00)", "Number");
			FormatCategoryByCode.Set("_(* #,##0_);_(* \\(#,##0\\);_(* &quot;-&quot;_);_(@_)", "Number");
			FormatCategoryByCode.Set("_(&quot;$&quot;* #,##0_);_(&quot;$&quot;* \\(#,##0\\);_(&quot;$&quot;* &quot;-&quot;_);_(@_)", "Currency");
			FormatCategoryByCode.Set("_(* #,##0.00_);_(* \\(#,##0.00\\);_(* &quot;-&quot;??_);_(@_)", "Number");
			FormatCategoryByCode.Set("_(&quot;$&quot;* #,##0.00_);_(&quot;$&quot;* \\(#,##0.00\\);_(&quot;$&quot;* &quot;-&quot;??_);_(@_)", "Currency");
			FormatCategoryByCode.Set("mm:ss", "Date&Time");
			FormatCategoryByCode.Set("[h]:mm:ss", "Date&Time");
			FormatCategoryByCode.Set("mm:ss.0", "Date&Time");
			FormatCategoryByCode.Set("##0.0E+0", "Scientific");
			FormatCategoryByCode.Set("@", "Text");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0_);\\(&quot;$&quot;#,##0\\)", "Currency");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0_);[Red]\\(&quot;$&quot;#,##0\\)", "Currency");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0.00_);\\(&quot;$&quot;#,##0.00\\)", "Currency");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0.00_);[Red]\\(&quot;$&quot;#,##0.00\\)", "Currency");
			FormatCategoryByCode.Set("&quot;¥&quot;#,##0.00", "Currency");
			FormatCategoryByCode.Set("0%", "Percentage");
			FormatCategoryByCode.Set("[$-409]dd\\-mmm\\-yy;@", "Date&Time");
			FormatCategoryByCode.Set("0.0000", "Number");
			FormatCategoryByCode.Set("0.0", "Number");
			FormatCategoryByCode.Set("0.000", "Number");
			FormatCategoryByCode.Set("0.00000", "Number");
			FormatCategoryByCode.Set("0.000000", "Number");
			FormatCategoryByCode.Set("0.0000000", "Number");
			FormatCategoryByCode.Set("0.00000000", "Number");
			FormatCategoryByCode.Set("&quot;$&quot;#,##0.00;\\-&quot;$&quot;#,##0.00", "Currency");
			FormatCategoryByCode.Set("\\$#,##0_);\\(\\$#,##0\\)", "Currency");
			FormatCategoryByCode.Set("\\$#,##0_);[Red]\\(\\$#,##0\\)", "Currency");
			FormatCategoryByCode.Set("\\$#,##0.00_);[Red]\\(\\$#,##0.00\\)", "Currency");
			FormatCategoryByCode.Set("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;", "Currency");
			FormatCategoryByCode.Set("#,##0_-\\ &quot;\\&quot;;[Red]#,##0\\-\\ &quot;\\&quot;", "Currency");
			FormatCategoryByCode.Set("#,##0.00_-\\ &quot;\\&quot;;#,##0.00\\-\\ &quot;\\&quot;", "Currency");
			FormatCategoryByCode.Set("#,##0.00_-\\ &quot;\\&quot;;[Red]#,##0.00\\-\\ &quot;\\&quot;", "Currency");
			FormatCategoryByCode.Set("###.#", "Number");
		}

		/// <summary>
		/// Returns null rather than throwing for an unknown id; for example "2" gives "0.00" and
		/// "5" gives null.
		/// </summary>
		public static string FindBuiltInFormat(string formatId)
		{
			if (BuiltInFormatCodes.ContainsKey(formatId))
			{
				return BuiltInFormatCodes.Get(formatId);
			}
			return null;
		}

		/// <summary>
		/// Does the reverse lookup by a linear scan of the keys, and the ContainsValue check lets
		/// an absent code return null without scanning. For example "0.00%" yields "10", and ""
		/// yields "0".
		/// </summary>
		public static string FindBuiltInFormatId(string formatCode)
		{
			if (BuiltInFormatCodes.ContainsValue(formatCode))
			{
				foreach (string key in BuiltInFormatCodes.Keys())
				{
					if (BuiltInFormatCodes.Get(key).Equals(formatCode))
					{
						return key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps a format code to a display category. An exact table match wins; otherwise a code
		/// that SpreadsheetHelpers.ClassifyFormat reports as "date" is Date&amp;Time, and anything
		/// else is Unknown. For example "0%" gives Percentage from the table without calling
		/// ClassifyFormat.
		/// </summary>
		public static string GetCurrentElementValue(string formatCode)
		{
			if (FormatCategoryByCode.ContainsKey(formatCode))
			{
				return FormatCategoryByCode.Get(formatCode);
			}
			if (SpreadsheetHelpers.ClassifyFormat(formatCode).Equals("date"))
			{
				return "Date&Time";
			}
			return "Unknown";
		}

		/// <summary>
		/// Only sets up state here; attribute values are read later, at the matching end tag in
		/// OnEndElement.
		/// </summary>
		protected internal override void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (localName.Equals("cellStyleXfs"))
			{
				this.section = 1;
				return;
			}
			if (localName.Equals("cellXfs"))
			{
				this.section = 2;
				return;
			}
			if (localName.Equals("fonts"))
			{
				this.section = 4;
				return;
			}
			if (localName.Equals("fills"))
			{
				this.section = 5;
				return;
			}
			if (localName.Equals("borders"))
			{
				this.section = 3;
				return;
			}
			if (localName.Equals("numFmts"))
			{
				this.section = 6;
				return;
			}
			// Edge names count only directly inside a border. They move section from 3 to the
			// edge's own value, so the nested color element is routed to that edge; elsewhere
			// these names change nothing.
			if (localName.Equals("left") && this.section == 3)
			{
				this.section = 7;
				return;
			}
			if (localName.Equals("right") && this.section == 3)
			{
				this.section = 8;
				return;
			}
			if (localName.Equals("top") && this.section == 3)
			{
				this.section = 9;
				return;
			}
			if (localName.Equals("bottom") && this.section == 3)
			{
				this.section = 10;
				return;
			}
			// A new record is started for each font, fill, border or xf element, whatever the
			// section. OnEndElement stores it only inside the matching list, so a font under dxfs,
			// for example, is started but never stored.
			if (localName.Equals("font"))
			{
				currentFont = new FontInfo();
				return;
			}
			if (localName.Equals("fill"))
			{
				currentFill = new FillInfo();
				return;
			}
			if (localName.Equals("border"))
			{
				currentBorder = new BorderInfo();
				return;
			}
			if (localName.Equals("xf"))
			{
				currentCellFormat = new CellFormatInfo();
				return;
			}
			// These elements have their markup taken with GetCurrentText when they end.
			// gradientFill, start, end, vertical, horizontal, diagonal, protection and an extLst
			// inside an xf go into their parent record; cellStyles, colors, dxfs, tableStyles and
			// a top-level extLst are kept at stylesheet level.
			if (localName.Equals("gradientFill") || localName.Equals("start") || localName.Equals("end") || localName.Equals("vertical") || localName.Equals("horizontal") || localName.Equals("diagonal") || localName.Equals("protection") || localName.Equals("extLst") || localName.Equals("cellStyles") || localName.Equals("colors") || localName.Equals("dxfs") || localName.Equals("tableStyles"))
			{
				MarkPreserved();
			}
		}

		/// <summary>
		/// Dispatches on the element name and the section through one else-if chain, so only the
		/// first matching branch runs. Any exception is rethrown wrapped in EngineException,
		/// including the null record that results when a child such as sz ends inside fonts but
		/// outside any font element.
		/// </summary>
		protected internal override void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			try
			{
				// Closing any tracked list returns section to 0, which the stylesheet-level
				// colors, dxfs, tableStyles and extLst branches further down require.
				if (localName.Equals("cellStyleXfs"))
				{
					this.section = 0;
				}
				else
				{
					if (localName.Equals("cellXfs"))
					{
						this.section = 0;
					}
					else
					{
						if (localName.Equals("fonts"))
						{
							this.section = 0;
						}
						else
						{
							if (localName.Equals("fills"))
							{
								this.section = 0;
							}
							else
							{
								if (localName.Equals("borders"))
								{
									this.section = 0;
								}
								else
								{
									if (localName.Equals("numFmts"))
									{
										this.section = 0;
									}
									else
									{
										// Each numFmt becomes an id/code pair, which
										// GetFormatCodeById later uses to resolve the numFmtId
										// attribute of an xf.
										if (object.Equals(localName, "numFmt") && this.section == 6)
										{
											NumberFormatInfo2 numberFormat = new NumberFormatInfo2(base.GetCurrentElementValue("numFmtId"), base.GetCurrentElementValue("formatCode"));
											numberFormats.AddFormat(numberFormat);
										}
										else
										{
											// The font is complete at its own end tag, because
											// children such as sz and name end earlier and have
											// already filled it.
											if (object.Equals(localName, "font") && this.section == 4)
											{
												fonts.AddFont(currentFont);
												currentFont = null;
											}
											else
											{
												if (object.Equals(localName, "sz") && this.section == 4)
												{
													currentFont.Size = base.GetCurrentElementValue("val");
												}
												else
												{
													if (object.Equals(localName, "name") && this.section == 4)
													{
														currentFont.Name = base.GetCurrentElementValue("val");
													}
													else
													{
														if (object.Equals(localName, "b") && this.section == 4)
														{
															// An empty val counts as "1", so a bare <b/> turns
															// the flag on; any other value is taken from
															// GetOptionValue.
															currentFont.Italic = (base.GetCurrentElementValue("val").Equals("") ? "1" : this.GetOptionValue("val"));
														}
														else
														{
															if (object.Equals(localName, "i") && this.section == 4)
															{
																currentFont.Bold = (base.GetCurrentElementValue("val").Equals("") ? "1" : this.GetOptionValue("val"));
															}
															else
															{
																if (object.Equals(localName, "strike") && this.section == 4)
																{
																	currentFont.Strike = (base.GetCurrentElementValue("val").Equals("") ? "1" : this.GetOptionValue("val"));
																}
																else
																{
																	if (object.Equals(localName, "vertAlign") && this.section == 4)
																	{
																		currentFont.VerticalAlign = base.GetCurrentElementValue("val");
																	}
																	else
																	{
																		if (object.Equals(localName, "u") && this.section == 4)
																		{
																			// A bare <u/> means single underline; otherwise the
																			// val text is kept as given, for example "double".
																			currentFont.Underline = (base.GetCurrentElementValue("val").Equals("") ? "single" : base.GetCurrentElementValue("val"));
																		}
																		else
																		{
																			if (object.Equals(localName, "color") && this.section == 4)
																			{
																				// A color is stored as one packed string of its five
																				// attributes. With only rgb="FF0000FF" present and
																				// the others read as empty, the result is
																				// "auto=;indexed=;rgb=FF0000FF;tint=;theme=". The
																				// all-empty form is the one ToFill and
																				// AddDefaultStyles treat as no color.
																				currentFont.Color = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																				{
																					base.GetCurrentElementValue("auto"),
																					base.GetCurrentElementValue("indexed"),
																					base.GetCurrentElementValue("rgb"),
																					base.GetCurrentElementValue("tint"),
																					base.GetCurrentElementValue("theme")
																				});
																			}
																			else
																			{
																				// charset, family, outline, shadow, condense, extend
																				// and scheme each append GetCurrentText() to Scheme,
																				// so Scheme collects their text in document order.
																				if (object.Equals(localName, "charset") && this.section == 4)
																				{
																					currentFont.Scheme += GetCurrentText();
																				}
																				else
																				{
																					if (object.Equals(localName, "family") && this.section == 4)
																					{
																						currentFont.Scheme += GetCurrentText();
																					}
																					else
																					{
																						if (object.Equals(localName, "outline") && this.section == 4)
																						{
																							currentFont.Scheme += GetCurrentText();
																						}
																						else
																						{
																							if (object.Equals(localName, "shadow") && this.section == 4)
																							{
																								currentFont.Scheme += GetCurrentText();
																							}
																							else
																							{
																								if (object.Equals(localName, "condense") && this.section == 4)
																								{
																									currentFont.Scheme += GetCurrentText();
																								}
																								else
																								{
																									if (object.Equals(localName, "extend") && this.section == 4)
																									{
																										currentFont.Scheme += GetCurrentText();
																									}
																									else
																									{
																										if (object.Equals(localName, "scheme") && this.section == 4)
																										{
																											currentFont.Scheme += GetCurrentText();
																										}
																										else
																										{
																											// A fill is stored when it closes, after patternFill
																											// and its fgColor and bgColor children have ended
																											// and filled it.
																											if (object.Equals(localName, "fill") && this.section == 5)
																											{
																												this.fills.AddFill(currentFill);
																												currentFill = null;
																											}
																											else
																											{
																												if (object.Equals(localName, "patternFill") && this.section == 5)
																												{
																													currentFill.PatternType = base.GetCurrentElementValue("patternType");
																												}
																												else
																												{
																													if (object.Equals(localName, "fgColor") && this.section == 5)
																													{
																														currentFill.ForegroundColor = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																														{
																															base.GetCurrentElementValue("auto"),
																															base.GetCurrentElementValue("indexed"),
																															base.GetCurrentElementValue("rgb"),
																															base.GetCurrentElementValue("tint"),
																															base.GetCurrentElementValue("theme")
																														});
																													}
																													else
																													{
																														if (object.Equals(localName, "bgColor") && this.section == 5)
																														{
																															currentFill.BackgroundColor = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																															{
																																base.GetCurrentElementValue("auto"),
																																base.GetCurrentElementValue("indexed"),
																																base.GetCurrentElementValue("rgb"),
																																base.GetCurrentElementValue("tint"),
																																base.GetCurrentElementValue("theme")
																															});
																														}
																														else
																														{
																															if (object.Equals(localName, "gradientFill") && this.section == 5)
																															{
																																// A gradient fill is kept only as raw markup in
																																// ExtraXml; no pattern or color fields are set from
																																// it.
																																currentFill.ExtraXml = GetCurrentText();
																															}
																															else
																															{
																																if (object.Equals(localName, "border") && this.section == 3)
																																{
																																	// The diagonal and outline flags are attributes of
																																	// the border element itself, read at its end tag.
																																	// Each is set only for the exact value "1", so
																																	// "true" or "0" leaves the flag as BorderInfo
																																	// constructed it.
																																	if (base.GetCurrentElementValue("diagonalDown").Equals("1"))
																																	{
																																		currentBorder.DiagonalDown = true;
																																	}
																																	if (base.GetCurrentElementValue("diagonalUp").Equals("1"))
																																	{
																																		currentBorder.DiagonalUp = true;
																																	}
																																	if (base.GetCurrentElementValue("outline").Equals("1"))
																																	{
																																		currentBorder.Outline = true;
																																	}
																																	borders.AddBorder(currentBorder);
																																	currentBorder = null;
																																}
																																else
																																{
																																	if (object.Equals(localName, "left") && this.section == 7)
																																	{
																																		// The edge style is copied only when present, and
																																		// section goes back to 3 so that the next edge, or
																																		// the closing border, is recognised.
																																		if (base.GetCurrentElementValue("style").Length > 0)
																																		{
																																			currentBorder.Left.Style = base.GetCurrentElementValue("style");
																																		}
																																		this.section = 3;
																																	}
																																	else
																																	{
																																		if (object.Equals(localName, "right") && this.section == 8)
																																		{
																																			if (base.GetCurrentElementValue("style").Length > 0)
																																			{
																																				currentBorder.Right.Style = base.GetCurrentElementValue("style");
																																			}
																																			this.section = 3;
																																		}
																																		else
																																		{
																																			if (object.Equals(localName, "top") && this.section == 9)
																																			{
																																				if (base.GetCurrentElementValue("style").Length > 0)
																																				{
																																					currentBorder.Top.Style = base.GetCurrentElementValue("style");
																																				}
																																				this.section = 3;
																																			}
																																			else
																																			{
																																				if (object.Equals(localName, "bottom") && this.section == 10)
																																				{
																																					if (base.GetCurrentElementValue("style").Length > 0)
																																					{
																																						currentBorder.Bottom.Style = base.GetCurrentElementValue("style");
																																					}
																																					this.section = 3;
																																				}
																																				else
																																				{
																																					if (object.Equals(localName, "start") && this.section == 3)
																																					{
																																						// start, end, vertical and horizontal inside a
																																						// border are appended to ExtraXml as raw markup in
																																						// document order.
																																						currentBorder.ExtraXml += GetCurrentText();
																																					}
																																					else
																																					{
																																						if (object.Equals(localName, "end") && this.section == 3)
																																						{
																																							currentBorder.ExtraXml += GetCurrentText();
																																						}
																																						else
																																						{
																																							if (object.Equals(localName, "vertical") && this.section == 3)
																																							{
																																								currentBorder.ExtraXml += GetCurrentText();
																																							}
																																							else
																																							{
																																								if (object.Equals(localName, "horizontal") && this.section == 3)
																																								{
																																									currentBorder.ExtraXml += GetCurrentText();
																																								}
																																								else
																																								{
																																									// A diagonal that is only <diagonal/> after trimming
																																									// adds nothing to ExtraXml and matches none of the
																																									// later branches either.
																																									if (object.Equals(localName, "diagonal") && this.section == 3 && !GetCurrentText().Trim().Equals("<diagonal/>"))
																																									{
																																										currentBorder.ExtraXml += GetCurrentText();
																																									}
																																									else
																																									{
																																										// Inside an edge, the section value 7 to 10 picks
																																										// the edge that receives the color. A font color
																																										// matched earlier only because section was 4 there.
																																										if (object.Equals(localName, "color") && this.section == 7)
																																										{
																																											currentBorder.Left.Color = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																																											{
																																												base.GetCurrentElementValue("auto"),
																																												base.GetCurrentElementValue("indexed"),
																																												base.GetCurrentElementValue("rgb"),
																																												base.GetCurrentElementValue("tint"),
																																												base.GetCurrentElementValue("theme")
																																											});
																																										}
																																										else
																																										{
																																											if (object.Equals(localName, "color") && this.section == 8)
																																											{
																																												currentBorder.Right.Color = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																																												{
																																													base.GetCurrentElementValue("auto"),
																																													base.GetCurrentElementValue("indexed"),
																																													base.GetCurrentElementValue("rgb"),
																																													base.GetCurrentElementValue("tint"),
																																													base.GetCurrentElementValue("theme")
																																												});
																																											}
																																											else
																																											{
																																												if (object.Equals(localName, "color") && this.section == 9)
																																												{
																																													currentBorder.Top.Color = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																																													{
																																														base.GetCurrentElementValue("auto"),
																																														base.GetCurrentElementValue("indexed"),
																																														base.GetCurrentElementValue("rgb"),
																																														base.GetCurrentElementValue("tint"),
																																														base.GetCurrentElementValue("theme")
																																													});
																																												}
																																												else
																																												{
																																													if (object.Equals(localName, "color") && this.section == 10)
																																													{
																																														currentBorder.Bottom.Color = SpreadsheetHelpers.FormatWith("auto={0};indexed={1};rgb={2};tint={3};theme={4}", new string[]
																																														{
																																															base.GetCurrentElementValue("auto"),
																																															base.GetCurrentElementValue("indexed"),
																																															base.GetCurrentElementValue("rgb"),
																																															base.GetCurrentElementValue("tint"),
																																															base.GetCurrentElementValue("theme")
																																														});
																																													}
																																													else
																																													{
																																														if (object.Equals(localName, "xf"))
																																														{
																																															// cellStyleXfs and cellXfs hold xf elements with the
																																															// same attributes, so one reader fills the record
																																															// and the section decides which list keeps it. An xf
																																															// outside those two lists is ignored.
																																															if (this.section == 1 || this.section == 2)
																																															{
																																																// The ids are copied as attribute text for later
																																																// lookups by GetCellFormat and the cellStyles
																																																// handler. Each boolean flag below is set only when
																																																// its attribute reads exactly "1".
																																																currentCellFormat.NumFmtId = base.GetCurrentElementValue("numFmtId");
																																																currentCellFormat.FontId = base.GetCurrentElementValue("fontId");
																																																currentCellFormat.FillId = base.GetCurrentElementValue("fillId");
																																																currentCellFormat.BorderId = base.GetCurrentElementValue("borderId");
																																																currentCellFormat.XfId = base.GetCurrentElementValue("xfId");
																																																if (base.GetCurrentElementValue("quotePrefix").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyProtection = true;
																																																}
																																																if (base.GetCurrentElementValue("pivotButton").Equals("1"))
																																																{
																																																	currentCellFormat.QuotePrefix = true;
																																																}
																																																if (base.GetCurrentElementValue("applyNumberFormat").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyNumberFormat = true;
																																																}
																																																if (base.GetCurrentElementValue("applyFont").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyFont = true;
																																																}
																																																if (base.GetCurrentElementValue("applyFill").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyFill = true;
																																																}
																																																if (base.GetCurrentElementValue("applyBorder").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyBorder = true;
																																																}
																																																if (base.GetCurrentElementValue("applyAlignment").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyAlignment = true;
																																																}
																																																if (base.GetCurrentElementValue("applyProtection").Equals("1"))
																																																{
																																																	currentCellFormat.ApplyStyleFlag = true;
																																																}
																																																if (this.section == 1)
																																																{
																																																	this.cellStyleFormats.Add(currentCellFormat);
																																																}
																																																else
																																																{
																																																	this.cellFormats.AddCellFormat(currentCellFormat);
																																																}
																																																currentCellFormat = null;
																																															}
																																														}
																																														else
																																														{
																																															if (object.Equals(localName, "alignment"))
																																															{
																																																if (this.section == 1 || this.section == 2)
																																																{
																																																	// alignment ends before its parent xf, so its values
																																																	// land in the record that the xf end tag then
																																																	// stores. Text attributes are copied as read, with
																																																	// no check.
																																																	if (base.GetCurrentElementValue("wrapText").Equals("1"))
																																																	{
																																																		currentCellFormat.WrapText = true;
																																																	}
																																																	if (base.GetCurrentElementValue("justifyLastLine").Equals("1"))
																																																	{
																																																		currentCellFormat.JustifyLastLine = true;
																																																	}
																																																	if (base.GetCurrentElementValue("shrinkToFit").Equals("1"))
																																																	{
																																																		currentCellFormat.ShrinkToFit = true;
																																																	}
																																																	currentCellFormat.TextRotation = base.GetCurrentElementValue("textRotation");
																																																	currentCellFormat.HorizontalAlign = base.GetCurrentElementValue("horizontal");
																																																	currentCellFormat.VerticalAlign = base.GetCurrentElementValue("vertical");
																																																	currentCellFormat.Indent = base.GetCurrentElementValue("indent");
																																																	currentCellFormat.RelativeIndent = base.GetCurrentElementValue("relativeIndent");
																																																	currentCellFormat.ReadingOrder = base.GetCurrentElementValue("readingOrder");
																																																}
																																															}
																																															else
																																															{
																																																if (object.Equals(localName, "protection"))
																																																{
																																																	if (this.section == 1 || this.section == 2)
																																																	{
																																																		// The whole protection element is kept as markup;
																																																		// GetCellFormat and the cellStyles handler pass it
																																																		// on through SetKindName.
																																																		currentCellFormat.ProtectionXml = GetCurrentText();
																																																	}
																																																}
																																																else
																																																{
																																																	// An extLst inside an xf belongs to that record; the
																																																	// top-level extLst branch further down applies only
																																																	// when section is 0.
																																																	if (object.Equals(localName, "extLst") && (this.section == 1 || this.section == 2))
																																																	{
																																																		currentCellFormat.ExtraXml = GetCurrentText();
																																																	}
																																																	else
																																																	{
																																																		// Resolves the first style xf through the font,
																																																		// fill, border and number format tables, so those
																																																		// lists and cellStyleXfs have to be read first. In
																																																		// the styles part, cellStyles comes after them.
																																																		if (object.Equals(localName, "cellStyles"))
																																																		{
																																																			// Only the first cellStyleXfs entry is used. With
																																																			// none, defaultFormat keeps its value, but the
																																																			// cellStyles markup is still stored below.
																																																			if (this.cellStyleFormats.o() > 0)
																																																			{
																																																				CellFormatInfo baseFormat = (CellFormatInfo)this.cellStyleFormats.T(0);
																																																				CellFormat2 style = new CellFormat2();
																																																				string formatCode = this.numberFormats.GetFormatCodeById(baseFormat.NumFmtId);
																																																				style.SetValue(formatCode);
																																																				// Unlike GetCellFormat, this looks the font up even
																																																				// when fontId is "0", and the fill and border need
																																																				// only a non-empty id.
																																																				FontInfo font = (FontInfo)this.fonts.GetFont(AttributeMatcher.ParseInt(baseFormat.FontId, 0));
																																																				style.SetTitle(font.Name);
																																																				double[] size = new double[1];
																																																				if (SpreadsheetHelpers.TryParseDouble(font.Size, size))
																																																				{
																																																					style.SetScale(size[0]);
																																																				}
																																																				style.SetOrder(SpreadsheetHelpers.ParseBoolFlags(font.Italic, font.Bold));
																																																				style.SetPriority(SpreadsheetHelpers.ParseVertAlign(font.Strike, font.VerticalAlign));
																																																				style.SetDescription(font.Color);
																																																				style.SetCapacity(SpreadsheetHelpers.ParseUnderline(font.Underline));
																																																				if (baseFormat.FillId != null && baseFormat.FillId.Length > 0)
																																																				{
																																																					FillInfo fill = (FillInfo)this.fills.GetFill(AttributeMatcher.ParseInt(baseFormat.FillId, 0));
																																																					style.SetLabel(fill.BackgroundColor);
																																																					style.SetComment(fill.ForegroundColor);
																																																					if (!fill.PatternType.Equals(""))
																																																					{
																																																						style.SetFormat(fill.PatternType);
																																																					}
																																																				}
																																																				if (baseFormat.BorderId != null && baseFormat.BorderId.Length > 0)
																																																				{
																																																					BorderInfo border = (BorderInfo)this.borders.GetBorder(AttributeMatcher.ParseInt(baseFormat.BorderId, 0));
																																																					// Edge styles pass through ParseBorderStyle into the
																																																					// SetFontId, SetFillId, SetBorderId and
																																																					// SetNumberFormatId slots for left, right, top and
																																																					// bottom, each paired with its color setter. This is
																																																					// the layout ToBorder reads back.
																																																					style.SetFontId(SpreadsheetHelpers.ParseBorderStyle(border.Left.Style));
																																																					style.SetForegroundColor(border.Left.Color);
																																																					style.SetFillId(SpreadsheetHelpers.ParseBorderStyle(border.Right.Style));
																																																					style.SetBackgroundColor(border.Right.Color);
																																																					style.SetBorderId(SpreadsheetHelpers.ParseBorderStyle(border.Top.Style));
																																																					style.SetTopBorderColor(border.Top.Color);
																																																					style.SetNumberFormatId(SpreadsheetHelpers.ParseBorderStyle(border.Bottom.Style));
																																																					style.SetDefaultText(border.Bottom.Color);
																																																				}
																																																				style.SetHidden(baseFormat.WrapText);
																																																				// An empty textRotation means 0; otherwise the text
																																																				// is parsed, so "90" gives 90.
																																																				style.SetRevisionCount(baseFormat.TextRotation.Equals("") ? 0 : AttributeMatcher.ParseInt(baseFormat.TextRotation, 0));
																																																				style.SetKindName(baseFormat.ProtectionXml);
																																																				style.SetGroupCount(SpreadsheetHelpers.ParseHorizontalAlign(baseFormat.HorizontalAlign));
																																																				style.SetOutlineLevel(SpreadsheetHelpers.ParseVerticalAlign(baseFormat.VerticalAlign));
																																																				// A style equal to CellFormat2.Empty is not kept, so
																																																				// AddDefaultStyles falls back to CellFormat2.Empty
																																																				// directly.
																																																				if (!style.IsEqualTo(CellFormat2.Empty))
																																																				{
																																																					this.defaultFormat = style;
																																																				}
																																																			}
																																																			this.cellStylesXml = GetCurrentText();
																																																		}
																																																		else
																																																		{
																																																			// These stylesheet-level blocks are captured only
																																																			// outside any tracked list, which section 0 signals.
																																																			if (object.Equals(localName, "colors") && this.section == 0)
																																																			{
																																																				this.colorsXml = GetCurrentText();
																																																			}
																																																			else
																																																			{
																																																				if (object.Equals(localName, "dxfs") && this.section == 0)
																																																				{
																																																					this.dxfsXml = GetCurrentText();
																																																				}
																																																				else
																																																				{
																																																					if (object.Equals(localName, "tableStyles") && this.section == 0)
																																																					{
																																																						this.tableStylesXml = GetCurrentText();
																																																					}
																																																					else
																																																					{
																																																						if (object.Equals(localName, "extLst") && this.section == 0)
																																																						{
																																																							this.extLstXml = GetCurrentText();
																																																						}
																																																					}
																																																				}
																																																			}
																																																		}
																																																	}
																																																}
																																															}
																																														}
																																													}
																																												}
																																											}
																																										}
																																									}
																																								}
																																							}
																																						}
																																					}
																																				}
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new EngineException(ex);
			}
		}

		/// <summary>
		/// Rebuilds a BorderInfo from the slots that GetCellFormat filled, turning each stored
		/// style code back into a style name with BorderStyleName and copying the packed color
		/// string unchanged.
		/// </summary>
		private BorderInfo ToBorder(CellFormat2 format)
		{
			return new BorderInfo
			{
				Left = 
				{
					Style = SpreadsheetHelpers.BorderStyleName(format.GetFontId()),
					Color = format.GetForegroundColor()
				},
				Right = 
				{
					Style = SpreadsheetHelpers.BorderStyleName(format.GetFillId()),
					Color = format.GetBackgroundColor()
				},
				Top = 
				{
					Style = SpreadsheetHelpers.BorderStyleName(format.GetBorderId()),
					Color = format.GetTopBorderColor()
				},
				Bottom = 
				{
					Style = SpreadsheetHelpers.BorderStyleName(format.GetNumberFormatId()),
					Color = format.GetDefaultText()
				}
			};
		}

		/// <summary>
		/// Rebuilds a FontInfo from the codes GetCellFormat stored. Priority combines strike with
		/// vertical alignment, order combines the two flag fields, and count selects the underline
		/// name. For example priority 4 gives Strike "1" with superscript, order 3 sets both flags
		/// to "1", and count 2 gives "double". Codes outside the handled values leave those fields
		/// as FontInfo constructed them.
		/// </summary>
		private FontInfo ToFont(CellFormat2 format)
		{
			FontInfo font = new FontInfo();
			font.Name = format.GetTitle();
			font.Size = format.GetScale() + "";
			if (format.GetPriority() == 0)
			{
				font.Strike = "0";
			}
			else
			{
				if (format.GetPriority() == 1)
				{
					font.Strike = "1";
				}
				else
				{
					if (format.GetPriority() == 5)
					{
						font.Strike = "1";
						font.VerticalAlign = "subscript";
					}
					else
					{
						if (format.GetPriority() == 4)
						{
							font.Strike = "1";
							font.VerticalAlign = "superscript";
						}
						else
						{
							if (format.GetPriority() == 2)
							{
								font.Strike = "0";
								font.VerticalAlign = "superscript";
							}
							else
							{
								if (format.GetPriority() == 3)
								{
									font.Strike = "0";
									font.VerticalAlign = "subscript";
								}
							}
						}
					}
				}
			}
			if (format.GetOrder() == 0)
			{
				font.Italic = "0";
				font.Bold = "0";
			}
			else
			{
				if (format.GetOrder() == 1)
				{
					font.Italic = "1";
					font.Bold = "0";
				}
				else
				{
					if (format.GetOrder() == 2)
					{
						font.Italic = "0";
						font.Bold = "1";
					}
					else
					{
						if (format.GetOrder() == 3)
						{
							font.Italic = "1";
							font.Bold = "1";
						}
					}
				}
			}
			if (format.GetCount() == 0)
			{
				font.Underline = "none";
			}
			else
			{
				if (format.GetCount() == 1)
				{
					font.Underline = "single";
				}
				else
				{
					if (format.GetCount() == 2)
					{
						font.Underline = "double";
					}
					else
					{
						if (format.GetCount() == 3)
						{
							font.Underline = "singleAccounting";
						}
						else
						{
							if (format.GetCount() == 4)
							{
								font.Underline = "doubleAccounting";
							}
						}
					}
				}
			}
			font.Color = format.GetDescription();
			return font;
		}

		/// <summary>
		/// A pattern of "none" becomes "solid" when either color differs from the all-empty packed
		/// form, so the colors take effect. For example, none with an rgb background yields solid,
		/// while none with both colors empty stays none.
		/// </summary>
		private FillInfo ToFill(CellFormat2 format)
		{
			FillInfo fill = new FillInfo();
			fill.ForegroundColor = format.GetComment();
			fill.BackgroundColor = format.GetLabel();
			fill.PatternType = format.GetFormat();
			if (fill.PatternType.Equals("none") && (!fill.BackgroundColor.Equals("auto=;indexed=;rgb=;tint=;theme=") || !fill.ForegroundColor.Equals("auto=;indexed=;rgb=;tint=;theme=")))
			{
				fill.PatternType = "solid";
			}
			return fill;
		}

		/// <summary>
		/// Clears all the collected tables, the lookup caches and the preserved cellStyles and
		/// extLst markup. The colors, dxfs and tableStyles markup and the default format are kept.
		/// </summary>
		public void Reset()
		{
			this.fonts.Clear();
			this.fills.Clear();
			this.borders.Clear();
			this.cellFormats.Clear();
			this.numberFormats.Clear();
			this.cellStyleFormats.Clear();
			this.cellStylesXml = null;
			this.extLstXml = null;
			this.cachedFormatIndex = -1;
			this.cachedFormat = null;
			this.lastFormatIndex = -1;
			this.lastAddedFormat = null;
			// MaxFormatCount is static, so this resets it for every instance, not just this one.
			StyleSheetManager.MaxFormatCount = 200;
		}

		/// <summary>
		/// Returns null until a cellStyles element has produced a style that differs from
		/// CellFormat2.Empty.
		/// </summary>
		public CellFormat2 GetDefaultCellFormat()
		{
			return this.defaultFormat;
		}

		/// <summary>
		/// Registers the default font, fill, border, number format and cell format in their tables
		/// through the GetOrAdd calls, then a gray125 pattern fill. GetCellFormat calls it when
		/// cellFormats is empty, so there is an entry for index lookups to resolve.
		/// </summary>
		public void AddDefaultStyles()
		{
			// Falls back to CellFormat2.Empty, so the tables get entries even when no default
			// style was read.
			CellFormat2 format = (this.defaultFormat == null) ? CellFormat2.Empty : this.defaultFormat;
			BorderInfo border = this.ToBorder(format);
			FillInfo fill = this.ToFill(format);
			FontInfo font = this.ToFont(format);
			NumberFormatInfo2 numberFormat = new NumberFormatInfo2("", format.GetValue());
			int borderId = this.borders.GetOrAddBorder(border);
			int fontId = this.fonts.GetOrAddFont(font);
			int fillId = this.fills.GetOrAddFill(fill);
			CellFormatInfo cellFormat = new CellFormatInfo();
			// Ids are stored as text, the same form the parser copies from attributes, so parsed
			// and generated cell formats can be compared and written alike.
			cellFormat.BorderId = borderId + "";
			cellFormat.FillId = fillId + "";
			cellFormat.FontId = fontId + "";
			cellFormat.NumFmtId = this.numberFormats.GetOrAddFormatId(numberFormat);
			this.cellFormats.GetOrAddCellFormat(cellFormat);
			// gray125 is registered after the default fill. Both of its colors are given the
			// all-empty packed form, the value ToFill treats as no color.
			FillInfo grayFill = new FillInfo();
			grayFill.PatternType = "gray125";
			grayFill.ForegroundColor = "auto=;indexed=;rgb=;tint=;theme=";
			grayFill.BackgroundColor = "auto=;indexed=;rgb=;tint=;theme=";
			grayFill.ExtraXml = "";
			this.fills.GetOrAddFill(grayFill);
		}

		/// <summary>
		/// Emits the parts in the order numFmts, fonts, fills, borders, cellStyleXfs, cellXfs,
		/// cellStyles, dxfs, tableStyles, colors, extLst, which is the element sequence the
		/// SpreadsheetML schema requires; reordering the appends would yield a non-conforming part.
		/// Each count attribute comes from the table written right after it, so counts and entries
		/// stay in step, and numFmts is written even when its count is 0.
		/// </summary>
		public string BuildStyleSheetXml()
		{
			TextBuffer xml = new TextBuffer();
			xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
			xml.Append("<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable=\"x14ac x16r2 xr\" xmlns:x14ac=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac\" xmlns:x16r2=\"http://schemas.microsoft.com/office/spreadsheetml/2015/02/main\" xmlns:xr=\"http://schemas.microsoft.com/office/spreadsheetml/2014/revision\">");
			xml.Append(SpreadsheetHelpers.FormatWith("<numFmts count=\"{0}\">", new string[]
			{
				SpreadsheetHelpers.IntToText(this.numberFormats.Count())
			}));
			xml.Append(this.numberFormats.ToXml());
			xml.Append("</numFmts>");
			xml.Append(SpreadsheetHelpers.FormatWith("<fonts count=\"{0}\">", new string[]
			{
				SpreadsheetHelpers.IntToText(this.fonts.Count())
			}));
			xml.Append(this.fonts.ToXml());
			xml.Append("</fonts>");
			xml.Append(SpreadsheetHelpers.FormatWith("<fills count=\"{0}\">", new string[]
			{
				SpreadsheetHelpers.IntToText(this.fills.Count())
			}));
			xml.Append(this.fills.ToXml());
			xml.Append("</fills>");
			xml.Append(SpreadsheetHelpers.FormatWith("<borders count=\"{0}\">", new string[]
			{
				SpreadsheetHelpers.IntToText(this.borders.Count())
			}));
			xml.Append(this.borders.ToXml());
			xml.Append("</borders>");
			// With no parsed cellStyleXfs, a single all-zero entry is written, which the fallback
			// Normal cell style below refers to through xfId 0.
			if (this.cellStyleFormats.o() == 0)
			{
				xml.Append("  <cellStyleXfs count=\"1\"> <xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" /></cellStyleXfs>");
			}
			else
			{
				xml.Append(SpreadsheetHelpers.FormatWith("<cellStyleXfs count=\"{0}\">", new string[]
				{
					SpreadsheetHelpers.IntToText(this.cellStyleFormats.o())
				}));
				// Style xfs are written from the records as parsed, each through its own WriteXml.
				for (int index = 0; index < this.cellStyleFormats.o(); index++)
				{
					((CellFormatInfo)this.cellStyleFormats.T(index)).WriteXml(xml);
				}
				xml.Append("</cellStyleXfs>");
			}
			xml.Append(SpreadsheetHelpers.FormatWith("<cellXfs count=\"{0}\">", new string[]
			{
				SpreadsheetHelpers.IntToText(this.cellFormats.Count())
			}));
			xml.Append(this.cellFormats.ToXml());
			xml.Append("</cellXfs>");
			// When markup was never read, the fallbacks are a Normal style, an empty dxfs list and
			// default table styles; colors and extLst are simply left out.
			if (this.cellStylesXml == null)
			{
				xml.Append(" <cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\" /></cellStyles>");
			}
			else
			{
				xml.Append(this.cellStylesXml);
			}
			if (this.dxfsXml == null)
			{
				xml.Append("<dxfs count=\"0\" />");
			}
			else
			{
				xml.Append(this.dxfsXml);
			}
			if (this.tableStylesXml == null)
			{
				xml.Append("<tableStyles count=\"0\" defaultTableStyle=\"TableStyleMedium9\" defaultPivotStyle=\"PivotStyleLight16\" />");
			}
			else
			{
				xml.Append(this.tableStylesXml);
			}
			if (this.colorsXml != null)
			{
				xml.Append(this.colorsXml);
			}
			if (this.extLstXml != null)
			{
				xml.Append(this.extLstXml);
			}
			xml.Append("</styleSheet>");
			return xml.ToString();
		}

		/// <summary>
		/// Repeated requests for the same index return a clone of the cached result. The first time
		/// a format is built, a clone is returned as well, so a caller that changes it does not
		/// change the cache.
		/// </summary>
		public CellFormat2 GetCellFormat(int index)
		{
			try
			{
				// The cache is checked before anything else, so a repeat request does no table
				// work. Only Reset, or a lookup of another index, replaces the cached entry.
				if (index == this.cachedFormatIndex)
				{
					return this.cachedFormat.Clone();
				}
				// An empty cellXfs table, for example before any styles were parsed, is seeded
				// with the default styles so the lookup has an entry.
				if (this.cellFormats.Count() == 0)
				{
					this.AddDefaultStyles();
				}
				CellFormatInfo cellFormat = (CellFormatInfo)this.cellFormats.GetCellFormat(index);
				CellFormat2 format = new CellFormat2();
				string formatCode = this.numberFormats.GetFormatCodeById(cellFormat.NumFmtId);
				// An id with no known code becomes "", which GetCurrentElementValue classifies as
				// General.
				if (formatCode == null)
				{
					formatCode = "";
				}
				format.SetValue(formatCode);
				// Id "0" is skipped here and for the fill and border below, so the first entry of
				// each table never contributes, and those fields keep the values CellFormat2 was
				// constructed with.
				if (!cellFormat.FontId.Equals("0"))
				{
					FontInfo font = (FontInfo)this.fonts.GetFont(AttributeMatcher.ParseInt(cellFormat.FontId, 0));
					format.SetTitle(font.Name);
					double[] size = new double[1];
					if (SpreadsheetHelpers.TryParseDouble(font.Size, size))
					{
						format.SetScale(size[0]);
					}
					format.SetOrder(SpreadsheetHelpers.ParseBoolFlags(font.Italic, font.Bold));
					format.SetPriority(SpreadsheetHelpers.ParseVertAlign(font.Strike, font.VerticalAlign));
					format.SetDescription(font.Color);
					format.SetCapacity(SpreadsheetHelpers.ParseUnderline(font.Underline));
				}
				if (!cellFormat.FillId.Equals("0"))
				{
					FillInfo fill = (FillInfo)this.fills.GetFill(AttributeMatcher.ParseInt(cellFormat.FillId, 0));
					format.SetLabel(fill.BackgroundColor);
					format.SetComment(fill.ForegroundColor);
					if (!fill.PatternType.Equals(""))
					{
						format.SetFormat(fill.PatternType);
					}
				}
				if (!cellFormat.BorderId.Equals("0"))
				{
					BorderInfo border = (BorderInfo)this.borders.GetBorder(AttributeMatcher.ParseInt(cellFormat.BorderId, 0));
					format.SetFontId(SpreadsheetHelpers.ParseBorderStyle(border.Left.Style));
					format.SetForegroundColor(border.Left.Color);
					format.SetFillId(SpreadsheetHelpers.ParseBorderStyle(border.Right.Style));
					format.SetBackgroundColor(border.Right.Color);
					format.SetBorderId(SpreadsheetHelpers.ParseBorderStyle(border.Top.Style));
					format.SetTopBorderColor(border.Top.Color);
					format.SetNumberFormatId(SpreadsheetHelpers.ParseBorderStyle(border.Bottom.Style));
					format.SetDefaultText(border.Bottom.Color);
				}
				format.SetHidden(cellFormat.WrapText);
				// An empty rotation is 0 and any other text is parsed, so "45" gives 45.
				format.SetRevisionCount(cellFormat.TextRotation.Equals("") ? 0 : AttributeMatcher.ParseInt(cellFormat.TextRotation, 0));
				format.SetKindName(cellFormat.ProtectionXml);
				format.SetGroupCount(SpreadsheetHelpers.ParseHorizontalAlign(cellFormat.HorizontalAlign));
				format.SetOutlineLevel(SpreadsheetHelpers.ParseVerticalAlign(cellFormat.VerticalAlign));
				this.cachedFormatIndex = index;
				this.cachedFormat = format;
				return format.Clone();
			}
			catch (ParseException ex)
			{
				throw new EngineException(ex);
			}
		}

		/// <summary>
		/// Turns a flat CellFormat2 into a cellXfs entry. The combined flags choose which parts are
		/// built, each part is found or added in its own table, and the resulting xf is found or
		/// added in cellFormats, whose index is returned. Consecutive calls with an equal format
		/// return the memoised index without touching any table.
		/// </summary>
		public int AddCellFormat(CellFormat2 format)
		{
			if (format.IsEqualTo(this.lastAddedFormat))
			{
				return this.lastFormatIndex;
			}
			// Each has* test is true when the flags share any bit with its mask. The six masks
			// share no bits, so each flag bit enables at most one part; for example flags equal to
			// 4 build only the number format part.
			int flags = format.GetCombinedFlags();
			bool hasFont = (flags & 12408) > 0;
			bool hasFill = (flags & 16768) > 0;
			bool hasBorder = (flags & 512) > 0;
			bool hasNumberFormat = (flags & 4) > 0;
			bool hasAlignment = (flags & 3075) > 0;
			bool hasProtection = (flags & 32768) > 0;
			CellFormatInfo cellFormat = new CellFormatInfo();
			if (hasFont)
			{
				int fontId = this.fonts.GetOrAddFont(this.ToFont(format));
				cellFormat.FontId = fontId + "";
				// Apply flags are set only for nonzero ids, so a part that resolves to entry 0 is
				// written without its apply flag. The number format applies the same rule with id
				// "0".
				cellFormat.ApplyFont = (fontId != 0);
			}
			if (hasFill)
			{
				int fillId = this.fills.GetOrAddFill(this.ToFill(format));
				cellFormat.FillId = fillId + "";
				cellFormat.ApplyFill = (fillId != 0);
			}
			if (hasBorder)
			{
				int borderId = this.borders.GetOrAddBorder(this.ToBorder(format));
				cellFormat.BorderId = borderId + "";
				cellFormat.ApplyBorder = (borderId != 0);
			}
			if (hasNumberFormat)
			{
				string numFmtId = this.numberFormats.GetOrAddFormatId(new NumberFormatInfo2("", format.GetValue()));
				cellFormat.NumFmtId = numFmtId;
				cellFormat.ApplyNumberFormat = !cellFormat.NumFmtId.Equals("0");
			}
			if (hasAlignment)
			{
				// Rotation is written only when positive, so zero or a negative value leaves
				// TextRotation as constructed.
				if (format.GetRevisionCount() > 0)
				{
					cellFormat.TextRotation = format.GetRevisionCount() + "";
				}
				cellFormat.WrapText = format.IsHidden();
				cellFormat.HorizontalAlign = SpreadsheetHelpers.HorizontalAlignName(format.GetGroupCount());
				cellFormat.VerticalAlign = SpreadsheetHelpers.VerticalAlignName(format.GetOutlineLevel());
				// ApplyAlignment is true when wrap is on or when any of rotation, vertical or
				// horizontal alignment is non-empty. For example, wrap off with a non-empty
				// horizontal name still sets it.
				cellFormat.ApplyAlignment = (cellFormat.WrapText || !cellFormat.TextRotation.Equals("") || !cellFormat.VerticalAlign.Equals("") || !cellFormat.HorizontalAlign.Equals(""));
			}
			if (hasProtection)
			{
				// Protection is copied as the string GetKind returns.
				cellFormat.ProtectionXml = format.GetKind();
			}
			// A clone is memoised, so later changes to the caller's object cannot make the next
			// comparison match a format that was never stored.
			this.lastAddedFormat = format.Clone();
			// The returned index is kept in lastFormatIndex for the equality check at the top of
			// the next call.
			this.lastFormatIndex = this.cellFormats.GetOrAddCellFormat(cellFormat);
			return this.lastFormatIndex;
		}
	}
}
