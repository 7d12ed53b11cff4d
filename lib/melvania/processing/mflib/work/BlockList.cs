/*
 * Encodes points given as a distance and two normalized coordinates into packed 32-bit codes, then
 * sorts the codes so that points in the same cell become adjacent. Add filters and encodes the
 * points into arr. Process then writes a run-length histogram per cell size to a CSV file. It also
 * merges dense neighbouring cells, largest first, and turns each group's mean code back into a 3D
 * point that goes to a text file and to fs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math.io;
using norlania.lib.math;

namespace melvania.processing.mflib.work
{
	public class BRef : IComparable
	{
		public int ind;
		public int len;
		public short kx;
		public short ky;
		public short kd;
		public int active;

		public int CompareTo(object obj)
		{
			// Sorts in descending order of len, so the largest cells come first.
			return ((BRef)obj).len - len;
		}

		public int Dist(ref BRef b2)
		{
			int d1 = kd - b2.kd;
			int d2 = kx - b2.kx;
			// kx differences beyond ±1 are folded, e.g. d2 = 3 becomes -1; the result is the
			// largest absolute difference over the three axes.
			if (d2 > 1)
				d2 = 2 - d2;
			else if (d2 < -1)
				d2 = -2 - d2;
			int d3 = ky - b2.ky;

			return Math.Max(Math.Max(Math.Abs(d1), Math.Abs(d2)), Math.Abs(d3));
		}
	}

	class BlockList
	{
		int NS;
		double dmin;
		List<uint> arr = new List<uint>();

		internal BlockList(int _NS, double _dmin)
		{
			NS = _NS;
			dmin = _dmin;
		}
		internal void Add(double d, double cx, double cy)
		{
			if (d >= dmin)
			{
				// Distance is kept as 1024 steps per factor e above dmin, so d = dmin·e gives
				// 1024; values needing 8191 or more are dropped to fit 13 bits.
				double dl = Math.Log(d / dmin) * 1024;
				if (dl < 8191)
				{
					int id = MyMath.Round(cx * 2 * NS);
					int ix = MyMath.Round(cy * NS);
					// cx is wrapped (cx = 1 gives 0) while cy is clamped at NS - 1.
					if (id == NS * 2)
						id = 0;
					if (ix >= NS)
						ix = NS - 1;
					int il = MyMath.Round(dl);
					arr.Add(Pack13_10_9(il, id, ix));
				}
			}
		}

		internal void Process(string OutPts, PTBFileSave fs)
		{
			arr.Sort();
			int n = arr.Count;
			int N = NBit(n) + 1;
			int N1 = 9;
			int[,] lens = new int[N1, N];
			int[] starts = new int[N1];
			int i;
			uint ai, m;
			int j;
			uint dx;
			for (i = 1; i < n; i++)
			{
				ai = arr[i];
				m = 1;
				// At level j a run continues while the code matches the run's first code in every
				// bit from 3j up, i.e. stays in one cell of side 2^j; a change counts the run in
				// bucket NBit(length).
				for (j = 0; j < N1; j++)
				{
					dx = ai ^ arr[starts[j]];
					if (dx >= m)
					{
						lens[j, NBit(i - starts[j])]++;
						starts[j] = i;
					}
					m <<= 3;
				}
			}
			// Closes each level's last run. CSV rows are length buckets and columns are levels.
			for (i = 0; i < N1; i++)
				lens[i, NBit(n - starts[i])]++;
			StreamWriter sw = new StreamWriter(OutPts + ".csv");
			sw.NewLine = "\r\n";
			int k;
			string s;
			int ii;
			for (k = 0; k < N; k++)
			{
				s = "";
				for (ii = 0; ii < N1; ii++)
				{
					if (ii != 0)
						s += ",";
					s += lens[ii, k];
				}
				sw.WriteLine(s);
			}
			sw.Close();

			List<BRef> brefs = new List<BRef>();
			int MinLen = 16, MaxD = 64;
			i = 0;
			while (i < n - MinLen)
			{
				// Codes agreeing from bit 6 up share a 4×4×4 cell, so a match 16 places ahead
				// means more than 16 points; x then extends to the cell's end.
				if ((arr[i] ^ arr[i + MinLen]) < MaxD)
				{
					int x;
					for (x = i + MinLen + 1; x < n; x++)
						if ((arr[i] ^ arr[x]) >= MaxD)
							break;
					int id, ix, il;
					Unpack13_10_9(arr[i], out il, out id, out ix);
					brefs.Add(new BRef { ind = i, len = x - i, kx = (short)(id / 4), ky = (short)(ix / 4), kd = (short)(il / 4), active = 1 });
					i = x;
				}
				else
					i++;
			}
			brefs.Sort();
			BRef[] pplan = brefs.ToArray();
			sw = new StreamWriter(OutPts + "_pln.txt");
			int DKTN = 3;
			int ncnt = 100;
			for (i = 0; i < brefs.Count; i++)
			{
				if (pplan[i].active == 0)
					continue;
				// Candidates are later cells at least a quarter of the seed's length; cells within
				// Dist 3 of any member join, found breadth-first.
				int cnt = pplan[i].len / 4;
				int cts = i + 1;
				while (cts < brefs.Count && pplan[cts].len >= cnt)
					cts++;

				List<int> pi = new List<int>();
				pi.Add(i);
				pplan[i].active = 0;
				int curs = 0;
				int j1;
				while (curs < pi.Count)
				{
					int pchk = pi[curs++];
					for (j1=i+1;j1<cts;j1++)
						if (pplan[j1].active != 0)
						if (pplan[j1].Dist(ref pplan[pchk]) <= DKTN)
						{
							pi.Add(j1);
							pplan[j1].active = 0;
						}
				}
				double kd = 0, kx = 0, ky = 0;
				int cx = 0;
				int j2, id, ix, il;
				foreach (int jj in pi)
				{
					j = pplan[jj].ind;
					for (j2 = pplan[jj].len + j; j < j2; j++)
					{
						Unpack13_10_9(arr[j], out il, out id, out ix);
						ky += id;
						kx += ix;
						kd += il;
						cx++;
					}
				}
				// Inverts the encoding: mean log code back to distance, the first coordinate to
				// 0..2π and the second to 0..π, then spherical to Cartesian with kz = -cos.
				kd = Math.Exp(kd / cx / 1024) * dmin;
				ky = ky / cx / NS * Math.PI;
				kx = kx / cx / NS * Math.PI;
				double kz = -Math.Cos(kx);
				double kl = Math.Sin(kx);
				kx = kl * Math.Cos(ky);
				ky = kl * Math.Sin(ky); 
				sw.WriteLine("{5} {0} {1} {2} {3:0} {4:0}", kx, ky, kz, kd, cx, i);
				fs.AddPoint(kx * kd, ky * kd, kz * kd, 655360000);
				if ((--ncnt) == 0)
					break;
			}
			sw.Close();
		}

		/// <summary>
		/// floor(log2 n) for n ≥ 1, e.g. NBit(5) = 2; 0 for n ≤ 1.
		/// </summary>
		static int NBit(int n)
		{
			int N = 0;
			while (n > 1)
			{
				n >>= 1;
				N++;
			}
			return N;
		}

		static uint[] Mask13;
		static uint[] Mask10;
		static uint[] Mask9;
		/// <summary>
		/// Interleaves bits: bit k of kx goes to bit 3k, of kd to 3k+1, of ky to 3k+2 for k &lt; 9;
		/// kx bit 9 goes to bit 27, kd bits 9–12 to bits 28–31.
		/// </summary>
		static void InitMasks()
		{
			Mask13 = new uint[8192];
			Mask10 = new uint[1024];
			Mask9 = new uint[512];
			uint m = 1;
			int j;
			for (j = 1; j < 512; j <<= 1)
			{
				int jj;
				for (jj = 0; jj < j; jj++)
					Mask10[j + jj] = Mask10[jj] + m;
				m <<= 3;
			}
			for (j = 0; j < 512; j++)
			{
				uint m1 = Mask10[j];
				Mask9[j] = m1 << 2;
				Mask10[j + 512] = m1 + (1 << 27);
				uint z;
				for (z = 0; z < 16; z++)
					Mask13[j + (z << 9)] = (m1 << 1) + (z << 28);
			}
		}

		static uint Pack13_10_9(int kd, int kx, int ky)
		{
			if (Mask13 == null)
				InitMasks(); 
			return Mask13[kd] | Mask10[kx] | Mask9[ky];
		}

		/// <summary>
		/// Reverses Pack13_10_9, e.g. code 3 gives kx = 1, kd = 1, ky = 0.
		/// </summary>
		static void Unpack13_10_9(uint code, out int kd, out int kx, out int ky)
		{
			kd = kx = ky = 0;
			int m = 1;
			int i;
			for (i = 0; i < 9; i++)
			{
				if ((code & 1) != 0)
					kx += m;
				if ((code & 2) != 0)
					kd += m;
				if ((code & 4) != 0)
					ky += m;
				m <<= 1;
				code >>= 3;
			}
			if ((code & 1) != 0)
				kx += m;
			kd += m * (int)(code >> 1);
		}

		static void GetAvg(List<uint> arr, int from, int to, out double kx, out double ky, out double kd)
		{
			kx = ky = kd = 0;
			int i, ix, id, il;
			for (i = from; i < to; i++)
			{
				Unpack13_10_9(arr[i], out il, out id, out ix);
				kx += id;
				ky += ix;
				kd += il;
			}
			int n = to - from;
			kx /= n;
			ky /= n;
			kd /= n;
		}
	}
}
