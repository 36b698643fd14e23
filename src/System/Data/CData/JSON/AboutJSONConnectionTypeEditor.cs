using System;
using System.Data.Common;
using System.ComponentModel;

namespace System.Data.CData.JSON {
	[System.Runtime.InteropServices.ComVisible(false)]
	public class AboutJSONConnectionTypeEditor : App.Licensing.TypeEditorBase {

		/// <summary>
		/// Editing the "About" property delegates to the base editor's ShowEditor with selector 0.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return ShowEditor(0, context, provider, value);
		}
	}
}
