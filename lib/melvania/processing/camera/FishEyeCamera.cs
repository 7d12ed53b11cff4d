using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using melvania.lib.Interfaces;
using melvania.processing.markers.align;
using norlania.lib.math;
using norlania.lib.math.geom;

using System.Drawing;
using System.Drawing.Imaging;

using melvania.lib.Gen;
using System.IO;

namespace melvania.processing.camera
{
    /// <summary>
    /// Реализация камеры типа Picam: набор одиночных камер
    /// Эти камеры жестко фиксированы в пространстве относительно друг друга,
    /// но сами этот набор может перемещаться
    /// </summary>
    public class FishEyeCamera : ICamera, IDisposable
    {
        /// <summary>
        /// имя камеры - по имени сканера, к которому привязана камера
        /// можно поменять на другое 
        /// </summary>
        public string name;

        /// <summary>
        /// Одиночные камеры 
        /// </summary>
        SingleCamera[] m_Cameras;

        /// <summary>
        /// Матрица позиции сканов (если сканы делаются этой камерой)
        /// </summary>
        private Matr m_gpos0;

        /// <summary>
        /// Взаимное положение панорамной камеры и одиночных
        /// </summary>
        private Matr m_onScannerPos;

        /// <summary>  на сколько это значение изменилось при последних вызовах SetOnScannerPosition  </summary>
        private double m_lastposchange;
        /// <summary>  на сколько это значение изменилось при последних вызовах SetOnScannerPosition  </summary>
        private double m_lastangchange;

        private double[] m_angles;

        /// <summary>Максимальная высота картинок с камер</summary>
        public int GetImgHeight()
        {
            int max = 0;
            // The result is 0 when there are no cameras or every ImgHeight is zero or negative.
            foreach (var c in this.m_Cameras) {
                if (c.ImgHeight > max) {
                    max = c.ImgHeight;
                }
            }
            return max;
        }

        /// <summary>Максимальная ширина картинок с камер</summary>
        public int GetImgWidth()
        {
            int max = 0;
            // The result is 0 when there are no cameras or every ImgWidth is zero or negative.
            foreach (var c in this.m_Cameras) {
                if (c.ImgWidth > max) {
                    max = c.ImgWidth;
                }
            }
            return max;
        }

        /// <summary>  Обновить все одиночные камеры  </summary>
        public void Update()
        {
            foreach (var m in m_Cameras) {
                m.Update();
            }
        }

        /// <summary>  Копия объекта. Предполагается, что внутри все значения - константы, только позиции меняются  </summary>
        /// <returns></returns>
        public FishEyeCamera Copy()
        {
            // Cameras must be non-null, so calling Copy after Dispose throws.
            int count = Cameras.GetLength(0);
            List<SingleCamera> cms = new List<SingleCamera>(count);
            for (int i=0; i<count; i++) {
                cms.Add(Cameras[i].Copy());
            }

            Matr gp0 = (m_gpos0 != null) ? new Matr(m_gpos0) : null;
            // This constructor sets m_gpos0 to Identity when gp0 is null, so the copy never keeps
            // a null scan matrix.
            FishEyeCamera obj = new FishEyeCamera(cms.ToArray(), gp0);

            // углы
            if (this.m_angles != null) {
                obj.Angles = new double[m_angles.Length];
                Array.Copy(m_angles, obj.Angles, m_angles.Length);
            }

            // имя
            obj.name = (this.name != null) ? string.Copy(this.name) : null;

            // позиция
            obj.SetOnScannerMatrix((m_onScannerPos != null) ? new Matr(m_onScannerPos) : null);

            return obj;
        }

        /* статические функции создания объекта */

        /// <summary>  
        /// Создать панорамную камеру  
        /// _imgs список пар {фотографии, угол фотографии}
        /// </summary>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _ParamFileName, PhotoAnglePair[] _imgs)
        {
            return CreateCamera(_ParamFileName, null, _imgs);
        }

