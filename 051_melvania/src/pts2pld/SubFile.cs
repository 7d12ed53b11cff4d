/*
 * Spools fixed 12-byte point records to a scratch file through a 100000-point buffer, then reads
 * them back in the same order. Each record holds four 24-bit little-endian values. Each added
 * point also passes its area to an AreaMap, which is rewound and read alongside the points. Calls
 * go AddPoint as often as needed, then Rewind, then NextPoint until it returns -1; Close then
 * deletes the scratch file.
 */
using System;
using System.IO;


namespace pts2pld
{
	public class SubFile
	{
		const int LBuf = 100000; // buf length (points)
		const int LPoint = 12;    // length in bytes of one point in buf

		string name;

		int NPoints;      // number of points in buf
		int SPoint;         // first point in RWBuf 
		/// <summary>
		/// Read cursor within rwBuf, in points, used by NextPoint; the AddPoint methods use a local
		/// of the same name instead.
		/// </summary>
		int ptr;

		AreaMap map;


		FileStream fs;     // file to write without indexes, it will be created after 1st pass

		byte[] rwBuf;     // read/write buffer

		public SubFile(string _name)
		{
			name = _name;

			fs = new FileStream(name, FileMode.Create, FileAccess.ReadWrite);
			NPoints = 0;

			map = new AreaMap(10000);

			rwBuf = new byte[100000 * 12];
		}

		public void AddPoint(byte[] RWBuf, int ind, int amp, int area)
		{
			// When the buffer is full it is flushed to the file, so the write slot starts again at
			// 0.
			if (NPoints == SPoint + LBuf) {
				SaveBuf();
			}

			int ptr = (NPoints - SPoint) * LPoint;

			// Copies the first nine bytes of the source record, then fills the last three with the
			// low 24 bits of amp.
			for (int i = 0; i < LPoint - 3; i++) {
				rwBuf[ptr + i] = RWBuf[ind + i];
			}
			rwBuf[ptr + LPoint - 3] = (byte)(amp);
			rwBuf[ptr + LPoint - 2] = (byte)(amp >> 8);
			rwBuf[ptr + LPoint - 1] = (byte)(amp >> 16);

			map.AddPoint(area);

			NPoints++;

		}

		public void AddPoint(IntPt P, int area)
		{
			if (NPoints == SPoint + LBuf) {
				SaveBuf();
			}

			int ptr = (NPoints - SPoint) * LPoint;

			int i=0;
			rwBuf[ptr + i++] = (byte)(P.X);
			rwBuf[ptr + i++] = (byte)(P.X>>8);
			rwBuf[ptr + i++] = (byte)(P.X>>16);
			rwBuf[ptr + i++] = (byte)(P.Y);
			rwBuf[ptr + i++] = (byte)(P.Y>>8);
			rwBuf[ptr + i++] = (byte)(P.Y>>16);
			rwBuf[ptr + i++] = (byte)(P.Z);
			rwBuf[ptr + i++] = (byte)(P.Z>>8);
			rwBuf[ptr + i++] = (byte)(P.Z>>16);
			rwBuf[ptr + i++] = (byte)(P.A);
			rwBuf[ptr + i++] = (byte)(P.A>>8);
			rwBuf[ptr + i++] = (byte)(P.A>>16);

			map.AddPoint(area);

			NPoints++;

		}
		
		void SaveBuf()
		{
			fs.Write(rwBuf, 0, (NPoints - SPoint) * LPoint);
			SPoint = NPoints;
		}

		public void Rewind()
		{
			SaveBuf();

			fs.Seek(0, SeekOrigin.Begin);
			SPoint = ptr = 0;

			map.Rewind();

			// Loads the first chunk: with 250000 points it reads 100000 and leaves the rest for
			// NextPoint.
			fs.Read(rwBuf, 0, Math.Min(LBuf, NPoints) * LPoint);

		}

		public int NextPoint(ref IntPt res)
		{
			if (SPoint + ptr == NPoints) {
				return -1;
			}

			if (ptr == LBuf) {
				SPoint += ptr;
				fs.Read(rwBuf, 0, (Math.Min(LBuf, NPoints - SPoint) * LPoint));
				ptr = 0;
			}

			int ind = ptr * LPoint;

			ptr++;

			// The sbyte cast sign-extends the top byte: bytes FF FF FF give 255 + 65280 - 65536 =
			// -1.
			int xi = rwBuf[ind] + (rwBuf[ind+1] << 8) + ((int)(sbyte)rwBuf[ind + 2] << 16);
			int yi = rwBuf[ind + 3] + (rwBuf[ind + 4] << 8) + ((int)(sbyte)rwBuf[ind + 5] << 16);
			int zi = rwBuf[ind + 6] + (rwBuf[ind + 7] << 8) + ((int)(sbyte)rwBuf[ind + 8] << 16);
			int ai = rwBuf[ind + 9] + (rwBuf[ind + 10] << 8) + ((int)(sbyte)rwBuf[ind + 11] << 16);
			
			res = new IntPt(xi, yi, zi, ai);

			return map.NextArea();
		}

		public void Close()
		{
			fs.Close();
			File.Delete(name);
		}
	}
}
