/*
 * Parses command-line options for converting and processing a c3d scan, checks them, and drives a
 * SphericalProcHelper that writes the point cloud, mesh, images, markers or camera data. The
 * constructor calls Parse once to fill the option fields. Process then derives the angular sectors
 * from those options and from the scan's pan range, creates the helper and sets up logging. It
 * runs DoCompute on a worker thread while the calling thread polls m_comp. When -c3d names a
 * directory, ProcessC3DMain reuses one parsed instance and calls Process for every *.c3d file in
 * it, so per-file state such as the output name and the pan limits is reset or recomputed on each
 * call.
 */
using System;
using System.IO;
using melvania.lib.Gen;
using melvania.sc.registry;
using norlania.lib.log;
using System.Windows.Forms;
using norlania.lib.math;
using System.Diagnostics;
using norlania.lib.math.geom;
using norlania.lib.system;
using melvania.processing.mflib.helper;
using System.Threading;

namespace melvania.c3d2ptx
{
    /// <summary>
    /// One instance holds every parsed option plus the per-run helper. Process may be called more
    /// than once on the same instance, so fields written during a run (m_Left, m_Right, m_outfile,
    /// m_zendenix, the log delegates) carry into the next call unless Process resets them.
    /// </summary>
    public class C3d2Ptx
    {
        /// <summary>
        /// Accepted values for -export. Parse rejects any value not in this list, and it compares
        /// after the argument has been lower-cased.
        /// </summary>
        private static string[] exportarr = new string[] { "none",
			"ptx", "btx", "btxv2", "spt", "pld", "ptb", "xyz", "xya", "xyzt", "gpd",
			"dxf", "mns", "pts", "tzs", "e57", "msh", "stl", "obj", "dxfm", "ply" };

        /// <summary>
        /// Both fields are computed once when the type is initialised. vers opens the help text and
        /// the log header.
        /// </summary>
        private static string exepath = Application.ExecutablePath;
        private static string vers = "C3D files conversion and processing utility. Version: "
            + FileVersionInfo.GetVersionInfo(
                        exepath)
            + "\r\nCopyright: Northwind Labs, Inc. 2013\r\n";

        /// <summary>
        /// The three delegate types share Console.WriteLine's (string, params object[]) shape, so
        /// the log fields can start on the console and later be rebound to the log file writers.
        /// </summary>
        private delegate void l_g(string s, params Object[] o);
        private delegate void l_g2(string s, params Object[] o);
        private delegate void l_gex(string s, params Object[] o);
        /// <summary>
        /// Created in Process for each run and used by DoCompute on the worker thread. DoCompute
        /// closes it, and both DoCompute and Process set it to null afterwards.
        /// </summary>
        private SphericalProcHelper m_iproc;
        /// <summary>
        /// Result of SavePoints, which DoCompute uses to set m_comp.
        /// </summary>
        private bool m_status;
        /// <summary>
        /// Completion flag shared with the worker thread: 0 while DoCompute runs, 1 on success, -1
        /// on failure. Process waits while it is 0.
        /// </summary>
        private int m_comp;
        private string m_zendenix;
        /// <summary>
        /// Once set, every later Process call on this instance looks the parameters file up again
        /// from its own c3d file instead of reusing the previous one.
        /// </summary>
        private bool m_autoZendenix;
        /// <summary>
        /// Sector defaults in degrees. Bottom 45 and Top 315 match the -vsector default in the help
        /// text, and m_sides 3 is what -both sets.
        /// </summary>
        private double m_Right = 185;
        private double m_Bottom = 45;
        private double m_Top = 315;
        private int m_sides = 3;
        private string m_c3dfile;
        string m_outfile;
        string m_sFilters;
        string m_log;
        /// <summary>
        /// Bit set recording which sector options were given: 1 for -hsector, 2 for -vsector, 4 for
        /// -sector, 8 for -fullscan, 16 for -areas.
        /// </summary>
        int m_sector;
        bool m_info;
        bool m_verbose;
        double m_Left;
        /// <summary>
        /// The horizontal limits as parsed. They are kept so that each Process call can restore
        /// them before clipping them to that file's pan range.
        /// </summary>
        double m_reqLeft, m_reqRight;
        string m_areas;
        string m_sca;
        string m_export;
        bool m_zup;
        bool m_abspan;
        bool m_EqResol = true;
        bool m_rprc3d;
        bool m_ongrid;
        string m_type_image;
        double m_ppd = 10;
        bool m_sph;
        double m_subsample = 1;
        int m_hrate = 1;
        bool m_adjBrightness;
        double m_corrBrightness = -1;
        bool m_useTilt;
        double m_DCorr;
        double m_altitude;
        int m_MaxNMarkers = 32;
        string m_SaveMarkersFmt;
        string m_trafile;
        string m_basefile;
        string m_baseunits;
        bool m_expandBase;
        string m_imgfile;
        string m_istarParams;
        string m_fisheyeParams;
        string m_onscannerParams;
        bool m_recalibratePosition;
        bool m_saveDiffPictures;
        string m_istarFolder;
        private string m_extScanMarkers;
        private string m_extCameraMarkers;
        int m_lfsmooth = 1;
        double m_topmarkersangle = 180;
        string[] m_filtpars;
        /// <summary>
        /// Result of Parse. Process stops with false when it is false.
        /// </summary>
        private bool m_todo;
        private Thread m_copThread;

