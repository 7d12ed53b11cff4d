using System;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using melvania.lib.Interfaces;
using SysaVio;
using melvania.processing.mflib.common;
using melvania.processing.mflib.project;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.work;
using melvania.CorrLib;
using melvania.lib.RelPRV;



using System.Collections.Generic;
using System.IO;


namespace melvania.processing.mflib.helper{
  /// <summary>
 /// helping class for end-user program interface
 /// </summary>
 public class MFHelper
 {  
  ///<summary>Path to the scan file (C3d) </summary>
  public string ScanName { get { return Scan.ScanName; } }  

  ///<summary>Parameters of processing</summary>
  public ProjectParameters Parm = new ProjectParameters();

  /// <summary>
  /// more parameters of  processing
  /// </summary>
  public MFFiltersExt FiltersExt = new MFFiltersExt();

  string GenNamePath;   // Path to the folder used for the temporary files
  int NextFileNumber;   // Next number to be used in the temporary files name
  Func<string> genname; // function to be provided to the MFScan used in project access
  List<string> genfiles = new List<string>(); 

  ///<summary>Constructor</summary>
  public MFHelper(){}

  /// <summary>
  /// Init to the scan
  /// </summary>
  /// <param name="scanname"></param>
   /// <param name="zendenixName">
  /// zendenix file name or null to read the one stored in the scan
  /// </param>
  /// <param name="_TempFilePath">folder for temporary files</param>
  /// <returns></returns>
  public bool Init(string scanname, string zendenixName, string _TempFilePath){
   InitGenName(_TempFilePath);

   IPrvContent   PRV = ReadPrvContent(zendenixName, scanname, out Head);
    
   string configname = Head.ConfigName;
   RayInfoEx Config = ReadConfig(PRV, configname);

   // scan reading
  Scan = new MFScan(scanname, Config, zendenixName, configname, genname);

   return true;
  }

  /// <summary>
  /// Init. project as entire
  /// </summary>
  /// <returns></returns>
  public MFScene InitDefaultScene(){
   SetAngles(Head.GetScanAreas());
   SetRefraction(GetDefaultRefraction(0));      
   InitScene();
   return Scene;
  }


  /// <summary>
  /// Read header and what is inside. Send information to log window.
  /// </summary>
  /// <param name="zendenixName">an actual name of the file as a part of head information can be incorrect </param>
  /// <param name="scanName"></param>
  /// <param name="head"></param>
  /// <returns></returns>
  public static IPrvContent ReadPrvContent(string zendenixName, string scanName, out  C3DHeader head){
   // Read header
   FillSyviVio filler = new FillSyviVio(scanName);
   head = filler.ReadHeader();

   // Log file about the C3d header
   LogWin.Default.Log.WriteLine("Header: ");
   string headinfo = head.GetInfo();
   //writes header info line by line
   foreach (string line in headinfo.Split(new char[] { '\n', '\r' }))
    if (line != "")
     LogWin.Default.Log.WriteLine(line);

   IPrvContent prv;
   if (zendenixName == null)
    prv = RelPrvContent.FromString(GetZendenixFromFile(scanName));
   else
    prv = new RelPrvContent(zendenixName, false);
   return prv;
  }


  /// <summary>
  /// processing parameters
  /// </summary>
  /// <param name="_filts">filtering parameters</param>
  /// <param name="_cdist">center distance or 0 if not</param>
  /// <param name="_lfsmooth">power of linear-in-log-frequency window: 0  of 1</param>
  public void SetParm(ProjectFiltersParameters _filts, double _cdist, int _lfsmooth){
   FiltersExt.Filters = _filts;
   // Central distance and the smoothing window feed MakeScene, so changing either discards the
   // built scene. Filter changes alone keep it, because filters are applied per subscene.
   if (Parm.CentralDistance != _cdist || Parm.SmoothLF != _lfsmooth){
    Parm.CentralDistance = _cdist;
    Parm.SmoothLF = _lfsmooth;
    // Any call that changes Angles or scene parameters must drop the scene; InitScene only
    // rebuilds when Scene is null.
    KillScene();
   }
  }

  void KillScene(){
   if (Scene != null){
    Scene.PurgeResults();
    Scene = null;
   }
  }

