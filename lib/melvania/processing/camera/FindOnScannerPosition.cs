/*
 * Refines the orientation of scanner-mounted cameras by matching edges in each camera picture
 * against edges built from laser scan points projected into that camera. Scan points come from a
 * scan file through ProcessBTX, or from a ready list. GetPixels paints them into per-camera byte
 * images, and CvGrad or CvGradBin filters those. The pictures' red layers go through GetGrad. Both
 * image sets are cut into square tiles of a power-of-two size, and each tile pair is
 * cross-correlated by FFT in static buffers that InitBufs must size first. A repeated
 * least-squares fit of shift and in-plane rotation then yields a correction matrix, applied either
 * to each camera's picture shift or to the shared on-scanner matrix, and red/green overlay PNGs
 * can be written afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using norlania.lib.math;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using melvania.lib.Interfaces;
using melvania.processing.markers;
using System.IO;
using System.Numerics;

namespace melvania.processing.camera
{
    /// <summary>
    /// Find correctly oriented camera that provides the best fit of the scan data together with the on scanner position (Fine adjustment)
    /// </summary>
    public class FindOnScannerPosition
    {
        /// <summary>
        /// Find camera position by X, Y  correlation 
        /// </summary>
        /// <param name="M">Adjustment matrix</param>
        public static ICamera FindPosition(string btxname, ICamera xcam, string fpic, out Matr M, bool doImprovePosition = true)
        {
            // Dispatches on the runtime type of xcam to the matching overload below.
            if (xcam is OnScannerCamera)
            {
                return FindPosition(btxname, xcam as OnScannerCamera, fpic, out M, doImprovePosition);
            }
            else if (xcam is FishEyeCamera)
            {
                return FindPosition(btxname, xcam as FishEyeCamera, fpic, out M, doImprovePosition);
            }
            // Any other camera type gives a null result and a null M.
            M = null;
            return null;
        }
        /// <summary>
        /// Refines each sub-camera of the rig in turn against the same scan file and wraps the
        /// results in a new OnScannerCamera. M is overwritten on every pass, so on return it holds
        /// the matrix from the last sub-camera, or stays Identity when there are none.
        /// </summary>
        public static OnScannerCamera FindPosition(string btxname, OnScannerCamera xcam, string fpic, out Matr M, bool doImprovePosition = true)
        {
            xcam.Update(); // To recalculate all single cameras after setting new position
            var cams = xcam.Cameras;
            int NCams = cams.Length;
            M = Matr.Identity;
            LogWin.Default.Log.WriteLine("Processing: " + btxname);
            Console.WriteLine("Processing: " + btxname);
            var ccams = new FishEyeCamera[NCams];
            for (int i = 0; i < NCams; i++)
            {
                // Each call re-reads the whole scan file and reloads that camera's pictures.
                ccams[i] = FindPosition(btxname, cams[i], fpic, out M, doImprovePosition);
                ccams[i].name = cams[i].name;
            }
            return new OnScannerCamera(ccams);
        }
        /// <summary>
        /// With individual set, rot becomes a picture shift of camera K alone. Otherwise rot is
        /// folded into the shared on-scanner matrix, which moves every camera of the rig. Only
        /// camera K's position is printed in either case.
        /// </summary>
        private static void UpdatePosition(FishEyeCamera xcam, Matr rot, int K, bool individual)
        {
            var cams = xcam.Cameras;
            LogWin.Default.Log.WriteLine("Position before:");
            cams[K].Position.Print(Console.Out);
            rot.Print(LogWin.Default.Log);
            if (individual)
            {
                cams[K].ApplyPictureShift(rot);
            }
            else // Rebuild On-Scanner matrix
            {
                xcam.ApplyLocalOnScannerMatrix(rot, false, true);
            }
            LogWin.Default.Log.WriteLine("Position after:");
            cams[K].Position.Print(Console.Out);
        }
        /// <summary>
        /// Folds rot into the on-scanner matrix and prints every camera's position before and
        /// after, because this change moves all of them.
        /// </summary>
        private static void UpdatePosition(FishEyeCamera xcam, Matr rot)
        {
            var cams = xcam.Cameras;
            LogWin.Default.Log.WriteLine("Positions before:");
            foreach (var cam in cams) cam.Position.Print(Console.Out);
            rot.Print(LogWin.Default.Log);
            // Rebuild On-Scanner matrix
            xcam.ApplyLocalOnScannerMatrix(rot, false, true);
            LogWin.Default.Log.WriteLine("Positions after:");
            foreach (var cam in cams) cam.Position.Print(Console.Out);
        }

        /// <summary>
        /// To get approximate rotation matrix
        /// </summary>
        private static Matr BuildRotMatr(float[,][,] corrmatrs, SingleCamera cam, int NF, int nxmin, int nymin, int nfx, int nfy, int maxIters = 10)
        {
            // Estimates a small correction as two view-angle offsets dx, dy and an in-plane
            // rotation rot over maxIters passes. Each pass predicts per-tile pixel shifts from the
            // estimate so far, measures the remaining shift in the tile correlation maps, and adds
            // it to the estimate. corrmatrs holds one NF×NF map per tile on an nfx×nfy grid, and
            // NF must be a power of two. The GetGrad vectors at the image centre convert pixel
            // shifts back into angle units.
            double dx = 0;
            double dy = 0;
            double rot = 0; // Rotation
            // Predicted pixel shift of each tile under the current estimate; FindShift offsets its
            // search by it, so each pass measures only what is left over.
            VD2[,] shift = new VD2[nfx, nfy];
            bool SHIFT_ROT = true;
            for (int nL = 0; nL < maxIters; nL++)
            {
                LogWin.Default.Log.WriteLine("dx={0}, dy={1}, rot={2}", dx, dy, rot);
                // Built from the current estimate with signs opposite to those of the matrix
                // returned at the end.
                Matr m2 = Matr.FromQuaternion(-dy, dx, -rot, 2.0);
                for (int i = 0; i < nfx; i++)
                {
                    string line = "";
                    for (int j = 0; j < nfy; j++)
                    {
                        // Centre pixel of the tile, which also handles a shorter last tile:
                        // nxmin=1000, NF=128, i=7 gives 896 + min(128,104)/2 = 948.
                        int ix = i * NF + Math.Min(NF, nxmin - i * NF) / 2;
                        int yi = j * NF + Math.Min(NF, nymin - j * NF) / 2;
                        var ps = cam.GetGrad(ix, yi);
                        var dp = m2.Apply(ref ps[0]) - ps[0]; // screen shift in a certain point due to correction of the view angle
                        // Projecting dp onto ps[1] and ps[2] and dividing by their squared lengths
                        // expresses it in pixels; with |ps[1]|=0.002 and dp of length 0.01 along
                        // it, X = 0.01*0.002/0.000004 = 5 pixels.
                        shift[i, j] = new VD2(dp.CMul(ps[1]) / ps[1].Length2(), dp.CMul(ps[2]) / ps[2].Length2());
                        line += String.Format("({0:F0} {1:F0}) ", shift[i, j].X, shift[i, j].Y);
                    }
                    LogWin.Default.Log.WriteLine(line);
                }
                if (!SHIFT_ROT)
                {
                    int imax, jmax;
                    FindShift(0, nfx, 0, nfy, shift, NF, corrmatrs, out imax, out jmax);
                    LogWin.Default.Log.WriteLine("sx={0}, sy={1}", imax, jmax);
                    VD3[] ps = cam.GetGrad(nxmin / 2, nymin / 2);
                    LogWin.Default.Log.WriteLine("Grad0: " + ps[0]);
                    LogWin.Default.Log.WriteLine("Grad1: " + ps[1]);
                    LogWin.Default.Log.WriteLine("Grad2: " + ps[2]);
                    dx += imax * ps[1].Length();
                    dy += jmax * ps[2].Length();
                }
                else
                {
                    // Each tile column gives one equation: its best vertical shift jmax equals rot
                    // times the column's x offset from the centre plus a shared vertical shift
                    // (coefficients x, 1, 0).
                    List<double[]> s2s = new List<double[]>();
                    for (int i = 0; i < nfx; i++)
                    {
                        int imax, jmax;
                        // The search is limited to tile column i, summed over all its rows.
                        FindShift(i, i + 1, 0, nfy, shift, NF, corrmatrs, out imax, out jmax);
                        int ix = i * NF + Math.Min(NF, nxmin - i * NF) / 2;
                        s2s.Add(new double[] { ix - nxmin / 2, 1, 0, jmax });
                        LogWin.Default.Log.WriteLine("i: {0} ix: {1} imax: {2} jmax: {3}", i, ix - nxmin / 2, imax, jmax);
                    }
                    for (int j = 0; j < nfy; j++)
                    {
                        int imax, jmax;
                        FindShift(0, nfx, j, j + 1, shift, NF, corrmatrs, out imax, out jmax);
                        int iy = j * NF + Math.Min(NF, nymin - j * NF) / 2;
                        // Each tile row gives -imax = rot times its y offset plus a shared term. A
                        // small rotation moves points along y in proportion to x and along x in
                        // proportion to -y, which is why the sign is flipped so one rot fits both
                        // sets.
                        s2s.Add(new double[] { iy - nymin / 2, 0, 1, -imax });
                        LogWin.Default.Log.WriteLine("j: {0} iy: {1} imax: {2} jmax: {3}", j, iy - nymin / 2, imax, jmax);
                    }
                    // SmartLSQ logs through the static SQMatr.TW while it runs, and the field is
                    // reset to null right after.
                    SQMatr.TW = LogWin.Default.Log;
                    double eps;
                    // The log line below reads ans[0] as rot, ans[1] as the vertical shift and
                    // ans[2] as the negated horizontal shift, matching the column order of each
                    // s2s row.
                    var ans = SQMatr.SmartLSQ(3, s2s, 2, 3, out eps);
                    SQMatr.TW = null;

                    LogWin.Default.Log.WriteLine("rot={0}, sx={1}, sy={2}", ans[0], -ans[2], ans[1]);
                    // Pixel shifts are turned into angle steps with the gradient lengths at the
                    // image centre; dx subtracts ans[2] because ans[2] is the negated x shift.
                    VD3[] ps = cam.GetGrad(nxmin / 2, nymin / 2);
                    dy += ans[1] * ps[2].Length();
                    dx -= ans[2] * ps[1].Length();
                    rot += ans[0];
                }
            }
            // Turns the accumulated estimate into the correction matrix, with parameter signs
            // opposite to m2.
            return Matr.FromQuaternion(dy, dx, rot, -2.0);
        }
        private static byte[,] AvgFilter(byte[,] img) // Zero values not above the average of non-zero values
        {
            if (img == null) return null;
            int nx = img.GetLength(0);
            int ny = img.GetLength(1);
            byte[,] red = new byte[nx, ny];
            int sum = 0; int ips = 0;
            foreach (var im in img)
            {
                if (im != 0)
                {
                    sum += im; ips++;
                }
            }
            // An image with no non-zero pixel is returned as the same array; otherwise a new array
            // is filled.
            if (ips == 0) return img;
            // Integer mean of the non-zero pixels: for values 10, 20, 30 the mean is 20, so 10 and
            // 20 become 0 and only 30 stays.
            sum /= ips;
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    var img_ = img[i, j];
                    red[i, j] = Convert.ToByte(img_ <= sum ? 0 : img_);
                }
            return red;
        }
        /// <summary>
        /// Takes already extracted scan points with intensities instead of reading a scan file. It
        /// either saves overlays only or refines the camera, and M stays Identity on every path.
        /// </summary>
        public static FishEyeCamera FindPosition(List<VD3I> scanPts, FishEyeCamera xcam, string fpic, out Matr M, bool doImprovePosition = true)
        {
            xcam.Update(); // To recalculate all single cameras after setting new position
            M = Matr.Identity;
            var cams = xcam.Cameras;
            int NCams = cams.Length;
            if (NCams == 0)
            {
                M = Matr.Identity;
                return xcam;
            }
            byte[][,] cimgs = new byte[NCams][,];
            byte[][,] simgs = new byte[NCams][,];
            int nxmin = int.MaxValue, nymin = int.MaxValue;
            for (int j = 0; j < NCams; j ++)
            {
                LogWin.Default.Log.WriteLine("Processing: " + cams[j].PicFile);
                Console.WriteLine("Processing: " + cams[j].PicFile);
                // cimgs hold edge-contrast images of each picture. simgs start blank at the same
                // size because projection only raises pixels through Math.Max.
                cimgs[j] = GetGrad(cams[j].GetRedLayer());
                simgs[j] = new byte[cimgs[j].GetLength(0), cimgs[j].GetLength(1)];
                // The tile grid uses the smallest width and height so that it fits every camera.
                nxmin = Math.Min(nxmin, cimgs[j].GetLength(0));
                nymin = Math.Min(nymin, cimgs[j].GetLength(1));
            }
            // Refinement is skipped only when an output folder is also given; with fpic null it
            // runs whatever doImprovePosition says.
            if (!doImprovePosition && fpic != null)
            {
                // This overload binarises the scan edges and replaces cimgs with AvgFilter output,
                // which is what the overlays show.
                BuildScanEdges(xcam, scanPts, ref cimgs, ref simgs);
                for (int j = 0; j < NCams; j++)
                {
                    string fn = Path.GetFileNameWithoutExtension(cams[j].PicFile) + "_diff.png";
                    string fna = Path.Combine(fpic, fn);
                    SavePic(fna, simgs[j], cimgs[j]);
                }
                return xcam;
            }
            BuildScanEdges(xcam, scanPts, ref simgs);
            // Tile size is an eighth of the smaller side, rounded down to a power of two by
            // clearing the lowest set bit until one bit is left: 1080/8 = 135, then 134, 132, 128.
            // Both the FFT and the (NF-1) mask in FindShift rely on a power of two.
            int M0 = Math.Min(nxmin, nymin) / 8;
            while ((M0 & (M0 - 1)) != 0) M0 &= (M0 - 1);
            // Rounds to the nearest tile count. With 1000 pixels and M0=128 this gives 8 tiles
            // reaching pixel 1023, and CopyBuf pads the overhang with zeros. With 1080 pixels it
            // gives (1080+64)/128 = 8, leaving the last 56 pixels out.
            int nx = (nxmin + M0 / 2) / M0, ny = (nymin + M0 / 2) / M0;
            // Has to come before any FindCorrelation, since it sizes the static buffers and FFT
            // tables to M0.
            InitBufs(M0);
            // Without an on-scanner position, each camera is corrected on its own (KX runs over
            // cameras, KY=1). Otherwise all cameras are handled in a single pass (KX=1, KY=NCams).
            bool singlecam = xcam.OnScannerPosition == null;
            int KX, KY;
            if (singlecam)
            {
                KX = NCams; KY = 1;
            }
            else
            {
                KX = 1; KY = NCams;
            }
            float[,][,] corrmatrs = null;
            if (!singlecam)
            {
                var rots = new List<Matr>();
                for (int sc = 0; sc < KY; sc++)
                {
                    // Correlations are copied into new arrays because FindCorrelation returns a
                    // shared static buffer that the next call overwrites.
                    corrmatrs = new float[nx, ny][,];
                    for (int i = 0; i < nx; i++)
                        for (int j = 0; j < ny; j++)
                        {
                            var cm = new float[M0, M0];
                            var corr = FindCorrelation(cimgs[sc], i * M0, j * M0, simgs[sc], i * M0, j * M0, M0);
                            for (int i0 = 0; i0 < M0; i0++)
                                for (int j0 = 0; j0 < M0; j0++)
                                {
                                    cm[i0, j0] = (float)corr[i0, j0].Real;
                                }
                            corrmatrs[i, j] = cm;
                        }
                    // One matrix per camera; all of them are applied together in a single call
                    // after the loop.
                    var rm = BuildRotMatr(corrmatrs, cams[sc], M0, nxmin, nymin, nx, ny, 10);
                    rots.Add(rm);
                }
                for (int k = 0; k < rots.Count; k++)
                {
                    string msg = "Additional rotation matrix for the Single Camera " + xcam.Cameras[k].PicFile + ": " + rots[k].ToString();
                    LogWin.Default.LogEx.WriteLine(msg);
                    Console.WriteLine(msg);
                }
                xcam.ApplyLocalOnScannerMatrix(rots, false, true);
            }
            else
            {
                // With KY=1 the inner sc loop sees only camera nL. Each camera's picture shift is
                // updated before the next camera is processed.
                for (int nL = 0; nL < KX; nL++)
                {
                    corrmatrs = new float[nx, ny][,];
                    for (int i = 0; i < nx; i++)
                        for (int j = 0; j < ny; j++)
                        {
                            corrmatrs[i, j] = new float[M0, M0];
                            for (int sc = 0; sc < KY; sc++)
                            {
                                var corr = FindCorrelation(cimgs[sc + nL], i * M0, j * M0, simgs[sc + nL], i * M0, j * M0, M0);
                                for (int i0 = 0; i0 < M0; i0++)
                                    for (int j0 = 0; j0 < M0; j0 ++)
                                    {
                                        corrmatrs[i, j][i0, j0] += (float)corr[i0, j0].Real;
                                    }
                            }
                        }
                    var m = BuildRotMatr(corrmatrs, cams[nL], M0, nxmin, nymin, nx, ny, 10);
                    UpdatePosition(xcam, m, nL, true);
                }
            }
            // Scan edges are rebuilt with the updated camera, so the saved overlay shows the
            // misalignment that remains.
            if (fpic != null)
            {
                BuildScanEdges(xcam, scanPts, ref cimgs, ref simgs);
                for (int j = 0; j < NCams; j++)
                {
                    string fn = Path.GetFileNameWithoutExtension(cams[j].PicFile) + "_diff.png";
                    string fna = Path.Combine(fpic, fn);
                    SavePic(fna, simgs[j], cimgs[j]);
                }
            }
            return xcam;
        }
        /// <summary>
        /// Re-projects the scan file through the current camera into simgs, which must be allocated
        /// and blank because projection keeps maxima. It then writes one _diff.png per camera into
        /// fpic, with scan edges in red and camera edges in green. The matrix returned by
        /// ProcessBTX is discarded here.
        /// </summary>
        private static void SaveDiffPics(string btxname, FishEyeCamera xcam, string fpic, byte[][,] cimgs, byte[][,] simgs)
        {
            var cams = xcam.Cameras;
            int NCams = xcam.Cameras.Length;
            ProcessBTX(btxname, xcam, simgs);
            for (int j = 0; j < NCams; j++)
            {
                string fn = Path.GetFileNameWithoutExtension(cams[j].PicFile) + "_diff.png";
                string fna = Path.Combine(fpic, fn);
                SavePic(fna, simgs[j], cimgs[j]);
            }
        }
        /// <summary>
        /// Reads the scan file, projects its edge points into each camera, and refines either each
        /// camera's picture shift or the shared on-scanner matrix. M receives the scan file's
        /// matrix, or stays Identity when there are no cameras or only overlays are saved.
        /// </summary>
        public static FishEyeCamera FindPosition(string btxname, FishEyeCamera xcam, string fpic, out Matr M, bool doImprovePosition = true)
        {
            M = Matr.Identity;
            xcam.LoadPictures();
            var cams = xcam.Cameras;
            int NCams = cams.Length;
            if (NCams == 0)
            {
                M = Matr.Identity;
                return xcam;
            }
            byte[][,] cimgs = new byte[NCams][,];
            byte[][,] simgs = new byte[NCams][,];
            int nxmin = int.MaxValue, nymin = int.MaxValue;
            xcam.LoadPictures();
            for (int j = 0; j < NCams; j++)
            {
                LogWin.Default.Log.WriteLine("Processing: " + cams[j].PicFile);
                Console.WriteLine("Processing: " + cams[j].PicFile);
                cimgs[j] = GetGrad(cams[j].GetRedLayer());
                simgs[j] = new byte[cimgs[j].GetLength(0), cimgs[j].GetLength(1)];
                nxmin = Math.Min(nxmin, cimgs[j].GetLength(0));
                nymin = Math.Min(nymin, cimgs[j].GetLength(1));
            }
            // Refinement is skipped only when an output folder is also given.
            if (!doImprovePosition && fpic != null)
            {
                SaveDiffPics(btxname, xcam, fpic, cimgs, simgs);
                return xcam;
            }
            LogWin.Default.Log.WriteLine("Processing: " + btxname);
            Console.WriteLine("Processing: " + btxname);
            // ProcessBTX fills simgs with projected scan edges and also returns the scan file's
            // matrix, which becomes M.
            M = ProcessBTX(btxname, xcam, simgs);
            LogWin.Default.Log.WriteLine("Process BTX - ready");
            Console.WriteLine("Process BTX - ready");
            int M0 = Math.Min(nxmin, nymin) / 8;
            while ((M0 & (M0 - 1)) != 0) M0 &= (M0 - 1);
            int nx = (nxmin + M0 / 2) / M0, ny = (nymin + M0 / 2) / M0;
            InitBufs(M0);
            bool singlecam = xcam.OnScannerPosition == null;
            int KX, KY;
            if (singlecam)
            {
                KX = NCams; KY = 1;
            }
            else
            {
                KX = 1; KY = NCams;
            }
            // In rig mode the single pass (nL=0) sums the correlation maps of all cameras tile by
            // tile and uses camera 0's geometry, so one shift and rotation fits them all. In
            // single-camera mode, pass nL uses only camera nL.
            for (int nL = 0; nL < KX; nL++)
            {
                var corrmatrs = new float[nx, ny][,];
                for (int i = 0; i < nx; i++)
                    for (int j = 0; j < ny; j++)
                    {
                        corrmatrs[i, j] = new float[M0, M0];
                        for (int sc = 0; sc < KY; sc++)
                        {
                            var corr = FindCorrelation(cimgs[sc + nL], i * M0, j * M0, simgs[sc + nL], i * M0, j * M0, M0);
                            for (int i0 = 0; i0 < M0; i0++)
                                for (int j0 = 0; j0 < M0; j0++)
                                {
                                    // Summing into corrmatrs also copies the result out of the
                                    // shared buffer before the next FindCorrelation.
                                    corrmatrs[i, j][i0, j0] += (float)corr[i0, j0].Real;
                                }
                        }
                    }
                // The same repeated shift-and-rotation fit as in BuildRotMatr, written inline and
                // using Apply1 in place of Apply.
                double dx = 0;
                double dy = 0;
                double rot = 0; // Rotation
                VD2[,] shift = new VD2[nx, ny];
                int nLoops = 10;
                bool SHIFT_ROT = true;
                for (int iter = 0; iter < nLoops; iter++)
                {
                    LogWin.Default.Log.WriteLine("dx={0}, dy={1}, rot={2}", dx, dy, rot);
                    Matr m2 = Matr.FromQuaternion(-dy, dx, -rot, 2.0);
                    for (int i = 0; i < nx; i++)
                    {
                        string line = "";
                        for (int j = 0; j < ny; j++)
                        {
                            int ix = i * M0 + Math.Min(M0, nxmin - i * M0) / 2;
                            int yi = j * M0 + Math.Min(M0, nymin - j * M0) / 2;
                            var ps = cams[nL].GetGrad(ix, yi);
                            var dp = m2.Apply1(ps[0]) - ps[0]; // screen shift in a certain point due to correction of the view angle
                            shift[i, j] = new VD2(dp.CMul(ps[1]) / ps[1].Length2(), dp.CMul(ps[2]) / ps[2].Length2());
                            line += String.Format("({0:F0} {1:F0}) ", shift[i, j].X, shift[i, j].Y);
                        }
                        LogWin.Default.Log.WriteLine(line);
                    }
                    if (!SHIFT_ROT)
                    {
                        int imax, jmax;
                        FindShift(0, nx, 0, ny, shift, M0, corrmatrs, out imax, out jmax);
                        LogWin.Default.Log.WriteLine("sx={0}, sy={1}", imax, jmax);
                        VD3[] ps = cams[nL].GetGrad(nxmin / 2, nymin / 2);
                        LogWin.Default.Log.WriteLine("Grad0: " + ps[0]);
                        LogWin.Default.Log.WriteLine("Grad1: " + ps[1]);
                        LogWin.Default.Log.WriteLine("Grad2: " + ps[2]);
                        dx += imax * ps[1].Length();
                        dy += jmax * ps[2].Length();
                    }
                    else
                    {
                        List<double[]> s2s = new List<double[]>();
                        for (int i = 0; i < nx; i++)
                        {
                            int imax, jmax;
                            FindShift(i, i + 1, 0, ny, shift, M0, corrmatrs, out imax, out jmax);
                            int ix = i * M0 + Math.Min(M0, nxmin - i * M0) / 2;
                            s2s.Add(new double[] { ix - nxmin / 2, 1, 0, jmax });
                            LogWin.Default.Log.WriteLine("i: {0} ix: {1} imax: {2} jmax: {3}", i, ix - nxmin / 2, imax, jmax);
                        }
                        for (int j = 0; j < ny; j++)
                        {
                            int imax, jmax;
                            FindShift(0, nx, j, j + 1, shift, M0, corrmatrs, out imax, out jmax);
                            int iy = j * M0 + Math.Min(M0, nymin - j * M0) / 2;
                            s2s.Add(new double[] { iy - nymin / 2, 0, 1, -imax });
                            LogWin.Default.Log.WriteLine("j: {0} iy: {1} imax: {2} jmax: {3}", j, iy - nymin / 2, imax, jmax);
                        }

                        SQMatr.TW = LogWin.Default.Log;
                        double eps;
                        var ans = SQMatr.SmartLSQ(3, s2s, 2, 3, out eps);
                        SQMatr.TW = null;

                        LogWin.Default.Log.WriteLine("rot={0}, sx={1}, sy={2}", ans[0], -ans[2], ans[1]);
                        VD3[] ps = cams[nL].GetGrad(nxmin / 2, nymin / 2);
                        dy += ans[1] * ps[2].Length();
                        dx -= ans[2] * ps[1].Length();
                        rot += ans[0];
                    }
                }
                LogWin.Default.Log.WriteLine("Position before:");
                cams[nL].Position.Print(Console.Out);
                // Turns the accumulated estimate into the correction matrix.
                var m = Matr.FromQuaternion(dy, dx, rot, -2.0);
                m.Print(LogWin.Default.Log);
                // The single-camera case moves only this camera; otherwise the shared on-scanner
                // matrix changes and every camera moves with it.
                if (singlecam)  // Rebuild each camera position
                {
                    cams[nL].ApplyPictureShift(m);
                }
                else
                {
                    xcam.ApplyLocalOnScannerMatrix(m, false, true);
                }
                LogWin.Default.Log.WriteLine("Position after:");
                cams[nL].Position.Print(Console.Out);
            }
            if (fpic != null)
            {
                // simgs are cleared because projection keeps maxima, so reusing them would mix
                // edges from before and after the correction.
                for (int j = 0; j < NCams; j++)
                {
                    simgs[j] = new byte[cimgs[j].GetLength(0), cimgs[j].GetLength(1)];
                }
                SaveDiffPics(btxname, xcam, fpic, cimgs, simgs);
            }

            return xcam;
        }
        /// <summary>
        /// Tries every integer shift i, j within ±NF/4. For each one it sums, over tiles in
        /// [x0,x1)×[y0,y1), the correlation value at that shift plus the tile's predicted shift,
        /// and returns the shift with the largest total. If no total is above 0 both outputs stay
        /// 0, and on ties the first shift found is kept.
        /// </summary>
        private static void FindShift(int x0, int x1, int y0, int y1, VD2[,] shift, int NF, float[,][,] corrmatrs, out int imax, out int jmax)
        {
            imax = jmax = 0;
            double maxval = 0;
            for (int i = -NF / 4; i <= NF / 4; i++)
                for (int j = -NF / 4; j <= NF / 4; j++)
                {
                    double val1 = 0;
                    for (int i1 = x0; i1 < x1; i1++)
                        for (int j1 = y0; j1 < y1; j1++)
                        {
                            // + binds tighter than &, so the sum is masked by NF-1 and wraps into
                            // 0..NF-1 (this needs NF to be a power of two): with NF=128, i=-3 and
                            // a shift of 1, -2 & 127 = 126.
                            int ii = i + MyMath.Round(shift[i1, j1].X) & (NF - 1);
                            int jj = j + MyMath.Round(shift[i1, j1].Y) & (NF - 1);
                            val1 += corrmatrs[i1, j1][ii, jj];
                        }
                    if (val1 > maxval)
                    {
                        maxval = val1; imax = i; jmax = j;
                    }
                }
        }

        /// <summary>
        /// Paints each point's intensity into the images it projects to, keeping the maximum per
        /// pixel. Each GetPixels entry is camera index, x, y, and one point may hit several
        /// cameras. simgs must be allocated before the call. Each image is then replaced by its
        /// CvGrad output.
        /// </summary>
        private static void BuildScanEdges(FishEyeCamera xcam, List<VD3I> pts, ref byte[][,] simgs)
        {
            foreach (var p in pts)
            {
                byte val = p.Intensity;
                var sp = xcam.GetPixels(p.Point);
                foreach (int[] xy in sp)
                {
                    int iy = xy[0], ix = xy[1], jy = xy[2];
                    simgs[iy][ix, jy] = Math.Max(simgs[iy][ix, jy], val);
                }

            }
            for (int i = 0; i < simgs.Length; i++)
            {
                simgs[i] = CvGrad(simgs[i]);
            }
        }
        /// <summary>
        /// Allocates fresh simgs sized like cimgs, paints the points, binarises them with CvGradBin
        /// and replaces each cimgs entry with its AvgFilter output.
        /// </summary>
        private static void BuildScanEdges(FishEyeCamera xcam, List<VD3I> pts, ref byte[][,] cimgs, ref byte[][,] simgs)
        {
            for (int i = 0; i < cimgs.Length; i ++)
            {
                simgs[i] = new byte[cimgs[i].GetLength(0), cimgs[i].GetLength(1)];
            }
            foreach (var p in pts)
            {
                byte val = p.Intensity;
                var sp = xcam.GetPixels(p.Point);
                foreach (int[] xy in sp)
                {
                    int iy = xy[0], ix = xy[1], jy = xy[2];
                    simgs[iy][ix, jy] = Math.Max(simgs[iy][ix, jy], val);
                }
            }
            // Suppress weak edges
            for (int i = 0; i < simgs.Length; i++)
            {
                simgs[i] = CvGradBin(simgs[i]);
                cimgs[i] = AvgFilter(cimgs[i]);
            }
        }
        /// <summary>
        /// Reads the scan file section by section and collects edge points with their strengths
        /// into pts instead of painting them into images. It returns the matrix stored in the file.
        /// </summary>
        private static Matr ProcessBTX(string ptxname, out List<VD3I> pts)
        {
            pts = new List<VD3I>();

            IReadBTX rbx = ReadBTXHelper.OpenFile(ptxname);
            rbx.ApplyMatrix = false;
            rbx.ApplyUnits = false;
            rbx.UseSections = true;

            rbx.GapWidth = 8; // Pixel width defining as 8 (i.e. nx * ny / 8)
            rbx.ReadMode = 0; // Normal without shade
            Matr matr = new Matr(rbx.Matr);

            int K = 2;  // Use for surround correlation
            // A sliding window of 2K+1 = 5 consecutive rows, so each centre point has K rows on
            // either side.
            int ndy0 = 2 * K + 1;
            double[][,] dpts = new double[ndy0][,];

            int MinInt = 16; // Suppress weak point
            for (int nx, ny, i0, j0; rbx.StartNewSection(out i0, out j0, out nx, out ny);)
            {
                for (int i2 = 0; i2 < ndy0; i2++) dpts[i2] = new double[ny, 6];// 0..2 - xyz; 3 - Length; 4 - Intensity
                // The first four rows go into slots 1..4, so the first shift below moves them to
                // slots 0..3 and reads the fifth row into slot 4.
                for (int i2 = 0; i2 < ndy0 - 1 && i2 < nx; i2++) ReadXCoil(dpts[i2 + 1], rbx, ny);
                // Sections with fewer than five rows are skipped even though their first rows have
                // already been read.
                if (nx < ndy0) continue;
                for (int i = ndy0 - 1; i < nx; i++)
                {
                    // Moves the window by one row and reuses the oldest array for the new row.
                    // After this, dpts[K] holds row i-K, the middle of the window.
                    double[,] dpts0 = dpts[0];
                    for (int j = 1; j < ndy0; j++) dpts[j - 1] = dpts[j];
                    dpts[ndy0 - 1] = dpts0;
                    ReadXCoil(dpts0, rbx, ny);
                    dpts0 = dpts[K];
                    // Points within K of either end of the row are skipped because they need left
                    // and right neighbours.
                    for (int j = K; j < ny - K; j++)
                    {
                        // A zero length or zero intensity marks a point as missing, both here and
                        // for neighbours.
                        if (dpts0[j, 3] == 0 || dpts0[j, 4] == 0) continue;
                        double s1 = 0, s2 = 0, s3 = 0, s4 = 0;
                        int n1 = 0, n2 = 0, n3 = 0, n4 = 0;
                        double dmin = double.MaxValue;
                        // s1 averages the valid points up to K rows before, s2 up to K rows after,
                        // s3 to the left and s4 to the right along the row. dmin is the smallest
                        // length among the valid neighbours.
                        for (int j1 = 1; j1 <= K; j1++)
                        {
                            double ival = dpts[K - j1][j, 4];
                            double dval = dpts[K - j1][j, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s1 += ival;
                                n1++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts[K + j1][j, 4];
                            dval = dpts[K + j1][j, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s2 += ival;
                                n2++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts0[j - j1, 4];
                            dval = dpts0[j - j1, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s3 += ival;
                                n3++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts0[j + j1, 4];
                            dval = dpts0[j + j1, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s4 += ival;
                                n4++;
                                dmin = Math.Min(dmin, dval);
                            }
                        }
                        // Each of the four sides must have at least one valid neighbour.
                        if (n1 == 0 || n2 == 0 || n3 == 0 || n4 == 0) continue;
                        s1 /= n1; s2 /= n2; s3 /= n3; s4 /= n4;
                        double sum = s1 + s2 + s3 + s4;
                        if (sum < MinInt) continue;
                        // Scales the coordinates by dmin over the point's own column-3 value; a
                        // point at 10.0 with dmin 9.5 keeps 95% of its vector.
                        var p = new VD3(dpts0[j, 0], dpts0[j, 1], dpts0[j, 2]) * dmin / dpts0[j, 3];
                        // Contrast relative to local brightness: s1=40, s2=10, s3=s4=20 gives sum
                        // 90 and (30+0)*256/90 = 85. All averages are positive, so each difference
                        // is below its pair's sum and the result stays under 256.
                        byte ival2 = (byte)((Math.Abs(s1 - s2) + Math.Abs(s3 - s4)) * 256 / sum);
                        pts.Add(new VD3I(p, ival2));
                    }
                }
            }
            rbx.Close();
            
            return matr;
        }
        /// <summary>
        /// Same edge-point extraction as the overload above, but each point is painted straight
        /// into simgs through GetPixels, keeping maxima. simgs must be allocated and blank, and the
        /// file's matrix is returned.
        /// </summary>
        private static Matr ProcessBTX(string ptxname, FishEyeCamera xcam, byte[][,] simgs)
        {
            IReadBTX rbx = ReadBTXHelper.OpenFile(ptxname);
            rbx.ApplyMatrix = false;
            rbx.ApplyUnits = false;
            rbx.UseSections = true;

            rbx.GapWidth = 8; // Pixel width defining as 8 (i.e. nx * ny / 8)
            rbx.ReadMode = 0; // Normal without shade
            Matr matr = new Matr(rbx.Matr);

            int K = 2;  // Use for surround correlation
            int ndy0 = 2 * K + 1;
            double[][,] dpts = new double[ndy0][,];

            int MinInt = 16; // Suppress weak point
            for (int nx, ny, i0, j0; rbx.StartNewSection(out i0, out j0, out nx, out ny);)
            {
                for (int i2 = 0; i2 < ndy0; i2++) dpts[i2] = new double[ny, 5];// 0..2 - xyz; 3 - Length; 4 - Intensity
                for (int i2 = 0; i2 < ndy0 - 1 && i2 < nx; i2++) ReadXCoil(dpts[i2 + 1], rbx, ny);
                if (nx < ndy0) continue;
                for (int i = ndy0 - 1; i < nx; i++)
                {
                    double[,] dpts0 = dpts[0];
                    for (int j = 1; j < ndy0; j++) dpts[j - 1] = dpts[j];
                    dpts[ndy0 - 1] = dpts0;
                    ReadXCoil(dpts0, rbx, ny);
                    dpts0 = dpts[K];
                    for (int j = K; j < ny - K; j++)
                    {
                        if (dpts0[j, 3] == 0 || dpts0[j, 4] == 0) continue;
                        double s1 = 0, s2 = 0, s3 = 0, s4 = 0;
                        int n1 = 0, n2 = 0, n3 = 0, n4 = 0;
                        double dmin = double.MaxValue;
                        for (int j1 = 1; j1 <= K; j1++)
                        {
                            double ival = dpts[K - j1][j, 4];
                            double dval = dpts[K - j1][j, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s1 += ival;
                                n1++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts[K + j1][j, 4];
                            dval = dpts[K + j1][j, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s2 += ival;
                                n2++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts0[j - j1, 4];
                            dval = dpts0[j - j1, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s3 += ival;
                                n3++;
                                dmin = Math.Min(dmin, dval);
                            }
                            ival = dpts0[j + j1, 4];
                            dval = dpts0[j + j1, 3];
                            if (ival != 0 && dval != 0)
                            {
                                s4 += ival;
                                n4++;
                                dmin = Math.Min(dmin, dval);
                            }
                        }
                        if (n1 == 0 || n2 == 0 || n3 == 0 || n4 == 0) continue;
                        s1 /= n1; s2 /= n2; s3 /= n3; s4 /= n4;
                        double sum = s1 + s2 + s3 + s4;
                        if (sum < MinInt) continue;
                        var p = new VD3(dpts0[j, 0], dpts0[j, 1], dpts0[j, 2]) * dmin / dpts0[j, 3];
                        // A point may map to pixels in several cameras; the first int of each
                        // entry is the camera index.
                        List<int[]> y_pix = xcam.GetPixels(p);
                        byte ival2 = (byte)((Math.Abs(s1 - s2) + Math.Abs(s3 - s4)) * 256 / sum);
                        foreach (int[] ts in y_pix)
                        {
                            int iy = ts[0], ix = ts[1], jy = ts[2];
                            simgs[iy][ix, jy] = Math.Max(simgs[iy][ix, jy], ival2);
                        }
                    }
                }
            }
            rbx.Close();
            // CvGrad runs only after all points are painted because it looks at whole
            // neighbourhoods.
            for (int i = 0; i < simgs.Length; i++)
            {
                simgs[i] = CvGrad(simgs[i]);
            }
            return matr;
        }


        /// <summary>
        /// Reads one segment of six ints per point. Offsets 0..2 are coordinates and offset 4 is
        /// the raw intensity; offsets 3 and 5 are not read. The segment must hold at least 6*ny
        /// ints.
        /// </summary>
        private static void ReadXCoil(double[,] p, IReadBTX rbx, int ny)
        {
            int[] a1;
            rbx.ReadNextSegment(out a1);
            int DELTA = 6;
            for (int i = 0; i < ny; i++)
            {
                int j1 = DELTA * i;
                p[i, 0] = a1[j1];
                p[i, 1] = a1[j1 + 1];
                p[i, 2] = a1[j1 + 2];
                // Column 3 is MyMath.pyth of the three coordinates; ProcessBTX later divides the
                // coordinates by it.
                p[i, 3] = MyMath.pyth(a1[j1], a1[j1 + 1], a1[j1 + 2]);
                // A raw value of zero gives zero intensity, which ProcessBTX treats as a missing
                // point.
                p[i, 4] = Math.Sqrt(a1[j1 + 4] / 20000.0);
            }
        }
        /// <summary>
        /// Normalises both direction vectors and blends them with weight cf (0 gives p1, 1 gives
        /// p2), then renormalises and scales the result to length dmin.
        /// </summary>
        private static VD3 Interp(double[,] p1, int j1, double[,] p2, int j2, double cf, double dmin)
        {
            var v1 = new VD3(p1[j1, 0], p1[j1, 1], p1[j1, 2]).Normalize();
            var v2 = new VD3(p2[j2, 0], p2[j2, 1], p2[j2, 2]).Normalize();
            return (v1 * (1.0 - cf) + v2 * cf).Normalize() * dmin;
        }
        /// <summary>
        /// Builds an overlay with _red in the red channel and _green in the green channel, so
        /// pixels set in both show yellow. The size is taken from _red, or from _green when _red is
        /// null.
        /// </summary>
        private static void SavePic(string _fn, byte[,] _red, byte[,] _green)
        {
            int nx = 0, ny = 0;
            if (_red != null)
            {
                nx = _red.GetLength(0); ny = _red.GetLength(1);
            } 
            else
            {
                nx = _green.GetLength(0); ny = _green.GetLength(1);
            }
            using (var bmp11 = new Bitmap(nx, ny, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int i = 0; i < nx; i ++)
                    for (int j = 0; j < ny; j ++)
                    {
                        int v1 = 0;
                        int v2 = 0;
                        if (_red != null)
                        {
                            v1 = _red[i, j];
                        }
                        if (_green != null)
                        {
                            v2 = _green[i, j];
                        }
                        // Non-zero values are lifted to at least 64 so faint edges stay visible: 1
                        // becomes 64, 255 stays 255 and 0 stays black.
                        if (v1 != 0) v1 = (3 * v1 + 255) / 4;
                        if (v2 != 0) v2 = (3 * v2 + 255) / 4;
                        bmp11.SetPixel(i, j, Color.FromArgb(v1, v2, 0));
                    }
                // The bitmap is rotated before saving, so the saved picture's axes differ from the
                // array's axes.
                bmp11.RotateFlip(RotateFlipType.Rotate270FlipNone);
                bmp11.Save(_fn, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
        /// <summary>
        /// Measures directional contrast for each pixel at least 3 from the border; border pixels
        /// stay 0.
        /// </summary>
        private static byte[,] GetGrad(byte[,] _img)
        {
            int nx = _img.GetLength(0);
            int ny = _img.GetLength(1);
            byte[,] result = new byte[nx, ny];
            int dL = 3, Min = 16;
            for (int i = dL; i < nx - dL; i++)
                for (int j = dL; j < ny - dL; j++)
                {
                    int v1 = 0, v2 = 0, v3 = 0, v4 = 0, nv = 0;
                    for (int k = -dL; k <= dL; k ++)
                    {
                        for (int l = -dL; l <= dL; l ++)
                        {
                            int vval = _img[i + k, j + l];
                            int d1 = Math.Abs(k);
                            int d2 = Math.Abs(l);
                            // Weight is 4-|k|-|l| inside the diamond |k|+|l|≤3. Requiring d1≠d2
                            // drops the centre and the diagonals, and each of the four sides sums
                            // to weight 3+2+1+1 = 7.
                            int d3 = dL + 1 - d1 - d2;
                            if (d3 > 0 && d1 != d2)
                            {
                                nv += d3; vval *= d3;
                                if (d1 > d2)
                                {
                                    if (k > 0)
                                    {
                                        v1 += vval;
                                    }
                                    else
                                    {
                                        v3 += vval;
                                    }
                                }
                                else if (d1 < d2)
                                {
                                    if (l > 0)
                                    {
                                        v2 += vval;
                                    }
                                    else
                                    {
                                        v4 += vval;
                                    }
                                }
                            }
                        }
                    }
                    // nv becomes the per-side weight of 7, so the threshold is sum ≥ 112, an
                    // average of 4 per unit of weight.
                    nv /= 4;
                    int sum = v1 + v3 + v2 + v4;
                    if (sum >= nv * Min)
                    {
                        // Opposite-side difference relative to the total: v1=700, v3=140,
                        // v2=v4=420 gives sum 1680 and 560*256/1680 = 85.
                        result[i, j] = (byte)((Math.Abs(v1 - v3) + Math.Abs(v2 - v4)) * 256 / sum);
                    }
                }
            return result;
        }       
        private static byte[,] CvGrad(byte[,] _img) // Find differential and edges only
        {
            int nx = _img.GetLength(0);
            int ny = _img.GetLength(1);
            int K = 2;
            byte[,] result = new byte[nx, ny];
            int Min = 8;
            for (int i = K; i < nx - K; i ++)
                for (int j = K; j < ny - K; j ++)
                {
                    int iv1 = _img[i, j];
                    // Pixels below 8 are dropped. The neighbourhood is the 13 positions with
                    // |k|+|l|≤2, counting only non-zero values; the centre itself always counts,
                    // so s is never 0.
                    if (iv1 < Min) continue;
                    int s = 0, n = 0;
                    int smax = 0;
                    for (int k = -K; k <= K; k ++)
                        for (int l = -K; l <= K; l ++)
                        {
                            int iv2 = _img[i + k, j + l];
                            if (iv2 == 0 || Math.Abs(k) + Math.Abs(l) >= 2 * K - 1) continue;
                            s += iv2; n ++;
                            if (iv2 > iv1) smax ++;
                        }
                    // Works out to 64 times the value over the neighbourhood mean: equal to the
                    // mean gives 64, twice the mean gives 128, capped at 255. A pixel is kept when
                    // it is at least the mean and at most 4 neighbours are brighter.
                    int sum = _img[i, j] * n * 64 / s;
                    if (sum >= 64 && smax <= 2 * K)
                    {
                        byte val = (byte)Math.Min(sum, 255);
                        result[i, j] = val;
                    }
                }
            return result;
        }
        private static byte[,] CvGradBin(byte[,] _img) // Find differential and edges only
        {
            int nx = _img.GetLength(0);
            int ny = _img.GetLength(1);
            int K = 2;
            byte[,] result = new byte[nx, ny];
            int Min = 8;
            for (int i = K; i < nx - K; i ++)
                for (int j = K; j < ny - K; j ++)
                {
                    int iv1 = _img[i, j];
                    if (iv1 < Min) continue;
                    int s = 0, n = 0;
                    int smax = 0;
                    for (int k = -K; k <= K; k ++)
                        for (int l = -K; l <= K; l ++)
                        {
                            int iv2 = _img[i + k, j + l];
                            if (iv2 == 0 || Math.Abs(k) + Math.Abs(l) >= 2 * K - 1) continue;
                            s += iv2; n ++;
                            if (iv2 > iv1) smax ++;
                        }
                    int sum = _img[i, j] * n * 64 / s;
                    if (sum >= 64 && smax <= 2 * K)
                    {
                        // Same test as CvGrad, but a kept pixel is written as 255, giving a binary
                        // mask.
                        result[i, j] = (byte)255;
                    }
                }
            return result;
        }

        /// <summary>
        /// Scratch buffers for FindCorrelation, sized by InitBufs; being static, every call shares
        /// them.
        /// </summary>
        private static Complex[,] Buf1;
        private static Complex[,] Buf2;
        /// <summary>
        /// Must run with the tile size before FindCorrelation, since it sets both buffers and the
        /// FFT tables.
        /// </summary>
        private static void InitBufs(int N)
        {
            Buf1 = new Complex[N, N];
            Buf2 = new Complex[N, N];
            FFT.InitFFT(N);
        }
        /// <summary>
        /// Cross-correlates two N×N tiles by FFT. B2 is copied reversed, so the product of the
        /// transforms gives correlation with zero shift at index N-1. If either tile has no
        /// non-zero pixel, that all-zero buffer is returned without any FFT. The result is a shared
        /// static buffer, so it must be copied before the next call.
        /// </summary>
        private static Complex[,] FindCorrelation(byte[,] B1, int x1, int y1, byte[,] B2, int x2, int y2, int N)
        {
            bool t1 = CopyBuf(B1, x1, y1, N, Buf1, 1);
            if (!t1) return Buf1;
            bool t2 = CopyBuf(B2, x2 + N - 1, y2 + N - 1, N, Buf2, -1);
            if (!t2) return Buf2;
            FFT.FFT2(Buf1, N, 1);
            FFT.FFT2(Buf2, N, 1);
            // Low-pass step that keeps only frequencies within N/16 of zero on both axes (for
            // N=128, indices 0..7 and 120..127) and zeroes the rest.
            int N4 = N / 16;
            for (int i = 0; i < N; i ++)
                for (int j = 0; j < N; j ++)
                {
                    if ((i < N4 || i >= N - N4) && (j < N4 || j >= N - N4))
                    {
                        Buf1[i, j] *= Buf2[i, j];
                    }
                    else
                    {
                        Buf1[i, j] = 0;
                    }
                }
            FFT.FFT2(Buf1, N, -1);
            return Buf1;
        }
        /// <summary>
        /// Copies an N×N window from (x1,y1), stepping by s (+1 forward, -1 reversed) on both axes,
        /// and zero-fills positions outside B1. It returns true when at least one copied value is
        /// non-zero.
        /// </summary>
        private static bool CopyBuf(byte[,] B1, int x1, int y1, int N, Complex[,] Buf, int s)
        {
            int nx = B1.GetLength(0);
            int ny = B1.GetLength(1);
            bool noZeros = false;
            for (int i = 0; i < N; i ++)
            {
                int x = x1 + i * s;
                for (int j = 0; j < N; j ++)
                {
                    int y = y1 + j * s;
                    if (x < 0 || x >= nx || y < 0 || y >= ny)
                    {
                        Buf[i, j] = 0;
                    }
                    else
                    {
                        if ((Buf[i, j] = B1[x, y]) != 0)
                        {
                            noZeros = true; 
                        }
                    }
                }
            }
            return noZeros;
        }
        /// <summary>
        /// Finds the correlation peak within ±N/4, reading index (i+N-1) mod N because of the
        /// reversed copy: for N=128, i=0 reads 127 and i=-32 reads 95. The peak is returned divided
        /// by N*N*255.
        /// </summary>
        private static double GetBestCorrelation(byte[,] B1, int x1, int y1, byte[,] B2, int x2, int y2, int N, out int dx, out int dy)
        {
            var b = FindCorrelation(B1, x1, y1, B2, x2, y2, N);
            dx = dy = 0;
            double maxval = 0;
            for (int i = -N / 4; i <= N / 4; i ++)
                for (int j = -N / 4; j <= N / 4; j ++)
                {
                    double b2 = b[(i + N - 1) % N, (j + N - 1) % N].Real;
                    if (b2 > maxval)
                    {
                        maxval = b2; dx = i; dy = j;
                    }
                }
            return maxval / N / N / 255;
        }
    }
}
