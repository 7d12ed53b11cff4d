/*
 * Calibrates a scanner's deflection geometry from a scan of known markers, with optional
 * reflective-marker, disparity and back cross-talk steps that write per-frequency corrector data.
 * CalibrateDeflection runs the optional steps, then CalibrateBy4Markers. That method builds an
 * amplitude picture, loads or detects base markers, aligns them (shifting each frequency's zero
 * phase) and matches scan markers to the base. It then iterates a deflector fit, writes CSV
 * statistics, applies the fitted parameters to the active configuration and saves a marker overlay
 * image. Steps that create a project re-read m_rays afterwards, and the m_rsp, m_trans, m_mbase
 * and m_dcr fields carry results from earlier steps to later ones.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using melvania.processing.mflib.project;
using melvania.CorrLib;
using melvania.processing.markers;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.mflib.readc3d;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.scanProc.calibrationLib
{
	public class DeflectionCalibrator
	{
		Calibrator m_calibr;
		CalibrationParams m_params;
		/// <summary>
		/// Ray configuration the steps read and modify; reassigned from m_calibr.rays after each
		/// CreateProject call, so correctors and deflector come from the latest project.
		/// </summary>
		private RayInfoEx m_rays; 
		/// <summary>
		/// Static, so it is shared by every instance; when non-null it is installed as the
		/// deflector's mirror correction table at the start of each marker calibration, with its
		/// own length as the table size.
		/// </summary>
		public static int[] MirrMap;
		/// <summary>
		/// Amplitude picture with its coordinate system; built in CalibrateBy4Markers, used by
		/// alignment, marker display and the overlay image, and set to null once that run finishes.
		/// </summary>
		private norlania.lib.math.geom.RSPadCS m_rsp;
		/// <summary>
		/// Alignment transform set by FindAndAlignMarkers; GetMarkersFromScan inverts it, so
		/// alignment must succeed before markers are matched.
		/// </summary>
		private Matr m_trans;
		/// <summary>
		/// Corrections accumulated over the fit iterations in CalibrateByMarkers;
		/// SaveMarkersStatistics reads DR, DAX, DPan and DDCorr from it, so it must run after the
		/// fit.
		/// </summary>
		MFExtraSphCorr m_dcr;
		MarkerAA[] m_mbase;
		string[][] m_msets;
		/// <summary>
		/// Geometry captured at construction; the statistics report the difference between it and
		/// the geometry after the new parameters are applied.
		/// </summary>
		GeomRepr m_oldgeom;
		internal DeflectionCalibrator(Calibrator _calibr)
		{
			m_calibr = _calibr;
			m_params = _calibr.Params;
			m_rays = _calibr._MainProj.Conf;
			m_oldgeom = m_rays.GetGeomParameters();
		}
		/// <summary>
		/// Returns null statistics when the marker fit fails, and saves the output part only when
		/// CalibrateBy4Markers reports success. ChDefl selects the "defl_" or "zph_" prefix and is
		/// passed through to the fit.
		/// </summary>
		internal CalibrationDeflectionStatistics CalibrateDeflection(bool ChDefl, bool _CalibrateRM, bool _CalibrateDisparity, string _outZENDENIX)
		{
			Dictionary<Int32, Double[]> xtalk = null;
			List<melvania.processing.mflib.readc3d.MarkerStatistics> mrkStat = null;
			if (_CalibrateRM)
				CalibrateReflectiveMarker(out mrkStat, out xtalk);
			if (_CalibrateDisparity)
				CalibrateDisparity();
			CalibrationDeflectionStatistics _stat;
			bool res = CalibrateBy4Markers(ChDefl, false, out _stat);
			// A failed first attempt is retried with the dist-dist table cleared, but only while
			// CalibrateDDist is set; the no-marker-file path clears that flag, so no retry happens
			// there.
			if (_stat == null && m_params.CalibrateDDist)
				res = CalibrateBy4Markers(ChDefl, true, out _stat);
			if (_stat != null)
			{
				_stat.MrkStat = mrkStat;
				_stat.XTalkStat = xtalk;
			}
			if (res)
				m_calibr.SaveZENDENIXPart(ChDefl ? "defl_" : "zph_", ChDefl ? "Calibrate_Deflection" : "calibrate_ZPhase", m_params.CalibrateDDist, _outZENDENIX);
			return _stat;
		}

		internal void PrintDelay(string d)
		{
			// Only the first delay value is printed; the second is fetched and ignored.
			double a1, a2;
			m_rays.GetDelayInfo(out a1, out a2);
			Console.WriteLine("{0}: delay={1}", d, a1);
		}
		/// <summary>
		/// Returns false with _stat null on every failure path and true with _stat non-null on
		/// success. A failed fit writes both the base and found markers to .mrk files for
		/// inspection.
		/// </summary>
		bool CalibrateBy4Markers(bool ChDefl, bool ClearDistDist, out CalibrationDeflectionStatistics _stat)
		{
			var scan = m_calibr.CreateProject();
			m_rays = m_calibr.rays;
			if(MirrMap != null)
				( (SphericalRayDeflector)m_rays.Deflector ).SetMirrCorrTable(MirrMap.Length, MirrMap);
			if (ClearDistDist)
			{
				// Zeroes the dist-dist table of the last frequency's corrector in place, so the
				// fit starts from no correction.
				var distDistCorr = m_rays.Corrector(m_rays.NFreqs() - 1).DCorr.Tbl;
				if (distDistCorr != null)
					Array.Clear(distDistCorr, 0, distDistCorr.Length);
			}
			_stat = null;
			var scene = scan.MakeScene();


			this.m_rsp = new MFSubscene(scene, new melvania.processing.mflib.common.MFFiltersExt()).ComputeAmpPicture(22, 40000000, true);
			m_rsp.RSP.AddBedB("Mask");

			//--- using marker database file
			string bfile = m_params.MarkerFileName;
			// A null marker file name switches to detecting marker pairs in the scan instead of
			// using a database.
			bool noMrkFile = (bfile == null);
			bool sphOnly = false;
			List<MarkerAA> mall = noMrkFile ? null : MarkerIO.ReadFile(bfile);
			if (mall != null)
			{
				// Keeps only base markers whose 3D point lies at least 100000 from the origin; a
				// marker at (60000, 0, 0) is dropped.
				this.m_mbase = mall.Where
					(mrker => mrker.Point3D.Length() >= 100000).ToArray();
				this.m_msets = MarkerIO.ReadSets(m_params.MarkerFileName);
				var ss = MarkerIO.ReadComments(m_params.MarkerFileName);
				// A "#SphericalOnly" comment in the marker file restricts matching to spherical
				// markers, applied only after alignment has used the full set.
				sphOnly = ss.Contains(@"#SphericalOnly");
			}
			else
			{
				// Asks for twice NMarkers pairs; fewer than 5 found aborts the run.
				this.m_mbase = AlignRectMarkers.GetMarkerPairs(m_rsp, 2 * m_params.NMarkers);
				LogWin.Default.Log.WriteLine("{0} Marker pairs found", m_mbase.Length);
				if (m_mbase.Length < 5)
					return false;
				// Without a database, dist-dist, linear and pan encoder calibration are turned off
				// on m_params, which also suppresses the dist-dist CSV later.
				m_params.CalibrateDDist = m_params.CalibrateLinear = m_params.CalibratePanEncoder = false;
			}

			//--- Find & align markers
			if (!FindAndAlignMarkers())
				return false;

			LogWin.Default.LogMaint.WriteLine("SphericalOnly=" + sphOnly);
			Calibrator.CalibrationLog.WriteLine("SphericalOnly=" + sphOnly);
			if (sphOnly)
			{
				this.m_mbase = Array.FindAll(this.m_mbase, xf => xf.Type == MarkerType.Spherical);
				LogWin.Default.LogMaint.WriteLine("Markers after filtering: " + this.m_mbase.Length);
				Calibrator.CalibrationLog.WriteLine("Markers after filtering: " + this.m_mbase.Length);
			}

			MarkersCorrSet markerSet = GetMarkersFromScan(scan);
			if (noMrkFile)
				markerSet.SetFalseBase();

			// On failure, writes the base markers to "<scan>base.mrk" and the found markers to
			// "<scan>.mrk".
			SphericalRayDeflector _defl = CalibrateByMarkers(scan, markerSet, ChDefl);
			if (_defl == null)
			{
				SaveMarkersWithUV(markerSet, true);
				SaveMarkersWithUV(markerSet);
				return false;
			}
			_stat = SaveMarkersStatistics(markerSet, _defl, ChDefl);
			// Overwrites "<scan>.mrk", this time with accepted markers only.
			SaveMarkers(markerSet);
			if (_stat == null)
				return false;

			double correctedAngle = scan.Head.GetZPI().Deg;
			// Makes the azimuth relative to the head's reported zero angle, then reduces it with
			// MyMath.Fraction over 360.
			_stat.Azimuth = MyMath.Fraction(_stat.Azimuth - correctedAngle, 360);
			// The overlay image is produced only when the picture has an "A" layer of type MemS.
			MemS zph = this.m_rsp.RSP.GetBedArray("A") as MemS;
			if (zph != null)
			{
				List<MarkerAA> mlist = new List<MarkerAA>();
				foreach (MarkerCorr msc in markerSet.Markers)
				{
					MarkerAA _m = msc.MFound;
					VD3 _msph = _m.PointSph;
					// Counts as matched when the found point is non-zero and the status enum value
					// is at least STATUS_BADNORMAL.
					if (!_msph.IsZero() && ((int)msc.status) >= (int)MarkerCorr.STATUS.STATUS_BADNORMAL) // for good and matched only
					{

						_m = new MarkerAA(_m, msc.MGiven.Name);
						// A repeated name gets "^^" appended, so both copies can sit in the list.
						if (mlist.Exists(a => a.Name == _m.Name))
							_m.Name += "^^";
						mlist.Add(_m);
					}
				}
				List<MarkerAA> mrk = new List<MarkerAA>();
				// Collects base markers whose names were not matched so their expected positions
				// can be drawn alongside the found ones.
				foreach (MarkerAA bmrk in this.m_mbase)
				{ //*** only these does not matched
					if (!mlist.Exists(a => a.Name == bmrk.Name))
						mrk.Add(bmrk);
				}
				if (mrk.Any())
				{
					Matr _th = markerSet.Trans;
					foreach (MarkerAA _m in mrk)
					{
						// The side flag comes from the absence of "^^" in the name.
						_m.side = (!_m.Name.Contains("^^"));
						_m.Point3D = _th.Apply1(_m.Point3D);
						double _s, _l, _d;
						MyMath.ToSphere(_m.Point3D.X, _m.Point3D.Y, _m.Point3D.Z, out _s, out _l, out _d);
						double _a1, _a2, _a3;
						// Back-calculates the deflection angles on the marker's side first, then
						// on the other side; if both fail, PointSph becomes the default (zero)
						// vector.
						bool bres = markerSet.Defl.BackCalc(_m.side, _l, _d, _s, out _a1, out _a2, out _a3);
						if (!bres)
							bres = markerSet.Defl.BackCalc(!_m.side, _l, _d, _s, out _a1, out _a2, out _a3);
						_m.PointSph = bres ? new VD3(_a1, _a2, _a3) : default(VD3);
						//---
						double azh, azv;
						azh = _m.PointSph.X / 745654.0444444445;
						azv = _m.PointSph.Y / 745654.0444444445;
						double xx, yy;
						// Pixel coordinates are set only when the conversion succeeds; otherwise
						// px and py keep whatever the marker already held.
						if (ScanRect.GetXYFDeg(m_rsp.CS.ScanRectData, azh, azv, out xx, out yy))
						{
							_m.px = (int)xx;
							_m.py = (int)yy;
						}
					}
					Bitmap bmp = SaveAmpPicture.ConvertToBMP(zph, 1.0);
					AddMarkersToImage.AddMarkersToBitmapByCS(mlist, mrk, m_rsp.CS, bmp, 5);
					// The image goes next to the scan as "<scan>_mrk.jpg".
					string fname = Path.Combine(Path.GetDirectoryName(scan.ScanName), Path.GetFileNameWithoutExtension(scan.ScanName) + "_mrk.jpg");
					bmp.Save(fname, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
			}
			m_rsp = null;
			return true;
		}
		/// <summary>
		/// Returns with both outputs null when the deflector has no marker angles. The angle array
		/// holds two entries per marker, so 6 angles give 3 markers and 9 values per frequency.
		/// Each marker's third slot is left at 0.
		/// </summary>
		void CalibrateReflectiveMarker(out List<MarkerStatistics> _mrkStat, out Dictionary<Int32, Double[]> _xtalkStat)
		{
			LogWin.Default.LogMaint.WriteLine("Calibrating reflective Marker");
			Calibrator.CalibrationLog.WriteLine("*** Calibrating reflective Marker");
			_xtalkStat = null;
			_mrkStat = null;
			String[] sfreqs = m_rays.FreqPasses();
			int nFreqs = sfreqs.Length;

			// The deflector is taken from the rays before the new project replaces m_rays.
			SphericalRayDeflector m_defl = (SphericalRayDeflector)m_rays.Deflector;
			int[] u = m_defl.MarkerAngles;
			if (u == null || u.Length <= 0)
				return;
			var scan = m_calibr.CreateProject();
			m_rays = m_calibr.rays;
			int nMarkers = u.Length / 2;

			_mrkStat = scan.ProcessMarker(Int32.MaxValue, out _xtalkStat);
			double[][] newData = new double[nFreqs][];
			int i;
			for (i = 0; i < nFreqs; i++)
				newData[i] = new double[3 * nMarkers];

			foreach (var stat in _mrkStat)
			{// Data[] = { amp, ph, phL, count(, k)* }
				int freq = stat.Freq;
				int mrk = stat.Mrk;
				// stat.Freq and stat.Mrk index the arrays directly, so they must lie within nFreqs
				// and nMarkers.
				newData[freq][3 * mrk] = stat.AmpAvg;
				newData[freq][3 * mrk + 1] = stat.PhAvg;
			}
			for (int f = 0; f < nFreqs; f++)
			{
				IRayCorrData corr = m_rays.Corrector(f);
				double[] oldData = corr.MarkerData;
				string s = string.Format("{0}: New Data:", sfreqs[f]);
				// In the log line, amplitudes show two decimals and the other values are rounded
				// to integers.
				for (int j = 0; j < 3 * nMarkers; j++)
					s += string.Format(j % 3 == 0 ? " {0:F2}" : " {0:F0}", newData[f][j]);
				if (oldData != null)
				{
					s += " Old Data:";
					for (int j = 0; j < 3 * nMarkers; j++)
						s += string.Format(j % 3 == 0 ? " {0:F2}" : " {0:F0}", oldData[j]);
				}
				LogWin.Default.LogMaint.WriteLine(s);
				Calibrator.CalibrationLog.WriteLine("    " + s);

				((IRayCorrSetter)corr).SetMarkerData((double[])newData[f].Clone());
			}
		}
		void CalibrateDisparity()
		{
			LogWin.Default.LogMaint.WriteLine("Calibrating Disparity");
			String[] sfreqs = m_rays.FreqPasses();
			// The frequency count comes from the rays before the project is recreated.
			int nFreqs = sfreqs.Length;
			SphericalRayDeflector m_defl = (SphericalRayDeflector)m_rays.Deflector;

			var scan = m_calibr.CreateProject();
			m_rays = m_calibr.rays;
			var scene = scan.MakeScene();
			int[] d = scene.GetDisparities();
			String s = "*** Disparity Corrections:";
			// Every frequency except the last has its zero phase lowered by its disparity: ZPhase
			// 1200 with disparity 15 becomes 1185 and logs "-15". The disparity array must hold at
			// least nFreqs-1 entries.
			for (int f = 0; f < nFreqs - 1; f++)
			{
				s += " " + (-d[f]);
				IRayCorrData corr = m_rays.Corrector(f);
				int old = corr.ZPhase;
				LogWin.Default.LogMaint.WriteLine("Old zph: {0}, new: {1}", old, old - d[f]);
				IRayCorrSetter set = (IRayCorrSetter)corr;
				set.SetZPhase(old - d[f]);
			}
			LogWin.Default.LogMaint.WriteLine(s);
			Calibrator.CalibrationLog.WriteLine(s);
		}
		/// <summary>
		/// The bounding box has two ranges, [0..1] and [2..3]. If the first is empty, the second is
		/// used. If both are non-empty, their union is used. The result is the point at fraction
		/// rcf inside the range, so 100..900 with rcf 1/16 gives 100+50 = 150.
		/// </summary>
		int GetAngMax(double rcf)
		{
			int[] bound = SphericalArea.BoundBox(m_calibr._MainScene.Angles);
			int min = bound[0], max = bound[1];
			if (min == max)
			{
				min = bound[2];
				max = bound[3];
			}
			else
				if (bound[2] != bound[3])
				{
					min = Math.Min(bound[0], bound[2]);
					max = Math.Max(bound[1], bound[3]);
				}
			return min + (int)((max - min) * rcf);
		}
		/// <summary>
		/// A zero result in both components counts as failure. The result is saved only when an
		/// output path is given.
		/// </summary>
		internal bool CalibrateBackXTalk(string _outZENDENIX, out PhasePT _res)
		{
			LogWin.Default.LogMaint.WriteLine("Calibrating BackXTalk");
			Calibrator.CalibrationLog.WriteLine("*** Calibrating BackXTalk");
			var scan = m_calibr.CreateProject();
			m_rays = m_calibr.rays;
			_res = scan.FindBackXTalk(GetAngMax(1.0 / 16.0));
			if (_res.X == 0.0 && _res.Y == 0.0)
				return false;
			String s = string.Format("BackXTalk: ({0:E6},{1:E6})", _res.X, _res.Y);
			LogWin.Default.LogMaint.WriteLine(s);
			Calibrator.CalibrationLog.WriteLine("    " + s);
			if(_outZENDENIX != null)
			m_calibr.SaveBackXTPart(_res, _outZENDENIX);
			return true;
		}
		/// <summary>
		/// Gets markers from AskCalibrMarkers and uses "&lt;scan&gt;_uta.mrk" as the file name
		/// passed to it. Null or empty results fail, as does a null alignment transform. On
		/// success, the alignment's zero-phase offset is added to every frequency.
		/// </summary>
		bool FindAndAlignMarkers()
		{
			int[,] _markers = null;
			string[] _classes = null;

			LogWin.Default.LogMaint.WriteLine("FindAndAlignMarkers");
			var njf = new AskCalibrMarkers(this.m_rsp, this.m_mbase, this.m_msets, m_calibr.AskMarkers);
			string mstempname = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName) + "_uta.mrk";
			_markers = njf.GetMarkers(m_params.AutoCalibration, m_params.UseDistance, true, out _classes, mstempname);
			if (_markers == null)
				return false;
			LogWin.Default.LogMaint.WriteLine("FindAndAlignMarkers: {0} Markers found", _markers.GetLength(0));
			Calibrator.CalibrationLog.WriteLine("    FindAndAlignMarkers: {0} Markers found", _markers.GetLength(0));
			// Length of a 2D array counts all elements, so zero rows give zero.
			if (_markers.Length == 0)
				return false;
			double ae;
			int corr = AlignMarkersForMaint.AlignToMarkers(m_rsp, _markers, _classes, (int)m_rays.GetAmbiguityLength(), m_rays.Deflector, m_mbase, m_msets, out m_trans, out ae);
			if (m_trans == null)
			{
				LogWin.Default.LogMaint.WriteLine("Can't align markers");
				Calibrator.CalibrationLog.WriteLine("Can't align markers");
				return false;
			}
			LogWin.Default.LogMaint.WriteLine("Markers Aligned, dcorr={0}, cerr={1:F0}", corr, ae);
			Calibrator.CalibrationLog.WriteLine("    Markers Aligned, dcorr={0}, cerr={1:F0}", corr, ae);
			LogWin.Default.LogMaint.WriteLine("Matrix: {0}", m_trans.ToString());
			int nF = m_rays.NFreqs();
			for (int f = 0; f < nF; f++)
			{
				int old = m_rays.Corrector(f).ZPhase;
				IRayCorrSetter set = (IRayCorrSetter)m_rays.Corrector(f); ;
				// With ZPhase 500 and corr -20 the new zero phase is 480.
				set.SetZPhase(old + corr);
			}

			return true;
		}
		/// <summary>
		/// Projects the base markers into scan coordinates through the inverse alignment transform,
		/// searches the scene around those positions and records what was found. It then copies
		/// each search's drawing data onto the display marker of the same name.
		/// </summary>
		MarkersCorrSet GetMarkersFromScan(melvania.processing.mflib.project.MFScan prj)
		{
			int pass = prj.PStart;
			uint units = (uint)prj.Head.GetFOV().Units;
			SphericalRayDeflector _defl = (SphericalRayDeflector)prj.Conf.Deflector;
			MarkersCorrSet _markers = new MarkersCorrSet();
			Matr trans = this.m_trans.Inverse();
			// Marker quality limit, pass, field-of-view units and the top-marker filter decide
			// which base markers become search targets.
			_markers.InitByBase(m_mbase, _defl, trans, m_params.MarkerQualLimit, pass, units, m_params.FilterOutTopMarkers);

			LogWin.Default.LogMaint.WriteLine("GetMarkersFromScan");
			Calibrator.CalibrationLog.WriteLine("*** GetMarkersFromScan");

			MFMarkersOptions opt = new MFMarkersOptions();
			opt.UseCenter = true;
			opt.RMax = 7.5E+5 / 10.0;
			Hashtable ht;
			var scene = prj.MakeScene();
			MarkerAA[] MarkersF = 
				scene.FindMarkersByCoord(_markers.GetGivenMarkers(), true, out ht, opt, true, new melvania.processing.mflib.common.MFFiltersExt());

			_markers.SetFoundMarkers(MarkersF);
			Markers ms = MarkersCorrSet.GetMarkersByMarkersCorrSet(_markers, m_rsp.CS);
			//--- Setting drawing of contour, etc.
			foreach (string s in ht.Keys)
			{
				MarkerDrawing md = (MarkerDrawing)ht[s];
				if (md != null)
				{
					// Names with no display marker return null and are skipped.
					Marker mm = ms[s];
					if (mm != null)
						mm.SetDrawUV(md.Draw);
				}
			}

			//--- output to the window
			m_calibr.ShowWithMarkers(m_rsp, ms, _defl);
			LogWin.Default.LogMaint.WriteLine("{0} Markers detected", _markers.NMarkers);
			Calibrator.CalibrationLog.WriteLine("    {0} Markers detected", _markers.NMarkers);
			return _markers;
		}
		/// <summary>
		/// Fits a copy of the current deflector, leaving the configuration's deflector unchanged
		/// until SetDeflParams runs later. Each iteration builds a new fitter, refreshes marker
		/// extras from the current deflector, takes one step and folds the correction into the
		/// deflector and m_dcr. A null step aborts with null.
		/// </summary>
		SphericalRayDeflector CalibrateByMarkers(MFScan prj, MarkersCorrSet mset,
			bool ChDefl)
		{
			SphericalRayDeflector suggestedDefl = (SphericalRayDeflector)m_rays.Deflector;
			SphericalRayDeflector newDefl = suggestedDefl.Copy();
			
			m_dcr = new MFExtraSphCorr();
			SphericalRICorr lastCorr;
			DistDistCorrStruct ddCorr = m_rays.Corrector(m_rays.NFreqs() - 1).DCorr;
			bool calibrateDDist = m_params.CalibrateDDist;
			bool calibrateLinear = m_params.CalibrateLinear;
			// The dist-dist table is smoothed once, before any iteration, and only when it exists.
			if (calibrateDDist && ddCorr != null)
				melvania.lib.Gen.HelpDistDist.Smooth(ddCorr.Tbl, ddCorr.NPoints);
			newDefl = newDefl.Improve();
			MFDeflCalibr.SetSphMarkersExtra(mset, newDefl, m_dcr);
			for (int it = 0; it < Consts.MaxIters; it++)
			{
				MFDeflCalibr cal = new MFDeflCalibr(newDefl, m_dcr, ChDefl, calibrateDDist, 
					m_params.FourierCalibr, m_params.FourierCalibrByPan, m_params.CalibratePanEncoder,
					LogWin.Default.Log);
				if (calibrateDDist)
					cal.SetDCorrData(ddCorr);
				MFDeflCalibr.SetSphMarkersExtra(mset, newDefl, m_dcr);
				LogWin.Default.LogMaint.WriteLine("CalibrateByMarkers step{0}", it);
				// Linear calibration stays off for the first LimLinear iterations (0 to 2); the
				// last argument marks the first step.
				lastCorr = cal.StepCalibrate(mset, it < Consts.LimLinear ? false : calibrateLinear, true, it==0);
				if (lastCorr == null)
				{
					LogWin.Default.LogMaint.WriteLine("Can't calibrate, probably wrong base");
					Calibrator.CalibrationLog.WriteLine("Can't calibrate, probably wrong base");
					return null;
				}
				newDefl = newDefl.Correct(lastCorr);
				m_dcr.AddFromSphCorr(lastCorr);
				// Unless both ChDefl and linear calibration are on, the loop stops after iteration
				// bIters, so 7 steps run; otherwise it runs up to MaxIters.
				if (it >= Consts.bIters && (!ChDefl || !calibrateLinear)) 
					break;
			}
			// Marker extras are refreshed once more so they match the final deflector.
			MFDeflCalibr.SetSphMarkersExtra(mset, newDefl, m_dcr);
			if (calibrateDDist)
			{
				LogWin.Default.LogMaint.WriteLine("Last DDCorr={0:F0}", MFDeflCalibr.LastDDCorr);
				Calibrator.CalibrationLog.WriteLine("Last DDCorr={0:F0}", MFDeflCalibr.LastDDCorr);
			}
			return newDefl;
		}
		void SaveMarkers(MarkersCorrSet mset)
		{
			string fname = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName);
			string s = fname + ".mrk";
			List<MarkerAA> mlist = new List<MarkerAA>();
			// Only accepted markers are written, renamed to their given names.
			foreach (MarkerCorr msc in mset.Markers)
			{
				if (msc.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
				{
					MarkerAA _m = new MarkerAA(msc.MFound, msc.MGiven.Name);
					if (mlist.Exists(a => a.Name == _m.Name))
						_m.Name += "^^";
					mlist.Add(_m);
				}
			}
			MarkerIO.Save(mlist, s, 1, null);
		}
		void SaveMarkersWithUV(MarkersCorrSet mset, bool _base = false)
		{
			string fname = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName);
			if (_base)
			{
				fname += "base";
			}
			string s = fname + ".mrk";
			List<MarkerAA> mlist = new List<MarkerAA>();
			foreach (MarkerCorr msc in mset.Markers)
			{
				// The base variant writes the given markers, the default writes the found ones;
				// both skip markers with a zero spherical point.
				MarkerAA _m = _base ? msc.MGiven : msc.MFound;
				if (!_m.PointSph.IsZero())
				{
					_m = new MarkerAA(_m, msc.MGiven.Name);
					if (mlist.Exists(a => a.Name == _m.Name))
						_m.Name += "^^";
					mlist.Add(_m);
				}
			}
			MarkerIO.Save(mlist, s, 1, null);
		}
		/// <summary>
		/// Compares the fitted deflector (_defl1) with the current one (_defl) and writes the full
		/// CSV, the acceptance CSV and, with CalibrateDDist, the dist-dist CSV. If the per-marker
		/// statistics fail, it returns null before touching the configuration. Otherwise it shifts
		/// zero phases, updates the dist-dist table, applies the fitted parameters and builds the
		/// result.
		/// </summary>
		CalibrationDeflectionStatistics SaveMarkersStatistics(MarkersCorrSet _mset, SphericalRayDeflector _defl1, bool _ChDefl)
		{
			SphericalRayDeflector _defl = (SphericalRayDeflector)m_rays.Deflector;
			string fname = m_calibr.scanPath + (_ChDefl ? "defl_" : "zph_") + Path.GetFileNameWithoutExtension(m_calibr.scanName);
			string fnamecsv = fname + ".csv";
			StreamWriter csv = new StreamWriter(fnamecsv);
			csv.NewLine = "\r\n";
			StreamWriter accCSV = new StreamWriter(fname + "_accept.csv");
			accCSV.NewLine = "\r\n";
			StreamWriter ddCSV = null;
			string fname2 = null;
			if (m_params.CalibrateDDist)
			{
				ddCSV = new StreamWriter(fname2 = fname + "_ddcorr.csv");
				ddCSV.NewLine = "\r\n";
			}
			csv.WriteLine("Scan: {0}", m_calibr.scanName);
			csv.WriteLine("Scan Time: {0} UTC", m_calibr.scanTime);
			csv.WriteLine("Old ZENDENIX: {0}", m_calibr.zendenixName);
			csv.WriteLine("ConfKey: {0}", m_calibr.cfgName);
			csv.WriteLine("MarkerDataBase: ,{0}", Path.GetFileName(m_params.MarkerFileName));
			csv.WriteLine("Application Version: {0}", m_calibr.Version);

			DateTime now = System.DateTime.Now.ToUniversalTime();
			accCSV.WriteLine("Calibration Date,{0:G} UTC", now);
			accCSV.WriteLine("Acceptance procedure Version,'5.13");
			accCSV.WriteLine("Scanner ID,{0}", m_calibr.LongScannerLabel);
			accCSV.WriteLine("Calibration Scans done by,Remote Scanner User");
			accCSV.WriteLine("Calibration Processing done by,Automatic program");
			accCSV.WriteLine("Scan,{0}", Path.GetFileName(m_calibr.scanName));
			accCSV.WriteLine("Scan Time,{0} UTC", m_calibr.scanTime);
			accCSV.WriteLine("Old ZENDENIX,{0}", Path.GetFileName(m_calibr.zendenixName));
			accCSV.WriteLine("ConfKey,{0}", m_calibr.cfgName);
			accCSV.WriteLine("MarkerDataBase,{0}", Path.GetFileName(m_params.MarkerFileName));
			accCSV.WriteLine("Application Version,{0}", m_calibr.Version);
			accCSV.WriteLine();
			accCSV.WriteLine("Calibration Verification Statistics");
			string s = m_calibr.cfgName;
			// Keeps the text after the first underscore, so "abc_def" becomes "def".
			if (s.IndexOf('_') >= 0)
				s = s.Substring(s.IndexOf('_') + 1);
			accCSV.WriteLine("Configuration,{0}", s);

			// Largest absolute difference between old and fitted correction tables, reported in
			// the parameter line.
			int newPanExc = _arrdist(_defl.PanCorr, _defl1.PanCorr);
			int newMirExc = _arrdist(_defl.MirrCorr, _defl1.MirrCorr);
			if (_defl1.Fourier != null)
			{
				String sss = "Fourier:";
				// Fourier arrays are read as 25 terms: 0 to 9 are direction terms and 10 to 24
				// position terms. A missing old array counts as zeros.
				for (int kk = 0; kk < 25; kk++)
					sss += String.Format(" {0:F0}", _defl1.Fourier[kk]);
				LogWin.Default.Log.WriteLine(sss);
				double[] _old = _defl.Fourier;
				if (_old == null)
					_old = new double[25];
				s = "Dir correction (arcsec)";
				for (int i = 0; i < 10; i++)
					s += string.Format(",{0:F0}", _defl1.Fourier[i] - _old[i]);
				String sp = "";
				for (int i = 0; i < m_dcr.DPan.Length; i++)
					sp += string.Format(" {0:F0}", m_dcr.DPan[i]);
				s += string.Format(",AX: {0:F0},DPan {1}", m_dcr.DAX / 207.1261234567901, sp);
				csv.WriteLine(s);
				LogWin.Default.LogMaint.WriteLine(s);
				Calibrator.CalibrationLog.WriteLine("    " + s);
				s = "Pos correction (um)";
				for (int i = 10; i < 25; i++)
					s += string.Format(",{0:F0}", _defl1.Fourier[i] - _old[i]);
				csv.WriteLine(s);
				LogWin.Default.LogMaint.WriteLine(s);
				Calibrator.CalibrationLog.WriteLine("    " + s);
				if (_defl1.FourierPan != null)
				{
					s = "Dir(Pan) total (arcsec)";
					for (int i = 0; i < 8; i++)
						s += string.Format(",{0:F0}", _defl1.FourierPan[i]);
					csv.WriteLine(s);
				}
			}
			else
			{
				s = string.Format("Parameters correction (arcsec),AX: {0:F2},MA: {1:F2},MAA: {2:F2},RDX: {3:F2},RDY: {4:F2},MP: {5:F2},PExc: {6:F2},MExc: {7:F2}",
					m_dcr.DAX / 207.1261234567901,
					(_defl1.MirrorAngle - _defl.MirrorAngle),
					(_defl1.MirrorAxisAngle - _defl.MirrorAxisAngle),
					(_defl1.RayDirX - _defl.RayDirX),
					(_defl1.RayDirY - _defl.RayDirY),
					(_defl1.MirrorPrec - _defl.MirrorPrec),
					newPanExc / 207.1261234567901,
					newMirExc / 207.1261234567901);
				csv.WriteLine(s);
				LogWin.Default.LogMaint.WriteLine(s);
				Calibrator.CalibrationLog.WriteLine("    " + s);
				s = string.Format("Parameters correction (um),RSX: {0:F0},RSY: {1:F0},MP: {2:F0},MAS: {3:F0}",
					(_defl1.RayShiftX - _defl.RayShiftX),
					(_defl1.RayShiftY - _defl.RayShiftY),
					(_defl1.MirrorPos - _defl.MirrorPos),
					(_defl1.MirrorAxisShift - _defl.MirrorAxisShift));
				csv.WriteLine(s);
				LogWin.Default.LogMaint.WriteLine(s);
				Calibrator.CalibrationLog.WriteLine("    " + s);
			}
			String suu = "UnitNo,Date,Configuration,ConfigRun,";
			// The date field is the part of scanTime before the first space.
			String suv = String.Format("Unit{0},{1},{2},1,", m_calibr.scannerId, m_calibr.scanTime.Split(' ')[0], m_calibr.cfgName);
			var par = new MFPrintMarkers(_defl1);
			var statist = par.SaveCsvByVD3(_mset, true, true, true, csv, suu, suv, accCSV, Calibrator.CalibrationLog);
			csv.Close();
			accCSV.Close();
			if (statist == null)
			{
				if (ddCSV != null)
					ddCSV.Close();
				LogWin.Default.LogMaint.WriteLine("Can't calibrate, probably wrong base");
				return null;
			}
			int nF = m_rays.NFreqs();
			int[] oldzph = new int[nF];
			for (int f = 0; f < nF; f++)
			{
				oldzph[f] = m_rays.Corrector(f).ZPhase;
				IRayCorrSetter set = (IRayCorrSetter)m_rays.Corrector(f); 
				// The cast truncates toward zero, so DR 3.7 adds 3 and -3.7 subtracts 3.
				set.SetZPhase(oldzph[f] + (int)m_dcr.DR);
			}
			if (m_params.CalibrateDDist)
			{
				DistDistCorrStruct x = m_rays.Corrector(nF - 1).DCorr;
				int oldn = 0, t0 = 0;
				int[] oldx = null;
				// Snapshots the old table before AddCorr changes it. Rows past the old length
				// compare against the old last value: with 4 old points and 6 new, rows 4 and 5
				// use old[3].
				if (x.Tbl != null)
				{
					oldx = (int[])x.Tbl.Clone();
					oldn = x.NPoints;
					t0 = oldx[oldn - 1];
				}
				ddCSV.WriteLine("Dist,CorrOld,CorrNew,CorrCorr");
				x.AddCorr(m_dcr.DDCorr);
				int n = x.NPoints;
				for (int i = 0; i < n; i++)
				{
					int y1 = i < oldn ? oldx[i] : t0;
					int y2 = x.Tbl[i];
					// The distance column is CStart + CStep·i.
					ddCSV.WriteLine("{0},{1},{2},{3}", x.CStart + x.CStep * i, y1, y2, y2 - y1);
				}
				ddCSV.Close();
			}
			// Parameters are applied before reading the new geometry, so the diff reflects the
			// fit.
			SetDeflParams(_defl1);
			GeomRepr newGeom = m_rays.GetGeomParameters();
			GeomRepr dltGeom = newGeom.Diff(m_oldgeom);
			double deg = _mset.Trans.GetAzimuth() * 180 / Math.PI;
			// Radians to arcseconds.
			double radToSec = 206264.80624709636;
			CalibrationDeflectionStatistics _stat = new CalibrationDeflectionStatistics()
			{
				AvErr1D = statist.S_D1D.Avg,
				AvErrAng = statist.S_DMirror.Avg * radToSec,
				SDErr1D = statist.S_D1D.SQAvg,
				SDErr3D = statist.S_D3D.SQAvg,
				SDErrAng = statist.S_DAng.SQAvg * radToSec,
				ChangeGeometry = dltGeom,
				NewGeometry = newGeom,
				Azimuth = deg,
				AcceptCSV = fname + "_accept.csv",
				FullCSV = fnamecsv,
				DDistCSV = fname2
			};
			return _stat;
		}
		/// <summary>
		/// Returns the largest absolute value, 0 for null or empty input. int.MinValue maps to
		/// int.MaxValue because Math.Abs throws on it.
		/// </summary>
		int _arrmax(int[] a)
		{
			if (a == null) return 0;
			int m = 0;
			foreach (int d in a)
			{
				if (d == int.MinValue) m = int.MaxValue;
				else
					m = Math.Max(m, Math.Abs(d));
			}
			return m;
		}
		/// <summary>
		/// Compares only the overlapping prefix. If either array is null, it returns the largest
		/// absolute value of the other.
		/// </summary>
		int _arrdist(int[] arr1, int[] arr2)
		{
			if (arr1 == null)
				return _arrmax(arr2);
			if (arr2 == null)
				return _arrmax(arr1);
			int m = 0;
			for (int i = 0; i < arr1.Length && i < arr2.Length; i++)
			{
				int d = arr1[i] - arr2[i];
				if (d == int.MinValue) m = int.MaxValue;
				else
					m = Math.Max(m, Math.Abs(d));
			}
			return m;
		}
		void SetDeflParams(SphericalRayDeflector NewDefl)
		{
			// Writes into the primary deflector. It sets either the Fourier terms or the mirror
			// parameters, depending on which the fit produced.
			SphericalRayDeflector _defl = (SphericalRayDeflector)m_rays.Deflector.Primary();
			if (NewDefl.Fourier == null)
			{
				_defl.SetAX(NewDefl.AX / 207.1261234567901);
				_defl.SetMirror(NewDefl.MirrorAxisAngle, NewDefl.MirrorAxisShift, NewDefl.MirrorAngle, NewDefl.MirrorPos, NewDefl.RayDirX, NewDefl.RayDirY, NewDefl.RayShiftX, NewDefl.RayShiftY, NewDefl.MirrorPrec);
			}
			else
			{
				_defl.SetAX(NewDefl.AX / 207.1261234567901);
				_defl.SetFourier(NewDefl.Fourier);
				if (NewDefl.FourierPan != null)
				{
					_defl.SetFourierPan(NewDefl.FourierPan);
				}
			}
			if (NewDefl.MirrCorr != null)
			{
				_defl.SetMirrCorrTable(NewDefl.LMirrCorr, NewDefl.GetMirrCorrTable());
			}
			if (NewDefl.PanCorr != null)
			{
				_defl.SetPanCorrTable(NewDefl.LPanCorr, NewDefl.GetPanCorrTable());
			}
			// Called after every setter so it works from the full new parameter set.
			_defl.InitAngles();
		}

		public static string CalibrateByMarkers(string _zendenix, List<MarkerAA> _front, List<MarkerAA> _back, CalibrationParams _par)
		{
			RelPrvContent rpc = new RelPrvContent(_zendenix, false);
			IPrvConfiguration conf = rpc.GetConfiguration(rpc.DefaultConfigName);
			if (conf == null)
				return "Can't read zendenix";
			RayInfoEx ri = new RayInfoEx();
			conf.PushInformation(ri);
			SphericalRayDeflector m_defl = (SphericalRayDeflector)ri.Deflector;


			if (_par.MarkerFileName != null)
				MarkerIO.ReadFile(_par.MarkerFileName);

			MarkersCorrSet _markers = new MarkersCorrSet();


			// This overload always returns null after reading the configuration; only an
			// unreadable zendenix gives a message.
			return null;
		}

		/// <summary>
		/// Iteration limits read by CalibrateByMarkers.
		/// </summary>
		private static class Consts
		{
			public static int MaxIters = 20;
			public static int LimLinear = 3;
			public static int bIters = 6;
		}
	}
}
