using System.Windows.Forms;

namespace melvania.dx.DxMeshProvider
{
	/// <summary>
	/// combobox container of 
	/// </summary>
	public interface IPickModeSelector
	{
		void AddMode(string text, object val);
		void Clear();
		/// <summary>
		/// Current is typed object, so callers must cast it to the type they passed as val.
		/// </summary>
		object Current {get; }

	}
}
