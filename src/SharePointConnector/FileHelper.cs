/*
 * Static helpers shared by the file commands for error messages, timestamps, raising failures and
 * re-encoding paths.
 */
using System;
using System.Text;
namespace SharePointConnector
{
    internal sealed class FileHelper
    {
        public static string GetMessage(Exception a) {
            return a.Message;
        }
        public static string GetTimestamp() {
            return DateTimeValue2.T().jSI("s");
        }
        public static void Fail(string a) {
            throw new ParseException(null, a);
        }
        /// <summary>
        /// A ParseException is thrown again unchanged; any other exception is replaced by a new
        /// ParseException carrying b.
        /// </summary>
        public static void Fail(Exception a, string b) {
            if (a is ParseException) {
                throw (ParseException)a;
            }
            throw new ParseException(null, b);
        }
        /// <summary>
        /// Round-trips a through bytes in encoding b. For utf-8 the text comes back equal, except
        /// that unpaired surrogates become U+FFFD. A null a throws.
        /// </summary>
        public static string Transcode(string a, string b) {
            return FileHelper.Decode(Encoding.GetEncoding(b).GetBytes(a), b);
        }
        public static string Decode(byte[] a, string b) {
            return Encoding.GetEncoding(b).GetString(a);
        }
    }
}
