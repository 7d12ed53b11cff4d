/*
 * Holds the option sets for scan filtering, marker search and marker, cloud and picture export,
 * and converts each set to and from a colon-separated text form. GetString builds that text from
 * the current fields. FillFromString takes the same text already split into tokens. The export
 * variants receive the file name separately from the remaining tokens. Most structs read only the
 * fields their flags enable, so a value field counts only when its Use or Find flag is set.
 */
using System;
using System.IO;

namespace norlania.lib.math.scan {
  public struct ProcessScanFilters {
    public bool UseMinAmp;
    public bool UseMaxAmp;
    public bool UseMinDist;
    public bool UseMaxDist;
    public bool UseIncAngle;
    public bool UseGapWidth;
    public bool UseMinAreaSize;
    public double GapWidth;
    public double IncidenceAngle;
    public double MinDist, MaxDist;
    public double MinAmp, MaxAmp;
    public double MinAreaSize;

    /// <summary>
    /// Emits one ":key:value" pair for each enabled filter, in a fixed order, and returns an empty
    /// string when no flag is set. For example, gap 0.5 and minimum amplitude 12 give ":gap" with
    /// GapWidth in format "F2", followed by ":amin" with MinAmp in "F0".
    /// </summary>
    internal string GetString() {
      string str = "";
      if(UseGapWidth)str += ":gap:" + InvDouble.toString(GapWidth, "F2");
      if(UseIncAngle)str += ":alim:" + InvDouble.toString(IncidenceAngle, "F2");
      if(UseMinDist)str += ":dmin:" + InvDouble.toString(MinDist, "F2");
      if(UseMaxDist)str += ":dmax:" + InvDouble.toString(MaxDist, "F2");
      if(UseMinAmp)str += ":amin:" + InvDouble.toString(MinAmp, "F0");
      if(UseMaxAmp)str += ":amax:" + InvDouble.toString(MaxAmp, "F0");
      if(UseMinAreaSize)str += ":asize:" + InvDouble.toString(MinAreaSize, "F0");
      return str;
    }

    /// <summary>
    /// Tokens are read as key/value pairs. The loop stops before the last index, so a key with no
    /// value after it is ignored. An unknown key is skipped together with its value. If a key
    /// repeats, its last value wins. The method returns true whatever keys it meets.
    /// </summary>
    internal bool FillFromString(string[] args) {
      // Resets every flag and value, so any filter not named in args ends up disabled.
      this = new ProcessScanFilters();
      for(int i = 0; i < args.Length - 1; i += 2) {
        switch(args[i]) {
        case "gap":
          UseGapWidth = true;
          GapWidth = InvDouble.Parse(args[i + 1]);
          break;
        case "alim":
          UseIncAngle = true;
          IncidenceAngle = InvDouble.Parse(args[i + 1]);
          break;
        case "dmin":
          UseMinDist = true;
          MinDist = InvDouble.Parse(args[i + 1]);
          break;
        case "dmax":
          UseMaxDist = true;
          MaxDist = InvDouble.Parse(args[i + 1]);
          break;
        case "amin":
          UseMinAmp = true;
          MinAmp = InvDouble.Parse(args[i + 1]);
          break;
        case "amax":
          UseMaxAmp = true;
          MaxAmp = InvDouble.Parse(args[i + 1]);
          break;
        case "asize":
          UseMinAreaSize = true;
          MinAreaSize = InvDouble.Parse(args[i + 1]);
          break;
        }
      }
      return true;
    }
  };

