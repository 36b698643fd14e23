using System;
using System.Security;

namespace SharePointActions
{
    /// <summary>
    /// String, number and parameter helpers of the actions.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// The HTTP client of a hosting platform, when the actions run on one; none on .NET.
        /// </summary>
        [ThreadStatic]
        private static object platformClient;

        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string DefaultIfNull(string value, string defaultValue)
        {
            return value ?? defaultValue;
        }

        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Contains(string value, string part, bool ignoreCase)
        {
            if (value == null || part == null)
            {
                return false;
            }
            return value.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) > -1;
        }

        public static string GetMessage(Exception e)
        {
            return e == null ? "" : e.Message;
        }

        public static int ParseInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        public static long ParseLong(string value)
        {
            return long.Parse(value);
        }

        /// <summary>
        /// "true"/"false" in any case, or a number (non-zero is true); anything else gives the
        /// default.
        /// </summary>
        public static bool ParseBool(string value, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            long number;
            if (long.TryParse(value, out number))
            {
                return number != 0;
            }
            return defaultValue;
        }

        public static string XmlEncode(string value)
        {
            return SecurityElement.Escape(value);
        }

        public static string AppendToPath(string directory, string name)
        {
            return System.IO.Path.Combine(directory, name);
        }

        public static bool IsUsingPlatformClient()
        {
            return platformClient != null;
        }

        public static void SetPlatformClient(IDataProcedure proc, object client)
        {
            platformClient = client;
        }

        /// <summary>
        /// Copies every value of every column; with overwrite false a value the target already
        /// has is kept.
        /// </summary>
        public static void CopyParameters(IDataTable source, IDataTable target, bool overwrite)
        {
            foreach (string name in source.GetColumnNames())
            {
                for (int index = 0; index < source.GetValueCount(name); index++)
                {
                    if (overwrite || target.GetValue(name, index) == null)
                    {
                        target.AddValue(name, source.GetValue(name, index), index);
                    }
                }
            }
        }
    }
}
