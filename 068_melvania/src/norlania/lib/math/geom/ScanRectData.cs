/*
 * Holds the integer parameters of a scan rectangle and serializes them as twelve ints: tag 1
 * followed by eleven fields. It writes them in binary and can read them back. LoadIn reads what
 * Save wrote and, on any mismatch, restores the stream position it had before the call.
 */
using System.IO;

namespace norlania.lib.math.geom
{
    public class ScanRectData
    {
        public int NX, NY, NX0, NX1, XH1;
        public int SX, SY;
        public int X0, X1, Y0, Dir;

        public override string ToString()
        {
            // X0, X1 and Y0 are scaled by 360 / SX or 360 / SY, so SX = 720 prints X0 = 10 as 5; a
            // zero SX or SY gives infinity or NaN.
            double _sx = 360.0 / SX; double _sy = 360.0 / SY;
            return string.Format("ScanRect: NX:{0} NY:{1} NX0:{2} NX1:{3} XH1:{4} X0:{5} X1:{6} Y0:{7} DX:{8:F5} DY:{9:F5} Dir:{10}",
                    NX, NY, NX0, NX1, XH1, X0 * _sx, X1 * _sx, Y0 * _sy, _sx, _sy, Dir);
        }

        public string SaveToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
                NX, NY, NX0, NX1, XH1, SX, SY, X0, X1, Y0, Dir);
        }

        public int[] ToArray()
        {
            return new[] { 1, NX, NY, NX0, NX1, XH1, SX, SY, X0, X1, Y0, Dir };
        }

        public void Save(BinaryWriter bw)
        {
            int[] arr = ToArray();
            // The count is written first, so the output is 13 ints, 52 bytes, in all.
            bw.Write(arr.Length);
            foreach (int i in arr) bw.Write(i);
        }

        //check tag, remember position in case of failure
        public bool LoadFromArray(int[] arr)
        {
            // Only a 12-element array tagged 1 is accepted; otherwise no field changes.
            if (arr.Length != 12 || arr[0] != 1) return false;
            NX = arr[1]; NY = arr[2]; NX0 = arr[3]; NX1 = arr[4]; XH1 = arr[5];
            SX = arr[6]; SY = arr[7];
            X0 = arr[8]; X1 = arr[9]; Y0 = arr[10]; Dir = arr[11];
            return true;
        }

        public bool LoadIn(BinaryReader br)
        {
            int n = br.ReadInt32();
            if (n > 0 && n <= 100)
            {
                int[] arr = new int[n];
                for (int i = 0; i < n; i++) arr[i] = br.ReadInt32();
                if (LoadFromArray(arr)) return true;
            }
            else n = 0;
            // Seeks back over the count and any ints read, for example 52 bytes after a 12-int
            // array with a wrong tag. An out-of-range count sets n to 0, so only the count is
            // undone. This requires a seekable stream.
            br.BaseStream.Seek(-4 * (n + 1), SeekOrigin.Current);
            return false;
        }
    }
}
