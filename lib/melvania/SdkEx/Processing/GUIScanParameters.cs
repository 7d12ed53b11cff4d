/*
 * Holds the scan settings shown in the scanning GUI, loads and stores them through nested IVParams
 * sections, and keeps the main and preview SphericalScanData objects in step with them.
 * LoadParameters and StoreParameters use the same section and key names, so a stored value is read
 * back on the next load. InitDensity pushes the field densities into ScanData, PreviewData and the
 * selected density class. SetConfig, SelectResClass and SetDensity change densities later, and
 * UpdateScanData and UpdatePreview turn the mode and angle fields into scan areas. ScannerData is
 * static and is shared by every instance through ScannerEnv.
 */
using System;
using System.Linq;
using System.Text;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;
using melvania.sc.RalvivikBridge;

namespace melvania.SdkEx.Processing
{
    public class DensityClassData
    {
        public double HDens;
        public double VDens;
        public string Name;
    }

    public class GUIScanParameters
    {
        /// <summary>
        /// Each key's index matches the entry at the same index in DensityData and the range of
        /// SelectedDensityClass. Each key also names a subsection under ViPreferences/Mode.
        /// </summary>
        private static string[] DensityClasses = new string[] { "Custom", "Low", "Normal" };

        /// <summary>
        /// Static, so it reads and writes the single ScannerEnv.PrvContent shared by all instances,
        /// not state held by this object.
        /// </summary>
        static public RelPrvContent ScannerData
        {
            get
            {
                return ScannerEnv.PrvContent;
            }
            set
            {
                ScannerEnv.PrvContent = value;
            }
        }
        public ScanAreasMode ScanMode;
        public bool UseMetrics = true;
        public string ScannerId = "0";

        public double LeftAngle = 0;
        public double RightAngle = 185;

        public ShowResolutionMode HResMode = ShowResolutionMode.PointSep_mm;
        public ShowResolutionMode VResMode = ShowResolutionMode.PointSep_mm;
        public ShowResolutionMode ImgResMode = ShowResolutionMode.PointSep_mm;

        public ViImgDensityStyle ImgInputStyle = ViImgDensityStyle.Density;
        public double CDist = 10000000.0;

        public int ScanMask = 1 + 2;

        /// <summary>
        /// Starting table with one entry per DensityClasses key. LoadParameters replaces every
        /// entry, and a loaded entry with no stored name takes the class key as its name.
        /// </summary>
        public DensityClassData[] DensityData = new DensityClassData[]
                {
                    new DensityClassData { HDens=30, VDens=30, Name = "User"},
                    new DensityClassData { HDens=24, VDens=24, Name =  "Low" },
                    new DensityClassData { HDens=40, VDens=40, Name = "Normal" }
                };

        /// <summary>
        /// Index into both DensityClasses and DensityData. StoreParameters and InitDensity index
        /// with it directly, so it has to stay within 0..2.
        /// </summary>
        public int SelectedDensityClass = 1;

        /// <summary>
        /// Forwards to ScanData, so this class keeps no separate copy of the image density.
        /// </summary>
        public double ImgDens
        {
            get
            {
                return ScanData.ImgDens;
            }
            set
            {
                this.ScanData.ImgDens = value;
            }
        }

        public int ImgHPercent = 100;
        public int ImgVPercent = 100;

        public bool EqGridAspectRatio = true;

        public string ScanFileName = "";

        public bool AutoExportPreview = false;

        public bool DeletePreviewScan = true;
        public bool PreviewFOV = true;
        public double PreviewLeft;
        public double PreviewRight = 185;
        public bool StartFVanywhere = false;  // so there are 2 params now for each of preview and scan
        public bool AutoCloseRuntimeImage = false; 
        public bool StartPreviewFVanywhere = false; 
        public bool FindAzimuth = true;
        public bool ParkMirror = true;
        public bool ReturnPan = true;
        public bool ShowRuntimeImage = true;

        public bool DetailedLog = false;
        public bool IgnoreCameraError = false;
        public int CalibSectMask = 1;
        public int CalibPreviewMask = 1;
        public bool InsertDateInC3DName = true;
        public int ScanDelay = 0;
        public bool ScanDelayOn = false;
        public bool SoundOn = true;
        public double PowerWarnTime = 1;
        public bool TiltOn = true;
        public bool ScanProgressOn = true;
        public bool FansOn = true;
        public bool UseProcessFilters = false;
        public bool SavePrecomputedStream = true;