  public void SetFilters(ProjectFiltersParameters _filts){
   FiltersExt.Filters = _filts;
  }

  public double[,] GetMatrix(int _orient){
   if (_orient == 0) return null;
   return Scan.GetMatrix(_orient);
  }

  public bool HaveTilt{ get { return Scan.HaveTilt; } }
  public VD3 GetTilt(){
   return Scan.Tilt;
  }


  /// <summary>
  /// aspect ratio
  /// </summary>
  public double Aspect { get {
     SphericalResolution tres = Head.GetVRes();
     return tres.PPD / Head.GetHRes().PPD;
    }
  }


  /// <summary>
  /// cleanup
  /// </summary>
  public void Close(){
   // The scene is purged first so its results release the temporary files before deletion is
   // tried. The folder is removed only when nothing else is left in it, and any IO failure is
   // swallowed so cleanup never throws.
   KillScene();
   try{
    foreach (string s in genfiles){
     if (File.Exists(s))
      File.Delete(s);
    }
    if (Directory.Exists(GenNamePath) && Directory.GetFiles(GenNamePath).Length == 0)
     Directory.Delete(GenNamePath); 
   } catch {}
  }

  /// <summary>
  /// sets panning angles in an integrated form
  /// </summary>
  /// <param name="angles"></param>
  public void SetAngles(SphericalAngle[] angles){
   Angles = SphericalArea.FromAnglesArray(angles,true);
   KillScene();
  }


  /// <summary>
  /// sets panning angles for the scene. It is null by default which correspond to the whole scan
  /// </summary>
  /// <param name="angles">a set of areas denoting sectors scanned, new version of angles. If angles is null, than the entire scanned area is supposed</param>
  public void SetAngles(SphericalArea[] angles){
   if(angles!=null){
    LogWin.Default.Log.WriteLine("SetAngles:");
    for(int i=0; i<angles.Length; i++){
 
     SphericalArea era = angles[i];
     LogWin.Default.Log.WriteLine("i={0} Left={1:F2} Right={2:F2} Bottom={3:F2} Top={4:F2}",i,era.Left.Deg ,era.Right.Deg , era.Bottom.Deg,era.Top.Deg );      
    }
   }
   Angles = angles;
   KillScene();
  }

  /// <summary>
  /// preparation
  /// </summary>
  public void InitScene(){
   if (Scene == null) Scene = Scan.MakeScene(Parm,Angles);
  }

  /// <summary>
  /// The amplitude histogram and reflective marker info are copied out before PurgeResults, because
  /// the subscene's results are released by that call.
  /// </summary>
  void ExecPack(MFSubscene sscen, List<IMFParamsPack> _objList){
   sscen.BuildPack(_objList);
   AHist = sscen.GetAHist();
   RMarkerInfo = sscen.RMarkerInfo;
   sscen.PurgeResults();
  }

  /// <summary>
  /// fullscene images
  /// </summary>
  /// <param name="_objList"></param>
  public void BuildPack(List<IMFParamsPack> _objList){
   InitScene();
   ExecPack(new MFSubscene(Scene,FiltersExt),_objList);
  }

  /// <summary>
  /// part-of-scene images
  /// </summary>
  /// <param name="_objList"></param>
  /// <param name="_angles"></param>
  public void BuildPack(List<IMFParamsPack> _objList,SphericalAngle[] _angles){
   // Angles is replaced here together with KillScene, so InitScene builds a scene for these
   // angles.
   Angles = SphericalArea.FromAnglesArray(_angles,true);
   KillScene();
   InitScene();    
   ExecPack(new MFSubscene(Scene,FiltersExt,_angles),_objList);
  }

  /// <summary>
  /// Whole image representation
  /// </summary>
  /// <param name="dx">required spherical resolution</param>
  public RSPadM BuildFullImage(SphericalResolution dx){
   InitScene();   
   MFSubscene sscen = new MFSubscene(Scene,FiltersExt);
   RSPadM  res  = sscen.GetSphericalImage(dx.RadiansPerPoint);
   AHist = sscen.GetAHist();
   sscen.PurgeResults();
   return res;
  }

