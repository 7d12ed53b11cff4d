using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Drawing;
using System.IO;
using melvania.lib.Gen;
using norlania.lib.math.approx;

namespace melvania.processing.camera
{
    using ColorBrightness = System.Byte;
    using melvania.processing.markers.align;
    using melvania.lib.Interfaces;

    /// <summary>
    /// Описывает fish-eye камеру с параметрическим объективом из единичных камер
    /// </summary>
    public class FishEyeCamera : ICamera, IDisposable
    {
        // Позиция сканнера, на котором стоит камера
        private Matr m_gpos0; // начальная позиция (инвертированная!)
        /// <summary>
        /// Shared pose of the rotation axis. Each camera's position is this matrix times a Z
        /// rotation by its angle, so the two must stay consistent.
        /// </summary>
        private Matr m_onScannerPos; // относительно начальной позиции
        double m_lastposchange; // Изменение позиции с начала осреднения
        double m_lastangchange; // Изменение угла с начала осреднения
        /// <summary>
        /// Angles are in degrees. The index matches m_Cameras.
        /// </summary>
        private double[] m_angles; // Углы имитации базовых камер относительно базовой оси
        /// <summary> Множество всех единичных камер </summary>
        private SingleCamera[] m_Cameras; // сами камеры
        public string name;         /// Название камеры

        /// <summary>
        /// Полученние высоты камеры
        /// </summary>
        /// <returns></returns>
        public int GetImgHeight()
        {
            // Takes the largest height over all cameras, so cameras of different sizes fit.
            // Returns 0 when there are no cameras.
            int res = 0;
            foreach (SingleCamera C in m_Cameras)
                if (C.ImgHeight > res) res = C.ImgHeight;
            return res;
        }

        /// <summary>
        /// Получение ширины камеры
        /// </summary>
        /// <returns></returns>
        public int GetImgWidth()
        {
            int res = 0;
            foreach (SingleCamera C in m_Cameras)
                if (C.ImgWidth > res) res = C.ImgWidth;
            return res;
        }

        /// <summary>
        /// Обновление всеx cameр на экране
        /// </summary>
        public void Update()
        {
            foreach (SingleCamera c in m_Cameras) c.Update();
        }
        /// <summary>
        /// Создание копии камеры
        /// </summary>
        /// <returns></returns>
        public FishEyeCamera Copy()
        {
            int len = Cameras.GetLength(0);
            List<SingleCamera> Cams = new List<SingleCamera>(len);
            for (int i = 0; i < len; i++)
                Cams.Add(Cameras[i].Copy());

            // The matrices are copied so that moving the copy never moves the original camera.
            Matr _gpos0 = m_gpos0 == null ? null : new Matr(m_gpos0);
            FishEyeCamera fe = new FishEyeCamera(Cams.ToArray(), _gpos0);
            if (m_angles != null)
            {
                // The angles must be in place before OnScannerPosition is set below, because its
                // setter rebuilds every camera position from them.
                fe.Angles = new double[m_angles.Length];
                Array.Copy(m_angles, fe.Angles, m_angles.Length);
            }
            fe.name = name == null ? null : string.Copy(name);
            // This goes through the setter, so the copied cameras get positions recomputed from
            // the axis pose and saved to their files.
            if (m_onScannerPos != null)
                fe.OnScannerPosition = new Matr(m_onScannerPos);

            return fe;
        }

        /// <summary>
        /// Создние камеры из конфигурационного файла
        /// </summary>
        /// <param name="_ParamFileName"></param>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _ParamFileName,PhotoAnglePair[] _imgs)
        {
            return CreateCamera(_ParamFileName, null, _imgs);
        }

        /// <summary>
        /// Загружает параметры камеры из xml файла, с учетом матрицы ориентации, заданой снаружию
        /// </summary>
        /// <param name="_ParamFileName"></param>
        /// <param name="M"></param>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _ParamFileName, Matr M,PhotoAnglePair[] _imgs)
        {
            CameraSetData camd = XmlClassHelper.LoadXML(_ParamFileName, typeof(CameraSetData)) as CameraSetData;
            if (camd == null)
                return null;
            if (camd.camera == null || camd.camera.Length == 0)
                return null;
            CameraItemType CIT = camd.camera[0];
            // An explicit matrix overrides the position stored in the file.
            Matr m_onScannerPos = M == null ? Matr.Parse(CIT.position) : M;
            if (m_onScannerPos == null) 
                return null;
            String s = CIT.parameters;
            double[] p = InvDouble.StringToDoubleList(s, ' ').ToArray();
            // Parameters are space separated, and only the first camera entry of the file is used.
            return new FishEyeCamera(p, m_onScannerPos,_imgs);
        }

