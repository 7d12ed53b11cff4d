using System;
using System.Linq;
using System.IO;
using norlania.lib.math.geom;

namespace norlania.lib.math.io
{
	public class PTBFileSave
	{
        
		/// <summary>
		/// NPoints - SPoint points wait in RWBuf.
		/// </summary>
		private int SPoint;// кол-во точек, уже записанных в файл
        private int OutUnit;
        private int NPoints;

        private FileStream fs;
		private BinaryWriter bw;
		private byte[] RWBuf;
        private bool m_bRGB;
        private bool m_sph;

		private const int LBuf = 100000;// 100000 точек по 12 байт в буфере
		private const int LPoint = 12;

        ~PTBFileSave()//forced close of the file
        {
            if (bw != null)
            {
                bw.Close();
                bw = null;
            }
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }
        }


        /// <summary>
        /// The default clamp of 2^23 - 1 fits signed 24-bit fields; spherical mode raises it to
        /// int.MaxValue.
        /// </summary>
        private int MaxCoord = (1 << 23) - 1;
        private double SphCf = 1;
        public PTBFileSave(string fn, bool qsph)
        {
            m_sph = qsph;
            MaxCoord = int.MaxValue;
            // Maps pi to 2^23, e.g. pi/2 gives 4194304.
            SphCf = Math.Pow(2, 23) / Math.PI;
            Init(fn, 1, false);
        }
		
        public PTBFileSave(string fn, int unit)
        {
            Init(fn, unit, false);
        }
		/// <summary>
		/// Create PTB format and select RGB format mode
		/// </summary>
		/// <param name="fn">File name</param>
		/// <param name="unit">Units to write</param>
		/// <param name="bRGB">Use RGB format (usually AMP mode)</param>
		public PTBFileSave(string fn, int unit, bool bRGB)
		{
			Init(fn, unit, bRGB);
		}
        private void Init(string fn, int unit, bool bRGB)
		{
            m_bRGB = bRGB;
            // Runs pending finalizers, including those of abandoned writers, which close their
            // files before FileMode.Create opens fn.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            fs = new FileStream(fn, FileMode.Create);
			bw = new BinaryWriter(fs);
			OutUnit = unit;
			SPoint = NPoints = 0;
			RWBuf = new byte[LBuf * LPoint];

            // The 28-byte header holds tag, 0, 8, the point count at byte 12, the unit, 1, and the
            // data size at byte 24.
            if (m_bRGB) bw.Write((int)0x03425450);
            else if (m_sph) bw.Write((int)0x46425450);
            else bw.Write((int)0x06425450);
            bw.Write(0);//no longer used
            
           	bw.Write(8);//not used
            bw.Write(0);//number of points, rewritten on close
			
			bw.Write(OutUnit);
			bw.Write(1);
			bw.Write(0);//data size, rewritten on close
		}
/// <summary>
/// Flush data and close file
/// </summary>
		public void Close()
		{
			SaveBuf();
            if (bw != null)
            {
                //rewrite data
                bw.Seek(LPoint, SeekOrigin.Begin);
                bw.Write(NPoints);
                bw.Seek(24, SeekOrigin.Begin);
                bw.Write(NPoints * LPoint);
                bw.Seek(0, SeekOrigin.End);//just in case
                
                bw.Close();
                bw = null;
            }
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }
		}
        /// <summary>
        /// Add a point to the buffer
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="z">Z coordinate</param>
        /// <param name="a">Amplitude, or ARGB format: A&lt;&lt;24|R&lt;&lt;16|G&lt;&lt;8|B</param>
		void WritePoint(int x, int y, int z, int a)
		{
			if (NPoints - SPoint == LBuf) SaveBuf();
			int off = (NPoints - SPoint) * LPoint;
            if (!m_bRGB)
            {
                if (a < 0) a = 0;
                // Reverses the ReadBTXv2 amplitude scaling, e.g. a = 1220703 gives 1000, capped at
                // 32767.
                a = (int)Math.Min(Math.Sqrt(0.8192 * a), 32767);
            }

            // Normal layout is x at bytes 0-2, y at 3-5, z at 6-8, intensity at 9-10, and bits
            // 16-23 of a at byte 11. Spherical layout is the radius at 0-3, fi at 4-6, th at 7-9
            // and intensity at 10-11.
            int dy = off + 3;//Offset of Y coordinate
            if (m_sph)//sphecical
            {
                dy = off + 4;
                double r, fi, th;
                MyMath.ToSphere(x, y, z, out r, out fi, out th);
                x = MyMath.IRound(r);
                // fi is offset by 2^22.
                y = MyMath.IRound(fi *SphCf)-(1<<22);
                z = MyMath.IRound(th*SphCf);

                RWBuf[off + 3] = (byte)(x >> 24);
            }
            else
                RWBuf[off + 11] = (byte)(a >> 16);



            //write 0: x (24 bit)
			RWBuf[off] = (byte)x;
			RWBuf[off + 1] = (byte)(x >> 8);
			RWBuf[off + 2] = (byte)(x >> 16);
            //write Y (24 bit)
            RWBuf[dy] = (byte)y;
			RWBuf[dy + 1] = (byte)(y >> 8);
			RWBuf[dy + 2] = (byte)(y >> 16);
            //write Z (24 bit)
			RWBuf[dy + 3] = (byte)z;
			RWBuf[dy + 4] = (byte)(z >> 8);
			RWBuf[dy + 5] = (byte)(z >> 16);
            //write Intensity:
			RWBuf[dy + 6] = (byte)a;
			RWBuf[dy + 7] = (byte)(a >> 8);
			
			NPoints++;
		}
		private void SaveBuf()
		{
            bw.Write(RWBuf, 0, (NPoints - SPoint) * LPoint);
			SPoint = NPoints;
		}
		
		public void AddPoint(double x, double y, double z, int a)
		{
			// Rounded to OutUnit steps and then clamped, e.g. 9000000 with unit 1 becomes 8388607.
			int X = (int)Math.Round(x / OutUnit);
            int Y = (int)Math.Round(y / OutUnit);
            int Z = (int)Math.Round(z / OutUnit);
            X = Math.Max(-MaxCoord, Math.Min(MaxCoord, X));
            Y = Math.Max(-MaxCoord, Math.Min(MaxCoord, Y));
            Z = Math.Max(-MaxCoord, Math.Min(MaxCoord, Z));
			WritePoint(X, Y, Z, a);
		}

	}
}
