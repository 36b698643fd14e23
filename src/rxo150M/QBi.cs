/*
 * Turns a formula string into a tree of expression nodes with an operator-precedence parser. QBm
 * yields the tokens; operands collect on one QBz stack, and pending operators, function entries
 * and argument separators collect on another. A bit-mask state records what the last token was, so
 * misplaced tokens are rejected. Each call to A replaces the tokenizer and resets both stacks and
 * the state, so an instance parses one formula at a time. Cell and range text goes through M,
 * which picks R1C1 or A1 parsing by document.G. Syntax errors come back as whatever QYU.e builds
 * from the strict flag, an error code, a message with the tokenizer offset, and the formula.
 */
using System;

namespace rxo150M {
    internal sealed class QBi {
        /// <summary>
        /// Parsed operand nodes; a finished formula must leave exactly one here.
        /// </summary>
        private QBz operands;
        /// <summary>
        /// Pending operators, function entries and argument separators. While an array constant is
        /// read, it also holds the raw element values, which are popped back out before the
        /// constant ends.
        /// </summary>
        private QBz operators;
        private QYf log;
        /// <summary>
        /// Bit flags for what came last: 1 after an opening parenthesis or at the start, 2 after an
        /// operator that needs an operand, 4 after an operand, and 8 right after a function's "("
        /// or a comma (seen as 9 and 10).
        /// </summary>
        private int state;
        private QBm tokenizer;
        QaP document;

        public void l(QYf logger) { log = logger; }

