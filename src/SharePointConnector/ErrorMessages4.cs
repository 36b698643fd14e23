/*
 * Builds provider exceptions and error text for the Excel provider. GetMessage turns a numeric
 * code into fixed English text, and the Create and Build methods wrap that text in an
 * ExcelException. Any ProviderException found along the inner-exception chain supplies the native
 * code and the native error. A single shared instance, created by the static constructor, holds an
 * English-to-translation map that Localize consults, and FormatMessage hands that instance to
 * ResourceHelper together with the message arguments.
 */
using System;
using System.Data.Common;

using System.Data.CData.Excel;
namespace SharePointConnector
{
    class ErrorMessages4 : ResourceBase
    {
        private static ErrorMessages4 instance;
        private ValueMap<string, string> translations;

        /// <summary>
        /// Fixed English text per error code, used by CreateException and CreateDbException; codes
        /// outside the listed cases fall to the default branch.
        /// </summary>
        private static String GetMessage(int code)
        {
            switch (code)
            {
                case 101: return "The command could not be executed within the specified timeout.";
                case 200: return "The connection is already open.";
                case 201: return "Cannot execute a command on a closed connection.";
                case 240: return "You must specify a connection object before executing the command.";
                case 300: return "Cannot read a closed data reader.";
                case 301: return "Cannot access values on result set without calling Read() at least once.";
                case 302: return "Cannot read past the last record in the result set.";
                case 401: return "This method or property cannot be called on Null values.";
                case 450: return "The specified command cannot be executed when offline.";
                case 500: return "";
                default: return "";
            }
        }

        /// <summary>
        /// Runs once before any static member is used, so FormatMessage always has the shared
        /// instance.
        /// </summary>
        static ErrorMessages4()
        {
            instance = new ErrorMessages4();
        }

        /// <summary>
        /// Always reports code 500 and keeps the original error's message, with the error itself as
        /// the inner exception. The loop starts at error itself, so a ProviderException passed in
        /// directly is read too.
        /// </summary>
        public static Exception WrapAsExcelException(Exception error)
        {
            int nativeCode = 0;
            string nativeError = "";
            Exception current = error;
            do
            {
                if (current == null)
                {
                    break;
                }
                // The first ProviderException in the chain wins and deeper ones are ignored; with
                // none, the native code stays 0.
                if (current is ProviderException)
                {
                    nativeCode = ((ProviderException) current).J();
                    nativeError = ((ProviderException) current).D();
                    break;
                }
                current = current.InnerException;
            }
            while (current != null);

            return new ExcelException(500, nativeCode, nativeError, error.Message, error);
        }

        /// <summary>
        /// Keys are the English message texts themselves, so Localize finds an entry only when the
        /// message string is exactly one of these keys.
        /// </summary>
        public ErrorMessages4()
        {
            translations = new ValueMap<string, string>();
            translations.MI("More restrictions were provided than the requested schema ('{0}') supports.", "TBD");
            translations.MI("The command could not be executed within the specified timeout.", "TBD");
            translations.MI("The connection is already open.", "TBD");
            translations.MI("Cannot execute a command on a closed connection.", "TBD");
            translations.MI("You must specify a connection object before executing the command.", "TBD");
            translations.MI("Cannot read a closed data reader.", "TBD");
            translations.MI("Cannot access values on result set without calling Read() at least once.", "TBD");
            translations.MI("Cannot read past the last record in the result set.", "TBD");
            translations.MI("This method or property cannot be called on Null values.", "TBD");
            translations.MI("The specified command cannot be executed when offline.", "TBD");
            translations.MI("", "TBD");
            translations.MI("A connection must be opened before it can be tested.", "TBD");
            translations.MI("Invalid attempt to call NextResult when reader is closed.", "TBD");
            translations.MI("The requested collection ({0}) is not defined.", "TBD");
            translations.MI("The provider does not support bytes type now.", "TBD");
            translations.MI("Invalid parameters.", "TBD");
        }

        /// <summary>
        /// Falls back to the untranslated message when language differs from ResourceHelper.F or
        /// when the lookup returns null.
        /// </summary>
        public String Localize(String language, String message)
        {
            String result = message;
            if (language.Equals(ResourceHelper.F))
            {
                String translated = translations.D(message);
                if (translated != null)
                {
                    result = translated;
                }
            }
            return result;
        }

        public static String FormatMessage(String message, params Object[] args)
        {
            return ResourceHelper.D(instance, message, (Object[])args);
        }

        /// <summary>
        /// The message is the code's fixed text, then "--", then details; for example, code 200
        /// with details "x" gives "The connection is already open.--x". Only args[0] is used, and
        /// only as the inner exception when it is an Exception; a null or empty args gives no inner
        /// exception.
        /// </summary>
        public static DbException CreateDbException(int code, string details, params object[] args)
        {
            return BuildException(code, GetMessage(code) + "--" + details, (args != null && args.Length != 0) ? (args[0] as Exception) : null);
        }
        public static ExcelException CreateException(int code)
        {
            return BuildException(code, GetMessage(code), null);
        }

        /// <summary>
        /// Uses the caller's message as given, with no lookup by code and no inner exception.
        /// </summary>
        public static ExcelException CreateExceptionWithMessage(int code, string message)
        {
            return BuildException(code, message, null);
        }

        /// <summary>
        /// Shared by the Create methods. With a null inner exception the loop ends at once, so the
        /// result carries native code 0 and an empty native error.
        /// </summary>
        public static ExcelException BuildException(int error_code, string message, System.Exception inner)
        {
            int message_code = 0;
            string native_error = "";
            System.Exception current = inner;
            do
            {
                if (current == null)
                {
                    break;
                }
                if (current is ProviderException)
                {
                    message_code = ((ProviderException)current).J();
                    native_error = ((ProviderException)current).D();
                    break;
                }
                current = current.InnerException;
            }
            while (current != null);

            return new ExcelException(error_code, message_code, native_error, message, inner);
        }
    }
}
