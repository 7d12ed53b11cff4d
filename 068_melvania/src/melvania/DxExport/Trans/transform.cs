/*
 * Runs a full marker-based registration: builds an AlignFiles for the base scan and logs marker
 * errors before and after DoAlign. It then optionally writes the .tra files and returns the
 * per-scan transforms.
 */
using System.Collections;
using System.Drawing.Imaging;
using norlania.lib;
using norlania.lib.math.geom;
using melvania.processing.markers;
using melvania.processing.markers.io;
using melvania.lib.Gen;
using melvania.DxExport.Trans;

namespace melvania.DxExport.Trans {
	/// <summary>
	/// Summary description for Transform.
	/// </summary>
	public class Transform {
		/// <summary>
		/// This overload always saves.
		/// </summary>
		public static Hashtable FindTrans(melvania.processing.markers.Markers _m, string _sBase) {
				return FindTrans(_m, _sBase, true);
		}
		public static Hashtable FindTrans(melvania.processing.markers.Markers _m, string _sBase, bool _bSave) {
			AlignFiles AF = new AlignFiles(_m, _sBase);
			AF.PrintMarkers();
			AF.DoAlign();
			AF.PrintMarkers();
			if (_bSave)
				AF.SaveMatr();
			return AF.Result();
		}
		public static Hashtable FindTrans(melvania.processing.markers.Markers _m, string _sBase, bool _bSave, out string res) {
			AlignFiles AF = new AlignFiles(_m, _sBase);
			AF.PrintMarkers();
			AF.DoAlign();
			AF.PrintMarkers();
			if (_bSave)
				AF.SaveMatr();
			// Also hands back the angular error summary from PrintSphMarkers.
			res = AF.PrintSphMarkers();
			return AF.Result();
				
		}
	}
}