        /// <summary>  
        /// Создать панорамную камеру  
        /// _imgs список пар {фотографии, угол фотографии}
        /// </summary>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _ParamFileName, Matr M, PhotoAnglePair[] _imgs)
        {
            CameraSetData csd = XmlClassHelper.LoadXML(_ParamFileName, typeof(CameraSetData)) as CameraSetData;
            if (csd == null) {
                return null;
            }

            if (csd.camera == null || csd.camera.Length == 0) {
                return null;
            }

            // загружаем параметры
            CameraItemType xmlcam = csd.camera[0];
            // A matrix passed in M takes precedence over the position stored in the file. Only the
            // first camera element of the file is read.
            Matr cp = M ?? Matr.Parse(xmlcam.position);
            if (cp == null) {
                return null;
            }
            // The parameters are split on spaces only, while the string constructors also split on
            // commas.
            double[] ps = norlania.lib.math.InvDouble.StringToDoubleList(xmlcam.parameters, new char[]{' '}).ToArray();

            return new FishEyeCamera(ps, cp, _imgs);
        }

        /// <summary>  
        /// Загрузить набор камер 
        /// _folder - папка с обработанными фотографиями
        /// Название камеры = номер перед знаком подчеркивания, 
        /// испоьзуется для определения угла
        /// </summary>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _parameters, string _folder)
        {
            if (!Directory.Exists(_folder)) {
                return null;
            }

            FishEyeCamera a = new FishEyeCamera(_parameters, _folder);
            // A folder that has no usable .jpg files gives null rather than an empty rig.
            if (a.Cameras.Length == 0) {
                return null;
            }

            return a;
        }

        /// <summary>  конструктор по строке параметров и массиву пар {картинка, матрица положения}  </summary>
        private FishEyeCamera(string _params, PhotoTransPair[] _imgs)
        {
            double[] ps = norlania.lib.math.InvDouble.StringToDoubleList(_params, new char[]{' ', ','}).ToArray();
            int imgCount = _imgs.Length;

            this.m_Cameras = new SingleCamera[imgCount];
            for (int i = 0; i < imgCount; i++) {
                this.m_Cameras[i] = new SingleCamera(i.ToString(), ps, Matr.FromArray12(_imgs[i].Trans), _imgs[i].Name);
            }
        }

        /// <summary>  большой конструктор с заданием всех параметров  </summary>
        /// <param name="_params">параметры проецирования сфокамер</param>
        /// <param name="_fpos">взаимное расположение камеры и сканера, фиксированное - основная матрица</param>
        /// <param name="_imgs">фотки</param>
        public FishEyeCamera(double[] _params, Matr _fpos, PhotoAnglePair[] _imgs)
        {
            // m_onScannerPos is the shared rig matrix. Camera i sits at m_onScannerPos *
            // ZRotation(angle_i), with the angle given in degrees.
            this.m_onScannerPos = _fpos;
            int num = _imgs.Length;
            this.m_angles = new double[num];
            this.m_Cameras = new SingleCamera[num];
            for (int i = 0; i < num; i++) {
                double ang = _imgs[i].Angle;
                this.m_angles[i] = ang;
                // The angle is converted from degrees to radians, for example 90 becomes PI/2.
                Matr rot = Matr.ZRotation(ang * Math.PI / 180.0);
                Matr p_i = m_onScannerPos * rot;
                m_Cameras[i] = new SingleCamera(i.ToString(), _params, p_i, _imgs[i].Name);
            }
        }

        /** Большой конструктор */
        public FishEyeCamera(string _params, string _PhotoDir)
        {
            string[] photoFns = Directory.GetFiles(_PhotoDir, "*.jpg");

            double[] ps = norlania.lib.math.InvDouble.StringToDoubleList(_params, new char[]{' ', ','}).ToArray();
            List<SingleCamera> lcams = new List<SingleCamera>();
            int counter =0;
            foreach (string fn in photoFns) {
                // Files whose names contain "_mrk" or "_sph" are skipped. The counter only
                // advances for kept files, so camera names stay contiguous.
                if (fn.Contains("_mrk") || fn.Contains("_sph")) {
                    continue;
                }
                // No angles or on-scanner matrix are set here, so SetLocalPositions and
                // SetOnScannerPosition cannot be used until Angles and OnScannerPosition are
                // assigned.
                lcams.Add(new SingleCamera((counter++).ToString(), ps, Matr.Identity, fn));
            }
            m_Cameras = lcams.ToArray();
        }

        public FishEyeCamera(SingleCamera[] _cams, Matr _invpos)
        {
            m_Cameras = _cams;
            // A null matrix is replaced by Identity, so callers never see m_gpos0 as null after
            // this constructor.
            m_gpos0 = ((_invpos == null) ? Matr.Identity : _invpos);
        }