        /// <summary>
        /// UpdateScanData treats null as having no preview and falls back from Preview to Sector
        /// mode.
        /// </summary>
        public double[][] PreviewAngles;

        public double UserAngle;
        /// <summary>
        /// Copies of the main scan densities. LoadParameters and SetDensity write them together
        /// with ScanData, and InitDensity copies them back into ScanData.
        /// </summary>
        public double HDens;
        public double VDens;
        public double PreviewHDens;
        public double PreviewVDens;

        public bool UseFastScanFilter = false;
        /// <summary>
        /// ScanLeft, ScanRight, ScanTime and ScanSize are results filled in by UpdateScanData, not
        /// inputs.
        /// </summary>
        public double ScanLeft;
        public double ScanRight;
        public double ScanTime;
        public double ScanSize;

        public SphericalScanData ScanData = new SphericalScanData();
        public SphericalScanData PreviewData = new SphericalScanData();

        /// <summary>
        /// Each read supplies a default that is used when the key is absent, and GetOrAddSection
        /// creates any missing section instead of failing. Preview is nested under Spherical, and
        /// Mode is nested under ViPreferences.
        /// </summary>
        public void LoadParameters( IVParams _ScanPrefs )
        {
            IVParams section;

            section = _ScanPrefs.GetOrAddSection( "Log" );
            UseMetrics = section.GetString( "DistanceUnits", "mm" ) == "mm";
            ScanFileName = section.GetString( "ScanFileName", "" );

            section = _ScanPrefs.GetOrAddSection( "Scan" );
            UseFastScanFilter = section.GetBool( "UseFastScan", false );

            section = _ScanPrefs.GetOrAddSection( "Spherical" );

            // The chained assignment leaves the field and ScanData holding the same value.
            VDens = ScanData.VDens = section.GetDouble( "VDens", 30 );
            HDens = ScanData.HDens = section.GetDouble( "HDens", 30 );
            ScanData.ImgDens = section.GetDouble( "ImgDens", 30 );

            section = section.GetOrAddSection( "Preview" );

            // An unknown Calibr string matches no case and leaves CalibPreviewMask at its current
            // value. StoreParameters maps the same three values back to the same strings.
            switch (section.GetString( "Calibr", "BEFORE" ))
            {
                case "BEFORE":
                    CalibPreviewMask = 2; break;
                case "ALL":
                    CalibPreviewMask = 0x10; break;
                case "NONE":
                    CalibPreviewMask = 0; break;
            }

            DeletePreviewScan = section.GetBool( "DeletePreview", true );
            AutoExportPreview = section.GetBool( "OnlyExportExpressView", false );

            // The preview defaults (24 vertical, 5 horizontal) differ from the main scan defaults
            // of 30.
            PreviewVDens =  PreviewData.VDens = section.GetDouble( "VDens", 24 );
            PreviewHDens = PreviewData.HDens = section.GetDouble( "HDens", 5 );

            StartPreviewFVanywhere = section.GetBool( "FullVolFromCurrent", false );
            PreviewFOV = section.GetBool( "FullVolumeScan", true );
            PreviewLeft = section.GetDouble( "LeftAngle", 5 );
            PreviewRight = section.GetDouble( "RightAngle", 24 );

            section = _ScanPrefs.GetOrAddSection( "ViPreferences" );

            switch (section.GetString( "Calibr", "BEFORE" ))
            {
                case "BEFORE":
                    CalibSectMask = 2; break;
                case "ALL":
                    CalibSectMask = 0x10; break;
                case "NONE":
                    CalibSectMask = 0; break;
            }

            CDist = section.GetDouble( "CentralDistance", 10000000 );
            DetailedLog = section.GetBool( "DetailedLog", false );
            EqGridAspectRatio = section.GetBool( "EqGridAspectRatio", true );

            FindAzimuth = section.GetBool( "ForceFindZero", true );
            StartFVanywhere = section.GetBool( "FullVolFromCurrent", false );

            // The flags are tested in order, so ScanFromPreview wins when both are stored true,
            // and Sector is used when neither is.
            if (section.GetBool( "ScanFromPreview", false ))  ScanMode = ScanAreasMode.Preview;
            else if (section.GetBool( "FullVolumeScan", false ))  ScanMode = ScanAreasMode.FullScan;
            else  ScanMode = ScanAreasMode.Sector;

            InsertDateInC3DName = section.GetBool( "GenerateDate", true );

            // The stored integers are cast straight to the enums without a range check.
            HResMode = (ShowResolutionMode)section.GetInt( "HDensityShowStyle", 1 );
            VResMode = (ShowResolutionMode)section.GetInt( "VDensityShowStyle", 1 );
            ImgResMode = (ShowResolutionMode)section.GetInt( "ImgDensityShowStyle", 1 );
            ImgInputStyle = (ViImgDensityStyle)section.GetInt( "ImgDensityInputStyle", 2 );

            ImgHPercent = section.GetInt( "ImgHPercent", 100 );
            ImgVPercent = section.GetInt( "ImgVPercent", 100 );
            
            LeftAngle = section.GetDouble( "LeftAngle", 0 );
            // The load default matches the field's initial value of 185, so with no stored value
            // the sector spans the full range.
            RightAngle = section.GetDouble( "RightAngle", 185 );
            ScanMask = section.GetInt( "ScanMask", 1 + 2 );

            ParkMirror = section.GetBool( "MirrorDown", true );
            IgnoreCameraError = section.GetBool( "IgnoreCameraError", false );
            ReturnPan = section.GetBool( "ReturnToOrig", true );

            ShowRuntimeImage = section.GetBool( "ShowRuntimeImage", true );
            AutoCloseRuntimeImage = section.GetBool( "AutoCloseRuntimeImage", false );

            SoundOn = section.GetBool( "SoundOn", true );
            ScanDelay = section.GetInt( "ScanDelay", 0 );
            ScanDelayOn = section.GetBool( "ScanDelayOn", false );
            PowerWarnTime = section.GetDouble( "PowerWarnTime", 1 );
            TiltOn = section.GetBool( "TiltOn", true );
            ScanProgressOn = section.GetBool( "ProgressOn", true );

            UseProcessFilters = section.GetBool( "UseProcessFilters", false );

            section = section.GetOrAddSection( "Mode" );

            // IndexOf returns -1 for a name not in DensityClasses, and Math.Max turns that into 0.
            // For example, "Normal" gives 2, while an unknown "High" gives 0, the Custom class.
            SelectedDensityClass = Math.Max( 0, System.Array.IndexOf<string>( DensityClasses, section.GetString( "UserMode", "Normal" ) ) );

            for (int i = 0; i < DensityClasses.Length; i++)
            {
                var subsection = section.GetOrAddSection( DensityClasses[i] );

                // Each entry is replaced by a new object, so references to the old entries taken
                // earlier no longer see changes.
                DensityData[i] = new DensityClassData
                {
                    Name = subsection.GetString( "UserModeName", DensityClasses[i] ),
                    HDens = subsection.GetDouble( "HDens", 30 ),
                    VDens = subsection.GetDouble( "VDens", 30 )
                };
            }
        }

