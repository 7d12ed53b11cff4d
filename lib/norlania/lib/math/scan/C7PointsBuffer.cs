/*
 * Collects the output points of one coil in a flat int array of LPT-wide elements, with a list of
 * segments that map record start times to element index ranges. AddSegment reserves room for a
 * record's points and returns the first element index. CorrectSegment then trims that reservation
 * to the number of points actually produced. NWriters counts active writers and records the coil's
 * processing stage, and Clear resets both the data and that stage so the buffer can be reused.
 */
using System;

namespace norlania.lib.math.scan {
	public class C7PointsBuffer {
		/// <summary>
		/// NWriters stages: 1 while the coil is being filled, 0 when its last writer has left, -2
		/// once preprocessing is done, and -4 two steps after that.
		/// </summary>
		internal const int NWCreating = 1;
		internal const int NWCoilReadyToPreprocess = 0;
		internal const int NWCoilReadyToProcess = NWCoilReadyToPreprocess - 2;
		internal const int NWCoilReady = NWCoilReadyToProcess - 2;
		public int LPT; //!< Length of a buffer element
		public int[] Buf; //!< Output array. Length of the array is multiple of LPT'th
		public BufSegm[] Segments; //!< Coil segmentation
		public int NCoil;
		public int NSegm;

		internal int NWriters; //!< Preprocessing state of the coil

		private int ww;
		private int vspeed;

		public C7PointsBuffer(int _ww, int _vspeed, int _lpt) {
			LPT = _lpt;
			// 2^28 angle units make one full turn, so this is the number of points in one turn at
			// vspeed units per point. For example, vspeed=74565 gives about 3600 points, and the
			// array holds 4500 elements of LPT ints.
			int npts = (int)(System.Math.Pow(2, 28) / _vspeed);
			Buf = new Int32[(npts + npts / 4) * LPT];
			Segments = new BufSegm[64];
			NWriters = NWCreating;
			ww = _ww;
			vspeed = _vspeed;
		}

		internal void SetWLen(int _ww, int _vspeed) {
			ww = _ww;
			vspeed = _vspeed;
		}

		internal static long MissedTime;

		/// <summary>
		/// If the new record starts at or before the end time of the last segment, the last segment
		/// is extended from the index that matches the time offset. Otherwise a new segment starts
		/// at the last segment's NEnd, so gaps in time are not left as gaps in the array.
		/// </summary>
		public int AddSegment(long tstart, int maxnpts) {
			int ijstart = 0;
			int k = NSegm;

			if (k != 0) {
				BufSegm s = Segments[k - 1];
				// When the reservation would not fit, the whole coil is discarded and the segment
				// list restarts from index 0.
				if ((s.NEnd + maxnpts) * LPT >= Buf.Length) {
					/// Buffer overflow. Free buffer space.
					Clear();
					k = 0;
				} else {
					long dt = tstart - s.EndTime(ww);
					if (dt <= 0) {
						// Example: TStart=1000, ww=10, NStart=0 and tstart=1050 give ijstart=5.
						ijstart = (int)(tstart - s.TStart) / ww + s.NStart;
						Segments[k - 1].NEnd = ijstart + maxnpts;
						Segments[k - 1].LastStart = ijstart;
						return ijstart;
					} else {
						// Only gaps shorter than 256000 time units are added to the shared static
						// MissedTime counter.
						if (dt < 256000) { MissedTime += dt; }
						ijstart = s.NEnd;
					}
				}
			}

			if (Segments.Length == k) {
				// Grows the segment array by a quarter, so the initial 64 entries become 80.
				Array.Resize(ref Segments, k * 5 / 4);
			}

			Segments[k] = new BufSegm() { NStart = ijstart, LastStart = ijstart, NEnd = ijstart + maxnpts, TStart = tstart };
			NSegm++;

			return ijstart;
		}

		/// <summary>
		/// Scans backwards for the segment whose LastStart equals idx and sets its end to idx+npt.
		/// It stops early once segments start before idx, because later records always lie after
		/// earlier ones.
		/// </summary>
		public void CorrectSegment(int idx, int npt) {
			int k = NSegm;
			while (k > 0) {
				k -= 1;
				int tst = Segments[k].LastStart;
				if (tst < idx) { break; }
				if (tst == idx) { Segments[k].NEnd = idx + npt; break; }
			}
		}

		public int Count {
			get {
				if (NSegm != 0) {
					return Segments[NSegm - 1].NEnd;
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// NCoil is left unchanged, so callers set it after clearing.
		/// </summary>
		public void Clear() {
			Array.Clear(Buf, 0, Buf.Length);
			NSegm = 0;
			NWriters = NWCreating;
		}

	}
}