        /// <summary>
        /// Создает фиш ай камеру из конфигурацию и директории с картинками
        /// </summary>
        /// <param name="_parameters">Параметры объектива</param>
        /// <param name="_folder">Каталог с изображениями</param>
        /// <returns></returns>
        public static FishEyeCamera CreateCamera(string _parameters, string _folder)
        {
            if (!Directory.Exists(_folder))
                return null;
            FishEyeCamera c = new FishEyeCamera(_parameters, _folder);
            if (c.Cameras.Length == 0)
                return null;
            return c;
        }

        /// <summary>
        /// Конструктор части камеры
        /// </summary>
        /// <param name="_params">Строка параметров</param>
        /// <param name="_imgs">массив изображений</param>
        private FishEyeCamera(string _params, PhotoTransPair[] _imgs)
        {
            string s = _params;
            // парсим строку и выделяем параметры
            double[] pams = InvDouble.StringToDoubleList(s, ' ', ',').ToArray();
            // 1. Массив файлов с изображениями 
            int i = _imgs.Length;
            m_Cameras = new SingleCamera[i];
            for (int j = 0; j < i; j++)
            {
                // Each camera takes its pose directly from the 12-value transform of its image,
                // not from an angle.
                m_Cameras[j] = new SingleCamera(j.ToString(), pams, Matr.FromArray12(_imgs[j].Trans), _imgs[j].Name);
            }
        }

        /// <summary>
        /// Конструктор камер, создающий симметричный FishEye
        /// </summary>
        /// <param name="_params"></param>
        /// <param name="_fpos"></param>
        /// <param name="_imgs"></param>
        public FishEyeCamera(double[] _params, Matr _fpos,PhotoAnglePair[] _imgs)
        {
            m_onScannerPos = _fpos;
            int i = _imgs.Length;
            this.m_angles = new double[i];
            m_Cameras = new SingleCamera[i];
            for (int j = 0; j < i; j++)
            {
                double ang = _imgs[j].Angle;
                m_angles[j] = ang;
                // Converts degrees to radians, so 90 gives pi/2. The camera sits on the axis pose
                // rotated about Z.
                Matr M1 = Matr.ZRotation(ang * Math.PI / 180.0);
                Matr M = m_onScannerPos * M1;
                m_Cameras[j] = new SingleCamera(j.ToString(), _params, M, _imgs[j].Name);
            }
        }

        /// <summary>
        /// Конструктор камер
        /// </summary>
        /// <param name="_PhotoDir"></param>
        /// <param name="_params"></param>
        public FishEyeCamera(string _params, string _PhotoDir)
        {
            // 1. Массив файлов с изображениями 
            string[] files = Directory.GetFiles(_PhotoDir, "*.jpg");
            // парсим строку и выделяем параметры
            double[] pams = InvDouble.StringToDoubleList(_params, ' ', ',').ToArray();
            List<SingleCamera> cams = new List<SingleCamera>();
            int k = 0;
            foreach (string f in files)
                if (!f.Contains("_mrk") && !f.Contains("_sph"))
                    cams.Add(new SingleCamera((k++).ToString(), pams, Matr.Identity, f));
            m_Cameras = cams.ToArray();
        }

        /// <summary>
        /// Конструктор из готовых камер и начальной позиции
        /// </summary>
        /// <param name="_cams"></param>
        /// <param name="_invpos"></param>
        public FishEyeCamera(SingleCamera[] _cams, Matr _invpos)
        {
            m_Cameras = _cams;
            // A null initial position means identity. It is stored already inverted, as GetUV
            // applies it directly.
            m_gpos0 = _invpos == null ? Matr.Identity : _invpos;        // устанавливаем начальную позицию
        }

        /// <summary>
        /// Loads pictures to RAM for all cameras
        /// </summary>
        public void LoadPictures()
        {
            foreach (SingleCamera cam in m_Cameras)
                cam.LoadPicture();
        }

        /// <summary>
        /// Releases all loaded pictures from RAM
        /// </summary>
        public void Purge()
        {
            foreach (SingleCamera cam in m_Cameras)
                cam.ClosePicture();
        }

