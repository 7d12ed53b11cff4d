using System;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using norlania.lib.math;

namespace melvania.processing.mflib.readc3d
{
	/// <summary>
	/// Decodes the sections of one pass of a scan for the point processor of that pass. Tags are
	/// format*100 + pass*10 + kind: format 12 (C5 stream, MFC5SectReader) or 13 (amplitude and
	/// distance, MFAmpDistSectRead); kind 4 is a work section, 3 and 5 are crosstalk sections.
	/// C5 points carry one phasor per frequency and raw encoder angles: the phasors are corrected
	/// for crosstalk, converted to phase (2^32 per wavelength) and the angles are taken through
	/// the deflector (ToAngRI). Amplitude/distance points carry amplitude (16.16), distance (µm)
	/// and ray angles and go on unchanged. Tilt readings of the C5 stream are fitted per channel
	/// as C + X cos(pan) + Y sin(pan) and reported on close.
	/// </summary>
	public class MFSinglePass : MFProcSection
	{
		const int MIRROR = 1, PAN = 0;

		RayInfoEx m_conf;
		bool m_support;
		MFProcessPoint m_proc;
		MFSetTiltResult m_settilt;
		MFSetXTalkStat m_setxt;

		/// <summary>
		/// Pan angle past which the pass ends (0: not set).
		/// </summary>
		public int EndPan;
		public int NPass;

		bool m_started;
		int[] m_fidx;
		CorrectorVD[] m_crx;
		AmpDistPT[] m_pt;
		MFPtsLine m_buf = new MFPtsLine(0, 4, 0, 1, MFPtsLineType.AmpDist);
		int[] m_angle = new int[2];

		SQMatr[] m_tilt;
		int m_ntilt, m_tiltwl;

		/// <summary>
		/// Sums of the crosstalk sections per frequency of the pass: count, X, Y, X², Y², base.
		/// </summary>
		double[,] m_xt;

		/// <param name="_conf">Configuration of the scan</param>
		/// <param name="support">Kept as given by the callers</param>
		public MFSinglePass(RayInfoEx _conf, bool support)
		{
			m_conf = _conf;
			m_support = support;
		}

		public void SetProcessor(MFProcessPoint _proc)
		{
			m_proc = _proc;
		}

		public void SetTiltSetter(MFSetTiltResult _set)
		{
			m_settilt = _set;
		}

		public void SetXTSetter(MFSetXTalkStat _set)
		{
			m_setxt = _set;
		}

		void StartPass()
		{
			m_started = true;
			m_fidx = m_conf.FreqsForPass(NPass);
			int nf = m_fidx.Length;
			m_crx = new CorrectorVD[nf];
			m_pt = new AmpDistPT[nf];
			for (int k = 0; k < nf; k++)
				m_crx[k] = new CorrectorVD(m_conf.Corrector(m_fidx[k]));
			m_xt = new double[nf, 6];
			m_proc.SetNPass(NPass);
		}

		public override void ProcessSection(int tag, int len, MFC3DFile src, out bool WorkSect, ref int lastPan)
		{
			WorkSect = false;
			int kind = tag % 10;
			if (kind != SectionTypes.R_Work && kind != SectionTypes.R_Calib && kind != SectionTypes.R_CalibEx)
				return;
			if (tag / 10 % 10 != NPass || m_proc == null)
				return;
			if (!m_started)
				StartPass();
			int fmt = tag / 100;
			IC3DSectReader rd;
			if (fmt == SectionTypes.SECT_FORMAT_AMPDIST)
				rd = new MFAmpDistSectRead(src, len, m_buf);
			else if (fmt == SectionTypes.SECT_FORMAT_C5)
				rd = new MFC5SectReader(src, len, m_buf);
			else
				return;
			double dabs, dcf;
			if (m_conf.GetDelayInfo(out dabs, out dcf))
				rd.SetDelay(dabs, dcf);
			int dpan = 0;
			if (fmt == SectionTypes.SECT_FORMAT_C5)
			{
				int af;
				m_conf.Deflector.ToAngRI(0, 0, out af, out dpan);
			}
			int lp = lastPan;
			C3DSectHeader hdr = rd.ReadInfo(dpan, ref lp);
			if (kind != SectionTypes.R_Work)
			{
				AddXTalk(rd.ReadAllPoints(null));
				rd.Close();
				return;
			}
			lastPan = lp;
			WorkSect = true;
			if (EndPan != 0 && hdr.PanStart - EndPan > 0)
			{
				rd.Close();
				EndProcess();
				return;
			}
			m_angle[0] = 0;
			m_angle[1] = hdr.PanStart;
			if (m_proc.NextAngle(m_angle) == null)
			{
				rd.Close();
				EndProcess();
				return;
			}
			if (!m_proc.WantSect(hdr))
			{
				rd.Close();
				return;
			}
			MFPtsLine line = rd.ReadAllPoints(AddTilt, OnTemp);
			if (line.Type == MFPtsLineType.AmpDist)
				ProcessAmpDist(line);
			else
				ProcessConv(line);
			rd.Close();
			if (m_proc.IsComplete)
				EndProcess();
		}

		/// <summary>
		/// Points {pan, mirror, amp, dist} of an amplitude/distance section.
		/// </summary>
		void ProcessAmpDist(MFPtsLine line)
		{
			int[] p = line.Points;
			int lpt = line.LPt;
			int last = 0, ldelta = 0;
			for (int i = 0; i < line.NPts && !m_proc.IsComplete; i++)
			{
				int b = i * lpt;
				int mirr = p[b + 1];
				bool qjmp = IsJump(i, mirr, ref last, ref ldelta);
				m_pt[0] = new AmpDistPT(p[b + 2] / 65536.0, p[b + 3]);
				bool want;
				m_proc.Process(MFPtsLineType.AmpDist, m_pt, mirr, p[b], qjmp, p, -1, out want, m_crx);
			}
		}

