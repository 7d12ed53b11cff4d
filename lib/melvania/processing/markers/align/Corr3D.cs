using System;
using System.Collections.Generic;

using System.Linq;

namespace melvania.processing.markers.align
{
    using norlania.lib.math.geom;
    //--------------------------------------------
    internal class Corr3D
    {  //construct correspoindence between two sets of 3d points
        //that may have different orientations
        //NOTE: this uses some very heuristic approach, since
        //error in positioning marker location yield wrong direction
        //measurements...
        // returns index pairs:
        // u(x): O1[u[i,0]] -> O2[u[i,1]]
        static public int[,] GetCorr(
              List<VD3> _P1
            , List<VD3> _P2
            , double _dlim
            , double _vlim
            , bool _setUnit
            , out double _unitCf
            )
        {
            // Defaults to no rescaling; it stays 1 when _setUnit is true or no scaled trial beats
            // the unscaled match.
            _unitCf = 1;
            int[,] rC = GetCorr(_P1, _P2, _dlim, _vlim);
            if(_setUnit) return rC;

            // Each factor rescales _P1 before matching; the trial giving the most pairs wins, so
            // with equal counts the unscaled or earlier factor is kept.
            double[] units = { 1000, 25400, 304800, 1000000 };//mm, in, ft, km
            foreach (var cf in units)
            {
                List<VD3> P1u = _P1.ConvertAll(a => a * cf);
                int[,] rU = GetCorr(P1u, _P2, _dlim, _vlim);
                // rU.Length counts array elements, twice the pair count, so comparing lengths
                // compares pair counts.
                if (rU != null && (rC == null || rU.Length > rC.Length))
                {
                    rC = rU;
                    _unitCf = cf;
                }
            }
            return rC;
        }
        // returns index pairs:
        // u(x): O1[u[i,0]] -> O2[u[i,1]]
        static public int[,] GetCorr(List<VD3> _P1, List<VD3> _P2
            , double _dlim, double _vlim
            )
        {
            int N1 = _P1.Count;
            int N2 = _P2.Count;
            int[,] IDX = null;
            //---- get Normalized Angle-arranged Ft1[] and Ft2[]
            SIID[] FT1 = GetMrkLen1(_P1);
            SIID[] FT2 = GetMrkLen1(_P2);
            //---- construct all the pairs, for which dist in Ft1[] and Ft2[] are less than dlim,
            //---- with additional check of vertical disp, if vlim > 0
            SIID[] Cr = GetCorres(FT1, FT2, _dlim, _vlim, N2);
            // Graph vertices are candidate matches i1*N2+i2, so with N1=5 and N2=4 there are 20
            // vertices, index 13 meaning 3 -> 1.
            int nm = N1 * N2;
            int nc = Cr.Length;
            // ps is a CSR-style row index: edges of vertex v are Cr[ps[v]..ps[v+1]), which needs
            // Cr sorted by b and ps[nm] set to nc.
            int[] ps = new int[nm + 1];
            double[] vav = new double[nm];
            int c = 0;//cur index in corr[]
            int m = 0;//max number of corresp in a row
            for (int v = 0; v < nm; v++)
            {
                ps[v] = c;
                vav[v] = 0.0;
                // vav[v] sums the weights of all edges leaving v and is the seed priority.
                while (c < nc && Cr[c].b == v)
                    vav[v] += Cr[c++].v;
                m = Math.Max(m, c - ps[v]);
            }
            ps[nm] = nc;
            //---- run clear-maximal clique through
            //---- record the matching with the maximum "summ weitgh" path
            bool[] clr = new bool[nm];
            // vortices still not handles in iterations
            bool[] bth = new bool[nm];
            // tested against in current iteration
            bool[] sel = new bool[nm];
            // selected in current iteration
            for (int v = 0; v < nm; v++)
            {
                clr[v] = true;
            }
            // One extra slot because a clique holds the seed plus at most m neighbours.
            int[] cli = new int[m + 1];
            // set of vortixes for a new maximal clique
            int[] tst = new int[m];
            // set of variants already in current clique, used for possible extension
            double mxw = 0;
            // Each pass grows one clique from the heaviest remaining seed, keeps it if its weight
            // is at least the best so far, then retires its vertices.
            while (true)
            { // find new vortix to start
                for (int v = 0; v < nm; v++) bth[v] = sel[v] = false;
                double t = 0;
                int no = -1;
                for (int v = 0; v < nm; v++)
                {
                    if (clr[v] && vav[v] > t)
                    {
                        t = vav[v];
                        no = v;
                    }
                }
                // Stops when no still-open vertex has positive remaining weight.
                if (no < 0) break;
                int nc1 = 1;
                cli[0] = no;
                bth[no] = sel[no] = true;
                // now extend this clique
                for (int k = 0; k < 2; k++)
                {
                    int nt = 0;
                    for (int v = ps[no]; v < ps[no + 1]; v++)
                    {
                        int w = Cr[v].a;
                        bool b = clr[w];
                        if (k != 0)
                        {
                            if (!b)
                            {
                                // count number of neighbors
                                int nn = 0;
                                for (int u = ps[w]; u < ps[w + 1]; u++)
                                {
                                    if (sel[Cr[u].a])
                                        nn++;
                                }
                                if (nn == nc1)
                                    b = true;
                            }
                            else
                                b = false;
                        }
                        if (b)
                        {
                            tst[nt++] = w;
                            bth[w] = true;
                        }
                    }
                    while (true)
                    {
                        t = 0;
                        int nm2 = -1;
                        // find the vertix, that ads maximal weight to the collection
                        for (int v = 0; v < nt; v++)
                        {
                            double vw = 0;
                            int i = tst[v];
                            if (sel[i])
                                continue;
                            for (int j = ps[i]; j < ps[i + 1]; j++)
                            {
                                if (bth[Cr[j].a])
                                    vw += Cr[j].v; // add the alternative weight
                            }
                            if (vw > t)
                            { // better than currently selected
                                t = vw;
                                nm2 = i;
                            }
                        }
                        // add it to selected,
                        // clean excludable from both, selecvel and tested lists
                        if (nm2 < 0)
                        { // the list is clean
                            break;
                        }
                        sel[nm2] = true;
                        cli[nc1++] = nm2;
                        int nt2 = 0;
                        // remove all that do not conform to nm2
                        for (int v = 0; v < nt; v++)
                        { // process list if its candidates
                            int w = tst[v]; // index to the tested
                            bool b = sel[w];
                            if (!b)
                            {
                                for (int i = ps[w]; i < ps[w + 1]; i++)
                                {
                                    if (Cr[i].a == nm2)
                                    { // the match found (w - nm2)
                                        b = true;
                                        break;
                                    }
                                }
                            }
                            if (b)
                                tst[nt2++] = w; // keep it
                            else
                                bth[w] = false; // release from the current path
                        }
                        nt = nt2; // recreated with additional member
                    }
                }

                // Each internal edge is counted from both ends, so cw is twice the clique weight;
                // the comparison with mxw is unaffected.
                double cw = 0;
                for (int i = 0; i < nc1; i++)
                {
                    int j = cli[i];
                    for (int k = ps[j]; k < ps[j + 1]; k++)
                    {
                        if (sel[Cr[k].a])
                            cw += Cr[k].v;
                    }
                }
                // With >= a later clique of equal weight replaces the earlier one.
                if (cw >= mxw)
                { // record current path
                    IDX = new int[nc1, 2];
                    for (int i = 0; i < nc1; i++)
                    {
                        int j = cli[i];
                        // Decodes the vertex index back into marker indices in the first and
                        // second set.
                        IDX[i, 0] = j / N2;
                        IDX[i, 1] = j % N2;
                    }
                    mxw = cw;
                }
                // remove current members from the rest of the search
                for (int i = 0; i < nc1; i++)
                {
                    int j = cli[i];
                    clr[j] = sel[j] = bth[j] = false;
                    for (int k = ps[j]; k < ps[j + 1]; k++)
                    {
                        // Lowers the seed priority of neighbours so later cliques favour unused
                        // evidence.
                        vav[Cr[k].a] -= Cr[k].v;
                    }
                }
                // repeat until all variants exhausted
            }
            Console.WriteLine("nmrk={0}", IDX == null ? 0 : IDX.GetLength(0));

            return IDX;
        }
        /// <summary>
        /// Orders by the vertex the edge leaves, which the ps row index relies on.
        /// </summary>
        static int CompareByB(SIID a, SIID b)
        {
            return a.b.CompareTo(b.b);
        }
        /// <summary>
        /// FT1 and FT2 must be sorted by distance; u only moves forward, so each inner scan starts
        /// at the first FT2 entry above t - dlim.
        /// </summary>
        static SIID[] GetCorres(SIID[] FT1, SIID[] FT2
            , double dlim // length diff lim
            , double vlim // vertical lim - additional check if vertical disp
            , int N2 // length of the FT2
            )
        {
            List<SIID> lc = new List<SIID>(); // to record all vds
            int u = 0;
            // benefit from already sorted lists to avoid redundant comparisions
            int N = FT1.Length;
            int M = FT2.Length;
            try
            {
                for (int i = 0; i < N; i++)
                {
                    double t = FT1[i].v;
                    double t0 = t - dlim;
                    double z1 = Math.Abs(FT1[i].dh);
                    int a1 = FT1[i].a;
                    int b1 = FT1[i].b;
                    // u moved to better match
                        for ( ; u < M; u++)
                        {
                            if (FT2[u].v > t0)
                                break;
                        }
                    // As FT1 distances only rise, once FT2 is exhausted no later FT1 entry can
                    // match.
                    if (u == M)
                        break; // no more candidate sections in F2
                    for (int j = u; j < M; j++)
                    {
                        double f;
                        f = FT2[j].v - t;
                        if (f >= dlim)
                            break; // no more candidate sections in F2
                        // Weight falls linearly with the distance difference, e.g. dlim 10 and
                        // difference 4 gives 0.6.
                        f = 1 - Math.Abs(f) / dlim; // = 0 at dist = dlim, =1 at dist = 0
                        // The vertical test reads dh, which GetMrkLen1 always sets to 0, so it
                        // never rejects or scales here.
                        if (vlim != 0)
                        {
                            double a = Math.Abs(Math.Abs(FT2[j].dh) - z1);
                            if (a > vlim)
                                continue;
                            f *= 1 - a / vlim;
                        }
                        int a2 = FT2[j].a;
                        int b2 = FT2[j].b;
                        // A segment a1-b1 matching a2-b2 is ambiguous in direction, so both
                        // orientations are added as edges in both directions.
                        lc.Add(new SIID(a1 * N2 + a2, b1 * N2 + b2, f, 0));
                        lc.Add(new SIID(a1 * N2 + b2, b1 * N2 + a2, f, 0));
                        lc.Add(new SIID(b1 * N2 + a2, a1 * N2 + b2, f, 0));
                        lc.Add(new SIID(b1 * N2 + b2, a1 * N2 + a2, f, 0));
                    }
                }
            }
            catch (Exception e)
            {
                melvania.lib.Gen.Env.WriteLine(e.Message);
                melvania.lib.Gen.Env.WriteLine(e.StackTrace);
            }
            lc.Sort(CompareByB);
            return lc.ToArray();
        }
        static SIID[] GetMrkLen1(List<VD3> M)
        {
            // this calculates distances and angles between pairs
            int N = M.Count;
            // One entry per unordered pair; N of 0 or 1 yields an empty array.
            int nn = N * (N - 1) / 2;
            SIID[] FT = new SIID[nn];
            int cc = 0;
            for (int i = 1; i < N; i++)
            { // assume matrix row-wise scan
                for (int j = 0; j < i; j++)
                {
                    VD3 e1 = M[j];
                    VD3 e2 = M[i];
                    double a, d;
                    d = e2.Dist(e1);
                    // Elevation angle of the segment; two coincident markers give d = 0 and a NaN
                    // angle.
                    a = Math.Asin((M[i].Z - e1.Z) / d);
                    FT[cc++] = new SIID(j, i, d, a);
                }
            }
            Array.Sort(FT, (SIID a, SIID b) => { return a.v.CompareTo(b.v); });
            return FT;
        }
        /// <summary>
        /// Greedy nearest matching: repeatedly takes the closest unused pair, compared by squared
        /// distance, until none is nearer than _lim.
        /// </summary>
        static internal int[,] Get3DByPos(List<VD3> P1, List<VD3> P2
            , double _lim)
        {
            List<int[]> ci = new List<int[]>(); // candidates
            int N1 = P1.Count;
            int N2 = P2.Count;
            bool[] clr1 = new bool[N1];
            bool[] clr2 = new bool[N2];
            while (true)
            { // find the closest unmatched pair
                int ni1 = -1, ni2 = -1;
                // Squared because Dist2 returns squared distances.
                double dBest = _lim * _lim;
                for (int i = 0; i < N1; i++)
                {
                    if (clr1[i])
                        continue;
                    for (int j = 0; j < N2; j++)
                    {
                        if (clr2[j])
                            continue;
                        double d = P1[i].Dist2(P2[j]);
                        if (d < dBest)
                        {
                            dBest = d;
                            ni1 = i;
                            ni2 = j;
                        }
                    }

                }
                if (ni1 < 0)
                    break;
                ci.Add(new int[] { ni1, ni2 });
                clr1[ni1] = clr2[ni2] = true;
            }
            int n = ci.Count();
            int[,] IDX = new int[n, 2];
            for (int i = 0; i < n; i++)
            {
                IDX[i, 0] = ci[i][0];
                IDX[i, 1] = ci[i][1];
            }
            return IDX;
        }
    } // Corr3D
    //--------------------------------------------
    public struct SIID
    {
        public int a;
        public int b;
        public double v;
        public double dh; // vertical displacement

        public SIID(int _a, int _b, double _v, double _dh)
        {
            a = _a;
            b = _b;
            v = _v;
            dh = _dh;
        }
        public override string ToString()
        {
            return string.Format("a={0}, b={1}, v={2}", a, b, v, dh);
        }
    }
} // bs.processing.markers.align
