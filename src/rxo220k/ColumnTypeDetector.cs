/*
 * Infers a table column's type from its values, one call to Inspect per field. The config-driven
 * constructor switches on the candidate flags (integer, long, double, currency, boolean, date,
 * datetime, time) and takes the culture's separators. Each non-empty value then clears the flags
 * it contradicts, except that full scientific notation can switch on isDecimal when allowDecimal
 * is set. Date and time parsing through ParseDateTime runs only once no integer, long, double,
 * boolean or currency flag survives. GetTypeName reports the first surviving flag in a fixed
 * priority, GetMaxLength turns that type and the longest value seen into a width, and SetType
 * forces one type directly.
 */
using System;
using System.Globalization;

namespace rxo220k
{
    // Інтерпретатор типу значень колонки таблиці
    class ColumnTypeDetector
    {
        // Довжина найдовшого запису
        public int GetMaxLength()
        {
            // Boolean, date and datetime return a fixed width whatever the values were. Integer,
            // long, double and currency give a minimum that a longer tracked value raises. Time,
            // decimal, string and unknown all fall to the 2000 base.
            int max = -1;
            if (isInteger) max = 11;
            else if (isLong) max = 20;
            else if (isDouble) max = 22;
            else if (isCurrency) max = 38;
            else if (isBoolean) return 1;
            else if (isDate) return 10;
            else if (isDateTime) return 16;
            else max = 2000;
            // maxLength stays -1 unless length tracking is on, so the base width is used. For the
            // 2000 base, a longer value is rounded up past the next thousand: 2500 gives
            // (2500/1000+1)*1000 = 3000, and exactly 3000 gives 4000. For numeric bases the raw
            // length is used, so 25 on a long column gives 25.
            if (maxLength > max)
            {
                if (max == 2000)
                    return (maxLength / 1000 + 1) * 1000;
                else return maxLength;
            }
            return max;
        }

        // Тип даних значення
        public string GetTypeName()
        {
            // Several flags can be true at once, so this order decides the result. isUnknown comes
            // first, so a detector that has seen no non-empty value and had no SetType call
            // reports unknown.
            if (isUnknown) return "unknown";
            if (isInteger) return "integer";
            if (isLong) return "long";
            if (isDouble) return "double";
            if (isCurrency) return "currency";
            if (isBoolean) return "boolean";
            if (isDate) return "date";
            if (isDateTime) return "datetime";
            if (isTime) return "time";
            if (isDecimal) return "decimal";
            return "string";
        }