        /// <summary>  Загружает картинки с жесткого диска  </summary>
        public void LoadPictures()
        {
            foreach (SingleCamera cam in m_Cameras) {
                cam.LoadPicture();
            }
        }

        /// <summary>  Сбрасывает картинки  </summary>
        public void Purge()
        {
            foreach (SingleCamera cam in m_Cameras) {
                cam.ClosePicture();
            }
        }

        public void Dispose()
        {
            foreach (SingleCamera cam in m_Cameras) {
                cam.Dispose();
            }

            // After Dispose every method that walks m_Cameras throws.
            m_Cameras = null;
        }

        /// <summary>  записать установку всех камер, используя их мраки  </summary>
        public bool SetLocalPosition(List<MarkerAA> _base, int nmrk, bool force = false)
        {
            // Pictures are loaded before the markers are searched, and they stay loaded
            // afterwards; call Purge to release them.
            this.LoadPictures();

            int count = m_Cameras.Length;
            // ВАЖНО!!! Очепятка в BS-334 - массив точек в неправильных 3D-координатах В ПОЗИЦИИ СКАНЕРА
            // поэтому каждый РАЗ, когда я работаю с этими точками как с ламбертовыми - их надо преобразовывать
            VD3[][] mrks = new VD3[count][];
            for (int i = 0; i < count; i++) {
                VD3 center;
                mrks[i] = m_Cameras[i].FindMarkers(nmrk, out center, true);
            }
            return this.SetLocalPosition(_base, mrks, force);
        }


        /// <summary>  записать установку всех камер, используя их мраки  </summary>
        public bool SetLocalPosition(List<MarkerAA> _base, VD3[][] _mrks, bool _force)
        {
            //если позиция на сканере не записана - то просто запишем всем камерам независимые позиции
            if (m_onScannerPos == null) {
                // Without a shared rig matrix each camera is fitted on its own, and the angles are
                // never used.
                return this.SetIndependentGlobalPosition(_base, _mrks);
            }

            if (_force) {
                // In force mode the rig matrix is first rebuilt from independent per-camera fits
                // and then refined globally.
                bool ok = this.SetIndependentGlobalPosition(_base, _mrks);
                if (!ok) {
                    return false;
                }

                // усредняем позиции
                List<double[]> lmats = new List<double[]>();
                for (int i = 0; i < m_Cameras.Length; i++) {
                    if (m_Cameras[i].Active) {
                        // Removing each camera's own Z rotation maps its pose back to the rig
                        // frame, so all the poses become comparable before taking the median.
                        Matr m = m_Cameras[i].Position * Matr.ZRotation(-m_angles[i] * Math.PI / 180.0);
                        lmats.Add(m.ToArray12());
                    }
                }
                // This is a per-component median of the 12 matrix values over the active cameras.
                // The result need not be orthonormal.
                double[] ma = MyMath.GetMedian(lmats, 0); // 12

                m_onScannerPos = Matr.FromArray12(ma);

                // выдаем каждой камере локальную позицию, вычисленную из общей матрицы и углов
                SetLocalPositions();
            }

            return SetOnScannerPosition(_base, _mrks);
        }

        public void SetOnScannerMatrix(Matr M)
        {
            m_onScannerPos = M;
        }

        public Matr OnScannerPosition {
            get {
                return m_onScannerPos;
            }
            set {
                m_onScannerPos = value;
                // Every assignment recomputes all camera positions and writes them to their files.
                SetLocalPositions();
            }
        }

        /// <summary>  независимая установка каждой камеры
        ///  подходит, когда связь камер с положением сканера не задана  </summary>
        bool SetIndependentGlobalPosition(List<MarkerAA> _base, VD3[][] _mrks)
        {
            int countCams = m_Cameras.Length;
            int okcount = 0;
            for (int no = 0; no < countCams; no++) {
                SingleCamera m_cam = m_Cameras[no];
                // Every camera starts inactive. Only cameras that fit successfully are active
                // afterwards, which controls colour sampling in GetUV and AddColorSum.
                m_cam.Active = false;
                VD3[] mrkthis = _mrks[no];
                // At least 3 markers are required before fitting, and the fit result must also use
                // at least 3 points.
                if (mrkthis == null || mrkthis.Length < 3) {
                    continue;
                }
                VD3 cpos = m_cam.Position.Displacement;
                List<VD6> meas = new List<VD6>();
                foreach (VD3 p in mrkthis) {
                    VD3 p1 = p;
                    // Each measurement is a ray from the camera centre along the marker direction,
                    // rotated into world coordinates.
                    meas.Add(new VD6(cpos, m_cam.Position.ApplyToVector(ref p1)));
                }

                int pointsused;
                Matr esm = AlignMarkersToRays.Align(meas, _base, 0.05, 0.0, out pointsused);

                if (pointsused >= 3 && esm != null) {
                    m_cam.Position *= esm.Inverse();
                    m_cam.SavePositionToFile();
                    m_cam.Active = true;
                    okcount++;
                }
            }
            // Resetting the scan matrix to Identity means later colour lookups treat input points
            // as being in marker (world) coordinates.
            m_gpos0 = Matr.Identity;

            return (okcount > 0);
        }

