/*
 * Fixed-size bit set stored 32 bits per int in a MemI buffer, with bit n in word n>>5 at position
 * n&31. Not, And, Or and Xor each build a new array from a copy of this one and leave both
 * operands unchanged.
 */
using System;

namespace norlania.lib.math.geom {
	public class MyBitArray {
		int m_nbits;
		int m_len;
		MemI m_bits;
		static int[] m_mask;


		static MyBitArray() {
			m_mask = new int[32];
			for (int i = 0; i < 32; i++) m_mask[i] = 1 << i;
		}

		internal MyBitArray(int _nbit) {
			m_nbits = _nbit;
			m_len = (_nbit + 31) >> 5;
			m_bits = new MemI(m_len);
		}
		internal MyBitArray(MyBitArray _arg) {
			m_nbits = _arg.m_nbits;
			m_len = _arg.m_len;
			m_bits = new MemI(m_len);
			for (int i = 0; i < m_len; i++) m_bits[i] = _arg.m_bits[i];
		}
		internal MyBitArray(int[] _arr) {
			m_nbits = _arr.Length<<5;
			m_len = _arr.Length;
			m_bits = new MemI(m_len);
			for (int i = 0; i < m_len; i++) m_bits[i] = _arr[i];
		}
		internal bool this[int n] {
			get => (m_bits[n>>5] & m_mask[n & 0x1F]) != 0;
			set {
				if (value) m_bits[n>>5] |= m_mask[n&0x1F];
					else m_bits[n>>5] &= ~m_mask[n&0x1F];
			}
		}
		internal bool Get(int x) => this[x];
		internal void Set(int x, bool _val) => this[x] = _val;
		internal int Count { get => m_nbits; }
		/// <summary>
		/// Setting Length changes only the reported size; storage stays at m_len words.
		/// </summary>
		internal int Length { get => m_nbits; set => m_nbits = value; }
		/// <summary>
		/// SetAll(true) and Not also set the padding bits past m_nbits in the last word.
		/// </summary>
		internal void SetAll(bool _val) { int v3 = (_val ? -1 : 0); for (int i = 0; i < m_len; i++) m_bits[i] = v3; }
		internal MyBitArray Not() { var res = new MyBitArray(this); for (int i = 0; i < m_len; i++) res.m_bits[i] = m_bits[i] ^ -1; return res; }
		/// <summary>
		/// The loop runs over this array's word count, so _arg needs at least as many words.
		/// </summary>
		internal MyBitArray And(MyBitArray _arg) { var res = new MyBitArray(this); for (int i = 0; i < m_len; i++) res.m_bits[i] = m_bits[i] & _arg.m_bits[i]; return res; }
		internal MyBitArray Or(MyBitArray _arg) { var res = new MyBitArray(this); for (int i = 0; i < m_len; i++) res.m_bits[i] = m_bits[i] | _arg.m_bits[i]; return res; }
		internal MyBitArray Xor(MyBitArray _arg) { var res = new MyBitArray(this); for (int i = 0; i < m_len; i++) res.m_bits[i] = m_bits[i] ^ _arg.m_bits[i]; return res; }
		internal void CopyTo(int[] _arr, int _ind) { int l = Math.Min(m_len, _arr.Length - _ind); for (int i = 0; i < l; i++) _arr[i + _ind] = m_bits[i]; }
	}
}
