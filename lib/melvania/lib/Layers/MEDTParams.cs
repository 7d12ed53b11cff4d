/*
 * Holds the settings that map a layer's numeric values to colors: a value range, a step, min and
 * max colors, and switches for periodic, saturating and negative coloring. Constructors either use
 * fixed defaults or derive the range from a layer's data. SyncUp and SyncDown move the settings to
 * and from a named parameter set, and GetColorConvertor turns the current settings into an
 * IVal2Color.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace melvania.lib.Layers
{
 [TypeConverter(typeof(ExpandableObjectConverter))]
 public class MEDTParams
 {
    [CategoryAttribute("Misc"), DescriptionAttribute("Visibility Rank")]
    public int VisibilityRank { get { return m_VisibilityRank; } set { m_VisibilityRank = value; } }

  [CategoryAttribute("Misc"), DescriptionAttribute("MaxColor")]
  public Color MaxColor { get { return m_MaxColor; } set { m_MaxColor = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("MinColor")]
  public Color MinColor { get { return m_MinColor; } set { m_MinColor = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("MaxValue")]
  public double MaxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("MinValue")]
  public double MinValue { get { return m_MinValue; } set { m_MinValue = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("Step")]
  public double DistStep { get { return m_DistStep; } set { m_DistStep = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("Periodic")]
  public bool period { get { return m_period; } set { m_period = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("Saturate")]
  public bool saturate { get { return m_saturate; } set { m_saturate = value; } }
  [CategoryAttribute("Misc"), DescriptionAttribute("UseNegative")]
  public bool UseNegative { get { return m_UseNegative; } set { m_UseNegative = value; } }

  private Color m_MaxColor;
  private Color m_MinColor;
  private double m_MaxValue;
  private double m_MinValue;
  private double m_DistStep;
  private bool m_period;
  private bool m_saturate;
  private bool m_UseNegative;
  /// <summary>
  /// Only VisibilityRank has a field initializer, so every constructor leaves it at 1 until SyncUp
  /// or the setter changes it.
  /// </summary>
  private int m_VisibilityRank = 1;

  /// <summary>
  /// These statics are shared by all instances, and GetColorConvertor reads them whenever
  /// UseNegative is set, so changing them affects every convertor built afterwards.
  /// </summary>
  public static Color MinNegative = Color.Black;
  public static Color MaxNegative = Color.Red;

  public  Color MaxAltColor;
  public  Color MinAltColor;
  public  Color OutColor;
  public MEDTParams()
  {
   MaxColor= Color.Lime;
   MinColor= Color.Black;
   MaxAltColor= Color.FromArgb(255,0,0);
   MinAltColor = Color.FromArgb(64,0,0);
   OutColor= Color.FromArgb(64,64,64);
   MaxValue= 20000;
   MinValue= 0;
   DistStep= 20000;
   period= true;
   saturate= true;
   UseNegative= false;
  }

  public  MEDTParams(IAmpImage amp,string layer)
  {
   MaxColor= Color.Lime;
   MinColor= Color.Black;
   MaxAltColor= Color.FromArgb(255,0,0);
   MinAltColor = Color.FromArgb(64,0,0);
   OutColor= Color.FromArgb(64,64,64);
   double[] mm = amp.MinMax(layer);
   MaxValue =  mm[1];
   MinValue=  mm[0];
   DistStep = Math.Abs(mm[1]-mm[0]);
   period= true;
   saturate= true;
   UseNegative= false;
  }
  public  MEDTParams(IMaskViewContent amp,string layer)
  {
   MaxColor= Color.Lime;
   MinColor= Color.Black;
   MaxAltColor= Color.FromArgb(255,0,0);
   MinAltColor = Color.FromArgb(64,0,0);
   OutColor= Color.FromArgb(64,64,64);
   double[] mm = amp.MinMax(layer);
   // Unlike the IAmpImage constructor, this one truncates the range ends toward zero while
   // DistStep uses the raw values: MinMax {0.7, 10.4} gives MinValue 0, MaxValue 10 and DistStep
   // 9.7.
   MaxValue =  (int)mm[1];
   MinValue=  (int)mm[0];
   DistStep = Math.Abs(mm[1]-mm[0]);
   period= true;
   saturate= true;
   UseNegative= false;
  }
  public  MEDTParams(LayerA amp)
  {
   MaxColor= Color.Lime;
   MinColor= Color.Black;
   MaxAltColor= Color.FromArgb(255,0,0);
   MinAltColor = Color.FromArgb(64,0,0);
   OutColor= Color.FromArgb(64,64,64);
   norlania.lib.math.Mem am=amp.Array;
   // MaxValue and MinValue start at zero here, so the scanned range always includes zero: cells
   // holding 5 to 9 give MinValue 0, MaxValue 9 and DistStep 9.
   for (int nx=0; nx<amp.NX ; nx++) 
   { 
    for (int ny=0; ny<amp.NY; ny++) 
    {
     int v = am.GetInt(nx,ny);
     if(v>MaxValue) MaxValue=v;
     if(v<MinValue) MinValue=v;
    }
   }
   DistStep = Math.Abs(MaxValue-MinValue);
   period= true;
   saturate= true;
   UseNegative= false;
  }

  public MEDTParams Copy()
  {
   // Copy starts from the default constructor and then overwrites every instance field, so the
   // result shares no mutable state with this object.
   MEDTParams ep =new MEDTParams();
   ep.VisibilityRank=VisibilityRank;
   ep.MaxColor=MaxColor;
   ep.MinColor=MinColor;
   ep.MaxAltColor=MaxAltColor;
   ep.MinAltColor=MinAltColor;
   ep.OutColor=OutColor;
   ep.MaxValue=MaxValue;
   ep.MinValue=MinValue;
   ep.DistStep=DistStep;
   ep.period=period;
   ep.saturate=saturate;
   ep.UseNegative=UseNegative;
   return ep;
  }

  public void SyncUp(RSParm.IParams ipars)
  {
   // Absent keys leave the current value, and UseNegative and the Alt and Out colors are not read
   // from the set.
   if(ipars.Has("ME_VisRank")) m_VisibilityRank =ipars.GetInt("ME_VisRank");
   if(ipars.Has("ME_MaxValue")) MaxValue = ipars.GetDouble("ME_MaxValue");
   if(ipars.Has("ME_MinValue")) MinValue = ipars.GetDouble("ME_MinValue");
   if(ipars.Has("ME_MaxColor")) MaxColor = Color.FromArgb(ipars.GetInt("ME_MaxColor"));
   if(ipars.Has("ME_MinColor")) MinColor = Color.FromArgb(ipars.GetInt("ME_MinColor"));
   if(ipars.Has("ME_Step")) DistStep = ipars.GetDouble("ME_Step");
   if(ipars.Has("ME_Periodic")) period = ipars.GetBool("ME_Periodic");
   if(ipars.Has("ME_Saturate")) saturate = ipars.GetBool("ME_Saturate");
  }
  public void SyncDown(RSParm.IParams ipars)
  {
   ipars.Set("ME_VisRank",VisibilityRank);
   ipars.Set("ME_MaxValue",MaxValue);
   ipars.Set("ME_MinValue",MinValue);
   // Colors are stored as packed ARGB integers, which SyncUp turns back with Color.FromArgb, so a
   // round trip keeps alpha.
   ipars.Set("ME_MaxColor",MaxColor.ToArgb());
   ipars.Set("ME_MinColor",MinColor.ToArgb());
   ipars.Set("ME_Step",DistStep);
   ipars.Set("ME_Periodic",period);
   ipars.Set("ME_Saturate",saturate);
  }
  
  /// <summary>
  /// A non-periodic setting gives Val2ColorBase over MinValue to MaxValue. A periodic one gives
  /// Val2ColorPeriodic with DistStep, and saturate adds the value range and a trailing true.
  /// UseNegative puts the static MinNegative and MaxNegative in the first color pair; otherwise
  /// MinColor and MaxColor are passed twice. The defaults yield Val2ColorPeriodic(20000, 0, 20000,
  /// Black, Lime, Black, Lime, true).
  /// </summary>
  public  melvania.lib.Gen.IVal2Color GetColorConvertor()
  {
   melvania.lib.Gen.IVal2Color cvt;
   if(period)
   {
    if(saturate)
    {
     if(UseNegative)
     {
      cvt= new melvania.lib.Gen.Val2ColorPeriodic(DistStep,MinValue,MaxValue,MinNegative,MaxNegative,MinColor,MaxColor,true);
     }
     else
     {
      cvt= new melvania.lib.Gen.Val2ColorPeriodic(DistStep,MinValue,MaxValue,MinColor,MaxColor,MinColor,MaxColor,true);
     }
    }
    else
    {
     if(UseNegative)
     {
      cvt= new melvania.lib.Gen.Val2ColorPeriodic(DistStep,MinNegative,MaxNegative,MinColor,MaxColor);
     }
     else
     {
      cvt= new melvania.lib.Gen.Val2ColorPeriodic(DistStep,MinColor,MaxColor,MinColor,MaxColor);
     }
    }
   }
   else
   {
    cvt=new melvania.lib.Gen.Val2ColorBase(MinValue,MaxValue,MinColor,MaxColor);
   }
   return cvt;
  }

 }

}
