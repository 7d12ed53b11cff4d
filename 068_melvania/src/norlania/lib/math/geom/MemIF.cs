/*
 * Specializes MemX for IntFace elements by supplying their byte size and array allocation, and can
 * fill itself from an ArrayList in order.
 */
using System;


using norlania;
namespace norlania.lib.math.geom {
  public class MemIF : MemX<IntFace> {
    public MemIF(int _nx, int _ny) : base(_nx, _ny) {

    }

    public MemIF(int _nx) : base(_nx) {

    }

    unsafe protected override int ElSize() {
      return sizeof(IntFace);
    }

    protected override object Alloc(int n) {
      return new IntFace[n];
    }
    public MemIF(System.Collections.ArrayList _arr) :base(_arr.Count ) {
      int i = 0;
      // Any element that is not an IntFace throws InvalidCastException.
      foreach (IntFace pnt in _arr )
        this[i++] = pnt;
    }
  }  
}//norlania.lib.math.geom
