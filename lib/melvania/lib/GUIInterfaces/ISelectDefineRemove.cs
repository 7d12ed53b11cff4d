/*
 * Declares a named-selection source that lists names, syncs and defines new entries.
 */
using System.Windows.Forms;

namespace melvania.lib.GUIInterfaces {

	public interface ISelectDefineRemove {
		string[] Names { get; }
		string Name { get; set; }
		void SyncUp();
		void SyncDown();

		DialogResult DefineNew(Form ownerForm);
	}
}