        // Перегляд значення і визначення типу значення колонки
        // value - поточне значення поля
        public string Inspect(string value)
        {
            // пусте значення пропускаємо
            if (!WnC.mU(value))
            {
                // maxLength only grows when trackLength was taken from the config.
                if (trackLength && value.Length > maxLength)
                    maxLength = value.Length;
                isUnknown = false;

                char[] charText;
                int i, l;
                // Scan state for one value: hasMantissa is digits before an exponent marker, hasE
                // an E or e after them, hasExponent digits after that marker and hasSign a sign
                // after it. hasDollar is a currency symbol, and numSpaces counts spaces since that
                // symbol or since the start.
                bool hasDollar = false, hasPoint = false, hasDigit = false, hasMantissa = false, hasE = false, hasExponent = false, hasSign = false;
                int numSpaces = 0;
                int nDigits = 0;
                char firstDigit = '\0';
                charText = value.ToCharArray();
                l = value.Length;
                // The time test runs only while isTime is still a candidate. A match clears the
                // integer, long, double, currency, boolean, date and datetime flags. A miss clears
                // isTime for good.
                if (isTime && IsTimeSpan(value))
                {   // перевіримо TimeSpan
                    isTime = true;
                    isBoolean = false;
                    isCurrency = false;
                    isDate = false;
                    isDateTime = false;
                    isInteger = false;
                    isUnknown = false;
                    isLong = false;
                    isDouble = false;
                }
                else
                {
                    isTime = false;
                    // The character scan runs only while some numeric or boolean candidate
                    // remains.
                    if (isInteger || isLong || isDouble || isBoolean || isCurrency || isDecimal)
                    {
                        for (i = 0; i < l; i++)
                        {
                            if ((charText[i] >= 'A' && charText[i] <= 'Z') ||
                                (charText[i] >= 'a' && charText[i] <= 'z'))
                            {
                                // A letter keeps boolean only if it is t, T, f or F and the value
                                // is a single letter or passes JIt.o against true or false. So "T"
                                // keeps boolean and "Tx" drops it.
                                if (isBoolean)
                                {
                                    if (charText[i] == 't' || charText[i] == 'T' ||
                                        charText[i] == 'f' || charText[i] == 'F')
                                    {
                                        // якщо довжина більша 1 і воно не дорівнює true або false
                                        if (l > 1 && !(JIt.o(value, "true") ||
                                                        JIt.o(value, "false")))
                                            isBoolean = false;
                                    }
                                    else
                                        isBoolean = false;
                                }

                                // After mantissa digits, the first E or e is taken as the exponent
                                // marker and skips the reset below. Setting hasPoint makes a later
                                // decimal separator count as a second point. Any other letter, a
                                // second E, or an E before digits clears every numeric flag and
                                // ends the scan.
                                if (hasMantissa)
                                {
                                    if (charText[i] == 'E' || charText[i] == 'e')
                                    {
                                        if (!hasE)
                                        {
                                            hasE = true;
                                            hasPoint = true;
                                            continue;
                                        }
                                    }
                                }
                                isInteger = false;
                                isLong = false;
                                isDouble = false;
                                isCurrency = false;
                                isDecimal = false;
                                hasExponent = false;
                                break;
                            }

                            // Any non-letter character rules out boolean, so digit values such as
                            // 1 and 0 never stay boolean.
                            isBoolean = false;
                            if (isCurrency || isInteger || isLong || isDouble || isDecimal)
                            {
                                if ((charText[i] < '0' || charText[i] > '9'))
                                {
                                    // With the invariant culture the separator is '.', so "1.5"
                                    // keeps double and currency. "1.2.3" clears them on its second
                                    // point.
                                    if (charText[i] == decimalSeparator)
                                    {
                                        // точки можна ставити тільки одну, повторна - означає помилку
                                        isInteger = false;
                                        isLong = false;

                                        if (hasPoint)
                                        {
                                            isCurrency = false;
                                            isDouble = false;
                                        }
                                        else
                                            hasPoint = true;
                                    }
                                    else if (CharUnicodeInfo.GetUnicodeCategory(charText[i]) == UnicodeCategory.CurrencySymbol)
                                    {
                                        // A currency symbol rules out integer, long and double,
                                        // and a second symbol rules out currency. The first symbol
                                        // resets numSpaces, so spaces before it are not counted.
                                        isInteger = false;
                                        isLong = false;
                                        isDouble = false;
                                        if (hasDollar) isCurrency = false;
                                        else
                                        {
                                            hasDollar = true;
                                            numSpaces = 0;
                                        }
                                    }
                                    else if ((charText[i] == minusChar || charText[i] == plusChar) && hasE && !hasSign
                                        && !hasExponent)
                                        hasSign = true;
                                    else if (charText[i] == groupSeparator)
                                        continue;
                                    else if ((charText[i] == minusChar || charText[i] == plusChar) && i == 0)
                                        continue;
                                    else
                                    {
                                        // Any other character rules out integer, long and double.
                                        // After a currency symbol, more than one space clears
                                        // currency. Otherwise a non-space character keeps currency
                                        // only when it is the percent sign, allowPercent is set,
                                        // and it is the last and not the first character. Without
                                        // a symbol, reaching the last character after any space
                                        // clears currency.
                                        isInteger = false;
                                        isLong = false;
                                        isDouble = false;

                                        if (charText[i] == ' ')
                                            numSpaces++;

                                        if (hasDollar && numSpaces > 1)
                                            isCurrency = false;
                                        else
                                            if (charText[i] != ' ' && (charText[i] != percentChar || !allowPercent || i == 0 || i != l - 1))
                                            isCurrency = false;

                                        if (!hasDollar && numSpaces >= 1 && i == l - 1)
                                            isCurrency = false;
                                    }
                                }
                                else
                                {
                                    // Signs and separators are not counted here, so nDigits counts
                                    // digits only. The first digit is kept for the leading-zero
                                    // rule below.
                                    nDigits++;

                                    if (nDigits == 1)
                                    {
                                        firstDigit = charText[i];
                                    }

                                    hasDigit = true;
                                    if (!hasMantissa && !hasE)
                                        hasMantissa = true;
                                    else if (hasE && !hasExponent)
                                        hasExponent = true;
                                }
                                // Any character processed past index 11 rules out integer. Skipped
                                // signs and group separators do not reach this line.
                                if (i > 11) isInteger = false;
                            }
                        }
                    }

                    // A mantissa followed by an exponent marker but no exponent digits, such as
                    // "12e" or "12e+", is not a number.
                    if ((isInteger || isLong || isDouble || isCurrency) && hasMantissa && hasE && !hasExponent)
                    {
                        isInteger = false;
                        isLong = false;
                        isDouble = false;
                        isCurrency = false;
                    }

                    // When decimal is allowed, full scientific notation such as "1.5e10" becomes
                    // decimal and clears the other numeric types. isDecimal is set only here or by
                    // SetType, and a value with a non-exponent letter resets it.
                    if (allowDecimal && hasE && hasMantissa && hasExponent)
                    {
                        isDecimal = true;
                        isInteger = isLong = isDouble = isCurrency = false;
                    }

                    // No digit at all rules out the numeric types. So does a leading zero with
                    // more than one digit, no point and at least one space, as in "012 345".
                    // isDecimal is not touched here.
                    if (!hasDigit || (nDigits > 1 && !hasPoint && firstDigit == '0' && numSpaces >= 1))
                    {
                        isInteger = false;
                        isDouble = false;
                        isLong = false;
                        isCurrency = false;
                    }

                    // Ten digits may still exceed the int range, so they are parsed with the
                    // culture's number format. 2147483647 passes and 2147483648 fails, and eleven
                    // or more digits fail without parsing.
                    if (isInteger)
                    {
                        int max = 10;
                        if (nDigits == max)
                        {
                            isInteger = int.TryParse(value, NumberStyles.Any, culture.NumberFormat, out int result);
                        }
                        else if (nDigits > max)
                            isInteger = false;
                    }

                    if (!isInteger)
                    {
                        if (isLong)
                        {
                            // Unlike the integer test, this counts the whole string, signs and
                            // separators included. At 19 characters, or 20 with a leading minus,
                            // the value is parsed, and anything longer fails.
                            int max = charText[0] == minusChar ? 20 : 19;
                            if (value.Length == max)
                            {
                                isLong = long.TryParse(value, NumberStyles.Any, culture.NumberFormat, out long result);
                            }
                            else if (value.Length > max)
                                isLong = false;
                        }

                        if (!isLong)
                        {
                            if (isDouble)
                            {
                                // Only very long values, 308 characters or 309 with a leading
                                // minus, are confirmed by parsing. Shorter values keep double
                                // without a parse.
                                int max = charText[0] == minusChar ? 309 : 308;
                                if (value.Length >= max)
                                {
                                    isDouble = double.TryParse(value, NumberStyles.Any, culture.NumberFormat, out double result);
                                }
                            }
                            else if (isBoolean || isCurrency)
                            {
                                // A surviving boolean or currency rules out the date and time
                                // flags without any parsing.
                                isDate = false;
                                isDateTime = false;
                                isTime = false;
                            }
                            else if (isDate || isDateTime || isTime)
                            {
                                ParseDateTime(value, dateTimeFormats);
                            }
                        }
                    }
                }
            }
            // Returns the best type after this value, so callers can read an interim result at any
            // point.
            return GetTypeName();
        }

