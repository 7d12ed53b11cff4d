/*
 * Builds a multi-photo camera rig from a camera set description, places it by matching markers
 * seen in the photos to known marker positions, and colors 3D points by blending what every photo
 * sees. IstarCamera owns one SingleCamera per photo and forwards each query to all of them. Each
 * SingleCamera maps between pixels and unit view rays using centre, aspect, skew, orientation and
 * an odd-power radial polynomial. Photos load lazily, and a per-photo depth map filled during
 * lookups rejects points that lie behind nearer ones. SetLocalPosition keeps a base placement that
 * SetScanPosition re-expresses for each scan.
 */
namespace melvania.processing.camera {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using norlania.lib.math;
	using norlania.lib.math.geom;
	using norlania.lib.math.io;
	using melvania.processing.markers.align;
	using melvania.processing.markers.search;
	using melvania.sc.registry;
	using melvania.lib.Interfaces;
	using melvania.lib.Gen;
	using System.Numerics;
	public class IstarCamera : ICamera {
		private SingleCamera[] m_Cameras;

		/// <summary>
		/// Returns null for a null set or when a photo is missing for any camera. With byOrder, ids
		/// come from the sorted file names. With _wantmrk, each id needs a "_mrk.txt" file and
		/// photos are read as ".jpg". Otherwise the suffixes ".jpg", "-1.jpg" and "-1.tif" are
		/// tried in turn.
		/// </summary>
		public static IstarCamera CreateCamera(CameraSetData _xml, string _PhotoDir, bool _wantmrk) {
			if (_xml == null)
				return null;
			String ext = null;
			if (_xml.byOrder) {
				if (!UpdateCameraId(_xml, _PhotoDir))
					return null;
				ext = ".jpg";
			} else if (_wantmrk) {
				if (!CheckDir(_xml.camera, _PhotoDir, "_mrk.txt"))
					return null;
				ext = ".jpg";
			} else if (!CheckDir(_xml.camera, _PhotoDir, ext = ".jpg"))
				if (!CheckDir(_xml.camera, _PhotoDir, ext = "-1.jpg"))
					if (!CheckDir(_xml.camera, _PhotoDir, ext = "-1.tif"))
						return null;
			return new IstarCamera(_xml, _PhotoDir, ext);
		}
		/// <summary>
		/// Gives cameras ids in sorted .jpg name order, skipping names containing "_mrk" or "_sph".
		/// For example, with a.jpg, a_mrk.jpg, b.jpg and two cameras, the ids become "a" and "b".
		/// Returns false if there are fewer eligible files than cameras; the ids already written
		/// stay changed.
		/// </summary>
		private static bool UpdateCameraId(CameraSetData xml, string _PhotoDir) {
			String[] fls = Array.ConvertAll(Directory.GetFiles(_PhotoDir, "*.jpg"), Path.GetFileNameWithoutExtension);
			Array.Sort(fls);
			int i = 0;
			foreach (var item in fls) {
				if (item.Contains("_mrk") || item.Contains("_sph")) continue;
				xml.camera[i++].id = item;
				if (i == xml.camera.Length)
					return true;
			}
			return false;
		}
		/// <summary>
		/// An empty camera array passes.
		/// </summary>
		private static bool CheckDir(CameraItemType[] cameras, string _dir, String ext) {
			foreach (var item in cameras) {
				if (!File.Exists(Path.Combine(_dir, item.id + ext)))
					return false;
			}
			return true;
		}
		public static IstarCamera CreateCamera(CameraSetData _xml, string _PhotoDir) {
			return CreateCamera(_xml, _PhotoDir, false);
		}
		/// <summary>
		/// Parameters and position are space-separated numbers; the position becomes a 12-value
		/// matrix. Global placement starts as identity, so GetColor works before any placement is
		/// set.
		/// </summary>
		private IstarCamera(CameraSetData _params, String _PhotoDir, String _ext) {
			int NCams = _params.camera.Length;
			m_Cameras = new SingleCamera[NCams];
			for (int i = 0; i < NCams; i++) {
				CameraItemType cmr = _params.camera[i];

				double[] arpar = InvDouble.StringToDoubleList(cmr.parameters, ' ').ToArray();
				double[] arr = InvDouble.StringToDoubleList(cmr.position, ' ').ToArray();

				m_Cameras[i] = new SingleCamera(cmr.id, arpar, Matr.FromArray12(arr), Path.Combine(_PhotoDir, cmr.id + _ext));
			}
			m_GlobalPosition = m_gpos0 = Matr.Identity;
		}

