/*
 * Reads and writes lists of 3D markers (MarkerAA) in several formats: delimited text
 * (.mrk/.xyz/.txt), CSV scan exports, an XML form built on the MarkersXML classes, and a
 * fixed-layout binary record block. ReadMarkerFile is the entry point that picks a reader by
 * extension or type string. The text writer (SaveFile) and the text reader (ReadFile) share one
 * column order (name, type, color, xyz, normal, p1–p4, spherical point, px, py), so files written
 * by one can be read by the other. SaveFileBin and ReadFileBin likewise share a record layout, and
 * AddMarkersToBTX appends such a block to an existing file. Smaller helpers cover comments, "#set"
 * lines and 2D point lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.io
  {
  public class MarkerIO
  {
  /// <summary>
  /// Equals int.MaxValue; unit normals and quality values are stored in the binary format as ints
  /// scaled by this, e.g. a normal component 0.5 is written as 1073741823 and read back as about
  /// 0.5.
  /// </summary>
  public const double NORM_COEFF = (double)0x7FFFFFFF;
  //************************************************************************
  public static List<MarkerAA> ReadMarkerFile(string _fn, string _type, int _units, out bool _setunits)
    {
    List<MarkerAA> _mrk = null;
    _setunits = false;

    // With no explicit type, the extension without its dot is used, e.g. "a.mrk" gives "mrk".
    if (_type == null)
      _type = Path.GetExtension(_fn).Substring(1);

    // Any type other than these three text kinds is handled as CSV; only the exact string
    // "csv:base" selects the "Scan@B" columns.
    if (_type == "mrk" || _type == "xyz" || _type == "txt")
      _mrk = ReadFile(_fn, _units, out _setunits);
    else
      {
      // CSV coordinates are taken as given, so the caller is told the units are defined.
      var _baseType = _type == "csv:base" ? "Scan@B" : "Scan";

      _mrk = ReadCSVFile(_fn, _baseType);
      _setunits = true;
      }

    return _mrk;
    }
  //************************************************************************
  public static List<MarkerAA> ReadCSVFile(string _fname, string _type)
    {
    // Normalises the type; any value other than "scan@b" (case-insensitive) falls back to "Scan".
    _type = _type.ToLower() == "scan@b" ? "Scan@B" : "Scan";

    var _rd = new StreamReader(_fname);
    var _readin = false;
    var _baseonly = true;

    var _namecol = 0;
    var _xcol = 0;
    var _ycol = 0;
    var _zcol = 0;
    var _err3dcol = 0;

    var _mrk = new List<MarkerAA>();

    while (true)
      {
      var _str = _rd.ReadLine();

      if (_str == null) break;

      var _l = _str.Split(',');

      // Until a header line containing a "Name" column is seen, lines are skipped; the header
      // fixes the column indexes for the rows that follow.
      if (!_readin)
        {
        _namecol = Array.IndexOf(_l, "Name");

        if (_namecol >= 0)
          {
          _xcol = Array.IndexOf(_l, _type + " X");
          _ycol = Array.IndexOf(_l, _type + " Y");
          _zcol = Array.IndexOf(_l, _type + " Z");
          _err3dcol = Array.IndexOf(_l, "Err 3D");

          _readin = true;
          }
        }
      else if (_l[0] == "Average")
        _readin = _baseonly = false;
       else
        {
        // Rows after an "Average" row are filtered: that row clears _readin, so the next header is
        // searched again, and from then on rows whose "Err 3D" is 1000 or more are dropped. Rows
        // before the first "Average" row are all kept.
        if (!_baseonly)
          {
          var _err3d = InvDouble.Parse(_l[_err3dcol]);

          if (_err3d >= 1000)
            continue;
          }

        _mrk.Add(new MarkerAA(_l[_namecol], InvDouble.Parse(_l[_xcol]), InvDouble.Parse(_l[_ycol]), InvDouble.Parse(_l[_zcol]), MarkerType.Rectangular));
        }
      }

    _rd.Close();

    // An empty result is returned as null rather than an empty list, as in the other readers here.
    return _mrk.Count == 0 ? null : _mrk;
    }
  //************************************************************************
  //************************************************************************
  public static bool SaveFileXml(string fn, List<MarkerAA> markers)
    {
    return SaveFileXml(fn, markers.ToArray());
    }
  //************************************************************************
  public static bool SaveFileXml(string fn, MarkerAA[] markers)
    {
    // Copies each marker into the serializable XML class; doubles are cast to decimal, and a NaN
    // or out-of-range double makes that cast throw.
    var _Items = new MarkersXMLMarkerXML[markers.Length];

    for (var i = 0; i < markers.Length; i++)
      {
      var _d = new MarkersXMLMarkerXML();

      var _m = markers[i];

      _d.Name = _m.Name;
      _d.Type = _m.Type.ToString();
      _d.X = (decimal)_m.Point3D.X;
      _d.Y = (decimal)_m.Point3D.Y;
      _d.Z = (decimal)_m.Point3D.Z;
      _d.VX = (decimal)_m.Norm.X;
      _d.VY = (decimal)_m.Norm.Y;
      _d.VZ = (decimal)_m.Norm.Z;
      _d.p1 = (decimal)_m.p1;
      _d.p2 = (decimal)_m.p2;
      _d.p3 = (decimal)_m.p3;
      _d.p4 = (decimal)_m.p4;
      _d.Color = _m.IColor;

      _Items[i] = _d;
      }

    // Serialization and the file write are delegated to XmlClassHelper, whose bool result is
    // returned.
    return XmlClassHelper.XMLSave(new MarkersXML() { MarkerXML = _Items }, typeof(MarkersXML), fn);
    }
  //************************************************************************
  public static bool SaveFile(string fn, List<MarkerAA> markers, string[] head, bool qxyz)
    {
    return SaveFile(fn, markers.ToArray(), head, qxyz);
    }
  //************************************************************************
  public static bool SaveFile(string fn, MarkerAA[] markers, string[] head, bool qxyz)
    {
    try
      {
      Stream fs = new FileStream(fn, FileMode.Create);
      if (fs != null)
        {
        var _ss = new StreamWriter(fs);
        // Lines end in CRLF regardless of platform.
        _ss.NewLine = "\r\n";

        // Header lines, such as "#units" or "#trans", are written before any marker rows.
        if (head != null)
          foreach (var _l in head)
            _ss.WriteLine(_l);

        // The full format has 19 tab-separated fields whose positions match the indexes ReadFile
        // parses (0 name, 1 type, 2 color, 3–5 point, 6–8 normal, 9–12 p1–p4, 13–15 spherical,
        // 16–17 px/py); field 18, qual, is written but ReadFile does not parse it.
        string _form = qxyz ? "{0}\t{1}\t{2}" : "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15:F0}\t{16}\t{17}\t{18}";

        foreach (var _o in markers)
          {
          VD3 _p3d = _o.Point3D;

          if (qxyz)
            _ss.WriteLine(_form, InvDouble.toString(_p3d.X, "F6"), InvDouble.toString(_p3d.Y, "F6"), InvDouble.toString(_p3d.Z, "F6"));
          else
            {
            // The spherical X and Y are divided by the same constant that ReadFile multiplies them
            // by, so a round trip restores them to 4 decimals.
            VD3 _np = _o.Norm, _sph = _o.PointSph;

            _ss.WriteLine(_form, _o.Name, _o.Type.ToString(), _o.IColor.ToString(), InvDouble.toString(_p3d.X, "F6"), InvDouble.toString(_p3d.Y, "F6"), InvDouble.toString(_p3d.Z, "F6"), InvDouble.toString(_np.X, "F6"), InvDouble.toString(_np.Y, "F6"), InvDouble.toString(_np.Z, "F6"),
            
          InvDouble.toString(_o.p1, "F6"),
            InvDouble.toString(_o.p2, "F6"),
            InvDouble.toString(_o.p3, "F6"),
            InvDouble.toString(_o.p4, "F6"),

          InvDouble.toString(_sph.X / 745654.0444444445,"F4"),
            InvDouble.toString(_sph.Y / 745654.0444444445 ,"F4"),
            _sph.Z,
            _o.px,
            _o.py,
            InvDouble.toString(_o.qual, "F4"));
            }
          }

        _ss.Close();

        return true;
        }
      }
    catch (Exception _ex)
      {
      LogWin.TraceError(_ex);
      }
    return false;
    }
  //************************************************************************
  public static List<MarkerAA> ReadFileXml(string fn)
    {
    var fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read);

    var _ml = (MarkersXML)XmlClassHelper.LoadXML(fn, typeof(MarkersXML));
    fs.Close();

    if (_ml == null) return null;

    var _mr = new List<MarkerAA>();

    try
      {
      // A failure on one entry, such as an unknown Type name in Enum.Parse, stops the loop;
      // markers already added are still returned.
      foreach (var _m in _ml.MarkerXML)
        {
        // Type is stored as the enum name (written by SaveFileXml via ToString), so it is parsed
        // back by name.
        MarkerType mt = (MarkerType)Enum.Parse(typeof(MarkerType), _m.Type);
        var mr = new MarkerAA(_m.Name, (double)_m.X, (double)_m.Y, (double)_m.Z, mt, _m.Color);
        var nn = new VD3((double)_m.VX, (double)_m.VY, (double)_m.VZ);

        mr.Type = mt;
        mr.Norm = nn;
        mr.p1 = (double)_m.p1;
        mr.p2 = (double)_m.p2;
        mr.p3 = (double)_m.p3;
        mr.p4 = (double)_m.p4;

        _mr.Add(mr);
        }
      }
    catch (Exception ex)
      {
      LogWin.TraceError(ex);
      }

    return _mr.Count == 0 ? null : _mr;
    }
  //************************************************************************
  public static List<MarkerAA> ReadFile(string fn)
    {
    bool _db;

    return ReadFile(fn, 0, out _db);
    }
  //***********************************************************************
  public static List<MarkerAA> ReadFile(string fn, int _defaultunits, out bool _UnitsDefined)
    {
    List<string> _comments;
    return ReadFile(fn, _defaultunits, out _UnitsDefined, out _comments);
    }
  //***********************************************************************
  public static List<MarkerAA> ReadFile(string fn, int _defaultunits, out bool _UnitsDefined, out List<string> _comments)
    {
    var _mrk = new List<MarkerAA>();
    _comments = new List<string>();

    // .mrk files start at unit 1; other extensions use the caller's default, and 0 means no
    // default, in which case 1 is used but _UnitsDefined stays false.
    var _units = 1.0;

    if (!fn.EndsWith(".mrk"))
      _units = _defaultunits;

    _UnitsDefined = _units != 0;

    if (_units == 0)
      _units = 1.0;

    StreamReader _str = null;

    try
      {
      _str = new StreamReader(fn);

      var _nn = 1;

      while (true)
        {
        var s = _str.ReadLine();

        try
          {
          // Reading stops at the first empty line as well as at end of file.
          if (string.IsNullOrEmpty(s)) break;

          // A "#units N" line changes the scale for the lines after it only; coordinates already
          // read keep the earlier scale.
          if (s.StartsWith("#units "))
            {
            var _l = InvDouble.SplitString(s, new[] { ' ' });
            _units = InvDouble.Parse(_l[1]);
            _UnitsDefined = true;
            continue;
            }

          // Whole-line comments starting with ';' or '#' are collected for the caller; "#units"
          // has already been handled above.
          if (s[0] == ';' || s[0] == '#')
            {
            _comments.Add(s);
            continue;
            }

          // A trailing "#" comment is cut off before the fields are split.
          var _ind = s.IndexOf('#');

          if (_ind >= 0) s = s.Substring(0, _ind);

          s = s.Replace(", ", ";");
          s = s.Replace(",", ";");
          s = s.Replace(",\t", ";");

          // After commas become ';', fields may be separated by spaces, tabs or semicolons, e.g.
          // "A, 1,2 3" gives ["A","1","2","3"].
          var _list = InvDouble.SplitString(s, new[] { ' ', '\t', '\r', '\n', ';' });

          // Lines with fewer than three fields are ignored.
          if (_list.Count < 3) continue;

          MarkerAA _m = null;

          double _x, _y, _z;

          // With six or more fields, the first is the name; field 1 decides the layout.
          if (_list.Count >= 6)
            {
            string _name = _list[0];
            MarkerType _ty;

            bool _ism = Enum.TryParse(_list[1], out _ty);
            // When field 1 is not a marker type, the offset -2 reads x, y and z from fields 1–3
            // and the color defaults to -256; e.g. "P1 Rectangular 255 10 20 30" instead gives
            // color 255 and x, y, z from fields 3–5.
            int _offs = -2, _col = -256;

            if (_ism)
              {
              _col = int.Parse(_list[2]);
              _offs = 0;
              }

            _x = InvDouble.Parse(_list[3 + _offs]) * _units;
            _y = InvDouble.Parse(_list[4 + _offs]) * _units;
            _z = InvDouble.Parse(_list[5 + _offs]) * _units;

            _m = new MarkerAA(_name, _x, _y, _z, _ty);
            _m.IColor = _col;

            // Lines with 6 to 12 fields carry only name, type, color and point.
            if (_list.Count < 13)
              {
              _mrk.Add(_m);
              continue;
              }
            }

          // The 13+ field branch fills the marker created above; 4 or 5 fields give name plus xyz,
          // and exactly 3 fields give xyz with a generated "$$n" name, n counting from 1.
          if (_list.Count >= 13)
            {
            _m.Norm = new VD3(InvDouble.Parse(_list[6]),  InvDouble.Parse(_list[7]),   InvDouble.Parse(_list[8]));
            
            _m.p1 = InvDouble.Parse(_list[9]);
            _m.p2 = InvDouble.Parse(_list[10]);
            _m.p3 = InvDouble.Parse(_list[11]);
            _m.p4 = InvDouble.Parse(_list[12]);

            if (_list.Count >= 16)
              {
              // Spherical X and Y are stored in the file divided by this constant (see SaveFile)
              // and scaled back here; Z is kept as written.
              _x = (InvDouble.Parse(_list[13]) * 745654.0444444445);
              _y = (InvDouble.Parse(_list[14]) * 745654.0444444445);
              _z = InvDouble.Parse(_list[15]);
              
              _m.PointSph = new VD3(_x, _y, _z);
              }

            if (_list.Count >= 18)
              {
              _m.px = int.Parse(_list[16]);
              _m.py = int.Parse(_list[17]);
              }

            _mrk.Add(_m);
            }
          else if (_list.Count >= 4)
              _mrk.Add(MakeMrk(_list[0], _list, 1, _units));
          else
              _mrk.Add(MakeMrk("$$" + (_nn++), _list, 0, _units));
          }
        catch (Exception _ex)
          {
          LogWin.Default.LogMaint.WriteLine("Exception in MarkersIO: line read:{0}", s);
          LogWin.TraceError(_ex);
          }
        }
      }
    catch (Exception _ex)
      {
      LogWin.TraceError(_ex);
      }
    finally
      {
      if (_str != null) _str.Close();
      }

    return _mrk.Count == 0 ? null : _mrk;
    }
  //************************************************************************
  private static MarkerAA MakeMrk(string name, List<string> ll, int ind, double scale)
    {
    // Reads three consecutive fields from index ind and scales them by the current units.
    var x = InvDouble.Parse(ll[ind + 0]) * scale;
    var y = InvDouble.Parse(ll[ind + 1]) * scale;
    var z = InvDouble.Parse(ll[ind + 2]) * scale;

    return new MarkerAA(name, x, y, z, MarkerType.Rectangular);
    }
  //***********************************************************************
  public static List<MarkerAA> ReadFileBin(FileStream inp)
    {
    var _rdr = new BinaryReader(inp);
    // Layout: an int32 count, six reserved int32 header words, then count records.
    var _nums = _rdr.ReadInt32();
    var _mrk = new List<MarkerAA>();

    for (var i = 0; i < 6; i++) _rdr.ReadInt32();

    for (var i = 0; i < _nums; i++)
      {
      // The name length is in 16-bit characters and is even, because SaveFileBin pads odd-length
      // names with one zero character.
      var _len = _rdr.ReadInt16();
      var _name = new char[_len];
      int j;

      for (j = 0; j < _len; j++) _name[j] = (char)_rdr.ReadInt16();

      // Drops that padding character, e.g. a stored length of 4 with "P12\0" gives "P12".
      if (_name[_len - 1] == 0) _len--;

      var _s = new string(_name, 0, _len);

      // Unknown type letters, including the 'U' SaveFileBin writes, leave the type as
      // (MarkerType)1.
      var _ty = (char)_rdr.ReadByte();
      var _t = (MarkerType)1;

      switch (_ty)
        {
        case 'R': _t = MarkerType.Rectangular; break;
        case 'S': _t = MarkerType.Spherical; break;
        case 'C': _t = MarkerType.Circular; break;
        }

      // This byte is the number of int32 fields after it in the record; SaveFileBin writes 15
      // (color, 3 point, 3 normal, p1–p4, qual, 3 spherical).
      var _bt = _rdr.ReadByte();
      // The stored color is read only to advance past it.
      _rdr.ReadInt32();     // color
      var _px = _rdr.ReadInt32();
      var _py = _rdr.ReadInt32();
      var _pz = _rdr.ReadInt32();

      var _nx = _rdr.ReadInt32()/NORM_COEFF;
      var _ny = _rdr.ReadInt32()/NORM_COEFF;
      var _nz = _rdr.ReadInt32()/NORM_COEFF;

      var _mk = new MarkerAA(_s, _px, _py, _pz, _t);
      _mk.Norm = new VD3(_nx, _ny, _nz);

      _mk.p1 = _rdr.ReadInt32();
      _mk.p2 = _rdr.ReadInt32();
      _mk.p3 = _rdr.ReadInt32();
      _mk.p4 = _rdr.ReadInt32();

      _mk.qual = _rdr.ReadInt32()/NORM_COEFF;

      var _sx = _rdr.ReadInt32();
      var _sy = _rdr.ReadInt32();
      var _sz = _rdr.ReadInt32();

      _mk.PointSph = new VD3(_sx, _sy, _sz);

      _mrk.Add(_mk);

      // Any int32 fields beyond the 15 known ones are skipped, so records with a larger count
      // still keep the stream aligned.
      for (; _bt > 15; _bt--) _rdr.ReadInt32();
      }

    return _mrk;
    }
  //************************************************************************
  //************************************************************************
  public static int SaveFileBin(FileStream fout, List<MarkerAA> arr, double[,] matr)
    {
    return SaveFileBin(fout, arr.ToArray(), matr);
    }
  //************************************************************************
  public static int SaveFileBin(FileStream fout, MarkerAA[] arr, double[,] matr)
    {
    // Remembers the start so the byte count of the written block can be returned.
    var _currpos = fout.Position;

    var _nums = arr.Length;
    var _wtr = new BinaryWriter(fout);
    var _ttr = matr == null ? null : new Matr(matr);

    _wtr.Write(_nums);

    // Six zero words fill the reserved header that ReadFileBin skips.
    for (var i = 0; i < 6; i++) _wtr.Write(0);

    for (var i = 0; i < _nums; i++)
      {
      var _mk = arr[i];
      var _s = _mk.Name;
      var _len = _s.Length;

      // Odd lengths are rounded up to even, e.g. length 3 is written as 4 with a trailing zero
      // character.
      _wtr.Write((Int16)(_len + (_len & 1)));

      int j;
      for (j = 0; j < _len; j++) _wtr.Write((Int16)_s[j]);

      if ((_len & 1) != 0) _wtr.Write((Int16)0);

      char _t = 'U';
      switch (_mk.Type)
        {
        case MarkerType.Rectangular: _t = 'R'; break;
        case MarkerType.Circular: _t = 'C'; break;
        case MarkerType.Spherical: _t = 'S'; break;
        }

      _wtr.Write((byte)_t);
      _wtr.Write((byte)15);
      _wtr.Write(_mk.IColor);

      VD3 _p1 = _mk.Point3D, _p4 = _mk.Norm;

      // The optional matrix transforms point and normal as written; the markers themselves are not
      // modified.
      if (_ttr != null)
        {
        _p1 = _ttr.Apply(ref _p1);
        _p4 = _ttr.ApplyToVector(ref _p4);
        }

      // Point and p1–p4 are truncated to integers, so fractional parts are lost in this format.
      _wtr.Write((int)_p1.X);
      _wtr.Write((int)_p1.Y);
      _wtr.Write((int)_p1.Z);

      _wtr.Write((int)(_p4.X*NORM_COEFF));
      _wtr.Write((int)(_p4.Y*NORM_COEFF));
      _wtr.Write((int)(_p4.Z*NORM_COEFF));

      _wtr.Write((int)_mk.p1);
      _wtr.Write((int)_mk.p2);
      _wtr.Write((int)_mk.p3);
      _wtr.Write((int)_mk.p4);

      // Quality is capped at 1.0 so the scaled value stays within int range.
      _wtr.Write((int)(Math.Min(_mk.qual, 1.0) * NORM_COEFF));

      _wtr.Write((int)_mk.PointSph.X);
      _wtr.Write((int)_mk.PointSph.Y);
      _wtr.Write((int)_mk.PointSph.Z);
      }

    var _currentpos = fout.Position;
    // Bytes written, measured from the position on entry.
    return (int)(_currentpos - _currpos);
    }
  //***********************************************************************
  public static List<string> ReadComments(string fn)
    {
    var _com = new List<string>();
    var _str = new StreamReader(fn);

    while (true)
      {
      var s = _str.ReadLine();

      if (s == null) break;

      // Collects every line starting with "#", including "#units" and "#set" lines.
      if (s.StartsWith("#")) _com.Add(s);
      }

    _str.Close();

    return _com;
    }
  //***********************************************************************
  public static string[][] ReadSets(string fn)
    {
    var _com = new List<string[]>();
    var _str = new StreamReader(fn);

    while (true)
      {
      var s = _str.ReadLine();

      if (s == null) break;

      // Each "#set " line becomes one array of the names after the prefix, split on commas and
      // spaces.
      if (s.StartsWith("#set "))
        _com.Add(InvDouble.SplitString(s.Substring(5), new[] { ',', ' ', '\r', '\n' }).ToArray());
      }

    _str.Close();

    return _com.ToArray();
    }
  //***********************************************************************
  //*************************************************************************
  public static void CvtMarkersFromTopo(string _mrk, string newFile, double diam)
    {
    var _m = ReadFile(_mrk);

    // Passing 0 makes SetUnits guess the scale from the point spread.
    var _units = SetUnits(_m, 0, diam);

    // Points are already scaled, so the output declares "#units 1" and records the chosen
    // coefficient in a comment.
    string[] _lns = { "# Generated from " + _mrk + ". Coeff=" + _units.ToString("F0"), "#units 1" };

    SaveFile(newFile, _m, _lns, false);
    }
  //***********************************************************************
  private static double SetUnits(List<MarkerAA> _mrk, double units, double diam)
    {
    // Estimates the scale from the largest bounding-box side compared with the given diameter.
    if (units == 0)
      {
      var _min = VD3.MaxValue;
      var _max = VD3.MinValue;

      foreach (var _m in _mrk)
        {
        var _p = _m.Point3D;

        _min.SetMin(ref _p);
        _max.SetMax(ref _p);
        }

      var _mp = Math.Max(_max.X - _min.X, Math.Max(_max.Y - _min.Y, _max.Z - _min.Z));

      var _compf = diam / _mp;

      // Buckets the ratio, e.g. diam 500 and extent 0.2 give 2500, which falls in [1000, 25400)
      // and selects 1000.
      units = _compf < 1000 ? 1 : _compf < 25400 ? 1000 : _compf < 1000000 ? 25400 : 1000000;
      }

    // Every point is multiplied in place by the chosen or given units.
    foreach (var _m in _mrk)
      _m.Point3D *= units;

    return units;
    }

  //***********************************************************************
  public static void SaveTopo(string outname, List<MarkerAA> found, double units, bool zup, string sep)
    {
    var x_out = new StreamWriter(outname);
    x_out.NewLine = "\r\n";

    foreach (var _m in found)
      {
      var px = _m.Point3D.X;
      // When zup is false, output axes become (x, z, -y); all three are divided by units.
      var py = zup ? _m.Point3D.Y : _m.Point3D.Z;
      var pz = zup ? _m.Point3D.Z : -_m.Point3D.Y;

      x_out.WriteLine("{0}{4}{1:F6}{4}{2:F6}{4}{3:F6}", _m.Name, px / units, py / units, pz / units, sep);
      }

    x_out.Close();
    }
  //*************************************************************************
  public static void Save(List<MarkerAA> mrks, string fn, int units, Matr trans)
    {
    // The extension decides the format; any extension other than mrk or xyz is written by
    // SaveTopo.
    var _ext = Path.GetExtension(fn).ToLower();
    _ext = _ext.Substring(1);

    var _ll = new List<string>();

    // For .mrk, units of 0 become 1 and the value is recorded in a "#units" header when it differs
    // from 1; other formats use 1000 when units is 0.
    if (_ext == "mrk")
      {
      if (trans != null) _ll.Add("#trans " + trans);

      if (units == 0) units = 1;

      if (units != 1) _ll.Add("#units " + units);
      }
    else if (units == 0) units = 1000;

    // Markers are converted in place with the flag true before writing; the loop after the switch
    // calls Convert again with false on the same list and units.
    foreach (var _x in mrks)
      _x.Convert(units, null, true);

    switch (_ext)
      {
      case "mrk": SaveFile(fn, mrks, _ll.ToArray(), false); break;
      case "xyz": SaveFile(fn, mrks, new string[0], true); break;
      // SaveTopo gets units 1 because the scaling was already applied by Convert.
      default: SaveTopo(fn, mrks, 1, true, "\t"); break;
      }

    foreach (var _x in mrks)
      _x.Convert(units, null, false);
    }
  //**********************************************************************************
  public static bool AddMarkersToBTX(string fn, MarkerAA[] mrks, double[,] matr)
    {
    var _fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite);
    var _rd = new BinaryReader(_fs);

    var _num = _rd.ReadInt32();
    // Only files whose first int has the expected value in its low 24 bits are accepted; otherwise
    // nothing is written.
    if ((_num & 0xFFFFFF) != 0x585442)
      {
      _fs.Close();
      return false;
      }

    var _len = _fs.Length;
    var _ma = matr == null ? null : new Matr(matr);

    var _wr = new BinaryWriter(_fs);
    // Appends at the end: a 4-byte length placeholder, then the binary marker block.
    _fs.Seek(_len, SeekOrigin.Begin);
    _wr.Write(0);

    var _len1 = SaveFileBin(_fs, mrks, matr);

    var _len2 = _fs.Position;

    _fs.Seek(_len, SeekOrigin.Begin);
    // Overwrites the placeholder with the block length plus the 4 bytes of the length field
    // itself.
    _wr.Write(_len1 + 4);

    // Stores the offset where the appended block begins at byte 56 of the file; _len is a long, so
    // 8 bytes are written.
    _fs.Seek(8 * 7, SeekOrigin.Begin);
    _wr.Write(_len);

    _fs.Close();

    return true;
    }
  //**********************************************************************************
  public static void UpdateMrkFile(string _fi, List<MarkerAA> _NewData, string _fo, bool _saveMissing)
    {
    var _fo_ = new StreamReader(_fi);
    var _no = new StreamWriter(_fo);
    _no.NewLine = "\r\n";

    while (true)
      {
      var _ls = _fo_.ReadLine();

      if (_ls == null) break;

      var ll = _ls.Split(new[] { ' ', '\t' });

      // Short lines and lines beginning with '#' or a space are copied unchanged.
      if (ll.Length < 6 || _ls[0] == '#' || _ls[0] == ' ')
        {
        _no.WriteLine(_ls);
        continue;
        }

      // Markers are matched by the first field; only the first list entry with that name is used.
      var _m = _NewData.Find(x => x.Name == ll[0]);

      if (_m != null)
        {
        // Fields 3–5 get the new coordinates rounded to whole numbers; other fields are kept.
        ll[3] = InvDouble.toString(_m.Point3D.X, "F0");
        ll[4] = InvDouble.toString(_m.Point3D.Y, "F0");
        ll[5] = InvDouble.toString(_m.Point3D.Z, "F0");
        }

      // Unmatched marker lines are dropped unless _saveMissing is set.
      if (_m == null && !_saveMissing) continue;

      var _s = ll[0];

      // The line is rebuilt with tabs, whatever separators it had.
      for (var i = 1; i < ll.Length; i++) _s += "\t" + ll[i];

      _no.WriteLine(_s);
      }

    _fo_.Close();
    _no.Close();
    }

  //***********************************************************************
  public static List<VD2> ReadVD2Markers(string fn, double lcf = 1)
    {
    var _cts = new List<VD2>();

    StreamReader _st = null;

    // Stays false if any exception occurs, so a partly read file yields null rather than a partial
    // list.
    var _all = false;

    try
      {
      _st = new StreamReader(fn);

      while (true)
        {
        var _str = _st.ReadLine();

        if (_str == null) break;

        var _l = _str.Split(' ');

        if (_l.Length >= 2)
          {
          // A fourth field is a quality value; points whose quality exceeds lcf are skipped, e.g.
          // with lcf 1 a line "1 2 P0 1.5" is dropped.
          if (_l.Length >= 4)
            {
            var _q = double.Parse(_l[3]);

            if (_q > lcf) continue;
            }

          var _x = double.Parse(_l[0]);
          var _y = double.Parse(_l[1]);

          _cts.Add(new VD2(_x, _y));
          }
        }

      _all = true;
      }
    catch
      {
      }

    if (_st != null) _st.Close();

    if (!_all) return null;

    return _cts;
    }
  //**********************************************************************************
  //**********************************************************************************
  public static void SaveVD2Markers(List<VD2> mrk, string fn)
    {
    StreamWriter _st = null;

    try
      {
      _st = new StreamWriter(fn);

      // Writes "x y Pi"; ReadVD2Markers ignores the name field.
      for (var i = 0; i < mrk.Count; i++)
        _st.WriteLine("{0:F6} {1:F6} {2}", mrk[i].X, mrk[i].Y, "P" + i);
      }
    catch
      {
      }

    if (_st != null) _st.Close();
    }

  //**********************************************************************************
  public static void SaveVD2Markers(List<VD2> mrk, string fn, List<double> qual)
    {
    StreamWriter _st = null;

    try
      {
      _st = new StreamWriter(fn);

      // The fourth field is the quality that ReadVD2Markers compares with lcf; qual must have at
      // least as many entries as mrk.
      for (var i = 0; i < mrk.Count; i++)
        _st.WriteLine("{0:F6} {1:F6} {2} {3:F6}", mrk[i].X, mrk[i].Y, "P" + i, qual[i]);
      }
    catch
      {
      }

    if (_st != null) _st.Close();
    }
  //**********************************************************************************
  //**********************************************************************************
  }

  }
