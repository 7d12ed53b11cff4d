/*
 * Defines the serializable parameter containers passed around for a scan: a rectangle held as four
 * edge coordinates, the TorsaraParams bundle that groups scan mode, secondary options, camera
 * options and raw preference bytes, client display settings that turn density figures into a scale
 * factor, and the ScanOptions flag set. CreateDefaultParams builds a fully populated starting
 * bundle, and DeepCopy gives an independent copy by cloning each nested object through its own
 * Clone method, including ScanOptions.Clone.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;

using norlania.lib.math.scan;

using melvania.lib.Interfaces;

namespace norlania.valsato.ispc {
  /// <summary>
  /// Stores edges rather than size, so Right and Bottom are far edges in the same sense as
  /// Rectangle.Right and Rectangle.Bottom (origin plus extent).
  /// </summary>
  [DataContract]
  public class SPCRectangle {
    [DataMember]
    public int Top;
    [DataMember]
    public int Bottom;
    [DataMember]
    public int Right;
    [DataMember]
    public int Left;

    public SPCRectangle() {
    }

    public SPCRectangle(Rectangle r) {
      Left = r.Left;
      Right = r.Right;
      Top = r.Top;
      Bottom = r.Bottom;
    }

    /// <summary>
    /// Parses "left top width height" separated by spaces; all sides are zero if the text is invalid
    /// </summary>
    public SPCRectangle(string r) {
      // For "10 20 30 40" this gives Left 10, Top 20, Right 10+30=40 and Bottom 20+40=60; repeated
      // spaces are ignored because empty entries are removed.
      try {
        var parts = r.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Left = int.Parse(parts[0]);
        Right = Left + int.Parse(parts[2]);
        Top = int.Parse(parts[1]);
        Bottom = Top + int.Parse(parts[3]);
      }
      catch {
        // Reached on null text, fewer than four parts or a non-numeric part; any sides already
        // assigned before the throw are reset here, so the result is never partly filled.
        Left = 0;
        Top = 0;
        Bottom = 0;
        Right = 0;
      }
    }

    public override string ToString() {
      return string.Format("X:{0} Y:{1} W:{2} H:{3}", Left, Top, Right - Left, Bottom - Top);
    }

    public Rectangle ToRectangle() {
      // Swapped edges are normalized, so Left 50 and Right 10 give X 10 and width 40 rather than a
      // negative width.
      var top = Math.Min(Top, Bottom);
      var bottom = Math.Max(Top, Bottom);
      var left = Math.Min(Left, Right);
      var right = Math.Max(Left, Right);
      return new Rectangle(left, top, right - left, bottom - top);
    }

    public int[] toPixels() {
      // Grows the box by one pixel on every side and returns the values in the order left, right,
      // top, bottom; for Left 10, Right 40, Top 20, Bottom 60 this is {9, 41, 19, 61}.
      return new[] { Left - 1, Right + 1, Top - 1, Bottom + 1 };
    }
  }

  [DataContract]
  public class TorsaraParams : ITorsaraParams, IParamsScan {
    [DataMember]
    public long TimeStampLastModified {
      get;
      set;
    }

    /// <summary>
    /// True if connection has been successfully established and parameters were sent from server
    /// </summary>
    [DataMember]
    public bool ParametersInitialized {
      get;
      set;
    }

    [DataMember]
    public string ScanFileName { get; set; }

    [DataMember]
    public string ConverterString {
      get;
      set;
    }

    [DataMember]
    public ScanModeParams ScanParams {
      get;
      set;
    }

    [DataMember]
    public  ScanOptions SecondaryOptions {
      get;
      set;
    }

    [DataMember]
    public melvania.lib.Interfaces.CameraParams CameraOptions {
      get;
      set;
    }

    [DataMember]
    public double BatteryWarningTime {
      get;
      set;
    }

    [DataMember]
    public byte[] XmlPrefs {
      get;
      set;
    }

    /// <summary>
    /// MemberwiseClone copies every member, and the reference-typed ones are then replaced with
    /// clones so that changes to the copy's nested options or preference bytes don't reach this
    /// instance; null members simply stay null.
    /// </summary>
    public TorsaraParams DeepCopy() {
      var res = (TorsaraParams)this.MemberwiseClone();
      if(this.ScanFileName != null) {
        res.ScanFileName = (string)this.ScanFileName.Clone();
      }
      if(this.SecondaryOptions != null) {
        res.SecondaryOptions = this.SecondaryOptions.Clone();
      }
      if(this.ScanParams != null) {
        res.ScanParams = this.ScanParams.Clone();
      }
      if(this.CameraOptions != null) {
        res.CameraOptions = this.CameraOptions.Clone();
      }
      if(this.XmlPrefs != null) {
        res.XmlPrefs = (byte[])this.XmlPrefs.Clone();
      }
      res.ConverterString = this.ConverterString;
      return res;
    }

    [JetBrains.Annotations.NotNull]
    public static TorsaraParams CreateDefaultParams() {
      return new TorsaraParams {
        ScanFileName="scan.c3d",
        ScanParams=new ScanModeParams {
          HDens=30, // in normal lib values are uknown at this stage, so we are hardcoding _nicezed_ values
          VDens=30,
          ConfigurationName="StandardConfiguration_1pass_HQ",
          ScanRegions=ZPolygon.FromFullVolume().ToArray(),
          IsPreview=false,
          UserModeKey="Normal",
          UserModeName="Normal",
          SavePrecomputedStream=false
        },
        SecondaryOptions=new ScanOptions {
          DeletePreview=true,
          DetailedLog=false,
          FansOn=true,
          ForceFindZero=false,
          MirrorDown=false,
          PanCur=false,
          CalibrationType="ONCE",
          PreviewCalibrationType="",
          PreviewAutoExport=true,
          PanRet=true,
          InsertDate=true
        },
        CameraOptions=new CameraParams {
          TWait=3,
          MakeSeriesBeforeScan=false
        }
      };
    }
  }

  #region Marshaled Client Display Settings Class
  public class ClientDisplaySettings {
    [DataMember]
    public bool UseMetrics { get; set; }
    [DataMember]
    public int HDensityShowStyle { get; set; }
    [DataMember]
    public int VDensityShowStyle { get; set; }
    [DataMember]
    public double CentralDistance { get; set; }

    /// <summary>
    /// Only the Mrad_Step and PointSep_mm display modes are scaled, and the factor falls as
    /// CentralDistance grows: with CentralDistance 1000 it is 9144000 / 6283.19, about 1455.3; any
    /// other mode returns 1, and a CentralDistance of 0 yields positive infinity for the scaled
    /// modes.
    /// </summary>
    public double GetDensCoeff(ShowResolutionMode _mode) {
      if(_mode == ShowResolutionMode.Mrad_Step || _mode == ShowResolutionMode.PointSep_mm) {
        return 9144000d / (2 * Math.PI * this.CentralDistance);
      } else {
        return 1;
      }
    }
    /// <summary>
    /// The stored int style is cast to ShowResolutionMode, so a value outside the enum simply takes
    /// the factor-1 path.
    /// </summary>
    public double GetHDensCoeff() {
      return this.GetDensCoeff((ShowResolutionMode)HDensityShowStyle);
    }
    public double GetVDensCoeff() {
      return this.GetDensCoeff((ShowResolutionMode)VDensityShowStyle);
    }
  }
  #endregion

  #region ParamsStructure
  /// <summary>
  /// All parameters that being sent to PC to setup correct PC behavior
  /// </summary>
  [DataContract]
  public class ScanOptions : IScanOptions,IParamsModelBase,IPreviewParameters {
    [DataMember] public bool DetailedLog { get; set; }
    [DataMember] public bool SoundOn { get; set; }
    [DataMember] public int ScanDelay { get; set; }
    [DataMember] public bool ScanDelayOn { get; set; }
    [DataMember] public bool FansOn { get; set; }
    [DataMember] public bool MirrorDown { get; set; }
    [DataMember] public bool IgnoreCameraError { get; set; }
    [DataMember] public bool PanRet { get; set; }
    [DataMember] public bool PanCur { get; set; }
    [DataMember] public bool ForceFindZero { get; set; }
    [DataMember] public string CalibrationType { get; set; }

    [DataMember] public string PreviewCalibrationType { get; set; }
    [DataMember] public bool PreviewAutoExport { get; set; }

    [DataMember] public bool DeletePreview { get; set; }
    [DataMember] public bool InsertDate { get; set; }
    /// <summary>
    /// A shallow copy is enough here because every member is a bool, an int or an immutable string.
    /// </summary>
    public ScanOptions Clone() {
      return (ScanOptions)this.MemberwiseClone();
    }
  }
  #endregion
}