		/// <summary>
		/// Tries every photo even after one fails, and returns false if any failed.
		/// </summary>
		public bool LoadPictures() {
			bool succ = true;
			foreach (var item in m_Cameras)
				succ = item.LoadPicture() ? succ : false;
			return succ;
		}
		public void Purge() {
			foreach (var item in m_Cameras)
				item.ClosePicture();
		}
		public void Dispose() {
			foreach (var item in m_Cameras)
				item.Dispose();
		}
		/// <summary>
		/// Each photo contributes one (camera centre, global marker ray) pair per detected marker.
		/// Photos without markers add nothing. Returns null when the aligner reports fewer than
		/// four through n1.
		/// </summary>
		public Matr FindGlobalPosition(List<MarkerAA> _base, int nmrk) {
			LoadPictures();
			List<VD6> pairs = new List<VD6>();
			VD3 ctr;
			foreach (var item in m_Cameras) {
				var pts = item.FindMarkers(nmrk,out ctr, false);
				if (pts != null)
				foreach (var p in pts) {
					pairs.Add(new VD6(ctr, p));
				}
			}
			{
				int n1;
				var res = AlignMarkersToRays.Align(pairs, _base, 0.1, 0.15, out n1);
				if (n1 < 4) return null;
				return res;
			}
		}
		public void SetGlobalPosition(Matr M) { m_GlobalPosition = m_gpos0 = M; }
		/// <summary>
		/// On failure the previous placement stays in effect.
		/// </summary>
		public bool SetLocalPosition(List<MarkerAA> _base, int nmrk, bool force = false) {
			Matr M = FindGlobalPosition(_base, nmrk);
			if (M == null) return false;
			m_GlobalPosition = m_gpos0 = M;
			return true;
		}
		public void SetScanPosition(Matr _trans) {
			if (m_gpos0 == null || _trans == null) return;
			// Always starts from the base m_gpos0, so repeated calls replace each other instead of
			// piling up.
			m_GlobalPosition = _trans.Inverse() * m_gpos0;
		}
		/// <summary>
		/// Blends colors weighted by GetPoint's edge falloff, using only cameras with a positive
		/// weight. Example: red 200 at weight 0.6 and red 100 at weight 0.2 give (120+20)/0.8 =
		/// 175. Returns black with ok false when no camera sees the point.
		/// </summary>
		public Color GetColor(VD3 pt, out bool ok) {
			if (m_GlobalPosition != null) pt = m_GlobalPosition.Apply(ref pt);
			double all = 0, ar = 0, ag = 0, ab = 0;
			Color proj = Color.Black;
			ok = false;
			foreach (SingleCamera cam in m_Cameras) {
				Color col;
				double r = cam.GetPoint(pt, out col);
				if (r > 0) {
					all += r;
					ar += col.R * r;
					ag += col.G * r;
					ab += col.B * r;
					ok = true;
				}
			}
			if (ok) proj = Color.FromArgb((int)(ar / all), (int)(ag / all), (int)(ab / all));
			return proj;
		}
		public void SaveCameraPosition(string fn) {
			throw new NotSupportedException();
		}

		public FishEyeCamera ConvertToFishEye() {
			// Passes the current scan-adjusted placement, not the base one.
			var feCamera = new FishEyeCamera(m_Cameras, m_GlobalPosition);
			return feCamera;
		}

