/*
 * Defines the final steps of a scan conversion: saving a picture, searching for markers and saving
 * a cloud, plus a coordinator that sets their order. SearchMarkersPrm.Finish detects markers, may
 * realign them to a reference marker file, and passes the resulting transform to
 * AfterMarkersTask.MarkersReady. SaveCloudPrm.Finish passes its cloud to
 * AfterMarkersTask.CloudReady. CloudReady either saves the cloud at once or holds it until the
 * markers have arrived, and, when camera improvement is on, the btx cloud as well. The actual
 * saving happens in SaveCloudPrm.Finish2, which places the camera, builds a colour function and
 * writes or converts the output format.
 */
using System;
using System.Collections.Generic;
using melvania.processing.mflib.common;
using System.Drawing;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using System.IO;
using melvania.processing.mflib.work;
using melvania.processing.mflib.helper;
using melvania.processing.camera;
using melvania.DxExport;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.processing.markers.io;
using melvania.processing.markers.align;

namespace melvania.c3d2ptx
{
	/// <summary>
	/// Holds finished clouds until the marker transform and camera placement are known, then saves
	/// them through Finish2. The btx cloud is kept apart because it is the only one that can drive
	/// camera position improvement.
	/// </summary>
	internal class AfterMarkersTask
	{
		ICamera m_CamData;
		string m_camdataname;
		Func<Matr> m_getpct;
		/// <summary>
		/// Latest value of the position getter, read again at the start of every cloud and marker
		/// callback.
		/// </summary>
		Matr m_pct;
		/// <summary>
		/// Transform passed to Finish2. It stays null until MarkersReady runs, so clouds saved
		/// before that get no marker transform.
		/// </summary>
		Matr m_trans;
		bool m_useXmlCamPos;
		bool m_improveCamPos;
		bool m_saveUnpainted;
		double m_cameraContrast;
		double m_cameraSaturation;

		bool m_awaitmarkers;
		/// <summary>
		/// Number of markers used to place the camera; NeedMarkers replaces this default of 50.
		/// </summary>
		int m_nmrk = 50;
		internal AfterMarkersTask( ICamera _camdata, string _camdataname,
			bool _useXmlCamPos,  bool _improveCamPos, bool _saveUnpainted, 
			double _contrast, double _saturation, Func<Matr> _pct )
		{
			m_CamData = _camdata;
			m_camdataname = _camdataname;
			m_useXmlCamPos = _useXmlCamPos;
			m_improveCamPos = _improveCamPos;
			m_saveUnpainted = _saveUnpainted;
			m_cameraContrast = _contrast;
			m_cameraSaturation = _saturation;
			m_getpct = _pct;
			m_CloudTasks = new List<SaveCloudPrm>();
		}

		/// <summary>
		/// Must be called before any cloud arrives, or CloudReady will not hold clouds back; it
		/// will save or queue them by the camera-improvement rule alone.
		/// </summary>
		internal void NeedMarkers( int _nmrk )
		{
			m_awaitmarkers = true;
			m_nmrk = _nmrk;
		}

		List<SaveCloudPrm> m_CloudTasks;
		SaveCloudPrm m_btxCloudTask;

		internal void CloudReady( SaveCloudPrm _cloudtask )
		{
			m_pct = m_getpct();
			bool isbtx = _cloudtask.isBtx;
			// While markers are awaited, only the first btx cloud becomes the btx task. A second
			// btx cloud goes into the ordinary queue and is finished without improvement.
			if( m_awaitmarkers )
			{
				if( isbtx && m_btxCloudTask == null )
				{
					m_btxCloudTask = _cloudtask;
					return;
				}
				m_CloudTasks.Add( _cloudtask );
				return;
			}

			// Markers are already in but improvement is on, so non-btx clouds wait for the btx
			// cloud, and its arrival flushes everything.
			if( m_improveCamPos )
			{
				if (!isbtx)
				{
					m_CloudTasks.Add(_cloudtask);
					return;
				}
				m_btxCloudTask = _cloudtask;
				ProcessAll();
				return;
			}

			// Nothing to wait for, so the cloud is saved now with whatever transform and camera
			// are current.
			_cloudtask.Finish2( m_trans, m_CamData, m_camdataname, false, m_saveUnpainted, m_cameraContrast, m_cameraSaturation );
		}

