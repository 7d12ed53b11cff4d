/*
 * Aligns several marker files into one common frame and builds a merged marker base from them,
 * optionally tied to an external base file. Each MrkSet holds one file's markers plus the
 * cumulative transform applied to them; that transform is loaded from and saved back to a .tra
 * file beside the marker file. Run parses the arguments, then Process drives the steps in a fixed
 * order: collect pre-aligned sets into a new base, fit it to the external base if there is one,
 * grow it by appending the other sets, refine every aligned set over ten rounds, then save
 * transforms, the merged base and a CSV report. Sets and base markers are moved in place, so each
 * step works on the coordinates left by the step before.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using norlania.lib.math.geom;
using norlania.lib.math;
using norlania.lib.math.io;
using melvania.processing.markers.io;
using norlania.lib.log;
using System.Drawing.Imaging;
using System.Linq;
using melvania.lib.Interfaces;
using System.Xml.Serialization;

namespace melvania.processing.markers.align
{
    /// <summary>
    /// One marker file together with the cumulative transform that moved its markers; a non-null
    /// Trans is what makes the set count as aligned everywhere else.
    /// </summary>
    class MrkSet
    {
        internal string Name; 
        internal List<MarkerAA> Mrks;
        /// <summary>
        /// Product of every transform applied through ApplyTrans; null means the markers are still
        /// in file coordinates.
        /// </summary>
        internal Matr Trans; 
        /// <summary>
        /// BestUnits and LastNPairs hold the outcome of the last AlignToBase; callers treat
        /// LastNPairs below 3 as a failed alignment.
        /// </summary>
        internal int BestUnits, LastNPairs;
        internal double LastSDErr;
        /// <summary>
        /// For each marker, the index of its matching base marker, or -1; filled by AddAlignedBase
        /// and read by coordinate alignment and by the CSV report.
        /// </summary>
        internal int[] baseidx;
        private TextWriter m_log;
        /// <summary>
        /// A distance below RLim counts as a match in the nearest-neighbour searches; RLim is also
        /// passed to the pattern searches.
        /// </summary>
        static internal int RLim = 50000;
        /// <summary>
        /// Floor for the rejection level in GetCorrByCoord, so a very small median cannot push the
        /// level down to near zero.
        /// </summary>
        static internal int RMin = 1000;
        /// <summary>
        /// Multiplier applied to the median pair-distance difference to set the rejection level.
        /// </summary>
        static internal double MedCf = 2;
        internal bool PreAligned {get { return Trans != null; }}

        internal MrkSet(string fn, TextWriter _log)
        {
            m_log = _log;
            Name = fn; 
            bool str_xyz;
            Mrks = MarkerIO.ReadMarkerFile(fn, null, 1, out str_xyz);
            // try to pre-align set
            string dp = Path.ChangeExtension(fn, "tra");
            if (File.Exists(dp))
            {
                // A failed load leaves the set unaligned instead of aborting the run.
                try
                {
                    Matr m = Matr.LoadMatr(dp);
                    if (m != null) this.ApplyTrans(m);
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds a fresh base from the pre-aligned sets in list order; each set is matched against
        /// the markers added by the sets before it, so order affects which markers merge. Sets
        /// without a transform add nothing, and the result is empty when no set is aligned.
        /// </summary>
        internal static List<MarkerAA> CollectSet(List<MrkSet> sets)
        {
            List<MarkerAA> newset = new List<MarkerAA>();
            foreach (MrkSet ds in sets)
            {
                if (ds.PreAligned)
                    ds.AddAlignedBase(newset);
            }
            return newset;
        }
        /// <summary>
        /// Merges this set into the base: markers matched by GetCorrByCoord update their base
        /// marker, the others are appended under a new '$' name, and baseidx ends up pointing every
        /// marker at a base entry.
        /// </summary>
        internal void AddAlignedBase(List<MarkerAA> _base)
        {
            m_log.WriteLine("Add aligned set: {0}", this.Name);
            int i;

            // New names continue numbering from the value GetMaxNum gives for the base as passed
            // in.
            int counter = MarkerAA.GetMaxNum(_base);

            // Matching runs once against the base as it was on entry, so markers appended in the
            // loop below are never matched by later markers of the same set.
            baseidx = MrkSet.GetCorrByCoord(_base, this.Mrks,
                    MrkSet.RLim, MrkSet.RMin, MrkSet.MedCf);

            // New entries go at the end of the base, so counting up from the old count gives each
            // entry its list index; with a base of 20, the first unmatched marker gets index 20.
            int baseCount = _base.Count; 
            for( i = 0; i < this.Mrks.Count; i++)
            {
                MarkerAA mrk = this.Mrks[i];
                if (baseidx[i] < 0)
                {
                    baseidx[i] = baseCount++;
                    MarkerAA mrk2 = new MarkerAA(mrk, "$" + (++counter));
                    _base.Add(mrk2);
                }
                else
                {
                    MarkerAA bmrk = _base[baseidx[i]];
                    bmrk.UpdateMarker(mrk.Point3D, mrk.Norm);
                }
            }
        }
        /// <summary>
        /// Pairs each marker with its nearest base marker, then drops the pairs whose distances to
        /// the other matched markers disagree with the base. The result has one entry per marker: a
        /// base index or -1.
        /// </summary>
        public static int[] GetCorrByCoord(List<MarkerAA> _base, List<MarkerAA> _mrks,
            double _RMax, double _RMin, double _cf)
        {
            int nmrks = _mrks.Count;

            int[] idx = new int[nmrks];
            int k;
            for (k = 0; k < nmrks; k++)
            {
                MarkerAA m = _mrks[k];
                double R;
                int imin;
                MarkerAA.GetClosest(_base, m.Point3D, out R, out imin);
                // Any marker whose nearest base marker is RLim or farther away gets -1.
                if (R < MrkSet.RLim) idx[k] = imin;
                else idx[k] = -1;
            }
            // test other pairs differences
            List<double> stat = new List<double>();
            List<double>[] xstat = new List<double>[nmrks];
            for (int i = 1; i < nmrks; i++)
            {
                if (idx[i] < 0) continue;
                for (int j = 0; j < i; j++)
                {
                    if (idx[j] < 0) continue;
                    double dist1 = _mrks[i].Dist3D(_mrks[j]);
                    double dist2 = _base[idx[i]].Dist3D(_base[idx[j]]);
                    double diff = Math.Abs(dist1 - dist2);
                    stat.Add(diff);
                    if (xstat[i] ==null) xstat[i] = new List<double>();
                    xstat[i].Add(diff);
                    if (xstat[j] == null) xstat[j] = new List<double>();
                    xstat[j].Add(diff);
                }
            }
            // With fewer than three differences, which means fewer than three matched markers, the
            // check is skipped and the nearest-neighbour result stands.
            if (stat.Count < 3) return idx;
            // Example: an overall median of 800 and _cf 2 give 1600, which is above _RMin 1000, so
            // any marker whose own median difference exceeds 1600 is dropped. All medians come
            // from the same pass, so a bad marker also raises the medians of its partners.
            double level = Math.Max(GetMed(stat) * _cf, _RMin);
            for (int i = 0; i < nmrks; i++)
            {
                if (xstat[i] != null)
                {
                    double med = GetMed(xstat[i]);
                    if (med > level) idx[i] = -1;
                }
            }
            return idx;
        }

        /// <summary>
        /// Median found by sorting the list in place, so the caller's list comes back sorted. Null
        /// or empty gives 0; an even count averages the two middle values, so 1, 3, 5, 7 gives 4.
        /// </summary>
        private static double GetMed(List<double> stat)
        {
            if (stat == null || stat.Count == 0) return 0.0;
            int n = stat.Count, n2;
            stat.Sort();
            n2 = n / 2;
            if (n % 2 == 0)
                return (stat[n2 - 1] + stat[n2]) / 2;
            return stat[n2];

        }
        //--------------
        internal void Unalign()
        {
            // Applying the inverse of the accumulated transform returns the markers to file
            // coordinates; clearing Trans afterwards makes the set count as unaligned, so
            // AppendBase can try it again.
            m_log.WriteLine("Unalign set: {0}", this.Name);
            if (this.Trans != null)
            {
                Matr tr = this.Trans.Inverse();
                ApplyTrans(tr);
            }
            this.Trans = null;
            this.LastNPairs = 0;
        }

        /// <summary>
        /// Finds and applies a transform that takes this set onto the base. Without _usecoord the
        /// correspondences come from a pattern search; with it they come from baseidx, which must
        /// have been filled against this same base by AddAlignedBase. With fewer than three pairs
        /// nothing is applied and the pair count and units are zeroed, so callers see the attempt
        /// as failed.
        /// </summary>
        internal void AlignToBase(List<MarkerAA> _base, bool _setunits, bool _usecoord)
        {
            this.BestUnits = 0;
            this.LastNPairs = 0;
            Matr tr = null;
            if (!_usecoord)
            {
                Constell3DReport report;
                MarkerAA[,] corr;
                // _setunits is passed through to the search, and BestUnits records the unit the
                // search reports.
                tr = Constellations3D.FindBestTrans(_base, this.Mrks,
                    MrkSet.RLim, 0, true, _setunits, out report, out corr, false, false);
                if (tr != null)
                {
                    this.LastNPairs = report.NPairs;
                    this.LastSDErr = report.SDErr3D;
                    this.BestUnits = (int)report.Units;
                }
            }
            else
            {
                List<VD3> _base3d = new List<VD3>(), mrks3d = new List<VD3>();
                // Only markers that have a base partner are used; the fit below runs only with at
                // least three pairs.
                for (int k = 0; k < this.Mrks.Count; k++)
                {
                    if (this.baseidx[k] >= 0)
                    {
                        _base3d.Add(_base[this.baseidx[k]].Point3D);
                        mrks3d.Add(this.Mrks[k].Point3D);
                        this.LastNPairs++;
                    }
                }
                if (this.LastNPairs >= 3)
                    tr = MarkersAlign.DoAlign(_base3d.ToArray(), mrks3d.ToArray(),
                        true, out this.LastSDErr);
            }
            // Logged before the failure reset below, so the log shows the raw pair count.
            m_log.WriteLine("Align set {2}: NPairs={0}, SDErr={1:F2} mcm",
                this.LastNPairs, this.LastSDErr, this.Name);
            if (tr != null && this.LastNPairs >= 3)
            {
                this.ApplyTrans(tr);
            }
            else
            {
                tr = null; this.BestUnits = 0; this.LastNPairs = 0;
            }
        }
        /// <summary>
        /// Moves every marker with the matrix and folds the matrix into Trans, so Unalign and
        /// SaveTraFile work with the total of all transforms applied since loading. A null matrix
        /// is ignored.
        /// </summary>
        internal void ApplyTrans(Matr trans)
        {
            if (trans == null) return;
            double[,] m = trans.ToDouble();
            foreach (MarkerAA _mrk in Mrks)
                _mrk.Convert(1, m, true);
            if (this.Trans == null)
                this.Trans = trans;
            else
                this.Trans *= trans;
        }
        /// <summary>
        /// Writes the accumulated transform next to the marker file, where the constructor picks it
        /// up on the next run; an unaligned set writes nothing and leaves any older file in place.
        /// </summary>
        internal void SaveTraFile()
        {
            if (Trans == null) return;
            string fn = Path.ChangeExtension(Name, "tra");
            using (StreamWriter wrTra = new StreamWriter(fn))
                Trans.Save(wrTra,1.0f);
        }
        /// <summary>
        /// File name without folder and extension, with a trailing '_ex' removed, so scan1_ex.mrk
        /// gives scan1; it is used as the CSV column name.
        /// </summary>
        internal string GetShortName()
        {
            string name = Path.GetFileNameWithoutExtension(Name);
            if (name.EndsWith("_ex")) name = name.Substring(0, name.Length - 3);
            return name;
        }
    }

    /// <summary>
    /// new code to align mrks
    /// </summary>
    public class MarkersAlignHelper
    {
        /// <summary>
        /// Sets with at least three markers, in input order; every alignment step moves their
        /// markers in place.
        /// </summary>
        List<MrkSet> m_sets;
        /// <summary>
        /// External base markers, or null when none was given or when it could not be matched; null
        /// turns off the base steps and the CSV base columns.
        /// </summary>
        List<MarkerAA> m_base;
        /// <summary>
        /// Unit of the external base; 0 means not yet known and lets the pattern search choose one.
        /// </summary>
        int m_baseunit;
        string m_basename;
        bool m_changemrks;
        /// <summary>
        /// Merged base being built; the indexes in each set's baseidx refer to this list.
        /// </summary>
        List<MarkerAA> m_newbase;
        string m_outname;
        TextWriter m_log;
        #region Program entrance
        
        public static bool Run(string[] args)
        {
            string xbase = null, xbaseunits = null, outname = null;
            bool chmrks = false;
            List<string> files = new List<string>();
            foreach (string s in args)
            {
                if (s.StartsWith("-base:"))
                {
                    int i = s.IndexOf("::");
                    if (i < 0)
                            xbase = s.Substring(6);
                    else
                    {
                        xbase = s.Substring(6, i - 6);
                        string[] ss = s.Substring(i + 2).Split(':');
                        xbaseunits = ss[0];
                        // Split always returns at least one element, so any '::' suffix sets
                        // chmrks.
                        if (ss.Length > 0) chmrks = true;
                    }
                }
                else if (s.StartsWith("-output:"))
                        outname = s.Substring(8);
                else if (s[0] == '@') AddFileList(s.Substring(1), files);
                else files.AddRange(IO.FindFiles(s));
            }
            // The log goes into the folder of the first file, so at least one file must be found;
            // with none, files[0] throws before the try block.
            StreamWriter wrLog = OpenLog(files[0]);
            string ss2 = "";
            for (int i = 0; i < args.Length; i++)
                ss2 += args[i] + " ";
            wrLog.WriteLine("MarkersAlign2 args: {0}", ss2);
            bool bres;
            try
            {
                bres = new MarkersAlignHelper(files, xbase, xbaseunits, chmrks,
                    outname, wrLog).Process();
            }
            catch (Exception ex)
            {
                wrLog.WriteLine("Exception in MarkersAlign2 {0}", ex);
                bres = false;
            }
            return bres;
        }
        #endregion
        /// <summary>
        /// Adds one file per line. A line with no folder part is taken relative to the list file's
        /// folder, and other lines are kept as written. An empty line becomes the folder path
        /// itself, which the File.Exists filter drops later.
        /// </summary>
        static void AddFileList(string fname,List<string> files)
        {
            fname = Path.GetFullPath(fname);
            string loc = Path.GetDirectoryName(fname);
            StreamReader rd = new StreamReader(fname);
            for (; ; )
            {
                string s = rd.ReadLine();
                if (s == null) break;
                if (s.Length == Path.GetFileName(s).Length)
                    s = Path.Combine(loc, s);
                files.Add(s);
            }
            rd.Close();
        }
        public MarkersAlignHelper(List<string> files, string xbase, string xbaseUnits,bool chmrks,
            string outname, TextWriter _log)
        {
            m_log = _log;
            // Names of files that do not exist are dropped before any loading.
            files = files.FindAll(delegate(string x) { return File.Exists(x); });
            m_sets = files.ConvertAll<MrkSet>(delegate(string x)
                { return new MrkSet(x,m_log); });
            // Empty sets and those with fewer than three markers cannot define a transform, so they are dropped.
            m_sets = m_sets.FindAll(delegate(MrkSet x) { return x.Mrks != null && x.Mrks.Count >= 3; });
            m_outname = outname;
            if ( xbase != null)
            {
                this.m_basename = xbase;
                int xt = 0;
                if (xbaseUnits != null)
                    xt = DistUnits.GetUnit(xbaseUnits, 0);
                bool str_xyz;
                this.m_base = MarkerIO.ReadMarkerFile(xbase, null, xt, out str_xyz);
                // Explicit units take priority; otherwise the unit is 1 if the reader set str_xyz,
                // and 0 if not, which leaves the units to be chosen during alignment.
                this.m_baseunit = (xt == 0 ? (str_xyz ? 1 : 0) : xt);
                this.m_changemrks = chmrks;
            }
        }
        // logging & errors reports
        static StreamWriter OpenLog(string _fn)
        {
            string fn = Path.GetDirectoryName(Path.GetFullPath(_fn));
            fn = Path.Combine(fn, "$$align.log");
            StreamWriter wrLog = new StreamWriter( new EncryptedStream(fn, false));
            return wrLog;
        }
        void CloseLog()
        {
            if (m_log != null ) m_log.Close();
            m_log = null;
        }
        /// <summary>
        /// Returns false only when there is no usable set; after a normal run the log is closed.
        /// </summary>
        public bool Process()
        {
            if (this.m_sets.Count == 0)
            {
                m_log.WriteLine("No Files with Markers");
                return false;
            }
            m_log.WriteLine("Align Markers: {0:G}", DateTime.Now);
            if (m_base == null) m_log.WriteLine("No Base");
            else m_log.WriteLine("Base={0}, Units={1} mcm", m_basename, m_baseunit);
            if (m_outname != null)
                m_log.WriteLine("OutName={0}", m_outname);
            m_log.WriteLine("Files:");
            foreach (MrkSet m in m_sets)
                m_log.WriteLine(m.Name);
            m_log.WriteLine("========");
            
            // create new base
            m_newbase = MrkSet.CollectSet(m_sets);
            // With an external base but no pre-aligned set, every set is aligned straight to the
            // base to choose units; this may leave m_base null when nothing matches.
            if (m_base != null && m_newbase.Count == 0)
                SelectBaseUnits();

            // Moves the new base and all aligned sets into the frame of the external base; if no
            // match is found, the external base is dropped.
            if (m_base != null) AlignNewBaseToBase(false);

            // Without an external base, the largest set seeds the new base.
            if (m_base == null) SetBestFileAsNewBase();
            AppendBase();
            // Ten refinement rounds. The base is rebuilt from scratch in each round, so external
            // markers appended earlier are left out until the final fit, and each aligned set is
            // refitted through its fresh baseidx correspondences.
            for (int i = 0; i < 10; i++)
            {
                m_newbase = MrkSet.CollectSet(m_sets);
                foreach (MrkSet m in m_sets)
                    if (m.PreAligned)
                        m.AlignToBase(m_newbase, true,true);
            }
            // Final fit to the external base; external markers without a partner are appended
            // after the set-derived entries, so existing baseidx values stay valid for the report.
            if (m_base != null) AlignNewBaseToBase(true);
            foreach (MrkSet m in m_sets)
                m.SaveTraFile();
            // save new base; without -output there is no new base file (and no csv report)
            if (m_outname != null)
                SaveNewBase();

            m_log.WriteLine("Align Markers - ready: {0:G}, {1} markers found",
                    DateTime.Now, this.m_newbase.Count);
            CloseLog();
            return true;
        }
        /// <summary>
        /// Keeps whichever is larger, the current new base or a set's marker list, with ties
        /// keeping the earlier one, then builds markers named $1, $2 and so on from it. The chosen
        /// set stays unaligned, so AppendBase aligns it against the markers built from its own.
        /// </summary>
        void SetBestFileAsNewBase()
        {
            foreach (MrkSet ms in m_sets)
            {
                if (ms.Mrks != null)
                {
                    if (ms.Mrks.Count > m_newbase.Count)
                        m_newbase = ms.Mrks;
                }
                else
                    m_log.WriteLine("***** null mrks in SetBestFileAsNewBase, fn {0}", ms.Name);
            }
            int np = 0;
            m_newbase = m_newbase.ConvertAll(delegate(MarkerAA x)
                { return new MarkerAA(x, "$" + (++np)); });
        }
        /// <summary>
        /// Pattern-matches the new base against the external base and applies the resulting
        /// transform both to the new base and to every aligned set, keeping the two in step. If no
        /// transform is found, m_base becomes null and later steps run without it.
        /// </summary>
        void AlignNewBaseToBase(bool _expand)
        {
            Constell3DReport report;
            MarkerAA[,] corr;
            Matr m = Constellations3D.FindBestTrans(m_base, m_newbase,
                MrkSet.RLim, 0.0, true, this.m_baseunit != 0, out report, out corr, false, false);
            if (m == null) // no coincidences
            {
                m_base = null;
                return;
            }
            // set selected/report units for base
            if (m_baseunit == 0)
            {
                m_baseunit = (int)report.Units;
                foreach (MarkerAA mm in m_base)
                    mm.Convert(m_baseunit, null,false);
            }

            // transform sets with trans
            foreach (MrkSet ms in m_sets)
                if (ms.PreAligned)
                    ms.ApplyTrans(m);
            double[,] mt = m.ToDouble();
            foreach (MarkerAA mm in m_newbase)
                mm.Convert(1, mt, true);

            // increase coincidences counter
            {
                // Matched new-base markers take the name of their external partner; external
                // markers without a partner are added to the new base, so it covers both.
                bool[] corrinbase = new bool[m_base.Count];
                for (int i = 0; i < corr.GetLength(0); i++)
                {
                    corr[i, 1].Name = corr[i, 0].Name;
                    int j = m_base.FindIndex(delegate(MarkerAA x)
                        { return x.Name == corr[i, 0].Name; });
                    corrinbase[j] = true;
                }
                // add new
                for (int i = 0; i < m_base.Count; i++)
                    if (!corrinbase[i])
                        m_newbase.Add(m_base[i]);
            };
        }

        /// <summary>
        /// Chooses the units of the external base by aligning every set directly to it with free
        /// units and picking the unit that gathers the most pairs.
        /// </summary>
        void SelectBaseUnits()
        {
            Dictionary<int, int> dct = new Dictionary<int,int>();
            int npmax = 0, umax=0;
            foreach (MrkSet ms in m_sets)
            {
                ms.AlignToBase(m_base, false,false);
                int u = ms.BestUnits;
                int nm = ms.LastNPairs;
                // Pair counts add up per unit only when a set has three or more pairs. Otherwise
                // the count is added only when the unit key is new.
                if (nm >= 3 && dct.ContainsKey(u))
                {
                    nm += dct[u];
                    dct[u] = nm;
                }
                else if (!dct.ContainsKey(u)) dct.Add(u, nm);
                // Example: sets with (unit 5, 8 pairs), (unit 5, 6 pairs) and (unit 10, 2 pairs)
                // give 8 and then 14 for unit 5 and 2 for unit 10, so unit 5 wins. A failed
                // alignment reports unit 0 with 0 pairs and cannot win.
                if (nm > npmax)
                {
                    npmax = nm;
                    umax = u;
                }
            }
            // No set matched under any unit, so the external base is abandoned.
            if (umax == 0)
            {
                m_base = null;
                return;
            }
            m_baseunit = umax; 
            foreach (MarkerAA m in m_base)
                m.Convert(m_baseunit, null, false);
            // Sets already aligned with the winning unit keep their fit; the others are realigned
            // with _setunits on, and all aligned sets then form the new base.
            foreach (MrkSet ms in m_sets)
                if (ms.BestUnits != umax) 
                    ms.AlignToBase(m_base, true,false);
            m_newbase = MrkSet.CollectSet(m_sets);
            m_log.WriteLine("Best base units: {0} mcm", umax);
        }
        /// <summary>
        /// append not-prealigned sets to base
        /// </summary>
        void AppendBase()
        {
            // align base  to cts
            for (; ; )
            {
                // make list of new aligns
                List<MrkSet> msets = new List<MrkSet>();
                // Each round tries every unaligned set against the current base; only attempts
                // with at least three pairs become candidates, and failed attempts apply no
                // transform.
                foreach (MrkSet ms in m_sets)
                {
                    if (ms.PreAligned) continue;
                    ms.AlignToBase(m_newbase, true, false);
                    if (ms.LastNPairs >= 3)
                        msets.Add(ms);
                }

                // The loop ends when no remaining set matches; sets that never match stay
                // unaligned and get no .tra file.
                if (msets.Count == 0) break;
                // sort adds - maximal lastnpairs first
                msets.Sort(delegate(MrkSet x, MrkSet y)
                    { return y.LastNPairs.CompareTo(x.LastNPairs); });
                // add best sets; other unalign
                int nadd = (msets.Count + 1) / 2;
                // At most half of the candidates, rounded up, are merged per round, and only those
                // with at least (best + 4) / 2 pairs. Pairs 12, 9 and 5 give nadd 2 and a limit of
                // 8, so 12 and 9 are merged and 5 is unaligned to retry against the larger base.
                // The best candidate always meets the limit (3 pairs give a limit of 3), so each
                // round merges at least one set and the loop ends.
                int nown = msets[0].LastNPairs;
                nown = (nown + 4) / 2; // min number of pairs
                int i = 0;
                for (; i < nadd && msets[i].LastNPairs >= nown; i++)
                    msets[i].AddAlignedBase(m_newbase);
                for (; i < msets.Count; i++)
                    msets[i].Unalign();
            }
        }
        /// <summary>
        /// Saves the merged base with the base units and, beside it, a CSV report of how far each
        /// set's markers lie from their merged positions.
        /// </summary>
        void SaveNewBase()
        {
            MarkerIO.Save(m_newbase, m_outname, m_baseunit, null);
            // write 'CSV' for corselations
            int nb = m_newbase.Count, ns = m_sets.Count;
            double[,] corrs = new double[nb, ns];
            int[] n_in = new int[ns];
            double[] sd_in = new double[ns];
            int[] n_in2 = new int[ns];
            double[] sd_in2 = new double[ns];

            // -1 marks an empty cell, since distances are never negative.
            for (int ib = 0; ib < nb; ib++)
                for (int iset = 0; iset < ns; iset++)
                    corrs[ib, iset] = -1.0;
            for (int iset = 0; iset < ns; iset++)
            {
                int nmrks = m_sets[iset].Mrks.Count;
                int[] idx = m_sets[iset].baseidx;
                // Sets never merged into the base have no index array and get empty columns.
                if (idx == null) continue;
                for (int imrk = 0; imrk < nmrks; imrk++)
                {
                    int ib = idx[imrk];
                    if (ib < 0) continue;
                    MarkerAA m = m_sets[iset].Mrks[imrk]; 
                    MarkerAA mb = m_newbase[ib];
                    if (mb.Counter <= 1) continue; // exclude computed & diff errors
                    // Distances and their squares feed the per-set RMS values; distances 3 and 4
                    // give sqrt(25 / 2), which is written as 4.
                    double dist = m.Dist3D(mb);
                    corrs[ib, iset] = dist; // set dist
                    n_in[iset]++;
                    sd_in[iset] += dist * dist;
                    // check limbase
                    if (this.m_base != null)
                    {
                        // Second statistic: the distance from the set marker to the nearest
                        // external base marker, counted only when it is within RLim.
                        MarkerAA.GetClosest(m_base, m.Point3D, out dist);
                        if (dist < MrkSet.RLim)
                        {
                            n_in2[iset]++;
                            sd_in2[iset] += dist * dist;
                        }
                    }
                }
            }
            // Create File
            string fn = Path.ChangeExtension(this.m_outname, "csv");
            string ss2 = "";
            if (this.m_base != null)
                ss2 = ",XBase,YBase,ZBase,ErrBase";
            // Header: name and position, then four external base columns when a base exists, then
            // error, count, normal error and one column per set.
            string xs = "Name,X,Y,Z" + ss2 + ",Err,NMrk,NormErr";
            foreach( MrkSet ms in m_sets)
             xs += "," + ms.GetShortName();
            StreamWriter wr = new StreamWriter(fn);
            wr.WriteLine(xs);
            for (int i = 0; i < nb; i++)
            {
                MarkerAA m = m_newbase[i];
                ss2 = "";
                if (this.m_base != null)
                {
                    // Four empty fields keep the columns aligned when no external marker lies
                    // within RLim.
                    ss2 = ",,,,";
                    double d;
                    MarkerAA mb = MarkerAA.GetClosest(m_base, m.Point3D, out d);
                    if (d < MrkSet.RLim)
                    ss2 = string.Format(",{0:F0},{1:F0},{2:F0},{3:F0}",
                            mb.Point3D.X, mb.Point3D.Y, mb.Point3D.Z, d);
                }
                // RMS of the accumulated squared differences over Counter; zero when nothing was
                // accumulated.
                double diff = m.Counter == 0 ? 0 : Math.Sqrt(m.SQDiff / m.Counter);
                // The normal error is converted from radians to arc seconds, since a full turn of
                // 2π is 1296000 arc seconds.
                double normerr = m.NormCounter == 0 ? 0 :
                    Math.Sqrt(m.SQNorm / m.NormCounter) * 1296000.0 / (2 * Math.PI);
                
                xs = String.Format("{0},{1:F0},{2:F0},{3:F0}{4},{5:F0},{6},{7}",
                    m.Name, m.Point3D.X, m.Point3D.Y, m.Point3D.Z,
                    ss2, diff, m.Counter, InvDouble.toString(normerr,"F2"));
                for (int j = 0; j < ns; j++)
                {
                    if (corrs[i, j] < 0) xs += ",";
                    else xs += String.Format(",{0:F0}", corrs[i, j]);
                }
                wr.WriteLine(xs);
            }
            // A form feed separates the marker table from the per-set summary table.
            wr.Write("\x000C");
            xs = "Name,NMrk,Err";
            if (this.m_base != null)
                xs += ",NBaseMrk,BaseErr";
            wr.WriteLine(xs);
            for (int i = 0; i < ns; i++)
            {
                // Per-set RMS distance to the merged markers and, when there is an external base,
                // to the nearest base markers.
                double diff = n_in[i] == 0 ? 0 : Math.Sqrt(sd_in[i] / n_in[i]);
                xs = String.Format("{0},{1},{2:F0}", this.m_sets[i].GetShortName(), n_in[i], diff);
                if (this.m_base != null)
                {
                    diff = n_in2[i] == 0 ? 0 : Math.Sqrt(sd_in2[i] / n_in2[i]);
                    xs += String.Format(",{0},{1:F0}", n_in2[i], diff);
                }
                wr.WriteLine(xs);
            }
            wr.Close();
        }
    }
}
