/*
 * Verifies a calibration by finding reference markers in the calibrator's main scene, matching
 * them to a marker base and writing the results as CSV reports, an .mrk file, an annotated image
 * and log lines. CheckMarkers runs FindAndAlignMarkers first; that step fills mbase, trans, mset
 * and mm and sets TiltRes through CheckTilt. SaveStatistics and AddNewMarkers only read those
 * fields, so they must run after it. The base comes from the marker file named in the parameters
 * or, when none is set, from marker pairs detected in the amplitude picture. GetBaseTrans is a
 * separate static helper that picks the base subset giving the lowest correspondence score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.markers;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.mflib.common;
using melvania.processing.mflib.project;
using melvania.processing.mflib.readc3d;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using MarkerStat = melvania.processing.markers.MarkerStat;

namespace melvania.scanProc.calibrationLib
{
    public partial class Calibrator
    {
        /// <summary>
        /// Each instance is tied to one Calibrator and keeps the state of the last check in its
        /// fields, so running it twice overwrites the earlier results.
        /// </summary>
        public class CCheckMarkers
        {
            private Calibrator m_calibr;
            private CalibrationParams m_params;
            private SphericalRayDeflector defl;
            private MarkersCorrSet mset;
            /// <summary>
            /// Starting transform handed to InitByBase: identity, or the inverted alignment found
            /// from picked markers when FindTransForCheck is set.
            /// </summary>
            private Matr trans;
            /// <summary>
            /// Base markers read from the file or detected as pairs; they may later be cut down to
            /// spherical ones.
            /// </summary>
            private MarkerAA[] mbase;
            /// <summary>
            /// Markers returned by ShowWithMarkers; AddNewMarkers treats those whose names are not
            /// in mbase as new.
            /// </summary>
            private Markers mm;
            /// <summary>
            /// Copy of the projection's raw tilt, rotated by the tilt delay angle; it stays null
            /// when the projection has no raw tilt, and GetTiltResult then returns false.
            /// </summary>
            private double[] TiltRes;

			/// <summary>
			/// Конструктор
			/// </summary>
            internal CCheckMarkers(Calibrator _calibr)
            {
                m_calibr=_calibr;
                // The deflector and parameters are taken once here and used by every marker set
                // and printer in this class.
                defl = _calibr.GetDeflector();
                m_params = _calibr.Params;
            }

			/// <summary>
			///  Check markers in scans
			/// </summary>
            internal CalibrationDeflectionStatistics CheckMarkers()
            {
                // A failed search or alignment returns null before any report is written; a null
                // from SaveStatistics does not stop AddNewMarkers from running.
                if (!FindAndAlignMarkers())
                    return null;
                CalibrationDeflectionStatistics ret= SaveStatistics();
                if (m_params.AddNewMarkersOnCheck)
                {
					AddNewMarkers();
                }
                return ret;
            }

            /// <summary>
            /// Writes a "_new.mrk" file next to the scan. It holds the base markers that were accepted
            /// in the alignment, plus markers seen in the scan whose names are not in mbase.
            /// Points are mapped back through the inverse of the alignment transform, so they are
            /// stored in base coordinates.
            /// </summary>
            private void AddNewMarkers()
            {
                // Collects scan markers whose names match no base marker, using a linear search of
                // mbase for each name.
                List<Marker> list = new List<Marker>();
                foreach (string markername in mm.Names)
                {
                    bool found = false;
                    foreach (MarkerAA mba in mbase)
                    {
                        if (markername == mba.Name)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) list.Add(mm[markername]);
                }
                Marker[] addmarkers = list.ToArray();
                MarkersCorrSet addMSet = null;
                int n = addmarkers.Length;
                // The extra set is built only when unknown markers exist; otherwise addMSet stays
                // null and only base markers are written.
                if (n>0)
                {
                    MarkerAA[] given = new MarkerAA[n];
                    for (int i = 0; i < n; ++i)
                    {
                        given[i] = new MarkerAA(addmarkers[i]);
                    }
                    double distQ = m_params.MarkerQualLimit;
                    int start_y = MyMath.IRound(m_calibr._MainProj.PStart);
                    uint FOVUnits = (uint)m_calibr._MainProj.Head.GetFOV().Units;
                    addMSet = new MarkersCorrSet();
                    // The new markers become their own base with the identity transform, so their
                    // positions are used as they are instead of through trans.
                    addMSet.InitByBase(given, defl, Matr.Identity, distQ, start_y, FOVUnits, m_params.FilterOutTopMarkers); 
                    
                    MFMarkersOptions opt = new MFMarkersOptions();
                    opt.SSize = 30000000;
                    opt.UseCenter = false;
                    MarkerAA[] found = m_calibr._MainScene.FindMarkersByCoord(addMSet.GetGivenMarkers(), opt, new MFFiltersExt(), true);
                    addMSet.SetFoundMarkers(found);
                }
                // mset is aligned again here; when that fails nothing is written and no file is
                // created.
                bool ok = MarkersAlign.DoSmartAlign(mset, true, true);
                if (!ok)
                {
                    LogWin.Default.LogMaint.WriteLine("Can't align, probably wrong base"); 
                    return;
                }
                // This local shadows the field and holds the transform from the alignment just
                // done, not the starting one.
                Matr trans = mset.Trans;
                string fullMarkerFileName = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName) + "_new.mrk";
                StreamWriter w = new StreamWriter(fullMarkerFileName);
                w.NewLine = "\r\n";
                foreach (MarkerCorr cmr in mset.Markers)
                {
                    // The comparison accepts STATUS_ACCEPTED and every status ordered after it.
                    if (cmr.status >= MarkerCorr.STATUS.STATUS_ACCEPTED)
                    {
                        MarkerAA m = new MarkerAA(cmr.MFound);
                        VD3 p = cmr.MFound.Point3D;
                        // ApplyInv maps the found scan point back into base coordinates before it
                        // is written.
                        m.Point3D = trans.ApplyInv(ref p);
                        w.WriteLine("{0}", m);
                    }
                }
                if (addMSet != null)
                {
                    // The new markers are mapped with the same mset transform, so both groups in
                    // the file share one frame.
                    foreach (MarkerCorr cmr in addMSet.Markers)
                    {
                        if (cmr.status >= MarkerCorr.STATUS.STATUS_ACCEPTED)
                        {
                            MarkerAA m = new MarkerAA(cmr.MFound);
                            VD3 p = cmr.MFound.Point3D;
                            m.Point3D = trans.ApplyInv(ref p);
                            w.WriteLine("{0}", m);
                        }
                    }
                }
                w.Close();
            }

            private void SaveBrinotroStatistics()
            {
                // Extra branded acceptance report, "_accept_brinotro.csv", written in addition to
                // the standard one.
                string basename = m_calibr.scanPath + "qc_" + Path.GetFileNameWithoutExtension(m_calibr.scanName);
                StreamWriter accept = new StreamWriter(basename + "_accept_brinotro.csv");
                accept.NewLine = "\r\n";
                accept.WriteLine();
                accept.WriteLine("\"Northwind Optics, Inc.\",,\"100 Example Ave, Suite 1 · Springfield, ST 00000 · (555) 010-0000 · Fax: (555) 010-0001\"");
                accept.WriteLine();
                accept.WriteLine("Calibration Certificate");
                accept.WriteLine();
                accept.WriteLine("\"DISCLAIMER: THE ACCEPTANCE TEST RESULTS REFLECT NORTHWIND OPTICS INTERNAL ACCEPTANCE TEST DATA AND\"");
                accept.WriteLine("\"DO NOT REPRESENT ANY EXPRESS OR IMPLIED WARRANTY OF THE INSTRUMENT'S PERFORMANCE INCLUDING\"");
                accept.WriteLine("\"THE WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE RELATING TO THE SOFTWARE,\"");
                accept.WriteLine("\"EQUIPMENT OR TORSARA® 3D LASER SCANNER SYSTEM. ALL WARRANTIES ARE LIMITED TO THOSE\"");
                accept.WriteLine("\"SET FORTH IN NORTHWIND OPTICS INC. SOFTWARE AND EQUIPMENT LICENSE AGREEMENT\"");
                accept.WriteLine();

                // The time is taken in UTC and used both for the processing line and for the date
                // at the bottom.
                DateTime procdate = DateTime.UtcNow;
                accept.WriteLine("Processing Time,{0:G} UTC", procdate);
                accept.WriteLine("Acceptance procedure Version,5.13");
                accept.WriteLine("Scanner ID,{0}", m_calibr.LongScannerLabel);
                accept.WriteLine("QC Scans done by,Remote Scanner User");
                accept.WriteLine("QC Processing done by,Automatic program");
                accept.WriteLine("Scan,{0}", Path.GetFileName(m_calibr.scanName));
                accept.WriteLine("Scan Time,{0} UTC", m_calibr.scanTime);
                accept.WriteLine("ZENDENIX,{0}", Path.GetFileName(m_calibr.zendenixName));
                accept.WriteLine("ConfKey,{0}", m_calibr.cfgName);
                accept.WriteLine("MarkerDataBase,{0}", Path.GetFileName(m_params.MarkerFileName));
                accept.WriteLine("Application Version,{0}", m_calibr.Version);

				accept.WriteLine();
                accept.WriteLine("Calibration Verification Statistics");

                // The configuration shown drops everything up to and including the first
                // underscore, so "A_B_C" becomes "B_C"; a name without an underscore is kept
                // whole.
                string cfgkey = m_calibr.cfgName;
                if (cfgkey.IndexOf('_') >= 0)
                    cfgkey = cfgkey.Substring(cfgkey.IndexOf('_') + 1);
                accept.WriteLine("Configuration,{0}", cfgkey);

                MFPrintMarkers w = new MFPrintMarkers(defl);
                // The full CSV output is sent to TextWriter.Null, so only the acceptance stream
                // gets data, and the returned statistics are ignored.
                w.SaveCsvByVD3(mset, true, m_params.FindTransForCheck, true, TextWriter.Null, "", "", accept, CalibrationLog);
                
                accept.Write("\r\n\r\nAccepted:\r\nBy:,J Doe\r\nTitle,VP of Manufacturing\r\nDate,{0:d-MMM-yy}\r\n", procdate);
                accept.WriteLine();
                accept.WriteLine();
                accept.WriteLine();
                accept.Write("Signature,");

                accept.WriteLine();
                accept.Close();
            }

            private CalibrationDeflectionStatistics SaveStatistics()
            {
                // scannerId must parse as an int, because int.Parse throws otherwise; ids above
                // 1000000 also get the extra report, in addition to the standard one.
                if (int.Parse(m_calibr.scannerId) > 1000000)
                    SaveBrinotroStatistics();
                // scanPath is joined without a separator, so it must already end with one; scan
                // name "scan01.x" gives "qc_scan01.csv" and "qc_scan01_accept.csv".
                string basename = m_calibr.scanPath + "qc_" + Path.GetFileNameWithoutExtension(m_calibr.scanName);
                string fullCSVFileName = basename+".csv";
                StreamWriter csv = new StreamWriter(fullCSVFileName);
                csv.NewLine = "\r\n";
                StreamWriter accept = new StreamWriter(basename + "_accept.csv");
                accept.NewLine = "\r\n";
                csv.WriteLine("Scan: {0}", m_calibr.scanName);
                csv.WriteLine("Scan Time: {0} UTC", m_calibr.scanTime);
                csv.WriteLine("Old ZENDENIX: {0}", m_calibr.zendenixName);
                csv.WriteLine("ConfKey: {0}", m_calibr.cfgName);
                csv.WriteLine("MarkerDataBase: {0}", m_params.MarkerFileName);
                csv.WriteLine("Application Version: {0}", m_calibr.Version);

                DateTime procdate = DateTime.UtcNow;
                accept.WriteLine("Processing Time,{0:G} UTC", procdate);
                accept.WriteLine("Acceptance procedure Version,'5.13");
                accept.WriteLine("Scanner ID,{0}", m_calibr.LongScannerLabel);
                accept.WriteLine("QC Scans done by,Remote Scanner User");
                accept.WriteLine("QC Processing done by,Automatic program");
                accept.WriteLine("Scan,{0}", Path.GetFileName(m_calibr.scanName));
                accept.WriteLine("Scan Time,{0} UTC", m_calibr.scanTime);
                accept.WriteLine("ZENDENIX,{0}", Path.GetFileName(m_calibr.zendenixName));
                accept.WriteLine("ConfKey,{0}", m_calibr.cfgName);
                accept.WriteLine("MarkerDataBase,{0}", Path.GetFileName(m_params.MarkerFileName));
                accept.WriteLine("Application Version,{0}", m_calibr.Version);
                accept.WriteLine();
                accept.WriteLine("Calibration Verification Statistics");

                string cfgkey = m_calibr.cfgName;
                if (cfgkey.IndexOf('_') >= 0)
                    cfgkey = cfgkey.Substring(cfgkey.IndexOf('_') + 1);
                accept.WriteLine("Configuration,{0}", cfgkey);
                
                MFPrintMarkers w = new MFPrintMarkers(defl);
                // One call fills both writers and returns the collected statistics, or null when
                // it could not produce them.
                MarkerStat W = w.SaveCsvByVD3(mset, true, m_params.FindTransForCheck, true, csv, "", "", accept, CalibrationLog);
                
                accept.Write("\r\n\r\nAccepted:\r\nBy:,J Doe\r\nVP of Manufacturing\r\nDate,{0:d-MMM-yy}\r\n", procdate);
                // Both files are closed before W is checked, so they exist even when the method
                // returns null.
                csv.Close();
                accept.Close();

                if (W==null)
                {
                    LogWin.Default.LogMaint.WriteLine("Can't align, probably wrong base");
                    CalibrationLog.WriteLine("Can't align, probably wrong base");
                    return null;
                }
                // Only the angular averages are scaled from radians to arcseconds; the 1D and 3D
                // distance values are returned in their own units.
                const double radToArcsec = 206264.80624709636;
                return new CalibrationDeflectionStatistics
                {
                    AvErr1D = W.S_D1D.Avg,
                    AvErrAng = W.S_DMirror.Avg*radToArcsec,
                    SDErr3D = W.S_D3D.SQAvg,
                    SDErr1D = W.S_D1D.SQAvg,
                    SDErrAng = W.S_DAng.SQAvg*radToArcsec,
                    AcceptCSV = basename + "_accept.csv",
                    FullCSV = fullCSVFileName
                };

            }

            /// <summary>
            /// Draws the accepted markers on the amplitude picture and saves it in the format given
            /// by the file extension.
            /// </summary>
            private void SaveImageWithMarkers(RSPadCS rspad, string fname, MarkersCorrSet mset,double ampscale)
            {
                // Any failure is caught and logged, so a problem with the image does not stop the
                // check.
                try
                {
                    MemS image = rspad.RSP.GetBedArray("A") as MemS;
                    // When the pad has no "A" array of type MemS, nothing is drawn or saved.
                    if (image == null) return;
                    System.Drawing.Bitmap bm = SaveAmpPicture.ConvertToBMP(image, ampscale);
                    List<MarkerAA> markers = new List<MarkerAA>();
                    foreach (MarkerCorr cmr in mset.Markers)
                    {
                        // Only accepted markers are drawn.
                        if (cmr.status != MarkerCorr.STATUS.STATUS_ACCEPTED)
                            continue;
                        string markerName = cmr.MBase.Name;
                        // Only the first found marker for each base name is kept; later duplicates
                        // are skipped.
                        if (markers.Any(X => X.Name == markerName))
                            continue;
                        MarkerAA m = new MarkerAA(cmr.MFound, markerName);
                        markers.Add(m);
                    }
                    AddMarkersToImage.AddMarkersToBitmapByCS(markers, rspad.CS, bm, 10, true);
                    // The extension without its dot, lower-cased: "_mrk.jpg" gives "jpg"; a name
                    // with no extension makes Substring throw, and the catch below handles it.
                    string dt = Path.GetExtension(fname).Substring(1).ToLower();
                    {
                        LogWin.Default.Log.WriteLine("{0} Marker base found", markers.Count);
                        SaveAmpPicture.SaveBitmap(bm, fname, dt);
                    }
                }
                catch (Exception e)
                {
                    LogWin.Default.Log.WriteLine("{0} Marker pairs found", mbase.Length);
                    LogWin.Default.Log.WriteLine(e.Message);
                }
            }

            /// <summary>
            ///  Find and align markers in one scan
            /// </summary>
            /// <returns></returns>
            private bool FindAndAlignMarkers()
            {
                // A null marker file name switches to detecting marker pairs in the amplitude
                // picture instead of reading a base.
                string basename = m_params.MarkerFileName;
                // The amplitude picture is computed once and used for detection, interactive
                // picking, marker conversion and the saved image.
                RSPadCS ampimage = new MFSubscene(m_calibr._MainScene, new MFFiltersExt()).ComputeAmpPicture(35.0, 40000000, true);
                string[][] sets = null;
                bool sphericalOnly = false;
                if (basename == null)
                {
                    mbase = AlignRectMarkers.GetMarkerPairs(ampimage, m_params.NMarkers * 2);
                    // Without a base file, distance, linear and pan encoder calibration are turned
                    // off in the shared parameters object, and this lasts after the call.
                    m_params.CalibrateDDist = m_params.CalibrateLinear = m_params.CalibratePanEncoder = false;
                    LogWin.Default.Log.WriteLine("{0} Marker pairs found", mbase.Length);
                    // Fewer than 5 detected pairs end the check.
                    if (mbase.Length < 5) return false;
                }
                else
                {
                    mbase = MarkerIO.ReadFile(basename).ToArray();
                    sets = MarkerIO.ReadSets(basename);
                    List<string> comments = MarkerIO.ReadComments(basename);
                    // A "#SphericalOnly" comment line in the base file limits the base to
                    // spherical markers further down.
                    sphericalOnly = comments.Contains("#SphericalOnly");
                }
                // Reset on every call so a later check never starts from an earlier transform.
                trans = Matr.Identity;

                if (m_params.FindTransForCheck)
                {
                    int[,] markers = null;
                    string[] markerNames = null;
                    LogWin.Default.LogMaint.WriteLine("Search Markers");
                    AskCalibrMarkers askMarkers = new AskCalibrMarkers(ampimage, mbase, sets, m_calibr.AskMarkers);
                    markers = askMarkers.GetMarkers(m_params.AutoCalibration, true,true, out markerNames, null);
                    // A null result means no markers were picked or found, so the check stops.
                    if (markers==null)
                    {
                        return false;
                    }
                    LogWin.Default.LogMaint.WriteLine("{0} Markers found", markers.GetLength(0));
                    CalibrationLog.WriteLine("    Search Markers: {0} Markers found", markers.GetLength(0));
                    double errcal;
                    int dc = AlignMarkersForMaint.AlignToMarkers(ampimage, markers, markerNames, 0, defl, mbase, sets, out trans, out errcal);
                    if (trans == null)
                    {
                        LogWin.Default.LogMaint.WriteLine("Can't align markers");
                        CalibrationLog.WriteLine("Can't align markers");
                        return false;
                    }

                    LogWin.Default.LogMaint.WriteLine("Markers Aligned, dcorr={0}, cerr={1:F0}", dc, errcal);
                    CalibrationLog.WriteLine("    Markers Aligned, dcorr={0}, cerr={1:F0}", dc, errcal);
                    // The found transform is inverted before it is passed to InitByBase below.
                    trans = trans.Inverse();
                }

                double distQ = m_params.MarkerQualLimit;
                int start_y = MyMath.IRound(m_calibr._MainProj.PStart);
                uint FOVUnits = (uint)m_calibr._MainProj.Head.GetFOV().Units;

                LogWin.Default.LogMaint.WriteLine("SphericalOnly="+sphericalOnly);
                CalibrationLog.WriteLine("SphericalOnly=" + sphericalOnly);
                if (sphericalOnly)
                {
                    // This filtering comes after the picked-marker alignment, so that alignment
                    // still used the full base.
                    mbase = Array.FindAll(mbase, x => x.Type == MarkerType.Spherical);
                    LogWin.Default.LogMaint.WriteLine("Markers after filtering: " + mbase.Length);
                    CalibrationLog.WriteLine("Markers after filtering: " + mbase.Length);
                }
                mset = new MarkersCorrSet();
                mset.InitByBase(mbase, defl, trans, distQ, start_y, FOVUnits, m_params.FilterOutTopMarkers);

                MFMarkersOptions opt=null;
                // The options file is used only when a name is set and the file exists; otherwise
                // these fixed defaults apply.
                if (m_params.MarkerParametersFileName != null  &&  File.Exists(m_params.MarkerParametersFileName))
                {
                    opt = (MFMarkersOptions)XmlClassHelper.LoadXML(m_params.MarkerParametersFileName,typeof(MFMarkersOptions));
                }
                else
                {
                    opt = new MFMarkersOptions();
                    opt.SSize = 2236962;
                    opt.RMax = 100000;
                    opt.UseCenter = false;
                }
                MarkerAA[] found = m_calibr._MainScene.FindMarkersByCoord(mset.GetGivenMarkers(), opt, new MFFiltersExt(), true);
                string MarkeeFileName = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName) + ".mrk";
                // The raw found markers are saved to the scan's .mrk file before correspondences
                // are set.
                MarkerIO.SaveFile(MarkeeFileName, found, null, false);
                mset.SetFoundMarkers(found);
                if (basename == null)
                {
                    mset.SetFalseBase();
                }
                // mm is built from the correspondence set in the amplitude picture's coordinate
                // system and then replaced by what ShowWithMarkers returns.
                mm = MarkersCorrSet.GetMarkersByMarkersCorrSet(mset, ampimage.CS);
                string[] a = (string[])mm.Names.Clone();
                mm = m_calibr.ShowWithMarkers(ampimage, mm, defl);
                double withPanZero = Math.PI / Math.Pow(2.0, 31.0);
                withPanZero *= -(defl.UPZ + defl.ZPan);
                if (!defl.IsPanInverted())
                    withPanZero = -withPanZero;
                bool ok = MarkersAlign.DoSmartAlign(mset, true, true);

                string imageMarkersFile = m_calibr.scanPath + Path.GetFileNameWithoutExtension(m_calibr.scanName) + "_mrk.jpg";
                SaveImageWithMarkers(ampimage, imageMarkersFile, mset,1);
                ampimage = null;
                // The tilt is checked against the transform produced by the smart alignment; the
                // method returns true whenever it gets this far.
                CheckTilt(mset.Trans);
                return true;
            }

            private void CheckTilt(Matr MM)
            {
                double[,] p = MM.ToDouble();
                // Zeroing row 3, columns 0 to 2, before rebuilding the matrix removes those terms,
                // so only the rest of MM acts on the tilt vector.
                p[3, 0] = p[3, 1] = p[3, 2] = 0.0;
                MM = new Matr(p);
                const double radToCorr = 206264.80624709636;
                // The tilt is mapped through the inverse, and its X and Y are shown in arcseconds
                // with the same factor SaveStatistics uses.
                VD3 V = MM.ApplyInv(ref m_calibr._MainProj.Tilt);
                LogWin.Default.LogMaint.WriteLine("Abs Vert: ({0:F2},{1:F2}) arcsec", radToCorr * V.X, radToCorr * V.Y);
                CalibrationLog.WriteLine("    Abs Vert: ({0:F2},{1:F2}) arcsec", radToCorr * V.X, radToCorr * V.Y);
                TiltRes = m_calibr._MainProj.RawTilt;
                if (TiltRes == null)
                {
                    LogWin.Default.LogEx.WriteLine("No tilt");
                    CalibrationLog.WriteLine("    No tilt");
                    return;
                }
                // Cloned so the rotation below does not change the projection's own RawTilt array.
                TiltRes = (double[])TiltRes.Clone();
                double dAngle = m_calibr._MainProj.GetTiltDelayAngle();
                if (dAngle != 0)
                {
                    // Runs for k = 1 and k = 4 only, turning pairs (1,2) and (4,5) by dAngle to
                    // first order, so the array needs at least 6 entries; x=1, y=0, d=0.001 gives
                    // x=1, y=0.001.
                    for (int k = 1; k <= 4; k += 3)
                    {
                        // The new x is held in x2 because the y update on the next line must still
                        // read the old x.
                        double x2 = TiltRes[k] - TiltRes[k + 1] * dAngle;
                        TiltRes[k + 1] = TiltRes[k + 1] + TiltRes[k] * dAngle;
                        TiltRes[k] = x2;
                    }
                }
                // The third row of the transform serves as the witness vector that the tilt
                // statistics correct and print.
                VD3 Witness = new VD3(p[2, 0], p[2, 1], p[2, 2]);
                MFTiltStat tst = m_calibr._MainProj.TiltStat;
                tst.Correct(ref Witness);
                tst.Print(LogWin.Default.LogMaint);
                tst.Print(CalibrationLog);
            }

            public bool GetTiltResult(out Matr M, out double[] tilt)
            {
                // Runs the full check, so every report and image is written again before the tilt
                // is returned.
                CheckMarkers();
                if (TiltRes == null)
                {
                    M = new Matr();
                    tilt = null;
                    return false;
                }
                double[,] c = mset.Trans.ToDouble();
                // Returns the inverse of the alignment transform from the check just run.
                M = new Matr(c).Inverse();
                tilt = TiltRes;
                return true;
            }

            public static Matr GetBaseTrans(Markers startmrk, MarkerAA[] mbase, string[][] sets)
            {
                // Only the first km scan markers, in Names order, are used, where km is the
                // smaller of the two counts.
                int km = Math.Min(startmrk.Count, mbase.Length);
                VD3[] obj = new VD3[km];
                int j = 0;
                foreach (string name in startmrk.Names)
                {
                    if (j >= km) break;
                    obj[j++] = startmrk[name].Pt3D;
                }
                // With no sets given, a single set made of the first km base names is used.
                if (sets.Length == 0)
                {
                    sets = new string[1][];
                    sets[0] = new string[km];
                    for (j = 0; j < km; ++j)
                        sets[0][j] = mbase[j].Name;
                }
                double dsbest = double.MaxValue;
                Matr Trans = Matr.Identity;
                foreach (string[] X in sets)
                {
                    // Each set is cut to at most km names; a name missing from mbase leaves a
                    // default point in that slot.
                    int m = Math.Min(km, X.Length);
                    VD3[] givenmarkers = new VD3[m], mcs = new VD3[m];
                    for (int k = 0; k < m; ++k)
                    {
                        foreach (MarkerAA mk in mbase)
                        {
                            if (mk.Name == X[k])
                            {
                                givenmarkers[k] = mk.Point3D;
                                break;
                            }
                        }
                        mcs[k] = obj[k];
                    }
                    int[] corr = new int[m];
                    double chi;
                    // GetPerm fills corr with a matching and returns a score; the set with the
                    // lowest score wins.
                    double dc = MarkersCorrSet.GetPerm(m, givenmarkers, mcs, corr, out chi);
                    if (dc < dsbest)
                    {
                        dsbest = dc;
                        VD3[] pts = new VD3[m];
                        for (int k = 0; k < m; ++k)
                        {
                            // Scan points are reordered through corr so pts[k] pairs with
                            // givenmarkers[k] for DoAlign.
                            pts[k] = mcs[corr[k]];
                        }
                        Trans = MarkersAlign.DoAlign(pts, givenmarkers, true);
                    }
                }
                // Logs the square root of the best score; when no set scores below
                // double.MaxValue, Trans stays identity.
                LogWin.Default.LogEx.WriteLine("Dist Error: {0:F0}", Math.Sqrt(dsbest));
                return Trans;

            }
        }
    }
}