        /// <summary>
        /// These start as console writers. On its first call Process rebinds them to LogWin writers
        /// when -log is given.
        /// </summary>
        l_g log = new l_g(Console.WriteLine);
        l_gex logex = new l_gex(Console.WriteLine);
        l_g2 log2 = new l_g2(Console.WriteLine);

        /// <summary>
        /// A non-blank argument prints only an error line. Null or blank prints the version banner
        /// and the full option list.
        /// </summary>
        private static void usage(string s)
        {
            if (s != null && s.Trim() != "")
                Console.WriteLine("Error parsing: " + s);
            else
            {
                Console.WriteLine(vers);
                Console.WriteLine(
                    "Usage:\r\n" +
                    "ProcessC3d [options...]\r\n" +
                    "-rprc3d           to use scanner parameters file from c3d file\r\n" +
                    "-zendenix:rprfile      scanner parameters file name\r\n" +
                    "-c3d:c3dfile      source file name\r\n" +
                    "-out:outfile      output file name (point cloud/mesh)\r\n" +
                    "-filters:fltfile  filters parameter file name\r\n" +
                    "-filtpars:par1:val1:par2:val2:... set parameters (alim,amin,dmin,dmax,gap,asize)\r\n" +
                    "\r\n" +
                    "-fullscan         process whole scan (default)\r\n" +
                    "-areas:l1:r1:b1:t1:r2:...  process selected areas            \r\n" +
                    "-hsector:L:R      left and right boundaries for scan processing (from 0 to 360, integer, degrees)\r\n" +
                    "                  Default: angles are extracted from c3d file.\r\n" +
                    "-vsector:Lo:Hi    low and high boundaries for scan processing(from 0 to 360)\r\n" +
                    "                  Default is 45:315 (integer, degrees).\r\n" +
                    "-sector:L:R:Lo:Hi define solid angle for processing (integer, degrees)\r\n" +
                    "-excludebase:<n>  exclude lowest part of the scan (integer, degrees)\r\n" +
                    "-front            process front side of scan (equivalent to -vsector:Lo:min(180,Hi))\r\n" +
                    "-back             process back side (equivalent to -vsector:max(180,360-Hi):360-Lo)\r\n" +
                    "-both             process both sides\r\n" +
                    "\r\n" +
                    "-export:<s>       output format. Values: none, ptx, btx, btxv2, spt, ptb, xyz, xya, xyzt, gpd, dxf, mns, pts, tzs, e57, msh, stl, dxfm\r\n" +
                    "-units:<s>        measurement unit for output. Values: um, mm, m, in, ft\r\n" +
                    "-eqresol:<b>      uniform resolution for output.\r\n" +
                    "                  T - square grid (default), F - keep original aspect.\r\n" +
                    "-hsparse:<n>      uniform sparsing of ptx\r\n" +
                    "-subsample:<n>    percentage of points to output (0-1)\r\n" +
                    "-ongrid           export points on grid\r\n" +
                    "-ZUp              z axis is in up direction            \r\n" +
                    "-tilt             Use tilt data for vertical direction\r\n" +
                    "-trans:TRAfile    Use extra transformation matrix\r\n" +
                    "-AbsPan           Use azimuth index as zero direction\r\n" +
                    "-dcorr:value      Distance correction (in mm)\r\n" +
                    "-lfsmooth:<n>     Smoothing of LF for ambiguity resolution\r\n" +
                    "-normbright:<n>   Brightness linear correction, <n>=percentage of points above maximum (0 for max, 100 for min)\r\n" +
                    "-adjbright        Adjust brightness by distance, default=false\r\n" +
                    "-altitude:<n>     Altitude in meters\r\n" +
                    "\r\n" +
                    "-saveimage:<s>    save amplitude picture. Supported formats bmp, gif, jpg, tif, png. Default - bmp.\r\n" +
                    "-ppd:<n>          amplitude picture density in points per degree(Default=10).\r\n" +
                    "-sph              save amplitude picture in spherical coordinates, otherwise in scanner.\r\n" +
                    "-findmarkers:<s>  find and save rectangular markers. Formats: mrk, xyz, txt. Default is txt.\r\n" +
                    "-maxnmarkers:<n>  maximal number of markers to search. Default=32.\r\n" +
                    "-topmarkersangle:<n>    top angle for markers search (0-180)\r\n" +
                    "-autoalign:basefile     align file by rectangular markers\r\n" +
                    "-baseunits:<s>          coordinate units in base files\r\n" +
                    "-expandbase             add base markers to saved markers list\r\n" +
                    "-autocolor:image        add texture from spherical image by rectangular markers\r\n" +
                    "-photos:folder          folder with photos from IStar or FishEye camera\r\n" +
                    "-istarparams:xmlfile    file with IStar camera parameters\r\n" +
                    "-fisheyeparams:xmlfile  file with FishEye camera parameters\r\n" +
                    "-onscannerparams:xmlfile parameters for On Scanner camera\r\n" +
                    "-recalibrateposition    improve On Scanner camera position by red channel\r\n" +
                    "-savediffpictures       save red/green pictures for OnScanner camera vs. scan\r\n" +
                    "\r\n" +
                    "-ignoreerrors     ignore processing errors\r\n" +
                    "-info             display information on the scan\r\n" +
                    "-log:logfile      log file for processing data\r\n" +
                    "-verbose          turn on verbose mode, default: off\r\n" +
                    "-wait             wait for user responce after processing\r\n" +
                    "\r\n" +
                    "Example:\r\n" +
                    "ProcessC3d -zendenix:d:\\sc.zendenix -c3d:scan.c3d -out:save.out -export:ptx -filters:filter.xml -hsector:30:210 -keepproject\r\n");
            }
        }

