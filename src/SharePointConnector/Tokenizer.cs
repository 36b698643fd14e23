namespace SharePointConnector
{ 
	/// <summary>
	/// Splits a formula expression into tokens.
	/// </summary>
	internal sealed class Tokenizer
	{
		private string expression;

		/// <summary>
		/// Start of the current token; advanced by tokenLength on the next call.
		/// </summary>
		private int position;

		private int tokenLength;

		private char currentChar;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of Tokenizer.
		/// </summary>
		public Tokenizer():this("")
		{}
		
		/// <summary>
		/// Initializes a new instance of Tokenizer.
		/// </summary>
		/// <param name="exp">Expression string.</param>
		public Tokenizer(string exp)
		{
			SetText(exp);
		}
		
		#endregion Constructor

		#region SetText(string a)

		/// <summary>
		/// Changes tokenizer's expression.
		/// </summary>
		/// <param name="a">Expression.</param>
		public void SetText(string a)
		{
			expression=a;
			position=0;
			tokenLength=0;
		}

		#endregion SetText(string a)

		#region ClearToken()

		/// <summary>
		/// Pushes back the last token.
		/// </summary>
		public void ClearToken()
		{
			// Setting the length to zero makes the next NextToken start again at the same
			// position, returning the same token.
			tokenLength=0;
		}

		#endregion ClearToken()

		#region GetPosition()

		/// <summary>
		/// Start index of the last token returned.
		/// </summary>
		public int GetPosition()
		{
			return position;
		}

		#endregion GetPosition()

		#region NextToken()
		
		/// <summary>
		/// Returns next Excel token.
		/// </summary>
		/// <returns>Next Excel token string or null if it meets the end.</returns>
		public string NextToken()
		{
			currentChar='\0';
			// Steps past the previous token before scanning; this is why ClearToken can push back.
			position+=tokenLength;
			//skip blanks
			while(position<expression.Length && FormulaHelpers.IsWhitespaceChar(expression[position]))
			{
				position++;
			}
			if(position>=expression.Length)
			{
				return null;
			}
			tokenLength=0;
			// A separator is always a token of exactly one character.
			if(IsSeparator(expression[position]))//signal character
			{
				tokenLength=1;
			}
			else//Other
			{
				string errorString;
				// A known prefix or error prefix found at this position is taken whole as one
				// token.
				if((errorString=FormulaHelpers.FindPrefix(StringHelper.Substring(expression,position))).Length>0 || (errorString=FormulaHelpers.FindErrorPrefix(StringHelper.Substring(expression,position))).Length>0)
				{
					tokenLength=errorString.Length;
				}
				else
				{
					currentChar=expression[position];
					// A number may start with a dot, for example ".5".
					if(currentChar=='.' || FormulaHelpers.IsDigitChar(currentChar))//number
					{
						tokenLength++;
						while(position+tokenLength<expression.Length && FormulaHelpers.IsDigitChar(expression[position+tokenLength]))//integer section
						{
							tokenLength++;
						}
						if(position+tokenLength<expression.Length && expression[position+tokenLength]=='.')//decimal section
						{
							tokenLength++;
						}
						// A colon after the digits makes this a range such as "1:3", scanned to
						// its end as one token.
						if(position+tokenLength<expression.Length && expression[position+tokenLength]==':')
						{
							tokenLength++;
							while(position+tokenLength<expression.Length && 
								FormulaHelpers.FindPrefix(StringHelper.Substring(expression,position+tokenLength)).Length<=0 &&
								!IsSeparator(expression[position+tokenLength]))//below is the end of the range.
							{
								tokenLength++;
								// After "[", an immediate + or - is kept in the token, so a
								// bracketed offset such as "[-1]" is not split.
								if(position+tokenLength<expression.Length && expression[position+tokenLength]=='[')
								{
									tokenLength++;
									if(position+tokenLength<expression.Length)
									{
										currentChar=expression[position+tokenLength];
										if(currentChar=='+' || currentChar=='-')
										{
											tokenLength++;
										}
									}
								}
							}
							while(position+tokenLength<expression.Length && FormulaHelpers.IsDigitChar(expression[position+tokenLength]))//below is right-side number.
							{
								tokenLength++;
							}
							if(position+tokenLength<expression.Length && expression[position+tokenLength]=='E')
							{
								tokenLength++;
								if(position+tokenLength<expression.Length && (expression[position+tokenLength]=='+' || expression[position+tokenLength]=='-'))
								{
									tokenLength++;
								}
							}
							while(position+tokenLength<expression.Length && FormulaHelpers.IsDigitChar(expression[position+tokenLength]))//exponent section
							{
								tokenLength++;
							}						
						}
						else
						{
							while(position+tokenLength<expression.Length && FormulaHelpers.IsDigitChar(expression[position+tokenLength]))//decimal section
							{
								tokenLength++;
							}
							if(position+tokenLength<expression.Length && expression[position+tokenLength]=='E')
							{
								tokenLength++;
								if(position+tokenLength<expression.Length && (expression[position+tokenLength]=='+' || expression[position+tokenLength]=='-'))
								{
									tokenLength++;
								}
							}
							while(position+tokenLength<expression.Length && FormulaHelpers.IsDigitChar(expression[position+tokenLength]))//exponent section
							{
								tokenLength++;
							}
						}
					}
					else if(expression[position]=='"')//string literal
					{
						tokenLength++;
						// A doubled quote inside a literal is an escaped quote and does not end
						// it, for example "a""b" stays one token.
						while(position+tokenLength<expression.Length && 
							(expression[position+tokenLength]!='"' || 
							(position+tokenLength+2<expression.Length && expression[position+tokenLength+1]=='"')))
						{
							tokenLength+=((expression[position+tokenLength]=='"')?2:1);
						}
						// An unclosed literal runs to the end of the expression.
						if(position+tokenLength<expression.Length && expression[position+tokenLength]=='"')
						{
							tokenLength++;
						}
					}
					else if(expression[position]=='\'')//sheet name
					{
						tokenLength++;
						// A sheet name uses doubled single quotes for escaping, in the same way as
						// a string literal.
						while(position+tokenLength<expression.Length && 
							(expression[position+tokenLength]!='\'' || 
							(position+tokenLength+2<expression.Length && expression[position+tokenLength+1]=='\'')))
						{
							tokenLength+=((expression[position+tokenLength]=='\'')?2:1);
						}
						if(position+tokenLength<expression.Length && expression[position+tokenLength]=='\'')
						{
							tokenLength++;
						}
						while(position+tokenLength<expression.Length && 
							FormulaHelpers.FindPrefix(StringHelper.Substring(expression,position+tokenLength)).Length<=0 &&
							FormulaHelpers.IsSpaceChar(expression[position+tokenLength]) && !IsSeparator(expression[position+tokenLength]))
						{
							tokenLength++;
							if(position+tokenLength<expression.Length && expression[position+tokenLength]=='[')//in case that the sheetname includes +/- and another sheetname includes the prior which has no +/-.For example, 'MyExcel+'!A1+'MyExcel'!A2.
							{
								tokenLength++;
								if(position+tokenLength<expression.Length)
								{
									currentChar=expression[position+tokenLength];
									if(currentChar=='+' || currentChar=='-')
									{
										tokenLength++;
									}
								}
							}
						}
						// When the quoted name is followed by "!", the cell reference after it
						// joins the same token, for example 'My Sheet'!A1.
						if(position+tokenLength<expression.Length && expression[position+tokenLength]=='!')
						{
							//字母＋数字とシート名が接続する場合
							ScanName();//it may has + - and letters as name.
						}
					}
					else//math function, cell, range
					{
						ScanName();//it may has + - and letters as name.
					}
				}
			}
			// Returns an empty string if nothing matched, which differs from null at the end of
			// input.
			return StringHelper.Substring(expression,position,position+tokenLength);
		}
		
		#endregion NextToken()

		#region ScanName()

		/// <summary>
		/// Extends the token until a separator or a known prefix; + or - are taken only right after
		/// "[".
		/// </summary>
		private void ScanName()
		{
			while(position+tokenLength<expression.Length && 
				FormulaHelpers.FindPrefix(StringHelper.Substring(expression,position+tokenLength)).Length<=0 && 
				!IsSeparator(expression[position+tokenLength]))
			{
				tokenLength++;
				if(position+tokenLength<expression.Length && expression[position+tokenLength]=='[')//in case that the sheetname includes +/- and another sheetname includes the prior which has no +/-.For example, 'MyExcel+'!A1+'MyExcel'!A2.
				{
					tokenLength++;
					if(position+tokenLength<expression.Length)
					{
						currentChar=expression[position+tokenLength];
						if(currentChar=='+' || currentChar=='-')
						{
							tokenLength++;
						}
					}
				}
			}
		}
		#endregion ScanName()

		#region IsSeparator(char a)

		private bool IsSeparator(char a)
		{
			// A space is a separator, so names are split at spaces unless quoted.
			if(a=='(' || a==')' || a=='{' || a=='}' || a==';' || a==',' || a==' ')
			{
				return true;
			}
			return false;
		}

		#endregion IsSeparator(char a)
	}
}
