/*
 * Splits a scan's visible angles into merged areas, one per side, and builds a processing chain
 * for each area that feeds scan data through a resolver into attached processors. Each area gets a
 * temporary file name for its resolved points, and AddChain reads that file instead of resolving
 * again when it is a good file. GetDisparities, TrialBuild and the marker search via MFSubscene
 * follow the same order: clear the scan's chains, build the chains for the wanted areas, then run
 * MFProcHead.Loop over the collected heads. The chain arrays are per-scene caches indexed by area,
 * and ClearChain resets them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.processing.markers;
using melvania.processing.mflib.common;
using melvania.processing.mflib.resolve;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.project {
   public class MFScene {
      /// <summary>
      /// Count of merged areas set by _SetAngles; it sizes ResolvedPoints and both chain caches,
      /// and valid area indices run from 0 to NAreas-1.
      /// </summary>
      public int             NAreas;
      public SphericalArea[] m_angles;           //Visible angles ( for subscene derived class can be location of subscene )
      public MFScan          Parent;
      public SysaVio.ProjectParameters Parm;
      /// <summary>
      /// Units per point from the resolution given to the constructor; passed as the vertical step
      /// to MFArea.SetAngles and MFBuildTBProc.
      /// </summary>
      public double          VRes;

      public norlania.lib.math.SphericalArea[] Angles {
         get {
            return m_angles;
         }
         set {
            m_angles = value;
         }
      }

      /// <summary>
      /// One temporary file name per merged area, with the same index as Angles; PurgeResults
      /// deletes these files and sets the array to null.
      /// </summary>
      public string[]      ResolvedPoints;
      /// <summary>
      /// Per-area caches, null until the first AddChainForced or AddChain call and reset by
      /// ClearChain.
      /// </summary>
      public MFResolve[]     m_ResolveChains;
      public MFReadCloud[]   m_ResolvedFilesChains;

      /// <summary>
      /// Leaves every field at its default; _SetAngles is not run, so there are no areas or file
      /// names.
      /// </summary>
      public MFScene() {}
      /// <summary>
      /// Parent must be assigned before _SetAngles, because SetResolvedPoints asks Scan for temp
      /// names; the raw angles set here are then replaced by the merged ones.
      /// </summary>
      public MFScene(MFScan parent, SphericalArea[] angles, SysaVio.ProjectParameters parms, SphericalResolution vres) {
         Parent = parent;
         Parm = parms;
         VRes = vres.UnitsPerPoint;
         Angles = angles;
         ScanAreas areas = new ScanAreas(angles);
         _SetAngles(areas);
      }
      public MFScan Scan {
         get {
            return Parent;
         }
      }
      /// <summary>
      /// Angles must be replaced before NAreas is read and before SetResolvedPoints runs, since
      /// both depend on the merged count.
      /// </summary>
      private void _SetAngles(ScanAreas areas) {
         int Rez = Scan.PStart;
         Angles = UniteVert(areas.Angles);
         NAreas = Angles.GetLength(0);
         SetResolvedPoints();
      }
      /// <summary>
      /// Works on a sorted clone so the caller's array keeps its order, and keeps one running area
      /// for each Side value (b1 for true, b2 for false); a following area on that side whose Left
      /// is not past the running Right is united into it, otherwise the running area is emitted and
      /// a new one starts. For example, same-side areas 0–10 then 8–20 unite because 10 &gt;= 8.
      /// The still-open areas are added at the end, the Side-true one first.
      /// </summary>
      private SphericalArea[] UniteVert(SphericalArea[] aang) {
         List<SphericalArea> MList = new List<SphericalArea>();
         SphericalArea[] local = (SphericalArea[]) aang.Clone();
         Array.Sort(local);
         bool loopl = false;
         bool loopr = false;
         SphericalArea b1 = new SphericalArea();
         SphericalArea b2 = new SphericalArea();
         foreach (SphericalArea a in local) {
            if (a.Side) {
               if (loopl) {
                  if (b1.Right.Units >= a.Left.Units) {
                     b1.UniteWith(a);
                     continue;
                  }
                  MList.Add(b1);
               }
               b1 = a;
               loopl = true;
            } else {
               if (loopr) {
                  if (b2.Right.Units >= a.Left.Units) {
                     b2.UniteWith(a);
                     continue;
                  }
                  MList.Add(b2);
               }
               b2 = a;
               loopr = true;
            }
         }
         if (loopl) {
            MList.Add(b1);
         }
         if (loopr) {
            MList.Add(b2);
         }
         return MList.ToArray();
      }
      /// <summary>
      /// Each area gets its own name from the scan, so areas never share a resolved-points file.
      /// </summary>
      void SetResolvedPoints() {
         ResolvedPoints = new string[NAreas];
         for (int i = 0; i < NAreas; i++) {
            ResolvedPoints[i] = Scan.GetTempName();
         }
      }
      /// <summary>
      /// Resolves only area 0, with MFCollectDisparities attached as the trace-bed processor; the
      /// scan's chains are cleared first so heads holds only what this call adds.
      /// </summary>
      public int[] GetDisparities() {
         Parent.ClearChain();

         ArrayList heads = new ArrayList();
         MFResolve r = AddChainForced(0, null, heads);

         RayInfoEx Rays = Parent.Conf;

         MFCollectDisparities md = new MFCollectDisparities(Rays);
         r.SetTBProc(md);

         MFProcHead.Loop(heads.ToArray());

         LogWin.Default.Log.WriteLine("Collecting disparities: done");
         return md.GetResult();
      }
      /// <summary>
      /// Builds the trace beds of area npart (AX, AY, D and, per frequency, A, Ph and E) in one
      /// pass over the scan; grid units are 1/8192 of the angle units, as MFBuildTBProc lays
      /// them out.
      /// </summary>
      public RSPadCS TrialBuild(int npart) {
         Parent.ClearChain();
         ArrayList heads = new ArrayList();
         MFResolve r = AddChainForced(npart, null, heads);
         RayInfoEx Rays = Parent.Conf;
         SphericalArea spa = Angles[npart];
         // Bounds are passed in the order Left, Right, Bottom, Top, the same order
         // MFArea.SetAngles receives them.
         int[] angs = { spa.Left.Units, spa.Right.Units, spa.Bottom.Units, spa.Top.Units };
         int[] wl = new int[Rays.NFreqs()];
         for (int i = 0; i < wl.Length; i++)
            wl[i] = Rays.GetWaveLength(i);
         MFBuildTBProc tb = new MFBuildTBProc(angs, Parent.Head.GetHRes().UnitsPerPoint, VRes, wl.Length, false, 0, wl);
         r.SetTBProc(tb);
         MFProcHead.Loop(heads.ToArray());
         // The result is closed on the main frequency, and its grid becomes the returned rectangle
         // at 1/8192 of a circle per grid unit.
         RSPadM rsp = tb.CloseRes(Rays.GetMainFreq());
         return new RSPadCS(rsp, ScanRect.FromGridRect(rsp.Grid, Const.UNITS_PER_CIRCLE / 8192.0), Rays.Deflector.GetPointByFS);
      }
      /// <summary>
      /// Convenience overload with saveRSP false; the per-marker hashtable is discarded.
      /// </summary>
      public MarkerAA[] FindMarkersByCoord(MarkerAA[] coord, MFMarkersOptions _opt, MFFiltersExt _filts, bool _exactrad) {
         Hashtable h;
         return FindMarkersByCoord(coord, false, out h, _opt, _exactrad, _filts);
      }
      public MarkerAA[] FindMarkersByCoord(MarkerAA[] coord, bool saveRSP, out Hashtable rsp, MFMarkersOptions _opt, bool _exactrad, MFFiltersExt _filts) {
         rsp = new Hashtable();
         // Empty input returns an empty array with an empty hashtable and builds no subscene.
         if (coord.Length == 0) {
            return new MarkerAA[] { };
         }
         IRayDeflector Dfl = Scan.Conf.Deflector;
         int N = coord.Length;
         List<SphericalAngle> v = new List<SphericalAngle>();
         int nareas = 0;
         LogWin.Default.Log.WriteLine("Start Searching by coord {0}", N);
         int MaxNMarkers = (int)_opt.RMax;

         // Half the search size is the base half-width. For example, SSize 40 gives 20, which
         // becomes 60 for any marker that is not rectangular.
         int Rch = _opt.SSize / 2;

         for (int j = 0; j < N; j++) {
            MarkerAA ma = coord[j];
            ma.DisplayString(20);
            VD3 spc = ma.PointSph;

            int dAlpha = Rch;
            int dBeta = Rch;

            double da = spc.X;
            double db = spc.Y;

            double distribute = ma.p1;
            if (ma.Type != MarkerType.Rectangular) {
               dAlpha *= 3;
            }
            // A non-zero p1 divided by a share of the distance Z gives a second width; it can only
            // raise dAlpha, never lower it.
            if (distribute != 0) {
               double DistSmall = distribute / (spc.Z * 0.67);
               int EqDeltaSmall = (int) (DistSmall * 4.272282972352698e+07);
               dAlpha = Math.Max(dAlpha, EqDeltaSmall);
            }

            // The first-angle half-width is dAlpha divided by |sin| of the second angle, so it
            // grows as that sine shrinks, and the clamp keeps it finite when the sine nears zero.
            int dBetaCorrected = (int) Math.Min(dAlpha / Math.Abs(Math.Sin(db / 4.272282972352698e+07)), 4272282d);
            dAlpha = Math.Min(dAlpha, 4272282);
            dBetaCorrected = Math.Min(dBetaCorrected, 4272282);
            // Four angles per marker in this fixed order: first-angle low and high, then
            // second-angle low and high, with the top capped at 134217727.
            v.Add(new SphericalAngle(da - dBetaCorrected));
            v.Add(new SphericalAngle(da + dBetaCorrected));
            v.Add(new SphericalAngle(db - dAlpha));
            v.Add(new SphericalAngle(Math.Min(db + dAlpha, 134217727d)));
            nareas++;
         }
         // The result markers are built from the inputs in the same order; FindMarkersVV fills
         // them in, so result i belongs to coord[i].
         MarkerAA[] marks = new MarkerAA[N];
         for (int i = 0; i < N; i++) {
            marks[i] = new MarkerAA(coord[i]);
         }

         SphericalArea[] angles = SphericalArea.FromAnglesArray(v.ToArray(), false);
         MFSubscene mfec = new MFSubscene(this, _filts, angles);
         mfec.FindMarkersVV(marks, saveRSP, out rsp, _opt, _exactrad);
         return marks;
      }
      /// <summary>
      /// Uses reflection to log every public property and field of the options to LogEx, so the
      /// options get logged without a hand-kept list.
      /// </summary>
      private void PrintMarkersOptions(MFMarkersOptions _opt, int MaxNMarkers) {
         LogWin.Default.LogEx.WriteLine("Markers Search Options ==============");
         LogWin.Default.LogEx.WriteLine("MaxNMarkers = {0}", MaxNMarkers);
         Type T = typeof(MFMarkersOptions);
         PropertyInfo[] pinfs = T.GetProperties();
         foreach (PropertyInfo p in pinfs) {
            object value = p.GetValue(_opt, null);
            LogWin.Default.LogEx.WriteLine("{0} = {1}", p.Name, value);
         }
         FieldInfo[] finfs = T.GetFields();
         foreach (FieldInfo f in finfs) {
            object value = f.GetValue(_opt);
            LogWin.Default.LogEx.WriteLine("{0} = {1}", f.Name, value);
         }
         LogWin.Default.LogEx.WriteLine("=====================================");
      }
      /// <summary>
      /// Markers of any other type are counted in none of the three totals; a null list gives
      /// zeros.
      /// </summary>
      private void GetMarkersType(List<MarkerAA> ma, out int NR, out int NS, out int NC) {
         NR = NS = NC = 0;
         if (ma == null) {
            return;
         }
         foreach (MarkerAA m in ma) {
            if (m.Type == MarkerType.Circular) {
               NC++;
            } else if (m.Type == MarkerType.Rectangular) {
               NR++;
            } else if (m.Type == MarkerType.Spherical) {
               NS++;
            }
         }
      }
      /// <summary>
      /// Distinct keeps the first marker of each group that EqualityComparerMarkerAA finds equal,
      /// in list order; the sort then puts the lowest qual first, and it is not stable for equal
      /// qual.
      /// </summary>
      private List<MarkerAA> GetUniqueMarkers(List<MarkerAA> mrks) {
         IEnumerable<MarkerAA> em = mrks.Distinct<MarkerAA>(new EqualityComparerMarkerAA());
         List<MarkerAA> em1 = new List<MarkerAA>();
         foreach (MarkerAA m in em) {
            em1.Add(m);
         }
         em1.Sort((a, b) => a.qual.CompareTo(b.qual));
         return em1;
      }
      /// <summary>
      /// Each row holds X, Y, Rad for one found marker, in the same order as ExtractVal, so values
      /// at the same index belong to the same marker.
      /// </summary>
      private static int[,] ExtractXY(MarkerInPic[] _mrks) {
         int N = _mrks.Length;
         int[,] MarkersP = new int[N, 3];
         for (int i = 0; i < N; i++) {
            MarkersP[i, 0] = _mrks[i].X;
            MarkersP[i, 1] = _mrks[i].Y;
            MarkersP[i, 2] = _mrks[i].Rad;
         }
         return MarkersP;
      }
      private static double[] ExtractVal(MarkerInPic[] _mrks) {
         int N = _mrks.Length;
         double[] MarkersP = new double[N];
         for (int i = 0; i < N; i++) {
            MarkersP[i] = _mrks[i].Val;
         }
         return MarkersP;
      }
      /// <summary>
      /// Markers in an amplitude picture of the scene (with its distance bed): rectangular ones by
      /// the cross search, placed at the average distance around them; circular ones by the circle
      /// search, refined on the scan points around each. Markers more than _topAngle degrees above
      /// the nadir are dropped; the best _maxNMarkers unique ones come back, best (lowest qual) first.
      /// </summary>
      public List<MarkerAA> GetMarkersFromPic(RSPadCS _pic, int _maxNMarkers, double _topAngle, MFFiltersExt _filts, MFMarkersOptions _opt) {
         PrintMarkersOptions(_opt, _maxNMarkers);
         List<MarkerAA> res = new List<MarkerAA>();
         if (_opt.SearchRect) {
            MarkerInPic[] found = new melvania.processing.markers.search.CrossMarkerSearch(_pic.RSP).FindMarkers(_maxNMarkers, 7.0, _opt.UseCenter);
            MarkerAA[] rect = melvania.processing.markers.align.AlignRectMarkers.GetAvgPoints(ExtractXY(found), _pic, 0, 4294967296.0, false);
            double[] val = ExtractVal(found);
            for (int i = 0; i < rect.Length; i++) {
               rect[i].qual = val[i];
               res.Add(rect[i]);
            }
         }
         if (_opt.SearchCirc) {
            MarkerAA[] circ = new melvania.processing.markers.search.CircularMarkerSearch(_pic).FindMarkers();
            // Circular candidates are searched again around their coordinates, and results left as
            // Unknown type are dropped.
            res.AddRange(FindMarkersByCoord(circ, _opt, _filts, false).Where(m => m.Type != MarkerType.Unknown));
         }
         // Keeps markers whose angle from the downward vector (0,0,-1) is within _topAngle
         // degrees. For example, a point straight below gives 0°, and a horizontal one gives 90°,
         // which a _topAngle of 60 drops.
         res = res.FindAll(m => new VD3(0, 0, -1).Angle(m.Point3D) * 180 / Math.PI <= _topAngle);
         int NR, NS, NC;
         GetMarkersType(res, out NR, out NS, out NC);
         LogWin.Default.Log.WriteLine("Markers found: {0} rectangular, {1} spherical, {2} circular", NR, NS, NC);
         res = GetUniqueMarkers(res);
         // Min keeps GetRange in bounds when fewer markers than _maxNMarkers remain.
         return res.GetRange(0, Math.Min(res.Count, _maxNMarkers));
      }
      /// <summary>
      /// Prefers the saved resolved-points file. The first call for an area opens it, and if
      /// GoodFile passes, the reader is cached and added to heads as its own head. Later calls only
      /// attach proc to that reader. A bad file is not cached, so each call tries it again before
      /// falling back to AddChainForced.
      /// </summary>
      public void AddChain(int npart, MFProcessResolvedPoints proc, ArrayList heads) {
         if (m_ResolvedFilesChains == null) { //allocate structure
            m_ResolvedFilesChains = new MFReadCloud[NAreas];
         }
         MFReadCloud readChain = m_ResolvedFilesChains[npart];
         if (readChain == null) {
            readChain = new MFReadCloud(ResolvedPoints[npart]);
            if (readChain.GoodFile()) {
               m_ResolvedFilesChains[npart] = readChain;
               heads.Add(readChain);
            } else {
               readChain = null;
            }
         }
         if (readChain != null) {
            readChain.AddProcessor(proc);
            return;
         }

         AddChainForced(npart, proc, heads);
      }
      /// <summary>
      /// For a new area, builds one MFArea per pass, limited to the area's angles and registered
      /// with the scan's chain for that pass. With one pass it feeds the resolver directly;
      /// otherwise each pass goes through its own MFCollector into a shared MFCombine, which feeds
      /// the resolver. A cached resolver only gets proc added.
      /// </summary>
      public MFResolve AddChainForced(int npart, MFProcessResolvedPoints proc, ArrayList heads) {
         if (m_ResolveChains == null) { //allocate structure
            m_ResolveChains = new MFResolve[NAreas];
         }

         if (m_ResolveChains[npart] != null) {
            m_ResolveChains[npart].AddProcessor(proc);
            return m_ResolveChains[npart];
         }

         RayInfoEx Rays = Parent.Conf;

         int NP = Rays.NPasses();
         MFResolve resolve = new MFResolve(Rays);
         // Cached before the pass chains are built, so any later call for this area reuses this
         // resolver instead of hooking the passes up twice.
         m_ResolveChains[npart] = resolve;
         resolve.SetParam(Parm.CentralDistance, Parm.SmoothLF, Parm.Algorithm);
         if (proc != null) {
            resolve.AddProcessor(proc);
         }

         MFCombine comb = null;

         if (NP != 1) {
            comb = new MFCombine(Rays);
            comb.SetProcessor(resolve);
         }

         for (int i = 0; i < NP; i++) {
            MFArea ProcI = new MFArea(Rays, i);
            SphericalArea spa = Angles[npart];
            ProcI.SetAngles(spa.Left.Units, spa.Right.Units, spa.Bottom.Units, spa.Top.Units, VRes);

            Parent.AddChain(i, ProcI, heads);

            if (NP == 1) {
               ProcI.SetProcessor(resolve);
               continue;
            }

            MFCollector collector = new MFCollector(i, comb);
            ProcI.SetProcessor(collector);
         }



         // The saver is added after proc, so it joins the resolver's processors behind any
         // caller's processor.
         if (Parm.SaveResolvedPoints) {
            MFSaveCloud ac = new MFSaveCloud(ResolvedPoints[npart]);
            resolve.AddProcessor(ac);
         }
         return resolve;
      }
      /// <summary>
      /// Drops only this scene's caches; the scan's own chains are cleared by the callers through
      /// Parent.ClearChain.
      /// </summary>
      internal void ClearChain() {
         m_ResolveChains = null;
         m_ResolvedFilesChains = null;
      }
      /// <summary>
      /// Deletes each resolved-points file that exists, then drops the names; nothing here
      /// allocates them again, so call this only once the area chains are no longer needed.
      /// </summary>
      internal void PurgeResults() {
         foreach (string p in ResolvedPoints) {
            if (norlania.lib.math.io.IO.FileExists(p)) {
               File.Delete(p);
            }
         }
         ResolvedPoints = null;
      }
   }
}
