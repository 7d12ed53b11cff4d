/*
 * Writes a point file made of a header of seven ints, then 12-byte records. Each record holds
 * three coordinates scaled to OutUnit and an attribute, each as a 24-bit little-endian value.
 * Points are batched in a one-million-point buffer and flushed to the stream when it fills.
 * CloseFile flushes the remainder and writes the point count and data length into the header.
 */
using System;
using System.IO;
using System.Windows.Forms;

// Save PTB file

namespace pts2pld
{
	public class SavePTB
	{

		private string    fname; // result file name
		private FileStream fs;
		private BinaryWriter bw;

		private int OutUnit;

		private int NPoints, SPoint;  // (NPoints - SPoint) points is RWBuf

		private const int LBuf = 1000000; // buf length (points)
		private const int LPoint = 12;    // length in bytes of one point in buf

		private const int MaxCoord = 8388607;

		private byte[] RWBuf;     // read/write buffer

		public SavePTB(string tempfile, int outUnit)
		{
			fname = tempfile;
			OutUnit = outUnit;

			NPoints = SPoint = 0;

			fs = new FileStream(tempfile, FileMode.Create, FileAccess.ReadWrite);
			bw = new BinaryWriter(fs);

			SaveHeader();

			RWBuf = new byte[LPoint * LBuf];

		}

		void SaveHeader()
		{
			bw.Write((int)0x01425450); // signature
			bw.Write((int)0);       // ver
			bw.Write((int)8);       // hdr size
			bw.Write((int)0);       // distance unit, mm
			bw.Write((int)OutUnit); // model unit, mm
			bw.Write((int)1);       // 1 el in model
			bw.Write((int)0);       // alloc
		}

		void CloseFile()
		{
			SaveBuf();

			// Writes the point count into the int at byte 12 and NPoints * 12 into the int at byte
			// 24, then moves back to the end before closing.
			bw.Seek(LPoint, SeekOrigin.Begin);
			bw.Write((int)NPoints);
			bw.Seek(8 + 16, SeekOrigin.Begin);
			bw.Write((int)(NPoints * LPoint));

			bw.Seek(0, SeekOrigin.End);
			bw.Close();

			fs.Close();

		}

		void WritePoint(int x, int y, int z, int a)
		{
			if (NPoints - SPoint == LBuf) {
				SaveBuf();
			}

			int ptr = (NPoints - SPoint) * LPoint;

			RWBuf[ptr + 0] = (byte)(x);
			RWBuf[ptr + 1] = (byte)(x >> 8);
			RWBuf[ptr + 2] = (byte)(x >> 16);
			RWBuf[ptr + 3] = (byte)(y);
			RWBuf[ptr + 4] = (byte)(y >> 8);
			RWBuf[ptr + 5] = (byte)(y >> 16);
			RWBuf[ptr + 6] = (byte)(z);
			RWBuf[ptr + 7] = (byte)(z >> 8);
			RWBuf[ptr + 8] = (byte)(z >> 16);
			RWBuf[ptr + 9] = (byte)(a);
			RWBuf[ptr + 10] = (byte)(a >> 8);
			RWBuf[ptr + 11] = (byte)(a >> 16);

			NPoints++;

		}

		void SaveBuf()
		{
			bw.Write(RWBuf, 0, LPoint * (NPoints - SPoint));
			SPoint = NPoints;
		}

		public void AddPoint(double x, double y, double z, int a)
		{
			// Math.Round rounds halves to even: x of 25 with OutUnit 10 gives 2.5, which is stored
			// as 2.
			int xi = (int)Math.Round(x / OutUnit);
			int yi = (int)Math.Round(y / OutUnit);
			int zi = (int)Math.Round(z / OutUnit);

			// Clamps to the signed 24-bit range of ±8388607, so the three stored bytes can hold
			// the value.
			xi = Math.Max(-MaxCoord, Math.Min(MaxCoord, xi));
			yi = Math.Max(-MaxCoord, Math.Min(MaxCoord, yi));
			zi = Math.Max(-MaxCoord, Math.Min(MaxCoord, zi));

			WritePoint(xi, yi, zi, a);

		}


	}
}
