using norlania.lib.math.geom;
using System;
using System.Collections.Generic;
using melvania.lib.Gen;
using System.Drawing;
using System.Drawing.Imaging;
using norlania.lib.math.io;
using norlania.lib.math;
using Marker = norlania.lib.math.geom.MarkerAA;
using System.Threading;
using System.Linq;
using melvania.processing.markers;
using System.IO;
using System.Numerics;

namespace melvania.processing.camera
{
    public class CameraProcessing
    {
        public static bool IsIStarImage(string _xml)
        {
            return _xml.ToLower().EndsWith(".nctri");
        }

        static CameraSetData LoadFromZendenix(string zendenix)
        {
            var rrpr = new melvania.lib.RelPRV.RelPrvContent(zendenix, true);
            var cs = rrpr.Content.Corrections.CameraSet;
            if(cs==null || cs.Length == 0)
                return null;
            var res = new CameraSetData() { camera = new CameraItemType[cs.Length] };
            for (int i = 0; i < cs.Length; i++)
            {
                var c = cs[i];
                var item = new CameraItemType();
                string s = "";
                foreach (var d in c.Position)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += ",";
                    }
                    s += InvDouble.toString(d);
                }
                item.position = s;
                s = "";
                foreach (var d in c.Parameters)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += " ";
                    }
                    s += InvDouble.toString(d);
                }
                item.parameters = s;
                item.id = c.Id;
                res.camera[i] = item;

            }
            return res;
        }

        static CameraSetData LoadFromC3d(string c3d)
        {
            var zendenix = melvania.sc.registry.getrpr.GetScannerZendenixFromFile(c3d);
            if (string.IsNullOrEmpty(zendenix))
                return null;
            var rrpr = melvania.lib.RelPRV.RelPrvContent.FromString(zendenix);
            var cs = rrpr.Content.Corrections.CameraSet;
            if (cs == null || cs.Length == 0)
                return null;
            var res = new CameraSetData() { camera = new CameraItemType[cs.Length] };
            for (int i = 0; i < cs.Length; i++)
            {
                var c = cs[i];
                var item = new CameraItemType();
                string s = "";
                foreach (var d in c.Position)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += ",";
                    }
                    s += InvDouble.toString(d);
                }
                item.position = s;
                s = "";
                foreach (var d in c.Parameters)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += " ";
                    }
                    s += InvDouble.toString(d);
                }
                item.parameters = s;
                item.id = c.Id;
                res.camera[i] = item;

            }
            return res;
        }
            
        public static void AddIStarColor(string btxname, string image)
        {
            var res = IO.GetFullNameWithoutExtension(btxname + "_ex2.btx");
            norlania.lib.system.RunApplication.RunApplicationAndWait ("ApplyIStarToBTX.exe","\""+btxname + "\" \"" + image + "\" \"" + res + "\"");
            if (File.Exists(res))
            {
                File.Delete(btxname);
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        File.Move(res, btxname);
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        public static string GetCameraType(string _xml)
        {
            var set = XmlClassHelper.LoadXML(_xml, typeof(CameraSetData));
            if (set is CameraSetData)
                return (set as CameraSetData).type.ToLower();
            return null;
        }

        public static ICamera CreateCamera(string _folder, string _camconfig, string _scanname)
        {
            // проверяем тип камер
            var ext = Path.GetExtension(_camconfig).ToLower();
            CameraSetData set = null;
            if (ext == ".xml")
                set = XmlClassHelper.LoadXML(_camconfig, typeof(CameraSetData)) as CameraSetData;
            else if (ext == ".zendenix")
                set = LoadFromZendenix(_camconfig);
            else if (ext == ".c3d")
                set = LoadFromC3d(_camconfig);
            if (set == null)
                return null;
            string type = set.type.ToLower();
            
            switch (type)
            {
                case "onscanner":
                    return OnScannerCamera.CreateCamera(_folder, set.camera, _scanname);
                case "istar":
                case "nodal":
                    return IstarCamera.CreateCamera(set, _folder);
                case "free":
                    return FishEyeCamera.CreateCamera(set.parameters, _folder);
                default:
                    return null;
            }
        }

     }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CameraSetData
    {
        [System.Xml.Serialization.XmlElementAttribute("camera")]
        public CameraItemType[] camera { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("onscanner")]
        public string type { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string parameters { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool byOrder { get; set; }

        public CameraSetData()
        {
            this.type = "onscanner";
            this.byOrder = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CameraItemType
    {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string position { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string invposition { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string parameters { get; set; }
    }

    

    public struct PhotoAnglePair
    {
        public string ScanName;
        public string Name;
        public double Angle;
        public string CameraName;
        public string Key;
        public PhotoAnglePair(PhotoInfoFromScan _info, string _name)
        {
            Angle = _info.Angle;
            Name = _name;
            CameraName = _info.CameraName;
            Key = _info.Key;
            ScanName = _info.ScanName;
        }
    }

    public class OnScannerCamera : ICamera, IDisposable
    {
        public FishEyeCamera[] Cameras { get { return m_cameras; } }

        public static OnScannerCamera CreateCamera(string _folder, string _xml, string _scanname)
        {
            var set = XmlClassHelper.LoadXML(_xml, typeof(CameraSetData));
            if (!(set is CameraSetData) || (set as CameraSetData).type.ToLower() != "onscanner")
                return null;
            return CreateCamera(_folder, (set as CameraSetData).camera, _scanname);
        }

        public void Update()
        {
            foreach(var c in m_cameras)
            {
                c.Update();
            }
        }

        public OnScannerCamera Copy()
        {
            var copys = new System.Collections.Generic.List<FishEyeCamera>(Cameras.Length);
            foreach (var c in Cameras)
                copys.Add(c.Copy());
            return new OnScannerCamera(copys.ToArray());
        }

        public static OnScannerCamera CreateCamera(string _folder, CameraItemType[] _cameras, string _scanname)
        {
            var shots = ReadPhotoComments(_scanname);
            
            var best = FindBestPhotos(shots, _folder).ToArray();

            var cameras = _cameras;
            int n = cameras.Length;
            var retcameras = new FishEyeCamera[n];
            for (int i = 0; i < n; ++i)
            {
                List<PhotoAnglePair> shots1 = new List<PhotoAnglePair>();
                foreach (var s in best)
                {
                    if (s.CameraName == null || s.CameraName == cameras[i].id)
                        shots1.Add(s);
                }

                var param = InvDouble.StringToDoubleList(cameras[i].parameters).ToArray();
                retcameras[i] = new FishEyeCamera(param, Matr.Parse(cameras[i].position), shots1.ToArray());
                retcameras[i].name = cameras[i].id;
            }
            return new OnScannerCamera(retcameras);
        }




        FishEyeCamera[] m_cameras;
        double m_saturation;
        double[] m_cvcontrast;
        bool m_adjustColor = false;
        public OnScannerCamera(FishEyeCamera[] cams)
        {
            m_cameras = cams;
        }

        public void AdjustColor(double _contrast, double _saturation)
        {
            m_adjustColor = true;
            m_saturation = _saturation;
            m_cvcontrast = new double[256 * 3];
            _contrast /= 3;
            
            for (int i = 0; i < 256 * 3; i++)
            {
                double a = (double)i / 384 - 1;
                a *= (1 - a * a * _contrast) / (1 - _contrast);
                m_cvcontrast[i] = (a + 1) * 128 - i * m_saturation / 3;
            }
            
        }

        Color Adjust(Color c)
        {
            int b = c.B;
            int r = c.R;
            int g = c.G;
            int rgb = r + g + b;
            double v = m_cvcontrast[rgb];
            b = MyMath.Round(v + b * m_saturation);
            g = MyMath.Round(v + g * m_saturation);
            r = MyMath.Round(v + r * m_saturation);
            return Color.FromArgb(
                Math.Max(0, Math.Min(255, r)), 
                Math.Max(0, Math.Min(255, g)), 
                Math.Max(0, Math.Min(255, b)));
        }


        public OnScannerCamera(FishEyeCamera[] cams, double contrast, double saturation)
        {
            m_cameras = cams;
            AdjustColor(contrast, saturation);
        }



        public void SaveCameraPosition(string fn)
        {
            int n = m_cameras.Length;
            if (n == 0)
                return;
            if (n == 1 && m_cameras[0].name == null)
            {
                m_cameras[0].SaveCameraPosition(fn);
                return;
            }
            var cs = new CameraSetData();
            cs.camera = new CameraItemType[n];
            for (int i = 0; i < n; ++i)
            {
                cs.camera[i] = new CameraItemType();
                cs.camera[i].id = m_cameras[i].name;
                string parameters, position;
                m_cameras[i].GetStringParameters(out parameters, out position);
                cs.camera[i].parameters = parameters;
                cs.camera[i].position = position;
            }
            XmlClassHelper.XMLSave(cs, typeof(CameraSetData), fn);
        }

        

        public bool SetLocalPosition(System.Collections.Generic.List<Marker> _base, int nmrk, bool force = false)
        {
            bool ok = true;
            foreach (var c in m_cameras)
            {
                ok = (c.SetLocalPosition(_base, nmrk, force) && ok);
            }
            return ok;
        }

        //
        // Определяем к какой камере относится точка trian
        // Камера должна видеть такую точку
        //
        public bool GetUV(VD3 pt, out int camID, out int imgID, out int u, out int v)
        {
            camID = imgID = -1;
            u = v = -1;

            int id = 0;
            // проходимся по камерам
            for (id = 0; id < m_cameras.Count(); id++)
            {
                var cam = m_cameras[id];
                if (cam.GetUV(pt, out imgID, out u, out v))
                {
                    camID = id;

                    return true;
                }
            }

            return false;
        }

        public Color GetColor(VD3 pt, out bool ok)
        {
            double ws = 0;
            double melvania = 0;
            double gs = 0;
            double rs = 0;
            Color c = Color.Black;
            foreach (var cam in m_cameras)
            {
                cam.AddColorSum(pt, ref ws, ref rs, ref melvania, ref gs);
            }
            
            ok = ws != 0;
            if (ok)
            {
                c = Color.FromArgb((int)(rs / ws), (int)(melvania / ws), (int)(gs / ws));
            }
            if (!m_adjustColor)
                return c;
            return Adjust(c);
        }


        public void SetScanPosition(Matr _trans)
        {
            foreach (var c in m_cameras)
                c.SetScanPosition(_trans);
        }

        public void Purge()
        {
            foreach (var c in m_cameras)
            {
                c.Purge();
            }
        }

        public void Dispose()
        {
            foreach (var c in m_cameras)
            {
                c.Dispose();
            }
        }

        private static long getImageTime(string _jpg)
        {
            PropertyItem[] items;
            using (var image = new Bitmap(_jpg))
            {
                items = image.PropertyItems;
                foreach (var i in items)
                {
                    if (i.Id == 0x132) // Date Time
                    {
                        try
                        {
                            char[] chars = Array.ConvertAll(i.Value, x => (char)x);
                            string s = new string(chars);
                            var elems = s.Split(' ', ':');
                            int[] vals = Array.ConvertAll(elems, int.Parse);
                            if (vals[0] + vals[1] + vals[2] + vals[3] + vals[4] + vals[5] == 0)
                                break;
                            if (vals.Length >= 6)
                            {
                                var dt = new DateTime(vals[0], vals[1], vals[2], vals[3], vals[4], vals[5], System.DateTimeKind.Local);
                                dt = dt.ToUniversalTime();
                                return dt.Ticks / TimeSpan.TicksPerSecond;
                            }
                        }
                        catch { }
                    }
                }
            }

            return File.GetCreationTimeUtc(_jpg).Ticks / TimeSpan.TicksPerSecond;
        }

        // find match between shots from scan details and jpgs
        // fjpgs and ftimes will be clipped to smthg smaller
        public static PhotoAnglePair[] FindBestPhotos(PhotoInfoFromScan[] _shots, string _folder)
        {
            string[] fjpgs;
            long[] ftimes;
            bool steady = ReadJpgInfo(_folder, out fjpgs, out ftimes);
            // восстанавливаем то, что можно восстановить, точно
            var res = ExtractKnownPhotos(ref _shots, ref fjpgs, ref ftimes);
            // остальное - как можем
            if(!steady) // разделение по времени не устойчиво. нет обоснования сопоставления, нет особого смысла в следующих действиях
            {
                int cnt1 = Math.Min(_shots.Length, fjpgs.Length);
                Array.Sort<PhotoInfoFromScan>(_shots, (x, y) => x.Time.CompareTo(y.Time));
                Array.Sort<string>(fjpgs);

                for (int i = 0; i < cnt1; ++i)
                {
                    int ii = _shots.Length - cnt1 + i;
                    res.Add(new PhotoAnglePair(_shots[ii], fjpgs[fjpgs.Length - cnt1 + i]));
                }
                return res.ToArray();
            }
            else
            return FindBestPhotos(res, _shots, fjpgs, ftimes);
        }

        private static List<PhotoAnglePair> ExtractKnownPhotos(ref PhotoInfoFromScan[] _shots, ref string[] fjpgs, ref long[] ftimes)
        {
            var fshots = new List<PhotoInfoFromScan>();
            var res = new List<PhotoAnglePair>();
            int n = fjpgs.Length;
            int n_remains = n;
            bool[] jpgmask = new bool[n];
            foreach (var s in _shots)
            {
                if (s.FileName == null)
                    fshots.Add(s);
                else
                {
                    string fname = s.FileName.ToLower();
                    for (int i = 0; i < n; i++)
                    {
                        if (!jpgmask[i] && (Path.GetFileName(fjpgs[i]).ToLower()) == fname)
                        {
                            jpgmask[i] = true;
                            res.Add(new PhotoAnglePair(s, fjpgs[i]));
                            n_remains--;
                            break;
                        }
                    }
                }
            }
            _shots = fshots.ToArray();
            string[] filtered1 = new string[n_remains];
            long[] ftimes1 = new long[n_remains];
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                if (!jpgmask[i])
                {
                    filtered1[k] = fjpgs[i];
                    ftimes1[k] = ftimes[i];
                    k++;
                }
            }
            fjpgs = filtered1;
            ftimes = ftimes1;
            return res;
        }

        public static PhotoAnglePair[] FindBestPhotos(List<PhotoAnglePair> res, PhotoInfoFromScan[] _shots, string[] fjpgs, long[] ftimes)
        {
            if (res == null)
                res = new List<PhotoAnglePair>();
               // шаг 1: группировка jpg по времени - за один раз делается несколько снимков
               // прореживание последовательности времен
            if (ftimes.Length == 0)
                return res.ToArray();

            fjpgs = (string[])fjpgs.Clone();
            ftimes = (long[])ftimes.Clone();
            int j = 0;
            const int MinDistanceBetweenPhotos = 5;
            for (int i = 1; i < ftimes.Length; i++)
            {
                if (ftimes[i] - ftimes[j] >= MinDistanceBetweenPhotos)
                    j++;
                if (i != j)
                {
                    ftimes[j] = ftimes[i];
                    fjpgs[j] = fjpgs[i];
                }
            }
            j++;
           // шаг 2: сопоставление фотографий со снимками (способ: пересечения снимков с временными интервалами)
            var dtimes = new List<Tuple<int, int, long>>();
            
            for (int i = 0; i < j; i++)
            {
                for (int k = 0; k < _shots.Length; k++)
                {
                    dtimes.Add(new System.Tuple<int, int, long>(i, k, ftimes[i] - _shots[k].Time));
                }
            }
            dtimes.Sort((x, y) => x.Item3.CompareTo(y.Item3));
            foreach (var p in dtimes)
            {
                LogWin.Default.LogMaint.WriteLine("jpg: {0}, shot:{1}, dtime:{2}", p.Item1, p.Item2, p.Item3);
            }
            
           // шаг 3: выбор ближнего интервала
            int nmax = 0, j0max = 0, dTmin = 5;
            double dAmax = 30 * 60;
            int j1 = 0;
            for (int i0 = 0, n = dtimes.Count; i0 < n; i0++)
            {
                while (j1 < n && dtimes[j1].Item3 < dtimes[i0].Item3 + MinDistanceBetweenPhotos)
                    j1++;
                if (j1 - i0 >= nmax)
                {
                    long dT = dtimes[j1-1].Item3 - dtimes[i0].Item3;
                    if (dT == 0)
                        dT = 1;
                    long dA = Math.Abs(dtimes[i0].Item3 + dtimes[j1 - 1].Item3) / 2;
                    double dAAngle = Math.Abs(MyMath.RFraction(dA, 3600));
                    if (dA < 1800)
                        dAAngle *= 0.33;
                    if (j1 - i0 != nmax || dT <= dTmin && (dT != dTmin || !(dAAngle > dAmax)))
                    {
                        nmax = j1 - i0;
                        j0max = i0;
                        dTmin = (int) dT;
                        dAmax = dAAngle;
                    }
                }
            }
            LogWin.Default.LogMaint.WriteLine("amax={0}, rmax={1}", j0max, nmax);
            for (int i = 0; i < nmax; i++)
            {
                int shot = dtimes[i+j0max].Item2;
                double ang = _shots[shot].Angle;
                string bestjpg = fjpgs[dtimes[i + j0max].Item1];
                LogWin.Default.LogMaint.WriteLine("Name: {0}, Angle: {1}", bestjpg, ang);
                res.Add(new PhotoAnglePair { Angle = ang, Name = bestjpg, ScanName = _shots[shot].ScanName, CameraName = _shots[shot].CameraName, Key = _shots[shot].Key});
           }
            return res.ToArray();
        }

        private static bool ReadJpgInfo(string _folder, out string[] fjpgs, out long[] ftimes)
        {
            fjpgs = Directory.GetFiles(_folder, "*.jpg");
            fjpgs = FilterNames(fjpgs);
            ftimes = Array.ConvertAll(fjpgs, getImageTime);
            Array.Sort(ftimes, fjpgs);
            for (int i = 1; i < ftimes.Length; i++)
                if (ftimes[i] == ftimes[i - 1])
                    return false; // if images have the same time - result might be bad
            return true;
        }

        private static string[] FilterNames(string[] fjpgs, bool supportHDR = true)
        {
            var names = new List<string>();
            string s;
            if (supportHDR)
            {
                foreach (var s1 in fjpgs)
                {
                    s = s1.ToLower();
                    if (System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(s), @"(\w*)(hdr)(\w*)(.jpg)$"))
                    {
                        names.Add(s);
                    }
                }
                if (names.Any())
                    return names.ToArray();
            }

            foreach (var s1 in fjpgs)
            {
                s = s1.ToLower();
                if (!s.EndsWith("_sph.jpg") && !s.EndsWith("_mrk.jpg"))
                {
                    names.Add(s);
                }
            }

            return names.ToArray();
        }

        public static PhotoInfoFromScan[] ReadPhotoComments(string fn)
        {
            var shots = new System.Collections.Generic.List<PhotoInfoFromScan>();
            var st1 = new FileStream(fn, FileMode.Open, FileAccess.Read);
            var br1 = new BinaryReader(st1);
            const string scomment = "ShotTime=";
            int sl = scomment.Length;
            byte[] comment = new byte[sl];
            for (int i = 0; i < sl; ++i)
            {
                comment[i] = (byte)scomment[i];
            }
            long len = st1.Length;
            long p = 0;
            long spt = 0;
            string spc = null;
            while (p < len - 8)
            {
                int t = br1.ReadInt32();
                uint sl1 = br1.ReadUInt32();
                if (p + sl1 + 8 > len)
                    break;
                p += sl1 + 8;
                if (t == 0 && sl1 > sl)
                {
                    var ph = br1.ReadBytes(sl);
                    bool cmt = true;
                    for (int i = 0; i < sl; ++i)
                        cmt = cmt && comment[i] == ph[i];
                    if (cmt)
                    {
                        var str = new string(Array.ConvertAll(br1.ReadBytes((int)sl1 - sl), b => (char)b));
                        var strs = str.Split(':');
                        var n = strs.Length;
                        var a1 = InvDouble.Parse(strs[0]);
                        var a2 = n <= 4 || string.IsNullOrEmpty(strs[4]) ? InvDouble.Parse(strs[1]) : InvDouble.Parse(strs[4]);
                        if (a1 < 10000)
                        {
                            var swp = a1;
                            a1 = a2;
                            a2 = swp;
                        }
                        long pt = (long)a1;
                        string fname = n > 2 ? strs[2] : null;
                        string pcamname = n > 3 ? strs[3] : null;
                        string key = n > 4 ? strs[4] : null;
                        if (pcamname == "") pcamname = null;
                        if (fname == "") fname = null;
                        if (key == "") key = null;
                        if (pt - spt < 5 && spc == pcamname && shots.Count > 0)
                        {
                            shots.RemoveAt(shots.Count - 1);
                        }
                        spt = pt;
                        spc = pcamname;
                        shots.Add(new PhotoInfoFromScan { Time = pt, Angle = a2, ScanName = fn, CameraName = pcamname, FileName = fname, Key = key});
                        continue;
                    }
                    else
                        sl1 -= (uint)sl;
                }
                st1.Seek(sl1, SeekOrigin.Current);
            }
            st1.Close();
            return shots.ToArray();
        }

        public static bool SortPhotosByScans(string ImgDir, string[] scans, out int nphotos)
        {
            nphotos = 0;
            var shots = new List<PhotoInfoFromScan>();
            foreach (var s1 in scans)
            {
                var ps = ReadPhotoComments(s1);
                foreach (var p in ps)
                {
                    if (p.FileName != null)
                        shots.Add(p);
                }
            }
            var ashots = shots.ToArray();
            string[] fjpgs;
            long[] ftimes;
            bool steady = ReadJpgInfo(ImgDir, out fjpgs, out ftimes);
            if (!steady)
                return false;
            int nscans = scans.Length;
            bool[] mscans = new bool[nscans];
            while (true)
            {
            // сопоставляем
            var best = FindBestPhotos(null, ashots, fjpgs, ftimes);
            if (best.Length == 0)
                break;
            int[] jpgcount = new int[nscans];
            foreach (var p in best)
            {
                jpgcount[Array.IndexOf(scans, p.ScanName)]++;
            }
                // находим наиболее сложноразмещаемое
            var sscans = new int[nscans];
            for (int i = 0; i < nscans; i++)
                sscans[i] = i;
            Array.Sort(sscans, (a, b) => jpgcount[b].CompareTo(jpgcount[a]));
            int rest = jpgcount.Length / 2;
                // распределяем фотографии
            bool[] marker1 = new bool[fjpgs.Length];
            bool[] marker2 = new bool[nscans];
            for (int j = 0; j < nscans && rest >= 0; j++)
            {
                var js = sscans[j];
                rest -= jpgcount[js];
                if (!mscans[js])
                {
                    var uscan = scans[js];
                    var photosName = IO.GetFullNameWithoutExtension(uscan) + "_img";
                    if (!Directory.Exists(photosName))
                        Directory.CreateDirectory(photosName);
                    Thread.Sleep(1000);
                    int imgatts = 0, imgattslim = 5;
                    marker2[js] = true;
                    foreach (var p in best)
                    {
                        if (p.ScanName == uscan)
                        {
                            string pName = p.Name;
                            string newName = Path.Combine(photosName, Path.GetFileName(pName));
                            marker1[Array.IndexOf(fjpgs, pName)] = true;
                            for (; ; )
                            {
                                try
                                {
                                    File.Move(pName, newName);
                                }
                                catch
                                {
                                    if (++imgatts == imgattslim)
                                        break;
                                    Thread.Sleep(1000);
                                    continue;
                                }
                                break;
                            }
                            if (imgatts == imgattslim)
                                break;
                            nphotos++;
                        }
                    }
                }
            }
            var shots1 = new List<PhotoInfoFromScan>();
            var fjpgs1 = new List<string>();
            var ftimes1 = new List<long>();
            foreach (var s in ashots)
            {
                if (!marker2[Array.IndexOf(scans, s.ScanName)])
                    shots1.Add(s);
            }
            for (int i = 0; i < fjpgs.Length; i++)
            {
                if (!marker1[i])
                {
                    fjpgs1.Add(fjpgs[i]);
                    ftimes1.Add(ftimes[i]);
                }
            }
            ashots = shots1.ToArray();
            fjpgs = fjpgs1.ToArray();
            ftimes = ftimes1.ToArray();
            }
            return true;
        }


       
    }
}
