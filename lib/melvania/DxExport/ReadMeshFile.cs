/*
 * Reads triangle meshes from binary streams in several formats, chosen by the first int. ReadMesh
 * sends two magic values to a chunked reader and to ReadSepMeshDX and refuses one. It takes any
 * other value as the vertex count of an indexed-polygon list, which ConvertIVtoTriangles turns
 * into sorted triangles. The chunked reader takes counts, vertices, faces and per-vertex colors,
 * and ReadColor decodes the colors.
 */
namespace melvania.DxExport {
	using System;
	using System.IO;
	using System.Drawing;
	using norlania.lib.math;
	using norlania.lib.math.geom;

	public class ReadMeshFile {
		/// <summary>
		/// Reads lp float vertices of 12 bytes each, then Flen indices in which a negative value
		/// ends a polygon. Both sizes are checked against the bytes left, counting the 4-byte Flen,
		/// before anything is allocated. An index at or above lp fails.
		/// </summary>
		static bool ReadIVMesh( BinaryReader fp, int Word0, out int lp, out MemFPT ps, out int LFcs, out MemIF Fcs ) {
			lp = Word0;
			ps = null;
			LFcs = 0;
			Fcs = null;
			long avail = fp.BaseStream.Length - fp.BaseStream.Position;
			if (lp < 0 || lp > avail / 12) {
				return false;
			}
			ps = new MemFPT( lp );

			int Flen = fp.ReadInt32();
			if (Flen < 0 || (long)Flen * 4 > avail - 4 - (long)lp * 12) {
				return false;
			}
			MemI F = new MemI(Flen);
			int i;
			FPoint P;
			for (i = 0, P = new FPoint(); i < lp; i++) {
				P.X = fp.ReadSingle();
				P.Y = fp.ReadSingle();
				P.Z = fp.ReadSingle();
				ps[i] = P;
			}
			for (i = 0; i < Flen; i++) {
				F[i] = fp.ReadInt32();
				if (F[i] >= lp) {
					return false;
				}
			}
			ConvertIVtoTriangles( Flen, F, out LFcs, out Fcs );
			return true;
		}

		/// <summary>
		/// A polygon of n vertices uses n+1 entries with its terminator and gives n-2 triangles, so
		/// every terminator removes 3 from NF. Example: 0,1,2,3,-1 gives 5-3 = 2 faces, (0,2,1) and
		/// (0,3,2). This is a fan around the first vertex with the second and third vertices
		/// swapped.
		/// </summary>
		public static void ConvertIVtoTriangles( int NF, MemI F, out int NTr, out MemIF fs ) {
			int i;
			NTr = NF;
			for (i = 0; i < NF; i++) {
				if (F[i] < 0) {
					NTr = NTr - 3;
				}
			}
			// A last polygon with no terminator yields its n-2 triangles from n entries.
			if (NF > 0 && F[NF - 1] >= 0) {
				NTr = NTr - 2;
			}
			NTr = Math.Max( NTr, 0 );
			fs = new MemIF( NTr );
			int Ti = 0;

			i = 0;
			while (i + 3 <= NF) {
				int v1 = F[i++];
				int v2 = F[i++];
				int v3 = F[i++];
				// The Ti < NTr test keeps malformed lists, such as back-to-back terminators,
				// within the counted faces. The terminator itself is consumed.
				while (v3 >= 0 && Ti < NTr) {
					IntFace f = fs[Ti];
					f.Set( v1, v3, v2 );
					fs[Ti++] = f;
					v2 = v3;
					if (i >= NF) break;
					v3 = F[i++];
				}
			}
			SortFaces( NTr, fs );
		}

