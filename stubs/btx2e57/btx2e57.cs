// Stand-in for the outside converters btx2e57 and btx2las (BTX into E57 and into LAS), which are
// not in the tree. Called as "btx2e57 in.btx out.e57" (or btx2las), it writes the points of the
// BTX, with the matrix and units of its header applied, as text: one "x y z intensity" line per
// point, not the E57 or LAS layout.
using System;
using System.Globalization;
using System.IO;
using norlania.lib.math.io;

namespace btx2ext
{
    class Program
    {
        static int Main(string[] args)
        {
            IReadBTX r = ReadBTXHelper.OpenFile(args[0]);
            int n = 0;
            using (StreamWriter sw = new StreamWriter(args[1]))
            {
                BTXPoint[] pts;
                int col, y0, len;
                while (r.ReadNextSegmentFloat(out pts, out col, out y0, out len))
                    for (int i = 0; i < len; i++)
                        if (!pts[i].Empty3D)
                        {
                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F6} {1:F6} {2:F6} {3}", pts[i].X, pts[i].Y, pts[i].Z, pts[i].Intensity));
                            n++;
                        }
            }
            r.Close();
            Console.WriteLine("Output: {0} Points", n);
            return 0;
        }
    }
}
