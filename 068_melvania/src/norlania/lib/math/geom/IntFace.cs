/*
 * Mutable value type holding three int indices; Reverse swaps the first two, which reverses the
 * cyclic order of the three.
 */
namespace norlania.lib.math.geom
{
  public struct IntFace
  {
    public int v1, v2, v3;
    public IntFace(int a1, int a2, int a3)
    {
      v1 = a1;
      v2 = a2;
      v3 = a3;
    }

    public void Set(int a1, int a2, int a3)
    {
      v1 = a1;
      v2 = a2;
      v3 = a3;
    }

    public override string ToString()
    {
      return string.Format("<IFace: {0} {1} {2}>", v1, v2, v3);
    }

    public void Reverse()
    {
      int iv = v1;
      v1 = v2;
      v2 = iv;
    }
  }
}
