/*
 * Aligns several marker files into one common coordinate frame and reports how well they agree.
 * Each input is loaded into a FileInfo and may be placed onto a reference file. Every file's
 * markers are pooled by name into MarkerInfo records, and their averages form the working base.
 * Process first registers each file, either by name or by a correspondence search that renames
 * markers, then repeatedly realigns every file to the current target and rebuilds the averages
 * until movement is small or stops improving. The result may be fitted once more to the reference
 * before markers, statistics and per-file transforms are written out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.processing.markers.align
{
    /// <summary>
    /// Выполняет пересчет маркеров CSV при помощи MarkersAlign и вычисляет статистику 
    /// </summary>
	public class MarkerFilesAlign
	{
		/// <summary>
		/// Pooled per-name records built from all non-reference files; each record's BaseCoord is
		/// the average that files are aligned to when no reference file is used.
		/// </summary>
		private List<MarkerInfo> m_base;
		private List<FileInfo> m_files;
		private bool m_usebase;
		private string m_outmrk;
        private string m_outcsv;
		private bool m_outtrans;
		private int m_units;
		private List<string> m_fnames;
		private bool m_bcs;
		private bool m_free;
		private bool m_improve;
		private bool m_updbase;
		private bool m_useonlysph;
        /// <summary>
        /// Distance threshold passed to the correspondence search; the conjdist key overrides it.
        /// </summary>
        private int m_conjunction_dist = 10000;
        /// <summary>
        /// Selection mode for MarkerSelectConj: 0 keeps all markers with the ^^ suffix stripped, 1
        /// (front) keeps only unsuffixed ones, 2 (back) keeps only suffixed ones renamed, 3
        /// (mergeconj) strips and merges same-named markers.
        /// </summary>
        private int m_mode;
        /// <summary>
        /// Markers of the reference file; stays null when no reference is used, and then every
        /// alignment targets the pooled averages instead.
        /// </summary>
        private List<MarkerAA> m_mbase;

        public MarkerFilesAlign(List<string> _files,List<string> _keys)
        {
			m_fnames = _files;
            // Each key has one leading character that is skipped and an optional value after the
            // first colon, so "/units:mm" gives key "units" and value "mm", while "/free" gives
            // key "free" and an empty value. Keys match case-insensitively, and unknown keys are
            // ignored.
            foreach(string _key in _keys)
            {
                string key = _key.Substring(1);
                int i = _key.IndexOf(':');
                string p = "";
                if (i >= 0)
                {
                    p = _key.Substring(i + 1);
                    key = _key.Substring(1, i - 1);
                }
                switch (key.ToLower())
                {
                    case "base":
                        m_usebase = true;
                        break;
					case "conjdist":
						// int.Parse throws FormatException if the key carries no numeric value.
						m_conjunction_dist = int.Parse(p);
						break;
                    case "basecs":
                        m_bcs = true;
                        break;
                    case "units":
                        m_units = DistUnits.GetUnit(p, 1000);
                        break;
                    case "outmrk":
                        m_outmrk = p;
                        break;
                    case "outcsv":
                        m_outcsv = p;
                        break;
                    case "outtrans":
                        m_outtrans = true;
                        break;
                    case "free":
                        m_free = true;
                        break;
                    case "improve":
                        m_improve = true;
                        break;
                    case "mergeconj":
                        m_mode = 3;
                        break;
                    case "front":
                        m_mode = 1;
                        break;
                    case "back":
                        m_mode = 2;
                        break;
                    case "updbase":
                        m_updbase = true;
                        break;
                    case "-useonlysph":
                        m_useonlysph = true;
                        break;
                }
            }
        }
        public void AddFile(string s) { m_fnames.Add(s); }
		public void Process(out double[] err)
		{
            // Only SaveStat fills err, so without an outcsv key all four entries stay zero.
            err = new double[4];
			string fb = null;
			m_files = new List<FileInfo>();
			foreach(string file in m_fnames)
			{
				// With the base key the first listed file becomes the reference and is not aligned
				// itself; all later files are aligned.
				if (m_usebase && fb == null)
				{
					fb = file;
				}
				else
				{
					FileInfo fi = new FileInfo(file, m_units, m_mode, m_bcs);
					if (m_improve)
					{
						// In improve mode a previously saved .tra transform beside the file is
						// applied first, so refinement starts from the last saved result.
						string fn = Path.ChangeExtension(file, "tra");
						if (File.Exists(fn))
						{
							fi.ApplyTrans(Matr.LoadMatr(fn));
						}
					}
					m_files.Add(fi);
				}
			}
			FileInfo fbasefile;
			if (fb != null)
			{
				string ex = Path.GetExtension(fb).Substring(1);
                fbasefile=new FileInfo(fb, m_units, m_mode, m_bcs);
                m_mbase = fbasefile.Markers;
                // Raises the shared counter for generated P$ names above any P$ number already in
                // the reference, so new names do not repeat those numbers.
                FileInfo.SetCBase(m_mbase);
            }
            else m_usebase = false;

            m_base = new List<MarkerInfo>();
            foreach (FileInfo fi in m_files)
            {
				// Free and improve modes identify markers by correspondence search and rename
				// them; otherwise markers are matched by name. Each file is aligned to the
				// reference if present, else to the averages of the files registered before it,
				// and then adds its markers to m_base.
				if (m_improve || m_free) fi.AddToFreeBase(m_base,m_mbase,m_improve,m_conjunction_dist);
				else fi.AlignToBase(m_base,m_mbase,true,m_useonlysph);
            }
			ReBase(); //compute bases w/o info

			double prevMaxShift = double.MaxValue;
			int nsave=0;
			// Each round realigns every file and rebuilds the averages. The loop ends when the
			// largest point movement drops below 10, or when six rounds in a row fail to beat the
			// best movement so far, since nsave is reset only on improvement.
			while(true)
			{
				double maxShift = 0; // compute shifts
				foreach (FileInfo fi in m_files)
				{
					double shift=fi.AlignToBase(m_base,m_mbase,false,false);
					if(shift>maxShift) maxShift=shift;
				}
				Console.WriteLine("Max Shift: {0:F0} um",maxShift);
				ReBase(); //compute new bases
				if(maxShift<10) break; //quit if shifts are small enough
                if (maxShift < prevMaxShift)
                {
                    prevMaxShift = maxShift;
                    nsave = 0;
                }
                else if (++nsave > 5) break; //quit if no improvement
            }
			List<MarkerAA> mres=MarkerInfo.GetAvgMarkers(m_base);
			if(fb!=null)
			{
				// With a reference the averaged result is fitted to it once more and that
				// transform is applied to every file; FindTrans returns null when fewer than three
				// names are shared, and then nothing moves.
				Matr MTr=FindTrans(mres, m_mbase, true);
				if (MTr != null) foreach (FileInfo fi in m_files) fi.ApplyTrans(MTr);
				ReBase(); //compute new bases
				mres=MarkerInfo.GetAvgMarkers(m_base);
			}
            if(m_outmrk != null)
            {
				// updbase rewrites the reference file's markers with the new averages; otherwise
				// the averages are saved as a new file in the chosen units.
				if (m_updbase && fb!=null) MarkerIO.UpdateMrkFile(fb, mres, m_outmrk,true);
				else MarkerIO.Save(mres, m_outmrk, m_units, null);
             }
			 if(m_outcsv != null) SaveStat(err);
			 if(m_outtrans) foreach (FileInfo fi in m_files) fi.SaveTrans();
		}
		/// <summary>
		/// Writes a per-marker table and a per-file summary to the CSV and a tab-separated per-file
		/// result to a .txt of the same name. It fills err with: [0] the RMS distance of every
		/// observation to its marker's average, [1] the largest per-file per-marker RMS, [2] the
		/// RMS distance of averages to reference markers, and [3] the largest such distance.
		/// </summary>
		private void SaveStat(double[] err)
		{
            Console.WriteLine("Save stat: " + m_outcsv);
			StreamWriter sw = new StreamWriter(m_outcsv);
			string bases=m_usebase? "XBase,YBase,ZBase,ErrBase,": "";
			string baser=m_usebase? ",DistErr,PanErr,MirrorErr,": "";
			string s = "Name,X,Y,Z,"+bases + "NMrk,Err"+",Dist"+baser;
			foreach(FileInfo fi in m_files) s+=","+Path.GetFileNameWithoutExtension(fi.Name)+",";
			sw.WriteLine(s);
			int klr=0;
            int koo = 0;
            foreach(MarkerInfo mi in m_base)
			{
				string name=mi.Name;
				MarkerAA mbase=null;
				VD3 crd=mi.GetAverage();
                string sbase="";
				// wasr marks markers that count toward err[0] and err[1]: every marker when there
				// is no reference, otherwise only markers present in it.
				bool wasr=false;
                if (m_mbase != null)
				{
					mbase=m_mbase.Find((x=>x.Name==name));
					if(mbase==null)
					{
						sbase=",,,,";
					}
					else
					{
                        VD3 b=mbase.Point3D;
						double d=b.Dist(crd);
						sbase=string.Format("{0:F0},{1:F0},{2:F0},{3},",b.X,b.Y,b.Z,InvDouble.toString(d, "F2"));
                        err[2]+=d*d; err[3]=Math.Max(err[3],d);
                        koo++;
						wasr=true;
					}
				} else wasr=true;
                string sa1 = string.Format("{0},{1:F0},{2:F0},{3:F0},{4}{5},{6},{7}", name, crd.X, crd.Y, crd.Z, sbase, mi.NMrk, InvDouble.toString(mi.GetErr(), "F2"), InvDouble.toString(mi.GetAverage().Length(), "F0"));
				// The four commas leave the DistErr, PanErr and MirrorErr columns empty when a
				// reference is used.
				s = sa1 + (m_usebase ? ",,,," : "");
                // Each file adds two columns: the file name joined by $ to the marker's name in
                // that file, and the RMS distance of that file's same-named points to the average.
                // A file without the marker leaves both empty. The name is the part after the last
                // $ unless the correspondence search recorded an original name in CorrNames.
                foreach (FileInfo fi in m_files)
				{
                    int nmi = 0; //for count
                    double err2 = 0; //error2 for all
                    string nameorig = mi.Name.Substring(mi.Name.LastIndexOf('$') + 1);
                    string fin = Path.GetFileNameWithoutExtension(fi.Name).Replace(' ', '_');
                    foreach(MarkerAA mr in fi.Markers)
					{
                        if (mr.Name == mi.Name)
                        {
                            err2 += mr.Point3D.Dist2(crd);
                            if(fi.CorrNames.ContainsKey(mi.Name)) nameorig=fi.CorrNames[mi.Name];
                            nmi++;
                        }
					}
					double ferr=0;
                    if (nmi != 0)
                    {
                        ferr = Math.Sqrt(err2 / nmi);
                        s += "," + fin+'$'+nameorig + "," + InvDouble.toString(ferr, "F2");
                    }
                    else s+= ",,";
					if(wasr)
					{
						klr+=nmi;
						err[0]+=err2;
						err[1]=Math.Max(ferr,err[1]);
					}
				}
                sw.WriteLine(s);
            }
			// Sums of squares become RMS values only when something was counted, so empty input
			// leaves zeros.
			if(koo!=0) err[2]=Math.Sqrt(err[2]/koo);
			if(klr!=0)
			{
				err[0]=Math.Sqrt(err[0]/klr);
			}
			sw.WriteLine();
			StreamWriter swr=new StreamWriter(Path.ChangeExtension(m_outcsv,"txt")); //res file
			string rhead= "Scan,NPairs,Err";
			if (m_usebase) rhead+=",BMarkers,ErrBase";
			// The per-file header and rows go to the CSV after a blank line; only one
			// tab-separated line per file goes to the .txt file.
			sw.WriteLine(rhead);
            foreach (FileInfo fi in m_files)
            {
                string fin = Path.GetFileNameWithoutExtension(fi.Name);
				int npairs = 0;
				int npn=0;
				double s2b=0,s2bb=0;
				int nbase=0;
                foreach (MarkerAA m in fi.Markers)
                {
                    VD3 mc = m.Point3D;
                    MarkerInfo bf = m_base.Find(x => x.Name == m.Name);
                    if (bf != null)
                    {
                        // A marker seen NMrk times pairs with NMrk-1 other observations, so its
                        // squared distance to the average is weighted by that count; for NMrk 3
                        // and distance 2 it adds 2 pairs and 8 to the sum.
                        int np = bf.NMrk-1;
                        npairs += np;
						s2b+=bf.GetAverage().Dist2(mc)*np;
						if(np>0) npn++;
					}
					if (m_mbase != null)
					{
						MarkerAA mb=m_mbase.Find(x => x.Name == m.Name);
						if (mb != null)
						{
							nbase++;
							s2bb+=mb.Point3D.Dist2(mc);
						}
					}
                }
                if (npairs != 0) s2b=Math.Sqrt(s2b/npairs);
                if (nbase != 0) s2bb=Math.Sqrt(s2bb/nbase);
                string sadd=m_usebase? string.Format(",{0},{1}",nbase,InvDouble.toString(s2bb, "F2")): "";
                sw.WriteLine("{0},{1},{2}{3}", fin, npairs, InvDouble.toString(s2b, "F2"),sadd);
                int nnk=m_usebase? nbase: npairs;
                double nnv=m_usebase? s2bb: s2b;
                // The .txt line reports reference-based values when a reference is used and pooled
                // values otherwise. It writes 0 and -1 when fewer than three markers back the
                // figure: reference markers found, or markers observed at least twice.
                if((m_usebase? nbase: npn)<3) swr.WriteLine(fin+"\t0\t-1"); else swr.WriteLine(fin+"\t"+nnk+"\t"+nnv.ToString("F3"));
			}
			sw.Close();
			swr.Close();
		}
        /// <summary>
        /// Pairs the two lists by marker name and returns the transform from DoAlign, or from its
        /// sphere-only variant, with the reference points passed first; callers apply it to the
        /// first list's points. Fewer than three shared names gives null.
        /// </summary>
        internal static Matr FindTrans(List<MarkerAA> _mres, List<MarkerAA> _mbase, bool _first, bool _useonlysph = false)
		{
			List<VD3> lb=new List<VD3>();
			List<VD3> lm=new List<VD3>();
			foreach(MarkerAA mr in _mres)
			{
				MarkerAA mb = _mbase.Find(x => x.Name == mr.Name);
				if (mb != null)
                {
					lb.Add(mb.Point3D);
					lm.Add(mr.Point3D);
				}
			}
            if (lm.Count < 3) return null;
            if (!_useonlysph) return MarkersAlign.DoAlign(lb.ToArray(), lm.ToArray(), false);
            double sphErr;
            return MarkersAlign.DoAlignUseOnlySph(lb.ToArray(), lm.ToArray(), false, out sphErr);
		}
		private void ReBase()
		{
			// Rebuilds every average from the files' current positions; a name that no file
			// reports keeps its previous base, since GetAverage falls back to BaseCoord when NMrk
			// is 0.
			foreach(MarkerInfo mi in m_base) mi.Reset();
			foreach(FileInfo fi in m_files) fi.AddToStat(m_base);
			foreach(MarkerInfo mi in m_base) mi.SetBase(mi.GetAverage());
		}
    }

    /// <summary>
    /// One loaded input file: its selected markers, their accumulated transform, and, for renamed
    /// markers, a map from new name to original name.
    /// </summary>
    internal class FileInfo
    {
        /// <summary>
        /// Counter for generated P$ names, shared by all instances for the whole process; the first
        /// generated name is P$1001 unless SetCBase raised the counter.
        /// </summary>
        private static int CBase = 1000;
        internal string Name;
        internal List<MarkerAA> Markers;
        internal Matr MTrans = Matr.Identity;
        internal Dictionary<string, string> CorrNames;
        internal bool SetUnits;
        internal FileInfo(string _fname, int _units, int _mode, bool _baseCS)
        {
            this.Name = _fname;
            // The file name must have an extension, or Substring(1) throws; a csv file read with
            // basecs uses the csv:base format.
            string ext = Path.GetExtension(_fname).Substring(1).ToLower();
            if (ext == "csv")
            {
                if (_baseCS) ext = "csv:base";
            }
            List<MarkerAA> l = MarkerIO.ReadMarkerFile(_fname, ext, _units, out SetUnits);
            this.Markers = MarkerInfo.MarkerSelectConj(l, _mode);
            CorrNames = new Dictionary<string, string>();
        }

        internal double AlignToBase(List<MarkerInfo> _base, List<MarkerAA> _givenbase, bool _first, bool useOnlySph = false)
		{
            List<MarkerAA> base0 = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
			double retsh=0;
			if(base0.Count>0)
			{
                Matr MTr = MarkerFilesAlign.FindTrans(Markers, base0, _first, useOnlySph);
                // When fewer than three names are shared, the file is left unmoved and 0 is
                // returned at once, so in the first pass its markers are not added to the pool
                // either.
                if (MTr == null) return 0;
				retsh=ApplyTrans(MTr);
			}
			// In the first pass only, each new marker name gets a pool record. It takes its type
			// from the reference when the name appears there, or from the file marker when there
			// is no reference, and its base becomes the running mean of the files' positions.
			if(_first)
			{
				foreach(MarkerAA m in Markers)
				{
					MarkerInfo mb =  _base.Find(x => x.Name == m.Name);
					if(mb==null)
					{
						mb = new MarkerInfo(m.Name);
						if (_givenbase != null)
						{
							MarkerAA mb0 = _givenbase.Find(x => x.Name == m.Name);
							if (mb0 != null) mb.Type = mb0.Type;
						}
						else mb.Type = m.Type;
						_base.Add(mb);
					}
					mb.AppendBase(m.Point3D);
				}
			}
		return retsh;
		}
        internal void AddToStat(List<MarkerInfo> _base)
        {
            foreach (MarkerAA m in Markers)
            {
                MarkerInfo mb = _base.Find(x => x.Name == m.Name);
                if (mb != null) mb.AddPoint(m.Point3D);
            }
        }
        internal static void SetCBase(List<MarkerAA> _givenbase)
        {
            foreach (MarkerAA m in _givenbase)
            {
                string mname = m.Name;
                int o;
                // For example, P$1500 in the reference makes the next generated name P$1501;
                // numbers below the current counter leave it unchanged.
                if (mname.StartsWith("P$") && int.TryParse(mname.Substring(2), out o) && o >= CBase) CBase = o;
            }
        }
        internal void AddToFreeBase(List<MarkerInfo> _base, List<MarkerAA> _givenbase,bool usepos,double _conjunction_dist)
        {
            // Same-named markers are merged into one averaged point before matching; Combine needs
            // the name-sorted order that MarkerSelectConj gives.
            List<MarkerAA> lst = MarkerInfo.Combine(Markers);
            Dictionary<string, string> res = new Dictionary<string, string>();
            List<MarkerAA> lstbase;
            // Free mode matches against the reference or the averages; improve mode matches
            // against the averages plus any reference markers not yet pooled.
            if (!usepos) lstbase = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
            else
            {
                lstbase = MarkerInfo.GetAvgMarkers(_base);
                if (_givenbase != null)
                {
                    foreach (MarkerAA m in _givenbase) { if (!lstbase.Exists(a => a.Name == m.Name)) lstbase.Add(m); }
                }
            }
            int l = lstbase.Count;
            if(l>0)
			{
				Constell3DReport ci;
				MarkerAA[,] lc = Constellations3D.FindCorrespondence(lstbase,lst,_conjunction_dist,false,usepos, false, out ci);
				int lcl=lc.GetLength(0);
				Console.WriteLine("For {0}: {1} markers in {2} detected",Name,lcl,usepos?"matching by pos" : "free matching");
				// Each row pairs a target marker in column 0 with a file marker in column 1, so
				// res maps file names to target names; a file marker matched twice would make Add
				// throw.
				for(int i=0;i<lcl;i++) res.Add(lc[i,1].Name,lc[i,0].Name);
			}
            // Unmatched markers get a fresh P$ name; a repeated original name finds its first
            // rename in res and so keeps the same new name.
            foreach (MarkerAA m in Markers)
            {
                if (res.ContainsKey(m.Name)) m.Name = res[m.Name];
                else
                {
                    string name = "P$" + (++CBase);
                    res.Add(m.Name, name); m.Name = name;
                }
            }
            foreach (KeyValuePair<string, string> kv in res) this.CorrNames.Add(kv.Value, kv.Key);
            // Improve mode aligns to the pooled averages rather than to the reference.
            this.AlignToBase(_base, usepos ? null : _givenbase, true);
        }
        /// <summary>
        /// Moves every marker by MTr and returns the largest single displacement, which serves as
        /// the convergence measure. It also folds MTr into MTrans, so SaveTrans writes the total.
        /// </summary>
        internal double ApplyTrans(Matr MTr)
        {
            double maxerr = 0;
            foreach (MarkerAA m in Markers)
            {
                VD3 p = m.Point3D;
                m.Point3D = MTr.Apply(ref p);
                maxerr = Math.Max(maxerr, m.Point3D.Dist(p));
            }
            MTrans *= MTr;
            return maxerr;
        }
        internal void SaveTrans()
        {
            string fn = Path.ChangeExtension(Name, ".tra");
            StreamWriter sw = new StreamWriter(fn);
            // CRLF line ends are forced whatever the platform.
            sw.NewLine = "\r\n";
            MTrans.Save(sw, 1f);
            sw.Close();
        }
    }

	/// <summary>
	/// Per-name pool entry: BaseCoord is the alignment target, and the sums collect the current
	/// round's observations.
	/// </summary>
	public class MarkerInfo
	{
		internal MarkerType Type = MarkerType.Rectangular;
		internal string Name;
		internal VD3 BaseCoord;
		internal int NFiles;
		internal int NMrk;
		private VD3 SumCoord;
		private double SumErr;
        internal double LastSDErr;

        internal MarkerInfo(string _name)
		{
			Name=_name;
			this.Reset();
		}
		/// <summary>
		/// NFiles is not reset here, so AppendBase keeps counting across calls.
		/// </summary>
		internal void Reset() { NMrk = 0; SumCoord = new VD3(0, 0, 0); SumErr = 0; }
		internal void SetBase(VD3 _base) { this.BaseCoord = _base; }
		internal VD3 GetAverage()
		{
			if(NMrk==0) return BaseCoord;
			else return SumCoord*(1.0/NMrk);
		}
		/// <summary>
		/// Error is measured against the previous base, not the new average: base (0,0,0) with
		/// points (1,0,0) and (3,0,0) gives average (2,0,0) but error sqrt((1+9)/2), about 2.24.
		/// The value is also kept in LastSDErr.
		/// </summary>
		internal double GetErr() { return LastSDErr = (NMrk == 0) ? 0 : Math.Sqrt(SumErr / NMrk); }
		internal double DistToBase(VD3 _pt) { return BaseCoord.Dist(_pt); }
		internal void AddPoint(VD3 _pt)
		{
			NMrk++;
			SumCoord+=_pt;
			SumErr += BaseCoord.Dist2(_pt);
		}
		internal static List<MarkerAA> GetAvgMarkers(List<MarkerInfo> _base)
		{
			List<MarkerAA> l = new List<MarkerAA>();
			// Uses BaseCoord, which equals the average only after SetBase.
			foreach (MarkerInfo mi in _base) l.Add(new MarkerAA(mi.Name, mi.BaseCoord.X, mi.BaseCoord.Y, mi.BaseCoord.Z, mi.Type));
			return l;
		}
        public static List<MarkerAA> MarkerSelectConj(List<MarkerAA> lst, int _mode)
        {
            List<MarkerAA> l = new List<MarkerAA>();
            switch (_mode)
            {
                case 0:
                case 3:
                    foreach (MarkerAA m in lst) l.Add(new MarkerAA(m,RName(m.Name)));
                    break;
                case 1:
                    foreach (MarkerAA m in lst) if (!m.Name.EndsWith("^^")) l.Add(m);
                    break;
                case 2:
                    foreach (MarkerAA m in lst) if (m.Name.EndsWith("^^")) l.Add(new MarkerAA(m, RName(m.Name)));
                    break;
            }
            // Sorting groups equal names, which Combine relies on in mode 3 and in AddToFreeBase.
            l.Sort((a, b) => a.Name.CompareTo(b.Name));
            if (_mode == 3) l = Combine(l);
            return l;
        }
        internal static string RName(string x)
        {
            if (x.EndsWith("^^")) return x.Substring(0, x.Length - 2);
            return x;
        }
        internal static List<MarkerAA> Combine(List<MarkerAA> _base)
        {
            List<MarkerAA> l = new List<MarkerAA>();
            int n = 0;
            VD3 v = new VD3(0, 0, 0);
            string mn = null;
            MarkerType mt = MarkerType.Unknown;
            VD3 cs = new VD3(0, 0, 0);
            // Consecutive same-named markers are averaged, keeping the first one's type and
            // spherical point; A(0,0,0), A(2,2,2), B gives A(1,1,1) and B.
            foreach (MarkerAA m in _base)
            {
                if (mn != m.Name)
                {
                    if (mn != null) l.Add(new MarkerAA(mn, mt, v * (1.0 / n), cs));
                    n = 1; v = m.Point3D; cs = m.PointSph;
                    mn = m.Name; mt = m.Type;
                    continue;
                }
                v = v + m.Point3D;
                n++;
            }
            if (mn != null) l.Add(new MarkerAA(mn, mt, v * (1.0 / n), cs));
            Console.WriteLine("res:{0}mrk, base:{1}mrk", l.Count, _base.Count);
            return l;
        }
        internal void AppendBase(VD3 _pt)
		{
			// Running mean of first-pass positions: (0,0,0), then (3,0,0) with weight 1/2 gives
			// (1.5,0,0), then (0,3,0) with weight 1/3 gives (1,1,0).
			if(NFiles==0) BaseCoord=_pt;
			else
			{
				double kk=1.0/(NFiles+1);
				BaseCoord=BaseCoord*(1-kk)+_pt*kk;
			}
			NFiles++;
		}
    }
}