        /// <summary>  установка всех камер по общему изображению  </summary>
        bool SetOnScannerPosition(List<MarkerAA> _base, VD3[][] _mrks)
        {
            int countCams = m_Cameras.Length;
            Matr mfrom = Matr.Identity;
            // Five fixed refinement passes are run. Each pass re-matches rays to markers with the
            // positions just updated, so the matches can change between passes.
            for (int iters = 0; iters < 5; iters++) {
                // размещаем все существующие метки на сканере
                List<VD3> pts = new List<VD3>();
                List<VD6> rays = new List<VD6>();
                for (int no = 0; no < countCams; no++) {
                    if (_mrks[no] != null) {
                        this.CollectClosePoints(_base, _mrks[no], pts, rays, m_Cameras[no], m_angles[no]);
                    }
                }

                LogWin.Default.LogEx.WriteLine("Global alignment: {0} points found", pts.Count);

                // If any pass fails the method returns false, but the corrections from earlier
                // passes stay applied.
                Matr esm = AlignMarkersToRays.AlignPairs(rays, pts, 0.1);
                if (esm == null) {
                    return false;
                }

                esm = esm.Inverse();

                // записываем - но только общую матрицу позиции - т.е. каждая камера лежит в одном и том же месте
                mfrom = esm * mfrom;
                Console.WriteLine(mfrom.ToString());
                this.ApplyLocalOnScannerMatrix(esm, false, false);
            }

            double[,] d = mfrom.ToDouble();
            double ag1 = 0.0;
            double dc1 = 0.0;
            // The off-diagonal rotation terms approximate small angles in radians: sqrt(sum of the
            // 6 squares / 3).
            for (int j = 0; j < 3; j ++) {
                for (int k = 0; k < 3; k ++) {
                    if (j != k) {
                        ag1 += MyMath.sqr(d[j, k]);
                    }
                }
            }
            for (int m = 0; m < 3; m++) {
                // Row 3 of the matrix holds the translation, and its length is the position
                // change.
                dc1 += MyMath.sqr(d[3, m]);
            }
            m_lastangchange = Math.Sqrt(ag1 / 3.0);
            m_lastposchange = Math.Sqrt(dc1);

            LogWin.Default.LogEx.WriteLine("Global alignment: AngChange={0} deg, PosChange={1} mcm", m_lastangchange * 180 / Math.PI, m_lastposchange);

            return true;
        }

        private void CollectClosePoints(List<MarkerAA> _base, VD3[] _mrks, List<VD3> pts, List<VD6> rays, SingleCamera cam, double ang)
        {
            VD3 campos = cam.Position.Displacement;

            foreach (VD3 _vd in _mrks) { //marks from single camera
                VD3 camray = _vd;
                // камеры лежат в разных положениях, при этом на фотках метки НЕПРАВИЛЬНЫЕ, из-за очепятки BS-334
                // вот в этом месте его и надо исправить, не напрягая остальной код
                camray = cam.Position.ApplyToVector(ref camray);
                VD6 vd = new VD6(campos, camray);
                // A ray counts as hitting a marker only within 0.1 units. Each hit tightens the
                // limit, so the closest marker along the ray wins.
                double mindist = 100 * 1e-3; //100mcm
                VD3 minap = new VD3();

                // проверяем, попадает ли луч в одну из базовых меток, и если да, то на сколько далеко
                foreach (MarkerAA _m in _base) {
                    VD3 curpos;
                    double slen;

                    // на каком расстоянии луч от метки
                    double dist = AlignMarkersToRays.DistToRay(_m.Point3D, vd, mindist, out curpos, out slen);
                    if (dist >= 0 && slen < mindist) { //если попали в цель
                        minap = _m.Point3D;
                        mindist = slen;
                    }
                }
                // A match at the exact origin would be treated as no match.
                if (!minap.IsZero()) { //то есть луч попал в метку
                    // The point is stored in camera-local coordinates, with the ray taken from the
                    // local origin, so the fit gives a correction in the rig frame.
                    pts.Add(cam.Position.ApplyInv(ref minap));
                    rays.Add(new VD6(new VD3(), _vd));
                }
            }
        }

