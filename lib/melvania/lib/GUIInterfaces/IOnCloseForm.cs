/*
 * Declares a callback that receives the IBaseForm being closed.
 */
namespace melvania.lib.GUIInterfaces {
	public interface IOnCloseForm {
		void OnCloseForm(IBaseForm bf);
	}
}
