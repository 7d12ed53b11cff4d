/*
 * Aligns several 3D marker files into one common coordinate frame and builds a combined marker
 * base from them, optionally tied to a reference base file given with -base. Main collects the
 * input files and opens the log, the constructor loads each file as an MrkSet (applying any stored
 * .tra transform), and Process runs the stages in a fixed order: fit the units to the reference,
 * align the collected base to it, grow the base set by set, refine it over ten passes, and align
 * it to the reference again. MrkSet holds one file's markers in their current transformed
 * coordinates, together with the accumulated transform and the index of each marker in the shared
 * base list. Sets and the base list are changed in place as the stages go, so each stage relies on
 * the coordinates the one before left behind. At the end each aligned set writes its .tra file,
 * and with -output the new base is saved along with a CSV error report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using melvania.lib.Gen;
using norlania.lib.math.io;
using norlania.lib.math.geom;
using melvania.processing.markers.io;
using melvania.processing.markers.align;

namespace nsMarkersAlign2 {
    /// <summary>
    /// Drives one alignment run, keeping the marker sets, the optional reference base and the
    /// combined base that the stages build.
    /// </summary>
    class MarkersAlign2 {
        /// <summary>
        /// Only sets with at least 3 markers are kept, because alignment elsewhere needs at least 3
        /// matched pairs.
        /// </summary>
        List<MrkSet> m_sets;
        /// <summary>
        /// Set back to null when no units or no transformation to the reference can be found, after
        /// which the run goes on as if no base had been given.
        /// </summary>
        List<MarkerAA> m_base;                              // if base specified
        /// <summary>
        /// A value of 0 means the units are not known yet; SelectBaseUnits or the report from
        /// AlignNewBaseToBase fills it in later.
        /// </summary>
        int m_baseunit;                                     // if base specified
        string m_basename;
        bool m_changemrks;
        /// <summary>
        /// Rebuilt several times by MrkSet.CollectSet; the final list is what SaveNewBase writes.
        /// </summary>
        List<MarkerAA> m_newbase;                           // new markers in base
        string m_outname;
        TextWriter m_log;
        
        static void Main(string[] args) {
            string xbase = null;
            string xbaseUnits = null;
            string output = null;
            bool chmrks = false;

            List<string> files = new List<string>();
            foreach (string arg in args) {
                if (arg.StartsWith("-base:")) {
                    // For "-base:ref.mrk::5", i is the index of "::", so xbase becomes "ref.mrk"
                    // (after the 6-character "-base:" prefix) and xbaseUnits becomes "5".
                    int i = arg.IndexOf("::");
                    if (i < 0)
                        xbase = arg.Substring(6);
                    else {
                        xbase = arg.Substring(6, i - 6);
                        string[] parms = arg.Substring(i + 2).Split(':');
                        xbaseUnits = parms[0];
                        if (parms.Length > 0) chmrks = true;
                    }
                    continue;
                }
                if (arg.StartsWith("-output:")) {
                    output = arg.Substring(8);
                    continue;
                }
                if (arg[0] == '@') {
                    AddFileList(arg.Substring(1), files);
                    continue;
                }
                files.AddRange(IO.FindFiles(arg));
            }

            // The log is placed in the first file's directory, so at least one input file must be
            // found; this runs before the try block.
            StreamWriter wlog = OpenLog(files[0]);
            // Joins the raw arguments, each followed by a space, so the log records the command
            // line.
            string arg2 = "";
            for (int ii = 0; ii < args.Length; ii++) {
                arg2 = arg2 + args[ii] + " ";
            }
            LogWin.Default.LogEx.WriteLine("MarkersAlign2 args: {0}", arg2);
            // Any exception from loading or processing is written to the log, and the log is then
            // flushed and closed on both paths.
            try {
                MarkersAlign2 MA2 = new MarkersAlign2(files, xbase, xbaseUnits, chmrks, output);
                MA2.Process(wlog);
            } catch (Exception e) {
                LogWin.Default.LogEx.WriteLine("Exception in MarkersAlign2 {0}", (object)e);
            }
            LogWin.Default.LogEx.Flush();
            LogWin.Default.LogEx.Close();
        }
        /// <summary>
        /// Reads a list file with one path per line and adds each path as it is, without checking
        /// whether it exists.
        /// </summary>
        private static void AddFileList(string fname, List<string> files) {
            fname = Path.GetFullPath(fname);
            string wd = Path.GetDirectoryName(fname);
            var f = new StreamReader(fname);
            for (; ; ) {
                string s = f.ReadLine();
                if (s == null) break;
                // The lengths only match when the line has no directory part, so bare names such
                // as "s1.mrk" are taken relative to the list file's folder, and other paths are
                // left unchanged.
                if (s.Length == Path.GetFileName(s).Length) s = Path.Combine(wd, s);
                files.Add(s);
            }
            f.Close();
        }
        public MarkersAlign2(List<string> files, string xbase, string xbaseUnits, bool chmrks, string outname) {
            // Missing files are dropped without a message before any reading happens.
            files = files.FindAll(x => File.Exists(x));
            m_sets = files.ConvertAll(x => new MrkSet(x));
            m_sets = m_sets.FindAll(x => x.Mrks != null && x.Mrks.Count >= 3);    // remove empty MrkSets and those with count < 3
            m_outname = outname;

            if (xbase != null) {
                m_basename = xbase;
                // A value of 0 means the units are unknown, which the reader and the later stages
                // treat as "to be determined".
                int units = 0;                                          // 1M
                if (xbaseUnits != null)
                    units = DistUnits.GetUnit(xbaseUnits, 0);
                bool unitMatr;
                m_base = MarkerIO.ReadMarkerFile(xbase, null, units, out unitMatr);   // read and convert to 1M
                // With no units given, m_baseunit becomes 1 when the reader reports unitMatr and
                // otherwise stays 0; explicit units are used as given.
                m_baseunit = units == 0 ? (unitMatr ? 1 :0) : units;
                m_changemrks = chmrks;
            }
        }

        // logging

        private static StreamWriter OpenLog(string _fn) {
            string dir = Path.GetDirectoryName(Path.GetFullPath(_fn));
            string fnlog = Path.Combine(dir, "$$align.log");
            StreamWriter wlog = new StreamWriter(new norlania.lib.log.EncryptedStream(fnlog, false));
            norlania.lib.log.LogEx le = new norlania.lib.log.LogEx(wlog, Console.Out);
            LogWin.Default = new LogWin(wlog, le);
            return wlog;
        }

        /// <summary>
        /// Closes the writer that Process stored in m_log and forgets it.
        /// </summary>
        private void CloseLog() {
            if (m_log != null)
                m_log.Close();
            m_log = null;
        }

        // processing

        public void Process(StreamWriter _log) {
            // Returns before storing the log, so a run with no usable sets only writes this one
            // line.
            if (m_sets.Count == 0) {
                LogWin.Default.LogEx.WriteLine("No Files with Markers");
                return;
            }
            m_log = _log;
            LogWin.Default.LogEx.WriteLine("Align Markers: {0:G}", DateTime.Now);
            if (m_base == null)
                LogWin.Default.LogEx.WriteLine("No Base");
            else LogWin.Default.LogEx.WriteLine("Base={0}, Units={1} mcm", m_basename, m_baseunit);
            if (m_outname != null)
                LogWin.Default.LogEx.WriteLine("OutName={0}", m_outname);

            LogWin.Default.LogEx.WriteLine("Files:");
            foreach (MrkSet mrks in m_sets)
                LogWin.Default.LogEx.WriteLine(mrks.Name);

            LogWin.Default.LogEx.WriteLine("========");

            // Starts the combined base from the sets that a .tra file has already aligned.
            m_newbase = MrkSet.CollectSet(m_sets);
            // With a reference but no aligned set, there is nothing to match against yet, so each
            // set is aligned directly to the reference to find the units and to seed m_newbase.
            if (m_base != null && m_newbase.Count == 0)
                SelectBaseUnits();

            // This may set m_base to null, which is why the next check comes after it.
            if (m_base != null)
                AlignNewBaseToBase(false);

            // Without a usable reference, the largest set becomes the seed of the base.
            if (m_base == null)
                SetBestFileAsNewBase();

            AppendBase();

            // Each pass rebuilds the base from the current set coordinates and then realigns every
            // aligned set using the marker pairs recorded in the rebuild, so the base and the sets
            // settle together.
            for (int i = 0; i < 10; i++) {
                m_newbase = MrkSet.CollectSet(m_sets);
                foreach (MrkSet set in m_sets.FindAll(x => x.PreAligned))
                    set.AlignToBase(m_newbase, true, true);
            }

            // The refined base has moved, so it is mapped onto the reference once more.
            if (m_base != null)
                AlignNewBaseToBase(true);

            // Each aligned set writes its accumulated transform beside its marker file; the
            // constructor reads that file on a later run, so those sets start out aligned.
            foreach (MrkSet set in m_sets)
                set.SaveTraFile();
            // Without -output there is no new base file (and no csv report) to write.
            if (m_outname != null)
                SaveNewBase();
            LogWin.Default.LogEx.WriteLine("Align Markers - ready: {0:G}, {1} markers found", DateTime.Now, m_newbase.Count);
        }
        /// <summary>
        /// Picks the set with the most markers, keeping the current m_newbase unless a set is
        /// strictly larger, and copies its markers under new names.
        /// </summary>
        private void SetBestFileAsNewBase() {
            foreach (MrkSet mrks in m_sets) {
                if (mrks.Mrks != null) {
                    if (mrks.Mrks.Count > m_newbase.Count)
                        m_newbase = mrks.Mrks;
                }
                else {
                    LogWin.Default.LogEx.WriteLine("***** null mrks in SetBestFileAsNewBase, fn {0}", mrks.Name);
                }
            }
            int np = 0;
            // The pre-increment makes the names start at "$1".
            m_newbase = m_newbase.ConvertAll(x => new MarkerAA(x, "$" + (++np)));
        }

        /// <summary>
        /// Finds a transformation taking the combined base onto the reference and drops the
        /// reference when none is found.
        /// </summary>
        private void AlignNewBaseToBase(bool _expand) {
            double RLim = MrkSet.RLim;
            Constell3DReport report;
            Matr tr = Constellations3D.FindBestTrans(m_base, m_newbase, RLim, 0, true, m_baseunit != 0, out report, out MarkerAA[,] _corr, false, false);
            if (tr == null) {
                m_base = null;
                return;
            }
            // When the units are still unknown, they are taken from the search report and the
            // reference markers are converted into them.
            if (m_baseunit == 0) {
                m_baseunit = (int)report.Units;
                foreach (MarkerAA mrk in m_base)
                    mrk.Convert(m_baseunit, null, false);
            }
            // Applying the same transform to the aligned sets and to the base markers keeps their
            // coordinates consistent for later matching.
            foreach (MrkSet set in m_sets.FindAll(x => x.PreAligned))
                set.ApplyTrans(tr);
            double[,] mt = tr.ToDouble();
            foreach (MarkerAA mrk in m_newbase)
                mrk.Convert(1, mt, true);

            // Each row of _corr pairs a reference marker (column 0) with a base marker (column 1);
            // the base marker takes the reference name, and the reference marker is flagged as
            // matched.
            bool[] baseCorr = new bool[m_base.Count];
            for (int i = 0; i < _corr.GetLength(0); i++) {
                _corr[i, 1].Name = _corr[i, 0].Name;
                int jb = m_base.FindIndex(x => x.Name == _corr[i, 0].Name);               // old base for changing or removing
                baseCorr[jb] = true;
            }
            // Reference markers that were never matched are appended, so the output still holds
            // every old marker; for example, with references A, B, C, D and only A, B, C matched,
            // D is added.
            for (int i = 0; i < m_base.Count; i++)
                if (!baseCorr[i])
                    m_newbase.Add(m_base[i]);                               // for old base marks without ncr
        }        

        /// <summary>
        /// Aligns every set to the reference and picks the units that the most matched pairs
        /// support. For example, sets reporting (units 5, 4 pairs), (5, 3), (10, 6) give 5→4 and
        /// then 5→7, which beats 10→6, so 5 is chosen.
        /// </summary>
        private void SelectBaseUnits() {
            Dictionary<int, int> units = new Dictionary<int, int>();

            int nPairsOne = 0;
            int bestUnits1 = 0;

            foreach (MrkSet set in m_sets) {
                set.AlignToBase(m_base, false, false);
                int bestUnits = set.BestUnits;
                int nPairs = set.LastNPairs;
                // Counts only add up for a unit value already seen and with at least 3 pairs; a
                // failed alignment reports units 0 with 0 pairs.
                if (nPairs >= 3 && units.ContainsKey(bestUnits)) {
                    nPairs += units[bestUnits];
                    units[bestUnits] = nPairs;
                }
                else if (!units.ContainsKey(bestUnits)) units.Add(bestUnits, nPairs);
                if (nPairs > nPairsOne) {
                    nPairsOne = nPairs;
                    bestUnits1 = bestUnits;
                }
            }
            // No set produced any pairs, so the reference cannot be used.
            if (bestUnits1 == 0) {
                m_base = null;
                return;
            }
            m_baseunit = bestUnits1;
            foreach (MarkerAA mrk in m_base)
                mrk.Convert(m_baseunit, null, false);

            // Sets whose units already match were aligned in the first loop, because AlignToBase
            // applies its transform on success; only the other sets are realigned.
            foreach (MrkSet set in m_sets) {
                if (set.BestUnits == bestUnits1)
                    continue;
                set.AlignToBase(m_base, true, false);
            }

            m_newbase = MrkSet.CollectSet(m_sets);

            LogWin.Default.LogEx.WriteLine("Best base units: {0} mcm", bestUnits1);
        }

        /// <summary>
        /// Grows the base greedily. Each round tries every unaligned set against the current base
        /// and accepts at most half of the candidates, rounded up, and only those whose pair count
        /// reaches (best + 4) / 2. The accepted sets are merged in, and the rest are undone so that
        /// they can retry against the larger base.
        /// </summary>
        void AppendBase() {
            while (true) {
                List<MrkSet> good = new List<MrkSet>();
                foreach (MrkSet set in m_sets) {
                    if (!set.PreAligned) {
                        set.AlignToBase(m_newbase, true, false);
                        if (set.LastNPairs >= 3)
                            good.Add(set);
                    }
                }
                if (good.Count == 0) return;
                good.Sort((x, y) => y.LastNPairs.CompareTo(x.LastNPairs));
                // For pair counts [10, 7, 5, 3]: n = 2 and nMin = 7, so the sets with 10 and 7
                // pairs are merged and the other two are unaligned.
                int n = (good.Count + 1) / 2;

                // For any best count of 3 or more, (best + 4) / 2 is at most best, so good[0] is
                // always accepted; each round therefore aligns at least one set and the loop ends.
                int nMin = good[0].LastNPairs;
                nMin = (nMin + 4) / 2;
                int i = 0;
                while (i < n && good[i].LastNPairs >= nMin)
                    good[i++].AddAlignedBase(m_newbase);
                while (i < good.Count)
                    good[i++].Unalign();
            }
        }

        /// <summary>
        /// Saves the new base and then writes a CSV with the same name, holding a per-marker table
        /// and a per-file table.
        /// </summary>
        void SaveNewBase() {
            MarkerIO.Save(m_newbase, m_outname, m_baseunit, null);         // transformation will be saved as earlier

            int nmrk = m_newbase.Count;
            int nf = m_sets.Count;
            // The value -1 marks a cell with no measurement, which is written as an empty field.
            double[,] errs = new double[nmrk, nf];      // dist from marker in base,to marker in file; -1 for non-saved;
            int[] nerrs = new int[nf];
            double[] sQerrs = new double[nf];
            int[] nerrsBase = new int[nf];
            double[] sQerrsBase = new double[nf];

            for (int i = 0; i < nmrk; i++)
                for (int j = 0; j < nf; j++)
                    errs[i, j] = -1;

            for (int i = 0; i < nf; i++) {
                int nm1 = m_sets[i].Mrks.Count;
                // baseidx maps each of the set's markers to its index in the base list from the
                // set's latest AddAlignedBase, with -1 meaning no match.
                int[] baseidx = m_sets[i].baseidx;
                if (baseidx == null)
                    continue;
                for (int j = 0; j < nm1; j++) {
                    int ib = baseidx[j];
                    if (ib < 0)
                        continue;
                    MarkerAA mrk = m_sets[i].Mrks[j];
                    MarkerAA mrkb = m_newbase[ib];
                    // A base marker seen only once was built from this same measurement, so its
                    // distance tells nothing.
                    if (mrkb.Counter <= 1) continue;         // only for 2 or more measurements don't count base marker error
                    double err = mrk.Dist3D(mrkb);
                    errs[ib, i] = err;
                    nerrs[i]++;
                    sQerrs[i] += err * err;
                    // The reference error is the distance to the nearest reference marker, counted
                    // only within RLim.
                    if (m_base != null) {
                        double errc;
                        MarkerAA.GetClosest(m_base, mrk.Point3D, out errc);
                        if (errc < MrkSet.RLim) {            // point near to some old marker
                            nerrsBase[i]++;
                            sQerrsBase[i] += errc * errc;
                        }

                    }
                }
            }

            string fncsv = Path.ChangeExtension(m_outname, "csv");
            string helpOld = "";
            if (m_base != null) helpOld = ",XBase,YBase,ZBase,ErrBase";
            string hdr = "Name,X,Y,Z" + helpOld + ",Err,NMrk,NormErr";

            foreach (MrkSet mrks in m_sets)
                hdr += "," + mrks.GetShortName();

            StreamWriter wrt = new StreamWriter(fncsv);
            wrt.WriteLine(hdr);
            for (int i = 0; i < nmrk; i++) {
                MarkerAA mrk = m_newbase[i];
                helpOld = "";
                if (m_base != null) {
                    helpOld = ",,,,";               // X,Y,Z, Err
                    double dist;
                    MarkerAA closest = MarkerAA.GetClosest(m_base, mrk.Point3D, out dist);
                    if (dist < MrkSet.RLim)
                        helpOld = string.Format(",{0:F0},{1:F0},{2:F0},{3:F0}", closest.Point3D.X, closest.Point3D.Y, closest.Point3D.Z, dist);
                }
                // Root mean square of the deviations that were gathered into the base marker.
                double SQErr = mrk.Counter == 0 ? 0 : Math.Sqrt(mrk.SQDiff / mrk.Counter);
                // The factor 360*3600/(2π), about 206265, converts radians into arcseconds; an RMS
                // of 0.001 rad is written as about 206.26.
                double normErr = mrk.NormCounter == 0 ? 0 : Math.Sqrt(mrk.SQNorm / mrk.NormCounter) * (360.0 * 3600) / (2 * Math.PI);
                string s = string.Format("{0},{1:F0},{2:F0},{3:F0}{4},{5:F0},{6},{7}", mrk.Name,
                    mrk.Point3D.X, mrk.Point3D.Y, mrk.Point3D.Z, helpOld, SQErr, mrk.Counter, norlania.lib.math.InvDouble.toString(normErr, "F2"));
                for (int j = 0; j < nf; j++) {
                    if (errs[i, j] < 0)
                        s = s + ",";
                    else s = s + string.Format(",{0:F0}", errs[i, j]);
                }
                wrt.WriteLine(s);
            }

            // A form-feed character separates the per-marker table from the per-file summary.
            wrt.Write("\x0c");
            hdr = "Name,NMrk,Err";
            if (m_base != null)
                hdr += ",NBaseMrk,BaseErr";
            wrt.WriteLine(hdr);

            // Each row gives one file's matched-marker count and its RMS distance to the base, and
            // to the reference when there is one.
            for (int i = 0; i < nf; i++) {
                double rms = nerrs[i] == 0 ? 0 : Math.Sqrt(sQerrs[i] / nerrs[i]);
                string s = string.Format("{0},{1},{2:F0}", m_sets[i].GetShortName(), nerrs[i], rms);
                if (m_base != null) {
                    rms = nerrsBase[i] == 0 ? 0 : Math.Sqrt(sQerrsBase[i] / nerrsBase[i]);
                    s = s + string.Format(",{0},{1:F0}", nerrsBase[i], rms);
                }
                wrt.WriteLine(s);
            }
            wrt.Close();
        }
    }
    /// <summary>
    /// One marker file, whose markers are transformed in place as the set is aligned, together with
    /// the transform accumulated so far.
    /// </summary>
    class MrkSet {
        internal string Name;
        internal List<MarkerAA> Mrks;
        internal Matr Trans;    // if not null, Mrks already aligned
        internal int BestUnits; // if Trans is null (only readed from disk), ok;
        internal int LastNPairs; // collecting for align new base;
        internal double LastSDErr;       // if Trans is null (only readed from disk), ok
                                         // collecting for align new base;
        internal int[] baseidx;         // index of corresponded mrks

        /// <summary>
        /// The coordinates are in the same small units that the log prints as mcm; this radius
        /// limits nearest-marker matching.
        /// </summary>
        internal static int RLim = 50000;  // 50 mm
        internal static int RMin = 1000; // min possible distance between markers (1 mm)
        /// <summary>
        /// Multiplies the overall median of the distance differences to give the outlier threshold
        /// in GetCorrByCoord.
        /// </summary>
        internal static double MedCf = 2;

        internal bool PreAligned { get { return Trans != null; } }

        /// <summary>
        /// When a .tra file exists beside the input, it is applied so the set starts PreAligned;
        /// errors while loading it are swallowed, and the set then stays unaligned.
        /// </summary>
        internal MrkSet(string fn) {
            Name = fn;
            bool unitMatr;
            Mrks = MarkerIO.ReadMarkerFile(fn, null, 1, out unitMatr);  // read and convert to 1M
            string tname = Path.ChangeExtension(fn, "tra");
            if (File.Exists(tname)) {
                try {
                    Matr tr = Matr.LoadMatr(tname);
                    if (tr != null) ApplyTrans(tr);
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds a fresh base from the aligned sets in list order, so the earlier sets set up the
        /// markers that later ones match or extend.
        /// </summary>
        internal static List<MarkerAA> CollectSet(List<MrkSet> sets) {
            LogWin.Default.LogEx.WriteLine("Collecting aligned sets");
            List<MarkerAA> _base = new List<MarkerAA>();
            foreach (MrkSet set in sets) {
                if (set.PreAligned)
                set.AddAlignedBase(_base);
            }
            LogWin.Default.LogEx.WriteLine("Collecting aligned sets -- {0} markers found", _base.Count);
            return _base;
        }

        /// <summary>
        /// Matches this set's markers to _base, updates matched base markers with the new position
        /// and normal, and appends the unmatched ones under names that continue after the highest
        /// existing number.
        /// </summary>
        internal void AddAlignedBase(List<MarkerAA> _base) {
            LogWin.Default.Log.WriteLine("Add aligned set: {0}", Name);
            int num = MarkerAA.GetMaxNum(_base);
            baseidx = GetCorrByCoord(_base, Mrks, RLim, RMin, MedCf);
            int index = _base.Count;
            for (int i = 0; i < Mrks.Count; i++) {
                MarkerAA mrk = Mrks[i];
                if (baseidx[i] < 0) {                        // add new mrk to base
                    // index is the position the new marker will take in _base, so baseidx stays
                    // valid for AlignToBase and SaveNewBase.
                    baseidx[i] = index++;
                    MarkerAA newm = new MarkerAA(mrk, "$" + (++num));
                    _base.Add(newm);
                    continue;
                }
                MarkerAA bm = _base[baseidx[i]];
                bm.UpdateMarker(mrk.Point3D, mrk.Norm);
            }
        }
        /// <summary>
        /// Returns, for each marker, the index of its nearest base marker within RLim or -1, and
        /// then removes matches whose distances to the other matched markers disagree with the
        /// base.
        /// </summary>
        public static int[] GetCorrByCoord(List<MarkerAA> _base, List<MarkerAA> _mrks, double _RMax, double _RMin, double _cf) {
            int np = _mrks.Count;
            int[] corr = new int[np];
            for (int i = 0; i < np; i++) {
                MarkerAA mrk = _mrks[i];
                double RMax;
                int j;
                MarkerAA.GetClosest(_base, mrk.Point3D, out RMax, out j);
                if (RMax < RLim)
                    corr[i] = j;
                else corr[i] = -1;
            }
            // A rigid move keeps distances between points, so for a correct pair of matches the
            // set distance and the base distance differ only by measurement error.
            List<double> RDiff = new List<double>();                        // abs differ of dist between markers in set and corresponded markers in base
            List<double>[] fwdRDiff = new List<double>[np];                 // forward lists - for undetected points from base
            for (int i = 1; i < np; i++) {
                if (corr[i] < 0) continue;
                for (int j = 0; j < i; j++) {
                    if (corr[j] < 0) continue;
                    double dist = _mrks[i].Dist3D(_mrks[j]);
                    double distB = _base[corr[i]].Dist3D(_base[corr[j]]);
                    double d1 = Math.Abs(dist - distB);
                    RDiff.Add(d1);
                    if (fwdRDiff[i] == null) fwdRDiff[i] = new List<double>();
                    fwdRDiff[i].Add(d1);
                    if (fwdRDiff[j] == null) fwdRDiff[j] = new List<double>();
                    fwdRDiff[j].Add(d1);
                }
            }
            // Filtering needs at least 3 differences. The threshold is the overall median times
            // _cf, but never below _RMin; for example, a median of 400 with _cf = 2 gives 800,
            // raised to 1000, and a marker whose own median is 1500 is unmatched.
            if (RDiff.Count >= 3) {
                double medDiff = GetMed(RDiff) * _cf;
                medDiff = Math.Max(medDiff, _RMin);
                for (int i = 0; i < np; i++) {
                    if (fwdRDiff[i] != null && GetMed(fwdRDiff[i]) > medDiff)
                        corr[i] = -1;
                }
            }
            return corr;
        }
        /// <summary>
        /// Sorts the list in place and returns 0 for an empty list; [1, 5, 2, 9] gives (2 + 5) / 2
        /// = 3.5.
        /// </summary>
        static private double GetMed(List<double> stat) {
            if (stat == null || stat.Count == 0) return 0;
            int np = stat.Count;
            stat.Sort();
            int m = np / 2;
            if (np % 2 != 0) return stat[m];
            else return (stat[m - 1] + stat[m]) / 2;
        }

        /// <summary>
        /// Applies the inverse of the accumulated transform to bring the markers back to the frame
        /// they had when read, then clears Trans so the set counts as unaligned.
        /// </summary>
        internal void Unalign() {
            LogWin.Default.Log.WriteLine("Unalign set: {0}", Name);

            if (Trans != null) {
                Matr tra1 = Trans.Inverse();
                ApplyTrans(tra1);
            }
            Trans = null;
            LastNPairs = 0;
        }

        /// <summary>
        /// Without _usecoord, a transform is searched for by constellation matching against _base.
        /// With _usecoord, it is fitted to the pairs in baseidx, which must be current for _base;
        /// Process ensures this by calling CollectSet just before.
        /// </summary>
        internal void AlignToBase(List<MarkerAA> _base, bool _setunits, bool _usecoord) {
            BestUnits = LastNPairs = 0;
            Constell3DReport report;
            MarkerAA[,] _corr;
            Matr tr = null;

            if (!_usecoord) {
                tr = Constellations3D.FindBestTrans(_base, Mrks, RLim, 0, true, _setunits, out report, out _corr, false, false);
                if (tr != null) {
                    LastNPairs = report.NPairs;
                    LastSDErr = report.SDErr3D;
                    BestUnits = (int)report.Units;
                }
            } else {
                List<VD3> ptsBase = new List<VD3>();
                List<VD3> ptsMrk = new List<VD3>();
                for (int i = 0; i < Mrks.Count; i++) {
                    if (baseidx[i] >= 0) {
                        ptsBase.Add(_base[baseidx[i]].Point3D);
                        ptsMrk.Add(Mrks[i].Point3D);
                        LastNPairs++;
                    }
                }
                if (LastNPairs >= 3) {
                    tr = MarkersAlign.DoAlign(ptsBase.ToArray(), ptsMrk.ToArray(), true, out LastSDErr);
                }
            }
            LogWin.Default.LogEx.WriteLine("Align set {2}: NPairs={0}, SDErr={1:F2} mcm", LastNPairs, LastSDErr, Name);
            // Fewer than 3 pairs counts as a failure, and the counters are reset so that callers
            // see 0 pairs and units 0.
            if (tr != null && LastNPairs >= 3) {
                ApplyTrans(tr);
            } else {
                tr = null;
                BestUnits = 0;
                LastNPairs = 0;
            }
        }
        /// <summary>
        /// Converts every marker by the matrix and chains it onto the stored transform, as Trans *
        /// trans; SaveTraFile writes that product.
        /// </summary>
        internal void ApplyTrans(Matr trans) {
            if (trans == null) return;
            double[,] tr = trans.ToDouble();
            foreach (MarkerAA mrk in Mrks)
                mrk.Convert(1, tr, true);
            if (Trans == null) {
                Trans = trans;
                return;
            }
            Trans = Trans * trans;
        }

        internal void SaveTraFile() {
            if (Trans == null) return;
            string tfile = Path.ChangeExtension(Name, "tra");
            using (StreamWriter wrt = new StreamWriter(tfile)) {
                Trans.Save(wrt, 1f);
            }
        }
        /// <summary>
        /// Strips the extension and a trailing "_ex", so "scan_ex.mrk" becomes "scan", for use in
        /// CSV column and row names.
        /// </summary>
        internal string GetShortName() {
            string fn1 = Path.GetFileNameWithoutExtension(Name);
            if (fn1.EndsWith("_ex"))
                fn1 = fn1.Substring(0,fn1.Length - 3);
            return fn1;
        }

    }

} 