		/// <summary>
		/// Rotates each triangle until v1 is its largest index, which keeps its winding, then sorts
		/// the triangles with IntFaceComparer.
		/// </summary>
		private static void SortFaces( int NTr, MemIF vi ) {
			IntFace[] Fs = new IntFace[NTr];
			IntFace f = new IntFace();

			for (int i = 0; i < NTr; i++) {
				f = vi[i];
				while (f.v1 < f.v2 || f.v1 < f.v3) {
					int j = f.v1;
					f.v1 = f.v2;
					f.v2 = f.v3;
					f.v3 = j;
				}
				Fs[i] = f;
			}
			Array.Sort( Fs, new IntFaceComparer() );
			for (int i = 0; i < NTr; i++) {
				vi[i] = Fs[i];
			}
		}

		public static bool ReadMesh( BinaryReader fp, out MeshPart[] mesh, out int rgb ) {
			rgb = 0;
			mesh = null;
			bool ok = false;
			int Magic = fp.ReadInt32();
			switch (Magic) {
				case 38294349:
					mesh = new MeshPart[1];
					mesh[0] = new MeshPart();
					ok = ReadTrgMesh( fp, out mesh[0].NV, out mesh[0].V, out mesh[0].VC, out mesh[0].NF, out mesh[0].F, out rgb );
					break;
				case 55071565:
					mesh = ReadSepMeshDX.Read( fp );
					ok = mesh != null;
					break;
				case 21517133:
					break;
				default:
					mesh = new MeshPart[1];
					mesh[0] = new MeshPart();
					ok = ReadIVMesh( fp, Magic, out mesh[0].NV, out mesh[0].V, out mesh[0].NF, out mesh[0].F );
					break;
			}
			return ok;
		}

		/// <summary>
		/// Reads chunks of an id and a byte length until the stream ends. Chunk 0 must come before
		/// chunks 1 and 2, since they are checked against its counts. Vertices are read as ints and
		/// converted to floats. Unknown chunks are skipped. The result is true at the end of the
		/// stream even if some chunks never appeared, and their outputs are then left null.
		/// </summary>
		public static bool ReadTrgMesh( BinaryReader fp, out int LPts, out MemFPT Pts, out MemI PCol,
				out int LFcs, out MemIF Fcs, out int _rgb ) {
			LPts = LFcs = 0;
			Pts = null;
			PCol = null;
			Fcs = null;
			_rgb = 0;
			int dataID;
			int dataLen;
			int ID;
			long fplen = fp.BaseStream.Length;
			while (fp.BaseStream.Position < fplen) {
				dataID = fp.ReadInt32();
				dataLen = fp.ReadInt32();
				switch (dataID) {
					case 0: //BaseData
						if (dataLen < 2* 4) {
							return false;
						}
						ID = dataLen / 4;
						if (ID < 2) {
							return false;
						}

						LPts = fp.ReadInt32();
						LFcs = fp.ReadInt32();
						// Each vertex or face takes at least 12 bytes, which bounds both counts by
						// the file length.
						if (LPts < 0 || LFcs < 0 || LPts > fplen / 12 || LFcs > fplen / 12) {
							return false;
						}
						if (ID >= 3) {
							_rgb = fp.ReadInt32();
							for (int i = 3; i < ID; i++)
								fp.ReadInt32();
						}
						break;
					case 1: //Vertex Coordinates
						if (LPts == 0 || (long)dataLen != 12L * LPts) {
							return false;
						}
						Pts = new MemFPT( LPts );
						FPoint P = new FPoint();
						for (int i = 0; i < LPts; i++) {
							P.X = fp.ReadInt32();
							P.Y = fp.ReadInt32();
							P.Z = fp.ReadInt32();
							Pts[i] = P;
						}
						break;
					case 2: // Face Definitions
						if (LFcs == 0 || (long)dataLen != 12L * LFcs) {
							return false;
						}
						Fcs = new MemIF( LFcs );
						IntFace F = new IntFace();
						for (int i = 0; i < LFcs; i++) {
							F.v1 = fp.ReadInt32();
							F.v2 = fp.ReadInt32();
							F.v3 = fp.ReadInt32();
							// The uint casts reject negative indices as well.
							if ((uint)F.v1 >= (uint)LPts || (uint)F.v2 >= (uint)LPts || (uint)F.v3 >= (uint)LPts) {
								return false;
							}
							Fcs[i] = F;
						}
						break;
					case 4:
					case 5:
					case 6:
					case 7:
						PCol = ReadColor( fp, LPts, dataID, dataLen, _rgb );
						break;
					default:
						if (dataLen < 0) {
							return false;
						}
						fp.BaseStream.Seek( dataLen, SeekOrigin.Current );
						break;
				}
			}
			return true;
		}