  public struct ExportCoords {
    /// <summary>
    /// Treats _orient as a bit set: 1 is Y, 2 is P, 4 is T and 8 is A. For example, 5 gives "YT"
    /// and 0 gives an empty string.
    /// </summary>
    internal static string GetString(int _orient) {
      string str = "";
      if((_orient & 1) != 0) str += "Y";
      if((_orient & 2) != 0) str += "P";
      if((_orient & 4) != 0) str += "T";
      if((_orient & 8) != 0) str += "A";
      return str;
    }
    /// <summary>
    /// Reads only the first token and rebuilds the same bit set, adding each bit whose letter
    /// ProcessScanData.HasLetter reports. An empty args gives 0.
    /// </summary>
    internal static int FillFromString(string[] args) {
      if(args.Length == 0) return 0;
      int or = 0;
      if(ProcessScanData.HasLetter(args[0], 'Y')) or += 1;
      if(ProcessScanData.HasLetter(args[0], 'P')) or += 2;
      if(ProcessScanData.HasLetter(args[0], 'T')) or += 4;
      if(ProcessScanData.HasLetter(args[0], 'A')) or += 8;
      return or;
    }
  }

  public struct MarkerSearchParams {
    public int MaxNMarkers;
    public int MarkersMaxDist;
    public int MarkersMinDist;
    public int MarkersDrawRad;
    public bool FindRect;
    public bool FindSph;
    public bool FindCircular;
    public double RMin;
    public double RMax;
    public int Threshold;
    public double RectangularQual;
    public double SphericalQual;
    public double SSize;

    internal string GetString(bool _frect) {
      bool sph = FindSph, circular = FindCircular;
      // Rectangular markers are written when requested, when _frect forces them, or when neither
      // spherical nor circular search is on. This means the text always names at least one marker
      // kind.
      bool rect = FindRect || _frect || (!sph && !circular);
      string str = MaxNMarkers.ToString();
      str += ":D:" + MarkersMaxDist;
      str += ":W:" + MarkersDrawRad;
      str += ":L:" + MarkersMinDist;
      str += ":Z:" + SSize;
      if(rect)str += ":R:" + RectangularQual;
      if(sph)str += ":S:" + SphericalQual + ":" + InvDouble.toString(RMin, "F3") + ":" + InvDouble.toString(RMax, "F3");
      if(circular)str += ":C:" + Threshold;
      return str;
    }
    /// <summary>
    /// Expects the count, then the optional tagged groups D, W, L and Z in that order, then the
    /// marker kinds R, S and C in that order. Tags are matched case-insensitively. A failed
    /// marker-kind value prints a message and returns false. For example, ["5","D","200","R","0.7"]
    /// gives 5 markers, a maximum distance of 200, the default draw radius of 10, and rectangular
    /// search at quality 0.7.
    /// </summary>
    internal bool FillFromString(string[] args) {
      System.IO.TextWriter stdout = System.Console.Out;
      if(args.Length < 1) {
        stdout.WriteLine("Too few arguments");
        return false;
      }
      // Uses int.Parse, so a count that is not a number throws instead of returning false.
      MaxNMarkers = int.Parse(args[0]);
      // Defaults that apply unless the D, L or W groups below replace them.
      MarkersMaxDist = 100000000;
      MarkersMinDist = 0;
      MarkersDrawRad = 10;
      int i = 1;
      if(args.Length > 1) {
        if(args[i].Equals("D", StringComparison.InvariantCultureIgnoreCase)) {
          i += 1;
          MarkersMaxDist = int.Parse(args[i]);
          i += 1;
        }
        if(args.Length > i && args[i].Equals("W", StringComparison.InvariantCultureIgnoreCase)) {
          i += 1;
          MarkersDrawRad = int.Parse(args[i]);
          i += 1;
        }
      }
      if(args.Length > 2 && args.Length > i && args[i].Equals("L", StringComparison.InvariantCultureIgnoreCase)) {
        i += 1;
        MarkersMinDist = int.Parse(args[i]);
        i += 1;
      }
      if(args.Length > 3 && args.Length > i && args[i].Equals("Z", StringComparison.InvariantCultureIgnoreCase)) {
        i += 1;
        SSize = double.Parse(args[i]);
        i += 1;
      }
      // When tokens remain, the marker-kind section is explicit: all three kinds are cleared
      // first, and only the tags that follow turn kinds back on.
      if(args.Length > i) {
        FindSph = false;
        FindRect = false;
        FindCircular = false;
        if(args[i].Equals("R", StringComparison.InvariantCultureIgnoreCase)) {
          i += 1;
          FindRect = true;
          if(args.Length < i + 1) {
            stdout.WriteLine("Too few arguments for RectangularQual parameter");
            return false;
          }
          // Qualities are parsed with the current culture. RMin and RMax below swap commas for
          // dots and parse with the invariant culture, so radii accept either "0,5" or "0.5".
          if(!double.TryParse(args[i++], out RectangularQual)) {
            stdout.WriteLine("Failed to parse RectangularQual");
            return false;
          }
        }
        // S consumes three values in order: the quality, then RMin, then RMax. Each value is
        // checked for presence before it is parsed.
        if((args.Length >= i + 1) && args[i].Equals("S", StringComparison.InvariantCultureIgnoreCase)) {
          i += 1;
          if(args.Length < i + 1) {
            stdout.WriteLine("Too few arguments for SphericalQual parameter");
            return false;
          }
          FindSph = true;

          SphericalQual = 0.05;
          bool success = double.TryParse(args[i++], out SphericalQual);
          if(!success) {
            stdout.WriteLine("Failed to parse SphericalQual");
            return false;
          }
          if(args.Length < i + 1) {
            stdout.WriteLine("Too few arguments for RMin parameter");
            return false;
          }
          success = double.TryParse(args[i++].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out RMin);
          if(!success) {
            stdout.WriteLine("Failed to parse RMin");
            return false;
          }
          if(args.Length < i + 1) {
            stdout.WriteLine("Too few arguments for RMax parameter");
            return false;
          }
          success = double.TryParse(args[i++].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out RMax);
          if(!success) {
            stdout.WriteLine("Failed to parse RMax");
            return false;
          }
        }
        // C takes a single integer threshold.
        if((args.Length >= i + 1) && args[i].Equals("C", StringComparison.InvariantCultureIgnoreCase)) {
          i += 1;
          if(args.Length < i + 1) {
            stdout.WriteLine("Too few arguments for SphericalQual parameter");
            return false;
          }
          FindCircular = true;

          Threshold = 1000;
          if(!int.TryParse(args[i++], out Threshold)) {
            stdout.WriteLine("Failed to parse Threshold");
            return false;
          }
        }
      } else {
        // Reached when nothing follows the count and the D, W, L and Z groups. Rectangular search
        // is then chosen with fixed default qualities and size.
        FindRect = true;
        FindSph = false;
        FindCircular = false;
        RectangularQual = 0.66;
        SphericalQual = 0.05;
        SSize = 3;
      }

      return true;
    }
  }