		internal void MarkersReady( Matr _matr, List<MarkerAA> _markers )
		{
			m_pct = m_getpct();
			// If the getter gives P and the alignment gives A, m_trans becomes the inverse of P
			// multiplied by A; with no alignment it is just the inverse of P.
			m_trans = m_pct.Inverse();
			if( _matr != null)
			{
				m_trans *= _matr;
			}
			if( m_CamData != null )
			{
				if( m_useXmlCamPos == false )
				{
					List<MarkerAA> lsm = _markers;
					bool b = m_CamData.SetLocalPosition( lsm, m_nmrk, false ); 
					if( b == false )
					{
						// If the camera cannot be placed from the markers it is dropped (its
						// owner, SphericalProcHelper, disposes it), and the clouds are then saved
						// uncoloured.
						m_CamData = null;
					}
				}
			}
			m_awaitmarkers = false;
			// Without this wait, ProcessAll would clear the improvement flag, and the btx cloud
			// arriving later would be saved without camera improvement.
			if( m_improveCamPos && m_btxCloudTask == null )
				// Wait cloud
				return;
			ProcessAll();
		}

		/// <summary>
		/// Finishes the held btx cloud with the improvement flag, then the queued clouds without
		/// it. It then clears both and the flag, so clouds arriving later are saved at once by
		/// CloudReady. A repeated call skips the loop because of the null check on the queue.
		/// </summary>
		void ProcessAll()
		{
			if( m_btxCloudTask != null )
				m_btxCloudTask.Finish2( m_trans, m_CamData, m_camdataname, m_improveCamPos, m_saveUnpainted, m_cameraContrast, m_cameraSaturation );
			if( m_CloudTasks != null )
				foreach( SaveCloudPrm scracc in m_CloudTasks )
					scracc.Finish2( m_trans, m_CamData, m_camdataname, false, m_saveUnpainted, m_cameraContrast, m_cameraSaturation );
			m_CloudTasks = null;
			m_btxCloudTask = null;
			m_improveCamPos = false;
		}

		/// <summary>
		/// Flushes whatever is still held even if markers never arrived; in that case m_trans is
		/// still null.
		/// </summary>
		internal void Close()
		{
			ProcessAll();
		}

		/// <summary>
		/// Keeps markers more than π/6 (30 degrees) from the +Z axis and sorts them by squared
		/// distance from the origin. It skips those with squared length below 1e11 and returns up
		/// to nsave of the rest. Example: squared lengths 5e10, 2e11 and 3e11 with nsave 1 return
		/// the 2e11 marker.
		/// </summary>
		List<MarkerAA> Get10Nearest( List<MarkerAA> _Markers, int nsave )
		{
			List<MarkerAA> lsm = new List<MarkerAA>();
			VD3 v;
			foreach( MarkerAA markerAA in _Markers )
			{
				v = markerAA.Point3D;
				if( new VD3( 0, 0, 1 ).Angle( v ) > Math.PI / 6 )
					lsm.Add( markerAA );
			}
			lsm.Sort( ( x, y ) => { 
				VD3 cp = x.Point3D;
				double r = cp.Length2(); 
				return r.CompareTo( y.Point3D.Length2() ); } );

			int k = 0;
			while( k < lsm.Count && lsm[ k ].Point3D.Length2() < 100000000000.0 )
			{
				k++;
			}
			return lsm.GetRange( k, Math.Min( lsm.Count - k, nsave ) );
		}
	}

	/// <summary>
	/// Cloud step whose Finish defers to AfterTask, which later calls Finish2 to apply the
	/// transform, colour and output format.
	/// </summary>
	internal class SaveCloudPrm : MFSavePointCloudPack, ISPHTask
	{
		internal string OutFormat;			// btx, ptx, ptb, e57
		internal string OutName;			// null or corresponding file
		internal int Units;					// input units in 1 mm
		internal AfterMarkersTask AfterTask;

		#region ISPHTask Members

		public bool IsReady
		{
			get { return Ready; }
		}

		public bool Finish()
		{
			AfterTask.CloudReady( this );
			return true;
		}

		#endregion

		internal FGetColor GetCol;
		internal bool SaveCamPictures;
		/// <summary>
		/// Decided by Fmt, the input format, not by OutFormat; any Fmt beginning with btx counts.
		/// </summary>
		internal bool isBtx
		{
			get { return Fmt.StartsWith( @"btx" ); }
		}