		#region fields
		/// <summary>
		/// Placement that GetColor applies to query points.
		/// </summary>
		private Matr m_GlobalPosition;
		/// <summary>
		/// Base placement set by SetGlobalPosition or SetLocalPosition.
		/// </summary>
		private Matr m_gpos0;
		#endregion    
	}
	public class SingleCamera : IDisposable {
		#region fields
		/// <summary>
		/// Slots 0..7 of m_params come from input (centre x/y, y scale, skew, four polynomial
		/// terms). Slot 8 holds the squared corner radius that RevApplyCamera tests against.
		/// </summary>
		private const int NCameraParams = 8;
		/// <summary>
		/// Half-width of the occlusion window, giving 9x9 pixels.
		/// </summary>
		private const int DiffPxl = 4;

		private String m_id;
		private double[] m_params;
		private double[] m_distorCurveApproxCoefs;
		private bool m_useApproxCoefs;

		private int m_ort; // 0 - identity, 1..7 - different reflections & rotations according to https://en.wikipedia.org/wiki/File:Dihedral-group-d4-cayley-table.svg 
		private Matr m_position;
		/// <summary>
		/// Depth margin for the occlusion vote: the length of the origin mapped by ApplyInv1.
		/// </summary>
		private double m_distBetweenCamScan;
		private String m_picFile;
		private Bitmap m_bmp;
		/// <summary>
		/// Per-pixel distance of the last accepted point; zero means the pixel is empty.
		/// </summary>
		private double[,] m_depthMap;
		public bool Active=true;
		private bool m_loaded;
		private int m_hheight;
		private int m_hwidth;
		private int m_hsize; 
		/// <summary>
		/// Maps a pixel column or row to -1..1 about the centre. For width 1000, (ix-500)/499 gives
		/// 0.501 at ix 750.
		/// </summary>
		private double[] m_scale;
		#endregion

		/// <summary>
		/// Copies up to eight parameters; missing ones stay zero. A linear fit of the inverse
		/// polynomial over [0,1] is enabled when its rms error is below 0.01.
		/// </summary>
		public SingleCamera(String _id, double[] _pars, Matr _matr, String _file) {
			m_id = _id;
			m_params = new double[NCameraParams + 1];
			int i = 0;
			for (i = 0; i < NCameraParams && i < _pars.Length; i++)
				m_params[i] = _pars[i];
			double disp = ApproxSolvePol(m_params[4], m_params[5], m_params[6], m_params[7], out m_distorCurveApproxCoefs);
			var eps = 1e-2;
			if (disp < eps)
				m_useApproxCoefs = true;
			m_position = _matr;
			m_picFile = _file;
			m_distBetweenCamScan = m_position.ApplyInv1(VD3.Zero).Length();
		}
		public void Update() { 
			if (!m_loaded || m_bmp == null) LoadPicture();
			if (m_bmp == null) return;
			m_depthMap = new double[m_bmp.Width, m_bmp.Height];
		}
		/// <summary>
		/// The new instance gets its own parameter array but shares the position matrix object; its
		/// picture loads lazily.
		/// </summary>
		public SingleCamera Copy() {
			return new SingleCamera(m_id, m_params, m_position, m_picFile);
		}
		public bool LoadPicture() {
			// Set before the existence check, so lazy callers do not retry a missing file.
			m_loaded = true;
			if (!File.Exists(m_picFile)) return false;
			if (m_bmp == null) m_bmp = new Bitmap(m_picFile);
			m_depthMap = new double[m_bmp.Width, m_bmp.Height];
			m_hwidth = m_bmp.Width/2;
			m_hheight = m_bmp.Height/2;
			m_hsize = Math.Max(m_hwidth, m_hheight);
			m_scale = new[] { 1 / (m_hwidth - 1.0), m_hwidth / (1.0 - m_hwidth), 1 / (m_hheight - 1.0), m_hheight / (1.0 - m_hheight) };
			m_params[NCameraParams] = GetMaxRad();
			m_ort = 1;
			// With no orientation tag, m_ort stays 1, which ApplyOrient treats as identity.
			foreach (var prop in m_bmp.PropertyItems) {
				if (prop.Id == 274) { // Image orientation
					m_ort = prop.Value[0];
					break;
				}
			}
			return true;
		}
		/// <summary>
		/// Uses the image corner in normalised units. For 4000x3000, u is 0.75 and r is 1, so x is
		/// 1.25. The polynomial is inverted at x and squared, which matches the tg value in
		/// RevApplyCamera.
		/// </summary>
		private double GetMaxRad() {
			double u = (double)m_hheight / m_hsize;
			double r = (double)m_hwidth / m_hsize;
			double x = Math.Sqrt(u * u + r * r);
			double y = SolvePol(m_params[4], m_params[5], m_params[6], m_params[7], x);
			return y*y;
		}
		/// <summary>
		/// Newton iteration for r in r·(cf1+cf2r²+cf3r⁴+cf4r⁶)=y, starting at y/cf1. With only cf1
		/// set, the first step is zero. Returns 10 if 20 steps do not reach a step below 1e-6.
		/// </summary>
		private static double SolvePol(double cf1, double cf2, double cf3, double cf4, double y) {
			double r = y / cf1;
			for (int i = 0; i < 20; i++) {
				double r2 = r*r;
				double rd = r * (cf1 + r2 * (cf2 + r2 * (cf3 + r2 * cf4))) - y;
				double r2d = cf1 + r2 * (3 * cf2 + r2 * (5 * cf3 + r2 * 7 * cf4));
				rd /= r2d;
				if (Math.Abs(rd) < 1e-6)  return r;
				r -= rd;
			}
			return 10;
		}

