/*
 * Defines the contract for a list-view control that lists meshes by key, each with a visibility
 * flag, a MeshStatus and per-column data cells. The control is bound to an IMLVInfoProvider
 * through Init. The provider supplies columns, keys, tooltips and context menus. Its User* methods
 * decide what a user edit produces.
 */
using System.Windows.Forms;
using melvania.lib.RSParm;

namespace melvania.lib.GUIInterfaces {
	public enum MeshStatus : byte {Unknown, Fixed, Movable, Excluded}

	public interface IMLVControl : ISyncParamsEx {
		IMLVInfoProvider InfoProvider { get; }
		object HostObject {get;}
		ListView ListView {get;}

		void Init(IMLVInfoProvider mip);

		bool CanChangeStatus {get; set;}

		void AddColumn(string name);
		void RemoveColumn(string name);
		string[] ColumnNames {get;}
		int GetColumnWidth(string name);
		int SetColumnWidth(string name, int newWid);

		void AddMesh(string key, bool bVis, MeshStatus sta);
		void RemoveMesh(string key);
		void SelectMesh(string key);

		string[] OrderedKeys();
		void SetMeshStatus(string key, MeshStatus newSta);
		void SetMeshVisible(string key, bool newVis);

		void SetMeshData(string meshKey, string colName, object data);
		void ClearMeshData(string meshKey);
		void ClearAllData();
	}

	/// <summary>
	/// In MLVInfoProvider, each User* method returns the value stored after the edit. That lets a
	/// control redraw from the result rather than from the value it asked for.
	/// </summary>
	public interface IMLVInfoProvider {
		string[] DataColumns { get; }
		string[] MeshKeys {get;}

		MeshStatus GetStatus(string key);
		bool IsVisible(string key);
		string GetToolTip(string key);

		MenuItem[] OnContextMenu(params string[] keys);
		string[] OnSceneSubstitute(string key);

		MeshStatus UserChangeStatus(string key);
		MeshStatus UserSetStatus(string key, MeshStatus sta);
		bool UserChangeVisible(string key);
		bool UserSetVisible(string key, bool newVis);
		bool UserMeshRemove(string key);
		string UserMeshAdd();
		bool UserSceneChange(string key, string newName);
	}

}