        public bool bgetangles = true;

        /// <summary>
        /// Reads each argument in turn, stops at the first bad one and returns false after printing
        /// a message. Options without a colon are flags, matched on the whole lower-cased argument.
        /// Options with a colon are matched on the lower-cased text before the first colon: sAr
        /// holds all colon-separated pieces in lower case, and sR holds the original-case text
        /// after the first colon. Any exception while reading a value, such as a non-numeric number
        /// or a missing piece, is caught and reported as wrong keyword usage.
        /// </summary>
        private bool Parse(string[] args)
        {
            int j;
            string sA;
            string[] sAr;
            string sR;
            foreach (string s in args)
            {
                try
                {
                    // Every argument must be an option, so a bare file name stops parsing.
                    if (!s.StartsWith("-"))
                    {
                        usage(s);
                        return false;
                    }

                    // j is the first colon in the original text. When there is none, the flag
                    // branch below is taken.
                    j = s.IndexOf(':');
                    sA = s.ToLower();
                    if (j < 0)
                    {
                        switch (sA)
                        {
                            // -fullscan only records bit 8. The pan limits still come from the
                            // scan in Process.
                            case "-fullscan":
                                m_sector |= 8;
                                continue;
                            case "-front":
                                m_sides = 1;
                                continue;
                            case "-back":
                                m_sides = 2;
                                continue;
                            case "-both":
                                m_sides = 3;
                                continue;
                            case "-ignoreerrors":
                                Console.WriteLine("Warning: -ignoreerrors not yet implemented");
                                continue;
                            case "-info":
                                m_info = true;
                                continue;
                            case "-verbose":
                                m_verbose = true;
                                continue;
                            case "-ongrid":
                                m_ongrid = true;
                                continue;
                            case "-adjbright":
                                m_adjBrightness = true;
                                continue;
                            // A bare -filtpars is accepted and ignored. Only the colon form stores
                            // parameters.
                            case "-filtpars":
                                continue;
                            // Bare -saveimage and -findmarkers pick their default formats, and the
                            // colon forms below override them.
                            case "-saveimage":
                                m_type_image = "bmp";
                                continue;
                            case "-findmarkers":
                                m_SaveMarkersFmt = "txt";
                                continue;
                            case "-expandbase":
                                m_expandBase = true;
                                continue;
                            case "-recalibrateposition":
                                m_recalibratePosition = true;
                                continue;
                            case "-savediffpictures":
                                m_saveDiffPictures = true;
                                continue;
                            case "-sph":
                                m_sph = true;
                                continue;
                            case "-zup":
                                m_zup = true;
                                continue;
                            case "-tilt":
                                m_useTilt = true;
                                continue;
                            case "-abspan":
                                m_abspan = true;
                                continue;
                            case "-rprc3d":
                                m_rprc3d = true;
                                continue;
                            case "-wait": continue;
                            // An unknown flag prints its keyword and breaks out of the switch,
                            // reaching the return false below. Every known flag continues to the
                            // next argument instead.
                            default: if (s[0] == '-') { usage(s + "\r\nUnknown keyword: " + s.Substring(1)); break; }
                                usage(s); break;
                        }
                        return false;
                    }
                    // A colon at index 1, as in "-:x", leaves no keyword and is rejected.
                    if (j < 2)
                    {
                        usage(s);
                        return false;
                    }
                    // Splitting on every colon turns a path value such as "-c3d:d:\scan.c3d" into
                    // the pieces "-c3d", "d" and "\scan.c3d". That is why path options use sR,
                    // which keeps everything after the first colon in its original case.
                    sAr = sA.Split(':');
                    sR = s.Substring(j + 1);
                    switch (sAr[0])
                    {
                        case "-zendenix":
                            m_zendenix = sR;
                            break;
                        case "-c3d":
                            m_c3dfile = sR;
                            break;
                        case "-out":
                            m_outfile = sR;
                            break;
                        case "-trans":
                            m_trafile = sR;
                            break;
                        case "-autoalign":
                            m_basefile = sR;
                            break;
                        case "-autocolor":
                            m_imgfile = sR;
                            break;
                        case "-filters":
                            m_sFilters = sR;
                            break;
                        case "-photos":
                            m_istarFolder = sR;
                            break;
                        case "-istarparams":
                            m_istarParams = sR;
                            break;
                        case "-fisheyeparams":
                            m_fisheyeParams = sR;
                            break;
                        case "-onscannerparams":
                            m_onscannerParams = sR;
                            break;
                        case "-log":
                            m_log = sR;
                            break;
                        // Format values come from the lower-cased pieces, so "-saveimage:PNG"
                        // stores "png".
                        case "-saveimage":
                            m_type_image = sAr[1];
                            break;
                        case "-findmarkers":
                            m_SaveMarkersFmt = sAr[1];
                            break;
                        case "-extscanmarkers":
                            m_extScanMarkers = sR;
                            break;
                        case "-extcameramarkers":
                            m_extCameraMarkers = sR;
                            break;
                        // int.Parse accepts only whole numbers. "-hsector:30" with no second value
                        // throws on sAr[2], and the catch below reports it.
                        case "-hsector":
                            m_sector |= 1;
                            m_Left = int.Parse(sAr[1]);
                            m_Right = int.Parse(sAr[2]);
                            break;
                        case "-vsector":
                            m_sector |= 2;
                            m_Bottom = int.Parse(sAr[1]);
                            m_Top = int.Parse(sAr[2]);
                            break;
                        case "-sector":
                            m_sector |= 4;
                            m_Left = int.Parse(sAr[1]);
                            m_Right = int.Parse(sAr[2]);
                            m_Bottom = int.Parse(sAr[3]);
                            m_Top = int.Parse(sAr[4]);
                            break;
                        case "-areas":
                            m_areas = sR;
                            m_sector |= 16;
                            break;
                        case "-units":
                            m_sca = sAr[1];
                            // The code treats a 0 from DistUnits.GetUnit as an unknown unit name.
                            if (DistUnits.GetUnit(m_sca, 0) == 0)
                            {
                                Console.WriteLine("Unknown unit: " + m_sca);
                                return false;
                            }
                            break;
                        case "-baseunits":
                            m_baseunits = sAr[1];
                            if (DistUnits.GetUnit(m_baseunits, 0) == 0)
                            {
                                Console.WriteLine("Unknown unit: " + m_baseunits);
                                return false;
                            }
                            break;
                        // Sets a symmetric vertical window: -excludebase:30 gives Bottom 30 and
                        // Top 330.
                        case "-excludebase":
                            m_Bottom = int.Parse(sAr[1]);
                            m_Top = 360 - m_Bottom;
                            break;
                        case "-subsample":
                            m_subsample = InvDouble.Parse(sAr[1]);
                            break;
                        case "-altitude":
                            m_altitude = InvDouble.Parse(sAr[1]);
                            break;
                        case "-hsparse":
                            m_hrate = int.Parse(sAr[1]);
                            break;
                        case "-eqresol":
                            // Only a value starting with 'f' or 'n' turns square-grid output off.
                            // Any other value, such as "t" or "yes", keeps it on, and an empty
                            // value throws on the index and is caught.
                            m_EqResol = "fn".IndexOf(sAr[1][0]) < 0;
                            break;
                        case "-normbright":
                            m_corrBrightness = InvDouble.Parse(sAr[1]);
                            break;
                        case "-ppd":
                            m_ppd = InvDouble.Parse(sAr[1]);
                            break;
                        case "-maxnmarkers":
                            m_MaxNMarkers = int.Parse(sAr[1]);
                            break;
                        case "-export":
                            m_export = sAr[1];
                            if (Array.IndexOf(exportarr, m_export) < 0)
                            {
                                Console.WriteLine("Unknown export format: " + m_export);
                                return false;
                            }
                            break;
                        case "-dcorr":
                            m_DCorr = InvDouble.Parse(sAr[1]);
                            break;
                        case "-lfsmooth":
                            m_lfsmooth = int.Parse(sAr[1]);
                            break;
                        // Stores the whole split array, including "-filtpars" at index 0, so
                        // UpdateFilterParams reads name/value pairs starting at index 1.
                        case "-filtpars":
                            m_filtpars = sAr;
                            break;
                        case "-topmarkersangle":
                            m_topmarkersangle = InvDouble.Parse(sAr[1]);
                            break;
                        default: usage("Unknown keyword: " + sAr[0]); return false;
                    }
                    if (j < 0 || s[j] != ':')
                    {
                        usage(s);
                        return false;
                    }
                }
                catch
                {
                    usage("Wrong keyword usage: " + s);
                    return false;
                }
            }
            // With no arguments at all, the help text is printed and the instance does nothing.
            if (args.Length == 0)
            {
                usage("");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parsing happens once, here. The requested pan limits are saved before Process overwrites
        /// m_Left and m_Right for each file.
        /// </summary>
        public C3d2Ptx(string[] args)
        {
            m_todo = Parse(args);
            m_reqLeft = m_Left;
            m_reqRight = m_Right;
        }

        /// <summary>
        /// ProcessC3DMain writes this for each file in directory mode.
        /// </summary>
        public string C3dfile
        {
            get { return m_c3dfile; }
            set { m_c3dfile = value; }
        }

        /// <summary>
        /// Set to null before each batch file, so set_outname derives the output name from that
        /// file.
        /// </summary>
        public string Outfile
        {
            get { return m_outfile; }
            set { m_outfile = value; }
        }

        /// <summary>
        /// True until the first Process call has passed its log setup, so the log file writers are
        /// created once per instance.
        /// </summary>
        private bool m_bfirst = true;

        /// <summary>
        /// Runs one conversion. It works out and checks the processing sectors, builds and
        /// configures the helper, and sets up logging. It then starts DoCompute on a worker thread
        /// and blocks until the worker reports through m_comp. Returns false when parsing failed or
        /// the pan range could not be read, and true once the worker ends, even if saving failed.
        /// Checking errors are thrown to the caller.
        /// </summary>
        private bool Process(string[] args)
        {
            try
            {
                if (m_c3dfile != null)
                {
                    // The scan covers pan angles from dt to dt plus its field of view. Only this
                    // block's exceptions are caught and turned into a false return.
                    double dt = MFHelper.GetStartPanAngle(m_c3dfile);
                    double dt2 = dt + MFHelper.GetFOV(m_c3dfile);
                    // The 1e-6 nudges stop near-whole angles from widening the range. A start of
                    // 9.9999999 floors to 10 instead of 9, and an end of 190.0000001 ceils to 190
                    // instead of 191.
                    int ist = (int)Math.Floor(dt + 1e-6);
                    int iend = (int)Math.Ceiling(dt2 - 1e-6);
                    // Without -hsector or -sector (bits 1 and 4), the whole pan range of this file
                    // is used.
                    if ((m_sector & 5) == 0)
                    {
                        m_Left = ist;
                        m_Right = iend;
                    }
                    else
                    {
                        // Restores the requested limits, because an earlier file in a batch may
                        // have narrowed them.
                        m_Left = m_reqLeft;
                        m_Right = m_reqRight;
                        // Shifts the scan range down by whole turns until its start lies below the
                        // requested right edge, then intersects the two. Example: a request of
                        // 30:210 and a scan from 400 to 760 shifts the scan to 40 to 400, giving
                        // 40:210.
                        while (ist >= m_Right)
                        {
                            ist -= 360;
                            iend -= 360;
                        }
                        m_Left = Math.Max(m_Left, ist);
                        m_Right = Math.Min(m_Right, iend);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            int i = 0;
            if (!m_todo) return false;
            if (m_c3dfile != null && !File.Exists(m_c3dfile))
                throw new Exception("Input file not found: " + m_c3dfile);
            // Allowed: any mix of bits 1 and 2, bit 4 alone, 8 alone or 16 alone. -hsector with
            // -sector gives 5 and is rejected, and -fullscan with -hsector gives 9 and is also
            // rejected.
            if (m_sector > 4 && m_sector != 8 && m_sector != 16)
                throw new Exception("incompatible sector parameters");
            // Explicit areas skip these checks.
            if (m_sector != 16)
            {
                if (m_Left >= m_Right)
                {
                    throw new Exception(String.Format("Bad Left:{0}Right values:{1}", m_Left, m_Right));
                }
                if (m_Bottom < 0 || m_Bottom > 360 || m_Top < 0 || m_Top > 360 || m_Bottom >= m_Top)
                {
                    throw new Exception("Bad Low:High (or excludebase) values");
                }
                // With a side selected, the low angle must stay below 180, the split point between
                // front and back.
                if (m_sides != 0 && m_Bottom >= 180)
                {
                    throw new Exception("Low angle conflicts with Scan Side");
                }
            }
            double[] angles;

            // Angles are passed in groups of four: left, right, low, high.
            if (m_areas == null)
            {
                angles = new double[] { m_Left, m_Right, m_Bottom, m_Top };
                switch (m_sides)
                {
                    // Front keeps the part up to 180, so the default 45:315 becomes 45:180. Back
                    // mirrors the window into 180..360, so 45:315 becomes 180:315.
                    case 1:
                        angles[3] = Math.Min(m_Top, 180); break;
                    case 2:
                        angles[2] = Math.Max(360 - m_Top, 180);
                        angles[3] = 360 - m_Bottom;
                        break;
                    // For both sides, a window whose top reaches 180 gets 360 minus low as its
                    // high angle, so 45:200 becomes 45:315. A window that lies entirely below 180
                    // becomes two sectors with the same pan limits: 30:120 gives 30:120 and
                    // 240:330.
                    case 3:
                        if (m_Top >= 180)
                            angles[3] = 360 - m_Bottom;
                        else
                        {
                            angles = new double[8];
                            angles[0] = angles[4] = m_Left;
                            angles[1] = angles[5] = m_Right;
                            angles[2] = m_Bottom;
                            angles[3] = m_Top;
                            angles[6] = 360 - m_Top;
                            angles[7] = 360 - m_Bottom;
                        }
                        break;
                }
                // A high angle of 360, for example from -excludebase:0, is lowered to 359.999 in
                // the first sector.
                if (m_Top % 360 == 0) angles[3] = 359.999;
            }
            else
                angles = Array.ConvertAll<string, double>(m_areas.Split(new char[] { ':', ';' }), InvDouble.Parse);

            if (m_c3dfile == null) throw new Exception("No input c3d file");
            // The path is made absolute before set_outname, so a derived output name lands beside
            // the input.
            m_c3dfile = Path.GetFullPath(m_c3dfile);
            set_outname();
            // -ongrid is accepted only for export names that start with btx or are exactly ptx or
            // tzs. set_outname has already filled m_export at this point.
            if (m_ongrid && !m_export.StartsWith("btx") && m_export != "ptx" && m_export != "tzs")
                throw new Exception("Points 'on grid' implemented only for ptx");
            if (m_rprc3d)
            {
                // The "ZENDENIXFromScan:" prefix marks that the parameters were taken from the c3d file
                // itself. This value is only logged, and the helper receives a null zendenix.
                m_zendenix = "ZENDENIXFromScan:" + m_c3dfile;
                m_iproc = new SphericalProcHelper(m_c3dfile, null, null);
            }
            else
            {
                if (m_zendenix == null || m_autoZendenix)
                {
                    m_autoZendenix = true;
                    // With no -zendenix, the scanner id is read from the c3d file and mapped to its
                    // parameters file. If either step yields null, File.Exists(null) is false, so
                    // the exception below fires.
                    m_zendenix = getrpr.GetScannerIdFromFile(m_c3dfile);
                    if (m_zendenix != null)
                        m_zendenix = getrpr.GetScannerParamsFile(m_zendenix, Console.Out);
                }
                if (!File.Exists(m_zendenix))
                    throw new Exception("Scanner parameters file not found: " + m_zendenix);
                m_iproc = new SphericalProcHelper(m_c3dfile, m_zendenix, null);
            }
            // The filter file is loaded before UpdateFilterParams, so -filtpars values are applied
            // to the loaded set.
            m_iproc.SetAngles(angles);
            m_iproc.LoadFiltersParams(m_sFilters);
            if (m_filtpars != null)
                UpdateFilterParams();
            // The -dcorr value is multiplied by 1000 before it reaches the helper.
            m_iproc.SetParm(null, m_DCorr * 1000, m_lfsmooth);
            // The log file and LogWin.Default are created on the first call only. Later batch
            // calls keep writing through the same delegates.
            if (m_log != null && m_bfirst)             {
                TextWriter wtr = new StreamWriter(new EncryptedStream(m_log,true));
                LogEx le = new LogEx(wtr, Console.Out);
                LogWin.Default=new LogWin(wtr, le);
                // logex is rebound to the extended log only in verbose mode. log2, used for every
                // message here, goes to the extended writer once a log exists.
                if (m_verbose)
                    logex = LogWin.Default.LogEx.WriteLine;
                log = LogWin.Default.Log.WriteLine;
                log2 = LogWin.Default.LogEx.WriteLine;
            }
            // && binds tighter than ||, so the header is written on every call when -log is set,
            // but only on the first call when just -verbose is set.
            if (m_log != null || m_verbose && m_bfirst)
            {
                log2(vers);
                log2("Command line:\r\n<" + Environment.CommandLine+">");
                log2("Executable: " + exepath);
                i = 0;
                log2("Options:");
                foreach (string ss in args) log2("{0}: {1}", ++i, ss);
            }
            // Cleared here, so later calls skip both the log creation and the verbose-only header.
            m_bfirst = false;
            if (m_log != null)
                m_log = Path.GetFullPath(m_log);
            if (m_c3dfile != null)
                m_c3dfile = Path.GetFullPath(m_c3dfile);
            if (m_outfile != null)
            {
                m_outfile = Path.GetFullPath(m_outfile);
                string sF = m_export;
                // btxv2 shares the .btx extension; btxv6 keeps its own, by which the v6 writer
                // is chosen. The output extension is forced to match the export format, e.g.
                // "-out:a.txt -export:ptx" writes a.ptx.
                if (sF == "btxv2") sF = "btx";
                if (Path.GetExtension(m_outfile).ToLower() != "." + sF)
                    m_outfile = Path.ChangeExtension(m_outfile, "." + sF);
            }
            if (m_log != null || m_verbose)
            {
                if (m_log != null) log2("Log file: " + m_log);
                if (m_c3dfile != null) log2("Input C3d file: " + m_c3dfile);
                if (m_zendenix != null) log2("Scanner Zendenix file: " + m_zendenix);
                if (m_outfile != null) log2("Output file: " + m_outfile);
            }
			// Only the first four angles, the first sector, are logged.
			log2("Process sector {0}:{1}:{2}:{3}",
						angles[0], angles[1], angles[2], angles[3]);
            log2("\r\nProcessing begin: " + DateTime.Now);
            if (m_info)
            {
                log2("* Scan Information Begin");
                log2("* Scan Information End\r\n");
            }

            // The computation runs on its own thread while this one prints progress. DoCompute
            // sets m_comp to a nonzero value as its last step.
            m_copThread = new Thread(DoCompute);
            Console.WriteLine("Computing");
            DateTime dtB = DateTime.Now;
            m_comp = 0;
            m_copThread.Start();
            i = 0;
            // Polls once a second and prints a dot every fifth second, so a 12-second run prints
            // two dots.
            while (m_comp == 0)
            {
                Thread.Sleep(1000);
                if (++i % 5 == 0)
                    Console.Write(".");
            }
            Console.WriteLine("");
            m_iproc = null;
            // The helper was already closed by DoCompute. Dropping the reference and collecting
            // here happens before the timing is reported.
            GC.Collect(); GC.WaitForPendingFinalizers();
            log2("\r\nProcessing end: " + DateTime.Now);
            TimeSpan ts = DateTime.Now.Subtract(dtB);
            // Whole minutes and the remaining seconds, so 125 seconds gives "2min 5sec".
            string sCalcTime = String.Format("Calculations time = {0}min {1}sec",
                (int)(ts.TotalMinutes), (int)(ts.TotalSeconds) % 60);
            // Adds the console to log2, so the timing also shows on screen when otherwise only the
            // log file would receive it.
            if (!m_verbose && m_log != null)
                log2 += Console.WriteLine;
            log2(sCalcTime);
            flush();
            return true;
        }

        /// <summary>
        /// Applies -filtpars on top of the filters loaded from the filter file. It first clears the
        /// flags for incidence angle, minimum amplitude, distance limits, gaps and minimum area,
        /// and each name/value pair then re-enables its own filter. Example:
        /// "-filtpars:dmin:0.5:dmax:30" sets DMin to 500000 and DMax to 30000000 and leaves the
        /// other cleared filters off. Unknown names are ignored, and the loop bound skips a
        /// trailing name that has no value.
        /// </summary>
        private void UpdateFilterParams()
        {
            SysaVio.ProjectFiltersParameters par = m_iproc.Filters;
            par.UseAMin = par.UseDMax = par.UseDMin = par.UseGaps = par.UseIncAngle =
                par.UseMinArea = false;
            double v;
            for (int i = 1; i < m_filtpars.Length - 1; i += 2)
            {
                v = InvDouble.Parse(m_filtpars[i + 1]);
                switch (m_filtpars[i])
                {
                    case "alim":
                        par.UseIncAngle = true;
                        par.IncidenceAngle = v;
                        break;
                    case "amin":
                        par.UseAMin = true;
                        // Amplitude limits are truncated to whole numbers, so 12.7 becomes 12.
                        par.AMin = (int)v;
                        break;
                    case "amax":
                        par.UseAMax = true;
                        par.AMax = (int)v;
                        break;
                    case "dmin":
                        par.UseDMin = true;
                        par.DMin = (int)(v * 1e6);
                        break;
                    case "dmax":
                        par.UseDMax = true;
                        par.DMax = (int)(v * 1e6);
                        break;
                    case "gap":
                        par.UseGaps = true;
                        par.GapWidth = v;
                        break;
                    case "asize":
                        par.UseMinArea = true;
                        par.MinArea = v;
                        break;
                }
            }
            // Assigned back so the helper receives the edited parameters.
            m_iproc.Filters = par;
        }

        /// <summary>
        /// Fills in defaults for the export format, output name and units. With neither -export nor
        /// -out, the format is ptx and the output is the input path with its extension changed to
        /// ptx. With only -out, the format is taken from the output name's extension. Formats msh,
        /// pld and ptb default to "um" and throw on any other unit, while all other formats default
        /// to "m". "mcm" and "µm" are accepted as spellings of "um".
        /// </summary>
        private void set_outname()
        {
            if (m_export == null)
                m_export = (m_outfile == null) ? "ptx" : Path.GetExtension(m_outfile).Substring(1);
            if (m_outfile == null)
                m_outfile = Path.ChangeExtension(m_c3dfile, m_export);
            bool t3d = m_export == "msh" || m_export == "pld" || m_export == "ptb";
            if (m_sca == "mcm" || m_sca == "µm") m_sca = "um";
            if (m_sca == null)
                m_sca = t3d ? "um" : "m";
            if (m_sca != "um" && t3d) throw new Exception("-units value \"" + m_sca + "\" is incompatible with export format " + m_export);
        }

        /// <summary>
        /// Flushes only when a log file exists, because LogWin.Default is created only in that
        /// case.
        /// </summary>
        private void flush()
        {
            if (m_log != null)
            {
                LogWin.Default.Log.Flush();
                LogWin.Default.LogEx.Flush();
            }
        }

        /// <summary>
        /// Runs on the worker thread started by Process. It hands the coordinate, cloud,
        /// refraction, base, marker and camera settings to the helper and then calls SavePoints,
        /// which writes the outputs. Exceptions are printed and leave m_status false. The helper is
        /// closed in both cases, and m_comp is written last, so Process resumes only after cleanup.
        /// </summary>
        private void DoCompute()
        {
            m_status = false;
            m_comp = 0;
            try
            {
                // When tilt data is used, this call comes before SetCPT.
                if (m_useTilt)
                    m_iproc.GetExpressView(45);
                // A null matrix is passed when no -trans file is given or the file does not exist.
                double[,] tr = ReadMatr(m_trafile);
                // Option bits: 1 when -ZUp is absent, 2 for -AbsPan, 4 for -tilt. -AbsPan alone
                // gives 3, and -ZUp with -tilt gives 4.
                int iopt = (m_zup ? 0 : 1) + (m_abspan ? 2 : 0) + (m_useTilt ? 4 : 0);
                m_iproc.SetCPT(iopt, tr);
                m_iproc.SetCloudParams(m_EqResol, m_hrate, m_ongrid, m_subsample,
                    m_adjBrightness, m_corrBrightness, int.MaxValue, 50000000);
                m_iproc.SetDefaultRefraction(m_altitude);
                if (m_basefile != null)
                {
                    m_iproc.SetGeoBase(m_basefile, m_baseunits, m_expandBase);
                }
                m_iproc.SetMarkerParams(m_MaxNMarkers, m_topmarkersangle);
                bool bGoto = true;
                // Only the first matching camera source is used, in this order: an -autocolor
                // image, then IStar, FishEye or OnScanner parameters. Each of the last three also
                // needs a -photos folder.
                if (m_imgfile != null)
                {
                    m_iproc.SetCameraParams("Spherical", null, m_imgfile, true,
                        false, bGoto, false, 0, 1, m_extCameraMarkers);
                }
                else if (m_istarParams != null && m_istarFolder != null)
                {
                    m_iproc.SetCameraParams("IStar", m_istarParams, m_istarFolder, true,
                        false, bGoto, false, 0, 1, m_extCameraMarkers);
                }
                else if (m_fisheyeParams != null && m_istarFolder != null)
                {
                    m_iproc.SetCameraParams("FishEye", m_fisheyeParams, m_istarFolder, true,
                        false, bGoto, false, 0, 1, m_extCameraMarkers);
                }
                else if (m_onscannerParams != null && m_istarFolder != null)
                {
                    // The OnScanner call passes false as the fourth argument and hands over the
                    // recalibration and difference-picture options.
                    m_iproc.SetCameraParams("OnScanner", m_onscannerParams, m_istarFolder,
                        false, m_recalibratePosition, bGoto, m_saveDiffPictures, 0, 1, m_extCameraMarkers);
                }
                m_iproc.ExternalMarkers = m_extScanMarkers;
                m_status = m_iproc.SavePoints(m_outfile, m_sca, m_export,
                    m_type_image, m_sph, m_ppd, m_SaveMarkersFmt);
                // A recalibrated OnScanner position is written as "$$cam.xml" in the output file's
                // folder.
                if (m_onscannerParams != null && m_recalibratePosition)
                {
                    string camfile = Path.Combine(Path.GetDirectoryName(m_outfile), "$$cam.xml");
                    m_iproc.SaveCameraPosition(camfile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            log2("\r\nSavePoints Status: " + m_status);
            flush();
            m_iproc.Close();
            m_iproc = null;
            GC.Collect(); GC.WaitForPendingFinalizers();
            // Set last, so the waiting thread does not continue until closing and collection are
            // done.
            m_comp = m_status ? 1 : -1;
        }

        /// <summary>
        /// Entry point. When -c3d names a directory, each *.c3d file in it is processed with the
        /// same parsed options, and an exception on one file is swallowed before moving to the
        /// next. Otherwise a single Process call runs. Other exceptions are printed, not rethrown.
        /// </summary>
        public static void ProcessC3DMain(string[] args)
        {
            try
            {
                C3d2Ptx x = new C3d2Ptx(args);
                if (x.C3dfile != null && Directory.Exists(x.C3dfile))
                {
                    var di = new DirectoryInfo(x.C3dfile);
                    FileSystemInfo[] v = di.GetFileSystemInfos("*.c3d");
                    foreach (var f in v)
                    {
                        if (f is FileInfo)
                        {
                            // Rebuilds the full path from the file's directory and name.
                            String s = Path.Combine(((FileInfo)f).Directory.FullName, ((FileInfo)f).Name);
                            try
                            {
                                x.Outfile = null;
                                x.C3dfile = s;
                                x.Process(args);
                            }
                            catch
                            {
                                // Ignore error
                            }
                        }
                    }
                }
                else
                    x.Process(args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns null for a null, empty or missing file name, which DoCompute passes on as no
        /// extra transformation. Otherwise the loaded matrix is converted to a double array.
        /// </summary>
        private double[,] ReadMatr(string ftr)
        {
            if (ftr == null || ftr == "" || !File.Exists(ftr)) return null;
            Matr m = Matr.LoadMatr(ftr);
            return m.ToDouble();
        }
    }
}