        // Перевірка значення на формат часу
        private bool IsTimeSpan(string value)
        {
            // The pattern accepts hours 0 to 23 with one or two digits, minutes and seconds 0 to
            // 59, and an optional fraction of one to eight digits.
            return timeSpanRegex.y(value);
        }

        // розбираємо як дату/час/дату із часом.
        private void ParseDateTime(string value, string[] formats)
        {
            // if no formats specified we expect a date
            WSy parser = WSy.o();

            // isNumeric comes from WnC.mv on the trimmed value and decides which checks follow.
            bool isNumeric = WnC.mv(value.Trim());

            if (formats.Length != 0)
            {

                if (isNumeric)
                {
                    // A numeric value stays a date or time candidate only if WnC.iw is true for
                    // some dtMillis name and one of the configured formats. Otherwise all date and
                    // time flags are cleared.
                    bool contains = false;
                    foreach (string format in formats)
                        if (WnC.iw(dtMillis, format, true))
                        {
                            contains = true;
                            break;
                        }

                    if (!contains)
                    {
                        isDateTime = false;
                        isDate = false;
                        isTime = false;
                        return;
                    }
                }

                try
                {
                    // Any exception from parsing against the formats clears the date and time
                    // flags.
                    WSy parsed = parser.k(value, formats, false, true, true, culture, true);
                    // This one-time check runs on the first parsed value only. A comma past the
                    // first character, with text before it that WnC.oJ accepts, clears date and
                    // datetime. The flag is then switched off for all later values.
                    if (setNecessaryForVarchar)
                    {
                        if (value.IndexOf(',') > 0 && WnC.oJ(value.Substring(0, value.IndexOf(','))))
                        {
                            // it is number not date
                            isDate = false;
                            isDateTime = false;
                        }
                        setNecessaryForVarchar = false;
                    }

                    // A nonzero no(), ne() or nr() on the parsed result clears isDate only,
                    // leaving datetime and time as candidates.
                    if (parsed.no() != 0 || parsed.ne() != 0 || parsed.nr() != 0)
                        isDate = false;
                }
                catch (System.Exception)
                {
                    // could not parse valid date
                    isDateTime = false;
                    isDate = false;
                    isTime = false;
                }
            }
            else
            {
                // Without formats, numeric-looking values are never dates. Other values use
                // DateTime.TryParse with the column culture. A value carrying 10:30 keeps datetime
                // but loses date.
                if (!isNumeric)
                {
                    // try to parse value as a Date
                    if (DateTime.TryParse(value, culture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime date))
                    {
                        if (date.Hour != 0 || date.Minute != 0 || date.Second != 0)
                            isDate = false;

                        if (setNecessaryForVarchar)
                        {
                            if (value.IndexOf(',') > 0 && WnC.oJ(value.Substring(0, value.IndexOf(','))))
                            {
                                // it is number not date
                                isDate = false;
                                isDateTime = false;
                            }
                            setNecessaryForVarchar = false;
                        }
                        return;
                    }
                }

                // Reached for numeric-looking values and failed parses, and clears all three date
                // and time flags.
                isDateTime = false;
                isDate = false;
                isTime = false;
            }
        }

