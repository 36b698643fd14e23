using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Orders the builder's properties in the grid: the keyword order of JSONConnectionStringBuilder.Keys
	/// first, any others alphabetically after them.
	/// </summary>
	public class JSONConnectionStringBuilderPropertySorter : ExpandableObjectConverter {

		public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
			PropertyDescriptorCollection vals = TypeDescriptor.GetProperties(value, attributes);
			return vals.Sort(GetStoredProperties());
		}

		private static String[] PROPERTIES = null;
		private static String[] GetStoredProperties() {
			if (PROPERTIES == null) {
				List<String> names = new List<String>();
				foreach (string keyword in new JSONConnectionStringBuilder().Keys)
					names.Add(keyword.Replace(" ", ""));
				PROPERTIES = names.ToArray();
			}
			return PROPERTIES;
		}
	}
}
