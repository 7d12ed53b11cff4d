/*
 * Stores a 3D integer point as three interleaved codes: bits 0–9, 10–19 and 20–29 of x, y and z
 * are each woven into one Int32, three bits per level, so ordering by (p2, p1, p0) follows a
 * Z-order curve. Get reverses Set, and am and ar are carried unchanged.
 */
using System;
using System.Windows.Forms;
using norlania.lib.math;
using norlania.lib.math.geom;
using Geom = norlania.lib.math.geom;
using melvania.BOut;

namespace pts2pld
{
  struct ShuffledPoint
  {
    public Int32 p0;
    public Int32 p1;
    public Int32 p2;
    public Int16 am;
    public Int16 ar;
    public void Set(Int32 x, Int32 y, Int32 z, Int16 _am, Int16 _ar)
    {
      am = _am;
      ar = _ar;
      p0 = p1 = p2 = 0;
      p0 = packbits(x, y, z);
      p1 = packbits(x >> 10, y >> 10, z >> 10);
      p2 = packbits(x >> 20, y >> 20, z >> 20);
    }
    /// <summary>
    /// Reads bits 9 down to 0 and appends x, y, z as bits 0, 1, 2 of each triple, so bit 0 lands in
    /// the lowest triple; e.g. x=2, y=z=0 gives 8.
    /// </summary>
    public int packbits(Int32 x, Int32 y, Int32 z)
    {
      int res = 0;
      int bit = 1024;
      for (int i = 0; i < 10; i++)
      {
        bit = bit >> 1;
        res = res << 3;
        if ((x & bit) != 0) res = res | 1;
        if ((y & bit) != 0) res = res | 2;
        if ((z & bit) != 0) res = res | 4;
      }
      return res;
    }
    public void Get(out Int32 x, out Int32 y, out Int32 z)
    {
      unpackbits(p0, out x, out y, out z);
      Int32 x1, y1, z1;
      unpackbits(p1, out x1, out y1, out z1);
      x = x | (x1 << 10); y = y | (y1 << 10); z = z | (z1 << 10);
      unpackbits(p2, out x1, out y1, out z1);
      x = x | (x1 << 20); y = y | (y1 << 20); z = z | (z1 << 20);
    }
    private void unpackbits(Int32 p, out Int32 x, out Int32 y, out Int32 z)
    {
      x = y = z = 0;
      int bit = 1;
      for (int i = 0; i < 10; i++)
      {
        if ((p & 1) != 0) x = x | bit;
        if ((p & 2) != 0) y = y | bit;
        if ((p & 4) != 0) z = z | bit;
        p = p >> 3;
        bit = bit << 1;
      }
    }
    public int Diff(ref ShuffledPoint pt)
    {
      // Returns Int32.MaxValue unless both higher codes match, so only p0 is ever subtracted.
      if ((p2 != pt.p2) || (p1 != pt.p1)) return Int32.MaxValue;
      return p0 - pt.p0;
    }
  
  }
}
