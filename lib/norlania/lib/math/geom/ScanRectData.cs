/*
 * Holds the integer geometry of a scan rectangle and writes it as a readable string, a
 * comma-separated string, an int array or a binary stream. The array and binary forms start with a
 * format marker 1 and hold 12 ints, and LoadFromArray accepts only that layout. When LoadIn cannot
 * load a valid block, it seeks back so that the stream is left where the read began.
 */
using System;
using System.IO;


namespace norlania.lib.math.geom
{
	public class ScanRectData
	{

			public int NX; // width of section in original pixels
			public int NY; // height of section
			public int NX0; // XOrg in bt file
			public int NX1; // XOrg + NX in bt file
			public int XH1; // (XOrg+NX)*2
			public int SX; // image size
			public int SY;
			public int X0; // section offset
			public int X1;
			public int Y0; // y offset
			public int Dir; // scan direction: loword - fast direction {1: x; -1: -x; 2: y; -2: -y; for helical mode: 4}, highword - slow dir


        public override string ToString()
        {
            // These are degrees per pixel when SX and SY pixels span a full turn; X0, X1 and Y0
            // are printed in degrees.
            double dx = 360.0 / SX;
            double dy = 360.0 / SY;

            return string.Format( "ScanRect: NX:{0} NY:{1} NX0:{2} NX1:{3} XH1:{4} X0:{5} X1:{6} Y0:{7} DX:{8:F5} DY:{9:F5} Dir:{10}", NX, NY, NX0, NX1, XH1,
                     X0 * dx, X1 * dx, Y0 * dy, dx, dy, Dir );
        }

        public string SaveToString()
        {
            // Unlike ToArray, this string omits the leading format marker.
            return string.Format( "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", NX, NY, NX0, NX1, XH1, SX, SY, X0, X1, Y0, Dir );
        }

        public int[] ToArray()
        {
            return new int[] { 1, NX, NY, NX0, NX1, XH1, SX, SY, X0, X1, Y0, Dir };
        }

        public void Save( BinaryWriter bw )
        {
            int[] arr = ToArray();
            // A count prefix followed by 12 values makes 13 ints, or 52 bytes.
            bw.Write( arr.Length );
            foreach ( int v in arr )
                bw.Write( v );

        }

        public bool LoadFromArray( int[] arr )
        {
            if ( ( arr.Length != 12 ) || ( arr[0] != 1 ) )
                return false;
            NX = arr[1];
            NY = arr[2];
            NX0 = arr[3];
            NX1 = arr[4];
            XH1 = arr[5];
            SX = arr[6];
            SY = arr[7];
            X0 = arr[8];
            X1 = arr[9];
            Y0 = arr[10];
            Dir = arr[11];
            return true;
        }

        public bool LoadIn( BinaryReader br )
        {
            int nint = br.ReadInt32();
            // Counts outside 1..100 are treated as 0, so only the count itself is rewound.
            if ( nint > 0 && nint <= 100 )
            {
                int[] arr = new int[ nint ];
                for ( int i = 0; i < nint; i++ )
                    arr[i] = br.ReadInt32();
                if ( LoadFromArray( arr ) )
                    return true;
            }
            else
                nint = 0;
            // The seek goes back over the count and every int read; for example, a 12-int block
            // that fails the marker check rewinds 52 bytes. The stream must support seeking.
            br.BaseStream.Seek( -4 * ( nint + 1 ), SeekOrigin.Current );
            return false;
        }

	}
}
