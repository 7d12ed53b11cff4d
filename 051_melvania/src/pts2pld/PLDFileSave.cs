/*
 * Writes the points of several areas into one file. The file holds a 15-int header, a per-area
 * table first written as zeros, a pair of ints, then the packed words of each area in call order.
 * SaveOS and SaveOT each pack one area, append its words and fill its table row. Close rewrites
 * the table and the pair after all areas are saved.
 */
namespace pts2pld {
	using System;
	using System.IO;
	using norlania.lib.math.geom;

	public class PLDFileSave {
		String Name;
		int Scale;
		int NAreas;
		int x0;
		int y0;
		int z0;
		int OutUnit;
		int MaxLevel;
		double coeff;
		int[] NAPts;

		FileStream fs;
		BinaryWriter bw;

		int LHArea;
		int DArea_NPoints;
		int DArea_Offsets;
		int FirstArea_Offset;
		int NextArea_Offset;
		int[] HArea;


		public PLDFileSave( String fn, int scale, int nareas, int[] BBox, int outUnit, int amBits, int priBits, double _cf, int _maxlevel ) {
			Name = fn;
			MaxLevel = _maxlevel;
			coeff = _cf;

			Scale = scale;
			NAreas = nareas;

			x0 = BBox[0];
			y0 = BBox[2];
			z0 = BBox[4];

			OutUnit = outUnit;

			int tag = 5;
			int[] buf = new int[15];

			fs = new FileStream( fn, FileMode.Create );
			bw = new BinaryWriter( fs );

			// BinaryWriter writes little-endian, so the file begins with the bytes 'P', 'L', 'D'
			// and then the tag.
			buf[0] = (tag << 24) + ('D' << 16) + ('L' << 8) + 'P';
			buf[1] = 0;
			buf[2] = 0x28;
			buf[3] = OutUnit;
			buf[4] = x0;
			buf[5] = y0;
			buf[6] = z0;
			buf[7] = Scale;
			buf[8] = NAreas;
			buf[9] = amBits;
			buf[10] = priBits;
			buf[11] = MaxLevel;
			// Stores coeff in 16.16 fixed point; for example, 0.5 becomes 32768.
			buf[12] = (int)(coeff * (1 << 16));
			buf[13] = 1;
			int bptr = 13;


			// Layout of each area's row: entry 0 holds 1, entries 1 to 6 the absolute min and max
			// of x, y and z, and entries 7 to 12 stay 0. Entry 13 is the area's end byte offset,
			// entries 14 to 14+MaxLevel the byte offset of each level, and from 15+MaxLevel come
			// the cumulative point counts. With MaxLevel 4 that is 24 ints per area.
			LHArea = bptr + 3 + 2 * MaxLevel;
			buf[14] = LHArea * NAreas * 4;

			foreach (int t in buf) {
				bw.Write( t );
			}

			DArea_NPoints = bptr + 2 + MaxLevel;
			DArea_Offsets = bptr + 1;

			HArea = new int[LHArea * NAreas];
			for (int i = 0; i < LHArea * NAreas; i++) {
				bw.Write( 0 );
			}

			bw.Write( 2 );
			bw.Write( 0 );

			// Offsets in the table are absolute file positions in bytes.
			FirstArea_Offset = NextArea_Offset = (int)bw.BaseStream.Position;

			NAPts = new int[MaxLevel + 1];
		}

