/*
 * Fits a rigid transform that carries weighted 'mov' points onto matching 'fix' points.
 * GetTransform centres both sets on their weighted centroids and takes a rotation either from two
 * orthonormalised frames or from a small-angle estimate. It then wraps that rotation between two
 * translations. The private helpers share the XM buffer that GetTransform allocates.
 */
using norlania.lib.math.geom;

namespace melvania.DxExport.Trans {

	/// <summary>
	/// Summary description for Aligner.
	/// </summary>
	public class Aligner {
		/// <summary>
		/// Holds the queued pairs; GetTransform overwrites them with centroid-relative values, so a
		/// later call works on points that are already centred.
		/// </summary>
		private System.Collections.ArrayList Points;
		/// <summary>
		/// Set by GetTransform and read by GetAvPoint, so GetAvPoint only makes sense while
		/// GetTransform is running.
		/// </summary>
		private int    NPoints;
		private double[,] XM;	// 0 - X, 1 - Y, 2 - Z, 3 - Xf, 4 - Yf, 5 - Zf
		public Aligner() { Points = new System.Collections.ArrayList(); }
		public void AddPair(ref VD3 fix, ref VD3 mov, double W) {
			VecPair P = new VecPair();
			P.fix = fix;
			P.mov = mov;
			P.W = W;
			Points.Add(P);
		}
		private static double Coord(ref VD3 v, int c) {
			switch(c) {
			case 0 : return v.X;
			case 1 : return v.Y;
			case 2 : return v.Z;
			}
			return 0;
		}
		public Matr GetTransform(bool qfirst) {
			int i;
			NPoints = (int)Points.Count;
			int n = NPoints;

			VD3 fix0 = new VD3(0.0D, 0.0D, 0.0D);
			VD3 mov0 = new VD3(0.0D, 0.0D, 0.0D);
			double W = 0;

			for(i = 0; i < n; i++) {
				VecPair P = (VecPair)Points[i];
				fix0 += P.fix * P.W;
				mov0 += P.mov * P.W;
				W    += P.W;
			}
			fix0 /= W;
			mov0 /= W;

			for(i = 0; i < n; i++) {
				VecPair P = (VecPair)Points[i];
				P.fix -= fix0;
				P.mov -= mov0;
				Points[i] = P;
			}

			Matr M = Matr.Identity;

			XM = new double[3,6];

			if(qfirst) {
				double L1 = GetAvPoint(0);
				double L2 = GetAvPoint(1);
				double L3 = GetAvPoint(2);
				// Rows are sorted by spread, largest first, so the weakest axis is the row that
				// QOrt later replaces with a cross product.
				if(L1 < L2) Xch(0, 1, ref L1, ref L2);
				if(L1 < L3) Xch(0, 2, ref L1, ref L3);
				if(L2 < L3) Xch(1, 2, ref L2, ref L3);
				QOrt(0);
				QOrt(3);
				// Entry [r,c] sums, over the three rows, fix-frame column c times mov-frame column
				// 3+r, which combines the two orthonormal frames into one rotation.
				double[,] x = new double[4, 4];
				x[0,0] = XM[0, 0] * XM[0, 3] + XM[1, 0] * XM[1, 3] + XM[2, 0] * XM[2, 3];
				x[0,1] = XM[0, 1] * XM[0, 3] + XM[1, 1] * XM[1, 3] + XM[2, 1] * XM[2, 3];
				x[0,2] = XM[0, 2] * XM[0, 3] + XM[1, 2] * XM[1, 3] + XM[2, 2] * XM[2, 3];

				x[1,0] = XM[0, 0] * XM[0, 4] + XM[1, 0] * XM[1, 4] + XM[2, 0] * XM[2, 4];
				x[1,1] = XM[0, 1] * XM[0, 4] + XM[1, 1] * XM[1, 4] + XM[2, 1] * XM[2, 4];
				x[1,2] = XM[0, 2] * XM[0, 4] + XM[1, 2] * XM[1, 4] + XM[2, 2] * XM[2, 4];

				x[2,0] = XM[0, 0] * XM[0, 5] + XM[1, 0] * XM[1, 5] + XM[2, 0] * XM[2, 5];
				x[2,1] = XM[0, 1] * XM[0, 5] + XM[1, 1] * XM[1, 5] + XM[2, 1] * XM[2, 5];
				x[2,2] = XM[0, 2] * XM[0, 5] + XM[1, 2] * XM[1, 5] + XM[2, 2] * XM[2, 5];

				x[3,3] = 1;
				M = new Matr(x);
			}
			else {
				double A1, A6, A8, AW;
				A1 = A6 = A8 = AW = 0;
				for(i = 0; i < n; i++) {
					VecPair P = (VecPair)Points[i];
					VD3 fix = P.fix, mov = P.mov;
					// A1 accumulates weighted dot products, and A6, A8 and AW the X, Y and Z parts
					// of the weighted cross products fix × mov. Dividing by A1 gives a small-angle
					// rotation vector, so A1 must be nonzero.
					A1 += (fix.X * mov.X + fix.Y * mov.Y + fix.Z * mov.Z) * P.W;
					A6 += (fix.Y * mov.Z - fix.Z * mov.Y) * P.W;
					A8 += (fix.Z * mov.X - fix.X * mov.Z) * P.W;
					AW += (fix.X * mov.Y - fix.Y * mov.X) * P.W;
				}
				A6 /= A1;
				A8 /= A1;
				AW /= A1;
				XM[0, 0] = 1.0; XM[0, 1] = -AW; XM[0, 2] = A8;
				XM[1, 0] = AW; XM[1, 1] = 1.0; XM[1, 2] = -A6;
				XM[2, 0] = -A8; XM[2, 1] = A6; XM[2, 2] = 1.0;
				QOrt(0);
				double[,] x = new double[4, 4];
				x[0,0] = XM[0, 0];
				x[0,1] = XM[0, 1];
				x[0,2] = XM[0, 2];
				x[1,0] = XM[1, 0];
				x[1,1] = XM[1, 1];
				x[1,2] = XM[1, 2];
				x[2,0] = XM[2, 0];
				x[2,1] = XM[2, 1];
				x[2,2] = XM[2, 2];
				x[3,3] = 1;
				M = new Matr(x);
			}

			Matr M0 = Matr.Translation(-mov0.X, -mov0.Y, -mov0.Z);
			Matr M1 = Matr.Translation(fix0.X, fix0.Y, fix0.Z);

			// The result is Translation(-mov0) times M times Translation(fix0), in that
			// multiplication order.
			M0 *= M;
			M0 *= M1;
			return(M0);
		}

