using System;
using System.ComponentModel;
using System.Globalization;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// A converter for the properties of JSONConnectionStringBuilder: strings pass through, and the
	/// standard values come from the property's CandidateValueAttribute.
	/// </summary>
	public class JSONConnectionStringBuilderConverter : TypeConverter
	{
		/// <summary>
		/// Every conversion is reported as possible; the conversions below only pass strings
		/// through.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
			return true;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType) {
			return true;
		}

		/// <summary>
		/// A value that is not a string converts to null.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
			return value as string;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			return value as string;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			// The attribute value is split on commas with no trimming, so "a, b" gives "a" and "
			// b".
			CandidateValueAttribute a = (CandidateValueAttribute) context.PropertyDescriptor.Attributes[typeof(CandidateValueAttribute)];
			if (a != null)
				return new TypeConverter.StandardValuesCollection(a.Value.Split(','));
			return base.GetStandardValues(context);
		}
	}
}
