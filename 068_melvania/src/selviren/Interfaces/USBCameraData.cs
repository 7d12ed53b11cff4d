/*
 * Copy of an IUSBCameraData: the constructor copies its five values into settable properties, so
 * later changes to the source don't reach the copy.
 */
namespace melvania.lib.Interfaces
{
  //copy of USB camera description
  public class USBCameraData : IUSBCameraData
  {
    public USBCameraData(IUSBCameraData _in)
    {
      Type = _in.Type;
      Name = _in.Name;
      SelectKey = _in.SelectKey;
      HAngle = _in.HAngle;
      DirAngle = _in.DirAngle;
    }

    public string Type { get; set; }
    public string Name { get; set; }
    public string SelectKey { get; set; }
    public double HAngle { get; set; }
    public double DirAngle { get; set; }
  }
}
