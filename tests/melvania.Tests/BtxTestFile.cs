// Test-only BTX writer (no BTX writer exists in the project yet): writes the layout that
// ReadBTXv2 (lib/norlania/lib/math/io/BTXformat.cs) reads.
using System;
using System.IO;

namespace melvania.Tests
{
    static class BtxTestFile
    {
        /// <summary>A section of ncols x nrows points; point(col,row) gives x,y,z in µm and the amplitude
        /// (amplitude 0: zero intensity; x=y=z=0: empty slot).</summary>
        public class Section
        {
            public int YOrigin, NCols, NRows;
            public Func<int, int, (int X, int Y, int Z, int Amp)> Point;
        }

        /// <summary>v2 when matrix is null, else v5 with the 16 doubles at byte 64 of the header.
        /// units: µm per unit (1000000 metres, 304800 feet).</summary>
        public static void Write(string path, int units, double[] matrix, params Section[] sections)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                var h = new int[64];
                h[0] = matrix == null ? 0x02585442 : 0x05585442;
                h[1] = sections.Length;
                foreach (var s in sections) h[2] += s.NCols * s.NRows;
                h[3] = units;
                if (matrix != null) Buffer.BlockCopy(matrix, 0, h, 64, 128);
                foreach (var v in h) w.Write(v);
                foreach (var s in sections)
                {
                    var sh = new int[16];
                    sh[2] = 1; sh[5] = 1; sh[6] = s.NCols; sh[7] = s.NRows; sh[9] = s.YOrigin; // ydelta 1
                    foreach (var v in sh) w.Write(v);
                    for (int c = 0; c < s.NCols; c++)
                        for (int r = 0; r < s.NRows; r++)
                        {
                            var p = s.Point(c, r);
                            w.Write(p.X); w.Write(p.Y); w.Write(p.Z);
                            w.Write((p.Amp << 16) ^ 3); // the reader XORs 3: flags 0, amplitude in the high 16 bits
                        }
                }
            }
        }
    }
}
