/*
 * Writes a packed-octree file: a 15-int header, a table with one record per area, then each area's
 * packed words appended in turn. The constructor writes the header and a zeroed table. SaveOT or
 * SaveOS then appends one area and fills its record in memory. Close rewrites the table with the
 * recorded offsets and counts. The running byte offset NextArea_Offset links these calls, so every
 * area must be saved before Close.
 */
using System;
using System.IO;

namespace pts2pld
{
    public class PLDFileSave
    {
        public PLDFileSave(string fn, int scale, int nareas, int[] BBox, int outUnit, int amBits, int priBits, double _cf, int _maxlevel)
        {
            int version = 5;
            this.Name = fn;
            this.MaxLevel = _maxlevel;
            this.coeff = _cf;
            this.Scale = scale;   // grid is 2^scale
            this.NAreas = nareas;
            this.x0 = BBox[0];
            this.y0 = BBox[2];
            this.z0 = BBox[4];
            this.OutUnit = outUnit;     // size of a grid cell in mu 

            int[] SMHdr = new int[15];

            fs = new FileStream(fn, FileMode.Create);
            bw = new BinaryWriter(fs);

            // The top byte carries the version. SMHdr[12] stores coeff in 16.16 fixed point, so
            // 0.5 gives 32768.
            SMHdr[0] = (version << 24) | 0x444C50;
            SMHdr[1] = 0;
            SMHdr[2] = 40;
            SMHdr[3] = OutUnit;
            SMHdr[4] = x0;
            SMHdr[5] = y0;
            SMHdr[6] = z0;
            SMHdr[7] = Scale;
            SMHdr[8] = NAreas;       // Areas number
            SMHdr[9] = amBits;
            SMHdr[10] = priBits;
            SMHdr[11] = MaxLevel;
            SMHdr[12] = (int)(65536 * coeff);
            SMHdr[13] = 1; // arrays count

            int LA = 13;

            // Each area record holds LHArea ints. They are: status at 0, bounding box min/max per
            // axis at 1..6, and the byte offset where the area's data ends at 13. MaxLevel + 1
            // level byte offsets follow from 14, then MaxLevel + 1 cumulative point counts. For
            // example, MaxLevel 2 gives 20 ints.
            LHArea = LA + 3 + 2 * MaxLevel;

            SMHdr[14] = LHArea * NAreas * 4;    // length of area map
            for (int i = 0; i < 15; i++) bw.Write(SMHdr[i]);

            DArea_NPoints = LA + 2 + MaxLevel;
            DArea_Offsets = LA + 1;

            HArea = new int[LHArea * NAreas];
            // The table is written as zeros here and overwritten by Close at byte 60, right after
            // the 15 header ints, once the offsets are known.
            for (int i = 0; i < LHArea * NAreas; i++) bw.Write(0);

            bw.Write(2);
            bw.Write(0);

            // Area data starts after the header, the table and the two ints above. Every offset
            // stored in the table is a byte position in the file.
            FirstArea_Offset = NextArea_Offset = (int)(bw.BaseStream.Position);
            NAPts = new int[MaxLevel + 1];
        }

        // Save one octree
        public void SaveOS(int na, OctSeq OS)
        {
            int LData;
            int[] NPts, nxtOff, BBox;
            // Appends one area's packed data and fills table slot na. Data is written in call
            // order, so slot order and file order need not match.
            int[] data = OS.PackBits(na, MaxLevel, coeff, out LData, out NPts, out nxtOff, out BBox);

            // пересчитываем dop_infu Октантов
            int L0 = LHArea * na;
            int dByte = L0 + DArea_Offsets;
            int dPoints = L0 + DArea_NPoints;
            int sum = 0;

            for (int d = MaxLevel; d >= 0; d--)
            {
                // Counts accumulate from MaxLevel down, so entry d holds the points of level d and
                // above. Level offsets are converted from words to file bytes.
                sum += NPts[d];
                HArea[dPoints + d] = sum;
                HArea[dByte + d] = NextArea_Offset + nxtOff[d] * 4;
                NAPts[d] += NPts[d];
            }

            // The centre and half extents are used only in the console report below.
            int x = (BBox[0] + BBox[1]) / 2 + x0;
            int y = (BBox[2] + BBox[3]) / 2 + y0;
            int z = (BBox[4] + BBox[5]) / 2 + z0;

            double rx = (BBox[1] - BBox[0]) / 2;
            double ry = (BBox[3] - BBox[2]) / 2;
            double rz = (BBox[5] - BBox[4]) / 2;

            HArea[L0] = 1;  //Status;
            HArea[L0 + 1] = BBox[0] + x0;
            HArea[L0 + 2] = BBox[1] + x0;
            HArea[L0 + 3] = BBox[2] + y0;
            HArea[L0 + 4] = BBox[3] + y0;
            HArea[L0 + 5] = BBox[4] + z0;
            HArea[L0 + 6] = BBox[5] + z0;

            NextArea_Offset += LData * 4;
            // Stores the byte position where this area's data ends.
            HArea[L0 + DArea_Offsets - 1] = NextArea_Offset;

            for (int i = 0; i < LData; i++) bw.Write(data[i]);
            bw.Flush();

            if (sum != 0)
            {
                string srep = string.Format("Area {0}: NP={1}, L={2}, NP/L={3:F2}, C=({4},{5},{6}), R={7}",
                    na, sum, LData * 4, (1.0 * LData * 4) / sum, x * OutUnit, y * OutUnit, z * OutUnit,
                        (int)Math.Sqrt(rx * rx + ry * ry + rz * rz) * OutUnit);
                Console.WriteLine(srep);
            }
            GC.Collect();
        }

