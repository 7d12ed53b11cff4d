/*
 * Fits two tilt signals against pan angle by least squares, modelling each as a + b·cos(angle) +
 * c·sin(angle). AddEncoder tracks the latest pan angle, AddTilt adds one sample to the normal
 * equations, and CloseSection solves them. GetResult then returns the six coefficients. Starting a
 * section or a buffer clears the sums.
 */
using System;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
	public class TiltCollector: IBY71Processor
	{
		int NPanEnc;
		/// <summary>
		/// Normal equations: the left 3x3 block sums products of the basis values 1, cos and sin,
		/// and columns 3 and 4 sum each basis value times each tilt.
		/// </summary>
		double[,] M = null;
		double[] line;
		double[] result = null;
		int nt = 0;
		bool qHavePan = false;
		double plast;

		public TiltCollector (EncoderData _data)
		{
			NPanEnc = _data.EncPan;
			line = new double[5];
			M = new double[3, 5];
			nt = 0;
			qHavePan = false;
		}

// IBY71Processor
		public unsafe void InitBuffer (byte* buf, int buflen)
		{
			M = new double[3, 5];
			nt = 0;
			qHavePan = false;
		}

		public bool IsFull () { return false; }

		public virtual void StartSection (int rType, int nc, int ne, int npMirror, int npPan, int lPoint)
		{
			M = new double[3, 5];
			nt = 0;
			qHavePan = false;
		}

		public int CloseSection ()
		{
			// With no tilt samples, GetResult yields null.
			if (nt == 0) {
				result = null;
				return 0;
			}
			// Gauss-Jordan elimination with pivoting on the largest magnitude solves both
			// right-hand sides at once; result holds tilt0's three coefficients, then tilt1's.
			for (int k = 0; k < 3; k++) { // row number

				// find the main coefficient
				double v = Math.Abs (M[k, k]);
				int imain = k;
				for (int i = k + 1; i < 3; i++) {
					double u = Math.Abs (M[i, k]);
					if (u > v) {
						imain = i;
						v = u;
					}
				}
				// swap lines k and imain
				for (int i = 0; i < 5; i++) {
					v = M[k, i];
					M[k, i] = M[imain, i];
					M[imain, i] = v;
				}
				v = M[k, k];
				for (int i = 0; i < 5; i++) M[k, i] /= v;	// M[k,k] becomes 1

				for (int i = 0; i < 3; i++) { // goes throug rows
					if (i != k) {		// substractact main row from it
						v = M[i, k];
						for (int j = 0; j < 5; j++) {
							M[i, j] -= v * M[k, j];	// M[i,k] becomes 0
						}
					}
				}
			}
			result = new double[6];
			result[0] = M[0, 3];
			result[1] = M[1, 3];
			result[2] = M[2, 3];
			result[3] = M[0, 4];
			result[4] = M[1, 4];
			result[5] = M[2, 4];
			return 0;
		}

		public void AddTime (int time) { }

		public void AddConvolution (int ch, int sx, int sy, int bx, int by) { }

		public void AddEmptyConvolution (int ch) { }

		public void AddEncoder (int ch, int tim, int val) {
			if (ch == 1) {
				qHavePan = true;
				// Stores the pan position in revolutions: a count of a quarter of NPanEnc becomes
				// angle π/2, giving cos 0 and sin 1.
				plast = (double)val / NPanEnc; // save to convert tilt to seconds
			}
		}

		public void AddEmptyEncoder (int ch) { }

		public void AddTilt (int tilt0, int tilt1) {
			// Tilt samples that arrive before any pan reading are ignored.
			if (!qHavePan) return;
			double angle = plast * Math.PI * 2;
			line[0] = 1;
			line[1] = Math.Cos (angle);
			line[2] = Math.Sin (angle);
			line[3] = tilt0;
			line[4] = tilt1;
			for (int i = 0; i < 3; i++) {
				for (int j = 0; j < 5; j++) M[i, j] += line[i] * line[j];
			}
			nt++;
		}

		public void SetSectionType (int tp) { }

		public void InitFormat (System.Collections.Generic.List<C5RecordV2Descriptor> mtype) {
			throw new NotSupportedException ();
		}

		public unsafe void ProcessBuffer (uint* buf, int count) {
			throw new NotSupportedException ();
		}

		public double[] GetResult () { return result; }

	}
}
