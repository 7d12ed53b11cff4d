using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace melvania.processing.mflib.project
{
    ///<summary>Скан с полным описанием</summary>
    public class MFScan
    {
        ///<summary>Имя скана в файловой системе</summary>
        public string ScanName;
		///<summary>Имя ZENDENIX в файловой системе, общий случай</summary>
		public string ZENDENIXName;
		///<summary>Имя файла конфигурации в файловой системе, общий случай</summary>
		public string CfgName;
		///<summary>Заголовок скана</summary>
		public ScanParams Head;
        ///<summary>Параметры ZENDENIX</summary>
        public RayInfoEx Conf;

        /// <summary>
        /// One tail processor per pass, indexed by pass number; null until AddChain builds the
        /// chain, and reset by ClearChain and Abort.
        /// </summary>
        MFSingleProcessPoint[] m_procTail = null;
        MFC3DFileMP m_procFile = null;

        /// <summary>
        /// Static, so the orientation mapping is logged once per process, not once per scan or per
        /// GetMatrix call.
        /// </summary>
        private static bool m_przup = true;

        /// <summary>
        /// Есть ли какое-то знание о наклоне
        /// </summary>
        public bool HaveTilt = false;
        /// <summary>
        /// Вектор наклона
        /// </summary>
        public VD3 Tilt;
        /// <summary>
        /// Значения модели, оптимизированные для коррекции наклона
        /// </summary>
        public double[] RawTilt;
        /// <summary>
        /// Статистические характеристики наклона
        /// </summary>
        public MFTiltStat TiltStat;
        /// <summary>
        /// Set by SetTilt from the tilt statistics and the point density; stays 0 until a
        /// first-pass chain with tilt data has run.
        /// </summary>
        public double TDel;

        /// <summary>
        /// Keyed by frequency; SetXTalk keeps the first array reported for a frequency and ignores
        /// later ones.
        /// </summary>
        public Dictionary<int, double[]> XTalkStat = new Dictionary<int,double[]>();

		/// <summary>
		/// temporary disk storage allocation
		/// </summary>
		public Func<string> _GetTempName;
		/// <summary>
		/// maximum temporary file number.
		/// </summary>
		public int MaxTempFileNumber;
		/// <summary>
		/// Throws if _GetTempName was never assigned, since the default constructor leaves it null.
		/// </summary>
		public string GetTempName()
		{
			return Path.GetFullPath(_GetTempName());
		}
        ///<summary>Конструктор по умолчанию</summary>
        public MFScan() { }
        ///<summary>Конструктор с параметрами</summary>
        ///<param name="scanName">Имя файла со сканом в файловой системе. Должно быть уже полным путем.</param>
        ///<param name="conf">Параметры разложения.</param>
        ///<param name="fname">Имя файла с ZENDENIX в файловой системе</param>
        ///<param name="cfgname">Имя файла с конфигурацией в файловой системе</param>
        ///<param name="genname">Имя генератора промежуточных файлов</param>
        public MFScan(string scanName, RayInfoEx conf, 
            string fname, string cfgname, Func<string> genname)
        {
            _GetTempName = genname;
            ScanName = Path.GetFullPath(scanName);
            Conf = conf;
            // A null ZENDENIX file name leaves ZENDENIXName null instead of making Path.GetFullPath throw.
            if(fname != null)
                ZENDENIXName = Path.GetFullPath(fname);
            CfgName = cfgname;
            FillSyviVio fp = new FillSyviVio(ScanName);
            Head = new ScanParams((ScanParams)fp.ReadHeader());
            // Without UPZ in the header, or with a non-spherical deflector, Conf stays the
            // instance passed in.
            if (!Head.HaveUPZ()) return;
            if (!(Conf.Deflector is SphericalRayDeflector)) return;
            // Conf and its deflector are copied before UPZ/ZPan are changed, so the RayInfoEx
            // given by the caller is not modified.
            Conf = Conf.Copy();
            SphericalRayDeflector defl = ((SphericalRayDeflector)Conf.Deflector).Copy();
            int upz; int zpi;
            SphericalAngle upza = Head.GetUPZ();
            // The header UPZ is negated and rounded to whole units; a rounded value of 0 keeps the
            // deflector's own UPZ, and the same holds for ZPan.
            upz = MyMath.IRound(-upza.Units);
            zpi = MyMath.IRound(Head.GetZPI().Units);
            if (upz != 0)
                defl.UPZ = upz;
            if(zpi != 0)
                defl.ZPan = zpi;
            defl.HaveUPZ = true;
            Conf.Deflector = defl;
        }

        /// <summary>
        /// Доступ к рабочей температуре
        /// </summary>
        public double InternalTemperature
        {
            get
            {
                return Head.GetTReceiver();
            }
        }

        /// <summary>
        /// Информация об отражающих маркерах первого прохода
        /// </summary>
        public List<ReflMarkerInfo> GetReflMarkerInfo()
        {
            // Null until a chain is built; the result always comes from pass 0, even when several
            // passes are chained.
            if (m_procTail == null)
                return null;
            return m_procTail[0].RMarkerInfo;
        }

        /// <summary>
        /// Создание сцены, удовлетворяющей задаче (обзор)
        /// </summary>
        /// <returns>Область просмотра и набор параметров обзора</returns>
        public MFScene MakeScene()
        {
            return MakeScene(new SysaVio.ProjectParameters(), null);
        }
        /// <summary>
        /// Создает сцену просмотра, удовлетворяющую задаче
        /// </summary>
        /// <param name="parms">Параметры просмотра</param>
        /// <param name="scAngles">Область просмотра по сфере</param>
        /// <returns>Экземпляр MFScene с выбранными параметрами</returns>
        public MFScene MakeScene(SysaVio.ProjectParameters parms, SphericalArea[] scAngles)
        {
            SphericalArea[] scanAreas = Head.GetScanAreas();
            // A null scAngles means the whole scan area; otherwise only the part that lies inside
            // both sets is viewed.
            if (scAngles != null)
                scanAreas = SphericalArea.FindIntersection(scanAreas, scAngles);
            return new MFScene(this, scanAreas, parms,
                Head.GetVRes());
        }
        /// <summary>
		/// Создает сцену просмотра, удовлетворяющую задаче
		/// </summary>
		/// <param name="parms">Параметры просмотра</param>
		/// <param name="mask">Маск в пространстве пользовательских координат</param>
		/// <param name="ucs">Пользовательская система координат</param>
		/// <returns>Экземпляр MFScene с выбранными параметрами</returns>
		public MFScene MakeScene(SysaVio.ProjectParameters parms, BitMask mask, ScanRect ucs) {
            SphericalArea[] msa = ScanAreas.MaskToSphericalAngles(mask, ucs);
			return MakeScene(parms, msa);
		}
        /// <summary>
        /// Доступ к начальному углу скана
        /// </summary>
        public int PStart { get { return Head.GetAStart().Units; } }
        /// <summary>
        /// Доступ к конечному углу скана
        /// </summary>
        public int PEnd { get { return Head.GetAEnd().Units; } }
        /// <summary>
        /// Доступ к показателю преломления в рабочих условиях
        /// </summary>
        public double GetDefaultAirRefr() {
			// The refraction index uses the receiver temperature less 5 degrees, at altitude 0.
			return AirRefraction.GetRefractionIndexByAltitude(InternalTemperature - 5, 0, 0.3);
        }
        /// <summary>
        /// Экспресс-обзор, чтобы подобрать подходящие пределы для вертикального построчного обзора
        /// </summary>
        public RSPadCS GetExpressView(SphericalResolution _dx, SphericalAngle support, SphericalAngle top)
        {
            SphericalArea[] scanAreas = Head.GetScanAreas();
            ScanAreas ssla = new ScanAreas(scanAreas);
            ScanRect scRct = ssla.FindCS(_dx, Conf.Deflector);
            // Clips the scan rectangle vertically to the support..top range, in angle units,
            // before the pass is run.
            ScanRect.VertBoundUnits(scRct.ScanRectData, support.Units, top.Units);
            MFCalcEV _proc = new MFCalcEV(Conf);
            _proc.SetParams(0, scRct);
            ProcessOnePass(_proc, 0);
            return _proc.GetRSPad();
        }
        /// <summary>
        /// Updates scan statistics, reports on cross-talks
        /// </summary>
        public List<MarkerStatistics> ProcessMarker(int AngMax, out Dictionary<int, double[]> xtstat)
        {
            xtstat = null;
            List<MarkerStatistics> ret = new List<MarkerStatistics>();
            // With no marker angles the method returns null, not an empty list, and xtstat stays
            // null.
            int[] marks = Conf.Deflector.GetMarkerAngles();
            if (marks == null || marks.Length == 0)
            {
                LogWin.Default.Log.WriteLine("Marker Processing: No markers");
                return null;
            }
            for (int pass = 0; pass < Conf.NPasses(); pass++)
            {
                // Each pass gets a fresh chain, so m_procTail[pass] is the only tail that exists
                // while that pass is handled.
                ClearChain();
                ArrayList heads = new ArrayList();
                AddChain(pass, new MFDummyProcessPoints(AngMax), heads);
                // The marker log must be switched on before the loop runs, and GetMarkerInfo is
                // read only after it finishes.
                m_procTail[pass].SetMarkerLog();
                Array procArr = heads.ToArray();
                DateTime start = DateTime.Now;
                LogWin.Default.Log.WriteLine("{0}:  Start Marker Processing: Pass={1}", start, pass);
                ((IProgress)LogWin.Default).SetText("Processing...");
                MFProcHead.Loop(procArr);
                ((IProgress)LogWin.Default).SetText("Ready");
                LogWin.Default.Log.WriteLine("Marker Processing: done. Time={0}", DateTime.Now - start);
                m_procTail[pass].GetMarkerInfo();
                int[] freqs = Conf.FreqsForPass(pass);
                foreach (int f in freqs)
                    ret.AddRange(m_procTail[pass].GetMarkerLog(f));
            }
            // Returns the live dictionary, not a copy; it keeps growing across later runs on this
            // scan.
            xtstat = XTalkStat;
			ClearChain();
			GC.Collect();
            return ret;
        }
        /// <summary>
        /// Finds back XTalk
        /// </summary>
        public PhasePT FindBackXTalk(int AngMax)
        {
            int fmax = Conf.NFreqs();
            int passmax; int freqlast;
            // Finds the last frequency overall and the pass that carries it.
            Conf.GetFreqAndPass(fmax - 1, out freqlast, out passmax);
            MFDummyProcessPoints dummy = new MFDummyProcessPoints(AngMax, freqlast, passmax);
            ClearChain();
            ArrayList heads = new ArrayList();
            // The chain index is freqlast, which AddChain treats as a pass number.
            AddChain(freqlast, dummy, heads);
            Array procArr = heads.ToArray();
            DateTime start = DateTime.Now;
            LogWin.Default.Log.WriteLine("{0}:  Start BackXTalk Calculation", start);
            ((IProgress)LogWin.Default).SetText("Processing...");
            MFProcHead.Loop(procArr);
            ((IProgress)LogWin.Default).SetText("Ready");
            LogWin.Default.Log.WriteLine("Start BackXTalk Calculation: done. Time={0}", DateTime.Now - start);
            PhasePT bprv = dummy.GetBackXTalk();
            // Converts phase in radians to length: wavelength/(2*pi) per radian, so a phase of pi
            // gives half a wavelength.
            double unitphase = Conf.Corrector(fmax - 1).WaveLength / 2 / Math.PI;
            ClearChain();
            GC.Collect();
            return new PhasePT(bprv.X * unitphase, bprv.Y * unitphase);
        }
        ///<summary>Обработать точки скана. Профиль строб не определен, и это "сырые" точки</summary>
        ///<param name="_proc">Собственно процессор</param>
        ///<param name="np">Номер прохода</param>
        public void ProcessRawPoints(ProcessRawC3DPoint _proc, int np)
        {
            MFProcRawPoint area = new MFProcRawPoint(_proc, np);
            ProcessOnePass(area, np);
        }
        public void ProcessOnePass(MFProcessPoint _proc, int np)
        {
            MFC3DFileMP fp = new MFC3DFileMP(ScanName);
            MFProcHead[] heads = new MFProcHead[] { fp };
            MFC3DFile fm = new MFC3DFile(ScanName);
            // The null check covers only this call; Head is read again two lines later without
            // one.
            if (Head != null)
                fm.SetStartPan(Head.GetAStart().Units, Head.GetAEnd().Units);
            // Builds its own file reader and pass outside m_procTail, so this leaves any chain
            // built with AddChain untouched.
            MFSinglePass sp = new MFSinglePass(Conf, support: true);
            fm.SetProcessor(sp);
            sp.EndPan = Head.GetAEnd().Units;
            sp.NPass = np;
            sp.SetProcessor(_proc);
            fp.AddPass(fm);
            MFProcHead.Loop(heads);
        }

        ///<summary>
        /// Оценка прямого хода и ключа обратного
        /// </summary>
        public VD3 BackCalc(VD3 pt, bool side)
        {
            double cs, sn, az;
            MyMath.ToSphere(pt.X, pt.Y, pt.Z, out cs, out sn, out az);
            // A non-spherical deflector, or a point it cannot reach, gives an all-zero vector.
            if (!(Conf.Deflector is SphericalRayDeflector)) return new VD3();
            SphericalRayDeflector _defl = (SphericalRayDeflector)Conf.Deflector;
            double pc, ps, pan;
            bool ret = _defl.BackCalc(side, sn, az, cs, out pc, out ps, out pan);
            if (!ret) return new VD3();
            return new VD3(pc, ps, pan);
        }
        /// <summary>
        /// Траекторные коэффициенты для прямого хода
        /// </summary>
        /// <param name="pt">Точка - хвост вектора</param>
        /// <returns>Углы для прямого хода, соответствующие точке. 
        /// Возвращает пустой вектор, если точка не достигается</returns>
        public VD3 BackCalc(ref VD3 pt)
        {
            double cs, sn, az;
            MyMath.ToSphere(pt.X, pt.Y, pt.Z, out cs, out sn, out az);
            if (!(Conf.Deflector is SphericalRayDeflector)) return new VD3();
            SphericalRayDeflector _defl = (SphericalRayDeflector)Conf.Deflector;
            double pc, ps, pan;
            double pc1, ps1, pan1;
            bool ret = _defl.BackCalc(true, sn, az, cs, out pc, out ps, out pan);
            bool ret1 = _defl.BackCalc(false, sn, az, cs, out pc1, out ps1, out pan1);
            double sa = Const.NUnitToDeg(PStart);
            double fn = Const.NUnitToDeg(Head.GetFOV().Units);
            // A side is accepted only if its first angle, measured from the scan start, falls
            // within the FOV; the forward side is tried first.
            if (ret && (Const.NUnitToDeg((int)pc) - sa) < fn)
                return new VD3(pc, ps, pan);
            if (ret1 && (Const.NUnitToDeg((int)pc1) - sa) < fn)
                return new VD3(pc1, ps1, pan1);
            return new VD3();
        }
        /// <summary>
        /// Траекторные коэффициенты для прямого/обратного хода
        /// </summary>
        /// <param name="pt">Точка - хвост вектора</param>
        /// <param name="side">На выходе показывает, относится ли точка к прямому ходу (true)
        /// или обратному (false)</param>
        /// <returns>Углы для соответствующего хода, соответствующие точке. Прямому при side=true. 
        /// Возвращает пустой вектор, если точка не достигается</returns>
        public VD3 BackCalc(VD3 pt, out bool side)
        {
            side = true;
            double cs, sn, az;
            MyMath.ToSphere(pt.X, pt.Y, pt.Z, out cs, out sn, out az);
            if (!(Conf.Deflector is SphericalRayDeflector)) return new VD3();
            SphericalRayDeflector _defl = (SphericalRayDeflector)Conf.Deflector;
            double pc, ps, pan;
            bool ret = _defl.BackCalc(true, sn, az, cs, out pc, out ps, out pan);
            double pc1, ps1, pan1;
            bool ret1 = _defl.BackCalc(false, sn, az, cs, out pc1, out ps1, out pan1);
            double sa = Const.NUnitToDeg(PStart);
            double fn = Const.NUnitToDeg(Head.GetFOV().Units);
            // Same order as the ref overload: forward first, then backward; side stays true when
            // neither side fits.
            if (ret && (Const.NUnitToDeg((int)pc) - sa) < fn)
            {
                side = true;
                return new VD3(pc, ps, pan);
            }
            if (ret1 && (Const.NUnitToDeg((int)pc1) - sa) < fn)
            {
                side = false;
                return new VD3(pc1, ps1, pan1);
            }
            return new VD3();
        }

        /// <summary>
        /// Преобразование точки между UCS и SCS
        /// </summary>
        /// <param name="_orient">Маска ориентации, подробнее см. MFScanOrientationMask</param>
        /// <returns>Матрицу 4x4 для всех возможных преобразований</returns>
        public double[,] GetMatrix(int _orient)
        {   // The adjustments to the roll and tilt angles are left to the workbench!
            // Starts from identity; each enabled step multiplies in one more plane rotation.
            double[,] ret = new double[4, 4];
            int k;
            for (k = 0; k < 4; k++)
                ret[k, k] = 1;
            double d; double z;
            // tilt
            if ((_orient & (int)CloudOrientation.UseTilt) != 0 && HaveTilt)
            {
                // d is the horizontal length of the tilt vector; when it is 0 the tilt is vertical
                // and no rotation is applied.
                d = MyMath.pyth(Tilt.X, Tilt.Y);
                if (d != 0)
                {
                    // Rotates the tilt azimuth onto the x axis, tilts in the x-z plane, then
                    // rotates back by the same azimuth.
                    _rt(ret, 0, 1, Tilt.X / d, Tilt.Y / d);
                    _rt(ret, 0, 2, Tilt.Z, -d);
                    _rt(ret, 0, 1, Tilt.X / d, -Tilt.Y / d);
                }
            }
            // roll
            if ((_orient & (int)CloudOrientation.AbsPan) != 0)
            {
                SphericalAngle upz = Head.GetUPZ();
                // Roll is the UPZ angle minus ZPI, with the sign flipped for an inverted pan.
                d = upz.Radians - Head.GetZPI().Radians;
                if (Conf.Deflector.IsPanInverted())
                    d = -d;
                _rt(ret, 0, 1, Math.Cos(d), Math.Sin(d));
            }
            bool xytop = ((_orient & (int)CloudOrientation.YUp) != 0);
            bool zview = ((_orient & (int)CloudOrientation.Alternative) != 0);
            if (xytop || zview)
            {
                if (m_przup) {
                    // Lists the axis mapping that the column swaps below carry out.
                    string output = !xytop ? "(y,-x,z)" : zview ? "(y,z,x)" : "(x,z,-y)";
                    LogWin.Default.Log.WriteLine("Orientation: (x,y,z)->" + output);
                    m_przup = false;
                }
                // Rearranges columns, not rows, so the relabelling is applied after the rotations
                // above.
                for (k = 0; k < 4; k++)
                {
                    if (!xytop)
                    {
                        d = -ret[k, 0];
                        ret[k, 0] = ret[k, 1];
                        ret[k, 1] = d;
                    }
                    else if (!zview)
                    {
                        z = -ret[k, 1];
                        ret[k, 1] = ret[k, 2];
                        ret[k, 2] = z;
                    }
                    else
                    {
                        z = ret[k, 2];
                        ret[k, 2] = ret[k, 0];
                        ret[k, 0] = ret[k, 1];
                        ret[k, 1] = z;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Mixes columns u and v by (p,q); it is a true rotation only when p*p + q*q = 1.
        /// </summary>
        private void _rt(double[,] M, int u, int v, double p, double q)
        {
            for (int i = 0; i < 4; i++)
            {
                // du is held in a local so that M[i,u] is still the old value when M[i,v] is
                // computed.
                double du = M[i, u] * p + M[i, v] * q;
                M[i, v] = M[i, v] * p - M[i, u] * q;
                M[i, u] = du;
            }
        }

        /// <summary>
        /// Обнулить чейн
        /// </summary>
        public void ClearChain()
        {
            m_procTail = null;
            m_procFile = null;
        }
        /// <summary>
        /// Добавляет чейн для обработки
        /// </summary>
        /// <param name="npass">Номер прохода в скане</param>
        /// <param name="area">Сцена просмотра</param>
        /// <param name="heads">Коллекция процессоров для свзания их в петле программы</param>
        public void AddChain(int npass, MFProcessPoint area, ArrayList heads)
        {
            int np = Conf.NPasses();
            if (m_procTail == null)
            {
                // The array is sized by NPasses, and npass must fall below that; one multi-pass
                // file reader serves every pass in the chain.
                m_procTail = new MFSingleProcessPoint[np];
                m_procFile = new MFC3DFileMP(ScanName);
                heads.Add(m_procFile);
            }
            // A second call for the same pass only adds the area to the existing tail, so the file
            // is still read once.
            if (m_procTail[npass] == null)
            {
                MFC3DFile fm = new MFC3DFile(ScanName);
                fm.SetStartPan(Head.GetAStart().Units, Head.GetAEnd().Units);
                MFSinglePass sp = new MFSinglePass(Conf, support: true);
                fm.SetProcessor(sp);
                sp.EndPan = Head.GetAEnd().Units;
                sp.NPass = npass;
                {
                    // Tilt is reported only from pass 0, and only when tilt data is configured;
                    // crosstalk is reported from every pass.
                    if (npass == 0 && Conf.TiltData != null)
                        sp.SetTiltSetter(SetTilt);
                    sp.SetXTSetter(SetXTalk);
                }
                MFSingleProcessPoint spp = new MFSingleProcessPoint(Conf, true);
                sp.SetProcessor(spp);
                spp.AddArea(area);
                m_procTail[npass] = spp;
                m_procFile.AddPass(fm);
            }
            else
                m_procTail[npass].AddArea(area);
        }

        private void SetTilt(double[] tr, int wl)
        {
            double[] info = Head.GetTiltInfo();
            if (info != null)
            {
                LogWin.Default.Log.WriteLine("Information from header: " + string.Join(" ",
                    Array.ConvertAll(info, x => x.ToString("F0"))));

				LogWin.Default.Log.WriteLine("Information from scan: " + string.Join(" ",
					Array.ConvertAll(tr, x => x.ToString("F0"))));
            }

            RaysTiltData rtd=Conf.TiltData;
            if (rtd == null)
                return;
            // Y terms and density take a sign that depends on pan direction, so inverted and
            // normal pans give the same tilt frame.
            int sign = Conf.Deflector.IsPanInverted()?1:-1;
            MFTiltStatPrim mt = new MFTiltStatPrim();
            // tr holds, in order, the C, X, Y values at index 0..2 followed by the second set at
            // 3..5, so it must have at least 6 entries.
            mt.C0 = tr[0]; mt.C1 = tr[3];
            mt.X0 = tr[1]; mt.X1 = tr[4];
            mt.Y0 = tr[2]*sign; mt.Y1 = tr[5]*sign;
            double angx = rtd.AngleX;
            double angy = rtd.AngleY;
            double cx = rtd.CoeffX;
            double cy = rtd.CoeffY;
            // The delay from the tilt data is divided by wl; a wl of 0 makes this an infinity or
            // NaN.
            MFTiltStat ret = new MFTiltStat(mt, cx, cy, angx, angy, rtd.TDel/wl);
            SphericalResolution sr = Head.GetHRes();
            // Density is points per degree horizontally times points per degree vertically, e.g.
            // 10*10 = 100.
            double Dens = sr.PPD * Head.GetVRes().PPD;
            TDel = ret.GetTDel(Dens);
            ret.SetDens(sign*Dens);
            LogWin.Default.LogMaint.WriteLine("SinglePass reports: tilt normal=({0:F6},{1:F6},{2:F6})",
                ret.V.X, ret.V.Y, ret.V.Z);
            // Only the first report sets the tilt fields; TDel is still overwritten on every call.
            if (!HaveTilt)
            {
                HaveTilt = true;
                Tilt = ret.V;
                RawTilt = ret.GetRawTilt();
                TiltStat = ret;
            }
        }
        private void SetXTalk(int fr, double[] stat)
        {
            melvania.lib.HWEnv.HWEnv.WriteLine("SetXTalk: add info for F{0}",fr);
            if (XTalkStat.ContainsKey(fr))
                return;
            XTalkStat.Add(fr, stat);
        }
        public double GetTiltDelayAngle()
        {
            return TDel;
        }
        public void PurgeResults()
        {
            
        }
        public void Abort()
        {
            // Each tail is aborted before its reader, and both fields are cleared so a later
            // AddChain builds a new chain.
            if (m_procTail!=null)
            {
                foreach (MFSingleProcessPoint p in m_procTail)
                    if (p != null)
                        p.Abort();
                m_procTail = null;
            }
            if(m_procFile!=null)
            {
                m_procFile.Abort();
                m_procFile = null;
            }
        }
    }
}
