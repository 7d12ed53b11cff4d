using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using melvania.processing.markers;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.work;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.CorrLib;
using norlania.lib.log;
using norlania.lib.system;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.lib.Interfaces;
using System.Linq;

namespace melvania.scanProc.calibrationLib
{
	/// <summary>
	/// Description of CalibrateInFolder.
	/// </summary>
	public class CalibrateInFolder
	{
		public static bool EncryptCLog = false; // public to simplify setting for test

		/// <summary>
		/// Working Folder
		/// </summary>
		protected String m_dir;
		/// <summary>
		/// ZENDENIX input file
		/// </summary>
		protected String m_curZENDENIX;
		/// <summary>
		/// ZENDENIX output file
		/// </summary>
		protected String m_newZENDENIX;
		/// <summary>
		/// Index for temporary RPRs
		/// </summary>
		private int m_temprprIdx = 0;
		/// <summary>
		/// Function for Getting Markers Info from Base
		/// </summary>
		public Func<RSPadCS,int[,]> AskMarkers = Calibrator.DummyAskMarkers;
		/// <summary>
		/// Function for Marker Visualization
		/// </summary>
		public Func<RSPadCS,Markers,SphericalRayDeflector,Markers> ShowWithMarkers = Calibrator.DummyShowWithMarkers;
		/// <summary>
		/// Flag of Calibration was Done
		/// </summary>
		private bool m_CalibrDone = false;
		/// <summary>
		/// Number of Last Calibration (Acceptance?) Error
		/// </summary>
		private double m_err3D;
		private double m_errAng;
		/// <summary>
		/// Flag of Thermal Check was Done
		/// </summary>
		private bool m_QCDone = false;
		/// <summary>
		/// Number of Thermal (? Acceptance ?) Error
		/// </summary>
		private double m_QCerr3D;
		private double m_QCerrAng;
		private double m_QCerrAX;
		private double m_QCerrPh;

		private bool m_NoPanIndex = false;
		private bool m_No357 = false;

		/// <summary>
		/// Error returned during last Tilt Calibration
		/// </summary>
		private double m_TiltErr = -1;

		/// <summary>
		/// Relative (from the first) Deflector Parameters for Last Scan
		/// </summary>
		public double[] GeomChange = null;

		/// <summary>
		/// Delegate to Add Files to Report Folder
		/// </summary>
		public Action<String> AddFileToReport = DummyProcString;

		private Dictionary<String,double[,]> m_ampHFerr = null;

		static void DummyProcString(String x)
		{}

		/// <summary>
		/// Program Version
		/// </summary>
		public String Version = "1.0.0.0";
		/// <summary>
		/// Relative Scan Identification
		/// </summary>
		public String Workplace = "Workplace";
		/// <summary>
		/// Operator Relative Identification
		/// </summary>
		public String Operator = "Automatic Calibration Program";

		/// <summary>
		/// Pattern For Calibration Score Excel File for integration
		/// </summary>
		public String CalibReportPattern = @".\CalibrationReport.xls";
		/// <summary>
		/// Pattern For Thermal Score Excel File for integration
		/// </summary>
		public String QCReportPattern = @".\QCReport.xls";
		private String m_Report;

		/// <summary>
		/// Parameters of Calibration
		/// </summary>
		private CalibrationParams m_pars;
		/// <summary>
		/// Path to Execution of 7Zip (for making archives). May be NULL
		/// </summary>
		public String Exec7Zip = null;
		/// <summary>
		/// Folder for drift log file (and scanner-specific directory)
		/// </summary>
		public String DriftDir = @".\Drifts";
		/// <summary>
		/// "Default" and scanner-specific logs of drift values
		/// </summary>
		public String DriftLogName = null;

		private int m_lastrprnum;
		private String m_scannerLabel;
		private String m_scannerId;
		private String m_initZENDENIX;
		private int m_zendenixVersion;

		/// <summary>
		/// Handler  for delay calculations
		/// </summary>
		private CalcDelay m_calcDelay;

		/// <summary>
		/// First File of Tilt Calibration
		/// </summary>
		private String m_ftilt;
		/// <summary>
		/// Accumulated Tilt Data
		/// </summary>
		private MFCalibrTilt m_ctilt;
		/// <summary>
		/// Log Window Saved to Restore on Close
		/// </summary>
		protected ILogWin m_svLogWin;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_dir"></param>
		/// <param name="_zendenix"></param>
		/// <param name="_par"></param>
		/// <param name="_drift_dir"></param>
		public CalibrateInFolder(String _dir,String _zendenix,CalibrationParams _par,String _drift_dir=null)
		{
			m_dir = _dir;
			m_initZENDENIX = m_curZENDENIX = _zendenix;
			m_pars = _par;
			m_Report = "";
			if(_drift_dir!=null)
			{
				DriftDir = _drift_dir;
			}
			SetLastZENDENIXNum();
			OpenLogWin();
		}