        /// <summary>
        /// Фактический деструктор
        /// </summary>
        public void Dispose()
        {
            foreach (SingleCamera cam in m_Cameras)
                cam.Dispose();
            m_Cameras = null;
        }


        public bool SetLocalPosition(List<MarkerAA> _base, int nmrk, bool force = false)
        {
            // Pictures must be loaded before markers can be searched in them.
            this.LoadPictures();                // загружаем картинки                
            int nCams = m_Cameras.Length;
            VD3[][] mrks = new VD3[nCams][];
            for (int i = 0; i < nCams; i++)
            {
                VD3 uv;
                mrks[i] = m_Cameras[i].FindMarkers(nmrk, out uv, true);
            }
            return SetLocalPosition(_base, mrks, force);
        }

        /// <summary>
        /// Устанавливает глобальную позицию камер по найденным маркерам
        /// В крайней точке можно находиться не все маркеры!
        /// </summary>
        /// <param name="_base">базовые маркеры</param>
        /// <param name="_mrks">найденные на соотв. снимках маркеры. Если для снимка не найдено точки - значение null</param>
        public bool SetLocalPosition(List<MarkerAA> _base, VD3[][] _mrks, bool _force)
        {
            // Without a shared axis pose each camera is solved on its own.
            if (m_onScannerPos == null)
                return SetIndependentGlobalPosition(_base, _mrks);

            if (_force)
            {
                // Forced mode solves each camera alone first, then derives the shared pose from
                // those results.
                if (!SetIndependentGlobalPosition(_base, _mrks))
                    return false;

                List<double[]> means = new List<double[]>();
                for (int i = 0; i < m_Cameras.Length; i++)                
                    if (m_Cameras[i].Active)
                    {
                        // Removing the camera's own rotation leaves an estimate of the axis pose,
                        // because Position equals the axis pose times ZRotation(angle).
                        Matr M = m_Cameras[i].Position * Matr.ZRotation(-m_angles[i] * Math.PI / 180.0);
                        means.Add(M.ToArray12());
                    }
                // An element-wise median of the 12 values keeps one badly solved camera from
                // pulling the result.
                double[] md = MyMath.GetMedian(means, 0);
                m_onScannerPos = Matr.FromArray12(md);
                // Rebuilds every camera, inactive ones included, from the median pose before
                // refinement.
                SetLocalPositions();
            }

            return SetOnScannerPosition(_base, _mrks);

        }

        public void SetOnScannerMatrix(Matr M)
        {
            m_onScannerPos = M;
        }

        public Matr OnScannerPosition
        {
            get
            {
                return m_onScannerPos;
            }
            set
            {
                m_onScannerPos = value;
                SetLocalPositions();
            }
        }

        private bool SetIndependentGlobalPosition(List<MarkerAA> _base, VD3[][] _mrks)
        {
            int nCams = m_Cameras.Length;
            int nUsed = 0;
            for (int i = 0; i < nCams; i++)
            {
                SingleCamera c = m_Cameras[i];
                // Cameras start inactive. Only those that align become active, and color sampling
                // uses only active ones.
                c.Active = false;
                VD3[] mrk = _mrks[i];
                // At least three markers are needed to fix a pose.
                if (mrk == null || mrk.Length < 3) continue;

                // Вычисляем лучи
                VD3 cen = c.m_position.Displacement;
                List<VD6> rays = new List<VD6>();
                foreach (VD3 p in mrk)
                {
                    VD3 v = p;
                    rays.Add(new VD6(cen, c.m_position.ApplyToVector(ref v)));
                }
                int cnt;
                // The tolerance is 0.05, and at least three matched markers are required for the
                // result to be used.
                Matr R = AlignMarkersToRays.Align(rays, _base, 0.05, 0, out cnt);
                if (cnt < 3 || R == null) continue;
                c.m_position =  c.m_position * R.Inverse();
                c.SavePositionToFile();                
                c.Active = true;
                nUsed++;
            }

            // After independent solving the cameras are in global coordinates, so the scanner
            // transform is reset.
            m_gpos0 = Matr.Identity;

            return nUsed > 0;
          
        }