        /// <summary>
        /// Writes settings back under the keys LoadParameters reads. Densities come from ScanData
        /// and PreviewData, not from the HDens, VDens, PreviewHDens and PreviewVDens fields.
        /// </summary>
        public void StoreParameters( IVParams _ScanPrefs )
        {
            IVParams section;

            section = _ScanPrefs.GetOrAddSection( "Log" );
            // Units gives "mm" or "inches". LoadParameters sets UseMetrics only when the stored
            // text is "mm", so "inches" reads back as imperial.
            section[ "DistanceUnits" ] = this.Units;
            section[ "ScanFileName" ] = ScanFileName;

            section = _ScanPrefs.GetOrAddSection( "Scan" );
            section["UseFastScan"] = UseFastScanFilter;

            section = _ScanPrefs.GetOrAddSection( "Spherical" );

            section[ "HDens" ] = ScanData.HDens;
            section[ "VDens" ] = ScanData.VDens;
            section[ "ImgDens" ] = ScanData.ImgDens;

            section = section.GetOrAddSection( "Preview" );

            // A mask other than 2, 0 or 0x10 matches no case and leaves any earlier Calibr value
            // in the section.
            switch (CalibPreviewMask)
            {
                case 2: section[ "Calibr" ] = "BEFORE"; break;
                case 0: section[ "Calibr" ] = "NONE"; break;
                case 0x10: section[ "Calibr" ] = "ALL"; break;
            }

            section[ "DeletePreview" ] = DeletePreviewScan;
            section[ "OnlyExportExpressView" ] = AutoExportPreview;

            section[ "HDens" ] = PreviewData.HDens;
           section[ "VDens" ] = PreviewData.VDens;
            section[ "FullVolFromCurrent" ] = StartPreviewFVanywhere;
            section[ "FullVolumeScan" ] = PreviewFOV;
            section[ "LeftAngle" ] = PreviewLeft;
            section[ "RightAngle" ] = PreviewRight;

            section = _ScanPrefs.GetOrAddSection( "ViPreferences" );

            switch (CalibSectMask)
            {
                case 2: section[ "Calibr" ] = "BEFORE"; break;
                case 0: section[ "Calibr" ] = "NONE"; break;
                case 0x10: section[ "Calibr" ] = "ALL"; break;
            }
            section[ "CentralDistance" ] = CDist;
            section[ "DetailedLog" ] = DetailedLog;
            section[ "EqGridAspectRatio" ] = EqGridAspectRatio;
            section[ "ForceFindZero" ] = FindAzimuth;
            section[ "FullVolFromCurrent" ] = StartFVanywhere;
            // ScanMode is split back into the two flags LoadParameters tests, and Sector stores
            // both as false.
            section[ "ScanFromPreview" ] = ScanMode == ScanAreasMode.Preview;
            section[ "FullVolumeScan" ] = ScanMode == ScanAreasMode.FullScan;
            section[ "GenerateDate" ] = InsertDateInC3DName;

            section[ "HDensityShowStyle" ] = (int)HResMode;
            section[ "VDensityShowStyle" ] = (int)VResMode;
            section[ "ImgDensityShowStyle" ] = (int)ImgResMode;
            section[ "ImgDensityInputStyle" ] = (int)ImgInputStyle;
            
            section[ "ImgHPercent" ] = ImgHPercent;
            section[ "ImgVPercent" ] = ImgVPercent;
            section[ "LeftAngle" ] = LeftAngle;
            section[ "RightAngle" ] = RightAngle;
            section[ "ScanMask" ] = ScanMask;
            section[ "MirrorDown" ] = ParkMirror;
            section[ "IgnoreCameraError" ] = IgnoreCameraError;
            section[ "ReturnToOrig" ] = ReturnPan;
            section[ "AutoCloseRuntimeImage" ] = AutoCloseRuntimeImage;
            section[ "ShowRuntimeImage" ] = ShowRuntimeImage;

            section[ "SoundOn" ] = SoundOn;
            section[ "PowerWarnTime" ] = PowerWarnTime;
            section[ "TiltOn" ] = TiltOn;
            section[ "ProgressOn" ] = ScanProgressOn;

            section[ "UseProcessFilters" ] = UseProcessFilters;

            section = section.GetOrAddSection( "Mode" );

            // A SelectedDensityClass outside 0..2 throws IndexOutOfRangeException here.
            section[ "UserMode" ] = DensityClasses[SelectedDensityClass];

            for (int i = 0; i < DensityClasses.Length; i++)
            {
                var subsection = section.GetOrAddSection( DensityClasses[i] );

                subsection[ "UserModeName" ] = DensityData[i].Name;
                subsection[ "HDens" ] = DensityData[i].HDens;
                subsection[ "VDens" ] = DensityData[i].VDens;
            }
        }

