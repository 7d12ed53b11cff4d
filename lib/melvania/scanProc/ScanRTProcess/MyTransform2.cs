/*
 * Routes processed scan points from each coil to up to three outputs: a preview picture, a point
 * cloud and a raw per-coil callback. RTProcessScan.SetScanParams runs first. It asks each output
 * for its density, turns that density into a mirror step and allocates the step buffers.
 * _procPoints writes an amplitude and a distance into each work-buffer point. FinishCoil then
 * walks the coil's segments, filters distance runs and bins points by mirror step. It hands one
 * line per segment to the picture and cloud outputs and one block per coil to the save callback.
 * SaveCloud writes cloud points to a file, and SaveCoil groups single points by coil for the same
 * callback type.
 */
using System;
using System.Linq;
using melvania.lib.HWEnv;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.scanProc.ScanRTProcess
{
	internal class SAreas
	{
		/// <summary>
		/// Sums (area[1]-area[0])*(area[3]-area[2]) over the rows, so each row needs at least four
		/// values; a null array gives 0. For example, [[0,10,20,50]] gives 10*30 = 300.
		/// </summary>
		internal static double GetArea(double[][] _areas)
		{
			double ret = 0;
			if (_areas == null)
				return 0;
			foreach(double[] area in _areas)
			{
				ret += (area[1] - area[0]) * (area[3] - area[2]);
			}
			return ret;
		}
	}

	public class SaveCloud : IProcCloudPoint
	{
		// Parameters
		string m_fn;
		norlania.lib.math.io.PTBFileSave m_fs;
		/// <summary>
		/// Target number of points used to thin the cloud.
		/// </summary>
		int m_maxnpt;

		// Runtime
		int m_hsparse;
		double m_vrate;

		public SaveCloud(string _fn, int _MaxNPt) 
		{
			m_fn = _fn;
			m_fs = new norlania.lib.math.io.PTBFileSave(m_fn, 3*8+1);
			m_maxnpt = _MaxNPt;
		}

		public void SetScanParams(double _hdens, double _vdens, double[][] _areas)
		{
			double area = SAreas.GetArea(_areas);
			// rr is how many raw points fall on each kept point. For hdens=10, vdens=10, area=100
			// and m_maxnpt=1000, rr = 10, m_hsparse = round(sqrt 10) = 3 and m_vrate = 10*3/10 =
			// 3, giving (10/3)*3*100 = 1000 points. With an area of zero, rr is 0 and m_hsparse
			// falls back to 1.
			double rr = _hdens * _vdens * area / m_maxnpt;
			m_hsparse = Math.Max(1, MyMath.Round(Math.Sqrt(rr)));
			m_vrate = _vdens * m_hsparse / rr;
		}

		public void GetDesiredDensity(out int _hsparse, out double _vrate)
		{
			_hsparse = m_hsparse;
			_vrate = m_vrate;
		}

		public void Close()
		{
			m_fs.Close();
		}

		/// <summary>
		/// arr holds four ints per step (amplitude, x, y, z), as FinishCoil fills m_xyzcoil. Slots
		/// whose three coordinates are all zero got no 3D point and are skipped.
		/// </summary>
		public void AddLine(int startidx, int[] arr, int npts)
		{
			for (int ii = 0; ii < npts; ii++)
			{
				int i = ii * 4;
				int _m = arr[i];
				int x = arr[i+1], y = arr[i+2], z = arr[i+3];
				if ((x|y|z) == 0)
					continue;
				m_fs.AddPoint(x, y, z, _m);
			}
		}

		public void StartCoil(int _ncoil, int _pan)
		{
		}

		public void EndCoil()
		{
		}
	}

	/// <summary>
	/// Collects points into a flat buffer of LPT ints per point (pan, mirror, amplitude, distance).
	/// The whole buffer goes to the callback, with the first point's time, whenever the coil number
	/// changes and on Close.
	/// </summary>
	public class SaveCoil : IProcCoilPoint
	{
		const int LPT = 4;
		int m_LBuf;
		int m_npts;
		int[] m_pts;
		int m_curcoil;
		long m_tstart;
		int m_ww, m_vstep;

		public SaveCoil(norlania.lib.math.scan.SaveCoilCallback _proc, int _ww, int _vstep) 
		{
			m_LBuf = 65536;
			m_npts = 0;
			m_pts = new int[m_LBuf * LPT];
			// -1 makes the first point count as a coil change; no callback fires then because
			// m_npts is 0.
			m_curcoil = -1;
			m_proc = _proc;
			m_ww = _ww;
			m_vstep = _vstep;
		}

		public void SetScanParams(double _hdens, double _vdens, double[][] _areas)
		{
		}

		public void Close()
		{
			if (m_npts != 0)
				m_proc(m_npts, m_pts, m_tstart, m_ww, m_vstep, m_curcoil);
			m_npts = 0;
		}

		norlania.lib.math.scan.SaveCoilCallback m_proc;
		public void ProcessPoint(int _ncoil, int _pan, int _mirr, int _amp, int _dist, long _time)
		{
			if (_ncoil != m_curcoil)
			{
				// The same array is passed on every flush, and m_npts is reset right after, so
				// only the first m_npts entries are valid for the callback.
				if (m_npts != 0)
					m_proc(m_npts, m_pts, m_tstart, m_ww, m_vstep, m_curcoil);
				m_npts = 0;
				m_curcoil = _ncoil;
			}
			if (m_npts == 0)
				m_tstart = _time;
            if (m_npts >= m_LBuf)
            {
                // The buffer grows by a third, for example from 65536 to 87381 points.
                m_LBuf += m_LBuf / 3;
                Array.Resize<int>(ref m_pts, m_LBuf * LPT);
            }
            int j = m_npts * LPT;
			m_pts[j] = _pan;
			m_pts[j+1] = _mirr;
			m_pts[j+2] = _amp;
			m_pts[j+3] = _dist;
			m_npts++;
		}
	}


	/// <summary>
	/// BPh is the per-kernel scratch array that the fast path of _procPoints fills with one phase
	/// per entry of m_backmap.
	/// </summary>
	public class KernRelData
	{
		internal int[] BPh;
		internal double MaxLFSignal;
		internal double MaxHFSignal;
		internal double MaxXTalk;
		internal double SumHFBase;
		internal long NPts;
	}

	// Main transform
	public class RTProcessScan : 
		ProcessScanWithXT, 
		norlania.lib.math.scan.IC7ProcRecords
		
	{
		/// <summary>
		/// Because this is true, qall always equals qprocpoint.
		/// </summary>
		const bool m_fastproc = true;

		/// <summary>
		/// Marks distances that FilterDist rejects. In fast mode FinishCoil treats a distance of 1
		/// or less as not good.
		/// </summary>
		const int WRONG_DIST = 1;
		
		IProcCloudPoint m_fcloud;
		IProcPicPoints m_fpic;
		norlania.lib.math.scan.SaveCoilCallback m_savecoil;
		int m_CloudHSparse, m_PicHSparse;

		/// <summary>
		/// One amplitude per picture step; m_xyzcoil holds four ints per cloud step and m_rcoil
		/// four ints per saved point.
		/// </summary>
		int[] m_ampcoil;
		int[] m_xyzcoil;
		int[] m_rcoil;
		int m_ampstep;
		int m_xyzstep;

		int m_minamp, m_minmirr;

		public static double PointSpeed;

		public RTProcessScan(int _nkern, IProcCloudPoint _fcloud,
			IProcPicPoints _fpic,
			double _minamp, double _minmirr)
		{
			m_nkern = _nkern;
			m_fcloud = _fcloud;
			m_fpic = _fpic;

			// The amplitude threshold is scaled by 65536 to match amp = Round(maxasig*65536) in
			// _procPoints.
			m_minamp = (int)(_minamp * 65536);
			m_minmirr = (int)(_minmirr * 745654.0444444445);
		}

		bool m_paramsSet;

		/// <summary>
		/// Only the first call has any effect. Each buffer gets one entry per step over
		/// 0..0x0FFFFFFF plus 1000 spare. For example, a step of 1000 gives 268435 + 1000 entries.
		/// </summary>
		public void SetScanParams(double _hdens, double _vdens, double[][] _areas, int[] _marker)
		{
			if (m_paramsSet)
				return;
			m_paramsSet = true;
	
			FSetScanParameters(_hdens, _vdens, _marker);

			double vdens;

			// pic
			if (m_fpic != null) 
			{
				m_fpic.SetScanParams(_hdens, _vdens, _areas);
				m_fpic.GetDesiredDensity(out m_PicHSparse, out vdens);
				m_ampstep = norlania.lib.math.MyMath.IRound(745654.0444444445 / vdens);
				m_ampcoil = new int[0x0FFFFFFF/m_ampstep+1000];
			}
			// cloud
			if (m_fcloud != null) 
			{
				m_fcloud.SetScanParams(_hdens, _vdens, _areas);
				m_fcloud.GetDesiredDensity(out m_CloudHSparse, out vdens);
				m_xyzstep = norlania.lib.math.MyMath.IRound(745654.0444444445 / vdens);
				m_xyzcoil = new int[(0x0FFFFFFF/m_xyzstep+1000) * 4];
			}
			// save
			if (m_savecoil != null) 
				m_rcoil = new int[(0x0FFFFFFF/m_vstep+1000) * 4];
		}

		public void SetSaveCoilCallback(norlania.lib.math.scan.SaveCoilCallback _save)
		{
			m_savecoil = _save;
			// The callback may be set before or after SetScanParams; whichever comes second
			// allocates m_rcoil, once.
			if (m_rcoil == null && m_vstep != 0)	// paramssetted before
				m_rcoil = new int[(0x0FFFFFFF/m_vstep+1000) * 4];
		}

		public bool WantTag(int tag)
		{
			if (!m_started)
				StartData();
			// The tens digit is taken as the pass number, so tag 23 gives pass 2.
			m_curpass = (tag/10) % 10;
			return m_npass == 1 || m_fpic != null || m_savecoil != null;
		}

		public bool SetTag(int tag)
		{
			// Only the units digit matters, and the actions run only when it changes: 3 resets
			// m_xt, and 4 sets up the resolver that the fast path of _procPoints needs.
			tag %= 10;
			if (tag != m_curtag) 
			{
				if (tag == 3)
					m_xt = new double[m_CXnfreq, 6];
				if (tag == 4)
					StartWorkSections();
			}
			m_curtag = tag;
			return tag == 4;
		}

		melvania.CorrLib.MFResolver m_resolve;
		double m_cdistph;
		private void StartWorkSections()
		{
			FStartWorkSections();
			m_resolve = m_conf.GetResolver(m_curpass);
			// Central distance in units of the resolver's LAmb, not below 0.5.
			m_cdistph = Math.Max(m_conf.CentralDistance / m_resolve.LAmb, 0.5); // for speed
		}

		public void StartSegment(long time, int recnum)
		{
		}

		const int refAmp = 2; // 4-byte -> 0-32768 ampls, 5-12  + 1 -> 13 (45 Dz) distancet

		unsafe public void ProcessPoints(int kern, long stime, int recnum, int ncoil, int[] workbuf, 
			int idx, int lpt, 
			IntPtr conv, int lconvpt, int npts, int[] areas)
		{
			int* WC = (int*)conv;
			// Pins workbuf and offsets it to point idx, idx*lpt ints in; conv is read as raw ints.
			fixed (int* m_twa = workbuf)
			{
				_procPoints(kern, stime, ncoil, m_twa + idx * lpt, lpt, refAmp, WC, lconvpt, npts, areas);
			}
		}

		unsafe private void _procPoints(int kern, long stime, int ncoil, 
			int* WA, int lpt, int refAmp, 
			int* WC, int lconvpt, int npts, int[] areas)
		{
			if (!FProcFoints(kern, WC, npts, lconvpt, areas, WA, lpt))
				return;

			// A coil contributes only when its number is a multiple of the output's sparsity.
			bool qstorepic = m_fpic != null && ncoil % m_PicHSparse == 0;
			bool qstorecloud = m_npass == 1 && m_fcloud != null && ncoil % m_CloudHSparse == 0;
			bool qprocpoint = qstorecloud || m_savecoil != null;
			bool qall = qprocpoint && m_fastproc;
			if (!qstorepic && !qprocpoint)
				return;

			// The area cursor carries over between calls so GoodMirror can resume where the
			// previous batch stopped.
			int _curarea = m_areaptr;

			if (!qall) 
			{
				for (int i = 0; i < npts; i++)
				{
					// Slow path: for points inside an area, copies the last frequency's raw pair
					// into the amplitude and distance slots; FinishCoil later turns it into an
					// amplitude.
					if (GoodMirror(areas, WA[1], ref _curarea))
					{
						int idx = m_CXnfreq-1;
						WA[refAmp] = WC[2 * idx];
						WA[refAmp+1] = WC[2 * idx + 1];
					}
					WA += lpt;
					WC += lconvpt;
				}
			}
			else
			{
				int[] backphase = m_kerndat[kern].BPh;
				for (int i = 0; i < npts; i++)
				{ 
					int mirr = WA[1];

					if (GoodMirror(areas, mirr, ref _curarea))
					{
						// calculate
						double maxasig = 0;

						for (int freq = 0; freq < m_CXnfreq; freq++) 
						{
							int bn = m_backmap[freq];
							if (bn >= 0) 
							{
								melvania.CorrLib.AmpDistPT isd = m_crx[freq].QuickCorrect(new melvania.CorrLib.PhasePT(WC[2 * freq] / 65536.0, WC[2 * freq + 1] / 65536.0), 
									m_qcx[freq], 10000.0);
								// The corrected distance becomes a fraction of the wavelength
								// scaled by 2^32. Half a wavelength gives 2147483648 before
								// m_mcorr is subtracted.
								backphase[bn] = MyMath.IRound(isd.Dist * 4294967296.0 / m_wl[freq]) - m_mcorr[freq];
								if (freq == m_CXnfreq - 1)
								{
									maxasig = Math.Min(isd.Amp, 32000);
								}
							}
						}

						// amps
						int amp = MyMath.Round(maxasig * 65536);
						WA[refAmp] = amp;

						// Outside this mirror band the distance slot is not written. Inside it, an
						// amplitude below m_minamp sets the distance to 0.
						if (mirr >= m_minmirr && mirr < (0x0FFFFFFF-m_minmirr))
						{
							bool isless = amp < m_minamp;
							if (isless)
							{
								WA[refAmp+1] = 0;
							}
							else 
							{
								// The synthetic phase is resolved from all back phases, turned
								// into a distance by LAmb and corrected with the last frequency's
								// data.
								double asyntph = m_resolve.GetSyntPhase(backphase, m_cdistph) * m_resolve.LAmb;
								
								melvania.CorrLib.AmpDistPT d2 = new melvania.CorrLib.AmpDistPT(maxasig, asyntph);
								
								d2 = m_crx[m_CXnfreq-1].DistDistCorr(d2);
				
								WA[refAmp+1] = MyMath.IRound(d2.Dist);
							}
						}
					}
					
					WA += lpt;
					WC += lconvpt;
				}
			}

			m_areaptr = _curarea;
		}

		unsafe public void ProcessOther(long time, int tag, int len, int pan, int mirr, IntPtr rec)
		{
		}

		public void ProcessAngle(long time, int pan, int mirror)
		{
		}

		public void Close()
		{
			if (m_fpic != null)
				m_fpic.Close();
			if (m_fcloud != null)
				m_fcloud.Close();
			m_fpic = null;
			m_fcloud = null;
		}

		public void Abort()
		{
			Close();
		}

		public void EndSegment()
		{
		}

		public void PreFinishCoil(norlania.lib.math.scan.C7PointsBuffer _buf, int nkern)
		{
		}

		/// <summary>
		/// Point layout is 0 pan, 1 mirror, 2 amplitude, 3 distance. The coil's outputs are started
		/// with the pan of the first point of the first segment.
		/// </summary>
		public void FinishCoil(norlania.lib.math.scan.C7PointsBuffer _buf)
		{
			lock(m_lockobj2)
			{
			int nC = _buf.NCoil;
			if (_buf.NSegm == 0)
				return;
			bool qstorepic = m_fpic != null && nC % m_PicHSparse == 0;
			bool qstorecloud = m_npass == 1 && m_fcloud != null && nC % m_CloudHSparse == 0;
			bool qprocpoint = qstorecloud || m_savecoil != null;
			bool qall = qprocpoint && m_fastproc;
			int[] buf = _buf.Buf;
			int LPT = _buf.LPT;

			int pperA = 0;
			long tstart = -1;
			int _wx = m_CXnfreq-1;

			for (int i = 0; i < _buf.NSegm; i++)
			{
				var segm = _buf.Segments[i];
				int s1 = segm.NStart, s2 = segm.NEnd;

				if (i == 0)
				{
					int p = buf[s1*LPT];
					if (qstorepic)
						m_fpic.StartCoil(nC, p);
					if (qstorecloud)
						m_fcloud.StartCoil(nC, p);
				}

				int _oldampstpsval = -1;
				int _oldxyzstepval = -1;
				int _firstampidx = -1;
				int _firstxyzidx = -1;
				int _lastampidx = -1;
				int _lastxyzidx = -1;
				int _nvalidxyz = 0;

				if (qprocpoint) 
					FilterDist(buf, s1, s2, LPT); // filter long distch

				for (int j = s1; j < s2; j++)
				{
					int m = j * LPT;
					// A point is good if it has an amplitude, or a distance above WRONG_DIST in
					// fast mode (any nonzero distance otherwise).
					bool good = buf[m+2] != 0 || 
						(qall ? buf[m+3] > WRONG_DIST : buf[m+3] != 0);
					int newampstpsval = -1;
					int newxyzstepval = -1;
					int nval1 = buf[m+1];
					if (qstorepic) 
					{
						// Only the first point in each step bin is used. For example, with a step
						// of 1000, mirrors 5500 and 5900 both fall in bin 5, so the second gets
						// -1.
						int hnval = nval1 / m_ampstep;
						if(hnval == _oldampstpsval)
							hnval = -1;
						else
							_oldampstpsval = hnval;
						newampstpsval = hnval;
					}
					if (qstorecloud) 
					{
						int hnval = nval1 / m_xyzstep;
						if(hnval == _oldxyzstepval)
							hnval = -1;
						else
							_oldxyzstepval = hnval;
						newxyzstepval = hnval;
					}

					if(!qall)
					{
						if (newampstpsval >= 0 && (good || _firstampidx >=0))
						{
							if (_firstampidx < 0 || _firstampidx > newampstpsval)
								_firstampidx = newampstpsval;
							double asig = m_crx[_wx].QuickGetAmp(
								buf[m+2] / 65536.0,
								buf[m+3] / 65536.0,
								m_qcx[_wx]);
							m_ampcoil[newampstpsval-_firstampidx] = MyMath.Round(Math.Min(asig, 32000) * 65536);
							_lastampidx = newampstpsval + 1;
						}
					}
					else 
					{
						if (newampstpsval >= 0) // new step
						{
							// Once the first good picture bin is seen, later bins are stored even
							// if not good. Cloud bins below need each point to be good.
							if (good || _firstampidx >= 0)
							{
								if (_firstampidx < 0 || _firstampidx > newampstpsval)
									_firstampidx = newampstpsval;
								m_ampcoil[newampstpsval-_firstampidx] = buf[m+2];
								_lastampidx = newampstpsval + 1;
							}
						}

						if (newxyzstepval >= 0)
						{
							if (good)
							{
								if (_firstxyzidx < 0 || _firstxyzidx > newxyzstepval)
									_firstxyzidx = newxyzstepval;
								int toffs = (newxyzstepval - _firstxyzidx) * 4;
								m_xyzcoil[toffs] = buf[m+2];
								int dz = buf[m+3];
								if (dz != 0)
								{
									// A 3D point is built from mirror, pan and distance. If the
									// distance is 0, the xyz slots stay zero and SaveCloud skips
									// them.
									VD3 pt = m_defl.GetPointByFS(buf[m+1], buf[m+0], (double)dz);
									m_xyzcoil[toffs+1] = MyMath.IRound(pt.X);
									m_xyzcoil[toffs+2] = MyMath.IRound(pt.Y);
									m_xyzcoil[toffs+3] = MyMath.IRound(pt.Z);
									_nvalidxyz++;
								}
								else
								{
									if (_nvalidxyz == 1)
										dz++; // dirty trick to distinguish between data started and started with ok dist
									_nvalidxyz = 0;
								}
								_lastxyzidx = newxyzstepval + 1;
							}
						}
					}

					if (m_savecoil != null)
					{
						if (good || tstart >= 0) 
						{
							// From the first good point on, every point is copied, and the
							// callback's start time is the segment start plus its offset times
							// m_ww.
							if (tstart < 0)
								tstart = segm.TStart + (j-s1) * m_ww;
							int tq = pperA * 4;
							for (int k=0; k<4; k++)
								m_rcoil[tq+k] = buf[m+k];
							pperA++;
						}
					}
				}
				if (_lastampidx >= 0)
				{
					m_fpic.AddLine(_firstampidx, m_ampcoil, _lastampidx - _firstampidx, m_curpass);
					// Clearing the used range lets the next segment start from zeros, which the
					// outputs treat as empty.
					Array.Clear(m_ampcoil, 0, _lastampidx - _firstampidx);
				}
				if (_lastxyzidx >= 0)
				{
					m_fcloud.AddLine(_firstxyzidx, m_xyzcoil, _lastxyzidx - _firstxyzidx);
					Array.Clear(m_xyzcoil, 0, (_lastxyzidx - _firstxyzidx) * 4);
				}
			}
			if (pperA > 0) 
			{
				// One callback per coil carries the saved points of all its segments.
				m_savecoil(pperA, m_rcoil, tstart, m_ww, m_vstep, nC);
				Array.Clear(m_rcoil, 0, pperA*4);
			}
			if (qstorepic)
				m_fpic.EndCoil();
			if (qstorecloud)
			{
				m_fcloud.EndCoil();
			}
			}
		}

		/// <summary>
		/// A state machine over the distance slot: 0 is inside a run, 1 is empty, and 2 follows a
		/// jump. distless is true when consecutive values differ by at least MAXDIFF. For distances
		/// 100,100,5000000,100,100,100, the jump marks points 1 and 2 WRONG_DIST and CheckSeg marks
		/// 0. The drop at 3 stays in state 2 and is marked. Point 4 is close to 3, so it is marked
		/// and a run starts at 5, which the final CheckSeg marks too.
		/// </summary>
		void FilterDist(int[] B, int C0, int C1, int lpt)
		{
			const int MAXDIFF = 2000000; // Max point distance ... ext search optim

			int nfirst = C0;
			int lastval = 0;
			int state = 1; // 0 - seg // 1 - empty // 2 - empty0

			for (int i = C0; i < C1; i++)
			{
				int val = B[i*lpt+3];
				bool distless = Math.Abs(val - lastval) >= MAXDIFF;

				switch (state)
				{
					case 0: // started
						if (val == 0) 
						{
							CheckSeg(B, nfirst, i, lpt);
							state = 1;
						}
						else if (distless)
						{
							B[(i-1)*lpt+3] = B[i*lpt+3] = WRONG_DIST;
							CheckSeg(B, nfirst, i-1, lpt);
							state = 2;
						}
						break;
					case 2: // empty - but after wrongdist
						if (val == 0) 
						{
							state = 1;
						}
						else 
						{
							if(!distless)
							{
								state = 0;
								nfirst = i+1;
							}
							B[i*lpt+3] = WRONG_DIST;
						}
						break;
					case 1: // empty
						if (val != 0) 
						{
							nfirst = i;
							state = 0;
						}
						break;
				}
				lastval = val;
			}
			if (state == 0)
				CheckSeg(B, nfirst, C1, lpt);
		}

		/// <summary>
		/// Marks the points of runs [st, fin) shorter than MINPTS as WRONG_DIST.
		/// </summary>
		void CheckSeg(int[] B, int st, int fin, int lpt)
		{
			const int MINPTS = 4;
			if (fin - st >= MINPTS)
				return;
			for (int i = st; i < fin; i++)
				B[i*lpt+3] = WRONG_DIST;
		}

		/// <summary>
		/// Each output point holds four ints.
		/// </summary>
		public int GetOutLPT() { return 4; }
	}
}