		internal Func<Matr> GetCPT;
		internal bool Finish2( Matr mtrans, ICamera camdata, string camdataname, bool improve, 
			bool saveUnpainted, double _contrast, double _saturation )
		{
			bool bRes = true;

			if( camdata != null && this.isBtx)
			{
				// Find camera position on the base of markers:
				if( improve )
				{
					// Camera search runs on the scan file itself. Calibration pictures, if
					// requested, go to a timestamped QCCalib folder in the scan's directory.
					string folder = IO.GetFullNameWithoutExtension( Name );
					string camstore = null;
					if( SaveCamPictures )
					{
						camstore = Path.Combine( Path.GetDirectoryName( folder ), @"QCCalib" + DateTime.Now.ToString( @"yyyy\_MM\_dd HH\_mm" ) );
						if( Directory.Exists( camstore ) == false )
							Directory.CreateDirectory( camstore );
					}

					Matr FindPosMatr;
					// A null result keeps the given camera. An OnScannerCamera result is copied,
					// its fish-eye cameras are reset and it is saved as the camera file name plus
					// _new.xml.
					ICamera cd = FindOnScannerPosition.FindPosition( Name, camdata, camstore, out FindPosMatr, true );
					if( cd != null )
					{
						camdata = cd;
						if( cd is OnScannerCamera )
						{
							OnScannerCamera osc = ( (OnScannerCamera) cd ).Copy();
							foreach( FishEyeCamera fe in osc.Cameras )
								fe.SetLocalPositions( false );
							string fname = IO.GetFullNameWithoutExtension( camdataname ) + @"_new.xml";
							osc.SaveCameraPosition( fname );
						}
					}
				}
			}

			if( camdata != null )
			{
				// The camera is placed with the marker transform only. Its colour function is then
				// wrapped by the contrast and saturation adjustment.
				Matr matr = mtrans;
				camdata.SetScanPosition( matr );
				GetCol = camdata.GetColor;
				AdjustColor adc = new AdjustColor( _contrast, _saturation );
				GetCol = adc.SetSource( GetCol );
			}
			if( isBtx == true && NctriFile != null )
			{
				// Read *.nctri and add it to colors
				CameraProcessing.AddIStarColor( Name, NctriFile );
			}
			// The combined transform is the position matrix multiplied by the marker transform. An
			// identity result becomes null, so the formats that accept null skip the transform.
			Matr matr2 = GetCPT();
			if( mtrans != null )
			{
				matr2 *= mtrans;
			}
			if( matr2.IsIdentity() ) matr2 = null;
			if( isBtx == false )
			{
				// A non-btx cloud is rewritten only if a format, a transform or a colour is
				// requested; otherwise the file is left as it is.
				if( OutFormat != null || matr2 != null || GetCol != null )
				{
					// Without an output name, the input is renamed to a _$$.ptb file and the
					// export writes to the original name. Either way the file now in Name is
					// deleted after the export, so with an output name the input itself is
					// removed.
					if( OutName == null )
					{
						string tf = IO.GetFullNameWithoutExtension( Name ) + @"_$$.ptb";

						File.Move( Name, tf );
						OutName = Name;
						Name = tf;
					}

					// Convert to PTB with matrix, a color function, such as above.
					if( matr2 == null )
						matr2 = Matr.Identity;
					IVertexEnumerator v3a = Ver3AEnum.CreateInstance( Name, 
						PtbExporter.FormatFromFileName( Name ), 1.0, 0 );
					if( GetCol == null )
					{
						// Scale is 1/Units; for example, Units 1000 gives 0.001.
						bRes = PtbExporter.Export( v3a, OutName, matr2.ToDouble(), 1.0 / Units );
					}
					else
					{
						bRes = PtbExporter.Export( v3a, OutName, matr2, 1.0 / Units, GetCol, false );
					}
					File.Delete( Name );
				}
				return bRes;
			}
			// btxv2, the null format and btxv6 modify the btx in place and keep it. The other
			// formats write the output from it and then delete it.
			if( OutFormat == @"btxv2" )
			{
				string asp = Path.ChangeExtension( Name, @"btx" );
				Matr m = matr2;
				SaveBTXv2.SetMatrixAndUnitsInBTX( Name, Units, 
					m == null ? Matr.Identity.ToDouble() : m.ToDouble(), true, null);
				return bRes;
			}
			if( OutFormat == @"tzs" )
			{
				Matr m = matr2;
				SaveBTXv2.SetMatrixAndUnitsInBTX( Name, Units,
					m == null ? Matr.Identity.ToDouble() : m.ToDouble(), false, GetCol);
				// Matrix and colour are written into the btx first, and the external converter
				// then produces OutName from it.
				RunExtraPrograms.ConvertToTZS( Name, OutName, LogWin.Default.Log );
				File.Delete( Name );
				return bRes;
			}
			if( OutFormat == null )
			{
				// Convert to appropriate format (btx v2/v5 or v6)
				Matr m = matr2;
				SaveBTXv2.SetMatrixAndUnitsInBTX( Name, Units,
                    m == null ? Matr.Identity.ToDouble() : m.ToDouble(), false, GetCol );
				return bRes;
			}
			if( OutFormat == @"btxv6" )
			{
				SaveBTXv6.ApplyMatrixOrColor( Name, Units, matr2 == null ? null : matr2.ToDouble(), GetCol, true );
				return bRes;
			}

			// Every remaining format first converts the btx in place to version 6 with transform
			// and colour, then exports from it.
			BTXConverter.V5toV6( Name, Units, matr2 == null ? null : matr2.ToDouble(), GetCol, true );

			if( OutFormat == @"ptx" )
			{
				SavePTX.ConvertFromBTX( OutName, Name, matr2 == null ? null : matr2.ToDouble(), 1.0 / Units, null, saveUnpainted );
				// When the btx is format 3 and nctri colours were added, the PTX intensity is
				// filled from those colours.
				if( SaveBTXv2.GetFormatBTX( Name ) == 3 && NctriFile != null)
				{
					SavePTX.FillIntensityFromColor( OutName );
				}
			}
			else if( OutFormat == @"e57" )
			{
				RunExtraPrograms.ConvertToE57( Name, OutName, LogWin.Default.Log );
			}
			else if( OutFormat == @"las" || OutFormat == @"laz" )
			{
				RunExtraPrograms.ConvertToLAS( Name, OutName, LogWin.Default.Log );
			}
			File.Delete( Name );
			return bRes;
		}