        public QBi(QaP doc) {
            state = 0;
            document = doc;
        }
        /// <summary>
        /// Parses one formula for the cell at row and column, the origin that relative A1
        /// references are measured from. Null or empty text returns null; otherwise the result is
        /// the single remaining operand or an error node from QYU.e.
        /// </summary>
        public QHe A(int row, int column, string formula) {
            if (formula == null || formula.Length <= 0) {
                return null;
            }
            tokenizer = new QBm(formula);
            string token = "";
            QHP op;
            QYQ error;
            QHe operand;
            bool strict = !document.bol;
            operands = new QBz();
            operators = new QBz();
            state = 1;
            op = null;
            error = null;
            operand = null;
            if (log != null) {
                log.hy("[" + row + ", " + column + "], Start : " + formula + "\r\n");
            }
            // The branch order decides how a token is read: "(", TRUE/FALSE and quoted text come
            // first, then the other punctuation, numbers, errors, names, operators by kind,
            // references, and function names last.
            while ((token = tokenizer.e()) != null) {
                if (token.Equals("(")) {
                    // An opening parenthesis directly after an operand is rejected. Otherwise it
                    // pushes QHP.O and resets the state to 1.
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    operators.Add(QHP.O);
                    state = 1;
                } else if (token.ToUpper().Equals("TRUE") || token.ToUpper().Equals("FALSE")) {
                    QHU boolValue = new QHU(token.ToUpper().Equals("TRUE"), document);
                    operands.Add(boolValue);
                    state = 4;
                } else if (QYU.n(token)) {
                    // Drops the outer quotes and turns each doubled quote into one, so the token
                    // "a""b" gives a"b.
                    string text = token.Substring(1, token.Length - 2).Replace("\"\"", "\"");
                    QHx textValue = new QHx(text, document);
                    operands.Add(textValue);
                    state = 4;
                } else if (token.Equals(")")) {
                    // After a comma (state 10), a closing parenthesis means the last argument was
                    // left empty, so QHe.j fills it, as in F(1,). After F( the state is 9, which
                    // lacks bit 2, so no filler is added.
                    if (HasState(8) && HasState(2)) {
                        operands.Add(QHe.j);
                        state = 4;
                    }
                    // A closing parenthesis right after an operator, as in (1+), is an error.
                    if (HasState(2) && operators.V() > 0 && !(operators.l() is QHJ)) {
                        return QYU.e(strict, QYe.p, "Unexpected closing parenthesis encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    // Folds pending unary and binary operators of at least QHP.I's precedence;
                    // QHP.I itself is never pushed.
                    PushOperator(QHP.I, true);
                    // Arguments are counted as one plus each QLG separator entry on top of the
                    // operator stack, or as zero right after an opening parenthesis. For F(1,2)
                    // that is 1 plus one separator, giving 2.
                    int count = HasState(1) ? 0 : 1;
                    while (operators.V() > 0 && operators.l() is QLG) {
                        operators.z(operators.V() - 1);
                        count++;
                    }
                    QHe[] args = new QHe[0];
                    if (count > 0) {
                        args = new QHe[count];
                        // Operands are popped into args from the end backwards, so args keep
                        // source order. If the operand stack runs out, the remaining slots stay
                        // null.
                        for (int w = 0; operands.V() > 0 && w < count; w++) {
                            args[count - w - 1] = (QHe)Pop(operands);
                        }
                    }
                    // Several comma-separated values in parentheses, as in (1,2), are only valid
                    // as function arguments.
                    if (count > 1 && operators.Count > 0 && !(operators.l() is QHJ)) {
                        return QYU.e(strict, QYe.h, "Missing function name. Offset: " + tokenizer.T(), formula, log);
                    }
                    if (operators.Count > 0 && operators.l() is QHJ) {
                        QHJ function = (QHJ)Pop(operators);
                        // XL() is the largest and Xy() the smallest argument count the function
                        // accepts.
                        if (args.Length > function.XL()) {
                            return QYU.e(strict, QYe.a, "Too much arguments. Offset: " + tokenizer.T(), formula, log);
                        }
                        if (args.Length < function.Xy()) {
                            return QYU.e(strict, QYe.j, "Missing arguments. Offset: " + tokenizer.T(), formula, log);
                        }
                        QHk call = new QHk(function, args, document);
                        operands.G(call);
                    } else {
                        // A plain parenthesis needs a QLL on top and exactly one value, which is
                        // then wrapped in a QHV node.
                        if (operators.V() <= 0 || !(operators.l() is QLL) || args.Length != 1) {
                            return QYU.e(strict, QYe.p, "Unexpected closing parentheses. Offset: " + tokenizer.T(), formula, log);
                        }
                        operators.z(operators.V() - 1);
                        operands.G(new QHV(args[0], document));
                    }
                    state = 4;
                } else if (token.Equals(",")) {
                    // A comma right after a function's "(" or after another comma marks an empty
                    // argument, as in F(,1) or F(1,,2), and QHe.j stands in for it.
                    if (HasState(8) && (HasState(2) || HasState(1))) {
                        operands.G(QHe.j);
                        state = 4;
                    }
                    // With the filler added the state is 4, so this only rejects a comma that
                    // follows an operator.
                    if (HasState(2)) {
                        return QYU.e(strict, QYe.i, "Unexpected comma encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    // The separator first folds the pending operators inside the argument. State
                    // 10 (bits 8 and 2) then expects the next argument.
                    PushOperator(QHP.a, true);
                    state = 10;
                } else if (token.Equals("{")) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    // The whole array constant is read here. Each element is pushed onto the
                    // operator stack while the separators count items per row and rows.
                    int columns = 0;
                    int rows = 0;
                    int items = 0;
                    while (true) {
                        token = tokenizer.e();

                        if (token == null) {
                            return QYU.e(strict, QYe.v, "Missing closing bracket for array constant. Offset: " + tokenizer.T(), formula, log);
                        }
                        // A unary operator before an element is consumed. Only QLc.N changes the
                        // value, negating it, and the element must then be a number.
                        QHP sign = QYU.T(token, 1);
                        if (sign != null) {
                            token = tokenizer.e();
                            if (token == null) {
                                return QYU.e(strict, QYe.v, "Missing closing bracket for array constant. Offset: " + tokenizer.T(), formula, log);
                            }
                        }

                        // Elements may be numbers, quoted strings, error values, TRUE or FALSE;
                        // anything else ends the parse with an error.
                        if (QYU.V(token)) {
                            double[] buffer = new double[1];
                            double[] parsed = buffer;
                            Qaf.n(token, parsed);
                            operators.G(parsed[0]);
                        } else if (QYU.n(token)) {
                            operators.G(token.Substring(1, token.Length - 2).Replace("\"\"", "\""));
                        } else if ((error = QYQ.A(token)) != null) {
                            operators.G(error);
                        } else if (token.ToUpper().Equals("TRUE")) {
                            operators.G(true);
                        } else if (token.ToUpper().Equals("FALSE")) {
                            operators.G(false);
                        } else {
                            return QYU.e(strict, QYe.v, "Invalid token encountered in array constant. Offset: " + tokenizer.T(), formula, log);
                        }

                        if ((object)sign == (object)QLc.N) {
                            Object value = Pop(operators);
                            if (!(value is double)) {
                                return QYU.e(strict, QYe.v, "Invalid token encountered in array constant. Offset: " + tokenizer.T(), formula, log);
                            }
                            double number = (double)value;
                            operators.G(number * -1);
                        }
                        // Each element must be followed by another token, normally a comma, a
                        // semicolon or the closing brace.
                        if ((token = tokenizer.e()) == null) {
                            return QYU.e(strict, QYe.v, "Invalid token encountered in array constant. Offset: " + tokenizer.T(), formula, log);
                        }

                        if (token.Equals(",")) {
                            items++;
                        } else if (token.Equals(";")) {
                            items++;
                            rows++;

                            // The first row sets the column count, and every later row must match
                            // it.
                            if (columns == 0) {
                                columns = items;
                            } else if (items != columns) {
                                return QYU.e(strict, QYe.T, "The number of items in the rows of the array constant are not consistent. Offset: " + tokenizer.T(), formula, log);
                            }
                            items = 0;
                        } else if (token.Equals("}")) {
                            rows++;
                            items++;
                            if (columns == 0) {
                                columns = items;
                            } else if (items != columns) {
                                return QYU.e(strict, QYe.T, "The number of items in the rows of the array constant are not consistent. Offset: " + tokenizer.T(), formula, log);
                            }
                            break;
                        }
                    }
                    // Values come off the stack in reverse, so rows and columns are filled from
                    // the end. For {1,2;3,4} rows and columns are both 2; 4 lands in values[1][1]
                    // and 1 in values[0][0].
                    object[][] values = new object[rows][];
                    for (int r = rows - 1; r >= 0; r--) {
                        values[r] = new object[columns];
                        for (int col = columns - 1; col >= 0; col--) {
                            values[r][col] = Pop(operators);
                        }
                    }
                    operands.G(new QHH(values, document));
                    state = 4;
                } else if (QYU.V(token)) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    double[] buffer = new double[1];
                    double[] parsed = buffer;
                    Qaf.n(token, parsed);
                    operands.G(new QHc(parsed[0], document));
                    state = 4;
                } else if ((error = QYQ.A(token)) != null) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    operands.G(new QHm(error, document));
                    state = 4;
                } else if (QYU.D(token) && (operand = document.e(token)) != null) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    operands.G(operand);
                    state = 4;
                } else if (QYU.n(token)) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    string text = token.Replace("\"\"", "\"");
                    operands.G(new QHx(text, document));
                    state = 4;
                } else if (!HasState(4) && (op = QYU.T(token, 1)) != null) {
                    PushOperator(op, false);
                    state = 2;
                } else if ((op = QYU.T(token, 2)) != null) {
                    if (!HasState(4)) {
                        return QYU.e(strict, QYe.E, "Unexpected operator encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    PushOperator(op, true);
                    state = 4;
                } else if ((op = QYU.T(token, 3)) != null) {
                    if (!HasState(4)) {
                        return QYU.e(strict, QYe.E, "Unexpected operator encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    PushOperator(op, true);
                    state = 2;
                } else if ((operand = M(token, row, column)) != null && !IsFunctionCall(token)) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    operands.G(operand);
                    state = 4;
                } else if ((op = document.O().b(token)) != null) {
                    if (HasState(4)) {
                        return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
                    }
                    string next = tokenizer.e();
                    if ("(".Equals(next)) {
                        operators.G(op);
                        state = 9;
                        continue;
                    }
                    tokenizer.r();
                    state = 4;
                    return QYU.e(strict, QYe.E, "Unexpected token encountered. Offset: " + tokenizer.T(), formula, log);
                } else {
                    return QYU.e(strict, QYe.E, "Unexpected token encountered. Offset: " + tokenizer.T(), formula, log);
                }
            }
            // A formula may not end on an operator or comma that still waits for an operand.
            if (HasState(2)) {
                return QYU.e(strict, QYe.E, "Unexpected operator encountered. Offset: " + tokenizer.T(), formula, log);
            }
            // Reduce(0) folds all pending unary and binary operators. Any entry still on the
            // operator stack afterwards is an error.
            Reduce(0);
            if (operators.Count > 0) {
                return QYU.e(strict, QYe.E, "Unexpected operator encountered. Offset: " + tokenizer.T(), formula, log);
            }
            // Exactly one operand must remain. With none at all, the parse falls through to the
            // unrecognized-formula error.
            if (operands.Count > 1) {
                return QYU.e(strict, QYe.L, "Unexpected operand encountered. Offset: " + tokenizer.T(), formula, log);
            }
            if (operands.Count > 0) {
                operand = (QHe)Pop(operands);
                return operand;
            }
            return QYU.e(strict, QYe.x, "Unrecognized formula.", formula, log);
        }
        /// <summary>
        /// Parses one A1 reference, optionally prefixed by a sheet name and "!". Relative parts are
        /// stored as offsets from row and column, absolute parts as zero-based indexes. With
        /// allowPartial a missing row or column becomes QGT.G; otherwise null is returned.
        /// </summary>
        private QHe ParseA1Reference(string reference, int row, int column, bool allowPartial) {
            if (reference.Length <= 0) {
                return null;
            }
            bool rowRelative = false;
            bool columnRelative = false;
            bool absolute = false;
            bool hasColumn = false;
            bool hasRow = false;
            string columnText = null;
            string rowText = null;
            int rowIndex = -1;
            int columnIndex = -1;
            int start = -1;
            int pos = 0;
            string sheetName = null;
            // Text before the first "!" is the sheet name. A reference ending in "!" leaves
            // nothing to parse and returns null.
            if ((pos = reference.IndexOf('!')) > -1) {
                sheetName = reference.Substring(0, pos);
                reference = pos + 1 < reference.Length ? reference.Substring(pos + 1) : "";
            }
            if (reference.Length <= 0) {
                return null;
            }
            pos = 0;
            reference = reference.ToUpper();
            // A leading "$" makes the column absolute if letters follow, or the row absolute if
            // digits follow directly.
            if (reference[0] == '$') {
                pos++;
                absolute = true;
            }
            if (pos < reference.Length && QYU.x(reference[pos])) {
                start = pos;
                // The column is relative only when it starts at position 0, that is, without a
                // "$". The absolute flag is cleared so that a "$" before the row can still be
                // read.
                columnRelative = pos == 0;
                hasColumn = true;
                while (++pos < reference.Length && QYU.x(reference[pos]))
                    ;
                columnText = reference.Substring(start, pos - start);
                absolute = false;
            }
            // Column text longer than three characters is rejected.
            if (columnText != null && columnText.Length > 3) {
                return null;
            }
            // A second "$" before the row is rejected when the first "$" was not used by a column,
            // as in "$$5".
            if (pos < reference.Length && reference[pos] == '$') {
                if (absolute) {
                    return null;
                }
                pos++;
                absolute = true;
            }
            if (pos < reference.Length && QYU.C(reference[pos])) {
                start = pos;
                while (++pos < reference.Length && QYU.C(reference[pos]))
                    ;
                rowText = reference.Substring(start, pos - start);
                // So "$A5" gives an absolute column and a relative row, "A$5" the reverse, and
                // "$5" an absolute row with no column.
                rowRelative = !absolute;
                hasRow = true;
            }
            // Any leftover character, such as a letter after the digits, means the text is not a
            // reference.
            if (pos != reference.Length) {
                return null;
            }

            QGT rowRef = null;
            QGT columnRef = null;

            if (hasRow) {
                // Rows are one-based in the text. A relative row becomes an offset: "B3" read for
                // row 1 gives 3 - 1 - 1 = 1, while "B$3" stores the index 2.
                rowIndex = Int32.Parse(rowText) - 1;
                if (rowRelative) {
                    rowIndex -= row;
                }
                rowRef = new QGT(rowIndex, rowRelative);
            } else {
                if (!allowPartial) {
                    return null;
                }
                rowRef = QGT.G;
            }

            if (hasColumn) {
                // QYU.T turns the column text into an index, which is offset by column when
                // relative.
                columnIndex = QYU.T(columnText);
                if (columnRelative) {
                    columnIndex -= column;
                }
                columnRef = new QGT(columnIndex, columnRelative);
            } else {
                if (!allowPartial) {
                    return null;
                }
                columnRef = QGT.G;
            }

            int sheet = -1;
            if (sheetName != null) {
                if (sheetName.Length <= 0) {
                    return null;
                }
                if (sheetName.StartsWith("'") && sheetName.EndsWith("'")) {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2);
                }
                // An unknown sheet yields a QHm node with QYQ.o rather than null, and M passes
                // that error node on as its result.
                if ((sheet = document.w.V(sheetName)) == -1) {
                    return new QHm(QYQ.o, document);
                }
            }
            return new QHa(rowRef, columnRef, sheet, document);

        }
        /// <summary>
        /// Converts R1C1 text. Bracketed numbers such as "R[-1]" are relative offsets taken as
        /// written. Plain numbers are absolute and one-based, and a bare "R" or "C" means an offset
        /// of 0. Quoted sheet names are unquoted, as in the A1 path.
        /// </summary>
        private QHe ParseR1C1Reference(string reference, bool allowPartial) {
            if (reference.Length <= 0) {
                return null;
            }
            bool rowOffset = false;
            bool columnOffset = false;
            bool hasColumn = false;
            bool hasRow = false;
            bool inBracket = false;
            string columnText = null;
            string rowText = null;
            int rowIndex = -1;
            int columnIndex = -1;
            int start = -1;
            int pos = 0;
            string sheetName = null;
            if ((pos = reference.IndexOf('!')) > -1) {
                sheetName = reference.Substring(0, pos);
                reference = pos + 1 < reference.Length ? reference.Substring(pos + 1) : "";
            }
            if (reference.Length <= 0) {
                return null;
            }
            pos = 0;
            reference = reference.ToUpper();
            // The row part is "R" followed by digits or by a bracketed, optionally signed offset.
            // The start index is moved past "[" so rowText excludes the bracket.
            if (reference[0] == 'R') {
                pos++;
                hasRow = true;
                start = pos;
                if (pos < reference.Length && reference[pos] == '[') {
                    pos++;
                    start = pos;
                    rowOffset = true;
                    inBracket = true;
                    if (pos < reference.Length && (reference[pos] == '+' || reference[pos] == '-')) {
                        pos++;
                    }
                }
                if (pos < reference.Length && QYU.C(reference[pos])) {
                    while (++pos < reference.Length && QYU.C(reference[pos]))
                        ;
                }
                // rowText may be empty for a bare "R". The closing "]" is consumed only while a
                // bracket is open.
                rowText = reference.Substring(start, pos - start);
                if (pos < reference.Length && reference[pos] == ']' && inBracket) {
                    pos++;
                    inBracket = false;
                }
            }
            if (pos < reference.Length && reference[pos] == 'C') {
                pos++;
                hasColumn = true;
                start = pos;
                // A column bracket is only opened when no row bracket is still open.
                if (pos < reference.Length && reference[pos] == '[' && !inBracket) {
                    pos++;
                    start = pos;
                    inBracket = true;
                    columnOffset = true;
                    if (pos < reference.Length && (reference[pos] == '+' || reference[pos] == '-')) {
                        pos++;
                    }
                }
                if (pos < reference.Length && QYU.C(reference[pos])) {
                    while (++pos < reference.Length && QYU.C(reference[pos]))
                        ;
                }
                columnText = reference.Substring(start, pos - start);
                if (pos < reference.Length && reference[pos] == ']' && inBracket) {
                    pos++;
                    inBracket = false;
                }
            }
            if (pos != reference.Length) {
                return null;
            }
            QGT rowRef = null;
            QGT columnRef = null;
            if (hasRow) {
                // A bare "R" means the same row, an offset of 0; empty brackets as in "R[]" return
                // null.
                if (rowText.Equals("")) {
                    if (!rowOffset) {
                        rowRef = new QGT(0, true);
                    } else {
                        return null;
                    }
                } else {
                    // Bracketed values are kept as relative offsets. Plain values are one-based
                    // and become zero-based absolute indexes, so "R[-1]C2" gives row offset -1 and
                    // absolute column index 1.
                    rowIndex = Int32.Parse(rowText);
                    if (!rowOffset) {
                        rowIndex--;
                    }
                    rowRef = new QGT(rowIndex, rowOffset);
                }
            } else {
                if (!allowPartial) {
                    return null;
                }
                rowRef = QGT.G;
            }

            if (hasColumn) {
                if (columnText.Equals("")) {
                    if (!columnOffset) {
                        columnRef = new QGT(0, true);
                    } else {
                        return null;
                    }
                } else {
                    columnIndex = Int32.Parse(columnText);
                    if (!columnOffset) {
                        columnIndex--;
                    }
                    columnRef = new QGT(columnIndex, columnOffset);
                }
            } else {
                if (!allowPartial) {
                    return null;
                }
                columnRef = QGT.G;
            }

            int sheet = -1;
            if (sheetName != null) {
                if (sheetName.Length <= 0) {
                    return null;
                }
                if (sheetName.StartsWith("'") && sheetName.EndsWith("'")) {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2);
                }
                if ((sheet = document.w.V(sheetName)) == -1) {
                    return new QHm(QYQ.o, document);
                }
            }
            return new QHa(rowRef, columnRef, sheet, document);
        }

