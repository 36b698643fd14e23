using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace App.Licensing
{
	/// <summary>
	/// Base of the provider's property-grid editors. Selector 0 is the About box.
	/// </summary>
	public abstract class TypeEditorBase : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Shows the About text of the edited component and returns the value unchanged.
		/// </summary>
		protected object ShowEditor(int selector, ITypeDescriptorContext context, IServiceProvider provider, object value) {
			if (selector == 0) {
				MessageBox.Show(Convert.ToString(value), ProductInfo.GetValue("Product"));
			}
			return value;
		}
	}
}
