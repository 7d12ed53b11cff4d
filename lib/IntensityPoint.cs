/// <summary>
/// A 3D point in double coordinates that carries a 16-bit unsigned intensity value.
/// </summary>
public struct IntensityPoint
{
    public double x;
    public double y;
    public double z;
    public ushort intensity;
}