        /// <summary>
        /// Parses a cell or range reference in R1C1 or A1 style, as document.G selects. A single
        /// reference must be complete. Each end of a range may omit its row or column, and an end
        /// that is not a reference may still be a name the document resolves.
        /// </summary>
        internal QHe M(string reference, int row, int column) {
            if (reference.Length <= 0) {
                return null;
            }
            int colon = -1;
            if ((colon = reference.IndexOf(':')) == -1) {
                return document.G ? ParseR1C1Reference(reference, false) : ParseA1Reference(reference, row, column, false);
            } else {
                string first = reference.Substring(0, colon).Trim();
                string last = reference.Substring(colon + 1).Trim();
                if (first.Length <= 0 || last.Length <= 0) {
                    return null;
                }
                // Both ends are parsed with allowPartial, so ends such as "A" in "A:C" are
                // accepted.
                QHe start = document.G ? ParseR1C1Reference(first, true) : ParseA1Reference(first, row, column, true);
                if (start == null && QYU.D(first)) {
                    start = document.e(first);
                }
                QHe end = document.G ? ParseR1C1Reference(last, true) : ParseA1Reference(last, row, column, true);
                if (end == null && QYU.D(last)) {
                    end = document.e(last);
                }
                if (start == null || end == null) {
                    return null;
                }
                // An error node from either end, such as one for an unknown sheet, becomes the
                // result; the start end is checked first.
                if (start is QHm) {
                    return start;
                }
                if (end is QHm) {
                    return end;
                }
                if (start is QHa && end is QHa) {
                    QHa startCell = (QHa)start;
                    QHa endCell = (QHa)end;
                    // Ends naming two different sheets give the QYQ.X error. An end without a
                    // sheet (-1) fits any sheet.
                    if (startCell.e() != -1 && endCell.e() != -1 && startCell.e() != endCell.e()) {
                        return new QHm(QYQ.X, document);
                    }
                    QGT startRow = startCell.Q();
                    QGT startColumn = startCell.W();
                    QGT endRow = endCell.Q();
                    QGT endColumn = endCell.W();
                    // QGT.W must accept both the row pair and the column pair; otherwise the text
                    // is not a range.
                    if (!QGT.W(startRow, endRow) || !QGT.W(startColumn, endColumn)) {
                        return null;
                    }
                }
                // Ends resolved as document names, rather than as cells, skip the checks above.
                return new QHY(start, end, document);
            }
        }