  public struct MarkerExportParams {
    public string FileName;
    public string Format;
    public string Units;
    internal string GetString() {
      // Path.GetFullPath turns a relative name into an absolute one based on the current
      // directory. A null Format leaves nothing between the two colons.
      return Path.GetFullPath(FileName) + "::" + Format + ":" + Units;
    }
    internal bool FillFromString(string fname, string[] args) {
      // "file::units" or "file::format:units"; without a format the extension of the file gives it
      if(args.Length < 1) return false;

      FileName = fname;
      // With one token, Format stays null and that token is the units. With two or more, the first
      // token is the format and the last is the units, and any tokens between them are ignored.
      Format = args.Length > 1 ? args[0] : null;
      Units = args[args.Length - 1];
      return true;
    }
  }

  public struct CloudExportParams {
    public string FileName;
    public string Format;
    public string Units;
    public double Percent;
    public bool EqRes;
    public bool OnGrid;
    public bool On2dGrid;

    public double MaxNPoints;
    internal string GetString() {
      // Stores empty strings back into null Format and FileName. With no file name, fname stays
      // empty and Path.GetFullPath is never called.
      if(Format == null)Format = "";
      string fname = "";
      if(FileName == null)FileName = ""; else
      fname = Path.GetFullPath(FileName);
      string exp_nt = "";
      // The flag suffix is added only when at least one of EqRes, OnGrid or On2dGrid is set. Its
      // letters are E, G and R.
      if(EqRes || OnGrid || On2dGrid)exp_nt = ":" + (EqRes ? "E" : "") + (OnGrid ? "G" : "") + (On2dGrid ? "R" : "");
      return fname + "::" + Format + ":" + Units + ":" + InvDouble.toString(Percent, "F4") + ":" + InvDouble.toString(MaxNPoints, "G6") + exp_nt;
    }
    /// <summary>
    /// Needs at least a format and units. The format is lower-cased, and "btxv6" also forces that
    /// extension onto FileName.
    /// </summary>
    internal bool FillFromString(string fname, string[] args) {
      if(args.Length < 2) return false;

      FileName = fname; Format = args[0].ToLower();
      if(Format == "btxv6") FileName = Path.ChangeExtension(FileName, ".btxv6");
      Units = args[1];
      Percent = 1;
      MaxNPoints = 1e+12;
      EqRes = OnGrid = On2dGrid = false;
      int last_index = args.Length - 1;
      // When there are three or more tokens and the last one does not start with a digit, it is
      // read as flag letters, not a number.
      if(last_index >= 2 && !char.IsDigit(args[last_index][0])) {
        EqRes = ProcessScanData.HasLetter(args[last_index], 'E');
        OnGrid = ProcessScanData.HasLetter(args[last_index], 'G');
        On2dGrid = ProcessScanData.HasLetter(args[last_index], 'R');
        last_index--;
      }

      // Each numeric token of 1 or below becomes Percent, and anything larger becomes MaxNPoints.
      // For example, ["fmt","m","0.25","500000","EG"] gives 25 percent, 500000 points, EqRes and
      // OnGrid.
      for(int i = 2; i <= last_index; i++) {
        double val = InvDouble.Parse(args[i]);
        if(val <= 1) Percent = val; else MaxNPoints = val;
      }
      return true;
    }
  }

