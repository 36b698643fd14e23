/*
 * Static helpers for cell references and dates: turning a column index into letters, checking and
 * packing A1-style references, and converting Excel serial numbers to DateTime with the OLE
 * Automation day origin and negative-time handling.
 */
using System;

namespace rxo150M
{
    internal class Qif
    {
        private static System.Text.RegularExpressions.Regex CellReferencePattern = new System.Text.RegularExpressions.Regex("^[a-zA-Z]{1,3}[0-9]+$");

        /// <summary>
        /// The index is zero-based. Each pass takes a base-26 digit from 1 to 26, least significant
        /// first, so index 27 becomes 28, which yields B then A, each handed to builder.i with 0.
        /// </summary>
        public static string p(int columnIndex)
        {
            rV builder = new rV();
            columnIndex++;
            while (columnIndex > 0)
            {
                int remainder = columnIndex % 26;
                remainder = (remainder != 0) ? remainder : 26;
                columnIndex = (columnIndex - remainder) / 26;
                builder.i(0, ((char)(65 + remainder - 1)).ToString());
            }
            return builder.ToString();
        }

        public static bool A(string reference)
        {
            if (reference == null || reference.Length <= 0)
            {
                return false;
            }
            return CellReferencePattern.IsMatch(reference);
        }

        /// <summary>
        /// Letters build a one-based column and digits a one-based row, and both are made
        /// zero-based, so B3 gives column 1 and row 2 and returns (2 &lt;&lt; 32) | 1; non-digits
        /// after the letters are skipped.
        /// </summary>
        public static long H(string reference)
        {
            int column = 0;
            int row = 0;
            int index = 0;
            while (index < reference.Length)
            {
                int ch = reference[index];
                if (ch >= 97 && ch <= 122)
                {
                    column = column * 26 + ch - 97 + 1;
                }
                else if (ch >= 65 && ch <= 90)
                {
                    column = column * 26 + ch - 65 + 1;
                }
                else
                {
                    break;
                }
                index++;
            }
            column--;
            while (index < reference.Length)
            {
                int ch = reference[index];
                index++;
                if (ch >= 48 && ch <= 57)
                {
                    row = row * 10 + ch - 48;
                }
            }
            row--;
            return ((row & 4294967295L) << 32) | (column & 4294967295L);
        }

        public static System.DateTime x(double serial, bool use1904)
        {
            if (serial > 2.95846599E+6d)
            {
                return System.DateTime.MaxValue;
            }
            // 1904-based serials move into the 1900 system by adding 1462 days. Serials below 60
            // gain a day because Excel counts a 29 February 1900 that D's calendar lacks.
            if (use1904)
            {
                serial += 1462d;
            }
            if (serial < 60d)
            {
                serial++;
            }
            return D(serial);
        }

        public static bool J(string text, double[] result)
        {
            bool parsed = double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result[0]);
            return parsed;
        }

        public static System.DateTime D(double value)
        {
            int millisecondsPerDay = 86400000;
            long ticksPerMillisecond = 10000L, ticksPerDay = 864000000000L;
            int daysTo1899 = 693593;
            long offsetTicks = daysTo1899 * ticksPerDay;
            // Rounds to the nearest millisecond. For negative values the time of day is mirrored,
            // so -1.25 becomes -0.75 days, which is 06:00 on the day before the origin.
            long milliseconds = (long)(value * millisecondsPerDay + (value >= 0d ? 0.5 : -0.5));
            if (milliseconds < 0L)
            {
                milliseconds -= (milliseconds % millisecondsPerDay * 2L);
            }
            milliseconds += offsetTicks / ticksPerMillisecond;
            milliseconds *= ticksPerMillisecond;
            return new System.DateTime(milliseconds);
        }

    }
}