		private static int HighBits( int x )
		{
			return x >> 4;
		}

		private static int LowBits( int x )
		{
			return x & 0xF;
		}

		private static int MakeRGBColor( int r, int g, int b )
		{
			return (r << 16) + (g << 8) + b;
		}

		/// <summary>
		/// Scales each channel of a 24-bit rgb by x/255.
		/// </summary>
		private static int MakeMonoColor( int rgb, int x )
		{
			int r = (rgb >> 16) * x / 255;
			int g = ((rgb >> 8) & 0xFF) * x / 255;
			int b = (rgb & 0xFF) * x / 255;
			return MakeRGBColor( r, g, b );
		}	

	/// <summary>
	/// Tag 4 packs two points per byte as 4-bit gray, low nibble first. Tag 5 is one gray byte per
	/// point, tag 6 is two points per 3 bytes as 4-bit RGB, and tag 7 is one BGR triple per point.
	/// Gray scales the base color, which is white when _rgb is 0. A nibble times 17 spans 0 to 255.
	/// </summary>
	public static MemI ReadColor( BinaryReader fp, int LPts, int tag, int len, int _rgb ) {
			if (_rgb == 0) {
				_rgb = 0xFFFFFF;
			}

			int b = 1; // Bytes per Point
			int p = 1; // Points per Chunk
			MemI PC = null;
			switch (tag) {
				case 4:
					p = 2;
					break;
				case 6:
					p = 2;
					b = 3;
					break;
				case 7:
					b = 3;
					break;
			}
			// Bytes needed, rounded up. Example: tag 6 with 5 points gives (15+1)/2 = 8, so the
			// third pair reads two bytes and uses only its first point.
			int olen = (b * LPts + p - 1) / p;
			if (len < olen) {
				return null;
			}

			PC = new MemI( LPts );
			int[] _tmp = new int[3];
			int k = 0;
			for (int i = 0; i < LPts; i += p) {
				for (int j = 0; j < b && k < olen; j++, k++) {
					_tmp[j] = fp.ReadByte();
				}
				switch (tag) {
					case 4:
						PC[i] = MakeMonoColor( _rgb, (LowBits( _tmp[0] )) * 17 );
						if (i + 1 < LPts) {
							PC[i + 1] = MakeMonoColor( _rgb, (HighBits( _tmp[0] )) * 17 );
						}
						break;
					case 5: {
							PC[i] = MakeMonoColor( _rgb, _tmp[0] );
							break;
						}
					case 6: {
							PC[i] = MakeRGBColor( LowBits( _tmp[1] ) * 17, HighBits( _tmp[0] ) * 17, LowBits( _tmp[0] ) * 17 );
							if (i + 1 < LPts) {
								PC[i + 1] = MakeRGBColor( HighBits( _tmp[2] ) * 17, LowBits( _tmp[2] ) * 17, HighBits( _tmp[1] ) * 17 );
							}
							break;
						}
					case 7: { // BGR
							PC[i] = MakeRGBColor( _tmp[2], _tmp[1], _tmp[0] );
							break;

						}
				}
			}
			// Skips any bytes past the color data up to the chunk length.
			for (; k < len; k++) {
				fp.ReadByte();
			}
			return PC;
		}
	}
}
