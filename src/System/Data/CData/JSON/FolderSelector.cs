using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Property-grid editor that picks a folder for a directory-valued connection property.
	/// </summary>
	public class FolderSelector : UITypeEditor {
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
				// A value that is not a string starts the dialog with no selection; on cancel, the
				// property keeps its value.
				dialog.SelectedPath = value as string;
				if (dialog.ShowDialog() == DialogResult.OK)
					return dialog.SelectedPath;
			}
			return value;
		}
	}
}