        /// <summary>
        /// Устанавливает глобальную позицию камер по найденным маркерам
        /// В крайней точке можно находиться не все маркеры!
        /// </summary>
        /// <param name="_base">базовые маркеры</param>
        /// <param name="_mrks">найденные на соотв. снимках маркеры. Если для снимка не найдено точки - значение null</param>
        private bool SetOnScannerPosition(List<MarkerAA> _base, VD3[][] _mrks)
        {
            int nCams = m_Cameras.Length;

            Matr M = Matr.Identity;
            // Five passes are made. Each pass rematches markers using the positions updated by the
            // previous pass, so matches can change. M collects the total correction.
            for (int iters = 0; iters < 5; iters++)
            {
                List<VD3> pts = new List<VD3>();    // Координаты опорных точек в локальных координатах
                List<VD6> rays = new List<VD6>();   // локальные лучи

                for (int i = 0; i < nCams; i++)
                    if (_mrks[i] != null)
                        CollectClosePoints( _base, _mrks[i], pts, rays,m_Cameras[i],m_angles[i]);

                LogWin.Default.LogEx.WriteLine("Global alignment: {0} points found", pts.Count);
                Matr rt = AlignMarkersToRays.AlignPairs(rays, pts, 0.1);
                if (rt == null)
                    return false;

                // The inverse is applied on the left of the axis pose, and every camera is rebuilt
                // from it.
                rt = rt.Inverse();
                M = rt * M;
                Console.WriteLine(M.ToString());                
                ApplyLocalOnScannerMatrix(rt, false, false);
            }

            double[,] rtm = M.ToDouble();
            double ds = 0;
            double ds1 = 0;

            // Sums the squared off-diagonal terms of the rotation part. For small rotations
            // sqrt(ds/3) is close to the rotation angle in radians, and the log converts it to
            // degrees.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    if (i != j)
                        ds += MyMath.sqr(rtm[i, j]);
            }

            // Row 3 holds the translation, and its length is the position change.
            for (int i = 0; i < 3; i++)
                ds1 += MyMath.sqr(rtm[3, i]);

            m_lastangchange = Math.Sqrt(ds / 3);
            m_lastposchange = Math.Sqrt(ds1);

            LogWin.Default.LogEx.WriteLine("Global alignment: AngChange={0} deg, PosChange={1} mcm", m_lastangchange*180/Math.PI, m_lastposchange);
           
            return true;
        }

        /// <summary>
        /// Each marker ray is matched to the nearest base point within 0.1. Base points are stored
        /// in camera-local coordinates, paired with a ray from the local origin through the raw
        /// marker.
        /// </summary>
        private void CollectClosePoints(List<MarkerAA> _base, VD3[] _mrks, List<VD3> pts, List<VD6> rays,SingleCamera cam, double ang)
        {
            VD3 cen = cam.m_position.Displacement;

            foreach (VD3 p1 in _mrks)
            {
                VD3 p = p1;
                p = cam.m_position.ApplyToVector(ref p);
                // Строим луч
                VD6 r = new VD6(cen, p);
                VD3 chk;

                // Ищем ближайшую точку в базе 
                double mind = 0.1;     // Минимальное расстояние до луча

                VD3 pt = new VD3();
                foreach (MarkerAA m in _base)
                {
                    double dist;
                    double d1 = AlignMarkersToRays.DistToRay(m.Point3D, r, mind, out chk, out dist);
                    // A negative result means the point is rejected for this ray.
                    if (d1 < 0) continue;

                    if (dist < mind)
                    {
                        pt = m.Point3D;
                        mind = dist;
                    }
                }

                // A zero vector marks "no match", so a base point lying exactly at the origin is
                // never used.
                if (!pt.IsZero())
                {
                    pts.Add(cam.m_position.ApplyInv(ref pt));
                    rays.Add(new VD6(new VD3(), p1));
                }

            }

        }

        /// <summary>
        /// Задает координаты сканнера, с учетом глобального преобразования
        /// </summary>
        /// <param name="_trans"></param>
        public void SetScanPosition(Matr _trans)
        {
            // Stored inverted so points can be moved into scanner coordinates with one Apply. Null
            // means identity.
            if (_trans != null)
                m_gpos0 = _trans.Inverse();
            else
                m_gpos0 = Matr.Identity;
        }

