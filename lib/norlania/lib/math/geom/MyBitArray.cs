/*
 * Stores bits packed into 32-bit words held in a MemI: bit n sits in word n >> 5 at position n &
 * 31, and the m_mask table gives each position's single-bit mask. BitMask uses it as cell storage.
 * Not, And, Or and Xor return new arrays and leave their operands unchanged.
 */
using System;
using Int_32 = System.Int32;
using Int_32_P = System.Int32[];
using Bits_32 = System.Int32;

namespace norlania.lib.math.geom {

  public class MyBitArray
  {
    /// <summary>
    /// m_nbits is the logical bit count and m_len the word count; the Length setter changes only
    /// m_nbits, so the word storage keeps its size.
    /// </summary>
    private Int_32 m_nbits;
    private Int_32 m_len;
    private MemI m_bits;

    static private int [] m_mask;

    static MyBitArray () {
      m_mask = new int [32];
      for (int ix=0; ix<32; ix++)
        m_mask [ix] = 1 << ix;
    }

    internal MyBitArray (int _nbit) {
      m_nbits = _nbit;
      // Rounds up, so 33 bits need (33 + 31) >> 5 = 2 words.
      m_len = (_nbit + 31) >> 5;
      m_bits = new MemI (m_len);
    }

    internal MyBitArray (MyBitArray _arg) {
      m_nbits = _arg.m_nbits;
      m_len = _arg.m_len;
      m_bits = new MemI (m_len);
      for (int ix=0; ix<m_len; ix++)
        m_bits [ix] = _arg.m_bits [ix];
    }

    internal MyBitArray (int [] _arr) {
      m_nbits = _arr.Length << 5;
      m_len = _arr.Length;
      m_bits = new MemI (m_len);
      for (int ix=0; ix<m_len; ix++)
        m_bits [ix] = _arr [ix];
    }

    internal bool this [Int_32 n] {
      get { return (m_bits [n >> 5] & m_mask [n & 31]) != 0; }
      set {
        if (value)
          m_bits [n >> 5] |= m_mask [n & 31];
        else
          m_bits [n >> 5] &= ~ m_mask [n & 31];
      }
    }
    internal bool Get (Int_32 x) { return this [x]; }
    internal void Set (Int_32 x, bool _val) { this [x] = _val; }
    internal Int_32 Count { get { return m_nbits; } }
    internal Int_32 Length {
      get { return m_nbits; }
      set { m_nbits = value; }
    }

    /// <summary>
    /// Fills whole words, so bits past m_nbits in the last word are set as well.
    /// </summary>
    internal void SetAll (bool _val) {
      int val32 = _val ? -1 : 0;
      for (int ix=0; ix<m_len; ix++)
        m_bits [ix] = val32;
    }
    internal MyBitArray Not () {
      MyBitArray v_res = new MyBitArray (this);
      for (int ix=0; ix<m_len; ix++)
        v_res.m_bits [ix] = ~ v_res.m_bits [ix];
      return v_res;
    }
    /// <summary>
    /// Combines word by word over this array's m_len words, reading the same positions from _arg.
    /// </summary>
    internal MyBitArray And (MyBitArray _arg) {
      MyBitArray v_res = new MyBitArray (this);
      for (int ix=0; ix<m_len; ix++)
        v_res.m_bits [ix] &= _arg.m_bits [ix];
      return v_res;
    }
    internal MyBitArray Or (MyBitArray _arg) {
      MyBitArray v_res = new MyBitArray (this);
      for (int ix=0; ix<m_len; ix++)
        v_res.m_bits [ix] |= _arg.m_bits [ix];
      return v_res;
    }
    internal MyBitArray Xor (MyBitArray _arg) {
      MyBitArray v_res = new MyBitArray (this);
      for (int ix=0; ix<m_len; ix++)
        v_res.m_bits [ix] ^= _arg.m_bits [ix];
      return v_res;
    }
    /// <summary>
    /// Copies only as many words as fit after _ind.
    /// </summary>
    internal void CopyTo (Int_32_P _arr, Int_32 _ind) {
      int len = Math.Min (m_len, _arr.Length - _ind);
      for (int ix=0; ix<len; ix++)
        _arr [ix + _ind] = m_bits [ix];
    }
  }
}