        // Конструктор із назвою колонки та налаштуваннями за замовчуванням
        public ColumnTypeDetector(string name) : this(name, new WSC())
        {
        }
        // Значення за умовчанням
        // Невизначений тип колонки по замовчуванню
        bool isUnknown = true;
        // Число
        bool isInteger = true;
        /// <summary>
        /// These flags form the candidate set. All start true except isDecimal, and the config
        /// constructor overwrites every one except isDecimal and isUnknown.
        /// </summary>
        bool isLong = true;
        bool isDouble = true;
        // Грошовий формат
        bool isCurrency = true;
        // Дата
        bool isDate = true;
        bool isTime = true;
        bool isDateTime = true;
        // Bit
        bool isBoolean = true;
        // Десятковий
        bool isDecimal = false;
        // Дозволити десятковий тип
        bool allowDecimal;
        // Довжина найдовшого запису
        int maxLength = -1;
        // Чи враховувати довжину значень
        bool trackLength;
        // Назва колонки
        string columnName;
        // Культура та роздільники чисел
        CultureInfo culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// These stay '\0' until SetCulture assigns them.
        /// </summary>
        char decimalSeparator;
        char groupSeparator;

        // Символ мінуса
        char minusChar = '-';
        // Символ плюса
        char plusChar = '+';
        char[] invalidChars = { '/', '-', ':', ' ', '.' };
        // одноразова перевірка, чи значення не є числом із комою
        bool setNecessaryForVarchar = false;
        // Символ процентів
        char percentChar = '%';
        //Список формату дати/часу/дати із часом. Якщо цей список заповнений 
        // то розбираємо значення строки по такому формату
        string[] dateTimeFormats = new string[0];
        // Конструктор із зазначенням назви для колонки, культури , 
        // Символу  роздільника та формату для дати і часу
        public ColumnTypeDetector(string name, WSC config)
        {
            // The config overwrites the default flags. isDecimal stays false until Inspect or
            // SetType sets it. The comma check is armed only when a date or datetime candidate
            // exists. SetCulture runs last, so the separators are ready before the first Inspect.
            columnName = name;

            isBoolean = config.T;
            isCurrency = config.g;
            isTime = config.d;
            isDate = config.l;
            isDateTime = config.I;
            isDouble = config.m;
            isInteger = config.C;
            isLong = config.B;
            allowDecimal = config.u;
            trackLength = config.X;
            allowPercent = config.n;
            this.dateTimeFormats = config.a;

            if (isDate || isDateTime)
                setNecessaryForVarchar = true;
            SetCulture(config.enh);
        }
        /// <summary>
        /// Convert.ToChar needs a one-character separator string. If an IDH is thrown, the
        /// assignments after the failing step are skipped and earlier ones stay.
        /// </summary>
        public void SetCulture(string locale)
        {
            try
            {
                culture = GetCulture(locale, CultureInfo.InvariantCulture);
                decimalSeparator = Convert.ToChar(culture.NumberFormat.NumberDecimalSeparator);
                groupSeparator = Convert.ToChar(culture.NumberFormat.NumberGroupSeparator);
            }
            catch (IDH)
            { // goes with default
            }
        }
        // дозволити знак відсотка в кінці грошового значення
        bool allowPercent;

