/*
 * Searches a 2-D amplitude grid for cross-shaped markers. These are pixels around which the image
 * is point-symmetric, looks the same at offset r and r/2, and splits into bright and dark sectors
 * with clear contrast. Both search methods scan pixels at least m_ir from the edge, skipping zero
 * amplitudes. They compute a chain of quality ratios through the nested _mstat accumulator and
 * drop a pixel as soon as one ratio fails its limit. Survivors are merged with nearby earlier
 * candidates, sorted by cval (lower is better) and cut to _maxNMarkers. FindMarkers also tries
 * growing scales and finds two sector boundaries from an angle histogram built on the InitATan2
 * table, while GenMrkLayers and the GetBmp methods turn results or amplitudes into mask layers and
 * bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using melvania.lib.Gen;

namespace melvania.processing.markers.search
{
    /// <summary>
    /// Holds the amplitude grid and its size from construction. m_ir, m_atan2 and m_dtan are
    /// rewritten by each search call, and m_R is assigned only inside GenMrkLayers, so all calls on
    /// one instance share that state.
    /// </summary>
    public class CrossMarkerSearch
    {
        /// <summary>
        /// Number of angle bins over a half turn. A direction and its opposite share one bin, so
        /// bin k stands for the line through the centre at angle k·π/128.
        /// </summary>
        internal const int LMDIR = 128;
        const int LMDIR_SHIFT = 25;

        //---------------------------------------------------
        const int DIR_LIMIT = 128;
        /// <summary>
        /// Default distance factor: the merge threshold is R²·9, i.e. (3R)², which is 441 for R =
        /// 7.
        /// </summary>
        const double DIST_LIMIT_CF = 9;

        /// <summary>
        /// Default limits for the quality ratios, each of which is lower-is-better. QUAL_LIMIT_2_4
        /// bounds the combined score q4/QUAL_LIMIT_4 + q2/QUAL_LIMIT_2.
        /// </summary>
        const double QUAL_LIMIT_1 = 2.5;
        const double QUAL_LIMIT_2 = 1.2;
        const double QUAL_LIMIT_2_4 = 1.9;
        const double QUAL_LIMIT_3 = 0.85;
        const double QUAL_LIMIT_4 = 0.6;
        const double QUAL_LIMIT_5 = 0.35;
        /// <summary>
        /// Default largest scale step tried by FindMarkers; it also sets the angle table half-width
        /// m_ir·MAX_SCALE.
        /// </summary>
        const int MAX_SCALE = 100;

        /// <summary>
        /// Default for _test_4, which adds a separate q4 cut in FindMarkers.
        /// </summary>
        const Boolean TEST_4 = false;
        //---------------------------------------------------
        RSPadM m_RSP;
        /// <summary>
        /// Amplitude grid that is searched and rendered; its indexer values are read as integers.
        /// </summary>
        MemS m_Amp;
        Int32 m_NX;
        Int32 m_NY;

        /// <summary>
        /// Optional response layer. The searches write to it only when it is non-null, and
        /// GenMrkLayers sets it and clears it again before returning.
        /// </summary>
        MemF m_R;

        //---------------------------------------------------
        Int32 m_ir; // search radius
        /// <summary>
        /// Angle-bin lookup indexed as [dx + m_dtan, dy + m_dtan], filled by InitATan2.
        /// </summary>
        Int32[,] m_atan2;
        /// <summary>
        /// Half-width of m_atan2, i.e. the largest offset it covers in each axis.
        /// </summary>
        Int32 m_dtan;

        /// <summary>
        /// CONSTRUCTORS
        /// </summary>
        /// <param name="_rsp"></param>
        //---------------------------------------------------
        public CrossMarkerSearch(RSPadM _rsp)
        {
            // Grid size comes from the pad, and layer "A" is cast to MemS. The pad is kept because
            // GenMrkLayers builds its output from it.
            m_RSP = _rsp;
            m_NX = _rsp.Grid.NX;
            m_NY = _rsp.Grid.NY;
            m_Amp = (MemS)_rsp.GetBedArray("A");
        } //CrossMarkerSearch

        /// <summary>
        /// CONSTRUCTORS
        /// </summary>
        /// <param name="_amp"></param>
        //---------------------------------------------------
        public CrossMarkerSearch(MemS _amp)
        {
            // Without a pad GenMrkLayers returns null; the searches and GetBmp need only the
            // amplitude grid.
            m_RSP = null;
            m_NX = _amp.NX;
            m_NY = _amp.NY;
            m_Amp = _amp;
        } //CrossMarkerSearch

        /// <summary>
        /// Exposes the default combined-score limit to callers.
        /// </summary>
        public static double qualLimit { get { return QUAL_LIMIT_2_4; } }

        /// <summary>
        /// Fast search finds all simple markers on all directions using triangle filters  
        /// 
        /// Fast algorithm supports only _usecenter = false
        /// 
        /// Examples:
        /// marksrch 20120824 _maxnmarkers=50 _dirlimit=127 _distlimit=9 _quallimit_1=2.5 _quallimit_2=1.1 _quallimit_2_4=1.9 _quallimit_3=0.85 _quallimit_4=0.6 _quallimit_5=0.35 _savebmp=20120824-1.bmp
        /// marksrch 20120824 _maxnmarkers=30 _usecenter=true
        /// 
        /// </summary>
        /// <param name="_maxNMarkers"></param>
        /// <param name="_R"></param>

        public MarkerInPic[] FastFindMarkers(int _maxNMarkers,
            double _R = 7, double _distlimit = DIST_LIMIT_CF,
            double _quallimit_1 = QUAL_LIMIT_1, double _quallimit_2 = QUAL_LIMIT_2,
            double _quallimit_2_4 = QUAL_LIMIT_2_4, double _quallimit_3 = QUAL_LIMIT_3,
            double _quallimit_4 = QUAL_LIMIT_4)
        {
            // Merge threshold compared with Dist2 between candidates: R²·distlimit, so 49·9 = 441
            // at defaults.
            double distlm = _R * _R * _distlimit;


            //Init dist variables____________________________________
            int maxNearRad = (int)Math.Round(_R * Math.Sqrt(0.5));
            // Ring of offsets on a circle of radius _R, with 2M offsets per quarter and four
            // quarters rotated by 90°. Rows [0,2M) hold (lj, li), [2M,4M) hold (li, −lj), [4M,6M)
            // hold (−lj, −li) and [6M,8M) hold (−li, lj). For R = 7, M = round(4.95) = 5, giving
            // 40 offsets.
            int[,] vectors = new int[8 * maxNearRad, 2];
            for (int lj = -maxNearRad; lj < maxNearRad; lj++)
            {
                // li is the other coordinate on the circle: lj = 0 gives 7 and lj = −5 gives
                // round(√24) = 5. Since li never exceeds round(R) = m_ir, every offset stays
                // inside the scan margin.
                double ldi = Math.Sqrt(_R * _R - lj * lj);
                int li = (int)Math.Round(ldi);
                vectors[lj + maxNearRad, 0] = lj;
                vectors[lj + maxNearRad, 1] = li;
                vectors[lj + 3 * maxNearRad, 0] = li;
                vectors[lj + 3 * maxNearRad, 1] = -lj;
                vectors[lj + 5 * maxNearRad, 0] = -lj;
                vectors[lj + 5 * maxNearRad, 1] = -li;
                vectors[lj + 7 * maxNearRad, 0] = -li;
                vectors[lj + 7 * maxNearRad, 1] = lj;
            }
            //_______________________________________________________


            List<MarkerInPic> foundMarkers = new List<MarkerInPic>();
            // Kept equal to foundMarkers.Count; both grow together only on a new marker.
            int nFound = 0;
            // Integer radius that sets the scan margin and the disk pass.
            m_ir = (int)Math.Round(_R); // search radius

            //current_______________________________________________
            int rad2 = m_ir * (m_ir + 1);
            // One accumulator is reused for every pass; Init must precede each pass because Add
            // only sums.
            _mstat st0 = new _mstat();


            // Pixels closer than m_ir to an edge are never centres, so every ring and disk offset
            // below indexes inside the grid.
            for (int ix = m_ir; ix < m_NX - m_ir; ix++)
            {
                for (int iy = m_ir; iy < m_NY - m_ir; iy++)
                {
                    // Zero amplitude is treated as no data: no marker is sought there, and the
                    // response is zeroed.
                    if (m_Amp[ix, iy] == 0)
                    {
                        if (m_R != null)
                            m_R[ix, iy] = 0;
                        continue;
                    }

                    if (ix - m_ir < 0 || ix + m_ir >= m_NX ||
                        iy - m_ir < 0 || iy + m_ir >= m_NY)
                        break;//______________________

                    // Collects the brightest ring sample at radius R and R/2, which later caps the
                    // disk samples that count.
                    Int32 alim = 0;

                    st0.Init();

                    // Ring pass: each sample is compared with its point mirror through the centre
                    // and with the sample at half the offset. Get1 divides the squared mismatches
                    // by the ring's spread, so q1 is small when the pattern is point-symmetric and
                    // constant along each ray.
                    for (int idir = 0; idir < 8 * maxNearRad; idir++)
                    {
                        int x = vectors[idir, 0];
                        int y = vectors[idir, 1];
                        int v1in = m_Amp[ix + x, iy + y];
                        // Half offsets use integer division, truncating toward zero: offset (5,
                        // −5) samples (2, −2).
                        int v2in = m_Amp[ix + x / 2, iy + y / 2];
                        alim = Math.Max(alim, Math.Max(v1in, v2in));
                        st0.Add(v1in, m_Amp[ix - x, iy - y], v2in);
                    }

                    double q1 = st0.Get1();
                    if (q1 > _quallimit_1)
                        continue;

                    // Adds one eighth of headroom: a ring maximum of 800 gives alim = 900.
                    alim += alim/8;
                    st0.Init();
                    // Disk pass over r² ≤ m_ir(m_ir+1); for m_ir = 7 that is r² ≤ 56, so (7,2) is
                    // in and (7,3) is out. Pairs with a sample above alim are skipped. When only
                    // the half-offset sample is too bright, Add1 keeps the symmetry term but drops
                    // the scale term.
                    for (int ji = -m_ir; ji <= m_ir; ji++)
                    {
                        for (int jj = -m_ir; jj <= m_ir; jj++)
                        {
                            int dist_curr = ji * ji + jj * jj;
                            if (dist_curr > rad2)
                                continue;

                            double vin = m_Amp[ix + ji, iy + jj];
                            double vout = m_Amp[ix - ji, iy - jj];
                            double vcurr = m_Amp[ix + ji / 2, iy + jj / 2];

                            if (vin <= alim && vout <= alim)
                            {
                                if (vcurr <= alim)
                                {
                                    st0.Add(vin, vout, vcurr);
                                }
                                else
                                    st0.Add1(vin, vout);
                            }
                        }
                    }
                    // The same ratio as q1, taken over the disk.
                    double q2 = st0.Get1();

                    // Response when m_R is set: 1000/q2, or 1000000 when q1 is near zero.
                    if (m_R != null)
                        m_R[ix, iy] = (float)(q1<0.001? 1000000:1000/q2);

                    if (q2 > _quallimit_2)
                        continue;

                    // Mean of the accepted disk samples, used as the split point below; GetAvg
                    // gives 10000 when none were accepted.
                    double avgo = st0.GetAvg();

                    // Splits disk pixels that are not above alim (centre excluded) into those at
                    // or above the mean and those below it, summing deviations and their squares
                    // for each side.
                    double avgmax = 0, avgmin = 0;
                    double sigmax = 0, sigmin = 0;
                    int nmax = 0, nmin = 0;
                    for (int ji = -m_ir; ji <= m_ir; ji++)
                    {
                        for (int jj = -m_ir; jj <= m_ir; jj++)
                        {
                            if (ji == 0 && jj == 0)
                                continue;
                            int dist_curr = ji * ji + jj * jj;
                            if (dist_curr > rad2)
                                continue;

                            double vc = m_Amp[ix + ji, iy + jj];
                            if (vc > alim)
                                continue;

                            double vrel = vc - avgo;
                            if (vrel >= 0)
                            {
                                avgmax += vrel;
                                sigmax += vrel * vrel;
                                nmax++;
                            }
                            else
                            {
                                avgmin += vrel;
                                sigmin += vrel * vrel;
                                nmin++;
                            }
                        }
                    }
                    // Both sides must be non-empty, since the means below divide by their counts.
                    if (nmax == 0 || nmin == 0)
                        continue;

                    avgmax /= nmax;
                    // Population standard deviation of each side from E[v²] − E[v]², floored at 0
                    // against rounding.
                    sigmax = Math.Sqrt(Math.Max(0, sigmax / nmax - avgmax * avgmax));

                    avgmin /= nmin;
                    sigmin = Math.Sqrt(Math.Max(0, sigmin / nmin - avgmin * avgmin));

                    // q3 is the dark side's mean over the bright side's mean in absolute
                    // amplitude, with avgo added back; means 300 and 900 give 0.33, under the 0.85
                    // default.
                    double q3 = (avgmin + avgo) / (avgmax + avgo);
                    // q4 is the spread within the sides over the gap between their means, so it is
                    // small for two clean levels.
                    double q4 = (sigmax + sigmin)/(avgmax-avgmin);

                    // Each term is scaled by its own limit, so q4 = 0.3 and q2 = 0.6 at defaults
                    // give 0.5 + 0.5 = 1.0 < 1.9. The same value is the ranking key cval.
                    double qrelt = q4/_quallimit_4 + q2/_quallimit_2;

                    if (q3 >= _quallimit_3)
                        continue;

                    if (qrelt >= _quallimit_2_4)
                        continue;

                    // The fast path has no direction analysis, so da, db and val5 are 0 and rad is
                    // the fixed m_ir.
                    MarkerInPic outpoint = new MarkerInPic()
                    {
                        ix = ix,
                        iy = iy,
                        da = 0,
                        db = 0,
                        val = qrelt,
                        val1 = q1,
                        val2 = q2,
                        val3 = q3,
                        val4 = q4,
                        val5 = 0,
                        cval = qrelt,
                        rad = m_ir,
                        alim = (int)avgo
                    };

                    // Only the first earlier marker within distlm is checked. The slot keeps
                    // whichever of the two has the lower cval, so a candidate near two markers
                    // affects just one of them.
                    Boolean isnew = true;
                    for (int lk = 0; lk < nFound; lk++)
                    {
                        if (foundMarkers[lk].Dist2(ref outpoint) < distlm)
                        {
                            if (foundMarkers[lk].cval > outpoint.cval)
                                foundMarkers[lk] = outpoint;
                            isnew = false;
                            break;
                        }
                    }
                    if (isnew)
                    {
                        foundMarkers.Add(outpoint);
                        nFound++;
                    }
                }
            }

            // Ascending cval puts the best first; at most _maxNMarkers are kept.
            foundMarkers.Sort(delegate(MarkerInPic a, MarkerInPic b) { return a.cval.CompareTo(b.cval); });
            if (nFound > _maxNMarkers)
                foundMarkers = foundMarkers.GetRange(0, _maxNMarkers);

            return foundMarkers.ToArray();
        } //FastFindMarkers
        /// <summary>
        /// search markers using varying search aperture (_maxscale) and direction averaging to within 1/_dirlimit
        /// 
        /// 
        /// It is recommended to use general marker search in <see cref="MarkersProcessing.MarkersMade"/> rather than FindMarkers()
        /// 
        /// Examples:
        /// marksrch 20120526-2 _maxnmarkers=50 _dirlimit=127 _distlimit=9 _quallimit_1=2.5 _quallimit_2=1.1 _quallimit_2_4=1.9 _quallimit_3=0.85 _quallimit_4=0.6 _quallimit_5=0.35 _savebmp=20120526-2.bmp
        /// marksrch 20120824 _maxnmarkers=10 _distlimit=9 _quallimit_1=2.5 _quallimit_2=1.2 _quallimit_2_4=1.9 _quallimit_3=0.85 _quallimit_4=0.6 _quallimit_5=0.35 _savebmp=20120803-1.bmp
        /// marksrch 20120824 _maxnmarkers=30 _usecenter=true
        /// marksrch 20120824 _maxnmarkers=50 _R=3.6 _dirlimit=127 _distlimit=9 _quallimit_1=2.5 _quallimit_2=1.1 _quallimit_2_4=1.9 _quallimit_3=0.85 _quallimit_4=0.6 _quallimit_5=0.35 _maxscale=100 _test_4=false  _savebmp=20120824-2.bmp
        /// </summary>
        /// <param name="_maxNMarkers"></param>
        /// <param name="_R"></param>
        /// <param name="_usecenter"></param>
        /// <param name="_dirlimit"></param>
        /// <param name="_distlimit"></param>
        /// <param name="_quallimit_1"></param>
        /// <param name="_quallimit_2"></param>
        /// <param name="_quallimit_2_4"></param>
        /// <param name="_quallimit_3"></param>
        /// <param name="_quallimit_4"></param>
        /// <param name="_quallimit_5"></param>
        /// <param name="_maxscale"></param>
        /// <param name="_test_4"></param>
        /// <returns></returns>
        public MarkerInPic[] FindMarkers(int _maxNMarkers,
            double _R = 7,
            Boolean _usecenter = false,
            Int32 _dirlimit = DIR_LIMIT, double _distlimit = DIST_LIMIT_CF,
            double _quallimit_1 = QUAL_LIMIT_1, double _quallimit_2 = QUAL_LIMIT_2,
            double _quallimit_2_4 = QUAL_LIMIT_2_4, double _quallimit_3 = QUAL_LIMIT_3,
            double _quallimit_4 = QUAL_LIMIT_4, double _quallimit_5 = QUAL_LIMIT_5,
            Int32 _maxscale = MAX_SCALE, Boolean _test_4 = TEST_4)
        {
            // Smallest accepted bin gap between the two sector boundaries; _dirlimit − dirmin is
            // the largest. 128/6 truncates to 21, so gaps 21..107 pass.
            Int32 dirmin = (Int32)(_dirlimit * 1 / 6.0); // direction limit for preliminary layer
            // Running minima of q1..q5 over all evaluated candidates, logged at the end as "Min
            // Limits". The start value 100 is printed for a ratio that was never computed.
            double qp1min = 100;
            double qp2min = 100;
            double qp3min = 100;
            double qp4min = 100;
            double qp5min = 100;
            LogWin.Default.Log.WriteLine("Search Markers NX={0}, NY={1}: Start!", m_NX, m_NY);

            // Same merge threshold as the fast search: R²·distlimit.
            double distlm = _R * _R * _distlimit;

            //Init dist variables____________________________________
            int maxNearRad = (int)Math.Round(_R * Math.Sqrt(0.5));
            int[,] vectors = new int[8 * maxNearRad, 2];
            for (int lj = -maxNearRad; lj < maxNearRad; lj++)
            {
                double ldi = Math.Sqrt(_R * _R - lj * lj);
                int li = (int)Math.Round(ldi);
                vectors[lj + maxNearRad, 0] = lj;
                vectors[lj + maxNearRad, 1] = li;
                vectors[lj + 3 * maxNearRad, 0] = li;
                vectors[lj + 3 * maxNearRad, 1] = -lj;
                vectors[lj + 5 * maxNearRad, 0] = -lj;
                vectors[lj + 5 * maxNearRad, 1] = -li;
                vectors[lj + 7 * maxNearRad, 0] = -li;
                vectors[lj + 7 * maxNearRad, 1] = lj;
            }
            //_______________________________________________________


            List<MarkerInPic> foundMarkers = new List<MarkerInPic>();
            int nFound = 0;
            m_ir = (int)Math.Round(_R); // search radius

            // Must run before any m_atan2 lookup. Its half-width m_ir·_maxscale covers the largest
            // disk radius, imscale·m_ir/4, that the scale loop can reach.
            InitATan2(m_ir, _maxscale); //init func atan2

            //current_______________________________________________
            _mstat st0 = new _mstat();

            // Indexed by m_atan2 bins 0..LMDIR-1, so the array always covers that range.
            Double[] avgdir = new double[Math.Max(_dirlimit, LMDIR)];
            // Radius bound of the base disk, as in the fast search.
            int rad2 = m_ir * (m_ir + 1);
            for (int ix = m_ir; ix < m_NX - m_ir; ix++)
            {
                // Progress is reported once per column.
                LogWin.SetProgressAndStatus(ix, m_NX, "Search Markers");

                for (int iy = m_ir; iy < m_NY - m_ir; iy++)
                {
                    if (m_Amp[ix, iy] == 0)
                    {
                        if (m_R != null)
                            m_R[ix, iy] = 0;
                        continue;
                    }

                    // Records whether any scale so far accepted this pixel.
                    Boolean isfound = false;
                    // Scale steps grow by 3/2 with integer truncation: 3, 4, 6, 9, 13, 19, 28, 42,
                    // 63, 94 for _maxscale = 100. Scales 3, 4 and 6 are always tried; from 9 on,
                    // the loop stops unless an earlier scale accepted the pixel.
                    for (int imscale = 3; imscale <= _maxscale; imscale = imscale * 3 / 2)
                    {
                        if (imscale > 6)
                        {
                            if (!isfound)
                                break;
                        }

                        // Effective radius in pixels, with scale 4 as the base: m_ir = 7 gives 5,
                        // 7, 10 and 15 for scales 3, 4, 6 and 9.
                        Int32 ir = imscale * m_ir / 4; // search radius

                        // Larger scales only reach farther, so once one leaves the grid the
                        // remaining scales are abandoned.
                        if (ix - ir < 0 || ix + ir >= m_NX ||
                            iy - ir < 0 || iy + ir >= m_NY)
                            break;//______________________

                        Int32 alim = 0;

                        st0.Init();

                        // Same ring test as the fast search, with offsets scaled by imscale/4 and
                        // half offsets by imscale/8.
                        for (int ii = 0; ii < 8 * maxNearRad; ii++)
                        {
                            int x = vectors[ii, 0];
                            int y = vectors[ii, 1];
                            int v1in = m_Amp[ix + x * imscale / 4, iy + y * imscale / 4];
                            int v2in = m_Amp[ix + x * imscale / 8, iy + y * imscale / 8];
                            alim = Math.Max(alim, Math.Max(v1in, v2in));
                            st0.Add(v1in, m_Amp[ix - x * imscale / 4, iy - y * imscale / 4], v2in);
                        }

                        // One eighth of headroom, as in the fast search.
                        alim += alim/8;

                        // Get adds n·mean²/1024 to the mismatches before dividing by the spread,
                        // so a weak pattern on a high background scores worse than with Get1.
                        double q1 = st0.Get();
                        qp1min = Math.Min(q1, qp1min);

                        if (q1 > _quallimit_1)
                            continue;
                        //_________________________________________________________________________________



                        st0.Init();

                        // The disk keeps the base m_ir sample pattern stretched by imscale/4, so
                        // it has the same sample count at every scale and is sparse at large ones.
                        for (int ji = -m_ir; ji <= m_ir; ji++)
                        {
                            for (int jj = -m_ir; jj <= m_ir; jj++)
                            {
                                int dist_curr = ji * ji + jj * jj;
                                if (dist_curr > rad2)
                                    continue;

                                double vin = m_Amp[ix + imscale * ji / 4, iy + imscale * jj / 4];
                                double vout = m_Amp[ix - imscale * ji / 4, iy - imscale * jj / 4];
                                double vcurr = m_Amp[ix + imscale * ji / 8, iy + imscale * jj / 8];

                                if (vin <= alim && vout <= alim)
                                {
                                    if (vcurr <= alim)
                                    {
                                        st0.Add(vin, vout, vcurr);
                                    }
                                    else
                                        st0.Add1(vin, vout);
                                }
                            }
                        }
                        double q2 = st0.Get();
                        if (m_R != null)
                            m_R[ix, iy] = (float)(q1 < 0.001 ? 1000000 : 1000 / q2);

                        qp2min = Math.Min(q2, qp2min);
                        if (q2 > _quallimit_2)
                            continue;



                        // Mean of the accepted disk samples; the angular histogram and side split
                        // below are taken relative to it.
                        double avgmarker = st0.GetAvg();

                        st0.Init();

                        for (int ji = 0; ji < avgdir.Length; ji++)
                        {
                            avgdir[ji] = 0;
                        }

                        // Bound for the full-resolution disk of radius ir used from here on.
                        int rad2x = ir * (ir + 1);

                        // Angular histogram: each full-resolution disk pixel below alim adds its
                        // deviation from avgmarker to the bin of its axis. Opposite pixels share a
                        // bin, so a cross with bright and dark opposite sectors gives runs of
                        // positive and negative bins.
                        for (int ji = -ir; ji <= ir; ji++)
                        {
                            for (int jj = -ir; jj <= ir; jj++)
                            {
                                if (ji == 0 && jj == 0)
                                    continue;
                                Int32 dist_curr = ji * ji + jj * jj;
                                if (dist_curr > rad2x)
                                    continue;

                                double vc = m_Amp[ix + ji, iy + jj];
                                if (vc < alim)
                                    avgdir[m_atan2[ji + m_dtan, jj + m_dtan]] += vc - avgmarker;
                            }
                        }

                        int ma1, ma2;

                        // ma1 and ma2 are the boundary bins at the lowest and highest points of
                        // the running deviation sum.
                        GetBnd(avgdir, out ma1, out ma2);

                        // Bin distance between the boundaries: ma1 = 10 and ma2 = 70 give 60,
                        // which is inside 21..107 at defaults.
                        int ibound = Math.Abs(ma1 - ma2);
                        if (ibound < dirmin || ibound > _dirlimit - dirmin)
                            continue;

                        double avgmax = 0, avgmin = 0;
                        double sigmax = 0, sigmin = 0;
                        int nmax = 0, nmin = 0;
                        double nwrong = 0;

                        for (int ji = -ir; ji <= ir; ji++)
                        {
                            for (int jj = -ir; jj <= ir; jj++)
                            {
                                if (ji == 0 && jj == 0)
                                    continue;
                                Int32 dist_curr = ji * ji + jj * jj;
                                if (dist_curr > rad2x)
                                    continue;
                                double vc = m_Amp[ix + ji, iy + jj];

                                if (vc > alim)
                                    continue;

                                double vrel = vc - avgmarker;

                                // Bin offset from each boundary, wrapped by the mask _dirlimit − 1
                                // (modulo 128 at the default). A value under 4 means the bin is in
                                // ma−1..ma+2; those pixels, lying along a boundary, are left out
                                // of every sum.
                                int ibnds1 = m_atan2[ji + m_dtan,jj + m_dtan] - ma1 + 1 & _dirlimit - 1;
                                int ibnds2 = m_atan2[ji + m_dtan, jj + m_dtan] - ma2 + 1 & _dirlimit - 1;
                                if (ibnds1 >= 4 && ibnds2 >= 4)
                                {
                                    // The three-way XOR is true when the bin lies on the arc from
                                    // ma1 (exclusive) up to ma2 (inclusive), wrapping past the
                                    // last bin when ma1 > ma2. For example, ma1 = 100 and ma2 = 20
                                    // cover 101..127 and 0..20. Because the running sum climbs
                                    // from its minimum to its maximum across that arc, the arc
                                    // carries a net positive deviation.
                                    if (ma1 < ma2 ^
                                        m_atan2[ji + m_dtan, jj + m_dtan] > ma1 ^
                                        m_atan2[ji + m_dtan, jj + m_dtan] <= ma2)
                                    {
                                        // Inside the bright arc, bright pixels feed the max side
                                        // and dark ones count as wrong. Outside it the reverse
                                        // holds, and zero deviations count as dark.
                                        if (vrel >= 0)
                                        {
                                            avgmax += vrel;
                                            sigmax += vrel * vrel;
                                            nmax++;
                                        }
                                        else
                                        {
                                            nwrong++;
                                        }
                                    }
                                    else if (vrel > 0)
                                    {
                                        nwrong++;
                                    }
                                    else
                                    {
                                        avgmin += vrel;
                                        sigmin += vrel * vrel;
                                        nmin++;
                                    }
                                }
                            }
                        }
                        // Both sides need samples before their means can be formed.
                        if (nmax == 0 || nmin == 0)
                            continue;

                        avgmax /= nmax;
                        sigmax = Math.Sqrt(Math.Max(0, sigmax / nmax - avgmax * avgmax));

                        avgmin /= nmin;
                        sigmin = Math.Sqrt(Math.Max(0, sigmin / nmin - avgmin * avgmin));

                        // Same contrast and spread ratios as in the fast search, using only pixels
                        // away from the boundaries.
                        double q3 = (avgmin + avgmarker)/(avgmax+avgmarker);
                        double q4 = (sigmax + sigmin)/(avgmax-avgmin);

                        // With _usecenter, cval is scaled by 0.2 plus the larger normalised offset
                        // from the image centre. In a 1000×1000 grid the centre gives 0.2, and ix
                        // = 900, iy = 500 gives 0.2 + 800/1000 = 1.0, so central markers rank
                        // first.
                        double ampComplx = _usecenter?0.2 + 
                            Math.Max(Math.Abs(2*ix - m_NX), Math.Abs(2*iy - m_NY))/(double)Math.Max(m_NX,m_NY)
                            :1.0;

                        // Misplaced-pixel count normalised by 4·ir^1.5. For ir = 7 that is about
                        // 74.1, so at the 0.35 default at most 25 wrong pixels pass.
                        double q5 = nwrong / (4 * ir * Math.Sqrt(ir));

                        qp3min = Math.Min(q3, qp3min);
                        qp4min = Math.Min(q4, qp4min);
                        qp5min = Math.Min(q5, qp5min);

                        // Combined score as in the fast search; cval is this times ampComplx.
                        double qrelt = q4 / _quallimit_4 + q2 / _quallimit_2;

                        if (q3 >= _quallimit_3)
                            continue;
                        // The separate q4 cut applies only when _test_4 is set; otherwise q4 acts
                        // only through qrelt.
                        if (_test_4)
                            if (q4 >= _quallimit_4)
                                continue;

                        if (qrelt >= _quallimit_2_4)
                            continue;

                        if (q5 >= _quallimit_5)
                            continue;

                        // Lets scales above 6 be tried for this pixel; each accepted scale yields
                        // its own candidate for the merge below.
                        isfound = true;

                        // da and db keep the boundary bins, which GenMrkLayers draws as lines; rad
                        // is this scale's radius.
                        MarkerInPic outpoint = new MarkerInPic()
                        {
                            ix = ix, 
                            iy = iy,
                            da =  ma1,
                            db = ma2,
                            val = qrelt,
                            val1 = q1,
                            val2 = q2,
                            val3 = q3,
                            val4 = q4,
                            val5 = q5,
                            cval = qrelt * ampComplx,
                            rad = ir,
                            alim = (int)avgmarker
                        };

                        Boolean isnew = true;
                        for (int lk = 0; lk < nFound; lk++)
                        {
                            if (foundMarkers[lk].Dist2(ref outpoint) < distlm)
                            {
                                // For a single-marker search, a candidate at the same X and Y
                                // replaces the stored one even without a lower cval, so the last
                                // accepted scale at that pixel wins. Otherwise the lower cval is
                                // kept.
                                if (_maxNMarkers != 1)
                                {
                                    if (foundMarkers[lk].cval > outpoint.cval)
                                        foundMarkers[lk] = outpoint;
                                }
                                else
                                {
                                    if (foundMarkers[lk].X == outpoint.X && foundMarkers[lk].Y == outpoint.Y)
                                        foundMarkers[lk] = outpoint;
                                    else if (foundMarkers[lk].cval > outpoint.cval)
                                        foundMarkers[lk] = outpoint;
                                }
                                isnew = false;
                                break;
                            }
                        }
                        if (isnew)
                        {
                            foundMarkers.Add(outpoint);
                            nFound++;
                        }
                    }
                }
            }
            // Logs the number of distinct candidates before truncation.
            LogWin.Default.Log.WriteLine("Search Markers pres={0}, _maxNMarkers={1}: Ready!", nFound, _maxNMarkers);
            LogWin.Default.Log.WriteLine("Min Limits: {0}, {1}, {2}, {3}, {4}", qp1min, qp2min, qp3min, qp4min, qp5min);
            //sort and find maxNMarkers markers
            foundMarkers.Sort(delegate(MarkerInPic a, MarkerInPic b) { return a.cval.CompareTo(b.cval); });

            // After the ascending sort, only the best _maxNMarkers remain.
            if (nFound > _maxNMarkers)
                foundMarkers = foundMarkers.GetRange(0, _maxNMarkers);

            foreach (MarkerInPic markinpic in foundMarkers)
            {
                LogWin.Default.Log.WriteLine(markinpic.ToString());
            }

            ((IProgress)LogWin.Default).SetProgress(0);
            ((IProgress)LogWin.Default).SetText("Ready");

            return foundMarkers.ToArray();
        } //FindMarkers
        //-------------------------------------------------------------------------
        //Init
        private void InitATan2(int m_ir, int MAX_SCALE)
        {
            // The parameters shadow the field and constant of the same names, and the table is
            // sized from the arguments: 7·100 = 700 gives a 1401×1401 table.
            m_dtan = m_ir * MAX_SCALE;
            int ndtan = 2 * m_dtan + 1;
            m_atan2 = new int[ndtan, ndtan];
            for (int ii = -m_dtan; ii <= m_dtan; ii++)
            {
                for (int ji = -m_dtan; ji <= m_dtan; ji++)
                {
                    // Only the centre cell is skipped and keeps bin 0.
                    if (ii == 0 && ji == 0)
                        continue;
                    // The angle θ = atan2(ji, ii) in [−π, π] becomes round(θ/π·128) in −128..128.
                    // Taking it modulo 128 and shifting negatives up gives bins 0..127 in which
                    // opposite offsets match: (1,0) and (−1,0) both give 0, and (0,1) and (0,−1)
                    // both give 64.
                    Int32 ia = (Int32)Math.Round(Math.Atan2(ji, ii) / Math.PI * LMDIR) % LMDIR;
                    if (ia < 0)
                        ia += LMDIR;
                    m_atan2[ii + m_dtan, ji + m_dtan] = ia;
                }
            }
        }
        //***************
        //**********************************************
        public RSPadM GenMrkLayers(MarkerInPic[] _foundmarkers, String _savebmp)
        {
            // Needs the source pad, so an instance built from a bare MemS returns null.
            if (m_RSP == null)
                return null;

            // New pad on the same grid, carrying the user mask and amplitude layers from the
            // source plus a new target mask and a float layer "R".
            RSPadM rpad = new RSPadM(m_RSP.Grid);
            rpad.AddBedB("bUserMask", m_RSP.GetBedBitMask("bUserMask"));
            rpad.AddBedA("A", m_RSP.GetBedArray("A"));

            BitMask mmask = rpad.AddBedB("bTarget");
            // m_R points at the new layer only until the end of this method.
            m_R = rpad.AddBedF("R");

            int ix;
            int iy;
            foreach (MarkerInPic marker in _foundmarkers)
            {
                ix = marker.ix;
                iy = marker.iy;
                // Boundary bins back to radians: bin 64 gives π/2, a vertical line.
                double di = marker.da * Math.PI / LMDIR;
                double de = marker.db * Math.PI / LMDIR;
                // Each marker gets a circle of radius 32 sampled every 0.03 rad (about 210
                // points). It also gets two 65-pixel lines through its centre along da and db,
                // with negative radii drawing the opposite half.
                Int32 r = 32;
                for (double dd = 0; dd < 2 * Math.PI; dd += 0.03)
                    VSet(mmask, ix, iy, r, dd);
                for (int ir = -r; ir <= r; ir++)
                {
                    VSet(mmask, ix, iy, ir, di);
                    VSet(mmask, ix, iy, ir, de);
                }

            }
            // The image is written only when a path is given.
            if (_savebmp != null)
                SaveBmp(_savebmp, mmask);

            // Detaches the response layer so later searches stop writing to it.
            m_R = null;

            return rpad;
        } //GenMrkLayers
        //___________________________________________
        private void SaveBmp(String _savebmp, BitMask mmask)
        {
            // The bitmap is disposed after saving.
            using (var img = new Bitmap(m_NX, m_NY, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                // Rows are flipped so iy = 0 lands on the bottom row of the image.
                for (int ix = 0; ix < m_NX; ix++)
                {
                    for (int iy = 0; iy < m_NY; iy++)
                    {
                        int idx = m_Amp[ix, iy];

                        // Square-root contrast: amplitude 10000 maps to √32768 ≈ 181, about 19844
                        // or more saturates at 255, and negatives map to 0.
                        idx = (Int32)Math.Min(Math.Sqrt(Math.Max(idx, 0) * 3.2768), 255);
                        Color v = Color.FromArgb(idx, idx, idx);
                        // Marker mask pixels override the grey value with red.
                        if (mmask != null)
                            if (mmask[ix, iy])
                                v = Color.Red;

                        { img.SetPixel(ix, m_NY - 1 - iy, v); }
                    }
                }
                System.Console.WriteLine("Saving {0}", _savebmp);
                
                // Encoded as PNG whatever extension the path carries.
                img.Save(_savebmp, System.Drawing.Imaging.ImageFormat.Png);
            }
        } //SaveBmp

        /// <summary>
        /// Returns a new bitmap owned by the caller, with the same grey mapping and vertical flip
        /// as SaveBmp; panInverted also mirrors it left to right.
        /// </summary>
        public Bitmap GetBmp(Boolean panInverted)
        {
            Bitmap img = new Bitmap(m_NX, m_NY, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int ix = 0; ix < m_NX; ix++)
            {
                for (int iy = 0; iy < m_NY; iy++)
                {
                    int iyi = m_NY - iy - 1;

                    int idx = m_Amp[ix, iy];

                    idx = (Int32)Math.Min(Math.Sqrt(Math.Max(idx, 0) * 3.2768), 255);
                    Color v = Color.FromArgb(idx, idx, idx);
                    // idx is 0 only for amplitudes of 0 or below, since any positive integer maps
                    // to at least √3.2768 ≈ 1.8, truncated to 1.
                    if (idx == 0) v = Color.Yellow;
                    if (panInverted)
                        img.SetPixel(m_NX-1 - ix, iyi, v);
                    else
                        img.SetPixel(ix, iyi, v);
                }
            }
            return img;
        }

        /// <summary>
        /// Same rendering for any MemS, sized from its own NX and NY.
        /// </summary>
        public static Bitmap GetBmp(MemS amp, Boolean panInverted)
        {
            int nx = amp.NX;
            int ny = amp.NY;
            Bitmap img = new Bitmap(nx, ny, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int ix = 0; ix < nx; ix++)
            {
                for (int iy = 0; iy < ny; iy++)
                {
                    int iyi = ny - iy - 1;

                    int idx = amp[ix, iy];

                    idx = (Int32)Math.Min(Math.Sqrt(Math.Max(idx, 0) * 3.2768), 255);
                    Color v = Color.FromArgb(idx, idx, idx);
                    if (idx == 0) v = Color.Yellow;
                    if (panInverted)
                        img.SetPixel(nx - 1 - ix, iyi, v);
                    else
                        img.SetPixel(ix, iyi, v);
                }
            }
            return img;
        }

        //***************
        private void VSet(BitMask mmask, Int32 ix, Int32 iy, Int32 R, double v)
        {
            // Rounded polar offset from (ix, iy); points that fall outside the grid are dropped.
            int ixv = (int)Math.Round(R * Math.Cos(v));
            int iyv = (int)Math.Round(R * Math.Sin(v));
            if (InPic(ix + ixv, iy + iyv))
                mmask.SetBit(ix + ixv, iy + iyv);
        }
        //___________________________________

        private bool InPic(Int32 x, Int32 y)
        {
            return x >= 0 && x < m_NX && y >= 0 && y < m_NY;
        }
        //............
        static void GetBnd(double[] arr, out Int32 a, out Int32 b)
        {
            // The mean is taken over nonzero bins only, and empty bins take no part in either
            // pass.
            Int32 len = arr.Length;
            Int32 imax = 0;
            double avg = 0;
            foreach (double vi in arr)
            {
                double v = vi;
                if (v != 0)
                {
                    imax++;
                    avg += v;
                }
            }
            if (imax != 0)
                avg /= imax;

            // Running sum of deviations from that mean: a is where it is lowest and b where it is
            // highest, with the first extreme kept. Both extremes start at 0, so a or b stays 0 if
            // the sum never goes below or above zero. For bins 5, −5, −5, 5 the sums are 5, 0, −5,
            // 0, so b = 0, a = 2, and the arc after a wrapping to b holds the positive bins 3 and
            // 0.
            a = b = 0;
            double R1min = 0;
            double R1max = 0;
            double R1 = 0;
            for (Int32 ii = 0; ii < len; ii++)
            {
                double v = arr[ii];
                if (v != 0)
                {
                    R1 += (v - avg);
                    if (R1 < R1min)
                    {
                        R1min = R1;
                        a = ii;
                    }
                    if (R1 > R1max)
                    {
                        R1max = R1;
                        b = ii;
                    }
                }
            }
        }
        //***************

        class _mstat
        {
            /// <summary>
            /// m_s1 and m_s2 sum values and squares, m_ssym sums squared differences from the
            /// mirrored sample, m_sscl sums squared differences from the half-offset sample, and
            /// m_np counts samples.
            /// </summary>
            double m_s1;
            double m_s2;
            double m_ssym;
            double m_sscl;
            int m_np;

            internal void Init()
            {
                m_s1 = m_s2 = m_ssym = m_sscl = 0;
                m_np = 0;
            }

            internal void Add(double _m, double _ms, double _mc)
            {
                m_s1 += _m;
                m_s2 += _m * _m;
                m_ssym += (_m - _ms) * (_m - _ms);
                m_sscl += (_m - _mc) * (_m - _mc);
                m_np++;
            }
            /// <summary>
            /// Like Add but without a half-offset sample, so the scale term is not increased.
            /// </summary>
            internal void Add1(double _m, double _ms)
            {
                m_s1 += _m;
                m_s2 += _m * _m;
                m_ssym += (_m - _ms) * (_m - _ms);
                m_np++;
            }

            internal double Get()
            {
                // s0 = (Σm)²/n, so m_s2 − s0 is n times the variance, floored at 1e−6 so a flat
                // patch does not divide by zero. The extra s0/(32·32) equals n·mean²/1024.
                double s0 = m_s1 * m_s1 / m_np;
                double sigma = Math.Max(m_s2 - s0, 0.000001);
                return (m_ssym + m_sscl + s0 / (32 * 32)) / sigma;
            }

            internal double Get1()
            {
                // Same ratio as Get without the mean term; used by the fast search.
                double s0 = m_s1 * m_s1 / m_np;
                double sigma = Math.Max(m_s2 - s0, 0.000001);
                return (m_ssym + m_sscl) / sigma;
            }

            internal double GetAvg()
            {
                // Falls back to 10000 when no sample was added.
                return m_np!=0?m_s1 / m_np:10000;
            }


        }

    }
}