        /// <summary>
        /// Copies the field densities into ScanData and PreviewData. It then overwrites the
        /// selected density class entry with the main scan densities, so that class matches what
        /// ScanData holds.
        /// </summary>
        public void InitDensity()
        {
            ScanData.VDens = VDens;
            ScanData.HDens = HDens;

            // DensityClassData is a class, so density refers to the table entry itself and the
            // assignments below change DensityData.
            var density = DensityData[SelectedDensityClass];

            density.HDens = ScanData.HDens;
            density.VDens = ScanData.VDens;

            PreviewData.VDens = PreviewVDens;
            PreviewData.HDens = PreviewHDens;
        }

        /// <summary>
        /// Writes the field and ScanData together, so a later InitDensity copies the same values
        /// rather than older ones.
        /// </summary>
        public void SetDensity( double hres, double vres )
        {
            ScanData.HDens = HDens = hres;
            ScanData.VDens = VDens = vres;
        }

        /// <summary>
        /// Does nothing while SphericalScanData.ScannerData is null. Otherwise it takes the scanner
        /// id and reconfigures the preview data with a null configuration name.
        /// </summary>
        public void SetScanner()
        {
            if (SphericalScanData.ScannerData == null) return;
            ScannerId = SphericalScanData.ScannerData.ScannerId;

            SetConfigRelatedParams( null, false );
        }