        // Встановлення типу з допомогою строки name 
        public void SetType(string name)
        {
            // Clears every flag, then sets at most one from the lowercased name. "string" leaves
            // all flags false, so GetTypeName returns string, and an unrecognised name sets
            // isUnknown. Later Inspect calls can still clear the chosen flag.
            isUnknown = false;
            isCurrency = false;
            isInteger = false;
            isLong = false;
            isDouble = false;
            isTime = false;
            isDate = false;
            isDateTime = false;
            isBoolean = false;
            isDecimal = false;
            String tempName = name.ToLower();
            if (tempName.Equals("string")) { return; }
            if (tempName.Equals("int") || tempName.Equals("integer") || tempName.Equals("int32"))
                isInteger = true;
            else if (tempName.Equals("long") || tempName.Equals("int64") || tempName.Equals("bigint")) isLong = true;
            else if (tempName.Equals("bool") || tempName.Equals("boolean")) isBoolean = true;
            else if (tempName.Equals("double")) isDouble = true;
            else if (tempName.Equals("datetime") || tempName.Equals("timestamp")) isDateTime = true;
            else if (tempName.Equals("date")) isDate = true;
            else if (tempName.Equals("time")) isTime = true;
            else if (tempName.Equals("currency")) isCurrency = true;
            else if (tempName.Equals("decimal") || tempName.Equals("numeric")) isDecimal = true;
            else isUnknown = true;
        }

        // Порівняння за назвою колонки
        public override bool Equals(object obj)
        {
            // Only column names are compared. The cast is unchecked, so an argument of another
            // type throws InvalidCastException.
            return !ReferenceEquals(obj, null) ? ((ColumnTypeDetector)obj).GetColumnName().Equals(columnName) : false;
        }

        // Отримати назву колонки
        public string GetColumnName()
        {
            return columnName;
        }
        // Для внутрішнього використання: на визначення локали
        private static CultureInfo GetCulture(string locale, CultureInfo CultureInfoDefault)
        {
            // Empty input as judged by WnC.mU gives the default. "Current" is tested with JIt.o
            // and "invariant" case-insensitively. Any other name goes to
            // CultureInfo.GetCultureInfo, which throws CultureNotFoundException for unknown names.
            if (WnC.mU(locale))
                return CultureInfoDefault;

            if (JIt.o(locale, "Current"))
            {
                return CultureInfo.CurrentCulture;
            }
            else if (locale.ToLowerInvariant().Equals("invariant"))
            {
                return CultureInfo.InvariantCulture;
            }
            else return CultureInfo.GetCultureInfo(locale);
        }

        // Шаблони для регулярного рядку
        static WSE timeSpanRegex = new WSE("^(2[0-3]|[01]?[0-9]):([0-5]?[0-9]):([0-5]?[0-9])(\\.[0-9]{1,8})?$", 1);
        /// <summary>
        /// ParseDateTime tests these names against the configured formats before keeping a numeric
        /// value as a date.
        /// </summary>
        static string[] dtMillis = { "UNIX", "UNIXMILIS", "UNIX_17", "TICKS", "FILETICKS" };

    }
}