  /// <summary>
  /// creating image of the area
  /// </summary>
  /// <param name="dx">spherical resolution</param>
  /// <param name="btm">bottom angle of the scan, described by the angles selfsufficiently </param>
  /// <param name="top">top angle of the scan, described by the angles selfsufficiently </param>
  /// <returns>managed image</returns>
  public RSPadCS GetExpressView(SphericalResolution dx, SphericalAngle btm,SphericalAngle top){
   return Scan.GetExpressView(dx,btm,top);
  }

  /// <summary>
  /// calculates amplitude threshold in the image intensity scale
  /// </summary>
  /// <param name="percent">percentile, corresponding 100 is st all defects, 0-no defects </param>
  /// <returns></returns>
  public int GetAmpLimit(double percent){
   if (AHist != null)
    return AHist.GetQuantile(percent);
   // Without a histogram from a previous build, a fixed threshold of 20000 is returned.
   return 20000;
  }

   
  /// <summary>
  /// Creating vdp/vdn pair. 
  /// It can be placed into some folder and attached to the project later
  /// </summary>
  /// <param name="dx">required spherical resolution</param>
  /// <param name="fn">file name. dn/dp extenstions will be attached by the function</param>
  /// <param name="Angles">list of areas for resulted mesh</param>
  /// <param name="maxNPoints">approximate limitation on the mesh size. Not really strict, dorces can be much more.</param>
  public void BuildMesh(string fn, SphericalResolution dx, int maxNPoints, SphericalAngle[] Angles=null){
   InitScene();
   MFSubscene sscen = Angles==null?
    new MFSubscene(Scene,FiltersExt): 
    new MFSubscene(Scene,FiltersExt,Angles);
   sscen.CreateMesh(fn,dx.UnitsPerPoint,maxNPoints);
  }

  /// <summary>
  /// building
  /// </summary>
  /// <param name="ms"></param>
  /// <param name="dx"></param>
  /// <param name="maxNPoints"></param>
  /// <param name="Angles"></param>
  public void BuildMesh(IMeshSave ms, SphericalResolution dx, int maxNPoints,  SphericalAngle[] Angles=null){
   InitScene();
   MFSubscene sscen = Angles==null?
    new MFSubscene(Scene,FiltersExt): 
    new MFSubscene(Scene,FiltersExt,Angles);
   sscen.CreateMesh(ms,dx.UnitsPerPoint,maxNPoints);
  }

  /// <summary>
  /// Interruption of the actual procedural stream.
  /// Run it in the 2-nd thread!!!
  /// </summary>
  public void Abort(){
   if (Scan != null) Scan.Abort();
   GC.Collect();
   GC.WaitForPendingFinalizers();
  }
     
  /// <summary>
  /// Immediately read configuration from the zendenix file
  /// </summary>
  /// <param name="zendenix">file name</param>
  /// <param name="config">configuration name or null if 1-st is taken</param>
  /// <returns></returns>
  public static RayInfoEx ReadConfig(string zendenix, string config){
   IPrvContent  prv = new RelPrvContent(zendenix, false);
   return ReadConfig(prv, config);
  } 

  /// <summary>
  /// Immediately read configuration from the prv content
  /// </summary>
  /// <param name="prvc"></param>
  /// <param name="config">configuration name or null if 1-st is taken</param>
  /// <returns></returns>
  public static RayInfoEx ReadConfig(IPrvContent prvc, string config){
   IPrvConfiguration conf = prvc.GetConfiguration(config);
   if(conf == null) return null;
   RayInfoEx eaxye = new RayInfoEx();
   conf.PushInformation(eaxye);
   return eaxye;
  }

  ///<summary>Horizontal spherical resolution after reading header</summary>
  public SphericalResolution HRes{
   // Before the header is read, a zero resolution is returned rather than null.
   get{
    if (Head != null)
     return Head.GetHRes();
    return new SphericalResolution(0);
   }
  }

  ///<summary>Vertical spherical resolution after reading header</summary>
  public SphericalResolution VRes{
   get{
    if (Head != null)
     return Head.GetVRes();
    return new SphericalResolution(0);
   }
  }