		/// <summary>
		/// na must be below NAreas. Saving the same na twice overwrites its row but still appends
		/// the data again.
		/// </summary>
		public void SaveOS( int na, OctSeq OS ) {
			int[] OBuf;
			int LRes;
			int[] NPts;
			int[] NOffsets;
			int[] BBox;
			OBuf = OS.PackBits( na, MaxLevel, coeff, out LRes, out NPts, out NOffsets, out BBox );
			int NHAInfo = LHArea * na;
			int DAOffs = NHAInfo + DArea_Offsets;
			int DANpts = NHAInfo + DArea_NPoints;
			int Np = 0;
			// Going from the coarsest level down, each count entry sums levels i to MaxLevel, and
			// each offset turns a word index into a byte position.
			for (int i = MaxLevel; i >= 0; i--) {
				Np += NPts[i];
				HArea[DANpts + i] = Np;
				HArea[DAOffs + i] = NextArea_Offset + NOffsets[i] * 4;
				NAPts[i] += NPts[i];
			}
			int cx = (BBox[0] + BBox[1]) / 2 + x0;
			int cy = (BBox[2] + BBox[3]) / 2 + y0;
			int cz = (BBox[4] + BBox[5]) / 2 + z0;

			double xx = (BBox[1] - BBox[0]) / 2;
			double yy = (BBox[3] - BBox[2]) / 2;
			double zz = (BBox[5] - BBox[4]) / 2;

			HArea[NHAInfo + 0] = 1;
			HArea[NHAInfo + 1] = BBox[0] + x0;
			HArea[NHAInfo + 2] = BBox[1] + x0;
			HArea[NHAInfo + 3] = BBox[2] + y0;
			HArea[NHAInfo + 4] = BBox[3] + y0;
			HArea[NHAInfo + 5] = BBox[4] + z0;
			HArea[NHAInfo + 6] = BBox[5] + z0;
			NextArea_Offset += LRes * 4;
			HArea[NHAInfo + DArea_Offsets - 1] = NextArea_Offset;
			for (int i = 0; i < LRes; i++) {
				bw.Write( OBuf[i] );
			}
			bw.Flush();
			if (Np != 0) {
				Console.WriteLine( "Area {0}: NP={1}, L={2}, NP/L={3:F2}, C=({4},{5},{6}), R={7}",
					na, Np, LRes * 4, LRes * 4.0 / Np,
					cx * OutUnit, cy * OutUnit, cz * OutUnit,
					(int)Math.Sqrt( xx * xx + yy * yy + zz * zz ) * OutUnit
				 );
			}
			GC.Collect();
		}

		/// <summary>
		/// Same table bookkeeping as SaveOS, with the words taken from an OctTree.
		/// </summary>
		public void SaveOT(int na, OctTree Area) {
			int[] OBuf;
			int LRes;
			int[] NPts;
			int[] NOffsets;
			int[] BBox;
			OBuf = Area.PackBits(MaxLevel, coeff, out LRes, out NPts, out NOffsets, out BBox);
			int NHAInfo = LHArea * na;
			int DAOffs = NHAInfo + DArea_Offsets;
			int DANpts = NHAInfo + DArea_NPoints;
			int Np = 0;
			for (int i = MaxLevel; i >= 0; i--) {
				Np += NPts[i];
				HArea[DANpts + i] = Np;
				HArea[DAOffs + i] = NextArea_Offset + NOffsets[i] * 4;
				NAPts[i] += NPts[i];
			}
			int cx = (BBox[0] + BBox[1]) / 2 + x0;
			int cy = (BBox[2] + BBox[3]) / 2 + y0;
			int cz = (BBox[4] + BBox[5]) / 2 + z0;

			double xx = (BBox[1] - BBox[0]) / 2;
			double yy = (BBox[3] - BBox[2]) / 2;
			double zz = (BBox[5] - BBox[4]) / 2;

			HArea[NHAInfo + 0] = 1;
			HArea[NHAInfo + 1] = BBox[0] + x0;
			HArea[NHAInfo + 2] = BBox[1] + x0;
			HArea[NHAInfo + 3] = BBox[2] + y0;
			HArea[NHAInfo + 4] = BBox[3] + y0;
			HArea[NHAInfo + 5] = BBox[4] + z0;
			HArea[NHAInfo + 6] = BBox[5] + z0;
			NextArea_Offset += LRes * 4;
			HArea[NHAInfo + DArea_Offsets - 1] = NextArea_Offset;
			for (int i = 0; i < LRes; i++) {
				bw.Write(OBuf[i]);
			}
			bw.Flush();
			if (Np != 0) {
				Console.WriteLine("Area {0}: NP={1}, L={2}, NP/L={3:F2}, C=({4},{5},{6}), R={7}",
					na, Np, LRes * 4, LRes * 4.0 / Np,
					cx * OutUnit, cy * OutUnit, cz * OutUnit,
					(int)Math.Sqrt(xx * xx + yy * yy + zz * zz) * OutUnit
				 );
			}
			GC.Collect();
		}

		public void Close() {
			// 0x3C is 60 bytes, right after the 15 header ints, where the table starts.
			bw.Seek( 0x3C, System.IO.SeekOrigin.Begin );
			for (int i = 0; i < LHArea * NAreas; i++) {
				bw.Write( HArea[i] );
			}
			// Replaces the placeholder pair with 2 and the byte length of all area data.
			bw.Write( 2 );
			bw.Write( NextArea_Offset - FirstArea_Offset );
			bw.Seek( 0, System.IO.SeekOrigin.End );
			bw.Close();
			bw = null;
			fs = null;
			for (int i = MaxLevel; i >= 0; i--) {
				Console.Write( "{0} ", NAPts[i] );
			}
			Console.WriteLine( "" );
		}
	}
}