		/// <summary>
		/// Path of an nctri colour file for btx input; null means no such colouring.
		/// </summary>
		internal string NctriFile;
	}

	/// <summary>
	/// Picture step that writes the amplitude bed array "A" as an image in OutFormat.
	/// </summary>
	internal class SavePicturePrm : MFBuildPicturePack, ISPHTask
	{
		internal string OutFormat;    // bmp, jpg, png or others
		internal string OutName;
		internal Func<int> GetAmpLimit;

		#region ISPHTask Members

		public bool IsReady
		{
			get { return ( Result != null ); }
		}

		public bool Finish()
		{
			// Without an output name there is nothing to write, and the step still reports
			// success.
			if( OutName == null )
			{
				return true;
			}

			Mem mem = null;
			RSPadM rsp = Result.RSP;
			mem = rsp.GetBedArray( "A" );
			// The amplitude limit is divided by 20000; for example, a limit of 10000 gives 0.5.
			SaveAmpPicture.SaveToFile( ( MemS ) mem, GetAmpLimit() / 20000.0, OutName, OutFormat );

			return true;
		}

		#endregion
	}

	/// <summary>
	/// Marker step that detects markers in the picture, aligns them to an optional reference file,
	/// notifies AfterTask and saves them.
	/// </summary>
	internal class SearchMarkersPrm : MFBuildPicturePack, ISPHTask
	{
		internal string OutFormat;    // bmp, jpg, isr, m$$ or others
		internal string OutName;
		internal int MaxNMarkers;
		internal MFMarkersOptions Options;
		internal double TopMarkersAngle = 0;
		internal Func<Matr> GetCPt;
		internal Matr CPt;
		internal double Units;
		internal bool ExpandBase;
		internal MFHelper Proj;
		internal string GeoBase;
		internal string GeoBaseUnits;
		internal AfterMarkersTask AfterTask;
		#region ISPHTask Members

		public bool IsReady
		{
			get { return ( Result != null ); }
		}