  ///<summary>Field of view after reading header</summary>
  public SphericalAngle FOV{
   get{
    if (Head != null)
     return Head.GetFOV();
    return new SphericalAngle(0);
   }
  }

  ///<summary>Start pan angle after reading header, 0 if start is not present</summary>
  public SphericalAngle AStart{
   get{
    // Full-volume scans report a start angle of 0.
    if (Head != null && ! Head.GetIsFullVolume())
     return Head.GetAStart();
    return new SphericalAngle(0);
   }
  }

  ///<summary> Scanner identificator after reading header, null when the header is not read</summary>
  public string ScannerId{
   get{ if (Head != null) return Head.ScannerId; else return null; }
  }

  ///<summary>Measurement configuration after reading header, null when the header is not read</summary>
  public string ConfName {
   get { if (Head != null) return Head.ConfigName; else return null; }
  }

  #region Modifying operations

  /// <summary>
  /// sets air refraction index
  /// </summary>
  /// <param name="_AirRefr"></param>
  public void SetRefraction(double _AirRefr){
   FiltersExt.AirRefr=_AirRefr;   
  }

  public void SetAAdj(bool aadj){
   FiltersExt.AAdj= aadj;
  }

  public double InternalTemperature{ get { return Scan.InternalTemperature; } }

  public double GetDefaultRefraction(double height){
   return AirRefraction.GetRefractionIndexByAltitude(InternalTemperature,height,0.3);
  }


  /// <summary>
  /// Init the Generate-temp-file-name question 
  /// </summary>
  /// <param name="path"></param>
  public void InitGenName(string path){
   string[] allnames = Directory.GetFiles(path,"*.bsw");
   int Num = NextFileNumber;
   foreach(string s in allnames){
    string nev = Path.GetFileName(s);
    int i = 0;
  while (nev[i] >='0' && nev[i]<='9') i++;
   if (i == 0) continue;
   int Num1 = int.Parse(nev.Substring(0,i));
   Num = Math.Max(Num,Num1+1);     
   }
   GenNamePath = path;    
   NextFileNumber = Num;   
   genname = getTempName;
  }

  /// <summary>
  /// Separate procedure to attach standard behaviour
  /// </summary>
  /// <returns></returns>
  private string getTempName(){
   // Every generated name is recorded in genfiles so that Close can delete it. The counter is
   // advanced after use, so each call yields a new name.
   string res = Path.Combine(GenNamePath, NextFileNumber++ + ".bsw");
   genfiles.Add(res);
   return res;
  }

