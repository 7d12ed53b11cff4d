/*
 * IntFace holds the three vertex indices of a triangle. MemIF stores faces in a MemX container,
 * reports the struct's unmanaged size as the element size and allocates IntFace arrays.
 */
using System;
using System.Collections;
using norlania.lib.math.geom;

namespace norlania.lib.math.geom
{
    public struct IntFace
    {
        public int v1, v2, v3;
        public IntFace(int a1, int a2, int a3)
        { v1 = a1; v2 = a2; v3 = a3; }
        public void Set(int a1, int a2, int a3)
        { v1 = a1; v2 = a2; v3 = a3; }
        public override string ToString()
        {
            return string.Format("<IFace: {0} {1} {2}>", v1, v2, v3);
        }
        /// <summary>
        /// Swapping two vertices reverses the triangle's winding order.
        /// </summary>
        public void Reverse()
        { int a = v1; v1 = v2; v2 = a; }
    }
    public unsafe class MemIF : MemX<IntFace>
    {
        public MemIF(int _nx, int _ny) : base(_nx, _ny) { }
        public MemIF(int _nx) : base(_nx) { }
        protected override int ElSize() { return sizeof(IntFace); }
        protected override object Alloc(int n) { return new IntFace[n]; }

        /// <summary>
        /// Every element must be a boxed IntFace, or the unboxing cast throws.
        /// </summary>
        public MemIF(ArrayList _arr):base(_arr.Count)
        {
            int k = 0;
          foreach (var k1 in _arr)
            this[k++] = (IntFace)k1;
        }
    }
}
