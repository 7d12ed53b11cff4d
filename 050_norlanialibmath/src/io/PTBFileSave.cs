/*
 * Writes points to a binary file made of a 28-byte header of seven ints and then fixed 12-byte
 * records. Records are collected in a 100000-record buffer and flushed in blocks. Close flushes
 * the rest and patches the point count and data length into the header, so a file is complete only
 * after Close; the finalizer just closes the streams. The spherical constructor writes records in
 * a converted layout.
 */
using System;
using System.IO;

namespace norlania.lib.math.io {
	public class PTBFileSave {
		const int LBuf = 100000;
		const int LPoint = 12;

		FileStream fs;
		BinaryWriter bw;
		int SPoint;
		int NPoints;
		int OutUnit;
		byte[] RWBuf;

		bool m_bRGB,m_sph;

		~PTBFileSave() {
			if (bw != null) { bw.Close(); bw = null; }
			if (fs != null) { fs.Close(); fs = null; }
		}

		int MaxCoord = 0x7fffff;
		double SphCf = 1;
		public PTBFileSave(string fn,bool qsph) {
			m_sph = qsph;
			MaxCoord = int.MaxValue;
			// Angles from MyMath.ToSphere are scaled so that π maps to 2^23.
			SphCf = Math.Pow(2,23)/Math.PI;
			Init(fn,1,false);
		}
		public PTBFileSave(string fn,int unit) : this(fn,unit,false) {
		}

		public PTBFileSave(string fn,int unit,bool bRGB) {
			Init(fn,unit,bRGB);
		}

		private void Init(string fn,int unit,bool bRGB) {
			m_bRGB = bRGB;
			// Running pending finalizers first lets abandoned writers release their file handles
			// before the file is created.
			GC.Collect(); GC.WaitForPendingFinalizers();
              fs = new FileStream(fn, FileMode.Create);
              bw = new BinaryWriter(fs);
              OutUnit = unit;
              SPoint = NPoints = 0;
              RWBuf = new byte[LBuf * LPoint];
              if (m_bRGB) bw.Write(0x34502050); // 'P P4'
              else if (m_sph) bw.Write(0x465A5350); // 'PSZF'
              else bw.Write(0x64502050); // 'P Pd'
             bw.Write((int)0);
              bw.Write((int)8);
              bw.Write((int)0);
              bw.Write((int)OutUnit);
              bw.Write((int)1); // unit: MM/UNIT
              bw.Write((int)0);
		}

		public void Close() {
			SaveBuf();
			if (bw != null) {
				// Offsets 12 and 24 are the fourth and seventh header ints, which Init wrote as 0.
				bw.Seek(LPoint, SeekOrigin.Begin);
				bw.Write(NPoints);                   // number of points
				bw.Seek(24, SeekOrigin.Begin);
				bw.Write(NPoints * LPoint);          // file length
				bw.Seek(0, SeekOrigin.End);
				bw.Close(); bw = null;
			}
			if (fs != null) { fs.Close(); fs = null; }
		}

		private void WritePoint(int x,int y,int z,int a) {
			if (NPoints - SPoint == LBuf)
				SaveBuf();
			int off = (NPoints - SPoint) * LPoint;
			if (!m_bRGB) {
				if (a<0) a=0;
				// Example: 1000000 becomes √819200 ≈ 905; RGB values are written unchanged.
				a = (int)Math.Min(Math.Sqrt(0.8192 * a), 0x7fff);
			}

			int off1 = off + 3;
			if (m_sph) {
				off1 = off + 4;
				double ax, ay, az;
				MyMath.ToSphere(x, y, z, out ax, out ay, out az);
				x = MyMath.IRound(ax);
				y = MyMath.IRound(ay*SphCf)-0x400000;
				z = MyMath.IRound(az * SphCf);
				RWBuf[off+3] = (byte) (x >> 24);
			} else {
				// Plain records put x, y and z in three bytes each at offsets 0, 3 and 6, with a
				// in bytes 9 to 11. Spherical records give x four bytes and shift the rest by one,
				// so a keeps only bytes 10 and 11.
				RWBuf[off + 11] = (byte) (a >> 16);
			}

			RWBuf[off] = (byte) x;
			RWBuf[off+1] = (byte) (x >> 8);
			RWBuf[off+2] = (byte) (x >> 16);

			RWBuf[off1] = (byte) y;
			RWBuf[off1+1] = (byte) (y >> 8);
			RWBuf[off1+2] = (byte) (y >> 16);

			RWBuf[off1+3] = (byte) z;
			RWBuf[off1+4] = (byte) (z >> 8);
			RWBuf[off1+5] = (byte) (z >> 16);

			RWBuf[off1+6] = (byte) a;
			RWBuf[off1+7] = (byte) (a >> 8);
           NPoints++;
		}

		private void SaveBuf() {
			bw.Write(RWBuf, 0, (NPoints - SPoint) * LPoint);
          SPoint = NPoints;
		}

		public void AddPoint(double x, double y, double z, int a) {
			int x1 = (int)Math.Round(x / OutUnit);
			int y1 = (int)Math.Round(y / OutUnit);
			int z1 = (int)Math.Round(z / OutUnit);
			// Clamping keeps coordinates within the 24 bits a plain record holds; the spherical
			// constructor lifts the limit to int.MaxValue.
			x1 = Math.Max(-MaxCoord, Math.Min(MaxCoord, x1));
			y1 = Math.Max(-MaxCoord, Math.Min(MaxCoord, y1));
			z1 = Math.Max(-MaxCoord, Math.Min(MaxCoord, z1));

			WritePoint(x1, y1, z1, a);
		}
	}
}
