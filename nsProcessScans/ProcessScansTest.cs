/*
 * Two scenarios run by "-test" that drive IProcScan directly on scan files in a fixed folder. Each
 * one sets the scan, configures filters and exports, calls ExecuteTasks, and only after a READY
 * status saves or converts its outputs. Test1 also derives picture and point-cloud resolutions,
 * aligns markers found in the picture to a base marker file, and converts the temporary BTX with
 * the resulting transform. Test2 exports every point with no picture or markers. CalcN3DPts reads
 * the temporary BTX back to count points before it is deleted.
 */
using System;
using System.IO;

using norlania.lib.math;
using norlania.lib.math.geom;
using BsProcessApi;



namespace nsProcessScans
{
    class ProcessScansTest
    {
        const string testfolder = @"C:\people\scans\5004_131206_test\";

        public static void Test1()
        {
            string scanname = testfolder + "targ_2013_12_6_044.c3d";
            string tmpcmpfile = testfolder + "temp.btx";
            string ptxname = testfolder + "44.ptx";
            string basefile = testfolder + "mrkbase.txt";
            string picturename = testfolder + "44.jpg";

            IProcScan ps = new ProcScanInt();
            ps.SetScanName(scanname);
            PScanInfo scanInfo = ps.GetScanInfo();
            Console.WriteLine("Scanner: {3}, ScanTime={0}, VRes={1}, HRes={2}", 
                scanInfo.ScanTime, scanInfo.VRes, scanInfo.HRes, scanInfo.ScannerId);
            double eqV = scanInfo.GetEqVSparse();
            double npts = scanInfo.GetNPts();
            double scanArea = scanInfo.GetPictureArea();
            Console.WriteLine("Estimated number of points: {0:F0}, Scan Area: {1:F2} sq.deg",
                npts, scanArea);
            const int npixels = 10000000;
            const int nmillion = 1000000;
            // Aims for about ten million pixels. A 1000 sq.deg scan gives sqrt(10000) = 100 ppd.
            double picturePPD = Math.Sqrt((double)(npixels) / scanArea);
            // For npts = 40 million and eqV = 1, sqrt(40) ≈ 6.32 rounds to 6.
            int sparse = (int)Math.Round(Math.Sqrt(npts / eqV / nmillion));
            // Round gives 0 when the square root is below 0.5, that is, when npts/eqV is under
            // 250,000, so it is clamped to 1.
            if (sparse == 0)
                sparse = 1;
            // With the numbers above, 40 / 6 ≈ 6.67. The Max keeps it at least 1 for small scans.
            double eqsparse = Math.Max((npts / nmillion) / sparse, 1); 
            Console.WriteLine("Picture: {0:F2} ppd, PTX: {1:F2} lpd * {2:F2} ppd",
                picturePPD, scanInfo.HRes / sparse, scanInfo.VRes / eqsparse);
            ProcScanParams ppars = ps.CreateParameters();
            ppars.AMin = 100; // use it
            ppars.DMax = 5000000; // use it
            ppars.IncidenceAngle = 5; // use it
            ppars.MinArea = 200; // use it
            // The chained assignment sets all four flags to true.
            ppars.UseAMin = ppars.UseDMax = ppars.UseIncAngle = ppars.UseMinArea = true; // don't use others
            ps.SetBTXExport(tmpcmpfile, sparse, eqsparse, false, -1);
            // The returned context is needed later by both SavePictureAndGetContext and
            // GetMarkers.
            int piccontext = ps.SetPictureExport(picturePPD, false, true);
            ProcStatus res = ps.ExecuteTasks(ppars);
            // Only READY counts as success; any other status skips every output step.
            if (res != ProcStatus.READY)
                Console.WriteLine("Processing failed");
            else
            {
                ps.SavePictureAndGetContext(piccontext, picturename, -1);

                // And now align scan using markers
                // first get picture markers
                bool justOneMarkerType;
                // justOneMarkerType is filled here and passed on unchanged to AlignMarkers.
                MarkerAA[] pmarkers = ps.ReadMarkers(basefile, nmillion, out justOneMarkerType);
                MFMarkersOptions mopts = new MFMarkersOptions();
                MarkerAA[] smarkers = ps.GetMarkers(piccontext, 5, mopts);
                Console.WriteLine("{0} markers found", smarkers.Length);
                AlignResult res1 = ps.AlignMarkers(pmarkers, smarkers, justOneMarkerType, 50000,
                     0, false, false);
                // If alignment fails this stays null, and ConvertBTX gets the same null transform
                // that Test2 passes.
                double[] alTransform = null;
                if (res1.Success == false)
                    Console.WriteLine("Can't align markers");
                else 
                {
                    alTransform = res1.Transform;
                }

                // Convert compressed file to PTX with transformation
                ps.ConvertBTX(ptxname, "ptx", tmpcmpfile, 1000000, alTransform, null, true);
                // Counting happens before the temporary BTX is deleted, because CalcN3DPts reads
                // that file.
                long Npts = CalcN3DPts(tmpcmpfile, out long NColoredPts);
                Console.WriteLine("BTX info: 3D points: {0}, Points with amp!=0: {1}", Npts, NColoredPts);
                File.Delete(tmpcmpfile);
            }
            // Close runs whether or not processing succeeded.
            ps.Close();
        }
        // Second test: only PTX & BTX
        public static void Test2()
        {
            string scanname = testfolder + "targ_2013_12_6_045.c3d";
            string ptxname = testfolder + "45.ptx";
            string tmp = testfolder + "temp.btx";
            IProcScan ps = new ProcScanInt();
            ps.SetScanName(scanname);
            ProcScanParams ppars = ps.CreateParameters();
            ppars.AMin = 100; // use it
            ppars.DMax = 5000000; // use it
            ppars.IncidenceAngle = 5; // use it
            ppars.MinArea = 200; // use it
            ppars.UseAMin = ppars.UseDMax = ppars.UseIncAngle = ppars.UseMinArea = true; // don't use others
            ps.SetBTXExport(tmp, 1, 1, false, -1); // Export all points
            ProcStatus res = ps.ExecuteTasks(ppars);
            if (res != ProcStatus.READY)
                Console.WriteLine("Processing failed");
            else
            {
                ps.ConvertBTX(ptxname, "ptx", tmp, 1000000, null, null, true);
                long Npts = CalcN3DPts(tmp, out long NColoredPts);
                Console.WriteLine("BTX info: 3D points: {0}, Points with amp!=0: {1}", Npts, NColoredPts);
                File.Delete(tmp);
            }
            ps.Close();
        }
        // find number of 3d and colored points in section norlania.lib.math.io.ReadBTX
        public static long CalcN3DPts(string btxname, out long NColoredPts)
        {
            // Reads every section, and in each section NCoils coils of LCoil rows. It returns the
            // number of rows with a nonzero coordinate, and puts the number of rows with nonzero
            // column 4 in NColoredPts.
            NColoredPts = 0;
            long NPts = 0;
            norlania.lib.math.io.ReadBTX COMPRESSED_SECT = new norlania.lib.math.io.ReadBTX(btxname, 0);
            while (COMPRESSED_SECT.StartNewSect())
            {
                var NCoils = COMPRESSED_SECT.NCoils;
                var LCoil = COMPRESSED_SECT.LCoil;
                for (int i = 0; i < NCoils; i++)
                {
                    int[,] coil = COMPRESSED_SECT.ReadCoil();
                    for (int j = 0; j < LCoil; j++)
                    {
                        // The two counts are independent. A row (0,0,0,x,7) adds to NColoredPts
                        // but not to NPts, and a row with all-zero coordinates is not counted as a
                        // 3D point.
                        if (coil[j, 0] != 0 || coil[j, 1] != 0 || coil[j, 2] != 0)
                            NPts++;
                        if (coil[j, 4] != 0)
                            NColoredPts++;
                    }
                }
            }
            COMPRESSED_SECT.Close();
            return NPts;
        }
    }
}
