/*
 * Turns a formula string into an ExpressionNode tree using two stacks. Literals, references and
 * finished sub-trees go on operandStack. Operators, open parentheses, argument separators and
 * functions wait on operatorStack until ReduceOperators or a closing parenthesis combines them
 * with their operands. A bit-flag state field records what kind of token came last, and the
 * branches check it to reject misplaced operands or operators. Reference tokens go through
 * ParseRangeReference, which picks A1 or R1C1 parsing by engine.showFormulas, while names and
 * functions are resolved through the engine. Parse rebuilds the tokenizer, stacks and state on
 * every call, so one instance parses one formula at a time.
 */
namespace SharePointConnector
{
    using System;

    internal class FormulaParser
    {
        public void Reset() 
        { 
        }
        /// <summary> Sets the object receiving diagnostic output. </summary>
        public void SetDiagnosticSink(CalcContext sink) {
            // Parse passes the sink a string of the form "[row, column], Start : formula" before
            // reading any token, and hands it to every ReportParseError call; a null sink skips
            // the start line.
            diagnosticSink = sink;
        }
        /// <summary> Creates a novel FormulaParser object. </summary>
        /// <param name="engine"> Holds the <see cref="SheetEngine"/> object that represents a 
        /// workbook. </param>
        public FormulaParser(SheetEngine engine) {
            // State stays 0 until Parse runs; Parse sets it to 1 before the first token.
            state = 0;
            this.engine = engine;
        }
        /// <summary> Creates a tree structure representing the expression defined 
        /// by the formula string. </summary>
        /// <param name="sheet"> Holds the index of the sheet having the formula. </param>
        /// <param name="row"> Holds the zero-based row index of the cell having 
        /// the formula. </param>
        /// <param name="column"> Holds the zero-based column index of the cell having the 
        /// formula. </param>
        /// <param name="formula"> Holds the formula string. </param>
        /// <returns> The root node of the tree representing the expression defined 
        /// by the given formula, or an error value if the formula was not a valid 
        /// one. </returns>
        /// <exception cref="System.Exception"> On error. </exception>
        public ExpressionNode Parse(int sheet, int row, int column, string formula) {
            // A null or empty formula returns null rather than an error node, and nothing is
            // reported or traced.
            if (formula == null || formula.Length <= 0) {
                return null;
            }
            // Each parse gets a fresh tokenizer and empty stacks, so nothing left from an earlier
            // parse that stopped on an error can reach this one.
            tokenizer = new Tokenizer(formula);
            string token = "";
            operandStack = new MessageList();
            operatorStack = new MessageList();
            // State 1 is the same value set after "(", so the start of a formula accepts whatever
            // may follow an opening parenthesis: an operand, a prefix operator or another "(".
            state = 1;
            FormulaToken op = null;
            ErrorValue error = null;
            ExpressionNode node = null;
            // Every error return passes this flag, the message, the formula and diagnosticSink to
            // FormulaHelpers.ReportParseError and returns its result, so how a bad formula
            // surfaces is decided by that helper.
            var reportErrors = !engine.continueOnError;
            if (diagnosticSink != null) {
                diagnosticSink.j(string.Concat(new object[] { "[", row, ", ", column, "], Start : ", formula, "\r\n" }));
            }
            // Tokens are compared as strings; when NextToken returns null the loop ends and the
            // leftover stacks are checked below.
            while ((token = tokenizer.NextToken()) != null) {
                if (token.Equals("(")) {
                    // A "(" straight after an operand, as in "2(3)", is rejected. A function's own
                    // "(" never reaches this branch, because the function branch below reads it
                    // right after the name.
                    if (this.HasState(4)) {
                        return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                    }
                    operatorStack.Add(FormulaToken.OpenParen);
                    state = 1;
                }
                else {
                    // TRUE and FALSE are matched case-insensitively before any name or reference
                    // lookup, so they never resolve as defined names.
                    if (token.ToUpper().Equals("TRUE") || token.ToUpper().Equals("FALSE")) {
                        BooleanNode booleanNode;
                        operandStack.Add(booleanNode = new BooleanNode(token.ToUpper().Equals("TRUE"), engine));
                        state = 4;
                        continue;
                    }
                    // Quoted text loses its outer quotes and each doubled quote becomes one: the
                    // token "a""b" becomes the text a"b.
                    if (FormulaHelpers.IsQuotedText(token)) {
                        TextLiteral textLiteral;
                        operandStack.Add(textLiteral = new TextLiteral(StringHelper.Substring(token, 1, token.Length - 1).Replace("\"\"", "\""), engine));
                        state = 4;
                        continue;
                    } 
                    if (token.Equals(")")) {
                        // State 10 (bits 8 and 2) is set only by a comma, so a ")" right after a
                        // comma, as in "F(1,)", pushes ExpressionNode.UnresolvedRef as the empty
                        // last argument and counts as an operand.
                        if (this.HasState(8) && this.HasState(2)) {
                            operandStack.Add(ExpressionNode.UnresolvedRef);
                            state = 4;
                        }
                        // A ")" right after an operator, as in "(1+)", is rejected here.
                        if (this.HasState(2) && operatorStack.o() > 0 && !(operatorStack.w() is FunctionBase)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedClosingParenthesis, string.Concat("Unexpected closing parenthesis encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        // CloseParen is never stored (see PushOperator); pushing it only reduces
                        // pending operators whose precedence is at least CloseParen's, so the last
                        // expression inside the parentheses becomes one operand before the
                        // separators are counted.
                        this.PushOperator(FormulaToken.CloseParen, true);
                        // The count starts at one for the first argument and adds one per
                        // separator removed: "SUM(1,2,3)" gives 1 + 2 = 3. A ")" right after "("
                        // (state 1, or state 9, which carries bit 1) starts at 0, so "F()" has no
                        // arguments.
                        int argumentCount = this.HasState(1) ? 0 : 1;
                        while (this.operatorStack.o() > 0 && this.operatorStack.w() is ArgumentSeparatorToken)
                        {
                            this.operatorStack.h(this.operatorStack.o() - 1);
                            argumentCount++;
                        }
                        ExpressionNode[] arguments = new ExpressionNode[0];
                        if (argumentCount > 0) {
                            arguments = new ExpressionNode[argumentCount];
                            // Pop removes the latest object, which is the last argument, so the
                            // array is filled from the right: for 1,2,3 the pops yield 3, 2, 1
                            // into slots 2, 1, 0.
                            for (int index = 0; operandStack.o() > 0 && index < argumentCount; index++) {
                                arguments[argumentCount - index - 1] = (ExpressionNode)this.Pop(operandStack);
                            }
                        }
                        // Several arguments with no function waiting, as in "(1,2)", are rejected.
                        if (argumentCount > 1 && operatorStack.Count > 0 && !(operatorStack.w() is FunctionBase)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MissingFunctionName, string.Concat("Missing function name. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        if (operatorStack.Count > 0 && operatorStack.w() is FunctionBase)
                        {
                            // The function's MinArgs and MaxArgs bound the argument count; an
                            // empty trailing argument filled with UnresolvedRef above counts
                            // toward it.
                            FunctionBase function = (FunctionBase)Pop(operatorStack);
                            if (arguments.Length > function.MaxArgs()) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.TooManyArguments, string.Concat("Too much arguments. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            if (arguments.Length < function.MinArgs()) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MissingArguments, string.Concat("Missing arguments. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            FunctionCallNode call;
                            // The call node takes the place of the function and its arguments and
                            // becomes a single operand.
                            operandStack.y(call = new FunctionCallNode(function, arguments, engine));
                        }
                        else {
                            // Outside a function call the ")" must close a plain "(" holding
                            // exactly one expression; "()" fails because no argument was counted,
                            // and more than one was already rejected above.
                            if (operatorStack.o() == 0 || (operatorStack.Count > 0 && !(operatorStack.w() is OpenParenToken) || arguments.Length == 0)) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedClosingParenthesis, string.Concat("Unexpected closing parentheses. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            // The open parenthesis is dropped, but a ParenthesesNode keeps the
                            // grouping in the tree.
                            operatorStack.h(operatorStack.o() - 1);
                            operandStack.y(new ParenthesesNode(arguments[0], engine));
                        }
                        // Whether call or group, the result counts as an operand, so a following
                        // "(" or number is rejected.
                        state = 4;
                    }
                    else if (token.Equals(",")) {
                        // A comma right after a function's "(" (state 9) or right after another
                        // comma (state 10) marks an empty argument, as in "F(,1)" or "F(1,,2)".
                        // UnresolvedRef fills it, and state 4 lets the check below pass.
                        if (this.HasState(8)) {
                            if (this.HasState(2) || this.HasState(1)) {
                                operandStack.y(ExpressionNode.UnresolvedRef);
                                state = 4;
                            }
                        }
                        // A comma after an operator, as in "F(1+,2)", is an error.
                        if (this.HasState(2)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedComma, string.Concat("Unexpected comma encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        // Pushing the separator with precedence checking first reduces the
                        // previous argument to one node; separators stay on the operator stack
                        // until ")" counts and removes them. State 10 combines bit 8, which only
                        // states 9 and 10 carry, with bit 2, the bit set after an operator.
                        this.PushOperator(FormulaToken.Separator, true);
                        state = 10;
                    }
                    else if (token.Equals("{")) {
                        if (this.HasState(4)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        int rowCount = 0;
                        int columnCount = 0;
                        int itemCount = 0;
                        Object[][] items;
                        while (true)
                        {
                            if ((token = tokenizer.NextToken()) == null) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MalformedArrayConstant, string.Concat("Missing closing bracket for array constant. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            FormulaToken sign;
                            // An optional sign before a value is looked up with FindToken(token,
                            // 1), the lookup used for prefix operators, and the value token is
                            // read after it.
                            if ((sign = FormulaHelpers.FindToken(token, 1)) != null) {
                                if ((token = tokenizer.NextToken()) == null) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MalformedArrayConstant, string.Concat("Missing closing bracket for array constant. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                            }
                            ErrorValue errorValue;
                            // Each value must be a number, quoted text, an error literal, TRUE or
                            // FALSE; a reference or name inside braces is rejected.
                            if (FormulaHelpers.IsNumberText(token)) {
                                double[] number = new double[1];
                                SpreadsheetHelpers.TryParseDouble(token, number);
                                operatorStack.y(number[0]);
                            }
                            else if (FormulaHelpers.IsQuotedText(token)) {
                                operatorStack.y(StringHelper.Substring(token, 1, token.Length - 1).Replace("\"\"", "\""));
                            } else if ((errorValue = ErrorValue.Parse(token)) != null) {
                                operatorStack.y(errorValue);
                            } else if (token.ToUpper().Equals("TRUE")) {
                                operatorStack.y(true);
                            } else if (token.ToUpper().Equals("FALSE")) {
                                operatorStack.y(false);
                            } else {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MalformedArrayConstant, string.Concat("Invalid token encountered in array constant. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            // Only UnaryMinus changes the value, and only a number may carry it,
                            // so {-"a"} fails; any other sign found by the lookup is read and
                            // dropped.
                            if (sign == OperatorToken.UnaryMinus) {
                                Object value = this.Pop(operatorStack);
                                if (!(value is double)) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MalformedArrayConstant, string.Concat("Invalid token encountered in array constant. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                double negated = (double)value;
                                operatorStack.y(negated * -1.0);
                            }
                            if ((token = tokenizer.NextToken()) == null) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.MalformedArrayConstant, string.Concat("Invalid token encountered in array constant. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            // A "," adds one item. A ";" adds the row's last item, fixes
                            // columnCount from the first row and requires every later row to
                            // match. For {1,2;3,4} the ";" after 2 gives itemCount 2, so
                            // columnCount is 2; the second row ends at "}" and is finished after
                            // the loop.
                            if (token.Equals(",")) {
                                itemCount ++;
                            }
                            else if (token.Equals(";")) {
                                itemCount ++;
                                rowCount ++;
                                if (columnCount == 0) {
                                    columnCount = itemCount;
                                }
                                else if (itemCount != columnCount) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnevenArrayRows, string.Concat("The number of items in the rows of the array constant are not consistent. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                itemCount = 0;
                            }
                            else if (token.Equals("}")) {
                                break;
                            }
                        }
                        // The row ended by "}" is counted here, so {5} gives one row of one
                        // column; its width is checked like the rows ended by ";".
                        rowCount ++;
                        itemCount ++;
                        if (columnCount == 0) {
                            columnCount = itemCount;
                        }
                        else if (itemCount != columnCount) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnevenArrayRows, string.Concat("The number of items in the rows of the array constant are not consistent. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        // Exactly rowCount × columnCount values are popped, last first, so filling
                        // from the bottom-right corner restores reading order: for {1,2;3,4} the
                        // pops 4, 3, 2, 1 land in [1][1], [1][0], [0][1], [0][0].
                        items = new Object[rowCount][];
                        for (int rowIndex = rowCount - 1; rowIndex >= 0; rowIndex --) {
                            items[rowIndex] = new Object[columnCount];
                            for (int columnIndex = columnCount - 1; columnIndex >= 0; columnIndex --) {
                                items[rowIndex][columnIndex] = this.Pop(operatorStack);
                            }
                        }
                        operandStack.y(new ArrayLiteral(items, engine));
                        state = 4;
                    }
                    else if (FormulaHelpers.IsNumberText(token)) {
                        // A number after an operand is rejected. TryParseDouble writes into the
                        // one-slot array, and slot 0 becomes the NumberNode's value.
                        if (this.HasState(4)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        double[] numberValue = new double[1];
                        SpreadsheetHelpers.TryParseDouble(token, numberValue);
                        operandStack.y(new NumberNode(numberValue[0], engine));
                        state = 4;
                    }
                    else if ((error = ErrorValue.Parse(token)) != null) {
                        // Error literals recognised by ErrorValue.Parse become ErrorNode operands,
                        // under the same rule that no operand may directly follow another.
                        if (this.HasState(4)) {
                            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                        }
                        operandStack.y(new ErrorNode(error, engine));
                        state = 4;
                    }
                    else {
                        // A valid name that the engine knows as a named formula for this sheet
                        // wins over every later reading of the token, including references and
                        // functions.
                        if (FormulaHelpers.IsValidName(token))
                        {
                            if ((node = engine.FindNamedFormula(token, sheet)) != null) {
                                if (this.HasState(4)) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                operandStack.y(node);
                                state = 4;
                                continue;
                            }
                        }
                        if (FormulaHelpers.IsQuotedText(token))
                        {
                            if (this.HasState(4)) {
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                            String text = token.Replace("\"\"", "\"");
                            operandStack.y(new TextLiteral(text, engine));
                            state = 4;
                        }
                        else {
                            // When no operand precedes, a token found by FindToken(token, 1) is a
                            // prefix operator. It is pushed without reduction, since nothing to
                            // its left belongs to it, and state 2 then requires an operand.
                            if (!this.HasState(4)) {
                                if ((op = FormulaHelpers.FindToken(token, 1)) != null) {
                                    this.PushOperator(op, false);
                                    state = 2;
                                    continue;
                                }
                            }
                            // A token found by FindToken(token, 2) needs an operand before it.
                            // After reducing by its precedence it is pushed and state stays 4, so
                            // the next token is read as if an operand had just been seen.
                            if ((op = FormulaHelpers.FindToken(token, 2)) != null) {
                                if (!this.HasState(4)) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                this.PushOperator(op, true);
                                state = 4;
                            }
                            else if ((op = FormulaHelpers.FindToken(token, 3)) != null) {
                                // A token found by FindToken(token, 3) also needs an operand
                                // before it and leaves state 2, so an operand or prefix operator
                                // must follow. In a op1 b op2 c, op1 is reduced before op2 is
                                // pushed only when op1's precedence is at least op2's, so equal
                                // precedences group from the left.
                                if (!this.HasState(4)) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                this.PushOperator(op, true);
                                state = 2;
                            }
                            else if ((node = this.ParseRangeReference(token, sheet, row, column)) != null && !this.IsFunctionCall(token)) {
                                // ParseRangeReference covers cells, whole rows or columns, and
                                // ranges. It can also return an ErrorNode for an unknown sheet,
                                // which is pushed as an ordinary operand. IsFunctionCall runs only
                                // when a reference parsed, and a reference-like function name
                                // followed by "(" falls through to the function branch.
                                if (this.HasState(4)) {
                                    return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                }
                                operandStack.y(node);
                                state = 4;
                            }
                            else {
                                FunctionBase functionToken;
                                // A known function followed by "(" is pushed with that "(" already
                                // consumed and state 9, so ")" or "," may follow at once. Without
                                // "(" the peeked token is pushed back, and the token ends in the
                                // error below, as does any token no branch accepted.
                                op = functionToken = engine.GetMessenger().GetFunction(token);
                                if (functionToken != null) {
                                    if (this.HasState(4)) {
                                        return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                                    }
                                    string nextToken = tokenizer.NextToken();
                                    if ("(".Equals(nextToken)) {
                                        operatorStack.y(op);
                                        state = 9;
                                        continue;
                                    }
                                    tokenizer.ClearToken();
                                    state = 4;
                                }
                                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperator, string.Concat("Unexpected token encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
                            }
                        }
                    }
                }
            }
            // A formula ending in an operator, as in "1+", is rejected.
            if (this.HasState(2)) {
                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
            }
            // Precedence 0 combines whatever the remaining operators allow; anything left on the
            // operator stack afterwards triggers the next error.
            this.ReduceOperators(0);
            if (operatorStack.Count > 0) {
                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
            }
            // A finished parse leaves exactly one tree on the operand stack. More than one is an
            // error, and none falls through to the final error.
            if (operandStack.Count > 1) {
                return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", tokenizer.GetPosition()), formula, diagnosticSink);
            }
            if (operandStack.Count > 0) {
                node = (ExpressionNode)this.Pop(operandStack);
                return node;
            }
            return FormulaHelpers.ReportParseError(reportErrors, ErrorKind.UnrecognizedFormula, "Unrecognized formula.", formula, diagnosticSink);
        }
        /// <summary> Evaluates a given token to determine if it is a reference 
        /// to a single cell. </summary>
        /// <param name="token"> The token string. </param>
        /// <param name="row"> The zero-based row index of the cell referencing 
        /// the cell. </param>
        /// <param name="column"> The zero-based column index of the cell referencing the 
        /// cell. </param>
        /// <param name="partOfRange"> A flag indicating whether the token is part of a 
        /// reference to a cellrange. </param>
        /// <returns> An <see cref="ExpressionNode"/> representing the 
        /// reference, if the given token was a valid one; null, otherwise. </returns>
        private ExpressionNode ParseA1Reference(string token, int row, int column, bool partOfRange) {
            if (token.Length <= 0) {
                return null;
            }
            bool rowRelative = false;
            bool columnRelative = false;
            bool absolute = false;
            bool hasColumn = false;
            bool hasRow = false;
            String columnText = null;
            String rowText = null;
            int rowIndex = -1;
            int columnIndex = -1;
            int start = -1;
            int position;
            position = 0;
            string sheetName = null;
            // Text before the first "!" is the sheet name; "Sheet1!" with nothing after it leaves
            // an empty token, which is rejected.
            if ((position = token.IndexOf('!')) > -1) {
                sheetName = StringHelper.Substring(token, 0, position);
                token = position + 1 < token.Length ? StringHelper.Substring(token, position + 1) : "";
            }
            if (token.Length <= 0) {
                return null;
            }
            position = 0;
            // Upper-casing makes column letters case-insensitive, so "b3" and "B3" parse alike.
            token = token.ToUpper();
            // A leading "$" marks the column as absolute; columnRelative is true only when the
            // letters start at position 0.
            if (token[0] == '$') {
                position ++;
                absolute = true;
            }
            if (position < token.Length && FormulaHelpers.IsLetterChar(token[position])) {
                start = position;
                columnRelative = position == 0;
                hasColumn = true;
                position ++;
                while (position < token.Length && FormulaHelpers.IsLetterChar(token[position])) {
                    position ++;
                }
                columnText = StringHelper.Substring(token, start, position);
                // absolute is cleared after the letters so that it now refers to the row, and a
                // "$" before the digits sets it again. "$$1", where no letters cleared it, is
                // rejected below.
                absolute = false;
            }
            // More than three column letters, as in "ABCD1", means the token is not an A1
            // reference.
            if (columnText != null && columnText.Length > 3) {
                return null;
            }
            if (position < token.Length && token[position] == '$') {
                if (absolute) {
                    return null;
                }
                position ++;
                absolute = true;
            }
            if (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                start = position;
                position ++;
                hasRow = true;
                rowRelative = !absolute;
                while (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                    position ++;
                }
                rowText = StringHelper.Substring(token, start, position);
            }
            // Characters left over, as in "A1B", mean the token is not an A1 reference.
            if (position != token.Length) {
                return null;
            }
            PriorityItem rowRef = null;
            PriorityItem columnRef = null;
            if (hasRow)
            {
                // Rows are stored zero-based, and a relative row as an offset from the formula's
                // own row: "A5" in zero-based row 2 gives 4 - 2 = 2 with the relative flag on,
                // while "A$5" keeps 4 with it off.
                rowIndex = int.Parse(rowText) - 1;
                if (rowRelative) {
                    rowIndex -= row;
                }
                rowRef = new PriorityItem(rowIndex, rowRelative);
            }
            else if (partOfRange) {
                // A missing row or column is allowed only at one end of a range, where
                // PriorityItem.Sentinel stands in for it, as in "A:C" or "1:3"; on its own such a
                // token returns null.
                rowRef = PriorityItem.Sentinel;
            }
            else {
                return null;
            }
            if (hasColumn)
            {
                // Columns follow the same rule: ColumnLettersToIndex converts the letters, and a
                // relative column becomes an offset from the formula's own column.
                columnIndex = FormulaHelpers.ColumnLettersToIndex(columnText);
                if (columnRelative) {
                    columnIndex -= column;
                }
                columnRef = new PriorityItem(columnIndex, columnRelative);
            }
            else if (partOfRange) {
                columnRef = PriorityItem.Sentinel;
            }
            else {
                return null;
            }
            int sheetIndex = -1;
            // sheetIndex stays -1 when there is no sheet prefix. An empty prefix such as "!A1"
            // returns null, and a name the host does not know yields an InvalidReference error
            // node instead of null.
            if (sheetName != null)
            {
                if (sheetName.Length <= 0) {
                    return null;
                }
                // The sheet name is unquoted, in A1 style as in the R1C1 path.
                sheetName = FormulaHelpers.UnquoteSheetName(sheetName);
                sheetIndex = engine.host.GetSheetId(sheetName);
                if (sheetIndex == -1) {
                    return new ErrorNode(ErrorValue.InvalidReference, engine);
                }
            }
            return new CellReference(rowRef, columnRef, sheetIndex, engine);
        }
        /// <summary> Evaluates a given token to determine if it is a reference 
        /// to a single row or column. </summary>
        /// <param name="token"> The token string. </param>
        /// <param name="partOfRange"> A flag indicating whether the token is part of a 
        /// reference to a cellrange. </param>
        /// <returns> An <see cref="ExpressionNode"/> representing the 
        /// reference, if the given token was a valid one; null, otherwise. </returns>
        private ExpressionNode ParseR1C1Reference(string token, bool partOfRange) {
            if (token.Length <= 0) {
                return null;
            }
            bool rowRelative = false;
            bool columnRelative = false;
            bool hasColumn = false;
            bool hasRow = false;
            bool inBracket = false;
            string columnText = null;
            string rowText = null;
            int rowIndex = -1;
            int columnIndex = -1;
            int start = -1;
            int position;
            position = 0;
            string sheetName = null;
            if ((position = token.IndexOf('!')) > -1) {
                sheetName = StringHelper.Substring(token, 0, position);
                token = position + 1 < token.Length ? StringHelper.Substring(token, position + 1) : "";
            }
            if (token.Length <= 0) {
                return null;
            }
            position = 0;
            token = token.ToUpper();
            // A row part is "R" followed either by digits, an absolute one-based row, or by a
            // bracketed, optionally signed offset; "R[-2]" means two rows above the formula's row.
            if (token[0] == 'R')
            {
                position ++;
                hasRow = true;
                start = position;
                if (position < token.Length && token[position] == '[')
                {
                    position ++;
                    start = position;
                    rowRelative = true;
                    inBracket = true;
                    if (position < token.Length) {
                        if (token[position] == '+' || token[position] == '-') {
                            position ++;
                        }
                    }
                }
                if (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                    position ++;
                    while (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                        position ++;
                    }
                }
                rowText = StringHelper.Substring(token, start, position);
                if (position < token.Length && token[position] == ']' && inBracket)
                {
                    position ++;
                    inBracket = false;
                }
            }
            // The column part mirrors the row part; a "[" after "C" opens only when no row bracket
            // is still open.
            if (position < token.Length && token[position] == 'C')
            {
                position ++;
                hasColumn = true;
                start = position;
                if (position < token.Length && token[position] == '[' && !inBracket)
                {
                    position ++;
                    start = position;
                    inBracket = true;
                    columnRelative = true;
                    if (position < token.Length) {
                        if (token[position] == '+' || token[position] == '-') {
                            position ++;
                        }
                    }
                }
                if (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                    position ++;
                    while (position < token.Length && FormulaHelpers.IsDigitChar(token[position])) {
                        position ++;
                    }
                }
                columnText = StringHelper.Substring(token, start, position);
                if (position < token.Length && token[position] == ']' && inBracket)
                {
                    position ++;
                    inBracket = false;
                }
            }
            // Leftover characters, as in "R1X", mean the token is not an R1C1 reference.
            if (position != token.Length) {
                return null;
            }
            PriorityItem rowRef = null;
            PriorityItem columnRef = null;
            if (hasRow) {
                // A bare "R" or "C" with no number becomes a relative offset of 0, so "RC" refers
                // to the formula's own cell; empty brackets such as "R[]" return null.
                if (rowText.Equals("")) {
                    if (!rowRelative) {
                        rowRef = new PriorityItem(0, true);
                    }
                    else {
                        return null;
                    }
                }
                else {
                    // Absolute numbers are one-based and lose one, so "R3C2" gives row 2 and
                    // column 1. Bracketed offsets are kept as written, unlike the A1 path, which
                    // computes the offset from the formula's position.
                    rowIndex = int.Parse(rowText);
                    if (!rowRelative) {
                        rowIndex --;
                    }
                    rowRef = new PriorityItem(rowIndex, rowRelative);
                }
            }
            else if (partOfRange)
            {
                rowRef = PriorityItem.Sentinel;
            }
            else {
                return null;
            }
            if (hasColumn) {
                if (columnText.Equals("")) {
                    if (!columnRelative) {
                        columnRef = new PriorityItem(0, true);
                    }
                    else {
                        return null;
                    }
                }
                else {
                    columnIndex = int.Parse(columnText);
                    if (!columnRelative) {
                        columnIndex --;
                    }
                    columnRef = new PriorityItem(columnIndex, columnRelative);
                }
            }
            else if (partOfRange)
            {
                columnRef = PriorityItem.Sentinel;
            }
            else {
                return null;
            }
            int sheetIndex = -1;
            // As in the A1 path, the sheet name is unquoted.
            if (sheetName != null)
            {
                // The sheet prefix follows the A1 rules: an empty name returns null and an unknown
                // one gives an InvalidReference error node.
                if (sheetName.Length <= 0) {
                    return null;
                }
                sheetName = FormulaHelpers.UnquoteSheetName(sheetName);
                sheetIndex = engine.host.GetSheetId(sheetName);
                if (sheetIndex == -1) {
                    return new ErrorNode(ErrorValue.InvalidReference, engine);
                }
            }
            return new CellReference(rowRef, columnRef, sheetIndex, engine);
        }
        /// <summary> Evaluates a given token to determine if it is a reference 
        /// to an area of cells. This method will call either 
        /// <see cref="ParseA1Reference(string, int, int, bool)"/> or 
        /// <see cref="ParseR1C1Reference(string, bool)"/>. </summary>
        /// <param name="token"> The token string. </param>
        /// <param name="sheet"> The index of the sheet referencing the cells. </param>
        /// <param name="row"> The zero-based row index of the cell referencing 
        /// the cells. </param>
        /// <param name="column"> The zero-based column index of the cell referencing the 
        /// cells. </param>
        /// <returns> An <see cref="ExpressionNode"/> representing the 
        /// reference, if the given token was a valid one; null, otherwise. </returns>
        internal ExpressionNode ParseRangeReference(string token, int sheet, int row, int column) {
            if (token.Length <= 0) {
                return null;
            }
            int colon = -1;
            // Without a colon the token is a single reference, in R1C1 notation when
            // engine.showFormulas is set and A1 otherwise.
            if ((colon = token.IndexOf(':')) == -1) {
                if (!engine.showFormulas) {
                    return this.ParseA1Reference(token, row, column, false);
                }
                return this.ParseR1C1Reference(token, false);
            }
            // Only the first colon splits the token and each side is trimmed; "A1:" or ":B2"
            // returns null.
            string first = StringHelper.Substring(token, 0, colon).Trim();
            string second = StringHelper.Substring(token, colon + 1).Trim();
            if (first.Length <= 0 || second.Length <= 0) {
                return null;
            }
            // Each end is parsed with partOfRange set, so whole rows or columns are allowed; an
            // end that is not a reference may still be a named formula for this sheet.
            ExpressionNode start = engine.showFormulas ? this.ParseR1C1Reference(first, true) : this.ParseA1Reference(first, row, column, true);
            if (start == null) {
                if (FormulaHelpers.IsValidName(first)) {
                    start = engine.FindNamedFormula(first, sheet);
                }
            }
            ExpressionNode end = engine.showFormulas ? this.ParseR1C1Reference(second, true) : this.ParseA1Reference(second, row, column, true);
            if (end == null) {
                if (FormulaHelpers.IsValidName(second)) {
                    end = engine.FindNamedFormula(second, sheet);
                }
            }
            if (start == null || end == null) {
                return null;
            }
            // An error node from either end, such as an unknown sheet, becomes the result, with
            // the start checked first.
            if (start is ErrorNode) {
                return start;
            }
            if (end is ErrorNode) {
                return end;
            }
            if (start is CellReference && end is CellReference) {
                CellReference startRef = (CellReference)start;
                CellReference endRef = (CellReference)end;
                // Two ends with different explicit sheets give an InvalidValue error node; an end
                // without a sheet prefix (-1) fits any sheet, as in "Sheet2!A1:B2".
                if (startRef.GetSheetIndex() != -1 && endRef.GetSheetIndex() != -1 && startRef.GetSheetIndex() != endRef.GetSheetIndex()) {
                    return new ErrorNode(ErrorValue.InvalidValue, engine);
                }
                PriorityItem startRow = startRef.GetRowRange();
                PriorityItem startColumn = startRef.GetColumnRange();
                PriorityItem endRow = endRef.GetRowRange();
                PriorityItem endColumn = endRef.GetColumnRange();
                // PriorityItem.Y decides whether the two row and two column parts can form one range;
                // if not, the token is not a range.
                if (!PriorityItem.IsEqualOrValid(startRow, endRow) || !PriorityItem.IsEqualOrValid(startColumn, endColumn)) {
                    return null;
                }
            }
            // Ends that are named formulas skip the sheet and shape checks and are combined as
            // they are.
            return new RangeNode(start, end, engine);
        }
        /// <summary> Returns whether the state of the parser is set according to the 
        /// given state value. </summary>
        /// <param name="flag"> An integer that represents a given state.. </param>
        /// <returns> True if the state of the parser is set according to the 
        /// given state value; false, otherwise. </returns>
        private bool HasState(int flag) {
            // state is a bit set; Parse assigns 1, 2, 4, 9 (8|1) or 10 (8|2). For state 10,
            // HasState(8) and HasState(2) are true and HasState(4) is false.
            return (state & flag) != 0;
        }
        /// <summary> Returns whether the token names a known function and "(" follows it, as in
        /// LOG10(100), whose name also reads as a cell reference. The next token is pushed
        /// back. </summary>
        private bool IsFunctionCall(string token) {
            // Only a known function name costs a look-ahead; for any other token nothing is read
            // from the tokenizer.
            if (engine.GetMessenger().GetFunction(token) == null) {
                return false;
            }
            bool call = "(".Equals(tokenizer.NextToken());
            tokenizer.ClearToken();
            return call;
        }
        /// <summary> Pushes an operator on the token stack. Before pushing the 
        /// operator on the stack, precedence checking will take place. </summary>
        /// <param name="token"> The operator to be pushed on the stack. </param>
        /// <param name="checkPrecedence"> A flag indicating whether precedence checking needs 
        /// to take place before pushing the token. </param>
        private void PushOperator(FormulaToken token, bool checkPrecedence) {
            // Prefix operators pass false here, since they have no left operand to reduce against.
            if (checkPrecedence) {
                this.ReduceOperators(token.GetPrecedence());
            }
            // CloseParen only triggers the reduction and is never stored, so the ")" handling in
            // Parse finds the "(", function or separators it has to match.
            if (token != FormulaToken.CloseParen) {
                operatorStack.y(token);
            }
        }
        /// <summary> Does precedence checking. </summary>
        /// <param name="precedence"> An integer representing precedence. </param>
        private void ReduceOperators(int precedence) {
            // Combines from the top while the top is a FormulaToken of at least the given
            // precedence; Parse passes 0 at the end to combine all it can.
            while (operatorStack.Count > 0 && operatorStack.w() is FormulaToken && ((FormulaToken)operatorStack.w()).GetPrecedence() >= precedence)
            {
                // An OperatorToken takes one operand and becomes a UnaryNode. A FunctionToken
                // takes two, the right one first since it was pushed last, and becomes a
                // BinaryNode.
                if (operatorStack.w() is OperatorToken)
                {
                    UnaryNode unary = new UnaryNode((OperatorToken)this.Pop(operatorStack), (ExpressionNode)this.Pop(operandStack), engine);
                    operandStack.y(unary);
                } else {
                    // Any other FormulaToken ends the reduction and keeps everything beneath it
                    // for later.
                    if (!(operatorStack.w() is FunctionToken)) {
                        break;
                    }
                    FunctionToken op = (FunctionToken)this.Pop(operatorStack);
                    ExpressionNode right = (ExpressionNode)this.Pop(operandStack);
                    ExpressionNode left = (ExpressionNode)this.Pop(operandStack);
                    BinaryNode binary = new BinaryNode(op, left, right, engine);
                    operandStack.y(binary);
                }
            }
        }
        /// <summary> Removes the latest object and return it. </summary>
        /// <param name="stack"> An array (a token stack). </param>
        /// <returns> The object removed from the array. </returns>
        private Object Pop(MessageList stack) {
            Object top = null;
            // When stack.o() is not positive nothing is removed and null is returned, so a node
            // built from a missing operand receives null as that child.
            if (stack.o() > 0) {
                top = stack.w();
                stack.h(stack.o() - 1);
            }
            return top;
        }
        /// <summary>
        /// Stays null unless SetDiagnosticSink is called.
        /// </summary>
        private CalcContext diagnosticSink = null;
        /// <summary>
        /// Bit flags describing the last token read; see HasState.
        /// </summary>
        private int state;
        /// <summary> The formula tokenizer. </summary>
        /// <seealso cref="Tokenizer"/>
        private Tokenizer tokenizer;
        /// <summary> The token stack. </summary>
        private MessageList operandStack;
        /// <summary> The operator stack. </summary>
        private MessageList operatorStack;
        /// <summary> The object representing a workbook. </summary>
        /// <seealso cref="SheetEngine"/>
        private SheetEngine engine;
    }
}
