/*
 * Carries marker search settings in scaled units. The second constructor converts a
 * LibMarkersOptions, and NeedSearch is true when at least one search type is enabled.
 */
namespace norlania.lib.math.geom
{
  public class MFMarkersOptions
  {        
    public int SSize;
    public double RMin;
    public double RMax;
    public double RectQLim;
    public double SphQLim;
    public double CircQLim;
    public bool SearchRect;
    public bool SearchSph;
    public bool SearchCirc;
    public int Threshold;
    public bool UseCenter;
    public int MarkersMaxDist;
    public int MarkersMinDist;

    /// <summary>
    /// These defaults differ from a converted default LibMarkersOptions. RectQLim is 1 rather than
    /// 0.66, SearchRect is true, and SSize is 12000000 rather than 745654.
    /// </summary>
    public MFMarkersOptions()
    {        
        SSize = 12000000;
        RMax = 250000;
        RMin = 15000;
        RectQLim = 1;
        SphQLim = 0.05;
        CircQLim = 0.05;
        SearchRect = true;
        SearchSph = false;
        SearchCirc = false;
        UseCenter = true;
        Threshold = 1000;
        MarkersMaxDist = int.MaxValue;
        MarkersMinDist = 0;
    }

    /// <summary>
    /// UseCenter is not copied, so it stays false here although the default constructor sets it
    /// true.
    /// </summary>
    public MFMarkersOptions(LibMarkersOptions dat)
    {        
        SSize = (int)(dat.SSize * 745654.0444444445);
        RMax = dat.RMax*1000.0;
        RMin = dat.RMin*1000.0;
        RectQLim = dat.RectQLim;
        SphQLim = dat.SphQLim;
        CircQLim = dat.CircQLim;
        SearchSph = dat.SearchSph;
        SearchRect = dat.SearchRect;
        SearchCirc = dat.SearchCircle;
        Threshold = dat.Threshold;
        MarkersMaxDist = dat.MarkersMaxDist;
        MarkersMinDist = dat.MarkersMinDist;
    }

    public bool NeedSearch
    {
        get { return SearchSph || SearchRect || SearchCirc; }
    }
  }
}
