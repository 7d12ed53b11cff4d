/*
 * Finds roughly where a cloud of points in the unit cube is densest. Each added point is packed
 * into a 64-bit key that interleaves the binary digits of its coordinates, so points whose keys
 * share a long prefix lie in one small cell. GetBestArea sorts the shared key array in place and
 * uses GetPrimArea to find a run of about sqrt(n) keys with the longest common prefix. It then
 * narrows that run with ImproveArea until the run holds one repeated key, and expands that key
 * back to coordinates.
 */
using System;

namespace norlania.lib.math {
    public class FindDensePoint {
        /// <summary>
        /// Top bit of a key; the interleaved digits are laid out from here downward.
        /// </summary>
        static ulong MAXBIT = 0x8000000000000000;
        const int MAX_NP = 16000000;
        int m_dim;
        int m_np;
        ulong[] m_Arr;
        ulong[] m_PackCvt;
        int m_Coeff, m_Shift;

        public FindDensePoint(int _dim) {
            m_Arr = new ulong[MAX_NP];
            m_dim = _dim;
            m_np = 0;
            // Bits taken per coordinate at each of the two levels: for _dim 2 this is 16, so
            // m_Coeff is 65536 and m_Shift is 32.
            int rank = Math.Min(31 / _dim + 1, 16);
            m_Coeff = 1 << rank;
            m_PackCvt = new ulong[m_Coeff];
            // Fills m_PackCvt[v] with the rank bits of v spread m_dim apart: bit i of v lands
            // (rank-1-i)*m_dim below MAXBIT, so the top bit of v becomes the top bit of the key.
            for (int i = 0; i < rank; i++) {
                int a2i = 1 << i;
                ulong sh = MAXBIT >> ((rank - 1 - i) * m_dim);
                for (int j = 0; j < m_Coeff; j++) {
                    m_PackCvt[j | a2i] |= sh;
                }
            }
            m_Shift = rank * m_dim;
        }

        public bool IsFull() {
            return m_np >= MAX_NP;
        }

        /// <summary>
        /// Expects every coordinate in [0, 1), because a larger value indexes past m_PackCvt.
        /// value*m_Coeff gives the first rank digits, and the leftover fraction times m_Coeff gives
        /// the next rank digits, placed m_Shift bits lower. Shifting right by i interleaves
        /// coordinate i.
        /// </summary>
        private ulong Pack(double[] _arr) {
            ulong res = 0;

            for (int i = 0; i < m_dim; i++) {
                double d2 = _arr[i] * m_Coeff;
                int d2i = (int)d2;
                d2 -= d2i;
                res |= m_PackCvt[d2i] >> i;
                res |= m_PackCvt[(int)(d2 * m_Coeff)] >> (i + m_Shift);
            }
            return res;
        }

        /// <summary>
        /// Reads bits from the top, cycling through the coordinates and halving the weight after
        /// each full cycle, so it returns the lower corner of the cell the key names.
        /// </summary>
        private double[] Expand(ulong _v) {
            double[] res = new double[m_dim];
            double k = 0.5;
            ulong bit = MAXBIT;
            int i = 0;
            while (bit != 0) {
                if ((_v & bit) != 0) {
                    res[i] += k;
                }
                bit >>= 1;
                i++;
                if (i == m_dim) {
                    i = 0;
                    k /= 2;
                }
            }
            return res;
        }

        public void AddPoint(double[] _pt) {
            if (m_np == MAX_NP) {
                return;
            }
            m_Arr[m_np++] = Pack(_pt);
        }

        public double[] GetBestArea(out double _xdens) {
            _xdens = 0;
            if (m_np == 0) {
                return null;
            }
            Array.Sort(m_Arr, 0, m_np);
            int ms, me, rank;
            // Uses a window of about sqrt(n) points. _xdens is the run's point count times 2^rank,
            // which is the count divided by the cell volume. The loop stops once the run's first
            // and last keys are equal.
            GetPrimArea((int)Math.Pow(m_np, 0.5), out ms, out me, out rank);
            _xdens = (me - ms + 1) * Math.Pow(2, rank);
            while (m_Arr[ms] != m_Arr[me]) {
                ImproveArea(ref ms, ref me);
            }
            return Expand(m_Arr[ms]);
        }

        /// <summary>
        /// The smallest XOR between sorted keys _np-1 apart marks the tightest cell holding that
        /// many points, and its count of leading zeros is the shared prefix length. The scan keeps
        /// the last run whose ends share that prefix and widens each run over all matching keys.
        /// Because _np is reset to the run length, a later run must be at least as long to replace
        /// it.
        /// </summary>
        private void GetPrimArea(int _np, out int _ms, out int _me, out int _rank) {
            ulong cb = ulong.MaxValue;
            _np--;
            for (int i = _np; i < m_np; i++) {
                cb = Math.Min(cb, m_Arr[i] ^ m_Arr[i - _np]);
            }
            _rank = 0;
            for (ulong bit = MAXBIT; bit != 0 && (cb & bit) == 0; bit >>= 1) {
                _rank++;
            }
            cb = InvMask(cb);
            _ms = _me = 0;
            for (int i0 = 0; i0 < m_np - _np; i0++) {
                ulong m0 = m_Arr[i0];
                int i1 = i0 + _np;
                if (((m0 ^ m_Arr[i1]) & cb) != 0) {
                    continue;
                }
                while (i1 < m_np - 1 && ((m0 ^ m_Arr[i1 + 1]) & cb) == 0) {
                    i1++;
                }
                _np = i1 - i0;
                _ms = i0;
                _me = i0 = i1;
            }
        }

        /// <summary>
        /// Splits the run at its middle and keeps the half whose end differs less from the middle
        /// key, since a smaller XOR means a longer shared prefix. It then widens the kept half back
        /// over neighbours that still share that prefix with the middle key.
        /// </summary>
        private void ImproveArea(ref int _ms, ref int _me) {
            int im = (_ms + _me) / 2;
            ulong cm = m_Arr[im];
            ulong cs = cm ^ m_Arr[_ms];
            ulong ce = cm ^ m_Arr[_me];
            if (cs > ce) {
                _ms = im;
                ce = InvMask(ce);
                while (_ms > 0) {
                    if (((m_Arr[_ms - 1] ^ cm) & ce) != 0) {
                        break;
                    }
                    _ms--;
                }
            } else {
                _me = im;
                cs = InvMask(cs);
                while (_me < m_np - 1) {
                    if (((m_Arr[_me + 1] ^ cm) & cs) != 0) {
                        break;
                    }
                    _me++;
                }
            }
        }

        /// <summary>
        /// Copies the highest set bit into every lower bit and inverts the result, leaving a mask
        /// of the bits above it: 0x28 becomes a mask of every bit from 0x40 up. An input of zero
        /// gives all ones.
        /// </summary>
        private static ulong InvMask(ulong _cb) {
            _cb |= _cb >> 01;
            _cb |= _cb >> 02;
            _cb |= _cb >> 04;
            _cb |= _cb >> 08;
            _cb |= _cb >> 16;
            _cb |= _cb >> 32;
            return ~_cb;
        }
    }
}