		/// <summary>
		/// Points {pan, mirror, then cos, sin, base, 0 per frequency} of a C5 section.
		/// </summary>
		void ProcessConv(MFPtsLine line)
		{
			int[] p = line.Points;
			int lpt = line.LPt;
			int nf = m_fidx.Length;
			IRayDeflector defl = m_conf.Deflector;
			int last = 0, ldelta = 0;
			for (int i = 0; i < line.NPts && !m_proc.IsComplete; i++)
			{
				int b = i * lpt;
				for (int k = 0; k < nf; k++)
				{
					PhasePT ph = new PhasePT(p[b + 2 + 4 * k] / 65536.0, p[b + 3 + 4 * k] / 65536.0);
					ph = m_crx[k].Correct(ph, CorrectionOperation.XTalk | CorrectionOperation.OptXTalk);
					AmpDistPT ad = m_crx[k].Convert(ph);
					ad = m_crx[k].CorrectAD(ad, CorrectionOperation.LTemp | CorrectionOperation.LTempReceiver
						| CorrectionOperation.LTempBoard | CorrectionOperation.ZPhase);
					ad.Dist *= Const.POW32 / m_crx[k].Data.WaveLength;
					m_pt[k] = ad;
				}
				int ax, ay;
				defl.ToAngRI(p[b + MIRROR], p[b + PAN], out ax, out ay);
				bool qjmp = IsJump(i, ax, ref last, ref ldelta);
				bool want;
				m_proc.Process(MFPtsLineType.Conv, m_pt, ax, ay, qjmp, p, b + 2 + 4 * (nf - 1), out want, m_crx);
			}
		}

		/// <summary>
		/// A point breaks the sweep when it starts a section, when the mirror turns back or when
		/// its step is more than 8 times the previous one.
		/// </summary>
		static bool IsJump(int i, int mirr, ref int last, ref int ldelta)
		{
			int d = Const.ExpandAngleSign(mirr - last);
			bool jmp = i == 0 || (ldelta != 0 && ((d ^ ldelta) < 0 || MyMath.IAbs(d) > 8 * MyMath.IAbs(ldelta)));
			ldelta = jmp ? 0 : d;
			last = mirr;
			return jmp;
		}

		void AddXTalk(MFPtsLine line)
		{
			if (line.Type != MFPtsLineType.Conv)
				return;
			int[] p = line.Points;
			for (int i = 0; i < line.NPts; i++)
				for (int k = 0; k < m_fidx.Length; k++)
				{
					int b = i * line.LPt + 2 + 4 * k;
					double x = p[b] / 65536.0, y = p[b + 1] / 65536.0;
					m_xt[k, 0]++;
					m_xt[k, 1] += x;
					m_xt[k, 2] += y;
					m_xt[k, 3] += x * x;
					m_xt[k, 4] += y * y;
					m_xt[k, 5] += p[b + 2] / 65536.0;
				}
			for (int k = 0; k < m_fidx.Length; k++)
				if (m_xt[k, 0] != 0)
					m_crx[k].XTalk = new PhasePT(m_xt[k, 1] / m_xt[k, 0], m_xt[k, 2] / m_xt[k, 0]);
		}

		void AddTilt(int pan, int tx, int ty, int wl, int temp)
		{
			if (m_settilt == null)
				return;
			if (m_tilt == null)
				m_tilt = new SQMatr[] { new SQMatr(3), new SQMatr(3) };
			double c = MyMath.CosFromUnits(pan), s = MyMath.SinFromUnits(pan);
			m_tilt[0].AddLine(new double[] { 1, c, s, tx }, 1);
			m_tilt[1].AddLine(new double[] { 1, c, s, ty }, 1);
			m_ntilt++;
			m_tiltwl = wl;
		}

		/// <summary>
		/// Oven temperatures of the stream: 0 is taken as the laser, 1 as the receiver.
		/// </summary>
		void OnTemp(int npt, int sensor, double t)
		{
			foreach (CorrectorVD c in m_crx)
			{
				if (sensor == 0)
					c.m_TempLaser = t;
				else
					c.m_TempReceiver = t;
			}
		}

		public override void DoClose()
		{
			if (m_proc != null)
				m_proc.EndProcess();
			if (m_setxt != null && m_xt != null)
				for (int k = 0; k < m_fidx.Length; k++)
				{
					double n = m_xt[k, 0];
					if (n == 0)
						continue;
					double mx = m_xt[k, 1] / n, my = m_xt[k, 2] / n;
					double disp = Math.Sqrt(Math.Max(0, m_xt[k, 3] / n - mx * mx + m_xt[k, 4] / n - my * my));
					m_setxt(m_fidx[k], new double[] { n, mx, my, disp, m_xt[k, 5] / n });
				}
			if (m_settilt != null && m_ntilt > 0)
			{
				double[] r0 = new double[4], r1 = new double[4];
				if (m_tilt[0].GetBest(r0) && m_tilt[1].GetBest(r1))
					m_settilt(new double[] { r0[0], r0[1], r0[2], r1[0], r1[1], r1[2] }, m_tiltwl);
			}
		}

		public override void Abort()
		{
			if (m_proc != null)
				m_proc.Abort();
			m_proc = null;
		}
	}
}
