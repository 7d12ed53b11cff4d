/*
 * Color-mapping settings for a value layer: value range, min and max colors, step, and periodic,
 * saturate and negative flags. Every constructor sets the same default colors. The range comes
 * from fixed defaults, from a MinMax query, or from scanning the layer's values. SyncUp and
 * SyncDown move a subset to and from an IParams under "ME_" keys. GetColorConvertor builds the
 * converter chosen by the flags.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.sc.ScanLib;
using norlania.lib.math;


namespace melvania.lib.Layers
{
  //represents parameters of colorisation, Max-Min

  [TypeConverterAttribute(typeof(ExpandableObjectConverter))]

  public class MEDTParams
  {
    /// <summary>
    /// Set by the constructors and Copy, but not read by GetColorConvertor or the Sync methods.
    /// </summary>
    public Color MaxAltColor;
    public Color MinAltColor;
    public Color OutColor;

    private Color m_MaxColor;
    private Color m_MinColor;
    
    private double m_MaxValue;
    private double m_MinValue;
    private double m_DistStep;
    private bool m_period;
    private bool m_saturate;
    private bool m_UseNegative;
    /// <summary>
    /// Starts at 1. Only SyncUp and the setter change it, and Copy carries it over.
    /// </summary>
    private int m_VisibilityRank=1;


//bug virtual process of Minimum negative value
  public static Color MinNegative = Color.Black;

  //bug virtual process of Maximum negative value
  public static Color MaxNegative = Color.Red;


    [Category("Misc")]
    [Description("Visibility Rank")]
    public int VisibilityRank
    {
      get { return m_VisibilityRank; }
      set { m_VisibilityRank=value;}
    }

    [Category("Misc")]
    [Description("MaxColor")]
    public Color MaxColor
    {
      get { return m_MaxColor;}
      set { m_MaxColor =value;}
    }

    [Category("Misc")]
    [Description("MinColor")]
    public Color MinColor
    {
      get { return m_MinColor;}
      set { m_MinColor =value;}
    }

    [Category("Misc")]
    [Description("MaxValue")]
    public double MaxValue
    {
      get {return m_MaxValue;}
      set {m_MaxValue =value;}
    }

    [Category("Misc")]
    [Description("MinValue")]
    public double MinValue
    {
      get { return m_MinValue;}
      set {m_MinValue =value;}
    }

    [Category("Misc")]
    [Description("Step")]
    public double DistStep
    {
      get { return m_DistStep;}
      set {m_DistStep =value;}
    }

    [Category("Misc")]
    [Description("Periodic")]
    public bool period
    {
      get {return m_period;}
      set {m_period =value;}
    }

    [Category("Misc")]
    [Description("Saturate")]
    public bool saturate
    {
      get { return m_saturate;}
      set {m_saturate =value;}
    }

    [Category("Misc")]
    [Description("UseNegative")]
    public bool UseNegative
    {
      get { return m_UseNegative;}
      set {m_UseNegative =value;}
    }


    public MEDTParams()
    {
      MaxColor=Color.Lime;
      MinColor=Color.Black;
      MaxAltColor =Color.FromArgb(255,0,0);
      MinAltColor =Color.FromArgb(64,0,0);
      OutColor =Color.FromArgb(64,64,64);
      // Range 0 to 20000 with step 20000, so in periodic mode one period spans the whole default
      // range.
      MaxValue=20000;
      MinValue=0;
      DistStep=20000;
      period = true;
      saturate = true;
      UseNegative = false;
    }

    public MEDTParams(IAmpImage amp, string layer)
    {
      MaxColor=Color.Lime;
      MinColor=Color.Black;
      MaxAltColor =Color.FromArgb(255,0,0);
      MinAltColor =Color.FromArgb(64,0,0);
      OutColor =Color.FromArgb(64,64,64);
      // Index 0 is read as the minimum and 1 as the maximum; for [-5, 15] the step is 20.
      double[] mimi=amp.MinMax(layer);
      MaxValue=mimi[1];
      MinValue=mimi[0];
      DistStep =Math.Abs(mimi[1]-mimi[0]);
      period=true;
      saturate=true;
      UseNegative = false;
    }


    public MEDTParams(IMaskViewContent amp, string layer)
    {
      MaxColor=Color.Lime;
      MinColor=Color.Black;
      MaxAltColor =Color.FromArgb(255,0,0);
      MinAltColor =Color.FromArgb(64,0,0);
      OutColor =Color.FromArgb(64,64,64);
      double[] mimi=amp.MinMax(layer);
      // The int cast truncates toward zero while the step uses the raw values: [-3.9, 12.7] gives
      // Min -3, Max 12 and step 16.6.
      MaxValue=(int)mimi[1];
      MinValue=(int)mimi[0];
      DistStep =Math.Abs(mimi[1]-mimi[0]);
      period=true;
      saturate=true;
      UseNegative = false;
    }



    //to bias colors...almost an inscope object
    public MEDTParams(LayerA amp)
    {
      MaxColor=Color.Lime;
      MinColor=Color.Black;
      MaxAltColor =Color.FromArgb(255,0,0);
      MinAltColor =Color.FromArgb(64,0,0);
      OutColor =Color.FromArgb(64,64,64);
      // MaxValue and MinValue start at 0 here, so the range always includes 0: values 5 to 9 give
      // Min 0, Max 9 and step 9.
      Mem m=amp.Array;
      for (int x=0;x<amp.NX;x++)
        for (int y=0;y<amp.NY;y++)
        {
          int v=m.GetInt(x,y);
          {
            if (v>MaxValue)MaxValue=v;
            if (v<MinValue)MinValue=v;
          }
        }
      DistStep =Math.Abs(MaxValue-MinValue);
      period=true;
      saturate=true;
      UseNegative = false;
    }

    /// <summary>
    /// Starts from the default constructor and overwrites every setting, so the copy shares no
    /// state with this instance.
    /// </summary>
    public MEDTParams Copy()
    {
      MEDTParams res = new MEDTParams();
      res.VisibilityRank = VisibilityRank;
      res.MaxColor = MaxColor;
      res.MinColor = MinColor;
      res.MaxAltColor = MaxAltColor;
      res.MinAltColor = MinAltColor;
      res.OutColor = OutColor;
      res.MaxValue = MaxValue;
      res.MinValue = MinValue;
      res.DistStep = DistStep;
      res.period = period;
      res.saturate = saturate;
      res.UseNegative = UseNegative;
      return res;
    }

    /// <summary>
    /// Only keys present in ipars are applied; others keep their current values. Colors come in as
    /// ARGB ints, and UseNegative and the alternate colors are never read.
    /// </summary>
    public void SyncUp(IParams ipars)
    {
      if (ipars.Has("ME_VisRank")) m_VisibilityRank = ipars.GetInt("ME_VisRank");
      if (ipars.Has("ME_MaxValue")) MaxValue = ipars.GetDouble("ME_MaxValue");
      if (ipars.Has("ME_MinValue")) MinValue = ipars.GetDouble("ME_MinValue");
      if (ipars.Has("ME_MaxColor")) MaxColor = Color.FromArgb(ipars.GetInt("ME_MaxColor"));
      if (ipars.Has("ME_MinColor")) MinColor = Color.FromArgb(ipars.GetInt("ME_MinColor"));
      if (ipars.Has("ME_Step")) DistStep = ipars.GetDouble("ME_Step");
      if (ipars.Has("ME_Periodic")) period = ipars.GetBool("ME_Periodic");
      if (ipars.Has("ME_Saturate")) saturate = ipars.GetBool("ME_Saturate");
    }

    /// <summary>
    /// Writes all eight keys that SyncUp reads, so a SyncDown followed by SyncUp restores those
    /// settings.
    /// </summary>
    public void SyncDown(IParams ipars)
    {
      ipars.Set("ME_VisRank", VisibilityRank);
      ipars.Set("ME_MaxValue",MaxValue);
      ipars.Set("ME_MinValue",MinValue);
      ipars.Set("ME_MaxColor",MaxColor.ToArgb());
      ipars.Set("ME_MinColor",MinColor.ToArgb());
      ipars.Set("ME_Step",DistStep);
      ipars.Set("ME_Periodic",period);
      ipars.Set("ME_Saturate",saturate);
    }

    /// <summary>
    /// Periodic with saturate passes the value range; periodic without saturate passes only the
    /// step and colors; non-periodic uses Val2ColorBase over MinValue to MaxValue. UseNegative
    /// swaps the first color pair for the static negative colors.
    /// </summary>
    public IVal2Color GetColorConvertor()
    {
      if (period)
      {
        if (saturate)
        {
          if (UseNegative) return new Val2ColorPeriodic(DistStep, MinValue, MaxValue, MinNegative, MaxNegative, MinColor, MaxColor, true);
          else return new Val2ColorPeriodic(DistStep, MinValue, MaxValue, MinColor, MaxColor, MinColor, MaxColor, true);
        }
        else
        {
          if (UseNegative) return new Val2ColorPeriodic(DistStep, MinNegative, MaxNegative, MinColor, MaxColor);
          else return new Val2ColorPeriodic(DistStep, MinColor, MaxColor, MinColor, MaxColor);
        }
      }
      else
        return new Val2ColorBase(MinValue, MaxValue, MinColor, MaxColor);
    }
  }
}