		/// <summary>
		/// Samples 101 values of y in [0,1], inverts each, fits a least-squares line, and returns
		/// its rms error. A purely linear polynomial gives slope 1/cf1, intercept 0 and error 0.
		/// </summary>
		private static double ApproxSolvePol(double cf1, double cf2, double cf3, double cf4, out double[] res) {
			int n = 100;
			double d = 1.0 / n;
			var ls = new List<double>(n);
			for (int i = 0; i <= n; ++i)
				ls.Add(i * d);
			var ls2 = ls.ConvertAll(x => SolvePol(cf1, cf2, cf3, cf4, x));
			double sxy = 0, sx = 0, sy = 0, sxx = 0;
			int m = ls.Count;
			for (int i = 0; i < m; ++i) {
				sxy += ls[i] * ls2[i];
				sx += ls[i];
				sy += ls2[i];
				sxx += ls[i] * ls[i];
			}

			double a = (m * sxy - sx * sy) / (m * sxx - sx * sx);
			double b = (sy - a * sx) / m;

			Func<double, double> F = r_ => a * r_ + b;
			double rms = 0;
			for (int i=0; i<m; ++i) {
				rms += MyMath.sqr(F(ls[i]) - ls2[i]);
			}
			rms = Math.Sqrt(rms / m);
			res = new[] { a, b };
			return rms;
		}
		/// <summary>
		/// m_loaded stays true, so GetXY will not reload. Lookups fail until LoadPicture runs
		/// again, as FindGlobalPosition does.
		/// </summary>
		public void ClosePicture() {
			if (m_bmp == null) return;
			m_bmp.Dispose();
			m_bmp = null;
		}
		/// <summary>
		/// Returns -1 when the point is off-image or voted occluded. Otherwise it returns the edge
		/// weight, sampling the color only when the weight is positive. Each filled neighbour votes
		/// +1 if the point is farther than it by more than the margin, and -1 otherwise. A positive
		/// total clears the pixel again.
		/// </summary>
		public double GetPoint(VD3 _pt, out Color _color) {
			_color = Color.Black;
			int ix, iy;
			bool b = GetXY(_pt, out ix, out iy);
			if (!b) return -1;
			double coef = 1 - Math.Max(Math.Abs(m_scale[0] * ix + m_scale[1]), Math.Abs(m_scale[2] * iy + m_scale[3]));
			if (coef > 0) {
				m_depthMap[ix, iy] = m_position.ApplyInv(ref _pt).Length(); 
				int lx = ImgWidth - 1;
				int ly = ImgHeight - 1;
				int cnt = 0;
				for (int u = -DiffPxl; u <= DiffPxl; ++u) {
					for (int v = -DiffPxl; v <= DiffPxl; ++v) {
						int _u = ix + u;
						int _v = iy + v;
						if (_u < 0 || _u > lx || _v < 0 || _v > ly) continue;
						if (u == 0 && v == 0) continue;
						if (m_depthMap[_u, _v] < double.Epsilon) continue;
						bool oneped = m_depthMap[ix, iy] > m_depthMap[_u, _v] + m_distBetweenCamScan;
						if (oneped)
							++cnt;
						else
							--cnt;
					}
				}
				if (cnt > 0) {
					m_depthMap[ix, iy] = 0;
					return -1;
				}
				_color = m_bmp.GetPixel(ix, iy);
			}
			return coef;
		}
		/// <summary>
		/// Points with positive camera-frame Z are behind the camera. The normalised image point is
		/// scaled by m_hsize with y flipped; p=(0,0) lands at (hwidth, hheight-1).
		/// </summary>
		public bool GetXY(VD3 _pt, out int _ix, out int _iy) {
			_ix = _iy = -1;
			_pt = m_position.ApplyInv(ref _pt);
			if (_pt.Z > 0) return false;
			if (!m_loaded)
				LoadPicture();
			if (m_bmp == null) return false;
			VD2 p;
			bool suc = RevApplyCamera(_pt, m_params, out p, m_ort);
			if (!suc)  return false;
			double dx = p.X * m_hsize;
			double dy = -1 - p.Y * m_hsize;
			_ix = (int)Math.Round(dx) + m_hwidth;
			_iy = (int)Math.Round(dy) + m_hheight;
			return _ix >= 0 && _ix < ImgWidth && _iy >= 0 && _iy < ImgHeight;
		}