        /// <summary>
        /// Установка матрицы позиции камеры относительно сканера
        /// </summary>
        /// <param name="_trans"> сюда надо передавать транспонированную матрицу
        ///                     ну либо инвертировать вручную </param>
        public void SetScanPosition(Matr _trans)
        {
            // A null argument resets to Identity. A non-null matrix is stored inverted.
            m_gpos0 = (_trans != null) ? _trans.Inverse() : Matr.Identity;
        }

        /// <summary>  по глобальным координатам возвращает координаты в одной из камер  </summary>
        public bool GetUV(VD3 pt, out int imgID, out int u, out int v)
        {
            imgID = -1;
            u = v = -1;
            if (m_gpos0 != null) {
                pt = m_gpos0.Apply(ref pt);
            }

            SingleCamera cam;
            for (int i = 0; i < m_Cameras.Count(); i++) {
                cam = m_Cameras[i];
                // The first active camera that sees the point wins, so camera order decides which
                // image is used.
                if (cam.Active && cam.SmartGetXY(pt, out u, out v)) {
                    imgID = i;
                    return true;
                }
            }
            return false;
        }

        public void AddColorSum(VD3 pt, ref double dsum, ref double sr, ref double sg, ref double sb)
        {
            if (m_gpos0 != null) {
                pt = m_gpos0.Apply(ref pt);
            }
            foreach (var m_cam in m_Cameras) {
                if (m_cam.Active) {
                    Color c;
                    // Cameras that return a weight of 0 or less add nothing.
                    var dw = m_cam.GetPoint(pt, out c);
                    if (dw > 0) {
                        dsum += dw;
                        sr += c.R * dw;
                        sg += c.G * dw;
                        sb += c.B * dw;
                    }
                }
            }
        }

        /** получение цвета в точке */
        public Color GetColor(VD3 pt, out bool ok)
        {
            double dsum = 0;
            double sr = 0;
            double sg = 0;
            double sb = 0;

            AddColorSum(pt, ref dsum, ref sr, ref sg, ref sb);
            // When no camera sees the point, the result is black and ok is false.
            ok = (dsum != 0);
            Color res = Color.Black;
            if (ok) {
                // The result is a weighted mean, for example weights 1 and 3 on red values 100 and
                // 200 give 175.
                res = Color.FromArgb((int)(sr / dsum), (int)(sg / dsum), (int)(sb / dsum));
            }
            return res;
        }

        public void SaveCameraPosition(string fn)
        {
            // Nothing is written when the rig matrix is unset.
            if (m_onScannerPos == null) {
                return;
            }
            FishEyeData dt = new FishEyeData();
            string par, pos;
            this.GetStringParameters(out par, out pos);

            dt.parameters = par;
            dt.position = pos;
            melvania.lib.Gen.XmlClassHelper.XMLSave(dt, typeof(FishEyeData), fn);
        }

        public void GetStringParameters(out string _parm, out string _pos)
        {
            // пишем параметры отображения
            double[] ar = m_Cameras[0].Params;
            string s = "";
            foreach (double _p in ar) {
                double d = _p;
                if (s != "") {
                    s += " ";
                }
                s += InvDouble.toString(d, "F6");
            }
            _parm = s;
            _pos = m_onScannerPos.ToString();
        }


        public SingleCamera[] Cameras { get { return this.m_Cameras; } }

        /// <summary>  углы, на которые надо откладывать камеры  </summary>
        public double[] Angles { get { return this.m_angles; } set { this.m_angles = value; } }

        public List<int[]> GetPixels(VD3 _pt)
        {
            if (m_gpos0 != null) {
                _pt = m_gpos0.Apply(ref _pt);
            }
            List<int[]> l = new List<int[]>();
            for (int i = 0; i < m_Cameras.Length; i++) {
                int x, y;
                if (m_Cameras[i].GetXY(_pt, out x, out y)) {
                    l.Add(new int[] { i, x, y });
                }
            }
            return l;
        }

