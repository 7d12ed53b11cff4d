/*
 * Declares the contract for a camera that colors scanned points: it is placed from marker bases or
 * a scan transform, then asked for the color seen at a 3D point, and can drop or dispose its
 * images. Two plain structs carry per-photo transform and scan-photo records.
 */
namespace melvania.processing.camera {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Numerics;

    using melvania.lib.Gen;
    using melvania.lib.Interfaces;
    using melvania.processing.markers.search;
    using melvania.sc.registry;
    using norlania.lib.math;
    using norlania.lib.math.geom;

    public delegate FGetColor FImproveCamPos(String fname, Matr matr);
    public interface ICamera : IDisposable{
		bool SetLocalPosition(List<MarkerAA> _base, int nmrk, bool _force = false);
		Color GetColor(VD3 pt, out bool ok);
		void SetScanPosition(Matr _trans);
		void SaveCameraPosition(string fn);
		void Purge();
	}
	public struct PhotoTransPair {
		public String Name;
		public double[] Trans;
		public string CameraName, Key;
	}
	public struct PhotoInfoFromScan {
		public String ScanName;
		public long Time;
		public double Angle;
		public String FileName;
		public string CameraName, Key;
	}
}