        public bool GetUV(VD3 pt, out int imgID, out int u, out int v)
        {
            imgID = -1;
            u = v = -1;

            // Переводим точку с учетом сканнера в сканнерные координаты.
            // Так как камеры зафиксированы относительно базового сканнера, то
            // это величина является постоянной
            // Таким образом координаты точки приводятся к локальным точкам камеры
            // В локальных точках камеры находим их координаты (u,v) с учетом поворота камер
            if (m_gpos0 != null)
                pt = m_gpos0.Apply(ref pt);


            int nCams = Cameras.Count();

            // The first active camera that sees the point wins, so camera order decides which
            // image is reported.
            for (int i = 0; i < nCams; i++)
            {
                SingleCamera cam = Cameras[i];
                if (cam.Active)
                    if (cam.SmartGetXY(pt, out u, out v))
                    {
                        imgID = i;
                        return true;
                    }
            }

            return false;
        }


        public void AddColorSum(VD3 pt, ref double dsum, ref double sr, ref double sg, ref double sb)
        {
            if (m_gpos0 != null)
                pt = m_gpos0.Apply(ref pt);

            foreach (SingleCamera cam in m_Cameras)
                if (cam.Active)
                {
                    Color c;
                    // Only cameras that return a positive weight contribute to the sums.
                    double w = cam.GetPoint(pt, out c);
                    if (w > 0)
                    {
                        dsum += w;
                        sr += c.R * w;
                        sg += c.G * w;
                        sb += c.B * w;
                    }
                }
        }

        public void AddColorSum(VD3 pt, ref double dsum, ref double sr, ref double sg, ref double sb, out List<Point3D<int>> imgUV)
        {
            imgUV = new List<Point3D<int>>();


            if (m_gpos0 != null)
                pt = m_gpos0.Apply(ref pt);


            int n = Cameras.Count();

            for (int i = 0; i < n; i++)
            {                
                SingleCamera cam = Cameras[i];
                if (cam.Active)
                {
                    int u, v;
                    Color c;
                    double w = cam.GetPoint(pt, out u, out v, out c);
                    if (w > 0)
                    {
                        // Each entry is (camera index, u, v) for a camera that contributed.
                        imgUV.Add(new Point3D<int>(i, u, v));
                        dsum += w;
                        sr += c.R * w;
                        sg += c.G * w;
                        sb += c.B * w;
                    }
                }
            }
        }
        
       

        /// <summary>
        /// Расчитывает цвет для 3D точки
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="ok"></param>
        /// <returns></returns>
        public Color GetColor(VD3 pt, out bool ok)
        {

            double dsum = 0;
            double sr = 0, sg = 0, sb = 0;

            Color res = Color.Black;


            AddColorSum(pt, ref dsum, ref sr, ref sg, ref sb);

            // With no weights ok is false and the result is black. For weights 1 and 3 with R
            // values 100 and 200, R is (100+600)/4 = 175.
            ok = dsum != 0;
            if (ok)
                res = Color.FromArgb((int)(sr / dsum), (int)(sg / dsum), (int)(sb / dsum));

            return res;
        }

        #region Сохранение/Загрузка
        public void SaveCameraPosition(string fn)
        {
            // Nothing is written when there is no axis pose.
            if (m_onScannerPos == null)
                return;
            FishEyeData fed = new FishEyeData();
            string p, pr;
            this.GetStringParameters(out p, out pr);
            fed.parameters = p;
            fed.position = pr;
            XmlClassHelper.XMLSave(fed, typeof(FishEyeData), fn);
        }

        public void GetStringParameters(out string _parm, out string _pos)
        {

            // Lens parameters come from the first camera only, written space separated with six
            // decimals.
            double[] pams = m_Cameras[0].m_params;

            string p = "";
            foreach (double _p in pams)
            {
                double ppp = (double)_p;
                if (p != "")
                    p += " ";
                p += InvDouble.toString(ppp, "F6");
            }
            _parm = p;
            _pos = m_onScannerPos.ToString();
        }

        #endregion

        public SingleCamera[] Cameras
        {
            get
            {
                return m_Cameras;
            }
        }

        /// <summary>
        /// Углы, на которые повернуты камеры, относительно глобальной оси
        /// </summary>
        public double[] Angles
        {
            get
            {
                return m_angles;
            }
            set
            {
                m_angles = value;
            }
        }