  /// <summary>
  /// Update picture except Amp histogram
  /// </summary>
  /// <param name="res"></param>
  /// <param name="fp"></param>
  public static void UpdatePicture(RSPadM res, ProjectParameters fp){
   LogWin.Default.Log.WriteLine("Entering UpdatePicture");
   // Gap handling needs both the flag and a positive gap width.
   bool UseGaps = fp.Filters.UseGaps && fp.Filters.GapWidth > 0;
   int minDiff = (int) MFFiltering.DL_Max;
   ProjectFiltersParameters Filters = fp.Filters;

   GridRect Grid = res.Grid;
   int N_x = Grid.NX,N_y = Grid.NY;
   MemS A = (MemS) res.GetBedArray("A"); // amplitude array
   MemI D = (MemI) res.GetBedArray("D"); // distance array
   BitMask Present = res.GetBedBitMask("Present"); // Present
   BitMask bData = res.GetBedBitMask("bData"); // point with data
   BitMask bContr = res.GetBedBitMask("bContr"); // irrelevant flag
   BitMask bMinArea = res.GetBedBitMask("bMinArea"); // Min area
   BitMask bAMin = res.GetBedBitMask("bAMin"); // point with low amplitude value
   BitMask bAMax = res.GetBedBitMask("bAMax"); // point with high amplitude value
   BitMask bDMin = res.GetBedBitMask("bDMin"); // point with low amplitude distance
   BitMask bDMax = res.GetBedBitMask("bDMax"); // point with high amplitude distance
   BitMask bFilm = res.GetBedBitMask("bFilm"); // points highly difering from neighbours
   BitMask bIncAngle = res.GetBedBitMask("bIncAngle");    // Incidence angle exceeds limit
   BitMask ExportMask = res.GetBedBitMask("ExportMask");   // points not to be exported
   int i,j;

   // Clear certain bed arrays
   for (i=0; i<N_x; i++)
    for(j=0; j<N_y; j++)	{
     if (bFilm != null) bFilm.ClearBit(i,j);
     if (bIncAngle!=null) bIncAngle.ClearBit(i,j);
    }

   // Limiting lateral slope derived from the incidence angle limit. Example: a 60 degree limit
   // gives tan(30 degrees), about 0.577, times slx. Multiplied by distance and by the grid step,
   // this gives the largest allowed distance jump to a neighbour.
   double slx = 2.3406689268274554e-08;
   // ^ this is the dimensionless size of a single pixel
   double slope = Math.Tan((90.0 - Filters.IncidenceAngle) * Math.PI / 180.0)  * slx;
   //                 ^  dimentionless limiting lateral slope of a surface  

   for( int iX=0; iX<N_x; iX++ )
    for( int jY=0; jY<N_y; jY++ ){
     int amp = A[iX, jY];
     if (amp < Filters.AMin) bAMin.SetBit(iX, jY); else bAMin.ClearBit(iX, jY);
     if (amp > Filters.AMax) bAMax.SetBit(iX, jY); else bAMax.ClearBit(iX, jY);

     if (D != null){
      int d = D[iX, jY];
      if (d < Filters.DMin) bDMin.SetBit(iX, jY); else bDMin.ClearBit(iX, jY);
      if (d > Filters.DMax) bDMax.SetBit(iX, jY); else bDMax.ClearBit(iX, jY);

      // A zero distance means no return, so such points get no film or incidence tests, and zero
      // neighbours are skipped as well.
      if(d!=0){
       // ^ calculate incidence angle cos if point is not yet excluded 
       double lim_slope_d = d * slope;
       bool RayAngl_flag = false;

       if (iX>0 && D[iX-1, jY]!=0)  // calculate left gradient
       {
        int Diff = MyMath.IAbs(D[iX-1, jY]-d);
        if (Diff > minDiff){
         // With gaps in use, both sides of a jump are marked. Otherwise only the weaker-amplitude
         // point of the pair is marked as film.
         if (UseGaps){
          bFilm.SetBit(iX, jY); 
          bFilm.SetBit(iX-1, jY);
         }
         else if (amp < A[iX-1, jY])
          bFilm.SetBit(iX, jY); 
         else
          bFilm.SetBit(iX-1, jY);
        }
        int tres = (int) res.Grid.DX;
        if (Diff > lim_slope_d * tres) RayAngl_flag = true;

       } // left gradient 

       if (jY>0 && D[iX, jY-1]!=0)  // calculate down gradient
       {
        int Diff = MyMath.IAbs(D[iX, jY-1] - d);
        if (Diff > minDiff){
         if (UseGaps){
          bFilm.SetBit(iX, jY); 
          bFilm.SetBit(iX, jY-1); 
         }
         else if (amp < A[iX, jY-1])
          bFilm.SetBit(iX, jY);
         else
          bFilm.SetBit(iX, jY-1);
        }
        int tres = (int) res.Grid.DY;
        if (Diff > lim_slope_d * tres) RayAngl_flag = true;

       } // down gradient

       // Right and up neighbours are only needed for the incidence mask, so they are skipped when
       // that mask does not exist. Left and down are always computed because they also drive film
       // detection.
       if (bIncAngle != null){ // no needi in the ray incidence angle if it is not to be visibilized
        if (iX<N_x-1 && D[iX+1, jY]!=0)  // calculate right gradient
        {
         int Diff = MyMath.IAbs(D[iX+1, jY] - d);
         int tres = (int) res.Grid.DX;
         if (Diff > lim_slope_d * tres) RayAngl_flag = true;
        }
        if (jY<N_y-1 && D[iX, jY+1]!=0)  // calculate up gradient
        {
         int Diff = MyMath.IAbs(D[iX, jY+1] - d);
         int tres = (int) res.Grid.DY;
         if (Diff > lim_slope_d * tres) RayAngl_flag = true;
        }

        if (RayAngl_flag) bIncAngle.SetBit(iX, jY); 
       }
      }
     }
     // ExportMask is rebuilt from scratch for every point, so masks from an earlier call never
     // persist. Points without data are always excluded.
     ExportMask.ClearBit(iX, jY); // No mask by default
     if (Filters.UseAMin && bAMin.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
     if (Filters.UseAMax && bAMax.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
     if (Filters.UseDMin && bDMin.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
     if (Filters.UseDMax && bDMax.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
     if (Filters.UseGaps && bFilm.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
     if (!bData.GetBit(iX, jY))
      ExportMask.SetBit(iX, jY);
    }
    // Small areas have to be treated specially
    LogWin.Default.Log.WriteLine("Before SetSmallAreas");
    // This runs after the main loop because it needs the complete bFilm and ExportMask.
    SetSmallAreas(res, Filters.MinArea, bMinArea);
    LogWin.Default.Log.WriteLine("After SetSmallAreas");
    if (Filters.UseMinArea)
     for (i=0; i<N_x; i++)
      for(j=0; j<N_y; j++){
       if( bMinArea.GetBit(i,j) )  // point is marked as one of small area
        ExportMask.SetBit(i, j);
      }
    LogWin.Default.Log.WriteLine("Exit UpdatePictures");
  }


  /// <summary>
  /// Smll area cut off
  /// </summary>
  /// <param name="dat"></param>
  /// <param name="MinArea"></param>
  /// <param name="bar"></param>
  public static void SetSmallAreas(RSPadM dat, double MinArea, BitMask bar )
  {
   GridRect Grid = dat.Grid;
   int N_x = Grid.NX,N_y = Grid.NY;
   BitMask bData = dat.GetBedBitMask("bData"); // point with data
   BitMask bFilm = dat.GetBedBitMask("bFilm"); // points highly difering from neighbours
   BitMask ExportMask = dat.GetBedBitMask("ExportMask");   // points not to be exported

   // Only data points that are neither film nor already excluded take part in region splitting.
   // Film bits are OR-ed back afterwards, so film points stay in bMinArea.
   bar.AllSame(bData); // copy bits to the gap bits 
   bar.AllSubtract(bFilm); // Do not touch the film points
   bar.AllSubtract(ExportMask); // Do not touch the points to be exported

   // Remove small areas
   LogWin.Default.Log.WriteLine("Before RemoveSmallAreas");
   RemoveSmallAreas(bar, dat.Grid, MinArea);
   LogWin.Default.Log.WriteLine("After RemoveSmallAreas");

   bar.AllOr(bFilm); // Restore the film points
  }


  public static void RemoveSmallAreas(BitMask bar, GridRect gr, double MinArea)
  {
   LogWin.Default.Log.WriteLine("Before SplitMap");
   int NReg;
   MemI Map = bar.SplitMap(out NReg);
   LogWin.Default.Log.WriteLine("After SplitMap");

   // area of one point
   double[] sr=new double[NReg];
   // Area of one grid cell in squared angular units. The grid steps are scaled by 10800/2^31 per
   // unit, and each row is then weighted by the cosine of its vertical angle, with negative
   // cosines clamped to zero.
   double AtomArea = gr.DX * gr.DY * MyMath.sqr(10800.0/Math.Pow(2.0,31.0));
   for(int jY=0; jY<gr.NY; jY++){
    double Ry=1.0;
    double PhiY = gr.YGrid.IToD(jY);
    Ry=Math.Cos(PhiY);
    if(Ry<0.0) Ry = 0.0;
    for(int iX=0; iX<gr.NX; iX++){
     // Map holds region numbers starting at 1. Zero means the point is outside every region and is
     // skipped.
     int r = Map[iX,jY] - 1;
     if(r>=0)  sr[r] += AtomArea*Ry;
    }
   }
   bool[] lt = new bool[NReg];
   for(int i=0; i<NReg; i++)
    lt[i] = sr[i] < MinArea;

   for(int i=0; i<gr.NX; i++)
    for(int j=0; j<gr.NY; j++){
     // Set points stay set only if their region's summed area is below MinArea, so the mask ends
     // up marking small areas only.
     if (bar[i,j])
      bar[i,j] = lt[Map[i,j] - 1];
    }
  }

  #endregion Modifying operations

  #region Static information gathering
  /// <summary>
  /// 
  /// </summary>
  /// <param name="_fname"></param>
  /// <returns></returns>
  public static C3DHeader ReadScanHeader(string _fname){
   FillSyviVio scoop = new FillSyviVio(_fname);
   return  scoop.ReadHeader();
  }

  public static string GetScannerIdFromFile(string fn){
   return ReadScanHeader(fn).ScannerId;
  }

  // at present it works ok if ZENDENIX file is under the C3D header (the first variant of markup). 
  //In other cases we will give a standard file
  public static string GetZendenixFromFile(string c3dfn){
   string zendenix;
   return GetZendenixFromFile(c3dfn, out zendenix);
  }
  

  /// <summary>
  /// 
  /// </summary>
  /// <param name="c3dfn"></param>
  /// <param name="rprfn"></param>
  /// <returns></returns>
  public static string GetZendenixFromFile(string c3dfn, out string rprfn){
   C3DHeader info = ReadScanHeader(c3dfn);
   long PrvOffset = info.PrvOffset;
   long PrvLength = info.PrvLength;
   rprfn = info.PrvName;

   StreamReader reader = File.OpenText(c3dfn);
   // The embedded section is first read as text. If it is not XML, it is read again as raw bytes
   // and unpacked.
   char[] buf = new char[PrvLength];
   reader.BaseStream.Seek(PrvOffset,SeekOrigin.Begin);
   reader.Read(buf, 0, (int) PrvLength);
   string res = new string(buf);
   if (res.StartsWith("<?xml")){
    reader.Close();
    return res;
   }
    reader.Close();
   
   FileStream fstr = File.OpenRead(c3dfn);
   byte[] bbuf = new byte[PrvLength];
   fstr.Seek(PrvOffset, SeekOrigin.Begin);
   fstr.Read(bbuf, 0, (int) PrvLength);
   fstr.Close();

   return Crunch.UnPack(bbuf);
  }

  /// <summary>
  /// Configuration taken from the scan header
  /// </summary>
  /// <param name="fn"></param>
  /// <returns></returns>
  public static string ConfigFromFile(string fn){
   return ReadScanHeader(fn).ConfigName;
  }

  /// <summary>
  /// In the form of Deg
  /// </summary>
  /// <param name="fn"></param>
  /// <returns></returns>
  public static double GetStartPanAngle(string fn){
   return ReadScanHeader(fn).GetAStart().Deg;
  }

  public static double GetFOV(string fn){
   C3DHeader c3dh =ReadScanHeader(fn);
   uint fw = (uint) c3dh.GetFOV().Units;
   // Converts FOV units to degrees: 2^28 units per revolution divided by 360 gives 745654.04 units
   // per degree. A zero FOV falls back to the span between start and end pan angles.
   double fov = fw/745654.0444444445; // revolution = 2^28 units
   if (fov == 0){
    SphericalAngle aEnd = c3dh.GetAEnd();
    fov = Math.Abs(aEnd.Deg -c3dh.GetAStart().Deg);
   }
   return fov;
  }

  public static int GetNPts(string fn){
   FillSyviVio scoop = new FillSyviVio(fn);
   SyviVio inf = scoop.ReadInfo();
   return inf.passinfo[0,2];
  }

  public void SetExpressMask(BitMask bm, ScanRect ucs){
   BitMask mask = new BitMask(bm);
   // An empty mask is treated as covering everything. The inverted copy is stored as the express
   // mask.
   if (mask.IsEmpty) mask.AllSame(true);
   SetAngles(ScanAreas.MaskToSphericalAngles(mask, ucs));
   mask.AllNot();
   FiltersExt.ExpressMask = mask;
   FiltersExt.ExpressMaskCS = ucs;
  }
  #endregion

  #region fields
  public MFScan Scan;
  public MFScene Scene;
  public C3DHeader Head;
  SphericalArea[] Angles;
  public AmpHist AHist;
  // specific output
  public List<ReflMarkerInfo> RMarkerInfo;


  #endregion fields



  public  RSPadCS ExpressView;

 }

}
