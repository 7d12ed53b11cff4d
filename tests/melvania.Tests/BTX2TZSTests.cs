// BTX2TZS as the program joins it: ReadBTXv2 -> SaveTZS.FillFromBTX -> BWPointFile -> native
// stand-in; the TZS is read back through the stand-in's reader entry points.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BTX2TZS;
using Xunit;

namespace melvania.Tests
{
    public class BTX2TZSTests : IDisposable
    {
        // Reader entry points, with the signatures of Brimeto/Native/UnsafeNativeMethods.cs (internal there).
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int BWPAPI_Open(string pszFilename, bool bWrite);
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt16 BWPAPI_GetNumberColumns();
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt16 BWPAPI_GetNumberRows();
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BWPAPI_IsMeters();
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int BWPAPI_GetColumn(int colIndex, [Out] IntensityPoint[] ptr);
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int BWPAPI_Close();

        const double M = 1e-6; // µm -> m
        readonly string dir = Path.Combine(Path.GetTempPath(), "btx2tzs-" + Guid.NewGuid().ToString("N"));
        string btx => Path.Combine(dir, "in.btx");
        string tzs => Path.Combine(dir, "out.tzs");

        public BTX2TZSTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        static string Convert(string fin, string fout)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { new SaveTZS(fout).FillFromBTX(fin); }
            finally { Console.SetOut(old); }
            return sw.ToString().Trim();
        }

        internal static IntensityPoint[][] ReadTzs(string path, out bool meters)
        {
            Assert.Equal(1, BWPAPI_Open(path, false));
            try
            {
                meters = BWPAPI_IsMeters();
                var cols = new IntensityPoint[BWPAPI_GetNumberColumns()][];
                for (int c = 0; c < cols.Length; c++)
                {
                    cols[c] = new IntensityPoint[BWPAPI_GetNumberRows()];
                    Assert.Equal(1, BWPAPI_GetColumn(c, cols[c]));
                }
                return cols;
            }
            finally { BWPAPI_Close(); }
        }

        static void At(IntensityPoint p, double x, double y, double z, int intensity, int precision = 15)
        {
            Assert.Equal(x, p.x, precision); Assert.Equal(y, p.y, precision); Assert.Equal(z, p.z, precision);
            Assert.Equal(intensity, p.intensity);
        }

        static bool Blank(IntensityPoint p) => p.x == 0 && p.y == 0 && p.z == 0 && p.intensity == 0;

        [Fact]
        public void TwoSectionsBecomeReversedColumnsWithPaddingBetween()
        {
            // Section A: 2x6 at y 0; column 1 holds a zero-intensity point (row 1), an empty slot with
            // amplitude (row 2, a filler) and an empty slot without (row 3, neither).
            var a = new BtxTestFile.Section { YOrigin = 0, NCols = 2, NRows = 6, Point = (c, r) =>
                c == 1 && r == 1 ? (5000, 6000, 7000, 0) :
                c == 1 && r == 2 ? (0, 0, 0, 900) :
                c == 1 && r == 3 ? (0, 0, 0, 0) :
                (100000 * c + 1000 * r + 1, -2000 * r - 3, 3500000 + c, 1000) };
            // Section B: 2x2 at y 2 of y 0..6, so placed 2 slots in: bval 2, rows 3 and 2.
            var b = new BtxTestFile.Section { YOrigin = 2, NCols = 2, NRows = 2, Point = (c, r) => (900000 + 1000 * c + r, 42, -7, 1000) };
            BtxTestFile.Write(btx, 1000000, null, a, b);

            Assert.Equal("Output: 13 Points, 1 Fillers", Convert(btx, tzs));

            var cols = ReadTzs(tzs, out bool meters);
            Assert.True(meters);
            Assert.Equal(2 + 8 + 2, cols.Length);
            Assert.Equal(6, cols[0].Length);
            // Amplitude 1000 -> reader intensity 1220703 -> TZS intensity 1220703/20000 = 61.
            At(cols[0][5], 1 * M, -3 * M, 3500000 * M, 61);         // A(0,0): row i lands at 5-i
            At(cols[0][0], 5001 * M, -10003 * M, 3500000 * M, 61);  // A(0,5)
            At(cols[1][4], 5000 * M, 6000 * M, 7000 * M, 0);        // zero intensity keeps its coordinates
            At(cols[1][3], 0, 0, 0, 49);                            // filler: amplitude 900 kept, no coordinates
            Assert.True(Blank(cols[1][2]));                         // empty slot without amplitude
            Assert.All(cols.Skip(2).Take(8).SelectMany(c => c), p => Assert.True(Blank(p)));
            At(cols[11][3], 901000 * M, 42 * M, -7 * M, 61);        // B(1,0)
            At(cols[11][2], 901001 * M, 42 * M, -7 * M, 61);        // B(1,1)
            Assert.True(new[] { 0, 1, 4, 5 }.All(r => Blank(cols[11][r])));
        }

        [Fact]
        public void V5MatrixMovesPointsButNotEmptySlotsAndFootUnitsGiveFeet()
        {
            var m = new double[16];
            m[0] = m[5] = m[10] = m[15] = 1;
            m[12] = 1000000; // Matr[3,0]: +1 m along x
            var s = new BtxTestFile.Section { YOrigin = 0, NCols = 1, NRows = 2, Point = (c, r) =>
                r == 0 ? (304800, 0, 609600, 1000) : (0, 0, 0, 1000) };
            BtxTestFile.Write(btx, 304800, m, s); // units: feet

            Assert.Equal("Output: 1 Points, 1 Fillers", Convert(btx, tzs));

            var cols = ReadTzs(tzs, out bool meters);
            Assert.False(meters);
            At(cols[0][1], 1304800 / 304800.0, 0, 2, 61, 9);   // (1 ft + 1 m, 0, 2 ft) in feet
            At(cols[0][0], 0, 0, 0, 61);                         // the filler was not moved by the matrix
        }

        [Fact]
        public void MissingInputThrowsAndCreatesNoOutput()
        {
            Assert.Throws<FileNotFoundException>(() => Convert(Path.Combine(dir, "none.btx"), tzs));
            Assert.False(File.Exists(tzs));
        }
    }
}
