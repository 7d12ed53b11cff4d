/*
 * Wraps one MFHelper processing session over a scan file and turns export requests into a queue of
 * parameter packs that are built in one pass. The constructor reads and logs the scan header, then
 * initialises the helper in a project directory. Setter methods store cloud, camera, marker and
 * transform options in fields, and the Add*Task methods read those fields when each pack is
 * created, so the setters must run before tasks are added. MakeTasks resolves markers for the
 * shared AfterMarkersTask, builds and finishes every pack, then clears the queue and disposes the
 * camera. Express views, meshes and full images call the helper directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using norlania.lib.system;

using melvania.processing.mflib.helper;
using melvania.processing.mflib.project;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;

using melvania.processing.camera;

using SysaVio;

using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.c3d2ptx {
  public class SphericalProcHelper {
    private bool equalResol = true;
    /// <summary>
    /// Passed to cloud packs as PTBPercent; the six-argument AddCloudTask overrides it only while
    /// its pack is created.
    /// </summary>
    private double subsample = 1.0;
    /// <summary>
    /// Horizontal sparse step for cloud packs; the vertical step is this value times the scan
    /// aspect when equalResol is set.
    /// </summary>
    private int hrate = 1;
    /// <summary>
    /// Negative values make GetAmpScale ask the helper for an amplitude limit, while other values
    /// give a fixed 20000; the value also goes to cloud packs as Brightness.
    /// </summary>
    private double normAmp = -1.0;
    /// <summary>
    /// Point cap for cloud packs (PTBMaxNPoints); the six-argument AddCloudTask replaces it only
    /// for one call.
    /// </summary>
    private int PTBNPt = 20000000;
    private int PicNPt = 50000000;
    private bool SaveUnpaintedPoints = true;
    private double CameraSaturation = 1.0;
    private ProjectFiltersParameters m_filters;
    private MFHelper m_proj;
    private List<IMFParamsPack> m_tasks;
    private int MaxNMrk = 50;
    private double TopMarkersAngle = 150.0;
    /// <summary>
    /// Orientation index and extra matrix that GetCPT combines into the coordinate transform given
    /// to packs and mesh export.
    /// </summary>
    private int m_orient = 0;
    private Matr m_extmatr = null;
    private bool ongrid = false;
    private bool aadj = false;

    private MFMarkersOptions MOpt = new MFMarkersOptions();
    public ProjectFiltersParameters Filters {
      get {
        return m_filters;
      }
      set {
        // Copies the properties into the existing object instead of replacing the reference, so
        // anyone holding m_filters sees the new values; the constructor ensures m_filters is not
        // null.
        CopyFilters(m_filters, value);
      }
    }
    public MFHelper GetMFHelper {
      get {
        return m_proj;
      }
    }
    public MFScan GetMFScan {
      get {
        return m_proj.Scan;
      }
    }
    public string ConfName { get { return m_proj.ConfName; } }
    public string ScanName { get { return m_proj.ScanName; } }

    private bool UseXmlCameraPosition = false;
    private bool ImproveCameraPosition = false;
    private bool SaveOnScannerDiffPics = false;
    private string CameraType = null;
    private string PhotoName = null;
    private string CameraParams = null;
    private string ExternalCameraMarkers = null;
    private double CameraContrast = 0.0;
    private string GeoBaseName = null;
    private string GeoBaseUnits = null;
    private bool ExpandBase = false;

    /// <summary>
    /// When set, CheckMarkers takes markers from this file instead of the scan's .mrk file or a new
    /// search.
    /// </summary>
    public string ExternalMarkers = null;

    public bool Compute() {
      return true;
    }

    private static void CopyFilters(ProjectFiltersParameters dst, ProjectFiltersParameters src) {
      StructTools.CopyAllProperties(src, dst);
    }

    public void LoadFiltersParams(string sFilter) {
      // A null path yields default parameters; a non-null path that fails to load gives null and
      // raises an exception.
      ProjectParameters pp = (sFilter == null) ? new ProjectParameters() :
      MFFiltersParametersHelper.ReadFromFile(sFilter);
      if (pp == null)
        throw new System.Exception("Error loading Filter file: " + sFilter);
      m_filters = pp.Filters;
    }


    public static string GenTempName(string fn) {
      // The sortable "s" pattern contains colons, which are replaced with underscores so the
      // result can be used as a directory name next to the scan file.
      return IO.GetFullNameWithoutExtension(fn) + "_" + DateTime.Now.ToString("s").Replace(':', '_').Replace('/', '_');
    }

    public SphericalProcHelper(string sC3DFileName, string sZendenixParams, string sprj) {
      // With no project directory given, a time-stamped one is derived from the scan name, so
      // repeated runs do not share a directory.
      if (sprj == null)
        sprj = GenTempName(sC3DFileName);
      Directory.CreateDirectory(sprj);
      m_proj = new MFHelper();
      m_filters = new ProjectFiltersParameters();
      FillSyviVio fc3f = new FillSyviVio(sC3DFileName);
      // The header is read and logged before Init, so it appears in the log even if initialisation
      // fails.
      m_ScanHeader = fc3f.ReadHeader();
      PrintToLog(m_ScanHeader, LogWin.Default.LogEx, sZendenixParams);
      // On failure the constructor returns early, without setting refraction or creating the task
      // list.
      if (!m_proj.Init(sC3DFileName, sZendenixParams, sprj)) {
        Console.WriteLine("Can't init processing by {0}", sZendenixParams);
        return;
      }
      // Starts with the default refraction for altitude 0; SetDefaultRefraction can replace it
      // later.
      m_proj.SetRefraction(m_proj.GetDefaultRefraction(0.0));
      m_tasks = new List<IMFParamsPack>();
    }

    public double InternalTemperature { get { return m_proj.InternalTemperature; } }

    private void PrintToLog(C3DHeader _Head, TextWriter _tw, string _rprname) {
      _tw.WriteLine("========");
      _tw.WriteLine("Scan Name: " + _Head.Name);
      _tw.WriteLine("Scanner ID: " + _Head.ScannerId);
      _tw.WriteLine("Scan Date and Time: " + _Head.ScanTime);
      _tw.WriteLine("Scanned with ZENDENIX: " + Path.GetFileName(_Head.PrvName));
      _tw.WriteLine("Configuration: " + _Head.ConfigName);
      _tw.WriteLine("Density: {0} LPD x {1} PPD", _Head.HDens, _Head.VDens);
      _tw.WriteLine("Processing with zendenix: " + Path.GetFileName(_rprname));
      _tw.WriteLine("========");
    }

    public void SetAngles(double[] ang) {
      SphericalAngle[] angles = Array.ConvertAll(ang, SphericalAngle.FromDeg);
      m_proj.SetAngles(angles);
    }

    /// <summary>
    /// Exceptions from the helper are swallowed so the finalizer cannot throw. m_proj is cleared
    /// only after a successful Close, and the null check makes repeated calls do nothing.
    /// </summary>
    public void Close() {
      if (m_proj == null)
        return;
      try {
        m_proj.Close();
        m_proj = null;
      }
      catch (Exception) {
      }
    }

    ~SphericalProcHelper() {
      Close();
    }

    public RSPadCS GetExpressView(double lowangle) {
      // The cache sits next to the scan, for example "d:\x\scan1.c3d" gives "d:\x\scan1_ev.ri".
      string fcache = IO.GetFullNameWithoutExtension(ScanName) + "_ev.ri";
      if (File.Exists(fcache)) {
        try {
          FileStream fs = new FileStream(fcache, FileMode.Open, FileAccess.Read);
          BinaryReader br = new BinaryReader(fs);
          RSPadCS v = new RSPadCS();
          bool b = v.LoadIn(br);
          fs.Close();
          // A cache that fails to load or throws falls through to a rebuild.
          if (b) {
            return v;
          }
        }
        catch {
        }
      }
      RSPadCS ev = null;
      try {
        // The view is rebuilt at 8 PPD between lowangle and just under 180 degrees and written
        // back to the cache. Write errors are ignored, so the view can be returned uncached, or
        // null if the build itself failed.
        ev = m_proj.GetExpressView(SphericalResolution.FromPPD(8), SphericalAngle.FromDeg(lowangle), SphericalAngle.FromDeg(179.999));
        FileStream fs = new FileStream(fcache, FileMode.Create, FileAccess.Write);
        BinaryWriter bw = new BinaryWriter(fs);
        ev.Save(bw);
        fs.Close();
      } catch { }
      return ev;
    }


    public void MakeMesh(string fn, double scale, double ppd, int maxNPoints) {
      string ttt = fn.ToLower();
      SphericalResolution res = new SphericalResolution();
      res.PPD = ppd;
      string fnn = ttt;
      melvania.DxExport.MeshType tp = melvania.DxExport.MeshType.PLAIN;
      // Names ending in "msh" are written natively under the lowercased name. Other names are
      // built to a temporary file with "_" appended and converted by extension, for example
      // "Out.PLY" builds "out.ply_" as PLY.
      if (!ttt.EndsWith("msh")) {
        fnn = ttt + "_";
        string ext = Path.GetExtension(ttt).ToLower().TrimStart('.');
        switch (ext) {
          case "dxfm": tp = melvania.DxExport.MeshType.DXF; break;
          case "stl": tp = melvania.DxExport.MeshType.STL; break;
          case "obj": tp = melvania.DxExport.MeshType.OBJ; break;
          case "ply": tp = melvania.DxExport.MeshType.PLY; break;
          default:
            throw new Exception(ext + " not supported");
        }
      }
      m_proj.BuildMesh(fnn, res, maxNPoints, null);
      if (!ttt.EndsWith("msh")) {
        // Color comes from an on-scanner camera if CreateCamera yields one; the camera is kept in
        // m_camdata and shared with later tasks.
        Matr cpt = GetCPT();
        if (m_camdata == null)
          m_camdata = CreateCamera();
        OnScannerCamera cam = m_camdata as OnScannerCamera;
        if (cam != null) {
          // A false result only means the chosen format does not carry color, so it is logged and
          // the uncolored file stands.
          if (!melvania.DxExport.MeshConverter.Save(fnn, fn, tp, scale, cam.GetColor, cpt)) {
            LogWin.Default.LogEx.WriteLine("Selected mesh format not colored");
          }
        } else {
          melvania.DxExport.MeshConverter.Save(fnn, fn, tp, scale, false, cpt);
        }
        // The temporary native mesh is removed once the converted file is saved.
        File.Delete(fnn);
      }
    }

    /// <summary>
    /// These formats go through an intermediate btx file in AddCloudTaskPTX; all others take the
    /// ptb path.
    /// </summary>
    internal static bool IsPtx(string fmt) {
      return Array.IndexOf(new string[] { "ptx", "btx", "btxv2", "btxv6", "sptx", "tzs", "e57", "las", "laz" }, fmt) >= 0;
    }

    internal static bool IsMesh(string fmt) {
      return Array.IndexOf(new string[] { "ply", "obj", "stl", "dxfm", "msh" }, fmt) >= 0;
    }

    public void SetCameraParams(string _camType, string _camParams, string _photoName,
      bool _alignByMarkers, bool _alignByScan, bool _saveUnpainted, bool _saveCamPics, 
      double _contrast, double _saturation, string _extMarkers) {
      CameraType = _camType;
      CameraParams = _camParams;
      PhotoName = _photoName;
      // alignment method
      UseXmlCameraPosition = !_alignByMarkers;
      ImproveCameraPosition = _alignByScan;
      // save pictures
      SaveOnScannerDiffPics = _saveCamPics;
      ExternalCameraMarkers = _extMarkers;
      SaveUnpaintedPoints = _saveUnpainted;

      CameraContrast = _contrast;
      CameraSaturation = _saturation;
    }

    public void SetGeoBase(string _geoBase, string _units, bool _expandBase) {
      GeoBaseName = _geoBase;
      GeoBaseUnits = _units;
      ExpandBase = _expandBase;
    }


    public void SetCPT(int _orient, double[,] _extMatr) {
      m_orient = _orient;
      m_extmatr = new Matr(_extMatr);
    }

    public void SetCloudParams(bool _equalResol, int _hrate, bool _ongrid, double _subsample, bool _aadj, double _normAmp, int _ptbNPt, int _PicNPt) {
      equalResol = _equalResol;
      hrate = _hrate;
      ongrid = _ongrid;
      subsample = _subsample;
      aadj = _aadj;
      normAmp = _normAmp;
      PTBNPt = _ptbNPt;
      PicNPt = _PicNPt;
    }

    public void SetMarkerParams(int _maxNMrk, double _topAngle) {
      MaxNMrk = _maxNMrk;
      TopMarkersAngle = _topAngle;
    }

    public void SetMarkerOptions(MFMarkersOptions _opt) {
      MOpt = _opt;
    }

    AfterMarkersTask m_mtask = null;
    private ICamera m_camdata;

    /// <summary>
    /// Resets the queue and the shared after-markers task and disposes the camera, so the next
    /// batch starts clean.
    /// </summary>
    public void ClearTasks() {
      m_tasks = new List<IMFParamsPack>();
      m_mtask = null;
      if (m_camdata != null)
        ((IDisposable)m_camdata).Dispose();
      m_camdata = null;
    }

    public bool SavePoints(string fname, string sca, string fmt, string imgext, bool bsph, double ppd, string mrkfmt) {
      m_proj.SetFilters(m_filters);
      // A mesh request is built right away and fmt becomes "none", so no cloud task is queued for
      // the same call.
      if (IsMesh(fmt)) {
        MakeMesh(fname, DistUnits.GetUnit(sca, 1000000), ppd, 50000000);
        fmt = "none";
      }
      if (mrkfmt != null) {
        string fnmarkers = mrkfmt;
        string markext = mrkfmt;
        // A bare extension names a file beside fname, for example fname "a.ptx" and "txt" give
        // "a.txt". A value with a dot is taken as the full path, and its lowercased extension
        // becomes the format.
        if (!mrkfmt.Contains(".")) {
          fnmarkers = Path.ChangeExtension(fname, mrkfmt);
        } else {
          markext = Path.GetExtension(mrkfmt).Substring(1).ToLower();
        }
        AddMarkerTask(fnmarkers, markext, sca);
      }
      if (fmt != null && fmt != "none") {
        AddCloudTask(fname, fmt, sca, null);
      }
      if (imgext != null) {
        string fnpictures = imgext;
        string imgext1 = imgext;
        if (!imgext.Contains(".")) {
          fnpictures = Path.ChangeExtension(fname, imgext);
        } else {
          imgext1 = Path.GetExtension(imgext).Substring(1).ToLower();
        }
        AddPictureTask(fnpictures, imgext1, bsph, ppd);
      }
      // Markers, cloud and picture packs are queued in that order and all built by one MakeTasks
      // call.
      return MakeTasks();
    }

    private Dictionary<string, IDX[]> ReadExtCameraMarkers() {
      StreamReader sr = new StreamReader(ExternalCameraMarkers);
      Dictionary<string, IDX[]> res = new Dictionary<string, IDX[]>();
      // Each line is a name followed by integer pairs, for example "P1 10 20 30 40" gives P1 with
      // (10,20) and (30,40). Lines with one token are skipped, an odd trailing token is ignored,
      // and a repeated name makes Add throw.
      for (; ; ) {
        string line = sr.ReadLine();
        if (line == null)
          break;
        string[] parts = line.Split(new char[] { ' ', '\t' });
        int len = parts.Length;
        if (len > 1) {
          int cnt = (len - 1) / 2;
          IDX[] idxs = new IDX[cnt];
          for (int i = 0; i < cnt; i++) {
            IDX v = new IDX();
            v.I = int.Parse(parts[2 * i + 1]);
            v.J = int.Parse(parts[2 * i + 2]);
            idxs[i] = v;
          }
          res.Add(parts[0], idxs);
        }
      }
      return res;
    }

    private ICamera CreateCamera() {
      // IStar image parameter files give no camera here; AddSaveCloudPrm passes them to cloud
      // packs as NctriFile instead.
      if (!File.Exists(CameraParams) || CameraProcessing.IsIStarImage(CameraParams)) {
        return null;
      }
      return CameraProcessing.CreateCamera(PhotoName, CameraParams, ScanName);
    }
    
    // -mark fmt bin | mrk | fmt ext | fmt xml - markers export
    public void AddMarkerTask(string fn, string mrkfmt, string sca) {
      double cntu = DistUnits.GetUnit(sca, 1000000);
      // The mrk format and a null format keep native units (factor 1) regardless of sca.
      if (mrkfmt == "mrk" || mrkfmt == null) {
        cntu = 1.0;
      }

      SearchMarkersPrm prm = new SearchMarkersPrm() {
        DFunc = null,
        GetCPt = GetCPT,
        MaxNMarkers = MaxNMrk,
        MaxNPoints = 50000000,
        TopMarkersAngle = TopMarkersAngle,
        Options = MOpt,
        OutFormat = mrkfmt,
        OutName = fn,
        PPD = 35,
        SphericalCS = false,
        Proj = m_proj,
        Units = cntu,

        GeoBase = GeoBaseName,
        GeoBaseUnits = GeoBaseUnits,
        ExpandBase = ExpandBase,

        AfterTask = m_mtask
      };

      m_tasks.Add(prm);
      // If a cloud task already created the after-markers task, this search feeds it and reports
      // how many markers to expect. A search queued earlier is linked later in CheckMarkers.
      if (m_mtask != null) {
        prm.AfterTask = m_mtask;
        m_mtask.NeedMarkers(MaxNMrk);
      }
    }

    public MFBuildPicturePack AddPictureTask(string fn, string imgext, bool bsph, double ppd) {
      if (imgext == null && fn != null) {
        // With no extension given, it is taken from the file name, so fn must then contain a dot.
        imgext = Path.GetExtension(fn).Substring(1).ToLower();
      }
      SavePicturePrm prm = new SavePicturePrm() {
        GetAmpLimit = GetAmpScale,
        DFunc = null,
        MaxNPoints = PicNPt,
        OutFormat = imgext,
        OutName = fn,
        PPD = ppd,
        SphericalCS = bsph
      };
      m_tasks.Add(prm);
      // The pack is returned so the caller can read its result after MakeTasks.
      return prm;
    }

    public Matr GetCPT() {
      return GetCPT(m_orient, m_extmatr);
    }

    public Matr GetCPT(int _orient, Matr _extmatr) {
      Matr m0 = new Matr(m_proj.GetMatrix(_orient));
      if (_extmatr != null) {
        // The extra matrix is multiplied on the right of the orientation matrix.
        m0 = m0 * _extmatr;
      }
      return m0;
    }

    // -ptx, -xyz, -ptb, -btx, -btx2 scan34 - off cloud files export
    public void AddCloudTask(string fname, string fmt, string sca, FGetColor fimp) {
      // The camera and the after-markers task are created on the first cloud task and shared by
      // every later cloud and marker pack until ClearTasks.
      if (m_camdata == null && CameraType != null) {
        m_camdata = CreateCamera();
      }
      if (m_mtask == null) {
        m_mtask = new AfterMarkersTask(m_camdata, CameraParams, UseXmlCameraPosition, ImproveCameraPosition, 
          SaveUnpaintedPoints, CameraContrast, CameraSaturation, GetCPT);
      }
      LogWin.Default.LogMaint.WriteLine("normamp={0:F1}", normAmp);
      if (IsPtx(fmt)) {
        AddCloudTaskPTX(fname, fmt, sca, fimp);
      } else {
        // PTB files
        AddCloudTaskXYZ(fname, fmt, sca, fimp);
      }
    }

    public void AddCloudTask(string fname, string fmt, string sca, FGetColor fimp, double _ssampl, int _maxnpt) {
      // subsample and PTBNPt are read when the pack is created, so they are swapped in only for
      // this call and then restored.
      double r1 = subsample;
      int pt1 = PTBNPt;
      subsample = _ssampl;
      PTBNPt = _maxnpt;

      AddCloudTask(fname, fmt, sca, fimp);

      subsample = r1; // restore default
      PTBNPt = pt1;
    }

    private void AddCloudTaskXYZ(string fname, string fmt, string sca, FGetColor fimp) {
      int cntu = DistUnits.GetUnit(sca, 1000000);
      string exname = null;
      string expfmt = null;
      // XYZ in mm, if ptb conversion needed
      if (fmt.StartsWith("ptb")) {
        cntu = 1; // ptb file in the same units as c3d 
      } else {
        expfmt = fmt;
        fmt = "ptb";
        exname = fname;
        //use odifferent names to avoid conflict
        fname = fname.Substring(0, fname.LastIndexOf('.')) + "_ex.ptb";
      }
      AddSaveCloudPrm(exname, expfmt, fname, fmt, cntu, fimp);
    }

    private void AddCloudTaskPTX(string fname, string fmt, string sca, FGetColor fimp) {
      int cntu = DistUnits.GetUnit(sca, 1000000);
      string exname = null;
      string expfmt = null;
      // btx variants such as "btxv2" are written under the given name as btx in native units and
      // then exported in the variant format. Other formats go through "<name>_ex.btx".
      if (fmt.StartsWith("btx")) {
        cntu = 1; // btx file in the same units as c3d 
        if (fmt != "btx") {
          expfmt = fmt;
          fmt = "btx";
        }
      } else {
        expfmt = fmt;
        fmt = "btx";
        exname = fname;
        //use odifferent names to avoid conflict
        fname = fname.Substring(0, fname.LastIndexOf('.')) + "_ex.btx";
        if (expfmt == "tzs")
          cntu = cntu < 500000 ? 304800 : 1000000;
      }
      AddSaveCloudPrm(exname, expfmt, fname, fmt, cntu, fimp);
    }

    private int GetAmpScale() {
      // For example normAmp -50 asks for GetAmpLimit(-0.5), and any result below 1 is raised to 1.
      if (normAmp < 0.0) {
        return Math.Max(m_proj.GetAmpLimit(normAmp / 100.0), 1);
      } else {
        return 20000;
      }
    }

    private void AddSaveCloudPrm(string exname, string exfmt, string fname, string fmt, int scale, FGetColor fimp) {
      // IStar image parameters make the file go to the cloud pack as NctriFile instead of through
      // a camera object.
      bool steriofoto = CameraType != null && CameraProcessing.IsIStarImage(CameraParams);
      // For example hrate 2 with aspect 0.5 gives VerSparse 1.0, which evens out the resolution in
      // both directions.
      double ratio = equalResol ? m_proj.Aspect : 1.0;
      SaveCloudPrm prm = new SaveCloudPrm() {
        OutName = exname,
        OutFormat = exfmt,
        Fmt = fmt,
        Name = fname,
        HorSparse = hrate,
        Units = scale,
        PTBPercent = subsample,
        VerSparse = hrate * ratio,
        VOnGrid = ongrid,
        PTBRes = 25,
        PTBMaxNPoints = PTBNPt,
        AfterTask = m_mtask,
        GetCol = fimp,
        SaveCamPictures = SaveOnScannerDiffPics,
        GetCPT = GetCPT,
        Brightness = normAmp,
        NctriFile = steriofoto ? CameraParams : null,
        Ready = false
      };
      m_tasks.Add(prm);
    }

    private void CheckMarkers() {
      SearchMarkersPrm smp = null;
      // Every queued marker search is linked to the current after-markers task, because the search
      // may have been queued before that task existed.
      foreach (IMFParamsPack ppx in m_tasks) {
        SearchMarkersPrm sp = ppx as SearchMarkersPrm;
        if (sp != null) {
          smp = sp;
          sp.AfterTask = m_mtask;
          if (m_mtask != null) {
            m_mtask.NeedMarkers(sp.MaxNMarkers);
          }
        }
      }
      // A queued search, no after-markers task, or no need for markers (no usable camera, or XML
      // position in use, and no geo base) leaves nothing more to do.
      if (smp != null)
        return;
      if (m_mtask == null)
        return;
      if ((m_camdata == null || UseXmlCameraPosition) && GeoBaseName == null)
        return;
      if (ExternalMarkers != null) {
        List<MarkerAA> m = melvania.processing.markers.io.MarkerIO.ReadFile(ExternalMarkers);
        Matr cpt = GetCPT();
        if (GeoBaseName != null) {
          SearchMarkersPrm.Realign(m, GeoBaseName, GeoBaseUnits, ref cpt);
        }
        m_mtask.MarkersReady(cpt, m);
        return;
      }
      string fnmarkers = Path.ChangeExtension(ScanName, "mrk");
      if (File.Exists(fnmarkers)) {
        bool sph;
        List<string> comments;
        List<MarkerAA> m = melvania.processing.markers.io.MarkerIO.ReadFile(fnmarkers, 1, out sph, out comments);
        foreach (string cs in comments) {
          // Only the first "#trans " comment is used. Markers are moved by the inverse of its
          // matrix back to native scan coordinates, and a matrix that fails to parse leaves them
          // as read.
          if (cs.StartsWith("#trans ")) {
            Matr mtr = Matr.Parse(cs.Substring(7));
            if (mtr == null)
              break;
            // transform markers to 'native' c3d coordinat
            foreach (MarkerAA mx in m) {
              mx.Point3D = mtr.ApplyInv1(mx.Point3D);
            }
            break;
          }
        }
        Matr cpt2 = GetCPT();
        if (GeoBaseName != null) {
          SearchMarkersPrm.Realign(m, GeoBaseName, GeoBaseUnits, ref cpt2);
        }
        m_mtask.MarkersReady(cpt2, m);
      } else {
        // With no marker file yet, a search is queued that writes the scan's .mrk file in native
        // units; the null format overrides "um".
        AddMarkerTask(fnmarkers, null, "um");
      }
    }

    public bool MakeTasks() {
      if (CameraType != null && m_camdata == null) {
        m_camdata = CreateCamera();
      }
      CheckMarkers();
      m_proj.SetFilters(m_filters);
      m_proj.SetAAdj(aadj);

      // All queued packs are built in one pass by the helper.
      m_proj.BuildPack(m_tasks);
      bool allready = true;
      foreach (IMFParamsPack pp in m_tasks) {
        ISPHTask sp = pp as ISPHTask;
        if (sp != null) {
          // Short-circuit evaluation skips Finish for a pack that is not ready, and any such pack
          // makes the result false.
          if ((!sp.IsReady) || (!sp.Finish())) {
            allready = false;
          }
        }
      }
      if (m_mtask != null) {
        m_mtask.Close();
      }
      // The queue and camera are released even when a task failed, so the helper can take a new
      // batch.
      ClearTasks();
      return allready;
    }

    internal static VD3 ApplyMatr(double[,] Matr, VD3 pt) {
      if (Matr == null)
        return pt;
      double ptx = pt.X;
      double pty = pt.Y;
      double ptz = pt.Z;
      // Row-vector convention in which row 3 holds the translation, so Matr needs at least 4 rows
      // and 3 columns. For example, an identity rotation with row 3 (1,2,3) maps the origin to
      // (1,2,3). A null matrix returns pt unchanged.
      return new VD3(
        Matr[0, 0] * ptx + Matr[1, 0] * pty + Matr[2, 0] * ptz + Matr[3, 0],
        Matr[0, 1] * ptx + Matr[1, 1] * pty + Matr[2, 1] * ptz + Matr[3, 1],
        Matr[0, 2] * ptx + Matr[1, 2] * pty + Matr[2, 2] * ptz + Matr[3, 2]
      );
    }

    public void SetUserMask(RSPadCS rsp) {
      if (rsp == null) {
        m_proj.FiltersExt.UserMask = null;
        m_proj.FiltersExt.UserMaskCS = null;
        return;
      }
      // Only the bit layer named "Mask" is taken, together with the image's coordinate system.
      BitMask bedm = rsp.RSP.GetBedBitMask("Mask");

      m_proj.FiltersExt.UserMask = bedm;
      m_proj.FiltersExt.UserMaskCS = rsp.CS;
    }

    public string TiltDataLine() {
      MFScan scan = m_proj.Scan;
      VD3 pct = scan.Tilt;
      double[] ctlt = scan.RawTilt;
      string comment = null;
      // Returns null when the tilt vector is zero and there is no raw tilt. Otherwise it gives
      // "#tilt x y z" with six decimals, followed by each raw value with two decimals.
      if (!pct.IsZero() || ctlt != null) {
        comment = string.Format("#tilt {0:F6} {1:F6} {2:F6}", pct.X, pct.Y, pct.Z);
        if (ctlt != null) {
          foreach (double pp in ctlt) {
            double p = pp;
            comment += string.Format(" {0:F2}", p);
          }
        }
      }
      return comment;
    }

    public void Abort() {
      m_proj.Abort();
    }

    public RSPadM BuildFullImage(double ppd, bool AdjustAmpl) {
      MFBuildPicturePack picpack = new MFBuildPicturePack() {
        DFunc = null,
        MaxNPoints = 40000000,
        PPD = ppd,
        SphericalCS = true
      };
      List<IMFParamsPack> plist = new List<IMFParamsPack>();
      plist.Add(picpack);
      // The amplitude setting stays on the helper, but MakeTasks sets aadj again, so queued tasks
      // keep their own setting.
      m_proj.SetAAdj(AdjustAmpl);
      m_proj.BuildPack(plist);

      // The single picture pack is built outside the task queue and its spherical image is
      // returned directly.
      return picpack.Result.RSP;
    }

    public void SetDefaultRefraction(double alt) {
      m_proj.SetRefraction(m_proj.GetDefaultRefraction(alt));
    }

    public double[,] GetMatrix(int _orient) {
      return m_proj.GetMatrix(_orient);
    }

    public void SetDCorr(double val) {
      m_proj.FiltersExt.DCorr = val;
    }

    public void SetParm(ProjectFiltersParameters filt, double dcorr, int smoothlf) {
      m_proj.SetParm(filt, dcorr, smoothlf);
    }

    public void SetExpressMask(RSPadCS rsp) {
      // Clearing writes the fields directly, while setting goes through the helper's
      // SetExpressMask.
      if (rsp == null) {
        m_proj.FiltersExt.ExpressMask = null;
        m_proj.FiltersExt.ExpressMaskCS = null;
        return;
      }
      BitMask bedm = rsp.RSP.GetBedBitMask("Mask");
      m_proj.SetExpressMask(bedm, rsp.CS);
    }

    public readonly C3DHeader m_ScanHeader;

    public void SaveCameraPosition(string fn) {
      // MakeTasks disposes and clears the camera, so this writes nothing after a batch has run.
      if (m_camdata != null)
        m_camdata.SaveCameraPosition(fn);
    }
  }
}
