using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data.CData;
using System.Data.CData.JSON;
using System.Data.Odbc;
using System.Drawing.Design;
using static App.Licensing.DataBridge;

namespace System.Data.CData.JSON
{
    [DefaultProperty("AuthScheme")]
    [TypeConverter(typeof(JSONConnectionStringBuilderPropertySorter))]
    public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Returns rather than throws, so callers decide where to raise the error.
        /// </summary>
        private Exception InvalidKeyword(string keyword) {
            return new ArgumentException(MessageFormatter.w("Keyword not supported: '{0}'", keyword));
        }

        /// <summary>
        /// Stores every non-null value as its string form, so later reads through the base indexer
        /// return text; a null value is passed through to the base indexer as null.
        /// </summary>
        private void SetValue(string key, object value) {
            base[key] = value == null ? null : Convert.ToString(value);
        }
    }
}