  public struct PictureExportParams {
    public string FileName;
    public string Format;
    public double Resolution;
    public double MaxNPoints;
    public bool Spherical;
    public bool InScanCoords;
    public bool SaveIntensityImage;
    public bool SaveColoredImage;

    internal string GetString() {
      string fname = Path.GetFullPath(FileName);
      return fname + "::" + InvDouble.toString(Resolution, "F2") + ":" + InvDouble.toString(MaxNPoints, "G6") +
        (SaveIntensityImage ? (Spherical ? ":S" : ":I") : ":N") + (SaveColoredImage ? ":C" : "");
    }
    internal bool FillFromString(string fname, string[] args) {
      int narg = args.Length;
      // "file::ppd[:maxnpoints][:code]"; without a code the intensity image is saved.
      if(narg < 1) return false;

      FileName = fname;
      // The first token is the resolution and is always required. MaxNPoints defaults to 1e10
      // unless a second token gives it.
      Resolution = InvDouble.Parse(args[0]);
      MaxNPoints = 1.0e10;
      Spherical = false;
      SaveIntensityImage = true;
      if(narg > 1) MaxNPoints = InvDouble.Parse(args[1]);
      if(narg > 2) {
        // An unrecognised code leaves the intensity image saved and SaveColoredImage as it was
        // before the call.
        string codes = args[2].ToUpper();
        if(codes == "C") // Both intensity and color images
        {
          SaveColoredImage = true;
          SaveIntensityImage = true;
          Spherical = true;
        }
        else if(codes == "I") // Intensity image
        {
          SaveIntensityImage = true;
          Spherical = false;
        }
        else if(codes == "S") // Spherical intensity image
        {
          SaveIntensityImage = true;
          Spherical = true;
        }
        else if(codes == "N") // No intensity image
        {
          SaveIntensityImage = false;
          Spherical = false;
        }
      }
      if(narg > 3) // Additional arguments to output
      {
        // A fourth token of "C" adds the color image and turns the intensity image back on, but
        // keeps Spherical as the third token left it. For example, "N" then "C" ends up written as
        // ":I:C".
        string codes = args[3].ToUpper();
        if(codes == "C") // Also the color image
        {
          SaveColoredImage = true;
          SaveIntensityImage = true;
        }
      }

      return true;
    }
  }
}
