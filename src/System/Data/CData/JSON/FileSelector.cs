using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Property-grid editor that picks a file for a path-valued connection property.
	/// </summary>
	public class FileSelector : UITypeEditor {
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			using (OpenFileDialog dialog = new OpenFileDialog()) {
				// Off, so a path to a file that does not exist yet can be chosen.
				dialog.CheckFileExists = false;
				dialog.FileName = value as string;
				if (dialog.ShowDialog() == DialogResult.OK)
					return dialog.FileName;
			}
			// On cancel, the property keeps its current value.
			return value;
		}
	}
}
