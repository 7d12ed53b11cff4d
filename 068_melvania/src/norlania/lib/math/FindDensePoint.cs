/*
 * Estimates where points in the unit cube are densest by packing each one into a 64-bit Z-order
 * code, sorting the codes and looking for long runs of codes that share a binary prefix. AddPoint
 * stores the codes. GetBestArea takes the best run of about sqrt(n) points from GetPrimArea and
 * reports its density. ImproveArea then narrows the run until it holds a single code value, which
 * Expand turns back into coordinates.
 */
using System;
using System.Linq;
using System.Numerics;

namespace norlania.lib.math {
	public class FindDensePoint {
		private const int MAX_NP = 16000000;
		private static ulong MAXBIT = 0x8000000000000000;
		int m_dim;
		int m_np;
		ulong[] m_Arr;
		ulong[] m_PackCvt;
		int m_Coeff;
		int m_Shift;


		public FindDensePoint(int _dim) {
			m_Arr = new ulong[MAX_NP];
			m_dim = _dim;
			m_np = 0;
			// Each coordinate gets rank bits at each of two levels; dim 3 gives rank 11, Coeff
			// 2048 and m_Shift 33, and bits shifted past 64 are dropped.
			int rank = Math.Min(31/_dim +1, 16);
			m_Coeff = 1 << rank;

			m_PackCvt = new UInt64[m_Coeff];
			for (int i = 0; i < rank; i++) {
				int mask = 1 << i;
				ulong bit = MAXBIT >> ((rank-1-i)*m_dim);
				for (int j = 0; j < m_Coeff; j++) m_PackCvt[j|mask] |= bit;
			}
			m_Shift = rank*m_dim;
		}


		public bool IsFull() { return m_np >= MAX_NP; }

		private ulong Pack(double[] _arr) {
			ulong res = 0;
			for(int i=0; i<m_dim; i++) {
				// Needs each coordinate in [0, 1): the integer part of x*Coeff gives the top rank
				// bits, the fraction gives the next rank bits, and both are interleaved at stride
				// m_dim.
				double x = _arr[i]*m_Coeff;
				int ds = (int)x;
				x -= ds;
				res |= m_PackCvt[ds] >> i;
				ds = (int)(x*m_Coeff);
				res |= m_PackCvt[ds] >> (i+m_Shift);
			}
			return res;
		}

		private double[] Expand(ulong _v) {
			var res = new double[m_dim];
			double w = 0.5;
			ulong mask = MAXBIT;
			int cnt = 0;
			while(mask!=0) {
				if ((_v & mask) != 0) res[cnt] += w;
				mask >>= 1;
				cnt++;
				if (cnt == m_dim) { cnt=0; w/=2; }
			}
			return res;
		}

		public void AddPoint(double[] _pt) {
			if (m_np == MAX_NP) return;
			m_Arr[m_np++] = Pack(_pt);
		}
		public double[] GetBestArea(out double _xdens) {
			_xdens = 0;
			if (m_np == 0) return null;
			Array.Sort(m_Arr,0,m_np);
			int ms, me, rank;
			GetPrimArea((int)Math.Pow(m_np, (double)1/2), out ms, out me, out rank);
			_xdens = ((double)(me-ms+1)) * Math.Pow(2, (double)rank);
			while (m_Arr[ms]!=m_Arr[me]) ImproveArea(ref ms, ref me);
			var res = Expand(m_Arr[ms]);
			return res;
		}
		void GetPrimArea(int _np, out int _ms, out int _me, out int _rank) {
			ulong bits = UInt64.MaxValue;
			_np--;
			for (int i = _np; i < m_np; i++) bits = Math.Min(bits, m_Arr[i]^m_Arr[i-_np]);
			_rank = 0;
			// _rank is the longest prefix shared by all points of some window, which is a cell of
			// volume 2^-rank, so _xdens counts points per unit volume.
			for (ulong mask = MAXBIT; mask!=0 && (bits & mask)==0; mask >>= 1) _rank++;
			bits = InvMask(bits);
		
			_ms = _me = 0;
			for (int i = 0; i < m_np-_np; i++) {
				ulong prev = m_Arr[i];
				int j = i + _np;
				if (((prev ^ m_Arr[j]) & bits)==0) {
					while (j < m_np-1 && ((prev^m_Arr[j+1])&bits)==0) j++;
					_np = j-i;
					_ms = i;
					_me =i = j;
				}
			}
		}

		void ImproveArea(ref int _ms, ref int _me) {
			var i = (_ms+_me)/2;
			var ch0 = m_Arr[i];
			var dmin0 = ch0 ^ m_Arr[_ms];
			var dmax0 = ch0 ^ m_Arr[_me];
			// Keeps the half whose end shares the longer prefix with the middle code, then regrows
			// it over neighbours that share that prefix.
			if (dmin0 > dmax0) {
				_ms = i;
				dmax0 = InvMask(dmax0);
				while (_ms > 0 && ((m_Arr[_ms-1]^ch0) & dmax0)==0) _ms--;
			} else {
				_me = i;
				dmin0 = InvMask(dmin0);
				while (_me < m_np-1 && ((m_Arr[_me+1]^ch0) & dmin0)==0) _me++;
			}
		}

		/// <summary>
		/// Masks the leading zero bits: 0x0010000000000000 becomes 0xFFE0000000000000.
		/// </summary>
		private static ulong InvMask(ulong _cb) {
			_cb |= _cb >> 1;
			_cb |= _cb >> 2;
			_cb |= _cb >> 4;
			_cb |= _cb >> 8;
			_cb |= _cb >> 16;
			_cb |= _cb >> 32;
			return ~_cb;
		}
	}
}