        /// <summary>Применить к сфокамерам матрицу положения</summary>
        public void ApplyLocalOnScannerMatrix(Matr rt, bool qglobal, bool _applyOrient)
        {
            // In local mode the correction is applied before the rig matrix, in the rig frame. In
            // global mode it is applied after it.
            if (!qglobal && m_Cameras.Length > 0) {
                if (_applyOrient) {
                    rt = this.m_Cameras[0].ApplyOrientation(rt);
                }
                m_onScannerPos = rt * m_onScannerPos;
            } else {
                m_onScannerPos *= rt;
            }

            Console.WriteLine("Final position: {0}", m_onScannerPos.ToString());

            this.SetLocalPositions();
        }

        /// <summary>
        /// по матрицам изменения индивидуального положения камер корректирует индивидуальные положения
        /// и запись общие положения
        /// </summary>
        /// <param name="rts">матрицы изменения положения для каждой камеры</param>
        public void ApplyLocalOnScannerMatrix(List<Matr> rts, bool qglobal, bool _applyOrient)
        {
            List<Matr> onscans = new List<Matr>();
            for (int i = 0; i < m_Cameras.Length; i++) {
                Matr aonscan;
                Matr rtA = rts[i];
                if (!qglobal) {
                    if (_applyOrient) {
                        rtA = this.m_Cameras[i].ApplyOrientation(rtA);
                    }
                    aonscan = rtA * this.m_onScannerPos;
                } else {
                    aonscan = rtA;
                }

                // Camera i is set to aonscan * RZ(angle_i), and the rig matrix itself is left
                // unchanged.
                Matr cm = aonscan * Matr.ZRotation(m_angles[i] * Math.PI / 180.0);

                // а тут одно: y = RZ ( a ) * R * x, значит   r = RZ( -a ) * y
                // и параллельно r = r' * x, значит r' = RZ( -a ) * y * x-1

                m_Cameras[i].Position = cm;
                m_Cameras[i].SavePositionToFile();

                onscans.Add(aonscan);
            }
        }

        /** Получить среднюю матрицу перехода между двумя системами координат.
         */
        private static Matr GetAverageMatrix(List<Matr> matrs)
        {
            if (matrs == null) {
                return null;
            }

            // переводим матрицы в массивы из 12 компонент
            List<double[]> admatrs = matrs.ConvertAll(x => x.ToArray12());
            // Null or empty input gives null.
            if (!admatrs.Any()) {
                return null;
            }

            int count = admatrs.Count;
            if (count == 0) {
                return null;
            }

            // медиана по каждой компоненте - каждой компоненте присовокупленной матрицы
            double[] da3 = MyMath.GetMedian(admatrs, count / 2); // 12

            LogWin.Default.LogEx.WriteLine("Average Matrix: " + string.Join(" ", da3));

            // для каждой позиции
            return Matr.FromArray12(da3);
        }


        /// <summary>Задать положения одиночных камер, вычислив его из матрицы на сканере</summary>
        public void SetLocalPositions( bool saveToFile = true )
        {
            for ( int i = 0; i < this.m_Cameras.Length; i++ ) {
                // m_angles must have at least as many entries as there are cameras.
                Matr apos = this.m_onScannerPos * Matr.ZRotation( this.m_angles[i] * Math.PI / 180.0 );
                this.m_Cameras[i].Position = apos;
                if (saveToFile) {
                    this.m_Cameras[i].SavePositionToFile();
                }
            }
        }

        /// <summary>Увеличить текущий угол камеры на определенную величину </summary>
        public void UpdateSingleCamAngle( int ncam, double angl )
        {
            if ( ncam < 0 || ncam >= m_Cameras.Length ) {
                return;
            }
            var acam = this.m_Cameras[ncam];
            // The angle change is in degrees and accumulates. The new position is not saved to
            // file here.
            this.m_angles[ncam] += angl;
            Matr arot = Matr.ZRotation( this.m_angles[ncam] * Math.PI / 180.0 );
            Matr aonsc = this.m_onScannerPos * arot;
            acam.Position = aonsc;
        }

        /// <summary>Увеличить текущий угол всех камер на определенную величину</summary>
        public void UpdateSingleCamAngles( double angl )
        {
            for ( int i = 0; i < this.m_Cameras.Length; i++ ) {
                this.UpdateSingleCamAngle( i, angl );
            }
        }
    }
}
