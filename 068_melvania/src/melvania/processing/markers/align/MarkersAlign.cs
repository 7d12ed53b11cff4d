/*
 * Aligns several marker files into one shared coordinate frame and merges their markers into a
 * combined base. MarkersAlignHelper.Run parses the command-line arguments and builds one MrkSet
 * per marker file. Process seeds a combined base from sets that already carry a saved transform,
 * from an optional external base file, or from the largest set. It then grows that base with
 * AppendBase and refines every aligned set against it over ten coordinate-correspondence passes.
 * Each MrkSet keeps its accumulated transform in Trans, and PreAligned (Trans set) decides which
 * sets CollectSet merges. Results are written as per-file .tra transforms and, with -output, as a
 * merged marker file plus a CSV error report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using norlania.lib.math.geom;
using norlania.lib.math.io;
using norlania.lib.math;
using norlania.apps.Experiment.Analyzer;
using norlania.lib.log;
using melvania.processing.markers.io;

namespace melvania.processing.markers.align {
    /// <summary>
    /// Markers read from one file, together with the transform applied so far and the indexes
    /// (baseidx) that map each marker onto the merged base.
    /// </summary>
    class MrkSet {

        /// <summary>
        /// Distance limit for matching a marker to its closest base marker; it is also passed to
        /// pattern matching and used for lookups in the external base.
        /// </summary>
        internal static int RLim = 50000;
        /// <summary>
        /// Floor for the rejection threshold in GetCorrByCoord, so small median differences never
        /// reject markers.
        /// </summary>
        internal static int RMin = 1000;
        /// <summary>
        /// Multiplier applied to the overall median difference in GetCorrByCoord.
        /// </summary>
        internal static double MedCf = 2;
        internal string Name;
        internal List<MarkerAA> Mrks;
        internal Matr Trans;
        internal int BestUnits, LastNPairs;
        internal double LastSDErr;
        internal bool PreAligned { get { return Trans != null; } }
        /// <summary>
        /// Filled by AddAlignedBase with each marker's index in the merged base, or -1; AlignToBase
        /// in coordinate mode reads it.
        /// </summary>
        internal int[] baseidx;
        private System.IO.TextWriter m_log;
         
        /// <summary>
        /// Reads markers with unit argument 1. If a .tra file exists beside the marker file, its
        /// matrix is applied at once, so the set starts PreAligned. A missing, unreadable or null
        /// matrix leaves the set unaligned.
        /// </summary>
        internal MrkSet(string fn, System.IO.TextWriter _log) {
            m_log = _log;
            Name = fn;
            bool tran;
            Mrks = MarkerIO.ReadMarkerFile(fn, null, 1, out tran);
            string tfn = System.IO.Path.ChangeExtension(fn, "tra");
            if (System.IO.File.Exists(tfn)) {
                try {
                    Matr m = Matr.LoadMatr(tfn);
                    if (m != null) ApplyTrans(m);
                } catch {
                }
            }
        }

        /// <summary>
        /// Builds a fresh merged base on each call. Set order matters, because each aligned set is
        /// matched against the markers added by the sets before it.
        /// </summary>
        internal static List<MarkerAA> CollectSet(List<MrkSet> sets) {
            List<MarkerAA> newbase = new List<MarkerAA>();
            foreach (MrkSet m in sets) {
                if (m.PreAligned) m.AddAlignedBase(newbase);
            }
            return newbase;
        }

        /// <summary>
        /// Unmatched markers are appended as copies named "$" plus a number above GetMaxNum;
        /// matched ones update their base marker through UpdateMarker. Example: with max number 7
        /// and two unmatched markers, they become $8 and $9 at the old Count and Count+1.
        /// </summary>
        internal void AddAlignedBase (List<MarkerAA> _base) {
            m_log.WriteLine("Add aligned set: {0}", Name);
            int max_num = MarkerAA.GetMaxNum(_base);
            baseidx = GetCorrByCoord(_base, Mrks, RLim, RMin, MedCf);
            int newbaseidx = _base.Count;
            for (int i = 0; i < Mrks.Count; i++) {
                MarkerAA m = Mrks[i];
                if (baseidx[i] < 0) {
                    baseidx[i] = newbaseidx++;
                    MarkerAA mc = new MarkerAA(m, "$" + (++max_num));
                    _base.Add(mc);
                } else {
                    MarkerAA mb = _base[baseidx[i]];
                    mb.UpdateMarker(m.Point3D, m.Norm);
                }
            }
        }

        //  returns array which contains _me markers indexes in _base
        //  array contain -1 for markers without correclation, 
        //  exclude marker with very bad pair dist
        public static int[] GetCorrByCoord(List<MarkerAA> _base, List<MarkerAA> _mrks, double _RMax, double _RMin, double _cf) {
            // Step one: each marker takes its closest base marker if that one is nearer than the
            // static RLim.
            int bn = _base.Count, mn = _mrks.Count;
            int[] corr = new int[mn];
            for (int i = 0; i < mn; i++) {
                MarkerAA m = _mrks[i];
                double mdist; int mini;
                MarkerAA.GetClosest(_base, m.Point3D, out mdist, out mini);
                if (mdist < RLim) corr[i] = mini;
                else corr[i] = -1;
            }
            // Step two: for every pair of matched markers, compare their distance inside the set
            // with the distance between their base partners. Each difference goes to the global
            // list and to both markers' own lists.
            List<double> dstt = new List<double>();
            List<double>[] dist = new List<double>[mn];
            for (int i = 1; i < mn; i++) {
                if (corr[i] < 0) continue;
                for (int j = 0; j < i; j++) {
                    if (corr[j] < 0) continue;
                    double d1 = _mrks[i].Dist3D(_mrks[j]);
                    double d2 = _base[corr[i]].Dist3D(_base[corr[j]]);
                    double df = Math.Abs(d1 - d2);
                    dstt.Add(df);
                    if (dist[i] == null) dist[i] = new List<double>();
                    dist[i].Add(df);
                    if (dist[j] == null) dist[j] = new List<double>();
                    dist[j].Add(df);
                }
            }
            // Step three, only with at least 3 differences: the threshold is max(median·_cf,
            // _RMin), and a marker whose own median difference exceeds it becomes -1. Example: a
            // global median of 300 with _cf 2 gives 600, which is raised to 1000; a marker with
            // own median 1500 is dropped.
            if (dstt.Count >= 3) {
                double med = GetMed(dstt);
                med = Math.Max(med*_cf, _RMin);
                for (int i = 0; i < mn; i++) {
                    if (dist[i] == null) continue;
                    double med1 = GetMed(dist[i]);
                    if (med1 > med) corr[i] = -1;
                }
            }
            return corr;
        }

        /// <summary>
        /// Median of the values, or 0 for null or empty input; the list is sorted in place.
        /// Example: {7,1,5,3} sorts to {1,3,5,7} and gives (3+5)/2 = 4.
        /// </summary>
        static private double GetMed(List<double> stat) {
            if (stat == null || stat.Count == 0) return 0;
            int n = stat.Count;
            stat.Sort();
            int idx = n / 2;
            if (n % 2 != 0) return stat[idx];
            return (stat[idx - 1] + stat[idx]) / 2;
        }


        /// <summary>
        /// Applies the inverse of the accumulated transform to return the markers to file
        /// coordinates, then clears Trans so the set is no longer PreAligned.
        /// </summary>
        internal void Unalign() {
            m_log.WriteLine("Unalign set: {0}", Name);
            if (Trans != null) {
                Matr rm = Trans.Inverse();
                ApplyTrans(rm);
            }
            Trans = null; LastNPairs = 0;
        }

        /// <summary>
        /// Finds a transform from this set onto _base and applies it only when at least 3 pairs
        /// support it. Otherwise BestUnits and LastNPairs end at 0 and the markers stay where they
        /// were.
        /// </summary>
        internal void AlignToBase(List<MarkerAA> _base, bool _setunits, bool _usecoord) {
            BestUnits = LastNPairs = 0;
            Matr t = null;
            if (!_usecoord) {
                Constell3DReport report;
                MarkerAA[,] corr;
                // Pattern matching without prior correspondences. The report also supplies the
                // units that SelectBaseUnits tallies.
                t = Constellations3D.FindBestTrans(_base, Mrks, RLim, 0, true, _setunits, out report, out corr);
                if (t != null) {
                    LastNPairs = report.NPairs; LastSDErr = report.SDErr3D;
                    BestUnits = (int)report.Units;
                }
            } else {
                // Coordinate mode pairs each marker with its base marker through baseidx, so
                // AddAlignedBase must have run against this same base list.
                List<VD3> p1 = new List<VD3>(), p2 = new List<VD3>();
                for (int i = 0; i < Mrks.Count; i++) {
                    if (baseidx[i] < 0) continue;
                    p1.Add(_base[baseidx[i]].Point3D);
                    p2.Add(Mrks[i].Point3D);
                    LastNPairs++;
                }
                if (LastNPairs >= 3) t = MarkersAlign.DoAlign(p1.ToArray(), p2.ToArray(), true, out LastSDErr);
            }
            m_log.WriteLine("Align set {2}: NPairs={0}, SDErr={1:F2} mcm", LastNPairs, LastSDErr, Name);
            if (t != null && LastNPairs >= 3) {
                ApplyTrans(t);
            } else {
                t = null;
                BestUnits = 0; LastNPairs = 0;
            }
        }

        /// <summary>
        /// Moves every marker by the matrix and composes it into Trans, so Unalign and SaveTraFile
        /// act on the total of all transforms applied since loading.
        /// </summary>
        internal void ApplyTrans(Matr trans) {
            if (trans == null) return;
            double[,] m = trans.ToDouble();
            foreach (MarkerAA mrk in Mrks) mrk.Convert(1.0, m, true);
            if (Trans == null) {
                Trans = trans;
            } else {
                Trans *= trans;
            }
        }

        /// <summary>
        /// Writes the total transform beside the marker file with extension .tra, which the
        /// constructor reads on the next run; a set with no transform writes nothing.
        /// </summary>
        internal void SaveTraFile() {
            if (Trans == null) return;
            string fn = System.IO.Path.ChangeExtension(Name, "tra");
            using (StreamWriter sw = new StreamWriter(fn)) {
                Trans.Save(sw, 1);
            }
        }

        /// <summary>
        /// Returns the file name without folder and extension, with a trailing "_ex" removed, so
        /// "a_ex.mrk" gives "a". It names the columns and rows of the CSV report.
        /// </summary>
        internal string GetShortName() {
            string fn = System.IO.Path.GetFileNameWithoutExtension(Name);
            if (fn.EndsWith("_ex")) fn = fn.Substring(0, fn.Length - 3);
            return fn;
        }


    }
        
    /// <summary>
    /// Drives a whole run: the sets, the optional external base (m_base), the merged base built
    /// from the sets (m_newbase) and the log.
    /// </summary>
    public class MarkersAlignHelper {

        List<MrkSet> m_sets;
        List<MarkerAA> m_base;
        /// <summary>
        /// Base units; 0 means not yet known, to be set by SelectBaseUnits or AlignNewBaseToBase.
        /// </summary>
        int m_baseunit;
        string m_basename;
        bool m_changemrks;
        List<MarkerAA> m_newbase;
        string m_outname;
        System.IO.TextWriter m_log;

        public static bool Run (string[] args) {

            string xbase = null, xbaseUnits = null, outname = null;
            bool chmrks = false;
            List<string> mfiles = new List<string>();
            foreach (string arg in args) {
                if (arg.StartsWith("-base:")) {
                    int i = arg.IndexOf("::");
                    if (i < 0) xbase = arg.Substring(6);
                    else {
                        xbase = arg.Substring(6, i - 6);
                        string units = arg.Substring(i + 2);
                        string[] units2 = units.Split(new char[] { ':' });
                        xbaseUnits = units2[0];
                        if (units2.Length > 0) chmrks = true;
                    }
                }
                else if (arg.StartsWith("-output:")) outname = arg.Substring(8);
                else if (arg[0] == '@') AddFileList(arg.Substring(1), mfiles);
                else mfiles.AddRange(IO.FindFiles(arg));
            }
            System.IO.TextWriter log = OpenLog (mfiles[0]);
            string cmd = "";
            for (int i = 0; i < args.Length; i++) cmd += args[i] + " ";
            log.WriteLine("MarkersAlign2 args: {0}", cmd);
            try {
                return new MarkersAlignHelper(mfiles, xbase, xbaseUnits, chmrks, outname, log).Process();
            } catch (Exception exc) {
                log.WriteLine("Exception in MarkersAlign2 {0}", exc);
                return false;
            }
        }

        /// <summary>
        /// Reads one file name per line. A bare name with no folder part is resolved against the
        /// list file's folder; names that include a folder are kept as written.
        /// </summary>
        static void AddFileList(string fname, List<string> files) {
            fname = System.IO.Path.GetFullPath(fname);
            string dir = System.IO.Path.GetDirectoryName(fname);
            using (StreamReader sr = new StreamReader(fname)) {
                while (true) {
                    string fn = sr.ReadLine();
                    if (fn == null) break;
                    if (fn.Length == System.IO.Path.GetFileName(fn).Length) fn = System.IO.Path.Combine(dir, fn);
                    files.Add(fn);
                }
                sr.Close();
            }
        }

        /// <summary>
        /// Keeps only existing files and drops sets with fewer than 3 markers, the minimum any
        /// alignment here accepts. When the base units are still 0 after parsing, the reader's
        /// translated flag sets them to 1.
        /// </summary>
        public MarkersAlignHelper(List<string> files, string xbase, string xbaseUnits, bool chmrks,
                                  string outname, System.IO.TextWriter _log) {
                                  
            m_log = _log;
            m_sets = files.FindAll(x => System.IO.File.Exists(x)).ConvertAll<MrkSet>(x => new MrkSet(x, m_log));
            m_sets = m_sets.FindAll(x => x.Mrks.Count >= 3);
            m_outname = outname;
            if (xbase != null) {
                m_basename = xbase;
                if (xbaseUnits != null) m_baseunit = DistUnits.GetUnit(xbaseUnits, 0);
                bool translated;
                m_base = MarkerIO.ReadMarkerFile(xbase, null, m_baseunit, out translated);
                if (m_baseunit == 0) m_baseunit = translated ? 1 : 0;
                m_changemrks = chmrks;
            }
        }

        /// <summary>
        /// Log file "$$align.log" in the first marker file's folder, written through
        /// EncryptedStream.
        /// </summary>
        static System.IO.StreamWriter OpenLog(string _fn) {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_fn));
            dir = System.IO.Path.Combine(dir, "$$align.log");
            return new StreamWriter(new EncryptedStream(dir, false));
        }

        void CloseLog() {
            if (m_log != null) m_log.Close();
            m_log = null;
        }


        /// <summary>
        /// Order matters. Pre-aligned sets seed m_newbase, and an external base with no pre-aligned
        /// sets first fixes units through SelectBaseUnits. The merged base is then tied to the
        /// external base, or else to the largest set. AppendBase adds the remaining sets, and
        /// refinement plus a final tie to the external base come before any files are written.
        /// </summary>
        public bool Process () {
            int i;
            if (m_sets.Count == 0) {
                m_log.WriteLine("No Files with Markers");
                return false;
            }
            m_log.WriteLine("Align Markers: {0:G}", DateTime.Now);
            if (m_base == null) m_log.WriteLine("No Base");
            else m_log.WriteLine("Base={0}, Units={1} mcm", m_basename, m_baseunit);
            if (m_outname != null) m_log.WriteLine("OutName={0}", m_outname);
            m_log.WriteLine("Files:");
            foreach (MrkSet m in m_sets) m_log.WriteLine(m.Name);
            m_log.WriteLine("========");
            m_newbase = MrkSet.CollectSet(m_sets);
            if (m_base != null && m_newbase.Count == 0) SelectBaseUnits();
            if (m_base != null) AlignNewBaseToBase(false);
            // Also runs when the external base failed to align, since AlignNewBaseToBase sets
            // m_base to null in that case.
            if (m_base == null) SetBestFileAsNewBase();
            AppendBase();
            // Each of the ten passes rebuilds the merged base from current marker positions and
            // realigns every aligned set through its coordinate correspondences.
            for (i = 0; i < 10; i++) {
                m_newbase = MrkSet.CollectSet(m_sets);
                foreach (MrkSet m in m_sets) {
                    if (m.PreAligned) m.AlignToBase(m_newbase, true, true);
                }
            }
            if (m_base != null) AlignNewBaseToBase(true);
            foreach (MrkSet m in m_sets) m.SaveTraFile();
            if (m_outname != null) SaveNewBase();
            m_log.WriteLine("Align Markers - ready: {0:G}, {1} markers found", DateTime.Now, m_newbase.Count);
            CloseLog();
            return true;
        }

        //  take set with max Nmarkers in file as a new base
        void SetBestFileAsNewBase() {
            foreach (MrkSet m in m_sets) {
                if (m.Mrks != null) {
                    if (m.Mrks.Count > m_newbase.Count) m_newbase = m.Mrks;
                } else m_log.WriteLine("***** null mrks in SetBestFileAsNewBase, fn {0}", m.Name);
            }
            int np = 0;
            m_newbase = m_newbase.ConvertAll<MarkerAA>(
                x => new MarkerAA(x, "$" + (++np)));
        }

        /// <summary>
        /// Aligns the merged base to the external base and moves every aligned set by the result;
        /// on failure the external base is dropped. If the base units are unknown, they are taken
        /// from the report and applied to the base markers.
        /// </summary>
        void AlignNewBaseToBase(bool _expand) {
            MarkerAA[,] _corr;
            Constell3DReport rep;
            Matr t = Constellations3D.FindBestTrans(m_base, m_newbase, MrkSet.RLim, 0, true, m_baseunit != 0, out rep, out _corr);
            if (t == null) {
                m_base = null; return;
            }
            if (m_baseunit == 0) {
                m_baseunit = (int)rep.Units;
                foreach (MarkerAA m in m_base) m.Convert(m_baseunit, null, false);
            }
            foreach (MrkSet m in m_sets) if (m.PreAligned) m.ApplyTrans(t);
            // Each matched pair gives the merged marker the external marker's name. External
            // markers with no partner are appended to m_newbase.
            bool[] corr = new bool[m_base.Count];
            for(int i=0; i<_corr.GetLength(0); i++) {
                _corr[i, 1].Name = _corr[i, 0].Name;
                int mi = m_base.FindIndex(x => x.Name == _corr[i, 0].Name);
                corr[mi] = true;
            }
            for (int i = 0; i < m_base.Count; i++) if (!corr[i]) m_newbase.Add(m_base[i]);
        }

        /// <summary>
        /// Aligns each set to the external base with free units and sums pair counts per unit,
        /// adding a set's pairs to an existing unit only when it has at least 3. Example: unit 5
        /// with 10 and 8 pairs totals 18 and beats unit 1 with 15. Sets with another unit are
        /// realigned to the converted base; a winning unit of 0 drops the base.
        /// </summary>
        void SelectBaseUnits() {
            Dictionary<int, int> unitsmrks = new Dictionary<int,int>();
            int maxnpairs = 0;
            int bestunit = 0;
            foreach (MrkSet m in m_sets) {
                m.AlignToBase(m_base, false, false);
                int units = m.BestUnits, npairs = m.LastNPairs;
                if (npairs >= 3 && unitsmrks.ContainsKey(units)) {
                    npairs += unitsmrks[units];
                    unitsmrks[units] = npairs;
                } else if (!unitsmrks.ContainsKey(units)) unitsmrks.Add(units, npairs);
                if (npairs > maxnpairs) {
                    maxnpairs = npairs;
                    bestunit = units;
                }
            }
            
            if (bestunit == 0) {
                m_base = null;
                return;
            }
            m_baseunit = bestunit;
            foreach (MarkerAA m in m_base) m.Convert(m_baseunit, null, false);
            foreach (MrkSet m in m_sets) if(m.BestUnits != bestunit ) m.AlignToBase(m_base, true, false);
            m_newbase = MrkSet.CollectSet(m_sets);
            m_log.WriteLine("Best base units: {0} mcm", bestunit);
        }

        /// <summary>
        /// Repeats until no unaligned set reaches 3 pairs. At most half the candidates, rounded up,
        /// join the base in descending pair order, and only while each has at least (best+4)/2
        /// pairs; the rest are unaligned to retry against the larger base. Example: pairs 20, 12,
        /// 9, 5 allow 2 files with a limit of 12. The best candidate always passes because p ≥
        /// (p+4)/2 for p ≥ 3, so the loop ends.
        /// </summary>
        void AppendBase() {
            for (;;) {
                List<MrkSet> append = new List<MrkSet>();
                foreach (MrkSet m in m_sets) {
                    if (m.PreAligned) continue;
                    m.AlignToBase(m_newbase, true, false);
                    if (m.LastNPairs >= 3) append.Add(m);
                }
                if (append.Count == 0) return;
                append.Sort((x, y) => y.LastNPairs.CompareTo(x.LastNPairs));
                int addfilesn = (append.Count + 1) / 2;
                int addlim = append[0].LastNPairs;
                addlim = (addlim + 4) / 2;
                int i = 0;
                for (; i < addfilesn; i++) {
                    if (append[i].LastNPairs < addlim) break;
                    append[i].AddAlignedBase(m_newbase);
                }
                for (; i < append.Count; i++) append[i].Unalign();
            }
        }

        /// <summary>
        /// Saves the merged markers in base units, then writes a CSV with one row per merged
        /// marker, a form feed, and one row per set.
        /// </summary>
        void SaveNewBase() {
            MarkerIO.Save(m_newbase, m_outname, m_baseunit, null);
            int nm = m_newbase.Count;
            int nf = m_sets.Count;
            double[,] dist = new double[nm, nf];
            int[] npairs = new int[nf];
            double[] sqsum = new double[nf];
            int[] npnb = new int[nf];
            double[] sqnb = new double[nf];
            // -1 marks marker and set pairs with no distance; they are written as empty cells.
            for (int i = 0; i < nm; i++) for (int j = 0; j < nf; j++) dist[i, j] = -1;
            for (int i = 0; i < nf; i++) {
                int nmr = m_sets[i].Mrks.Count;
                int[] baseidx = m_sets[i].baseidx;
                if (baseidx == null) continue;
                for (int j = 0; j < nmr; j++) {
                    int bi = baseidx[j];
                    if (bi < 0) continue;
                    MarkerAA m = m_sets[i].Mrks[j];
                    MarkerAA mb = m_newbase[bi];
                    // Only merged markers with Counter above 1 enter the per-set statistics.
                    if (mb.Counter <= 1) continue;
                    double d = m.Dist3D(mb);
                    dist[bi, i] = d;
                    npairs[i]++;
                    sqsum[i] += d * d;
                    // Against the external base, each marker's distance to its closest base marker
                    // counts only when it is below RLim.
                    if (m_base != null) {
                        MarkerAA.GetClosest(m_base, m.Point3D, out d);
                        if (d >= MrkSet.RLim) continue;
                        npnb[i]++;
                        sqnb[i] += d * d;
                    }
                }
            }
            string outname = System.IO.Path.ChangeExtension(m_outname, "csv");
            string sb = "";
            if (m_base != null) sb = ",XBase,YBase,ZBase,ErrBase";
            string hdr = "Name,X,Y,Z" + sb + ",Err,NMrk,NormErr";
            foreach (MrkSet m in m_sets) hdr += "," + m.GetShortName();
            StreamWriter sw = new StreamWriter(outname);
            sw.WriteLine(hdr);
            for (int i = 0; i < nm; i++) {
                MarkerAA m = m_newbase[i];
                sb = "";
                if (m_base != null) {
                    // Four empty cells keep the columns aligned when no external marker lies
                    // within RLim.
                    sb = ",,,,";
                    double d;
                    MarkerAA mb = MarkerAA.GetClosest(m_base, m.Point3D, out d);
                    if (d < MrkSet.RLim) sb = string.Format(",{0:F0},{1:F0},{2:F0},{3:F0}",
                            mb.Point3D.X, mb.Point3D.Y, mb.Point3D.Z, d);
                }
                double err = (m.Counter == 0) ? 0 : Math.Sqrt(m.SQDiff / m.Counter);
                // Err is the RMS from SQDiff and Counter. The factor 360·60·60/(2π) turns radians
                // into arcseconds for the normal error.
                double normerr = (m.NormCounter == 0) ? 0 : Math.Sqrt(m.SQNorm / m.NormCounter) * 60 * 360 * 60 / (2 * Math.PI);
                string s = string.Format("{0},{1:F0},{2:F0},{3:F0}{4},{5:F0},{6},{7}",
                                m.Name, m.Point3D.X, m.Point3D.Y, m.Point3D.Z, sb, err, m.Counter, InvDouble.toString(normerr, "F2"));
                for (int j = 0; j < nf; j++) if (dist[i, j] < 0) s += ',';
                else s += string.Format(",{0:F0}", dist[i, j]);
                sw.WriteLine(s);
            }
            // A form feed separates the marker table from the per-set table, whose errors are RMS
            // values of the distances gathered above.
            sw.Write("\x0C");
            hdr = "Name,NMrk,Err";
            if (m_base != null) hdr += ",NBaseMrk,BaseErr";
            sw.WriteLine(hdr);
            for (int i = 0; i < nf; i++) {
                double err = (npairs[i] == 0) ? 0 : Math.Sqrt(sqsum[i] / npairs[i]);
                string s = string.Format("{0},{1},{2:F0}", m_sets[i].GetShortName(), npairs[i], err);
                if (m_base != null) {
                    err = (npnb[i] == 0) ? 0 : Math.Sqrt(sqnb[i] / npnb[i]);
                    s += string.Format(",{0},{1:F0}", npnb[i], err);
                }
                sw.WriteLine(s);
            }
            sw.Close();
        }
    }
}
