/*
 * Exposes a SphericalScanData through ISphericalInfoProvider. Speeds, densities, the pan check and
 * the absolute-azimuth flag pass straight through from the data. StartAngle and Sector come from
 * the picture bounds of the data's areas. A DataLength set here overrides the data's own length
 * and makes Time0 follow from it at the data's byte rate. ChkZero is only stored.
 */
namespace melvania.sc.ScanDeflection
{
using norlania.lib.math.scan; //SphericalScanData
using melvania.lib.Interfaces; //ISphericalInfo


/// <summary>
/// extended spherical interface
/// </summary>

public class SphericalScanInfoEx : ISphericalInfoProvider
{
    private SphericalScanData m_data;
    private long m_dataLength;
    private bool m_ChkZero;

    public SphericalScanInfoEx(SphericalScanData _dat)
    {
        m_data = _dat;
    }

    #region ISphericalInfo Members

    public double StartAngle
    {
        get
        {
            double amin,amax,pmin,pmax;
            // Bounds without the pan margin, as Sector takes them: StartAngle plus Sector is the end.
            SphericalScanData.GetPictureBounds(m_data.m_areas, m_data.HSpeed, false, out amin, out amax, out pmin, out pmax);
            return amin;
        }//get
    }//StartAngle

    public double MirrorSpeed
    {
        get { return m_data.VSpeed; }
    }

    public double PanSpeed
    {
        get { return m_data.HSpeed; }
    }

    public double Sector
    {
        get
        {
            double amin,amax,pmin,pmax;
            // Same bounds as StartAngle, so amin 30 and amax 120 give a sector of 90 starting at
            // 30.
            SphericalScanData.GetPictureBounds(m_data.m_areas, m_data.HSpeed, false, out amin, out amax, out pmin, out pmax);
            return amax - amin;
        }
    }

    public bool ChkZero
    {
        get { return m_ChkZero; }
        set { m_ChkZero = value; }
    }

    public long DataLength
    {
        get
        {
            // Zero counts as unset, so assigning 0 brings back the data's own length.
            if (m_dataLength != 0) return m_dataLength;
            return m_data.DataLength;
        }
        set { m_dataLength = value; }
    }

    public double Time0
    {
        get
        {
            // Example: an override of 1000000 bytes at 500000 bytes per second gives 2 seconds
            // instead of the data's Time.
            if (m_dataLength != 0)
                return m_dataLength / m_data.BytesPerSec;
            return m_data.Time;
        }//get
    }//Time0

    public double VRes
    {
        get
        {
            return m_data.VDens;
        }//get
    }//VRes

    public double HRes
    {
        get
        {
            return m_data.HDens;
        }
    }

    public PanCheckOptions CheckPan
    {
        get { return m_data.CheckPan; }
    }

    public bool UseAbsoluteAzimuth
    {
        get { return m_data.UseAbsoluteAzimuth; }
    }

    #endregion
}//SphericalScanInfoEx


}//namespace