        /// <summary>
        /// Applies cfg to the main ScanData, then re-applies the selected density class. The
        /// densities ScanData ends with therefore come from DensityData after CorrectDens, not from
        /// the configuration step.
        /// </summary>
        public void SetConfig( string cfg )
        {
            SetConfigRelatedParams( cfg, true );
            SelectResClass( SelectedDensityClass );
        }


        public void UpdateScanData()
        {
            // Preview mode needs PreviewAngles. Without them the mode itself becomes Sector, and
            // that change remains and is later stored by StoreParameters.
            if (PreviewAngles == null && ScanMode == ScanAreasMode.Preview)
                ScanMode = ScanAreasMode.Sector;

            switch (ScanMode)
            {
                case ScanAreasMode.Preview:
                    ScanData.Areas.Init( PreviewAngles );
                    break;
                case ScanAreasMode.FullScan:
                    // Full scan uses the fixed range 0 to 185 with ScanMask, ignoring LeftAngle
                    // and RightAngle.
                    ScanData.Areas.Init( 0, 185, ScanMask );
                    break;
                case ScanAreasMode.Sector:
                    ScanData.Areas.Init( LeftAngle, RightAngle, ScanMask );
                    break;
            }

            // The pan limits come from the segments just built, so ScanLeft and ScanRight match
            // whichever mode was chosen.
            norlania.lib.math.SphericalAreas.GetPanRange( ScanData.Areas.m_PanSegs, out ScanLeft, out ScanRight );

            // Read last, after the areas have been set up above.
            ScanTime = ScanData.Time;
            ScanSize = ScanData.CprFileSize;
        }

        public void UpdatePreview()
        {
            // Preview areas are initialised without ScanMask. PreviewFOV selects the fixed 0 to
            // 185 range, and otherwise the preview angles are used.
            if (PreviewFOV) PreviewData.Areas.Init( 0, 185 );
            else  PreviewData.Areas.Init( PreviewLeft, PreviewRight );
        }

        /// <summary>
        /// Loads the class densities into ScanData, lets CorrectDens adjust them, then writes the
        /// adjusted values back, so the table entry and ScanData agree afterwards. A mode outside
        /// 0..2 throws.
        /// </summary>
        public void SelectResClass( int mode )
        {
            SelectedDensityClass = mode;
            ScanData.VDens = DensityData[mode].VDens;
            ScanData.HDens = DensityData[mode].HDens;

            ScanData.CorrectDens( EqGridAspectRatio );

            DensityData[mode].VDens = ScanData.VDens;
            DensityData[mode].HDens = ScanData.HDens;
        }


        // UpdateConfig params
        private void SetConfigRelatedParams( string cfg, bool formain )
        {
            // formain true configures the main scan, and false configures the preview.
            SphericalScanData sd = formain ? ScanData : PreviewData;

            ConfigModeParams cmp = ScannerEnv.OpModes.GetConfigParams( cfg );
            sd.ConfigData.SetData( cmp );

            // The configuration data is applied before the density updates that follow, and the
            // configuration name is recorded last.
            sd.UpdateDensBySpeed();

            // Aspect-ratio correction is requested only for the main scan, and only when
            // EqGridAspectRatio is set. The preview always passes false.
            sd.CorrectDens( formain && EqGridAspectRatio );

            sd.Configuration = cfg;
        }

        /// <summary>
        /// For PPI and PointSep_mm it returns degrees per radian (360/2π) times 25.4 times 1000,
        /// divided by CDist. With the default CDist of 10000000 this is 9144000/62831853, about
        /// 0.1455. Every other mode gets 1.
        /// </summary>
        public double GetDensCoeff( ShowResolutionMode _mode )
        {
            if (_mode == ShowResolutionMode.PPI ||
                _mode == ShowResolutionMode.PointSep_mm)
                return 360 * 25.4 * 1000 / (2 * Math.PI * CDist);
            return 1;
        }

        /// <summary>
        /// Text form of UseMetrics, written by StoreParameters and compared with "mm" by
        /// LoadParameters.
        /// </summary>
        public string Units
        {
            get
            {
                return UseMetrics ? "mm" : "inches";
            }
        }
    }
}
