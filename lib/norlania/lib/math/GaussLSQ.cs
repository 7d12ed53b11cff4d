using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace norlania.lib.math
{
	// Square matrix - basic for solving equations
	public class SQMatr
	{
		int M;

		// saved array (as 2-dimensional)
		public double[] Matr;

		// normalizing vector (if not NULL)
		public double[] VNorm;

		public static TextWriter TW = null;

		public SQMatr()
		{
		}

		public void SetSize(int _M)
		{
			M = _M;
			// Stored row-major as M rows of M+1 columns; column M holds the free term, so element
			// (r,c) is at r*(M+1)+c.
			Matr = new double[M * (M + 1)];
			Init();
		}
		public SQMatr(int _M)
		{
			SetSize(_M);
		}
		
		// Initializes the matrix and resets all the accumulated data
		public void Init()
		{
			for (int i = 0; i < M * M + M; i++)
			{
				Matr[i] = 0;
			}
		}

		// addition to a given matrix to 'Q' of normal equations
		// 'Q' is a matrix with a larger dimension, which was previously reduced to an identity matrix
		// to minimize the summation errors we take only the identity matrix from 'Q'
		public void AddAve(SQMatr Q)
		{
			// Q must be larger; its first M unknowns are kept and the rest are eliminated first.
			// If Q is singular, nothing is added.
			if (Q.M <= M) return;
			bool ret = Q.PartSolve(M, Q.M);
			if (ret == false) return;
			
			int Q2 = Q.M;
			double[] nSQMatr = Q.Matr;

			for (int k1 = 0; k1 < M; k1++)
			{
				for (int k2 = 0; k2 < M; k2++)
					Matr[k1 * (M + 1) + k2] += nSQMatr[k1 * (Q2 + 1) + k2];
				Matr[k1 * (M + 1) + M] += nSQMatr[k1 * (Q2 + 1) + Q2];
			}
		}

		// adds one more line (vector 'D' of the length 'M' + 1, where 'D'[M] is free member) with weight 'f'
		public void AddLine(double[] D, double f)
		{
			for (int k1 = 0; k1 < M; k1++)
			{
				double x = D[k1] * f;
				// Skipping zero coefficients leaves the result unchanged and saves a row update.
				if (x == 0) continue;
				
				for (int k2 = 0; k2 <= M; k2++)
				{
					Matr[k1 * (M + 1) + k2] += x * D[k2];
				}
			}
		}

		// stabilizes the matrix with a dense identity matrix when initialized to 1
		// (the value of 'w' is expressed in units of 
		// average value of the terms at the diagonal)
		public void Stabilize(double w)
		{
			// Adds w times the geometric mean of the row norms to the diagonal. Each row adds
			// log(norm^2), counted as 2, so dividing gives the mean log norm. If every row is
			// zero, nt stays 0 and the division is 0/0.
			double ss = 0;
			int k, nt = 0;
			for (k = 0; k < M; k++)
			{
				double qq = 0;
				for (int j = 0; j < M; j++)
				{
					double q = Matr[k * (M + 1) + j];
					qq += q * q;
				}
				if (qq != 0)
				{
					ss += Math.Log(qq);
					nt += 2;
				}
			}
			w *= Math.Exp(ss / nt);
			for (k = 0; k < M; k++) Matr[k * (M + 1) + k] += w;
		}

		// normalizes diagonal elements (when we accumulate a lot of data variance can be significant).
		public bool Normalize()
		{
			bool ret = false;
			int k;
			if (VNorm == null)
			{
				VNorm = new double[M];
				for (k = 0; k < M; k++) VNorm[k] = 1;
			}
			double[] nvect = new double[M + 1];
			int nIter;
			// Repeats the symmetric scaling by row^-1/4 on both sides five times; each pass moves
			// the row norms closer to 1. VNorm stores the cumulative scale that GetBest multiplies
			// back.
			for (nIter = 0; nIter < 5; nIter++)
			{
				int k1, k2;
				for (k1 = 0; k1 < M; k1++)
				{
					double x = 0;
					for (k2 = 0; k2 < M; k2++)
						x += MyMath.sqr(Matr[k1 * (M + 1) + k2]);
					
					if (x == 0)
					{
						ret = true;
						// Index k1*(M+2) is the diagonal element (k1,k1). A zero row gets a unit
						// diagonal so the scaling can still proceed, and the method then returns
						// false.
						Matr[k1 * (M + 2)] = x = 1;
					}
					x = 1 / Math.Pow(x, 0.25);
					nvect[k1] = x;
					VNorm[k1] *= x;
				}
				nvect[M] = 1;

				for (k1 = 0; k1 < M; k1++)
					for (k2 = 0; k2 <= M; k2++)
						Matr[k1 * (M + 1) + k2] *= nvect[k1] * nvect[k2];
			}

			return !ret;
		}

		// get the best approximation
		// 'res' can be aliased with the matrix, 'this'
		public bool GetBest(double[] res)
		{
			bool ok = PartSolve(0, M);
			if (!ok) return false;

			// copying the results
			for (int k1 = 0; k1 < M; k1++)
			{
				// After full elimination the left block is the identity, so column M holds the
				// scaled solution.
				res[k1] = Matr[k1 * (M + 1) + M];
				if (VNorm != null) res[k1] *= VNorm[k1];
			}
			return true;
		}

		// decompose rows, corresponding to the columns 'M0' .. 'M1'
		public bool PartSolve(int M0, int M1)
		{
			int k1;

			// Eliminates only pivot columns M0..M1-1. Columns below M0 are left for a later solve,
			// which is why they are still divided and subtracted along with the free column.
			for (k1 = M0; k1 < M1; k1++)
			{
				int k2;

				// pivoting
				double x = 0;
				int nbest = 0;
				for (k2 = k1; k2 < M1; k2++)
				{
					double s = Math.Abs(Matr[k2 * (M + 1) + k1]);
					if (s > x)
					{
						x = s;
						nbest = k2;
					}
				}

				// rows permutation
				if (x == 0) return false;
				if (nbest != k1)
				{
					for (k2 = 0; k2 <= M; k2++)
					{
						double t = Matr[k1 * (M + 1) + k2];
						Matr[k1 * (M + 1) + k2] = Matr[nbest * (M + 1) + k2];
						Matr[nbest * (M + 1) + k2] = t;
					}
				}

				// normalization
				for (k2 = 0; k2 <= M; k2++)
					if (k2 < M0 || k2 > k1)
						Matr[k1 * (M + 1) + k2] /= Matr[k1 * (M + 1) + k1];
				Matr[k1 * (M + 1) + k1] = 1;

				// subtraction
				for (k2 = 0; k2 < M; k2++)
					if (k2 != k1)
					{
						for (int k3 = 0; k3 <= M; k3++)
							if (k3 < M0 || k3 > k1)
								Matr[k2 * (M + 1) + k3] -= Matr[k2 * (M + 1) + k1] * Matr[k1 * (M + 1) + k3];
						Matr[k2 * (M + 1) + k1] = 0;
					}
			}

			return true;
		}

		// adds another one matrix
		public void AddMatr(SQMatr P)
		{
			for (int k1 = 0; k1 < M; k1++)
			{
				for (int k2 = 0; k2 < M; k2++)
					Matr[k1 * (M + 1) + k2] += P.Matr[k1 * (P.M + 1) + k2];
				Matr[k1 * (M + 1) + M] += P.Matr[k1 * (P.M + 1) + P.M];
			}
		}

		// solves the system of linear equations 'Matr*X=B' by Gauss method
		// Let N - the number of variables. The matrix 'Matr' has a dimension N rows X N+1 columns. 
		// The resulting array contains N numbers. 
		// The method works by direct pivoting. In case of degeneration it returns 'NULL'.
		// The incoming matrix is also modified.
		public static double[] Gauss(double[,] Matr)
		{
			int k1, k2, k3;
			int M = Matr.GetLength(0);
			int L = Matr.GetLength(1);

			for (k1 = 0; k1 < M; k1++)
			{
				double x = 0;
				int nbest = 0;
				for (k2 = k1; k2 < M; k2++)
				{
					double s = Math.Abs(Matr[k2, k1]);
					if (s > x)
					{
						x = s;
						nbest = k2;
					}
				}
				if (x == 0) return null;

				if (nbest != k1)
				{
					for (k2 = 0; k2 < L; k2++)
					{
						double t = Matr[k1, k2];
						Matr[k1, k2] = Matr[nbest, k2];
						Matr[nbest, k2] = t;
					}
				}

				for (k2 = k1 + 1; k2 < L; k2++)
					Matr[k1, k2] /= Matr[k1, k1];
				Matr[k1, k1] = 1;

				for (k2 = 0; k2 < M; k2++)
					if (k2 != k1)
					{
						for (k3 = 0; k3 < L; k3++)
							Matr[k2, k3] -= Matr[k2, k1] * Matr[k1, k3];
						Matr[k2, k1] = 0;
					}
			}
			double[] Ret = new double[M];
			// Column M holds the solution, so an extra right-hand column beyond M is reduced but
			// not returned.
			for (k1 = 0; k1 < M; k1++) Ret[k1] = Matr[k1, M];
			return Ret;
		}


		// the method of least squares has a weakness - if points are from different hypotheses,
		// the closest plane is not representative. For this reason
		// each subsequent approximation uses a median estimate of distances to the previous one.
		// the method 'SmartLSQ' works for an array of elements consisting of data points.
		// Each element 'arr[i]' is an array of fixed dimension and has at least
		// 'nvar'+1 elements, where arr[nvar] is free variable of a linear equation.
		// 'src' is an enumerator of all elements of the input array.
		//
		// the result must be an array of the length 'nvar'+1, where the last element is the 
		// free term of the system of linear equations that determines the parameters of the current plane.
		// In addition, the 'sderr' should be used to determine the error of approximation - 
		// approximately, this is the values of the absolute deviation from the plane.


		// 'SmartLSQ' has only one calling form
		// 'sdlim' - is the coefficient of filtration - at the end of iterations 
		// only the points for which the deviation does not exceed 
		//	the value of sderr (which is also a result) * sdlim
		// 'niter' - the number of doubled iterations of the LSQ method (ie niter sets of two iterations each)

		public static double[] SmartLSQ(int _nvar, IEnumerable<double[]> _src, double _sdlim, int _niter, out double _sderr, double _stab = 1e-6)
		{
			return SmartLSQ(_nvar, _src, _sdlim, _niter, false, null, out _sderr, false, _stab);
		}

		// in addition to the basic version 
		// 'forceFirst' - indicates that the first (in 'src') element is necessary anyway considered
		// 'line' - a pre-defined plane. If it is defined, the first iteration of LSQ (in normal equations) is not performed.
		//		The result shall also contain 'nvar'+1 numbers, the last of which is a free member.
		// 'newMethod' - a new algorithm, which aims to stabilize. For larger values, 'sdlim' ~ 20-40
	
		public static double[] SmartLSQ(int _nvar, IEnumerable<double[]> _src, double _sdlim, int _niter
										, bool _forceFirst, double[] _sline, out double _sderr
										, bool _newMethod, double _stab = 1e-6)
		{
			_sderr = 0;
			double lastErr = double.MaxValue;
			double[] line = _sline;

			bool forceLine = true;
			if(line == null)
			{
				forceLine = false;
				line = new double[_nvar + 1];
			}
			
			HistMed hmedian=null;

			SQMatr SQ = new SQMatr(_nvar);
			// The passes alternate: even passes fit the plane from points whose residual is within
			// lastErr, and odd passes measure residuals into a histogram. With a preset line and
			// pass 0 skipped, the first thing done is a residual measurement.
			for (int i = 0; i < 2 * _niter; i++)
				if (i != 0 || !forceLine)
				{
					if (i % 2 == 0) 
						SQ.Init();
					else 
						hmedian = new HistMed();

					int nAdd = 0, nAddS=0;
					bool forceFirst = _forceFirst;
					foreach (double[] dt in _src)
					{
						bool bFirst = forceFirst;
						forceFirst = false;
						double err = 0;
						if(i!=0)
						{
							// Residual = sum(dt[j]*line[j]) - dt[nvar]. On pass 0 no line exists
							// yet, so every point is accepted.
							err = -dt[_nvar];
							for(int j=0; j<_nvar; j++) err += dt[j]*line[j];
							if (!_newMethod && 
								!bFirst && Math.Abs(err) > lastErr) continue;
						}
						if (i % 2 == 0)
						{
							if (!_newMethod || bFirst || Math.Abs(err) <= lastErr)
							{
								// A forced first point always enters, but only with weight 1e-3,
								// so it steers the fit without dominating it.
								SQ.AddLine(dt, bFirst ? 1e-3 : 1);
								nAddS++;
							}
						}
						else
						{
							if (!bFirst)
							{
								// The forced point is excluded from the error estimate.
								hmedian.Add(Math.Abs(err));
								nAdd++;
							}
						}
					}
					if (i % 2 != 0)
					{
						// The 70th percentile of |residual| is used as the error, and points
						// beyond sderr*sdlim are rejected in the next fit.
						_sderr = hmedian.Get(0.7);
						lastErr = _sderr * _sdlim;
						if(TW != null) TW.WriteLine("NPts={0}, sderr={1}",nAdd,_sderr);
					}
					else
					{
						SQ.Stabilize(_stab);
						// If the solve fails, line keeps its previous values.
						SQ.GetBest(line);
						if(TW != null)
						{
							string s = "NPtx=" + nAddS + " Line=";
							for(int j=0; j<_nvar; j++) s += line[j] + " ";
							TW.WriteLine(s);
						}
					
					}
				}
			return line;
		}
	}

	// class is used for estimation of medians
	// the values are distributed in the histogram, which, when the sum is found, gives surprisingly good estimate
	public class HistMed
	{
		const int RShift = 15;
		// 2 in the power of the number of the first non-zero bit
		// accuracy, provided by this parameter, is 
		// about 1.1% which is quite enough for LSQ
		// if the first 15 bits are 0, then we are dead ...

		const int RZero = 0x77E0;
		const int LHist = 4097;
		int[] Stat;
		int N;

		public HistMed()
		{
			Stat = new int[LHist];
			N = 0;
		}
		public void Add(double v)
		{
			// extracting the exponent and the leading mantissa bits
			unsafe
			{
				// Reads the high 32 bits of the double (sign, exponent and top mantissa bits) on a
				// little-endian layout; shifting leaves the exponent plus 4 mantissa bits, so the
				// buckets are roughly logarithmic.
				int lv = *((int*)&v + 1);
				lv = (lv >> RShift) - RZero;
				// Values outside the bucket range are clamped into the first or last bucket.
				Stat[Math.Min(LHist - 1, Math.Max(0, lv))]++;
				N++;
			}
		}
		public double Get(double r)
		{
			// Finds the first bucket where the cumulative count reaches r*N, rounded. With an
			// empty histogram nSum is 0, so bucket 0 is returned.
			int nSum = (int)(N * r + 0.5);
			int ss = 0;
			for (int k = 0; k < LHist; k++)
			{
				ss += Stat[k];
				if (ss < nSum) continue;
				unsafe
				{
					double x = 1;
					*((int*)&x + 1) = k + RZero << RShift;
					x *= 1.011;
					return x;
				}
			}
			// Returned only when r > 1 leaves the count unreachable.
			return Math.Pow(2, 64);
		}

	}
}
