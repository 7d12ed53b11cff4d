/*
 * Turns a word stream of headed records into per-coil point buffers. ProcBuffer passes each block
 * to ProcWords, which runs ProcRestBuf on m_nkern workers, the caller plus asynchronous delegates.
 * The workers share all state under lock_obj and advance the shared read pointer m_curBuffer.
 * ProcRec keeps time/angle samples of mirror and pan records in m_RMirr and m_RPan. For conversion
 * records it checks the scan area, detects coil changes and calls ProcessConv. ProcessConv
 * interpolates angles into the current C7PointsBuffer and releases the lock while the points are
 * unpacked and handed to m_proc. Finished coils pass through a queue to PreFinishCoil and
 * FinishCoil, then return to a free stack. SetAngleInfo creates the buffers only if Proc is
 * already set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace norlania.lib.math.scan {
	/// <summary>
	/// Process record from indivisual buffers.
	/// </summary>
	public partial class C7ProcBuffersV2 : IC7ProcBuffers {
		/// <summary>
		/// Holds at most 4096 carried-over words of a record cut at a block end.
		/// </summary>
		const int LRESTBUF = 65536 / 16;
		const int SuppLim = 29826161;
		const int LPT = 10;
		const int MaxNptInBuf = 64;
		const int NBufs = 5;
		const int LOCBUFLEN = 65536;
		const int m_RWaitTime = 10;
		/// <summary>
		/// Angles use 2^28 units per full turn, so DegScale converts degrees and SecScale converts
		/// arcseconds.
		/// </summary>
		const double DegScale = (1 << 28) / 360d;
		const double SecScale = (1 << 28) / 1296000d;
		const int OneDegree = (1 << 28) / 360;

		public IC7ProcRecords Proc {
			get { return m_proc; }
			set { m_proc = value; }
		}

		IC7ProcRecords m_proc = null;
		FUnpackRecord m_unpack;
		int m_nkern;
		Action<IntPtr, int> m_save;

		int m_ctype;
		int m_ww;
		int m_npan;
		int m_nmirr;
		int m_ax;
		int m_delay;
		int m_vspeed;
		int m_hspeed;
		double m_absdel;
		double m_cfdel;
		int m_tag;
		bool m_falsepan;
		bool m_zeropan;
		bool m_falsemirror;
		ScanStatusData m_scanStat = new ScanStatusData();
		int m_NCoil = -1;

		RAreasPtr m_areas;
		int[] m_mrkdat;
		/// <summary>
		/// Default area boundaries used when areas are not wanted. GoodMirror accepts the intervals
		/// that start at even indices, so mirror angles within SuppLim of zero on either side pass.
		/// </summary>
		int[] m_bufArea = {
								0, SuppLim,
								Const.ANGULAR_MASK + 1 - SuppLim, Const.ANGULAR_MASK + 1,
								Const.ANGULAR_MASK + 1
							};

		public void SetSave(Action<IntPtr, int> _save) { m_save = _save; }
		/// <summary>
		/// A nonzero _ctype selects the record unpacker. If the buffers already exist, they and the
		/// mirror step are updated to the new ww.
		/// </summary>
		public void SetStreamInfo(int _ctype, int _ww, int _npan, int _nmirr) {
			m_ctype = _ctype;
			m_ww = _ww;
			m_npan = _npan;
			m_nmirr = _nmirr;
			if (_ctype != 0) {
				int ncbus, skip;
				bool mfp;
				m_unpack = MFUnpackC5Record.GetProcessor(MFUnpackC5Mode.SHORT_PHP, m_ctype, 15, m_ww, LPT, m_nkern, out ncbus, out skip, out mfp);
			}
			if (m_proc != null) { m_proc.SetStreamInfo(_ctype, _ww, _npan, _nmirr); }
			if (m_bufA != null) {
				m_bufA.SetWLen(m_ww, m_vspeed);
				// The long cast keeps MaxMirrStep*vspeed from overflowing int.
				m_mirrstep = (int)(MaxMirrStep * (long)m_vspeed / m_ww);
				foreach (C7PointsBuffer b in m_freeBuffers) {
					b.SetWLen(m_ww, m_vspeed);
				}
				foreach (C7PointsBuffer b in m_queBuffers) {
					b.SetWLen(m_ww, m_vspeed);
				}
			}
		}
		/// <summary>
		/// Prepare all variables are neccessary for processing angles information.
		/// </summary>
		/// <param name="_ax">Mirror axe offset in angular seconds</param>
		/// <param name="_hdens">Horizontal density in 1/degree</param>
		/// <param name="_vdens">Vertical density in 1/degree</param>
		/// <param name="_areas">Angle ranges in the form [start0, stop0], [start1, stop1]... in radians</param>
		/// <param name="_marker">Restricted range to avoid bad points in angular seconds</param>
		/// <param name="_pancheck">Options to check panoramic and mirror angles</param>
		public void SetAngleInfo(double _ax, double _hdens, double _vdens, double[][] _areas, int[] _marker, PanCheckOptions _pancheck) {
			// Converts arcseconds to 2^28 units and shifts left by 4, matching the 2^32 scale in
			// GetMirrorFromRec, which adds m_ax before its right shift by 4.
			m_ax = (int)(_ax * SecScale) << 4;
			m_delay = MyMath.Round(m_absdel + m_cfdel * m_ww);

			// Angle units per point. For example, _vdens=10 gives 745654/10, about 74565.
			m_vspeed = (int)(DegScale / _vdens);

			if (m_ww != 0) { m_mirrstep = (int)(MaxMirrStep * (long)m_vspeed / m_ww); }

			PanCheckOptions popt = _pancheck & PanCheckOptions.PanMask;
			m_falsemirror = (_pancheck & PanCheckOptions.FalseMirror) != 0;
			if (m_falsemirror) {
				///mirror axe is 360 degree
				m_nmirr = MyMath.IRound(_vdens * 360);
			}
			m_falsepan = (popt == PanCheckOptions.FalsePan);
			if (popt == PanCheckOptions.ZeroPan) {
				m_falsepan = m_zeropan = true;
				m_hspeed = 0;
			} else {
				m_zeropan = false;
				// Pan advance per point. For example, _hdens=10 and _vdens=10 give 745654/36000,
				// rounded to 21.
				m_hspeed = MyMath.IRound(DegScale / (_hdens * _vdens * 360));
			}
			m_areas = new RAreasPtr(_areas, popt == PanCheckOptions.CheckPan, !m_falsemirror);
			if (_marker != null) {
				// The marker becomes a start and a width modulo the full turn, so GoodMirror can
				// test it with one masked subtraction.
				int m0 = (int)(_marker[0] * SecScale) & Const.ANGULAR_MASK;
				int m1 = ((int)(_marker[1] * SecScale) - m0) & Const.ANGULAR_MASK;
				m_mrkdat = new[] { m0, m1 };
			}
			m_lastPan = m_areas.GetStartPan();

			if (m_proc != null) {
				m_proc.SetScanParams(_hdens, _vdens, _areas, _marker);

				int lpt = m_proc.GetOutLPT();
				// One active buffer plus NBufs-1 spare ones, five in total, which limits how many
				// coils can wait for FinishCoil.
				m_bufA = new C7PointsBuffer(m_ww, m_vspeed, lpt);
				m_bufA.NCoil = Math.Max(m_NCoil, 0);
				m_queBuffers = new Queue<C7PointsBuffer>();
				m_freeBuffers = new Stack<C7PointsBuffer>();
				for (int i = 1; i < NBufs; i++) { m_freeBuffers.Push(new C7PointsBuffer(m_ww, m_vspeed, lpt)); }
			}
		}

		public void SetDelay(double _absdel, double _cfdel) {
			m_absdel = _absdel;
			m_cfdel = _cfdel;
			// The delay in time units is _absdel plus _cfdel per ww, rounded.
			m_delay = MyMath.Round(m_absdel + m_cfdel * m_ww);
		}

		object lock_obj = new object();

		public void SetScanStatistics(ScanStatusData _stat) {
			m_scanStat = _stat;
			if (m_proc != null) { m_proc.SetScanStatusData(_stat); }
		}

		IAsyncResult[] m_waitbuf;
		bool m_procBufferFinished;
		int[][] m_OutputBuf;
		int[] m_RestBuffer;
		int m_PtrRestBuffer;
		/// <summary>
		/// m_RPan and m_RMirr hold (time, angle) pairs, so their pointers always move by 2.
		/// </summary>
		int[] m_RPan = new int[LOCBUFLEN];
		int m_lastPan;          ///Last angle, recorded in stream
		int m_tlastRec;
		int m_RecNum;
		int[] m_RMirr = new int[LOCBUFLEN];
		int[] m_RConv = new int[MaxNptInBuf];
		int[] m_RExtra = new int[LOCBUFLEN];
		int MaxMirrStep = 16384;
		IntPtr m_curBuffer, m_curEBuffer;
		int m_lastCoilPan, m_lastCoilMirr;
		Stack<C7PointsBuffer> m_freeBuffers;
		Queue<C7PointsBuffer> m_queBuffers;
		C7PointsBuffer m_bufA = null;
		long m_curTime;
		int m_MirrPtr = 0;
		int m_PanPtr = 0;
		int m_mirrstep = 0;
		int m_TotalNPts;
		int m_TotalWaitTime;
		bool m_wantAreas;
		bool m_wantProcRecords;

		/// <summary>
		/// Even slots log coil numbers as they are queued and odd slots as they are finished, until
		/// the array is full.
		/// </summary>
		int[] qqid = new int[100];
		int qqp1 = 0;
		int qqp2 = 1;

		int ccerr;

		public C7ProcBuffersV2(int nkern) {
			m_RestBuffer = new int[LRESTBUF];
			m_PtrRestBuffer = 0;
			m_waitbuf = new IAsyncResult[nkern];
			m_OutputBuf = new int[nkern][];
			m_nkern = nkern;
			// Each worker unpacks into its own output array, so unpacking can run outside the
			// lock.
			for (int i = 0; i < nkern; i++) { m_OutputBuf[i] = new int[MaxNptInBuf * LPT]; }
			m_curareaptr = 0;
			m_tlastRec = -1;
			m_lastCoilMirr = m_lastCoilPan = int.MinValue;
		}


		public void SetNewPanAngle(double pan) {
			m_lastPan = MyMath.Round(pan * DegScale);
		}
		public int GetCurPan() { return m_lastPan; }

		public void Close() {
			HWEnv.WriteLine("NPts={0}, WaitTime={1} ms", m_TotalNPts, m_TotalWaitTime);
			if (m_bufA != null) { EndSect(); }
			if (m_proc != null) { m_proc.Close(); }
			m_proc = null;
		}

		public void Abort() {
			if (m_proc != null) { m_proc.Abort(); }
			m_proc = null;
		}

		/// <summary>
		/// Feeds a block of raw records; len is in bytes. A record cut at the end of the block is
		/// kept in m_RestBuffer and completed with the first words of the next block.
		/// </summary>
		public unsafe bool ProcBuffer(long pos, IntPtr buf, int len) {
			// len is in bytes. Trailing bytes that do not form a whole word are ignored.
			int nw = len / 4;
			int start = 0;
			if (m_PtrRestBuffer > 0) {
				int rest = m_PtrRestBuffer;
				int take = Math.Min(nw, LRESTBUF - rest);
				int[] joined = new int[rest + take];
				Array.Copy(m_RestBuffer, joined, rest);
				System.Runtime.InteropServices.Marshal.Copy(buf, joined, rest, take);
				m_PtrRestBuffer = 0;
				fixed (int* pj = joined) {
					int done = ProcWords((IntPtr)pj, joined.Length);
					// If the new block fit entirely into the joined array, or the carried words
					// were not consumed, the unconsumed tail is carried again. Otherwise
					// processing resumes in buf. Example: rest=3 and done=10 resume 7 words into
					// buf.
					if (take == nw || done < rest) {
						KeepRest(pj + done, joined.Length - done);
						return true;
					}
					start = done - rest;
				}
			}
			int* pbuf = (int*)buf;
			int used = start + ProcWords((IntPtr)(pbuf + start), nw - start);
			KeepRest(pbuf + used, nw - used);
			return true;
		}

		unsafe void KeepRest(int* p, int n) {
			// A tail longer than LRESTBUF is dropped, and nothing is carried.
			if (n > LRESTBUF) { return; }
			for (int i = 0; i < n; i++) { m_RestBuffer[i] = p[i]; }
			m_PtrRestBuffer = n;
		}

		/// <summary>
		/// Runs the workers over nw words at buf and returns how many words they consumed.
		/// </summary>
		int ProcWords(IntPtr buf, int nw) {
			lock (lock_obj) {
				m_curBuffer = buf;
				m_curEBuffer = new IntPtr(buf.ToInt64() + nw * 4L);
				// An empty window is marked finished at once, so the workers return immediately.
				m_procBufferFinished = nw == 0;
			}
			Action<int> work = ProcRestBuf;
			// Workers 1 to n-1 run asynchronously and worker 0 runs on the calling thread. The
			// count of words consumed comes from how far the shared m_curBuffer advanced.
			for (int i = 1; i < m_nkern; i++) { m_waitbuf[i] = work.BeginInvoke(i, null, null); }
			ProcRestBuf(0);
			for (int i = 1; i < m_nkern; i++) { work.EndInvoke(m_waitbuf[i]); }
			return (int)((m_curBuffer.ToInt64() - buf.ToInt64()) / 4);
		}

		/// <summary>
		/// Each worker holds lock_obj throughout its loop. Other workers only get in where the lock
		/// is released in RWait, CheckFinishProcCoil, PreFinishBuf and ProcessConv.
		/// </summary>
		void ProcRestBuf(int _id) {
			lock (lock_obj) {
				try {
					while (!m_procBufferFinished) {
						CheckFinishProcCoil();
						// While EndCoil waits for a free buffer, the other workers only yield.
						if (m_rlock) {
							RWait(m_RWaitTime);
						} else {
							int rlen = (int)((m_curEBuffer.ToInt64() - m_curBuffer.ToInt64()) / 4);
							int s;
							ProcRec(_id, true, m_curBuffer, rlen, out s);
						}
					}
					CheckFinishProcCoil();
				} catch (Exception e) {
					// The exception is logged and the worker stops, while the remaining workers
					// continue.
					HWEnv.WriteLine("Exception {0}", e);
				}
			}		
		}

		/// <summary>
		/// Only the head of the queue is finished, so coils complete in queue order. Decrementing
		/// past NWCoilReadyToProcess before the lock is released keeps any other worker from
		/// finishing the same coil.
		/// </summary>
		void CheckFinishProcCoil() {
			if (m_proc == null) { return; }
			if (m_queBuffers.Count == 0) { return; }
			C7PointsBuffer buf = m_queBuffers.Peek();
			if (buf.NWriters == C7PointsBuffer.NWCoilReadyToProcess) {
				buf.NWriters--;
				if (qqp2 < qqid.Length) { qqid[qqp2] = buf.NCoil; qqp2 += 2; }
				Monitor.Exit(lock_obj);
				try {
					if (m_falsepan) { FillFalsePan(buf.Buf, buf.Count, buf.LPT, m_zeropan ? 0 : m_hspeed); }
					m_proc.FinishCoil(buf);
				} finally {
					Monitor.Enter(lock_obj);
				}		
				m_freeBuffers.Push(m_queBuffers.Dequeue());
			}
		}

		/// <summary>
		/// Gives each point with a nonzero mirror field (offset 1) a pan (offset 0) that starts at
		/// m_lastPan and grows by dpan per point.
		/// </summary>
		void FillFalsePan(int[] buf, int npt, int lpt, int dpan) {
			for (int i = 0; i < npt; i++) {
				if (buf[i * lpt + 1] != 0) {
					buf[i * lpt] = m_lastPan;
					m_lastPan = m_lastPan + dpan;
				}
			}
		}

		/// <summary>
		/// The doubling to uint makes the comparison work on 31-bit times modulo 2^31. With cf=8,
		/// the only value used here, it is true when tm0 lies more than 262144 time units before or
		/// after tm1.
		/// </summary>
		bool WasLongTime(int tm0, int tm1, uint cf) {
			uint ddelay = (uint)(tm1 + 262144L - tm0) * 2u;
			return (ddelay > 131072u * cf);
		}

		/// <summary>
		/// Extrapolates from the sample angle by speed per ww time units. Example: ww=10, speed=100
		/// and 25 units elapsed give 50*100/20=250.
		/// </summary>
		int CalcMirror(int mirr, int tmirr, int speed, int time) {
			int dmirr = (int)((long)((time - tmirr) * 2) * speed / (2 * m_ww));
			return Const.ANGULAR_MASK & (mirr + dmirr);
		}

		/// <summary>
		/// Extends a 31-bit record time to 64 bits near m_curTime. The 0x100000 slack lets slightly
		/// earlier times step back instead of wrapping forward. Example: m_curTime=5000 and
		/// time=4990 give 4990.
		/// </summary>
		long CalcTime(int time) {
			time += 0x100000;
			return m_curTime + ((time - (int)m_curTime) & 0x7FFFFFFF) - 0x100000;
		}

		/// <summary>
		/// The low 24 bits count m_nmirr steps per turn. They are scaled to 2^32 per turn, offset
		/// by m_ax, wrapped as uint and shifted to 2^28 units.
		/// </summary>
		int GetMirrorFromRec(int val) {
			return (int)((uint)(((long)(val & 0xFFFFFF) << 32) / m_nmirr + m_ax) >> 4);
		}

		/// <summary>
		/// Removes whole turns so the pan continues from m_lastPan. Example: m_lastPan=2^28+100 and
		/// i=200 give 2^28+200.
		/// </summary>
		int GetPanFromRec(int val) {
			int i = (int)(((long)(val & 0xFFFFFF) << 32) / m_npan) >> 4;
			return i - ((i - m_lastPan + 0x100000) & -0x10000000);
		}

		/// <summary>
		/// Sign-extends a 31-bit time difference.
		/// </summary>
		int GetTimeDiff(int dt) {
			return (dt << 1) >> 1;
		}

		/// <summary>
		/// Releases the lock and yields. msec is only added to the wait statistics, never slept.
		/// </summary>
		void RWait(int msec) {
			Monitor.Exit(lock_obj);
			Thread.Sleep(0);
			Monitor.Enter(lock_obj);
			m_TotalWaitTime += msec;
		}

		/// <summary>
		/// A new coil begins on the first call, when pan has moved more than one degree since the
		/// last check, or when the mirror starts below the previous end. mirr1 is unwrapped first
		/// if it passed zero.
		/// </summary>
		void CheckNewCoil(int mirr0, int mirr1, int kern) {
			if (mirr1 < mirr0 - OneDegree) { mirr1 += Const.ANGULAR_MASK + 1; }
			bool newcoil = false;
			if (m_NCoil < 0) { m_NCoil = 0; newcoil = true; }
			if (!newcoil) {
				newcoil = (m_lastPan - m_lastCoilPan > OneDegree) || (mirr0 < m_lastCoilMirr);
			}
			m_lastCoilMirr = mirr1;
			m_lastCoilPan = m_lastPan;
			if (newcoil) { EndCoil(kern); }
		}

        /// <summary>
        /// The decrement drops the creating reference. A coil with points is swapped for a free
        /// buffer and queued, and an empty coil is just reset and renumbered.
        /// </summary>
        void EndCoil(int kern)
        {
            if (m_bufA != null)
            {
                m_bufA.NWriters--;
                m_NCoil++;
                if (m_bufA.NSegm != 0)
                {
                    if (m_freeBuffers.Count == 0)
                    {
                        // m_rlock makes the other workers yield until a buffer returns to the free
                        // stack.
                        m_rlock = true;
                        while (m_freeBuffers.Count == 0) { RWait(m_RWaitTime); }
                        m_rlock = false;
                    }
                    C7PointsBuffer best = m_bufA;
                    m_bufA = m_freeBuffers.Pop();
                    m_bufA.Clear();
                    m_bufA.NCoil = m_NCoil;
                    m_queBuffers.Enqueue(best);
                    if (qqp1 < qqid.Length)
                    {
                        qqid[qqp1] = best.NCoil; qqp1 += 2;
                    }
                    PreFinishBuf(best, kern);
                }
                else
                {
                    m_bufA.Clear();
                    m_bufA.NCoil = m_NCoil;
                }
            }
        }

		/// <summary>
		/// Runs only once the last writer has left. The first decrement keeps other callers out
		/// while PreFinishCoil runs unlocked, and the second reaches NWCoilReadyToProcess for
		/// CheckFinishProcCoil.
		/// </summary>
		void PreFinishBuf(C7PointsBuffer _buf, int kern) {
			if (_buf.NWriters == 0) {
				_buf.NWriters--;
				if (_buf.NSegm > 0) {
					Monitor.Exit(lock_obj);
					try {
						m_proc.PreFinishCoil(_buf, kern);
					} finally {
						Monitor.Enter(lock_obj);
					}
				} 
				_buf.NWriters--;
			}
		}

		/// <summary>
		/// Closes the current coil and waits until every queued coil is finished.
		/// </summary>
		void EndSect() {
			lock (lock_obj) {
				EndCoil(0);
				while (m_queBuffers.Count != 0) {
					CheckFinishProcCoil();
					RWait(m_RWaitTime);
				}
			}
		}

		/// <summary>
		/// Headers are negative words, and any other word before a header is counted as an error.
		/// Bits 24-30 give the size, bits 16-23 the type, and the last word holds the time. A
		/// record counts only if the word after it is another header.
		/// </summary>
		unsafe void ProcRec(int _id, bool _modCurBuf, IntPtr _buf, int _lbuf, out int _lrec) {
			_lrec = 0;
			int* pbuf = (int*)_buf;
			int r = 0;
			int nmirr = 0;

			// Starts one sample pair back, so interpolation has a sample from before the record.
			int mptr = Math.Max(m_MirrPtr - 2, 0);
			int pptr = Math.Max(m_PanPtr - 2, 0);

			int nextra = 0;
			int nconv = 0;
			int startptr = r;

			while (true) {
				int lrec = 0;
				for (; r < _lbuf; r++) {
                    lrec = pbuf[r];
                    if (lrec == -2113994752)
                    {
                        m_scanStat.NSpecialWord++;
                    }
                    else if (lrec < 0)
                    {
						break;
					} else if (lrec == 0) {
						m_scanStat.NZeroes++;
					} else {
						m_scanStat.NMissedHeads++;
					}
					m_scanStat.MarkError(new IntPtr(pbuf + r), false);
				}
				if (r == _lbuf) { break; }

				int recSize = (lrec >> 24) & 0x7f;
				if (recSize == 0) {
					m_scanStat.NZeroLength++;
					m_scanStat.MarkError(new IntPtr(pbuf + r), true);
					r++;
					continue;
				}
				// A record without its following word stays unprocessed, so it is carried into the
				// next block.
				if (r + recSize >= _lbuf) { break; }
				if (pbuf[r + recSize] >= 0) {
					m_scanStat.NMissedHeads++; m_scanStat.NBrokenRecords++;
					m_scanStat.MarkError(new IntPtr(pbuf + r), true);
					m_scanStat.MarkError(new IntPtr(pbuf + (r + recSize)), false);
					r++;
					continue;
				}

				int rectype = (lrec >> 16) & 0xFF;
				m_scanStat.SourcesCount[rectype]++;
				m_scanStat.NInputRecords++;
				if (rectype == 0x55) {
					m_scanStat.CbusSourcesCount[(pbuf[r + 1] >> 24) & 0x7f]++;
				}
				int rtime = pbuf[r + recSize - 1];

				// After a time jump, older samples, collected conversions and extras are dropped
				// by moving the windows to the current end.
				if (WasLongTime(rtime, m_tlastRec, 8)) {
					mptr = m_MirrPtr; pptr = m_PanPtr;
					startptr = r;
					if (m_save != null && nextra != 0) {
						SaveExtraRecords(_buf, nextra);
					}
					nmirr = nextra = nconv = 0;
				}
				m_tlastRec = rtime;
				m_curTime = CalcTime(rtime);

				switch (rectype) {
					case 0x40:		//mirror record
						if (!m_falsemirror) {
							if (m_MirrPtr == m_RMirr.Length) { UpdateBuf(m_RMirr, ref m_MirrPtr, ref mptr); }
							m_RMirr[m_MirrPtr] = rtime;
							m_RMirr[m_MirrPtr + 1] = GetMirrorFromRec(pbuf[r + 1]);
							m_MirrPtr += 2;
							nmirr++;
						}
						r += recSize;
						continue;
					case 0x41:		//pan record
						if (m_PanPtr == m_RPan.Length) { UpdateBuf(m_RPan, ref m_PanPtr, ref pptr); }
						m_RPan[m_PanPtr] = rtime;
						m_RPan[m_PanPtr + 1] = m_lastPan = GetPanFromRec(pbuf[r + 1]);
						m_PanPtr += 2;
						nmirr += 1;
						r += recSize;
						continue;
					case 0xa5:		//C7 photodiode conv. record
					case 0xa7:		//CBus mirror record
						if (m_falsemirror) { GetFalseMirror(ref mptr); }
						// Grows the conversion list by doubling when it is full.
						if (nconv == m_RConv.Length) { Array.Resize(ref m_RConv, 2 * nconv); }
						m_RConv[nconv++] = r;
						// Conversions without a mirror sample in the window, or without a pan
						// sample when pan is real, are collected and wait for later samples.
						if (mptr == m_MirrPtr || (!m_falsepan && pptr == m_PanPtr)) {
							r += recSize;
							continue;
						}
						// The whole batch is handled at once. Only the last conversion may move
						// m_curBuffer, and the method returns so another worker can take the next
						// records.
						_lrec = r + recSize;
						if (CheckArea(pptr, mptr, _id)) {
							if (m_save != null) { m_save(new IntPtr(pbuf + startptr), (_lrec - startptr) * 4); }
							m_scanStat.NOutputRecords += nmirr + nconv;
							if (m_wantProcRecords && m_proc != null) {
								for (int i = 0; i < nconv; i++) {
									try {
										ProcessConv(_id, i != nconv - 1 ? false : _modCurBuf, new IntPtr(pbuf + m_RConv[i]), pptr, mptr);
									} catch(Exception e) {
										HWEnv.WriteLine("Exception in C7ProcBufferV2 {0} ", e.Message);
									}
								}
								return;
							}
						} else {
							if (m_save != null && nextra != 0) {
								SaveExtraRecords(_buf, nextra);
							}
							m_scanStat.NOutputRecords += nextra;
						}
						if (_modCurBuf) { m_curBuffer = new IntPtr(pbuf + _lrec); }
						return;
					case 0x55:
					case 0x60:		//ScannerMsg
						// Extra records are remembered only when saving is on, at most LOCBUFLEN
						// of them.
						if (m_save != null && nextra < m_RExtra.Length) { m_RExtra[nextra++] = r; }
						nmirr += 1;
						break;
                    default:
                        break;
                }
                // Other records go to ProcessOther only when both a mirror and a pan sample are
                // available.
                if (m_proc != null)
                {
                    bool ok = true;
                    int mirr = GetCurMirror(rtime, mptr, ref ok);
                    int pan = GetCurPan(rtime, pptr, ref ok);
                    if (ok)
                    {
                        m_proc.ProcessOther(m_curTime, rectype, recSize, pan, mirr, new IntPtr(pbuf + r));
                    }
                }
				r += recSize;
			}
			// Reaching the end, or a record cut at the end, stops all workers.
			if (_modCurBuf) { m_curBuffer = new IntPtr(pbuf + r); }
			_lrec = r;
			m_procBufferFinished = true;
		}

		/// <summary>
		/// Builds a mirror sample from time alone: elapsed points times vspeed, wrapped to one
		/// turn.
		/// </summary>
		void GetFalseMirror(ref int mptr) {
			long curmirr = ((m_curTime / m_ww) * m_vspeed) & Const.ANGULAR_MASK;
			if (m_MirrPtr == m_RMirr.Length) { UpdateBuf(m_RMirr, ref m_MirrPtr, ref mptr); }
			m_RMirr[m_MirrPtr] = m_tlastRec;
			m_RMirr[m_MirrPtr + 1] = (int)curmirr;
			m_MirrPtr += 2;
		}

		int m_curareaptr;

		bool m_rlock = false;
		/// <summary>
		/// m0 is the first mirror sample in the window and m1 the last. The window passes if either
		/// end, widened outward by m_mirrstep, lies in an accepted area.
		/// </summary>
		bool CheckArea(int pptr, int mptr, int kern) {
			if (mptr == m_MirrPtr || (!m_falsepan && pptr == m_PanPtr)) { return false; }
			int m0 = m_RMirr[mptr + 1];
			int m1 = m_RMirr[m_MirrPtr - 1];
			CheckNewCoil(m0, m1, kern);
			int[] areas = m_wantAreas ? m_areas.GetNextAreas(m_lastPan) : m_bufArea;
			return (GoodMirror(areas, m_mrkdat, m0 - m_mirrstep, ref m_curareaptr) || GoodMirror(areas, m_mrkdat, m1 + m_mirrstep, ref m_curareaptr));
		}

		int GetCurPan(int _time, int _pptr, ref bool ok) {
			if (_pptr == m_PanPtr) { ok = false; return 0; }
			// Returns the newest pan sample and ignores the time.
			return m_RPan[m_PanPtr - 1];
		}

		int GetCurMirror(int _time, int _mptr, ref bool ok) {
			if (_mptr == m_MirrPtr) { ok = false; return 0; }
			return CalcMirror(m_RMirr[m_MirrPtr - 1], m_RMirr[m_MirrPtr - 2], m_vspeed, _time);
		}

		/// <summary>
		/// Compacts a full sample array by moving the live tail to the front. The tail starts at
		/// least halfway and at an even index, so pairs stay aligned. Example: length 65536 and
		/// startptr 100 keep the entries from 32768 on.
		/// </summary>
		void UpdateBuf(int[] _Buf, ref int _curptr, ref int _startptr) {
			if (_startptr < _Buf.Length/2) { _startptr = (_Buf.Length / 2) & (~1); }
			for (int i = _startptr; i < _curptr; i++) {
				_Buf[i - _startptr] = _Buf[i];
			}
			_curptr = _curptr - _startptr;
			_startptr = 0;
		}

		unsafe void SaveExtraRecords(IntPtr _buf, int _nrec) {
			int* pbuf = (int*)_buf;
			for (int i = 0; i < _nrec; i++) {
				int recptr = m_RExtra[i];
				int recsize = (pbuf[recptr] >> 24) & 0x7f;
				m_save(new IntPtr(pbuf + recptr), recsize * 4);
			}
		}

		/// <summary>
		/// Derives the point count from the record size and reserves it in the current coil. The
		/// extra writer keeps the coil from being prefinished while it is being written. Pan and
		/// mirror angles are written at offsets 0 and 1, and the finally block trims the segment to
		/// the points actually unpacked.
		/// </summary>
		unsafe void ProcessConv(int _id, bool _modCurBuf, IntPtr _buf, int _pptr, int _mptr) {

			int* pconv = (int*)_buf;
			int recsize = (*pconv >> 24) & 0x7f;
			if (_modCurBuf) { m_curBuffer = new IntPtr(pconv + recsize); }

			/// Calculate coil coordinates
			int endtime = pconv[recsize - 1];
			C7PointsBuffer dbuf = m_bufA;
			long t0 = CalcTime(endtime);
			// Angles are computed at the delayed time, while the segment keeps the undelayed t0.
			endtime -= m_delay;

			// Example: recsize=80 with m_ctype=5 gives 78*31/78=31 points.
			int npts = (recsize - 2) * 31 / (m_ctype == 5 ? 78 : 102);

			int idxstart = dbuf.AddSegment(t0, npts);
			dbuf.NWriters++;
			int ir = m_RecNum++;

			int[] areas = m_wantAreas ? m_areas.GetNextAreas(m_lastPan) : m_bufArea;

			int lpt = dbuf.LPT;
			if (!m_falsepan) {
				FillAngles(dbuf.Buf, idxstart * lpt, npts, lpt, endtime, m_RPan, _pptr, m_PanPtr, m_hspeed);
			}
			FillAngles(dbuf.Buf, idxstart * lpt + 1, npts, lpt, endtime, m_RMirr, _mptr, m_MirrPtr, m_vspeed);

			int npt = 0;

			try {
			// m_curBuffer has already moved past this record, so the lock can be released and
			// other workers can read on while this worker unpacks.
			if (_modCurBuf) {
				Monitor.Exit(lock_obj);
				try {
					fixed (int* pout0 = m_OutputBuf[_id]) {
						npt = m_unpack(pconv, pout0, _id);
						m_proc.ProcessPoints(_id, t0, ir, dbuf.NCoil, dbuf.Buf, idxstart, lpt, new IntPtr(pout0), LPT, npt, areas);
					}
				} finally {
					Monitor.Enter(lock_obj);
				}
			} else {
				fixed (int* pout0 = m_OutputBuf[_id]) {
					npt = m_unpack(pconv, pout0, _id);
					m_proc.ProcessPoints(_id, t0, ir, dbuf.NCoil, dbuf.Buf, idxstart, lpt, new IntPtr(pout0), LPT, npt, areas);
				}
			}
			} finally {
			dbuf.CorrectSegment(idxstart, npt);
			m_TotalNPts += npt;
			dbuf.NWriters--;
			PreFinishBuf(dbuf, _id);
			}
		}

		/// <summary>
		/// Walks the samples forward until the point time lies before a sample. It then
		/// interpolates back from that sample with the speed of the preceding pair, or extrapolates
		/// past the last sample at the nominal speed. Points are spaced ww in time and lpt in the
		/// array. ccerr counts backward jumps and repeated values.
		/// </summary>
		void FillAngles(int[] buf, int idx, int npts, int lpt, int time, int[] angles, int _startptr, int _endptr, int _speed) {
			int sp0 = _speed;
			if (_startptr == _endptr) { return; }
			int t0 = angles[_startptr++];		//time
			int a0 = angles[_startptr++];	//angle
			int dt = GetTimeDiff(time - t0);
			int angle = a0 + (int)((long)_speed * dt / m_ww);
			bool added = false;
			while (npts > 0) {
				if (dt >= 0) {
					if (_startptr < _endptr) {
						int t1 = angles[_startptr++];
						int a1 = angles[_startptr++];
						// A drop of more than half a turn is treated as wrapping past zero.
						if (a1 - a0 < -0x7FFFFFF) { a1 += Const.ANGULAR_MASK + 1; }
						int da = a1 - a0;
						if (da == 0) { continue; }
						dt = GetTimeDiff(t1 - t0);
						if (dt > 0 && da != 0) {
							_speed = (int)((long)da * m_ww / dt);
						}
						// Steps over 500 units whose speed exceeds twice the nominal speed and
						// 1000 are limited to twice the nominal speed.
						if (Math.Abs(da) > 500 && Math.Abs(_speed) > Math.Max(2 * sp0, 1000)) { _speed = 2 * sp0; }
						t0 = t1; a0 = a1;
						dt = GetTimeDiff(time - t0);
						angle = a0 + (int)((long)_speed * dt / m_ww);
						continue;
					} else {
						if (!added) {
							_speed = sp0;
							angle = a0 + (int)((long)_speed * dt / m_ww);
							added = true;
						}
					}
				}
				if (idx >= 0) { buf[idx] = angle; }
				if (idx >= lpt) {
					if (angle - buf[idx - lpt] < -10000 || ((idx % lpt != 0) && angle == buf[idx - lpt])) { ccerr += 1; }
				}
				time += m_ww;
				dt += m_ww;
				angle += _speed;
				idx += lpt;
				npts -= 1;
			}
		}

		/// <summary>
		/// Any angle in the marker range is accepted. Otherwise the method cycles through the
		/// boundary list from the cached aptr to the interval containing m0 and accepts it when
		/// that interval's index is even. A null list or one with fewer than 3 entries rejects
		/// every angle.
		/// </summary>
		public static bool GoodMirror(int[] areas, int[] mrkdat, int m0, ref int aptr) {
			if (areas == null || areas.Length < 3) { return false; }
			if (mrkdat != null && ((m0 - mrkdat[0]) & Const.ANGULAR_MASK) < mrkdat[1]) { return true; }
			int n = areas.Length - 1;
			if (aptr >= n) { aptr = 0; }
			int m00 = areas[aptr];
			while (true) {
				int m01 = areas[aptr + 1];
				int lw = m01 - m00;
				int mf = ((m0 - m00) & Const.ANGULAR_MASK);
				if (mf <= lw) { return ((aptr & 1) == 0); }
				m00 = m01;
				if (++aptr == n) { aptr = 0; m00 = areas[0]; }
			}
		}


		/// <summary>
		/// Resets carry-over and sample windows. It returns false when the tag is neither processed
		/// nor saved, unless forced, and otherwise flushes the coils and returns queued buffers to
		/// the free stack.
		/// </summary>
		public bool SetTag(int tag, bool force) {
			m_PtrRestBuffer = 0;
			m_MirrPtr = m_PanPtr = 0;
			m_wantProcRecords = false;
			m_tag = tag;
			m_wantAreas = ((m_tag % 10) == 4);
			if (m_proc == null) { return true; }
			m_wantProcRecords = m_proc.WantTag(tag);
			if (!force && !m_wantProcRecords && m_save == null) { return false; }
			m_lastPan = m_areas.GetStartPan();
			m_wantAreas = m_wantProcRecords ? m_proc.SetTag(tag) : ((m_tag % 10) == 4);
			if (m_bufA != null) {
				EndSect();
				m_bufA.Clear();
				while (m_queBuffers.Count != 0) { m_freeBuffers.Push(m_queBuffers.Dequeue()); }
			}
			return true;
		}

		/// <summary>
		/// Misc buffer processing.
		/// </summary>
		/// <param name="buf">Buffer with records</param>
		/// <param name="_lbuf">Buffer length in bytes</param>
		public unsafe void ProcNoPoints(IntPtr buf, int _lbuf) {
			int* pbuf = (int*)buf;
			_lbuf = _lbuf / 4;
			int rptr = 0;

			int ltime = -1;
			int tstart = -1, tmirr = -1;
			int mirr0 = 0, mirr1 = 0, mpan = 0;
			double speed = 0;

			while (true) {
				while (rptr < _lbuf && pbuf[rptr] >= 0) { rptr++; }
				if (rptr == _lbuf) { return; }
				int val = pbuf[rptr];
				int recSize = (val >> 24) & 0x7f;
				if (rptr + recSize >= _lbuf) { return; }
				if (pbuf[rptr + recSize] >= 0 || recSize == 0) {
					rptr++;
					continue;
				}
				int rectype = (val >> 16) & 0xFF;
				int rTime = pbuf[rptr + recSize - 1];
				if (WasLongTime(rTime, ltime, 8)) {
					tstart = tmirr = -1;
				}
				ltime = rTime;
				m_curTime = CalcTime(rTime);
				switch (rectype) {
					case 0x40:		//mirror record
						mirr1 = GetMirrorFromRec(pbuf[rptr + 1]);
						if (tstart >= 0) {
							int da = Const.ExpandAngleSign(mirr1 - mirr0);
							speed = (double)da / GetTimeDiff(rTime - tstart);
						}
						tstart = rTime;
						mirr0 = mirr1;
						if (tmirr >= 0) {
							m_proc.ProcessAngle(m_curTime, mpan, mirr1);
						}
						break;
					case 0x41:		//pan record
						// Pan is scaled straight to 2^28 units and unwrapped against mpan.
						int p = (int)((((long)(pbuf[rptr + 1] & 0xFFFFFF)) << 28) / m_npan);
						mpan = p - ((p - mpan + 0x100000) & -0x10000000);
						tmirr = rTime;
						break;
					case 0xa5:
					case 0xa7:
						break;
					default:
						if (tstart >= 0) {
							int ddt = ((rTime - tstart) << 1) >> 1;
							int mdt = (int)(ddt * speed);
							int mirr = (Const.ANGULAR_MASK) & (mirr0 + mdt);
							m_proc.ProcessOther(m_curTime, rectype, recSize, m_lastPan, mirr, new IntPtr(pbuf + rptr));
						}
						break;
				}
				rptr += recSize;
			}
		}

		public void EndSegment() {
			if (m_proc != null) { m_proc.EndSegment(); }
		}
	}
}