        /// <summary>
        /// True when any of the given bits is set, so HasState(8) holds for both state 9 and state
        /// 10.
        /// </summary>
        private bool HasState(int flags) { return (state & flags) != 0; }
        /// <summary>
        /// A known function name with "(" next is a call, even where the name also reads as a cell
        /// reference, as LOG10 does. The next token is pushed back.
        /// </summary>
        private bool IsFunctionCall(string token) {
            if (document.O().b(token) == null) {
                return false;
            }
            bool call = "(".Equals(tokenizer.e());
            tokenizer.r();
            return call;
        }
        /// <summary>
        /// With reduce set, operators of equal or higher precedence are folded first, which makes
        /// same-level operators left-associative: in 1-2-3 the second "-" folds 1-2 before it is
        /// pushed.
        /// </summary>
        private void PushOperator(QHP op, bool reduce) {
            if (reduce) { Reduce(op.XX()); }
            if ((object)op != (object)QHP.I) { operators.G(op); }
        }
        /// <summary>
        /// Folds while the top is a QHP whose precedence is at least the given one. A unary QLc
        /// takes one operand and a binary QLk takes two, popping the right operand first. Any other
        /// entry stops the loop.
        /// </summary>
        private void Reduce(int precedence) {
            while (operators.Count > 0 && operators.l() is QHP && !(((QHP)operators.l()).XX() < precedence)) {
                if (operators.l() is QLc) {
                    QLc unary = (QLc)Pop(operators);
                    QHe value = (QHe)Pop(operands);
                    QHQ node = new QHQ(unary, value, document);
                    operands.G(node);
                } else if (operators.l() is QLk) {
                    QLk binary = (QLk)Pop(operators);
                    QHe right = (QHe)Pop(operands);
                    QHe left = (QHe)Pop(operands);
                    QHi node = new QHi(binary, left, right, document);
                    operands.G(node);
                } else {
                    break;
                }
            }
        }
        /// <summary>
        /// Returns null instead of throwing when the stack is empty, so a missing operand shows up
        /// as a null child.
        /// </summary>
        private Object Pop(QBz stack) {
            object top = null;
            if (stack.V() > 0) {
                top = stack.l();
                stack.z(stack.V() - 1);
            }
            return top;
        }
    }
}