        /// <summary>
        /// Возвращает список: номер камеры, координата u, координата v
        /// </summary>
        /// <param name="_pt"></param>
        /// <returns></returns>
        public List<int[]> GetPixels(VD3 _pt)
        {
            // Переводим точку с учетом сканнера в сканнерные координаты.
            // Так как камеры зафиксированы относительно базового сканнера, то
            // это величина является постоянной
            // Таким образом координаты точки приводятся к локальным точкам камеры
            // В локальных точках камеры находим их координаты (u,v) с учетом поворота камер
            if (m_gpos0 != null)
                _pt = m_gpos0.Apply(ref _pt);
            List<int[]> res = new List<int[]>();

            for (int i = 0; i < m_Cameras.Length; i++)
            {
                int u, v;
                if (m_Cameras[i].GetXY(_pt, out u, out v))
                    res.Add(new int[3] { i, u, v });
            }
            return res;
        }

        public void ApplyLocalOnScannerMatrix(Matr rt, bool qglobal, bool _applyOrient)
        {
            // Local correction is applied on the left, in scanner space, optionally through camera
            // 0's orientation. Global correction multiplies on the right.
            if (m_Cameras.Length != 0 && qglobal == false)
            {
                if (_applyOrient)
                    rt = m_Cameras[0].ApplyOrientation(rt);
                m_onScannerPos = rt * m_onScannerPos;
            }
            else
                m_onScannerPos *= rt;
            Console.WriteLine("Final position: {0}", m_onScannerPos.ToString());
            this.SetLocalPositions();
        }

        /// <summary>
        /// Применяет коррекцию координат
        /// </summary>
        /// <param name="rts">Уточняющие матрицы</param>
        /// <param name="qglobal">Глобальная коррекция координат</param>
        /// <param name="_applyOrient"></param>
        public void ApplyLocalOnScannerMatrix(List<Matr> rts, bool qglobal, bool _applyOrient)
        {
            // Список матриц
            List<Matr> dop = new List<Matr>();

            // Для каждой камеры
            for (int i = 0; i < m_Cameras.Length; i++)
            {
                
                Matr p = null;
                Matr rt = rts[i];

                if (qglobal == false)
                {
                    // Применяем локальную ориентацию ко всем камерам рта
                    if (_applyOrient)
                        rt = m_Cameras[i].ApplyOrientation(rt);                    
                    p = rt * m_onScannerPos;
                }
                else
                    // новый способ переноса - обе матрицы задают положения
                    p = rt;


                // A camera pose is the corrected axis pose rotated by that camera's angle.
                Matr M = p * Matr.ZRotation(m_angles[i] * Math.PI / 180.0);
                m_Cameras[i].m_position = M;
                m_Cameras[i].SavePositionToFile();
                dop.Add(p);

            }

            // Устанавливаем усредненную матрицу сканера

            if (qglobal == false)
                m_onScannerPos = GetAverageMatrix(dop);

        }

        private static Matr GetAverageMatrix(List<Matr> matrs)
        {
            if (matrs == null) return null;
            List<double[]> ms = matrs.ConvertAll(x => x.ToArray12());            
            if (!ms.Any()) return null;

            int n = ms.Count;
            if (n == 0) return null;

            double[] x = MyMath.GetMedian(ms, n / 2);
            LogWin.Default.LogEx.WriteLine(string.Join(" ", x));
            return Matr.FromArray12(x);
        }

        public void SetLocalPositions(bool saveToFile = true)
        {
            for (int i = 0; i < m_Cameras.Length; i++)
            {
                // Angle is in degrees, e.g. 180 turns the camera half way round the axis.
                Matr M = m_onScannerPos * Matr.ZRotation(m_angles[i] * Math.PI / 180.0);
                m_Cameras[i].Position = M;

                // Сохраняем позицию в файле
                if (saveToFile)
                    m_Cameras[i].SavePositionToFile();                
            }
        }

        public void UpdateSingleCamAngle(int ncam, double angl)
        {
            if (ncam < 0 || ncam >= m_Cameras.Length) return;

            SingleCamera cam1 = m_Cameras[ncam];
            // Adds angl to the stored angle rather than replacing it, so repeated calls
            // accumulate. The position file is not rewritten here.
            m_angles[ncam] += angl;
            Matr M1 = Matr.ZRotation(m_angles[ncam] * Math.PI / 180.0);
            Matr M = m_onScannerPos * M1;
            cam1.Position = M;
        }

        public void UpdateSingleCamAngles(double angl)
        {
            for (int i = 0; i < m_Cameras.Length; i++) UpdateSingleCamAngle(i, angl);
        }

    }

}
