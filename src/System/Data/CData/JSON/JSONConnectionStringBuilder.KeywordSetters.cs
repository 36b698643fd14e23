/*
 * Builds the builder's keyword errors, writes values into the base dictionary as strings, and
 * routes a keyword to a property setter by reflecting over the properties that carry a display
 * name, with a separate store for listed undocumented keywords.
 */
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
    public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder
    {
        private Exception InvalidKeyword(string keyword) {
            return new ArgumentException(MessageFormatter.FormatMessage("Keyword not supported: '{0}'", keyword));
        }

        private void SetValue(string key, object value) {
            // Null is passed through so the base dictionary entry is cleared; any other value is
            // kept as its string form.
            base[key] = value == null ? null : Convert.ToString(value);
        }

        /// <summary>
        /// Sets the property whose keyword or name matches key (case and spaces ignored) through its
        /// setter; an undocumented keyword is kept in UndocumentedProperties. False for any other key.
        /// </summary>
        private bool TrySetValue(string key, object value) {
            // A null key becomes empty, which matches nothing because properties with empty
            // display names are skipped below.
            string wanted = key == null ? "" : key.Replace(" ", "");
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(typeof(JSONConnectionStringBuilder))) {
                DisplayNameAttribute dn = (DisplayNameAttribute)pd.Attributes[typeof(DisplayNameAttribute)];
                // Spaces are stripped from both sides, so "A b" and "ab" match the same property.
                if (dn == null || dn.DisplayName.Length == 0 || !(String.Equals(pd.Name, wanted, StringComparison.OrdinalIgnoreCase) || String.Equals(dn.DisplayName.Replace(" ", ""), wanted, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // Null removes the entry by display name and never reaches the property setter.
                if (value == null) {
                    base.Remove(dn.DisplayName);
                    return true;
                }
                // Strings are parsed with the invariant culture, so the current culture cannot
                // change how "1.5" is read; a failed conversion throws out of this method.
                object converted = pd.PropertyType == typeof(string) ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
                    : value is string ? TypeDescriptor.GetConverter(pd.PropertyType).ConvertFromInvariantString((string)value)
                    : Convert.ChangeType(value, pd.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                pd.SetValue(this, converted);
                return true;
            }
            // The undocumented list is matched in lowercase with spaces removed, so its entries
            // must be stored in that form.
            string lower = wanted.ToLowerInvariant();
            if (ProviderUndocumentedPropertyList.Contains(lower)) {
                UndocumentedProperties[lower] = value == null ? null : Convert.ToString(value);
                return true;
            }
            return false;
        }
    }
}