		public bool Finish()
		{
			// CPt starts as the current position matrix. Realign replaces it only when at least
			// three markers match the reference.
			CPt = GetCPt();
			List<MarkerAA> res = Proj.Scene.GetMarkersFromPic( Result, MaxNMarkers, TopMarkersAngle, new MFFiltersExt(), Options );

			List<MarkerAA> lsbase;
			int maxnbase;
			double MaxCorrection = 50000;
			bool bRealigned = Realign( res, GeoBase, GeoBaseUnits, ref CPt, MaxCorrection, out lsbase, out maxnbase );

			foreach( MarkerAA marker in res )
			{
				// The suffix numbers new markers after the reference's highest suffix. For
				// example, a base whose largest suffix is _3 gives new names ending in _4, and
				// having no base gives _1.
				marker.Name += "_" + ( maxnbase + 1 );
			}

			// AfterTask receives the markers before they are moved into the CPt frame below, so at
			// the time of the call their points are still scan-local.
			if( this.AfterTask != null )
				AfterTask.MarkersReady( CPt, res );
			
			// Save picture with markers ( for preview )
			if( OutName != null && IntPtr.Size > 4 )
			{
				int dotpos = OutName.LastIndexOf( '.' );
				if( dotpos < 0 )
					dotpos = OutName.Length;
				string jpgPreview = OutName.Substring( 0, dotpos ) + "_mrk.jpg";
				Bitmap bmp = SaveAmpPicture.ConvertToBMP( ( MemS ) Result.RSP.GetBedArray( "A" ), 1.0 );
				this.SetMarkersInPic( bmp, res, Result.CS );
				bmp.Save( jpgPreview, System.Drawing.Imaging.ImageFormat.Jpeg );
				bmp.Dispose();
			}

			if( CPt != null )
			{
				foreach( MarkerAA marker in res )
				{
					marker.Point3D = CPt.Apply1( marker.Point3D );
				}
			}

			if( OutName == null )
				return true;
			// After realignment, a new marker within Options.RMax of a base marker renames that
			// base marker; otherwise it is appended. The merged base is then saved in place of the
			// detected list.
			if( ExpandBase)
			{
				// Replace or extend old GeoBase with new ( or similar ) markers
				if( bRealigned )
				{
					res = MarkerInfo.MarkerSelectConj( res, 3 );

                    if (lsbase == null)
                        lsbase =new List<MarkerAA>();
                    VD3 nm;
                    bool add;
					foreach (MarkerAA mark in res)
					{
                        add = false;
                        nm = mark.Point3D;
                        foreach (MarkerAA ome in lsbase)
						{
                            if (ome.Point3D.Dist(nm) < Options.RMax )
							{
                                add = true;
                                ome.Name = mark.Name;
								break;
							}
						}
						if (!add)
						{
							lsbase.Add(mark);
						}
					}
					res = lsbase;
				}
			}
			MarkerIO.Save( res, OutName, (int)Units, CPt );


			return true;
		}

		#endregion
		/// <summary>
		/// Overload with a fixed correction radius of 50000 that discards the base list and the
		/// suffix count; CPt changes only on a successful match.
		/// </summary>
		internal static void Realign( List<MarkerAA> res, string GeoBase, string GeoBaseUnits, ref Matr CPt )
		{
			List<MarkerAA> lsbase;
			int maxnbase;
            Realign(res, GeoBase, GeoBaseUnits, ref CPt, 50000, out lsbase, out maxnbase);
 		}
		/// <summary>
		/// Returns true when there is no reference file. When one exists, it returns true only if
		/// at least three conjugate pairs are found. maxnbase is the largest number after the last
		/// underscore in base names; names without one, or with a non-numeric suffix, count as 0.
		/// </summary>
		static bool Realign( List<MarkerAA> res, string GeoBase, string GeoBaseUnits, ref Matr CPt, double RMax, out List<MarkerAA> lsbase, out int maxnbase )
		{
			maxnbase = 0;
			lsbase = null;
			bool bres = true;
			if( GeoBase != null && File.Exists( GeoBase ) )
			{
				bres = false;
				// The extension without its leading dot is passed to the reader as the file type.
				string EXT = Path.GetExtension( GeoBase ).Substring( 1 );
				int nunits = DistUnits.GetUnit( GeoBaseUnits, 0 );
				bool isgeotxt;
				lsbase = MarkerIO.ReadMarkerFile( GeoBase, EXT, nunits, out isgeotxt );
                string s;
                int i,l;
				foreach (MarkerAA markerAA in lsbase)
				{
					s = markerAA.Name;
                    i = 0;
                    l = s.LastIndexOf('_');
                    if (l > 0)
                    {
                        int.TryParse(s.Substring(l + 1), out i);
                    }
					maxnbase = Math.Max( maxnbase, i );
				}

				if( lsbase != null )
				{
					Matr res5 = Constellations3D.FindBestTrans( lsbase, res, RMax, 0, false, isgeotxt, out Constell3DReport cr, out MarkerAA[,] aConj, false, false);
					if( res5 != null )
					{
						// Report for align for control and debug purposes
						cr.Print( Console.Out );
						// Transformation may be improved by shifting or addition to base, 
						// but it is useless - there we do not need exactness
						if( aConj.GetLength( 0 ) >= 3 )
						{
							CPt = res5;
							bres = true;
						}

					}
					else
					{
						Console.WriteLine( "Can't align targets" );
					}
				}
			}
			return bres;
		}
		/// <summary>
		/// Returns the direction that the matrix gives to the +Z axis.
		/// </summary>
		VD3 GetVert( Matr m )
		{
			VD3 v = new VD3( 0, 0, 1 );
			return m.ApplyToVector( ref v );
		}

		void SetMarkersInPic( Bitmap bmp, List<MarkerAA> mlist, ScanRect CS )
		{
			double bb = 10;

            AddMarkersToImage.AddMarkersToBitmapByCS( mlist, CS, bmp, (int)bb, true );
		}
	}
}