		/// <summary>
		/// Runs the same occlusion vote as GetPoint without the edge weight, so border pixels
		/// count.
		/// </summary>
		public bool SmartGetXY(VD3 pt, out int ix, out int iy) {
			bool success = GetXY(pt, out ix, out iy);
			if (!success) return false;
			m_depthMap[ix, iy] = m_position.ApplyInv(ref pt).Length();
			int lx = ImgWidth - 1;
			int ly = ImgHeight - 1;
			int cnt = 0;
			for (int u = -DiffPxl; u <= DiffPxl; ++u) {
				for (int v = -DiffPxl; v <= DiffPxl; ++v) {
					int _u = ix + u;
					int _v = iy + v;
					if (_u < 0 || _u > lx || _v < 0 || _v > ly) continue;
					if (u == 0 && v == 0) continue;
					if (m_depthMap[_u, _v] < double.Epsilon) continue;
					bool oneped = m_depthMap[ix, iy] > m_depthMap[_u, _v] + m_distBetweenCamScan;
					if (oneped)
						++cnt;
					else
						--cnt;
				}
			}
			if (cnt > 0) {
				m_depthMap[ix, iy] = 0;
				return false;
			}
			return true;
		}

		/// <summary>
		/// In 24bpp rows the bytes per pixel are blue, green, red, so offset 2 is red. The result
		/// is indexed [x, y].
		/// </summary>
		public unsafe byte[,] GetRedLayer() {
			if (!m_loaded)
				LoadPicture();
			if (m_bmp == null) return null;
			Rectangle rect = new Rectangle(0, 0, ImgWidth, ImgHeight);
			var data = m_bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			var target = new byte[ImgWidth, ImgHeight];
			try {
				for (int h = 0; h < ImgHeight; ++h) {
					byte* row = (byte*)data.Scan0.ToPointer() + h * data.Stride;
					for (int w = 0; w < ImgWidth; ++w) {
						target[w, h] = row[2];
						row += 3;
					}
				}
			} finally {
				m_bmp.UnlockBits(data);
			}
			return target;
		}
		/// <summary>
		/// Reuses the normalised coordinates in "_mrk.txt" when present. Otherwise it detects
		/// markers, saves their coordinates there for the next call, and in a 64-bit process also
		/// writes an annotated jpg. Returns null with no cache and no bitmap.
		/// </summary>
		unsafe internal VD3[] FindMarkers(int _nmrk,out VD3 _ctr, bool local = false) {
			_ctr = m_position.Displacement;
			String baseName = IO.GetFullNameWithoutExtension(m_picFile);
			String markFileName = baseName + "_mrk.txt";
			if (File.Exists(markFileName)) {
				List<VD2> markListVd2 = melvania.processing.markers.io.MarkerIO.ReadVD2Markers(markFileName, 1);
				if(markListVd2!=null){
					List<VD2> l = markListVd2;
					return l.ConvertAll(x => {
						// This four-argument overload always inverts the polynomial exactly, as
						// PointToVD3 also does.
						VD3 z = ApplyCamera(x.X, x.Y, m_params, m_ort);
						return local ? z : m_position.ApplyToVector(ref z);
					}).ToArray();
				}
			}
			if (m_bmp == null) return null;
			ImgScene scene = new ImgScene(m_bmp);
			var markList = melvania.processing.markers.search.SearchMarkersInImage.FindMarkers(scene, _nmrk, 7);
			melvania.processing.markers.io.MarkerIO.SaveVD2Markers(markList.ToList().ConvertAll(x => {
					double x0 = (double)(x.X - m_hwidth) / (double)m_hsize;
					double y0 = (double)(x.Y - m_hheight) / (double)m_hsize;
					return new VD2(x0, y0);
				}), markFileName);
			if (sizeof(void*) > 4) {
				Bitmap bm = new Bitmap((Image)m_bmp);
				melvania.processing.markers.io.AddMarkersToImage.DrawMarkers(bm, markList, "P", Color.Red, -5);
				bm.Save(baseName + "_mrk.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
				bm.Dispose();
			}
			return Array.ConvertAll(markList, x=>PointToVD3(x.X, x.Y, local));
		}
		/// <summary>
		/// Rows are counted from the bottom: in a 3000-row image, J=0 maps to row 2998.
		/// </summary>
		internal VD3[] GetLocalDirections(IDX[] pts) {
			int height = m_bmp.Height - 1;
			return Array.ConvertAll(pts, x => PointToVD3(x.I, height - 1 - x.J, true));
		}
		internal VD3[] GetPoints(IDX[] pts, out VD3 _ctr)
		{
			int height = m_bmp.Height - 1;
			_ctr = m_position.Apply1(VD3.Zero);
			return Array.ConvertAll(pts, x => PointToVD3(x.I, height - 1 - x.J));
		}
		/// <summary>
		/// In a 4000x3000 image, pixel (3000,1500) becomes (0.5, 0) before the lens model.
		/// </summary>
		private VD3 PointToVD3(int ptx, int pty, bool local = false) {
			double x0 = (double)(ptx - m_hwidth) / (double)m_hsize;
			double y0 = (double)(pty - m_hheight) / (double)m_hsize;
			VD3 z = ApplyCamera(x0, y0, m_params, m_ort);
			return local ? z : m_position.ApplyToVector(ref z);
		}
		/// <summary>
		/// Undoes centre, aspect and skew, then inverts the radial polynomial to get rd. It returns
		/// a unit ray via u=(rd²-1)/(rd²+1): rd 0 points along -Z and rd 1 lies in the XY plane.
		/// </summary>
		public static VD3 ApplyCamera(double x0, double y0, double[] pars, int _ort) {
			double x = x0 - pars[0];
			double y = (y0 - pars[1]) * pars[2] + x * pars[3];
			if (x == 0 && y == 0) return new VD3(0, 0, -1);
			double ra = Math.Sqrt(x * x + y * y);
			double rd = SolvePol(pars[4], pars[5], pars[6], pars[7], ra);
			double r2d = rd * rd;
			double u = (r2d - 1) / (r2d + 1);
			double k = rd * (1 - u) / ra;
			ApplyOrient(_ort, ref x, ref y);
			return new VD3(x * k, y * k, u);
		}
		/// <summary>
		/// Same model, but it uses the linear fit when enabled; GetGrad calls this one.
		/// </summary>
		public VD3 ApplyCamera(double x0, double y0, int _ort) {
			double x = x0 - m_params[0];
			double y = (y0 - m_params[1]) * m_params[2] + x * m_params[3];
			if (x == 0 && y == 0) return new VD3(0, 0, -1);
			double ra = Math.Sqrt(x * x + y * y);
			double rd = m_useApproxCoefs ? ra * m_distorCurveApproxCoefs[0] + m_distorCurveApproxCoefs[1] : SolvePol(m_params[4], m_params[5], m_params[6], m_params[7], ra);
			double r2d = rd * rd;
			double u = (r2d - 1) / (r2d + 1);
			double k = rd * (1 - u) / ra;
			ApplyOrient(_ort, ref x, ref y);
			return new VD3(x * k, y * k, u);

		}

		/// <summary>
		/// Inverse of ApplyCamera. tg equals rd², so points beyond the image corner are rejected,
		/// and a point on +Z gives infinite tg and is rejected too. Then it evaluates the
		/// polynomial, undoes orientation, and reapplies skew, aspect and centre.
		/// </summary>
		public static bool RevApplyCamera(VD3 pt, double[] P, out VD2 _res, int _ort) {
			_res = default(VD2);
			double d = pt.Length();
			double u = pt.Z / d;
			double tg = (1 + u) / (1 - u);
			if (tg > P[NCameraParams]) return false;
			double rd = P[4] + tg * (P[5] + tg * (P[6] + tg * P[7]));
			double c = rd / (1 - u) / d;
			double dx = pt.X * c;
			double dy = pt.Y * c;
			RevApplyOrient(_ort, ref dx, ref dy);
			_res = new VD2(dx + P[0],(dy - P[3]*dx)/P[2] + P[1]);
			return true;
		}
		/// <summary>
		/// `_ort - 1 &amp; 2` means (_ort-1)&amp;2. Ort 1 is identity, 2 flips x, 3 flips both, 4
		/// flips y. Above 4, (x,y) first becomes (-y,-x). Ort 0 flips y.
		/// </summary>
		private static void ApplyOrient(int _ort, ref double dx, ref double dy) {
			if (_ort > 4) { double d = -dx; dx = -dy; dy = d; }
			if ((_ort - 1 & 2) != 0) dy = -dy;
			if ((_ort & 2) != 0) dx = -dx;
		}
		/// <summary>
		/// Each step undoes itself, so running them in reverse order undoes ApplyOrient.
		/// </summary>
		private static void RevApplyOrient(int _ort, ref double dx, ref double dy) {
			if ((_ort - 1 & 2) != 0) dy = -dy;
			if ((_ort & 2) != 0) dx = -dx;
			if (_ort > 4) { double d = -dx; dx = -dy; dy = d; }
		}
		public void Dispose() {
			if (m_bmp != null) {
				m_bmp.Dispose();
				m_bmp = null;
			}
		}
		public String PicFile { get { return m_picFile; } }
		/// <summary>
		/// Doubles the half size, so an odd dimension such as 3001 reads as 3000; zero before
		/// loading.
		/// </summary>
		public int ImgHeight { get { return m_hheight * 2; } }
		public int ImgWidth { get { return m_hwidth * 2; } }
		public Matr Position {get { return m_position; } set { m_position = value; }}
		public double[] Params { get { return m_params; } }

		internal void SavePositionToFile() {
			// Overwrites the photo's path with extension "tra".
			string path = Path.ChangeExtension(m_picFile, "tra");
			StreamWriter sw = new StreamWriter(path);
			sw.WriteLine(m_position.ToString());
			sw.Close();
		}

		/// <summary>
		/// Fills the columns between ang0 and ang1, wrapping modulo width, by sampling GetPoint at
		/// points 1e7 from the camera in each direction. The step 2π/width serves both axes: width
		/// 3600 gives 0.1° per pixel. Columns are written mirrored, misses stay black, and the
		/// depth map fills as a side effect.
		/// </summary>
		internal void DrawSphericalPicture(Bitmap bmp, double ang0, double ang1) {
			int width = bmp.Width;
			int height = bmp.Height;
			double dn = 2 * Math.PI / width;
			int i_min = (int)Math.Ceiling(ang0 / dn);
			int i_max = (int)Math.Floor(ang1 / dn);
			int cnt = MyMath.Mod(i_max - i_min, width);
			VD3 ptCtr = m_position.Displacement;
			const double dist = 1.0e7;
			for (int i = 0; i <= cnt; ++i) {
				int ix = MyMath.Mod(i + i_min, width);
				double ang = (ix + 0.5) * dn;
				double x = -Math.Cos(ang);
				double y = Math.Sin(ang);
				for (int j = 0; j < height; ++j) {
					double an1 = (j + 0.5) * dn;
					double r = Math.Sin(an1) * dist;
					VD3 pt = new VD3(y * r, x * r, Math.Cos(an1) * dist) + ptCtr;
					Color c;
					GetPoint(pt, out c);
					bmp.SetPixel(width - 1 - ix, j, c);
				}
			}
		}

		/// <summary>
		/// Returns the unit ray plus central differences one pixel wide along x and along
		/// increasing image row. It can rotate them to global. Needs a loaded bitmap.
		/// </summary>
		public VD3[] GetGrad(int _ix, int _iy, bool _global = false, bool _useOrt = false) {
			int ort = _useOrt ? m_ort : 0;
			_iy = m_bmp.Height - 1 - _iy;
			double x0 = (double)(_ix - m_hwidth) / (double)m_hsize;
			double y0 = (double)(_iy - m_hheight) / (double)m_hsize;
			double h = 1.0 / m_hsize;
			VD3 pt = ApplyCamera(x0, y0, ort);
			VD3 a = pt.Normalize();
			VD3 b = (ApplyCamera(x0 + h, y0, ort) - ApplyCamera(x0 - h, y0, ort)) * 0.5;
			VD3 c = (ApplyCamera(x0, y0 - h, ort) - ApplyCamera(x0, y0 + h, ort)) * 0.5;
			if (_global) {
				a = m_position.ApplyToVector(ref a);
				b = m_position.ApplyToVector(ref b);
				c = m_position.ApplyToVector(ref c);
			}
			return new VD3[3] { a, b, c };
		}

		/// <summary>
		/// Builds a matrix from ApplyOrient applied to the unit x and y axes, with entry 8 set to
		/// 1, then returns O⁻¹·rt·O.
		/// </summary>
		internal Matr ApplyOrientation(Matr rt) {
			double[] ofs = new double[12];
			ofs[8] = 1;
			double x00 = 1, x01 = 0, y00 = 0, y01 = 1;
			ApplyOrient(m_ort, ref x00, ref x01);
			ApplyOrient(m_ort, ref y00, ref y01);
			ofs[0] = x00; ofs[1] = x01; ofs[3] = y00; ofs[4] = y01;
			var O = Matr.FromArray12(ofs);
			return O.Inverse() * rt * O;
		}

		public void ApplyPictureShift(Matr rot) {
			// The depth margin computed in the constructor stays unchanged.
			m_position = rot * m_position;
		}
	}
}
