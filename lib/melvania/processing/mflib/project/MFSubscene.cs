/*
 * Restricts a parent scene's spherical areas to a requested subset and runs processing chains over
 * the scan for that subset: amplitude pictures, spherical images, best fit, marker search and
 * meshes. Each job clears the chain state on the subscene, the scan and the parent. It then
 * attaches one processor per area through AddChain and runs MFProcess.ComputeChain on the
 * collected heads. AddChain creates one MFFiltering per area on first use, registers it with the
 * parent under the parent's area index, and adds a shared amplitude-histogram builder ahead of the
 * job's own processor. Results come back through the processor or pack objects once the run
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.IO;


using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.lib.math.geom;

using melvania.CorrLib;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.work;



namespace melvania.processing.mflib.project
{
    public class MFSubscene
    {
	const double R3 = 10.0; //Limit to join areas
	/// <summary>
	/// Used only to convert mesh spacing into points per degree for the log message in _CreateMesh.
	/// </summary>
	const double UNITSperDEG = 745654.0444444445;

	public MFScene Parent;
	public MFFiltersExt Parm;
	public int NAreas;
	public SphericalArea[] Angles;
	/// <summary>
	/// For each entry of Angles, the index of the parent scene area it was taken from; AddChain
	/// registers filters with the parent under this index.
	/// </summary>
	public int [] AreasBackRef;
	/// <summary>
	/// For each entry of Angles, the index of the requested area or angle it intersected;
	/// FindMarkersVV uses it as the marker index. Null when IntersectAreas found no intersection.
	/// </summary>
	public int [] AreasBackRef2;

	/// <summary>
	/// Filled during each chain run by BuildAmpHist; a new histogram is created on the first
	/// AddChain after each ClearChain, so it reflects only the latest run.
	/// </summary>
	public AmpHist AHist;
	public AmpHist AHistD;
        public List<ReflMarkerInfo> RMarkerInfo;

	/// <summary>
	/// One filter per entry of Angles, created lazily by AddChain and reset to null by ClearChain.
	/// </summary>
	MFFiltering[] m_Chains = null;
	BuildAmpHist BldHist = null;
	public MFScan Scan { get { return Parent.Scan; } }

        public MFSubscene() { }
	/// <summary>
	/// Uses every parent area unchanged, so both back-reference arrays are the identity map.
	/// </summary>
	public MFSubscene(MFScene parent, MFFiltersExt _filt)
	{
	    Parent = parent;
	    Parm = _filt;
	    Angles = (SphericalArea[])Parent.Angles.Clone();
	    NAreas = Angles.GetLength(0);
	    AreasBackRef = new int[NAreas];
	    AreasBackRef2 = new int[NAreas];

	    for (int i = 0; i < NAreas; i++)
	    {
		AreasBackRef[i] = AreasBackRef2[i] = i;
	    }
	}

	public MFSubscene(MFScene parent, MFFiltersExt _filt, SphericalAngle[] _angles)
	{
	    Parent = parent;
	    Parm = _filt;
	    SetAngles(_angles);
	}

	/// <summary>
	/// Keeps the parent areas that intersect any of the given areas; IntersectAreas covers the case
	/// where nothing intersects.
	/// </summary>
	public MFSubscene(MFScene parent, MFFiltersExt _filt, SphericalArea[] areas)
	{
	    Parent = parent;
	    Parm = _filt;
	    ScanAreas sa = new ScanAreas(areas);
	    Angles = IntersectAreas(areas, Parent.Angles, out AreasBackRef, out AreasBackRef2);
	    NAreas = Angles.GetLength(0);
	}

	/// <summary>
	/// Horizontal size is the sum of two spans from the bound box, (bb[1]-bb[0]) + (bb[3]-bb[2]),
	/// and vertical size is bb[5]-bb[4]; spans 100 and 20 with height 50 give 6000.
	/// </summary>
	public double GetBBoxArea()
	{
	    int[] bb = SphericalArea.BoundBox(Angles);
	    double h = -(double)bb[0] + bb[1] - bb[2] + bb[3];
	    double v = -(double)bb[4] + bb[5];
	    return  h * v;
	}
	
	public double GetTotalArea()
	{
	    double s=0;
	    for (int i = 0; i < NAreas; i ++)
		s += Angles[i].Area;
	    return s;
	}
	
	/// <summary>
	/// Divides the total area by the area one point covers, which is horizontal spacing times
	/// vertical spacing scaled by the deflector's vertical aspect; an area of 1,000,000 with
	/// spacings 100 and 50 and aspect 2 gives 1,000,000 / 10,000 = 100 points.
	/// </summary>
	public double EstimateNPoints()
	{
	    double s = GetTotalArea();
	    // Estimate point spacing
	    s /= (Scan.Head.GetHRes().UnitsPerPoint *
		Scan.Head.GetVRes().UnitsPerPoint * Scan.Conf.Deflector.VAspect()
			);

	    return Math.Round(s);
	}

	/// <summary>
	/// Converts the angles to areas and keeps the parent areas that intersect them, replacing
	/// Angles, NAreas and both back-reference arrays.
	/// </summary>
	public void SetAngles(SphericalAngle[] ang)
	{
	    SphericalArea[] ang1 = SphericalArea.FromAnglesArray(ang,true); 
	    ScanAreas sa = new ScanAreas(ang1);
	    Angles =  IntersectAreas(ang1, Parent.Angles, out AreasBackRef, out AreasBackRef2);
	    NAreas = Angles.GetLength(0);
	}

	/// <summary>
	/// Each parent area is added once for every requested area it intersects, as the whole parent
	/// area rather than the overlap, so one parent area can appear several times with different
	/// second indices. For parent areas 0..2 where area 1 meets requests 0 and 2, the result is
	/// [p1, p1] with backref [1,1] and backref2 [0,2].
	/// </summary>
	static private SphericalArea[] IntersectAreas(SphericalArea[] ang,
					    SphericalArea[] parent,
					    out int[] backref,
					    out int[] backref2
					  )
	{
	    List<SphericalArea> a =
                new List<SphericalArea>();
	    List<int[]> br = new List<int[]>();

	    for (int i = 0; i < parent.Length; i++)
		for (int j = 0; j < ang.Length; j++)
		{
		    SphericalArea sa = parent[i];
		    if (sa.IntersectWith(ang[j]))
		    {
			a.Add(sa);
			br.Add(new int[] { i, j });
		    }
		}
	    // With no intersection the whole parent list is returned with an identity backref and a
	    // null backref2, which leaves FindMarkersVV with no areas to search.
	    if (a.Count == 0)
	    {
		int N = parent.Length;
	        backref = new int[N];
		backref2 = null;
		for(int i=0;i<N;i++)
		    backref[i]=i;
		return (SphericalArea[])parent.Clone();
	    }
	    int L = a.Count;
	    backref = new int[L];
	    backref2 = new int[L];
	    for (int k = 0; k < L; k++)
	    {
		backref[k] = br[k][0];
		backref2[k] = br[k][1];
	    }
			
	    return a.ToArray();
	}


	internal void BuildPack(IMFParamsPack _obj)
	{
	    List<IMFParamsPack> l = new List<IMFParamsPack>();
	    l.Add(_obj);
	    BuildPack(l);
	}


	/// <summary>
	/// Chain state is cleared at all three levels before and after the run so filters from an
	/// earlier job are not reused. Only save-point-cloud and build-picture packs attach chains; any
	/// other pack is skipped. The collection at the end is requested after the final ClearChain
	/// calls drop the chain objects.
	/// </summary>
	internal void BuildPack(List<IMFParamsPack> _objList)
	{
	    ClearChain();
	    Scan.ClearChain();
	    Parent.ClearChain();
	    System.Collections.ArrayList heads = new System.Collections.ArrayList();
	    foreach (IMFParamsPack i in _objList)
	    {
		if (i is MFSavePointCloudPack)
		    MFCloud.AddChain(heads, this, i as MFSavePointCloudPack);
                else if(i is MFBuildPicturePack)
                    MFPicture.AddChain(heads, this, i as MFBuildPicturePack);
	    }

	    MFProcess.ComputeChain(heads, "Compute Pack");

            LogWin.Default.Log.WriteLine("ComputePack - ready");
            ((IProgress)LogWin.Default).SetText("Computing Complete");
	    ((IProgress)LogWin.Default).SetProgress(0);
	    // Read after the run and before the scan's chain is cleared.
	    RMarkerInfo = Scan.GetReflMarkerInfo();
	    ClearChain();
	    Scan.ClearChain();
	    Parent.ClearChain();
	    System.GC.Collect();
	}

	public RSPadCS ComputeAmpPicture(double _ppd, int _maxNP, bool _savedist)
	{
	    return ComputeAmpPicture(null, _ppd, _maxNP, _savedist);

	}
        /// <summary>
        /// Builds a planar picture pack and runs it; the picture is read back from pack.Result
        /// after BuildPack, so it stays null if no chain stage set it.
        /// </summary>
        public RSPadCS ComputeAmpPicture(MFGetPointFunc func, // If func = null - use amp as I
            double _ppd, int _maxNP, bool _savedist)
	{
	    MFBuildPicturePack pack = new MFBuildPicturePack();
	    pack.SphericalCS = false;
	    pack.MaxNPoints = _maxNP;
	    pack.PPD = _ppd;
	    pack.SaveDistance = _savedist;
	    pack.Result = null;
            pack.DFunc = func;  

	    BuildPack(pack);
	    
	    RSPadCS rsp = pack.Result;
	    
	    return rsp;
	}

	public AmpHist GetAHist()
	{
	    return AHist;
	}
	/// <summary>
	/// Makes two passes over the data. First, every area feeds its resolved points to the fitter.
	/// Then a picture is built whose point values come from the fit result's GetPointDist, with PPD
	/// set to dx, up to 20,000,000 points, and distances saved.
	/// </summary>
	public RSPadCS BestFit(MFBestFitMode mode, double dx)
	{
	    MFBestFit fitter = new MFBestFit(mode, Scan.Conf, Scan.Head.GetHRes().PPD * 180 /* resolution*/ );

	    ComputeFullChain(fitter, "Best Fit: Step1");
	    melvania.processing.mflib.work.BestFitResult br = fitter.GetResult();
	    RSPadCS rsp = ComputeAmpPicture(new MFGetPointFunc(br.GetPointDist), dx, 20000000, true );
	    br.Print();
	    return rsp;
	}

	internal void ClearChain()
	{
	    m_Chains = null;
	    BldHist = null;
	}
	
	/// <summary>
	/// The first call for an area creates its filter, sets its parameters, area and point spacing,
	/// registers it with the parent under AreasBackRef[npart] and adds the shared histogram
	/// builder. Later calls for the same area only append another processor after those already
	/// added.
	/// </summary>
	public void AddChain(int npart, MFProcessResolvedPoints proc, ArrayList heads)
	{
	    if(m_Chains == null)
		m_Chains = new  MFFiltering[NAreas];
	    MFFiltering c = m_Chains[npart];
	    
	    if (c == null)
	    {
		c = new MFFiltering();
		c.SetParams(Parm, Scan.Conf);
		c.SetAngles(Angles[npart]);

                ScanParams sp = Scan.Head;
                c.SetSRes(sp.GetHRes().UnitsPerPoint,
		    sp.GetVRes().UnitsPerPoint * Scan.Conf.Deflector.VAspect()
		);

		Parent.AddChain(AreasBackRef[npart] ,c,heads);
		m_Chains[npart] = c;

		// One histogram builder is shared by all areas of a run.
		if(BldHist == null)
		{
		    AHist = new AmpHist(20000);
		    BldHist = new BuildAmpHist(AHist);
		}
		c.AddProcessor(BldHist);
	    }
	    c.AddProcessor(proc);
	}

	internal void PurgeResults()
	{
	}


	/// <summary>
	/// Builds one marker search per area, using AreasBackRef2 to pick the marker each area belongs
	/// to, runs the chain, then replaces each searched marker with its best candidate. Markers
	/// reached by no area are left with type Unknown; if several areas map to the same marker, the
	/// last area processed decides it.
	/// </summary>
	public void FindMarkersVV(MarkerAA[] mrk, Boolean saveRSP,
	    out Hashtable res,
	    MFMarkersOptions mopt,
	    Boolean exactrad
		)
	{

	    MFMarkers [] opts = new MFMarkers[NAreas];
	    ArrayList heads = new ArrayList();

            ClearChain();
            Scan.ClearChain();
            Parent.ClearChain();

	    // Only areas with a second back reference can be searched, so a null or short
	    // AreasBackRef2 limits k, and the mismatch is logged.
	    int k = AreasBackRef2 == null ? 0 : Math.Min(AreasBackRef2.Length, NAreas);
	    if (k != NAreas)
	    {
		LogWin.Default.LogEx.WriteLine("Bad BackAreas: ln={0}, NAreas={1}", k, NAreas);
	    }
	    LogWin.Default.Log.WriteLine("FindMarkersVV: ln={0}, N MarkerAA={1}", k, mrk.Length);
	    for (int ii = 0; ii < k; ii++)
	    {
		int j = AreasBackRef2[ii];
		if (j < 0 || j >= mrk.Length)
		{
		    LogWin.Default.LogEx.WriteLine("Error (1) in FindMarkers: i={0}, j={1}, mrk.Length={2}", ii, j, mrk.Length);
		    continue;
		}

		SphericalArea area = Angles[ii];
		if (HWDebugging.Verbose)
		    LogWin.Default.LogEx.WriteLine("#extInf FindMarkersVV create MFMarkerInfo {0}", mrk[j].Name);

		MFMarkerInfo  mfmi = new MFMarkerInfo(mrk[j].Name, mrk[j].Type, area, mrk[j].p1, exactrad, mopt );
		opts[ii] = new MFMarkers(Scan.Conf, Scan.Head.GetHRes(), Scan.Head.GetVRes(), mfmi, saveRSP);
		AddChain(ii, opts[ii], heads);
	    }
	    MFProcess.ComputeChain(heads, "Find Markers");
	    Scan.ClearChain();
	    Parent.ClearChain();
	    res = null;
	    if (saveRSP)
		res = new Hashtable();

	    // Types are reset first, so a marker keeps Unknown unless BestMarker hands it a found
	    // candidate's type.
	    for (int i = 0; i < mrk.Length; i++)
		mrk[i].Type = MarkerType.Unknown;
	    
	    // The output folder is named from the current time and placed next to the scan file. It is
	    // created only when at least one area produced a marker bitmap, and savebasename then
	    // becomes that folder plus the scan file name without extension.
	    string savebasename = null;
            for (int i = 0; i < k; i++)
	    {
		if(opts[i] != null && (opts[i].BmpMrk !=null || opts[i].BmpMrkSealed !=null))
		{
		    savebasename = Path.Combine(Path.GetDirectoryName(Scan.ScanName),
			"MrkPic_" + DateTime.Now.ToString(@"yyyy\_MM\_dd HH\_mm"));
		    if(! Directory.Exists(savebasename))
			Directory.CreateDirectory(savebasename);
                    savebasename = Path.Combine(savebasename,Path.GetFileNameWithoutExtension(Scan.ScanName));
		    break;
		}
	    }

	    int  mreprt=1;

	    for (int ii = 0; ii < k; ii++)
	    {
		int j = AreasBackRef2[ii];
		if (j < 0 || j >= mrk.Length)
		{
		    LogWin.Default.LogEx.WriteLine("Error (1) in FindMarkers: i={0}, j={1}, mrk.Length={2}", ii, j, mrk.Length);
		    continue;
		}

		mrk[j] = BestMarker(mrk[j], opts[ii].Res);

		if(savebasename != null)
		{
		    if(opts[ii].BmpMrk != null)
			opts[ii].BmpMrk.Save(savebasename+"_mrk_"+mrk[j].Name+ ".png", System.Drawing.Imaging.ImageFormat.Png);
		    if(opts[ii].BmpMrkSealed != null)
			opts[ii].BmpMrkSealed.Save(savebasename+"_mrk_"+mrk[j].Name+ "_sealedGaps.png", System.Drawing.Imaging.ImageFormat.Png);
		}
			
		if(saveRSP)
		{
		    MarkerDrawing mr = opts[ii].MInfo;
		    if (mr != null)
		    {
			String name = mrk[j].Name;
			// Repeated names get a suffix from one counter shared by all names: markers named A,
			// A, B, B are stored as A, A%1, B, B%2.
			if (res.ContainsKey(name))
			    name = name + "%" + mreprt++;
			    
			res.Add(name, mr);
		    }
		}
	    }
	}

	/// <summary>
	/// Picks the candidate with the lowest qual, keeping the earlier one on ties; with no
	/// candidates the result is a fresh Unknown marker. The name falls back to the searched
	/// marker's name when the candidate has none, and px, py are taken from the searched marker in
	/// every case.
	/// </summary>
	MarkerAA BestMarker(MarkerAA mrk, MarkerAA[] p)
	{
	    double min = Double.MaxValue;
	    MarkerAA res = new MarkerAA("", 0.0, 0.0, 0.0, MarkerType.Unknown);
	    if (p != null)
	    {
		VD3 vm = mrk.Point3D;
		vm.Normalize();
		foreach (MarkerAA mr in p)
		{
		    mr.Point3D.Normalize();
		    if (mr.qual < min)
		    {
			min = mr.qual;
			res = mr;
		    }
		}
	    }
	    if (res.Name == "" || res.Name == null)
		res.Name = mrk.Name;

	    res.px = mrk.px;
	    res.py = mrk.py;
	    return res;
	}

	/// <summary>
	/// Each area gets its own MFCombinePoints wrapper, but all wrappers feed the same proc, so proc
	/// collects points from every area in one run.
	/// </summary>
	public void ComputeFullChain(MFCollectResolvedPoints  proc, string s )
	{
            ClearChain();
            Scan.ClearChain();
            Parent.ClearChain();
	    ArrayList heads = new ArrayList();
	    for (int i = 0; i < NAreas; i++)
	    {
		MFCombinePoints combine = new MFCombinePoints(proc);
		AddChain(i, combine, heads);
	    }
	    MFProcess.ComputeChain(heads, s);
	    Scan.ClearChain();
	}

	public RSPadM GetSphericalImage(double _res)
	{
	    MFBuildPicturePack pack = new MFBuildPicturePack();
	    pack.DFunc = null;
	    pack.MaxNPoints = int.MaxValue;
	    // Turns the step into points per degree: _res = 0.001 gives PI/180/0.001 ≈ 17.45.
	    pack.PPD =  Math.PI / 180/_res;
	    pack.SphericalCS = true;
	    BuildPack(pack);
	    return pack.Result.RSP;
	}

	
	/// <summary>
	/// Caps the mesh size by coarsening the spacing. m = sqrt(totalArea / MaxNPoints) is the
	/// spacing that puts MaxNPoints points on the area, so a finer res is raised to m: area
	/// 4,000,000,000,000 with MaxNPoints 1,000,000 gives m = 2000, and res 1000 becomes 2000.
	/// </summary>
	void _CreateMesh(MFCreateMesh mmsh, Double res, int MaxNPoints)
	{
	    double s = GetTotalArea();
	    double m = Math.Sqrt(s / MaxNPoints);
	    if (res < m)
	    {
		LogWin.Default.LogEx.WriteLine("*** Mesh Resolutution reduced from {0:F2} PPD to {1:F2} PPD", UNITSperDEG / res,
		    UNITSperDEG / m);
		res = m;
	    }
	    ClearChain();
	    Scan.ClearChain();
	    Parent.ClearChain();

	    ArrayList heads = new ArrayList();

	    for (int i = 0; i < NAreas; i++)
	    {

		// Each area gets its own part mesher writing into the shared MFCreateMesh; the part's
		// interpolator is the stage that joins the chain.
		MFCreatePartMesh cxc = new MFCreatePartMesh(Angles[i], res, false, Scan.Conf);
		cxc.SetProcessor(mmsh);

		MFInterp2D ii = cxc.CreateInterpolator(Scan.Head.GetHRes(), Scan.Head.GetVRes());


		AddChain(i, ii, heads);
	    }
	    MFProcess.ComputeChain(heads, "Create Mesh ");
	    Scan.ClearChain();
	    mmsh = null;
	    heads = null;
	    System.GC.Collect();

	}

	public void CreateMesh(IMeshSave ms, Double res, int MaxNPoints)
	{
	    MFCreateMesh mmsh = new MFCreateMesh(ms);
	    _CreateMesh(mmsh, res, MaxNPoints);

	}

	public void CreateMesh(string fn, Double res, int MaxNPoints)
	{
	    MFCreateMesh mmsh = new MFCreateMesh(fn);
	    _CreateMesh(mmsh, res, MaxNPoints);
	}

	/// <summary>
	/// Lowest vertical bound over all areas, the same bb[4] that GetBBoxArea uses as the vertical
	/// start.
	/// </summary>
	internal int GetBottom()
	{
	    int[] a = norlania.lib.math.SphericalArea.BoundBox(Angles);
	    return a[4];
	}

    }

    /// <summary>
    /// Counts the amplitude of each device-visible point into the shared histogram and skips all
    /// other points.
    /// </summary>
    internal class BuildAmpHist : MFProcessResolvedPoints
    {
	AmpHist   m_hist;
	internal BuildAmpHist(AmpHist _hist)
	{
	    m_hist = _hist;
	}
        public override void Process(MFResolvedPtsLine pts)
	{
	    int N = pts.LPts;
	    MFResolvedPoint[] pd = pts.Points;

	    for (int i = 0; i < N; i++)
	    {
		if ((pd[i].Flag & MFProcessResolvedPoints.DEVICE_VISIBLE) != 0 )
		{
		    // Only the bits above the low 16 are binned; Amp 327680 lands in bin 5.
		    int ii = pd[i].Amp >> 16;
		    m_hist.AddPoint(ii);
		}
	    }
	}

	public override void Abort()
	{
	}

	public override void DoClose()
	{
	}
    }


   /// <summary>
    /// List Of Image Parts for Disk Work
    /// </summary>
    public class SubPicture
    {
	public GridRect Part; //X-parts
	public int X0; // X0 pos
	public int Y0; // Y0 pos

	public Boolean RevDir;
	public Boolean InvPan;

    }
}