        public void SaveOT(int na, OctTree Area)
        {
            int LData;
            int[] NPts, nxtOff, BBox;
            // Fills the record the same way as SaveOS, with the data packed from an OctTree.
            int[] data = Area.PackBits(MaxLevel, coeff, out LData, out NPts, out nxtOff, out BBox);

            // пересчитываем dop_infu Октантов
            int L0 = LHArea * na;
            int dByte = L0 + DArea_Offsets;
            int dPoints = L0 + DArea_NPoints;
            int sum = 0;

            for (int d = MaxLevel; d >= 0; d--)
            {
                sum += NPts[d];
                HArea[dPoints + d] = sum;
                HArea[dByte + d] = NextArea_Offset + nxtOff[d] * 4;
                NAPts[d] += NPts[d];
            }

            int x = (BBox[0] + BBox[1]) / 2 + x0;
            int y = (BBox[2] + BBox[3]) / 2 + y0;
            int z = (BBox[4] + BBox[5]) / 2 + z0;

            double rx = (BBox[1] - BBox[0]) / 2;
            double ry = (BBox[3] - BBox[2]) / 2;
            double rz = (BBox[5] - BBox[4]) / 2;

            HArea[L0] = 1;  //Status;
            HArea[L0 + 1] = BBox[0] + x0;
            HArea[L0 + 2] = BBox[1] + x0;
            HArea[L0 + 3] = BBox[2] + y0;
            HArea[L0 + 4] = BBox[3] + y0;
            HArea[L0 + 5] = BBox[4] + z0;
            HArea[L0 + 6] = BBox[5] + z0;

            NextArea_Offset += LData * 4;
            HArea[L0 + DArea_Offsets - 1] = NextArea_Offset;

            for (int i = 0; i < LData; i++) bw.Write(data[i]);
            bw.Flush();

            if (sum != 0)
            {
                string srep = string.Format("Area {0}: NP={1}, L={2}, NP/L={3:F2}, C=({4},{5},{6}), R={7}",
                    na, sum, LData * 4, (1.0 * LData * 4) / sum, x * OutUnit, y * OutUnit, z * OutUnit,
                        (int)Math.Sqrt(rx * rx + ry * ry + rz * rz) * OutUnit);
                Console.WriteLine(srep);
            }
            System.GC.Collect();
        }

        public void Close()
        {
            // Close must be called. It writes the table over the zeros written at construction,
            // then the total data length in bytes after the fixed 2. The per-level totals are
            // printed highest level first.
            bw.Seek(60, SeekOrigin.Begin);
            for (int i = 0; i < LHArea * NAreas; i++) bw.Write(HArea[i]);

            bw.Write(2);
            bw.Write(NextArea_Offset - FirstArea_Offset);

            bw.Seek(0, SeekOrigin.End);
            bw.Close();
            bw = null;
            fs = null;

            for (int i = MaxLevel; i >= 0; i--) Console.Write("{0} ", NAPts[i]);
            Console.WriteLine("");
        }

        private string Name;
        private int Scale;
        private int NAreas;
        private int x0, y0, z0;
        private int OutUnit;
        private int MaxLevel;
        private double coeff;
        private int[] NAPts;
        private FileStream fs;
        private BinaryWriter bw;

        private int LHArea;
        private int DArea_NPoints;
        private int DArea_Offsets;

        private int FirstArea_Offset, NextArea_Offset;

        private int[] HArea;
    }
}