		/// <summary>
		/// Fills row c of XM: columns 0-2 get the weighted sums of fix_c·fix_j and columns 3-5 get
		/// fix_c·mov_j, both divided by L. L is the weighted sum of fix_c², and it is returned.
		/// </summary>
		private double GetAvPoint(int c) {
			int i;
			double L = 0;
			for(i = 0; i < 6; i++) XM[c, i] = 0;
			for(i = 0; i < NPoints; i++) {
				VecPair P = (VecPair)Points[i];
				VD3 fix = P.fix, mov = P.mov;
				double co = Coord(ref fix, c);
				for(int j = 0; j < 3; j++) {
					XM[c, j    ] += co * Coord(ref fix, j) * P.W ;
					XM[c, 3 + j] += co * Coord(ref mov, j) * P.W ;
				}
				L += (co) * (co) * P.W;
			}
			for(i = 0; i < 6; i++) XM[c, i] /= L;
			return(L);
		}

		/// <summary>
		/// Gram-Schmidt on the three columns starting at k: row 0 is normalised, then row 1 has its
		/// row-0 part removed and is normalised, then row 2 is set to row0 × row1.
		/// </summary>
		private void QOrt(int k) {
			// I -> U
			int i, v;
			double S;
			for(i = 0; i < 2; i++) {
				for(v = 0; v < i; v++) {
					S = XM[i, k] * XM[v, k] + XM[i, k + 1] * XM[v, k + 1] + XM[i, k + 2] * XM[v, k + 2];
					for(int j = 0; j < 3; j++) XM[i, k + j] -= S * XM[v, k + j];
				}
				S = System.Math.Sqrt(XM[i, k] * XM[i, k] + XM[i, k + 1] * XM[i, k + 1] + XM[i, k + 2] * XM[i, k + 2]);
				XM[i, k    ] /= S;
				XM[i, k + 1] /= S;
				XM[i, k + 2] /= S;
			}
			XM[2, k    ] = XM[0, k + 1] * XM[1, k + 2] - XM[0, k + 2] * XM[1, k + 1];
			XM[2, k + 1] = XM[0, k + 2] * XM[1, k    ] - XM[0, k    ] * XM[1, k + 2];
			XM[2, k + 2] = XM[0, k    ] * XM[1, k + 1] - XM[0, k + 1] * XM[1, k    ];
		}
		private void Xch(int a, int b, ref double a1, ref double a2) {
			double L = a1; a1 = a2; a2 = L;
			for(int i = 0; i < 6; i++) {
				L = XM[a, i]; XM[a, i] = XM[b, i]; XM[b, i] = L;
			}
		}
	}
}