		/// <summary>
		/// Main Calibration Function
		/// </summary>
		/// <param name="fn"></param>
		/// <param name="_regrpr"></param>
		/// <param name="_zph"></param>
		/// <param name="_makereport"></param>
		public void CalibrateMain(String fn,bool _regrpr,bool _zph,bool _makereport)
		{
			double dax = 0;
			AddReport((_zph ? "Zero Phase" : "Deflection") + " Calibration: " + fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(fn);
			CalibrationDeflectionStatistics stat;
			stat = calibrate.CalibrateDeflection(!_zph,true,true);
			if(stat==null)
			{
				calibrate.Close();
				AddReport("Can't Calibrate!");
				throw new CalibrationFailedException();
			}
			if(!stat.HaveUPZ || !stat.Is357)
			{
				AddReport(String.Format("WARNING:{0}{1}",
					stat.HaveUPZ ? "" : " No Pan Index.",
					stat.Is357 ? "" : " Not 357 degrees."
					)
                );
			}
			AddReport(String.Format("Err3D={0:F0} mcm, AngErr={1:F1} arcsec",stat.SDErr3D,stat.SDErrAng));
			AddReport(String.Format("ErrDist={0:F0} mcm, ErrAX={1:F1} arcsec",stat.AvErr1D,stat.AvErrAng));
			if(_makereport)
			{
				m_err3D = stat.SDErr3D;
				m_errAng = stat.SDErrAng;
				GeomChange = stat.ChangeGeometry.Arr;
				m_CalibrDone = true;
				m_QCerrAX = stat.ChangeGeometry.VerticalIndexOffset;
				m_QCerrPh = stat.ChangeGeometry.MarkerPos;
				m_No357 |= !stat.Is357;
				m_NoPanIndex |= !stat.HaveUPZ;
			}

			String str = Path.GetFileName(fn)+", "+stat.ChangeGeometry.GetText(", ");
			AddReport("Name, "+GeomRepr.GetNames(", "));
			AddReport(str);
			AddReport("Azimuth="+stat.Azimuth);
			if(stat.MrkStat!=null)
			{
				foreach(MarkerStatistics ms in stat.MrkStat)
				{
					int fr = ms.Freq;
					int mki = ms.Mrk;
					String burp = String.Format("Marker {0}, Freq {1}: Amp: avg {2:F2} drift {3:F2} var {4:F2} Ph: avg {5:F0} drift {6:F0} var {7:F0}",
					                            mki, fr, ms.AmpAvg, ms.AmpDrift, ms.AmpVar, ms.PhAvg, ms.PhDrift, ms.PhVar);
					AddReport(burp);
				}
			}
			if (stat.XTalkStat != null)
			{
				foreach (var et in stat.XTalkStat)
				{
					int fr = et.Key;
					var v = et.Value;
					String burp = String.Format("XTalk for Freq {0}: NPoints {1:F0} XTX {2:F2} XTY {3:F2} Disp {4:F2} Base {5:F0}", fr, v[0], v[1], v[2], v[3], v[4]);
					AddReport(burp);
				}
			}
			// m_newZENDENIX is the temporary ZENDENIX just written by this calibrator. It is logged whether
			// or not it gets registered.
			SaveParamsToDriftLog(fn,m_newZENDENIX);
			// The acceptance CSV is merged into the spreadsheet and deleted only when the result
			// is both reported and registered. Otherwise the raw CSV is reported.
			if(_makereport && _regrpr && CalibReportPattern!=null)
			{
				String tn = Path.Combine(Path.GetDirectoryName(stat.AcceptCSV),
				                         "Acceptance Calibration "
				                         +calibrate.ScannerLabel
				                         +".xls"
				                        );
				MergeXLS.AddToXLS(CalibReportPattern,stat.AcceptCSV,tn,8);
				File.Delete(stat.AcceptCSV);
				AddFileToReport(tn);
			} else
			{
				AddFileToReport(stat.AcceptCSV);
			}
			AddFileToReport(stat.FullCSV);
			if(stat.DDistCSV!=null)
			{
				AddFileToReport(stat.DDistCSV);
			}
			if(!_zph)
			{
				// For deflection scans the index error is the negated sum of the vertical index
				// offset and VEncX2. For zero-phase scans the average angular error is used
				// instead.
				dax = -stat.ChangeGeometry.VerticalIndexOffset-stat.ChangeGeometry.VEncX2;
			} else
			{
				dax = stat.AvErrAng;
			}
			if(_regrpr)
			{
				LogWin.Default.LogMaint.WriteLine("Register: oldZENDENIX={0}, newZENDENIX={1}",m_curZENDENIX,m_newZENDENIX);
				m_curZENDENIX = m_newZENDENIX;
			}
			if(!_zph)
			{
				SaveErrorsToLog(false,stat);
			}
			double delres;
			double delbase;
			int waveln;
			if(!_zph)
			{
				calibrate.GetDelayInfo(out delres,out waveln,out delbase);
				if(m_calcDelay==null)
				{
					m_calcDelay = new CalcDelay();
				}
				// A registered scan already has its index error written into the new ZENDENIX, so it
				// adds zero here. Only unregistered scans add their measured dax to the delay fit.
				m_calcDelay.AddPoint(_regrpr ? 0 : dax,delres,waveln);
				m_calcDelay.SetOrigDelay(delbase);
			}
			calibrate.Close();
		}

		/// <summary>
		/// Amplitude Depending Calibration
		/// </summary>
		/// <param name="_fn"></param>
		/// <param name="_pics"></param>
		public void CalibrateAmpCorr(String _fn, List<String> _pics)
		{
			if(m_pars.AmpMarkerFileName==null)
			{
				AddReport("Missing AmpMarkers file name");
				throw new CalibrationFailedException("Missing AmpMarkers file name");
			}
			AddReport("Amplitude Dependency Calibration: "+_fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(_fn);
			CalibrationAmpStatistics stat2 = null;
			stat2 = calibrate.CalibrateAmpDependency();
			if(stat2==null)
			{
				calibrate.Close();
				AddReport("Can't Calibrate!");
				throw new CalibrationFailedException();
			}

			foreach(var str in stat2.OutFiles)
			{
				_pics.Add(str);
			}
			LogWin.Default.LogMaint.WriteLine("Register: oldZENDENIX={0}, newZENDENIX={1}",m_curZENDENIX,m_newZENDENIX);
			m_curZENDENIX = m_newZENDENIX;

			double[] disp = stat2.CalculateDisp();
			String txt = "Deviation after AmpCorr:";
			foreach(var d in disp)
			{
				txt += " " + d.ToString("F2");
			}

			AddReport(txt);

			SaveAmpErrorsToLog(stat2);

			if(m_ampHFerr==null)
			{
				m_ampHFerr = new Dictionary<string, double[,]>();
			}
			String cn = stat2.ConfName;
			// The key is the text after the last '_' in the configuration name. Dictionary.Add
			// throws if two amplitude calibrations give the same suffix.
			m_ampHFerr.Add(cn.Substring(cn.LastIndexOf('_')+1), stat2.GetHFStat());

			calibrate.Close();
		}

		/// <summary> Amplitude Depending Calibration
		/// </summary>
		/// <param name="_fn"></param>
		public void CalibrateAmpCorr(String _fn)
		{
			// This variant reports through named shared memory instead of the text report. The
			// picture names go to the segment named after the file, and the report text goes to
			// the segment named after the file plus "Report".
			SharedMem rep = new SharedMem(_fn+"Report", false, 1024*100, false);
			SharedMem pics = new SharedMem(_fn, false, 100 * 1024, false);
			if(m_pars.AmpMarkerFileName==null)
			{
				rep.Write("Missing AmpMarkers file name");
				throw new CalibrationFailedException("Missing AmpMarkers file name");
			}
			rep.Write("Amplitude Dependency Calibration: "+_fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(_fn);
			CalibrationAmpStatistics stat = null;
			stat = calibrate.CalibrateAmpDependency();
			if(stat==null)
			{
				calibrate.Close();
				rep.Write("Can't Calibrate!");
				throw new CalibrationFailedException();
			}

			foreach(var str in stat.OutFiles)
			{
				pics.Write(str);
			}
			LogWin.Default.LogMaint.WriteLine("Register: oldZENDENIX={0}, newZENDENIX={1}",m_curZENDENIX,m_newZENDENIX);
			m_curZENDENIX = m_newZENDENIX;

			double[] disp = stat.CalculateDisp();
			String txt = "Deviation after AmpCorr:";
			foreach(var d in disp)
			{
				txt += " " + d.ToString("F2");
			}

			rep.Write(txt);

			SaveAmpErrorsToLog(stat);

			if(m_ampHFerr==null)
			{
				m_ampHFerr = new Dictionary<string, double[,]>();
			}
			String cn = stat.ConfName;
			m_ampHFerr.Add(cn.Substring(cn.LastIndexOf('_')+1), stat.GetHFStat());

			calibrate.Close();
		}

		/// <summary>
		/// Close AmpCalibrations and Write Global HF Statistics
		/// </summary>
		/// <returns></returns>
		public String CloseAmpCalibr()
		{
			String pic_name = Path.Combine(m_dir,"amp_disparity.png");
			// Returns null when the HF statistics could not be saved, for example when no
			// amplitude calibration has run and m_ampHFerr is still null.
			if(!SaveAmpDependency.SaveHFDisp(m_ampHFerr, pic_name))
			{
				return null;
			}
			return pic_name;
		}

		/// <summary>
		/// Back XTalks Calibration
		/// </summary>
		/// <param name="_fn"></param>
		/// <param name="_saveZENDENIX"></param>
		public void CalibrateBackXT(String _fn,bool _saveZENDENIX)
		{
			AddReport("Back XTalk Calibration: "+_fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(_fn);
			PhasePT res = new PhasePT();
			// BackXTX and BackXTY are stored even when the calibration failed. The failure only
			// throws when the result was meant to be saved to the ZENDENIX.
			bool b = calibrate.CalibrateBackXT(_saveZENDENIX,out res);
			AddReport(String.Format("BackXTX=({0:F6},{1:F6})",res.X,res.Y));
			BackXTX=res.X;
			BackXTY=res.Y;
			if(_saveZENDENIX)
			{
				if(!b)
				{
					calibrate.Close();
					AddReport("Can't Calibrate!");
					throw new CalibrationFailedException();
				}
				LogWin.Default.LogMaint.WriteLine("Register: oldZENDENIX={0}, newZENDENIX={1}",m_curZENDENIX,m_newZENDENIX);
				m_curZENDENIX = m_newZENDENIX;
			}
			calibrate.Close();
		}

		/// <summary>
		/// Getter for Properties
		/// </summary>		
		public double Err3D
		{
			get { return m_err3D; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double ErrAng
		{
			get { return m_errAng; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double QCErr3D
		{
			get { return m_QCerr3D; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double QCErrAng
		{
			get { return m_QCerrAng; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double QCErrAX
		{
			get { return m_QCerrAX; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double QCErrPh
		{
			get { return m_QCerrPh; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public double TiltErr
		{
			get { return m_TiltErr; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public bool CalibrDone
		{
			get{ return m_CalibrDone; }
			set{ m_CalibrDone = value; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public bool QCDone
		{
			get{ return m_QCDone; }
		}
		/// <summary>
		/// Getter for !!! OUT !!! Parameters
		/// </summary>
		public double BackXTX
		{
			get;set;
		}
		/// <summary>
		/// Getter for !!! OUT !!! Parameters
		/// </summary>
		public double BackXTY
		{
			get;set;
		}
		/// <summary>
		/// Getter for Properties. !!!May Be NULL!!!
		/// </summary>
		public String ScannerLabel
		{
			get { return m_scannerLabel; }
		}
		/// <summary>
		/// Getter for Properties. !!!May Be NULL!!!
		/// </summary>
		public String ScannerId
		{
			get { return m_scannerId; }
		}
		/// <summary>
		/// Getter for Properties
		/// </summary>
		public int ZENDENIXVersion
		{
			get { return m_zendenixVersion; }
		}

		/// <summary>
		/// Ext to Set Current ZENDENIX Base for Consecutive Calibration
		/// </summary>
		/// <param name="_r"></param>
		public void Update_CurZENDENIX(String _r)
		{
			m_curZENDENIX = m_newZENDENIX = _r;
		}

		/// <summary>
		/// Text of Pan Index Warnings. NULL if there were none
		/// </summary>
		public String PanIdxError
		{
			get
			{
				if(!m_No357 && !m_NoPanIndex)
				{
					return null;
				}
				String txt = "";
				if(m_NoPanIndex)
				{
					txt = " No Pan Index!";
				}
				if(m_No357)
				{
					txt += " Not 357 deg!";
				}
				// This drops the leading space added before the first warning. It is only reached
				// when at least one flag is set, so txt is never empty here.
				return txt.Substring(1);
			}
		}

		/// <summary>
		/// Calibration Check
		/// </summary>
		/// <param name="_fn"></param>
		/// <param name="_sendstat"></param>
		public void CheckMain(String _fn,bool _sendstat)
		{
			AddReport("Calibration Check: "+_fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(_fn);
			CalibrationDeflectionStatistics stat = calibrate.CheckMarkers();
			if(stat==null)
			{
				calibrate.Close();
				AddReport("Can't Check!");
				throw new CalibrationFailedException();
			}
			if(!stat.HaveUPZ || !stat.Is357)
			{
				AddReport(String.Format("WARNING:{0}{1}",
					stat.HaveUPZ ? "" : " No Pan Index.",
					stat.Is357 ? "" : " Not 357 degrees."
					)
				);
			}
			AddReport(String.Format("Err3D={0:F0} mcm, AngErr={1:F1} arcsec",stat.SDErr3D,stat.SDErrAng));
			AddReport(String.Format("ErrDist={0:F0} mcm, ErrAX={1:F1} arcsec",stat.AvErr1D,stat.AvErrAng));
			if(_sendstat)
			{
				m_QCerr3D = stat.SDErr3D;
				m_QCerrAng = stat.SDErrAng;
				m_QCerrAX = stat.AvErrAng;
				m_QCerrPh = stat.AvErr1D;
				m_QCDone = true;
				m_No357 |= !stat.Is357;
				m_NoPanIndex |= !stat.HaveUPZ;
				// Units with an ID above 1000000 also get a partner CSV next to the acceptance
				// CSV. int.Parse throws if the scanner ID is not numeric.
				if(int.Parse(calibrate.Calibrator.scannerId)>1000000)
				{
					String partnerCSV = stat.AcceptCSV.Substring(0,stat.AcceptCSV.LastIndexOf("."))+"_brinotro.csv";
					Console.WriteLine(partnerCSV);
					AddFileToReport(partnerCSV);
				}
				if(QCReportPattern!=null)
				{
					String tn = Path.Combine(Path.GetDirectoryName(stat.AcceptCSV),
					                         "Acceptance QC "
					                         +calibrate.ScannerLabel
					                         +Path.GetExtension(QCReportPattern)
					                        );
					// The merged spreadsheet step can be turned off by configuration. With the step
					// off the CSV is kept and reported instead of the spreadsheet.
					if(AppConfig.GetBool("UseModifyXLS",true))
					{
						MergeXLS.AddToXLS(QCReportPattern,stat.AcceptCSV,tn,11);
						File.Delete(stat.AcceptCSV);
						AddFileToReport(tn);
					} else
					{
						AddFileToReport(stat.AcceptCSV);
					}
				} else
				{
					AddFileToReport(stat.AcceptCSV);
				}
			}
			AddFileToReport(stat.FullCSV);
			SaveErrorsToLog(true,stat);
			calibrate.Close();
		}

		/// <summary>
		/// Use Markers File from Working Folder or Recalculate It from Markers Scan
		/// </summary>
		public void CheckExternalMarkerBase()
		{
			String[] mrkFiles = Directory.GetFiles(m_dir,"*.mrk");
			// An existing .mrk file in the working folder takes priority. Recalculation runs only
			// when none exists and markers.c3d is present.
			if(mrkFiles.Length!=0)
			{
				m_pars.MarkerFileName = mrkFiles[0];
				AddReport("Markers file used: "+mrkFiles[0]);
				return;
			}
			String mrkName = Path.Combine(m_dir,"$$markers.mrk");
			String scanName = Path.Combine(m_dir,"markers.c3d");
			if(!File.Exists(scanName))
			{
				return;
			}
			Console.WriteLine("Markers recalculation");
			CalibrateByFile calibrate = MakeCalibratorByFile(scanName,true);
			bool found = calibrate.FindAndSaveMarkers(mrkName);
			Console.WriteLine("Markers recalculation - {0}",found ? "Successful" : "Failed");
			if(found)
			{
				m_pars.MarkerFileName = mrkName;
			}
		}

		/// <summary>
		/// To Avoid Unreal Messages about System Logging.
		/// Change Log Name and Suppress Diagnostic Messages.
		/// </summary>
		protected virtual void OpenLogWin()
		{
			NORLANIALog.UseNorlaniaLog = false;

			String fn = Path.Combine(m_dir,"CLog.log");
			// A read-only log would make StreamWriter throw later, so it is rejected here with a
			// clear message.
			if(File.Exists(fn) && (File.GetAttributes(fn) &FileAttributes.ReadOnly)!=0)
			{
				throw new Exception("File "+fn+" is readonly");
			}
			StreamWriter sw;
			if (EncryptCLog)
			    sw = new StreamWriter(new EncryptedStream(fn, true));
			else
			    sw = new StreamWriter(fn);
			    
			sw.NewLine = "\r\n";
			m_svLogWin = LogWin.Default;
			LogWin dedlog = m_svLogWin as LogWin;
			// The previous default log is kept so that CloseLogWin can restore it. It is also
			// passed on as the progress target.
			LogWin.Default = new LogWin(sw,sw,(IProgress1)dedlog);

			Version ver = Assembly.GetEntryAssembly().GetName().Version;
			LogWin.Default.Log.WriteLine("Version: {0}", ver.ToString());
			LogWin.Default.Log.Flush();
		}

		private void SaveErrorsToLog(bool qcheck, CalibrationDeflectionStatistics stat)
		{
			// This named mutex is shared by all three drift and error log writers across
			// processes, so that concurrent runs do not interleave CSV lines. The empty catch also
			// lets the wait continue when the mutex was abandoned by another process.
			using(var mut = new System.Threading.Mutex(false, "AutoCalibrationDrifts")) // only one thread can access to this section
			{
				try
				{
					mut.WaitOne();
				} catch { }

				String fn = Path.Combine(DriftDir, qcheck ? "QCheckErrors.csv" : "CalibrErrors.csv");
				StreamWriter sw = null;
				if(!File.Exists(fn))
				{
					sw = new StreamWriter(fn);
					String title = "Unit,Date,Config,Err3D,Err1D,ErrAng,";
					if(!qcheck)
					{
						title += "XTH,XTD";
					} else
					{
						title += "Avg1D,AvgVAng";
					}
					sw.WriteLine(title);
				} else
				{
					sw = new StreamWriter(fn,true);
				}

				String str = String.Format("{0},{1},{2},{3:F2},{4:F2},{5:F2}",
				                           m_scannerId,
				                           stat.ScanDate,
				                           stat.ConfName,
				                           stat.SDErr3D,
				                           stat.SDErr1D,
				                           stat.SDErrAng);
				if(qcheck)
				{
					str += String.Format(",{0:F2},{1:F2}",
					                     stat.AvErr1D,
					                     stat.AvErrAng);
				} else if(!qcheck && stat.XTalkStat!=null)
				{
					// Only the highest frequency's crosstalk is logged. XTH is the magnitude of
					// (XTX, XTY) and XTD is the dispersion.
					int maxf = -1;
					double[] stat0 = null;
					foreach(KeyValuePair<int,double[]> et in stat.XTalkStat)
					{
						if(et.Key>maxf)
						{
							maxf = et.Key;
							stat0 = et.Value;
						}
					}
					if(stat0!=null)
					{
						str += String.Format(",{0:F2},{1:F2}", MyMath.pyth(stat0[1],stat0[2]),stat0[3]);
					}
				}
				sw.WriteLine(str);
				sw.Close();

				mut.ReleaseMutex();
			}
		}

		private void SaveAmpErrorsToLog(CalibrationAmpStatistics stat)
		{
			using(var mut = new System.Threading.Mutex(false, "AutoCalibrationDrifts")) // only one thread can access to this section
			{
				try
				{
					mut.WaitOne();
				} catch { }

				String fn = Path.Combine(DriftDir, "AmpCalibErrors.csv");
				StreamWriter sw = null;
				if(!File.Exists(fn))
				{
					sw = new StreamWriter(fn);
					String title = "Unit,Date,Config,F0,F1,F2,F3,FH";
					sw.WriteLine(title);
				} else
				{
					sw = new StreamWriter(fn,true);
				}

				double[] vals = stat.CalculateDisp();
				int nVals = vals.Length;
				String str = String.Format("{0},{1},{2}",
				                           m_scannerId,
				                           stat.ScanDate,
				                           stat.ConfName);
				for(int i=0;i<nVals;i++)
				{
					// Before the last value, empty cells are added so that the last value always
					// lands in the FH column. For example, with 3 values the line gets F0, F1, two
					// blank cells, then FH.
					if(i==nVals-1 && nVals<5)
					{
						for(int j=nVals;j<5;j++) // set empty fractions for harmonics absense
						{
							str += ",";
						}
					}
					str += "," + vals[i].ToString("F2");
				}
				sw.WriteLine(str);
				sw.Close();

				mut.ReleaseMutex();
			}
		}

		private void SaveParamsToDriftLog(String _scanName,String _zendenixName)
		{
			using(var mut = new System.Threading.Mutex(false, "AutoCalibrationDrifts")) // only one thread can access to this section
			{
				try
				{
					mut.WaitOne();
				} catch { }

				IPrvContent prv = new RelPrvContent(_zendenixName, false);
				// The first call, made from the constructor through SetLastZENDENIXNum, reads the unit
				// identity from the ZENDENIX. It also fixes the per-scanner drift log name. Later calls
				// reuse that name and the scanner fields.
				if(DriftLogName==null) // first time needs unit info
				{
					m_scannerLabel = prv.ScannerIdentification().ScannerLabel;
					m_scannerId = prv.ScannerIdentification().ScannerId;
					m_zendenixVersion = prv.ScannerIdentification().ZENDENIXVersion;
					String parent = Path.GetDirectoryName(m_dir);
					if(!Directory.Exists(DriftDir))
					{
						Directory.CreateDirectory(DriftDir);
					}
					DriftLogName = Path.Combine(DriftDir,"drift_"+m_scannerLabel+".csv");
				}
				bool qsetheader = !File.Exists(DriftLogName);
				StreamWriter sw = new StreamWriter(DriftLogName,true);
				if(qsetheader)
				{
					String header = "Folder,Name,"+GeomRepr.GetNames(",")+",XTH,XTD";
					sw.WriteLine(header);
				}
				
				IPrvConfiguration conf = prv.GetConfiguration(prv.DefaultConfigName);
				// An early return here closes the writer and releases the mutex first. The using
				// block still disposes the mutex.
				if(conf==null)
				{
					sw.Close();
					mut.ReleaseMutex();
					return;
				}
				RayInfoEx rie = new RayInfoEx();
				conf.PushInformation(rie);
				SphericalRayDeflector srd = (SphericalRayDeflector)(rie.Deflector);
				int ax = srd.AX;
				double[] fourier = srd.Fourier;
				int[] pan = srd.PanCorr;
				// The last frequency corrector is used for the wavelength and zero phase.
				IRayCorrData cd = rie.Corrector(rie.NFreqs()-1);
				int wl = cd.WaveLength;
				// The zero phase is reduced into the range [0, wl). The % operator keeps the sign
				// of a negative value, so wl is added back: for example -30 % 360 = -30, which
				// becomes 330.
				int zp = cd.ZPhase % wl;
				if(zp<0)
				{
					zp += wl;
				}
				double mpos = 0;
				if(cd.MarkerData!=null && cd.MarkerData.Length>1)
				{
					mpos = MyMath.Fraction(cd.MarkerData[1],wl);
				}
				GeomRepr gr = new GeomRepr(fourier,pan,srd.LPanCorr,ax);
				gr.AddZPh(zp);
				gr.SetMarkerPos(mpos);
				String sgr = gr.GetText(",");
				sw.WriteLine("{0},{1},{2}",Path.GetFileName(m_dir),Path.GetFileName(_scanName??_zendenixName),sgr);
				sw.Flush();
				sw.Close();

				// The mutex is held one extra second after writing, before it is released.
				System.Threading.Thread.Sleep(1000);
				mut.ReleaseMutex();
			}
		}

		/// <summary>
		/// Close Log File and Restore Old One
		/// </summary>
		protected virtual void CloseLogWin()
		{
			LogWin.Default.Log.Close();
			// If no previous log was saved, an empty writer is installed so that later log calls
			// still work.
			LogWin.Default = m_svLogWin ?? new LogWin(TextWriter.Null);
			m_svLogWin = null;
			if(DriftLogName!=null)
			{
				AddFileToReport(DriftLogName);
			}
		}

		/// <summary>
		/// Write Report to Special File
		/// And Create Report File For Send
		/// </summary>
		private string SaveReport()
		{
			AddReport("Last ZENDENIX created: "+m_curZENDENIX);
			String rez = SaveReport(m_Report, m_dir);
			// The report is cleared after saving, so later AddReport calls start a new text.
			m_Report = null;
			return rez;
		}

		public static string SaveReport(string _txt, string _dir)
		{
			String fn = Path.Combine(_dir,"CalibrationReport.txt");
			StreamWriter sw = new StreamWriter(fn);
			// Report lines are joined with "\n" by AddReport. They are turned into CRLF for the
			// file.
			sw.Write(_txt.Replace("\n", "\r\n"));
			sw.Close();
			return fn;
		}

		/// <summary>
		/// Add New Line to Report
		/// </summary>
		/// <param name="_line"></param>
		public virtual void AddReport(String _line)
		{
			m_Report += _line+"\n";
			Console.WriteLine(DateTime.Now+": "+_line);
		}

		/// <summary>
		/// Needs to Find Last Indexed Temporary File and To Have Drifts Log Access
		/// </summary>
		public void SetLastZENDENIXNum()
		{
			// This has to run before the history lookup, because it fills m_scannerLabel, which
			// names the history XML.
			SaveParamsToDriftLog(null,m_curZENDENIX);
			m_lastrprnum = CalibHist.GetZendenixNum(m_curZENDENIX);
			String hist = Path.Combine(DriftDir,m_scannerLabel+".xml");
			// The next ZENDENIX number follows the larger of the number in the current ZENDENIX name and the
			// last ID recorded in the unit history. This keeps numbers from being reused.
			m_lastrprnum = Math.Max(m_lastrprnum,CalibHist.LastZENDENIXId(hist));
		}

		/// <summary>
		/// Extension to Save Unit History
		/// </summary>
		/// <param name="_rprres"></param>
		/// <param name="_Err3D"></param>
		/// <param name="_QCErr3D"></param>
		public void SaveRecordLine(String _rprres,double _Err3D,double _QCErr3D)
		{
			DateTime dt = DateTime.Now;
			String sdt = String.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}",dt.Year,dt.Month,dt.Day,dt.Hour,dt.Minute);
			String fn = CalibHist.AddRecordLine(m_scannerLabel,
			                                    sdt,
			                                    m_dir,
			                                    DriftDir,
			                                    Path.GetFileNameWithoutExtension(m_initZENDENIX),
			                                    _rprres==null ? null : Path.GetFileNameWithoutExtension(_rprres),
			                                    _Err3D,
			                                    _QCErr3D,
			                                    m_lastrprnum);
			if(fn!=null)
			{
				AddFileToReport(fn);
			} else
			{
				AddReport("Can't save XML!");
			}
		}
		
		public String GetNewZENDENIXName()
		{
			// This increments the counter, so each call returns a new numbered name.
			return CalibHist.SetZendenixNum(m_initZENDENIX,++m_lastrprnum);
		}

		/// <summary>
		/// Close Action
		/// </summary>
		/// <param name="_zendenixName"></param>
		/// <param name="_report"></param>
		public void Close(out String _zendenixName,ref String _report)
		{
			CloseLogWin();
			_report = _report + m_Report;
			_zendenixName = m_curZENDENIX;
		}

		/// <summary>
		/// 7Zip Producing Function
		/// </summary>
		/// <param name="_exec"></param>
		/// <param name="_zip"></param>
		/// <param name="_filelist"></param>
		/// <returns></returns>
		public static string MakeZip(string _exec,string _zip,List<String> _filelist)
		{
			String fnlist = Path.Combine(Path.GetDirectoryName(_zip),"zipfiles.txt");
			StreamWriter sw = new StreamWriter(fnlist);
			sw.NewLine = "\r\n";
			foreach(String s in _filelist)
			{
				sw.WriteLine(s);
			}
			sw.Close();		
			if(File.Exists(_zip))
			{
				File.Delete(_zip);
			}
			String ret = null;
			if(_exec!=null)
			{
				System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo();
				si.FileName = _exec;
				// The 7-Zip "a" command adds every file from the list file. Quoting keeps paths
				// that contain spaces intact.
				si.Arguments = @"a """+_zip+@""" @"""+fnlist+@"""";
				System.Diagnostics.Process p = System.Diagnostics.Process.Start(si);
				p.WaitForExit();
				if(File.Exists(_zip))
				{
					ret = _zip;
				}
				// The list file is only deleted when an executable was given. Without one, no
				// archive is made and null is returned.
				File.Delete(fnlist);
			}
			return ret;
		}

		/// <summary>
		/// Needed in Amplitude Calibration to Set Thourough Delay Calculation
		/// </summary>
		public void ResetDelay()
		{
			m_calcDelay = new CalcDelay();
		}

		/// <summary>
		/// Report Accumulated Delay and Apply It to ZENDENIX if Needed
		/// </summary>
		/// <param name="qsaverpr"></param>
		/// <param name="_fn"></param>
		public void SaveDelayInfo(bool qsaverpr,String _fn)
		{
			double dax;
			double del = GetDelayInfo(out dax);
			if(qsaverpr)
			{
				CalibrateByFile calibrate = MakeCalibratorByFile(_fn);
				// The delay and the negated index error are written into a new temporary ZENDENIX,
				// which then becomes current.
				calibrate.ApplyDelay(del,-dax);
				m_curZENDENIX = m_newZENDENIX;
				calibrate.Close();
			}
		}

		/// <summary>
		/// Calculate Delay and Index Error from Accumulated Data
		/// </summary>
		/// <param name="_dax">Calculated Index Error</param>
		/// <returns>Calculated Delay</returns>
		private double GetDelayInfo(out double _dax)
		{
			bool qok = false;
			double del = 0;
			_dax = 0;
			if(m_calcDelay!=null)
			{
				qok = m_calcDelay.GetDelay(out del,out _dax);
			}
			if(!qok)
			{
				AddReport("No Delay Information");
			} else
			{
				AddReport(String.Format("Delay: {0:F0}, DAX={1:F1} arcsec",del,_dax));
			}
			return del;
		}

		/// <summary>
		/// Begin Tilt Calibration
		/// </summary>
		public void StartCalibrateTilt()
		{
			AddReport("Tilt Calibration");
			m_ftilt = null;
			m_ctilt = null;
		}

		/// <summary>
		/// Add Scan to Tilt Calibration
		/// </summary>
		/// <param name="fn"></param>
		public void AddTilt(String fn)
		{
			if(m_ftilt==null)
			{
				m_ftilt = fn;
			}
			AddReport("Add Tilt: "+fn);
			CalibrateByFile calibrate = MakeCalibratorByFile(fn);
			// m_ctilt starts as null and is built up across the scans of the tilt calibration. The
			// first file added is used to finish it.
			calibrate.AddTilt(ref m_ctilt);
			calibrate.Close();
		}

		/// <summary>
		/// Finish Tilt Calibration
		/// </summary>
		/// <param name="_regrpr"></param>
		public void EndCalibrateTilt(bool _regrpr)
		{
			if(m_ctilt==null)
			{
				AddReport("Can't Calibrate!");
				return;
			}
			CalibrateByFile calibrate = MakeCalibratorByFile(m_ftilt);
			if(calibrate==null)
			{
				return;
			}
			TiltCalibrationStatistics stat = null;
			stat = calibrate.CalibrateTilt(m_ctilt,false);
			if(stat==null)
			{
				calibrate.Close();
				AddReport("Can't finish tilt calibration!");
				throw new CalibrationFailedException();
			}
			AddReport(String.Format("Average errors: ({0:F2},{1:F2}) arcsec, Max errors: ({2:F2},{3:F2}) arcsec",
			                        stat.AvErrX, stat.AvErrY, stat.MaxErrX, stat.MaxErrY));
			// The tilt error is the magnitude of the average X and Y errors. It stays -1 until a
			// tilt calibration finishes.
			m_TiltErr = MyMath.pyth(stat.AvErrX,stat.AvErrY);
			AddReport(String.Format("Base Vertical direction: ({0:F2},{1:F2})",stat.VDirX,stat.VDirY));
			if(_regrpr)
			{
				LogWin.Default.LogMaint.WriteLine("Register: oldZENDENIX={0}, newZENDENIX={1}",m_curZENDENIX,m_newZENDENIX);
				m_curZENDENIX = m_newZENDENIX;
			}
			calibrate.Close();
		}

		/// <summary>
		/// Create Calibrator for Scan File with Next Temporary ZENDENIX as Output
		/// </summary>
		/// <param name="fn"></param>
		/// <param name="useRPRfromFile"></param>
		/// <returns></returns>
		private CalibrateByFile MakeCalibratorByFile(String fn,bool useRPRfromFile=false)
		{
			CalibrateByFile calibrate = null;
			try
			{
				// useRPRfromFile passes a null ZENDENIX so that the scan's own ZENDENIX is used. The markers
				// recalculation needs this because no calibrated ZENDENIX is needed for it.
				calibrate = new CalibrateByFile(fn,useRPRfromFile ? null : m_curZENDENIX,m_pars);
			} catch
			{
				AddReport(String.Format("Failed to open {0} or {1}",m_curZENDENIX,fn));
				throw;
			}
			calibrate.Calibrator.AskMarkers = AskMarkers;
			calibrate.Calibrator.ShowWithMarkers = ShowWithMarkers;
			calibrate.Calibrator.Version = Version;
			calibrate.Calibrator.Operator = Operator;
			calibrate.Calibrator.Workplace = Workplace;
			// Every calibrator writes to a new temporary file $$000.zendenix, $$001.zendenix and so on, next
			// to the initial ZENDENIX. m_newZENDENIX always names the output of the latest calibrator.
			// m_curZENDENIX moves to it only after a step registers that output.
			calibrate.NewZENDENIX = m_newZENDENIX = Path.Combine(Path.GetDirectoryName(m_initZENDENIX),
			                                           String.Format("$${0:D3}.zendenix",m_temprprIdx++));
			return calibrate;
		}
	}

	/// <summary>
	/// Class for Digital Delay Calculation
	/// </summary>
	class CalcDelay
	{
		/// <summary>
		/// RMS Coefficients
		/// </summary>
		double m00, m01, m02, m11, m12;
		/// <summary>
		/// The Beginning Delay
		/// </summary>
		double dt0;

		/// <summary>
		/// Default
		/// </summary>
		internal CalcDelay()
		{
			m00 = m01 = m02 = m11 = m12 = dt0 = 0;
		}

		/// <summary>
		/// Accumulate Data for One Scan
		/// </summary>
		/// <param name="_dax">Index Error According to One Frame Duration</param>
		/// <param name="_vres">Calculated Digital Delay in Internal Pixels</param>
		/// <param name="_ww">Wawelength used for Calculation</param>
		internal void AddPoint(double _dax,double _vres,int _ww)
		{
			// Each scan adds one point (cDel, dax) to a least-squares fit dax = del*cDel + b. cDel
			// = 3600/vres/ww; for example vres=10 and ww=360 give cDel=1.0.
			double cDel = 3600.0 / _vres / _ww;
			m00 += cDel * cDel;
			m01 += cDel;
			m02 += _dax * cDel;
			m11 += 1;
			m12 += _dax;
			LogWin.Default.LogMaint.WriteLine("AddDelayPoint: Cdel={0} dAx={1}",cDel,_dax);
		}

		/// <summary>
		/// Calculate Delay and Index Error
		/// </summary>
		/// <param name="_del">Calculated Delay</param>
		/// <param name="_dax">Calculated Index Error</param>
		/// <returns></returns>
		internal bool GetDelay(out double _del, out double _dax)
		{
			// Determinant of the 2x2 normal equations. It is zero with fewer than two points, or
			// when every point has the same cDel, so the fit needs at least two scans with
			// different resolution or wavelength.
			double det = m00 * m11 - m01 * m01;
			if (det < 0.000001)
			{
				// On failure the delay reported is the original delay alone and the index error is
				// zero, so the caller still gets a usable value.
				_del = dt0;
				_dax = 0;
				return false;
			}
			// Cramer's rule gives the slope (delay change) and the intercept (index error). The
			// slope is then added to the original delay, because the result is the total delay and
			// not only the change.
			_del = (m02 * m11 - m12 * m01) / det;
			_dax = (m00 * m12 - m01 * m02) / det;
			_del = dt0 + _del;
			return true;
		}
		/// <summary>
		/// We need to know original Delay to show total Delay changes
		/// </summary>
		/// <param name="p">Original Delay</param>
		internal void SetOrigDelay(double p)
		{
			dt0 = p;
		}
	}
}
