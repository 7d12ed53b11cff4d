/*
 * Builds weighted least-squares normal equations in an M×(M+1) augmented matrix, stored row by row
 * with stride M+1, with the right-hand side in the last column, and solves them by Gauss–Jordan
 * elimination. SmartLSQ drives the usual order: Init, AddLine per point, Stabilize, GetBest,
 * repeated while residual statistics gathered in HistMed set an outlier cutoff. InvDouble adds
 * culture-independent number parsing and formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace norlania.lib.math {
	public class SQMatr {
		private int M;
		public double[] Matr;
		public double[] VNorm;
		/// <summary>
		/// Static, so every SmartLSQ call writes its diagnostics to one writer; null turns them
		/// off.
		/// </summary>
		public static TextWriter TW;

		public SQMatr() {}
		
		public void SetSize(int _M) {
			M = _M;
			Matr = new double[M*(M+1)];
			Init();
		}

		public SQMatr( int _M) { SetSize(_M);}

		public void Init() {
			for ( int i=0; i<M*M+M; i++)
				Matr[i] = 0.0;
		}

		/// <summary>
		/// Acts only when Q has more unknowns. Q's extra unknowns M..Q.M−1 are eliminated inside Q,
		/// which changes Q, and then Q's leading M×M block and right-hand side are added here. If
		/// that elimination hits a zero pivot, nothing is added.
		/// </summary>
		public void AddAve(SQMatr Q) {
			if ( Q.M<=M)
				return;
			if ( !Q.PartSolve(M, Q.M))
				return;
			int QM = Q.M;
			double[] QA = Q.Matr;
			for ( int i=0; i<M; i++) {
				for ( int j=0; j<M; j++)
					Matr[i*(M+1)+j] += QA[i*(QM+1)+j];
				Matr[i*(M+1)+M] += QA[i*(QM+1)+QM];
			}
		}

		/// <summary>
		/// D holds M coefficients followed by the target at D[M]. The method adds f·D[i]·D[j] for j
		/// ≤ M, so the right-hand side gets f·D[i]·D[M].
		/// </summary>
		public void AddLine(double[] D, double f) {
			for ( int i=0; i<M; i++) {
				double V = D[i]*f;
				if ( V!=0) {
					for ( int j=0; j<=M; j++)
						Matr[i*(M+1)+j] += V*D[j];
				}
			}
		}

		/// <summary>
		/// Adds w times the geometric mean of the nonzero row norms to the diagonal. cL grows by 2
		/// because s is a squared norm: for row norms 1 and 4, exp(ln16/4) = 2, so the diagonal
		/// grows by 2w.
		/// </summary>
		public void Stabilize(double w) {
			// Stabilization w
			double sumLn = 0;
			int cL = 0;
			for ( int i=0; i<M; i++) {
				double s = 0;
				for ( int j=0; j<M; j++) {
					double v = Matr[i*(M+1)+j];
					s += v*v;
				}
				if ( s != 0) {
					sumLn += Math.Log(s);
					cL += 2;
				}
			}
			w *= Math.Exp(sumLn/cL);
			for ( int i=0; i<M; i++)
				Matr[i*(M+1)+i] += w;
		}
			
		/// <summary>
		/// Runs five rounds of symmetric scaling. Row and column i are multiplied by s^(−1/4) of
		/// the row's squared norm, and the right-hand side by the row factor only. VNorm
		/// accumulates the factors so GetBest can map the solution back. A zero row gets a diagonal
		/// of 1 and makes the result false.
		/// </summary>
		public bool Normalize() {

			bool stab = false;
			
			if ( VNorm == null) {
				VNorm = new double[M];
				for ( int i=0; i<M; i++)
					VNorm[i] = 1;
			}

			double[] vn = new double[M+1];

			for ( int nnn=0; nnn<5; nnn++) {
				for ( int i=0; i<M; i++) {
					double s = 0;
					for ( int j=0; j<M; j++)
						s += MyMath.sqr(Matr[i*(M+1)+j]);
					if ( s==0) {
						stab = true;
						s = Matr[i*(M+2)] = 1;
					}
					s = 1/Math.Pow(s, 0.25);
					vn[i] = s;
					VNorm[i] *= s;
				}
				vn[M] = 1;
			
				for ( int i=0; i<M; i++) {
					for (int j=0; j<=M; j++)
						Matr[i*(M+1)+j] *= vn[i]*vn[j];
				}
			}
			return !stab;
		}

		/// <summary>
		/// Solves in place, so the matrix must be rebuilt before it is solved again. On a zero
		/// pivot, res is left untouched.
		/// </summary>
		public bool GetBest( double[] res) {
			if ( !PartSolve(0,M))
				return false;
			for ( int i=0; i<M; i++) {
				res[i] = Matr[i*(M+1)+M];
				if ( VNorm != null)
					res[i] *= VNorm[i];
			}
			return true;
		}

		/// <summary>
		/// Parstial Gauss solving. All but [M0, M1)
		/// </summary>
		public bool PartSolve(int M0, int M1) {
			// Pivots come only from rows k..M1−1, but column k is cleared in every row. Row k
			// already has zeros in columns M0..k−1, so only columns before M0 and after k are
			// rescaled. Afterwards, rows outside [M0, M1) hold the system with those unknowns
			// eliminated.
			for ( int k=M0; k<M1; k++) {
				// choose major
				double s = 0;
				int l=0;
				for ( int i=k; i<M1; i++) {
					double t = Math.Abs(Matr[i*(M+1)+k]);
					if ( t > s) {
						s = t;
						l = i;
					}
				}
				if ( s==0)
					return false;
				if ( l != k) {
					for ( int i=0; i<=M; i++) {
						double t = Matr[k*(M+1)+i];
						Matr[k*(M+1)+i] = Matr[l*(M+1)+i];
						Matr[l*(M+1)+i] = t;
					}
				}
				// do it
				for ( int i=0; i<=M; i++)
					if ( i<M0 || i>k)
						Matr[k*(M+1)+i] /= Matr[k*(M+1)+k];
				Matr[k*(M+1)+k] = 1;

				for ( int j=0; j<M; j++)
					if ( j != k) {
						for ( int i=0; i<=M; i++)
							if ( i<M0 || i>k)
								Matr[j*(M+1)+i] -= Matr[j*(M+1)+k]*Matr[k*(M+1)+i];
                    	Matr[j*(M+1)+k] = 0;
					}      
			}
			return true;
		}

		/// <summary>
		/// P needs at least M unknowns; its leading block and its own right-hand-side column are
		/// added.
		/// </summary>
		public void AddMatr( SQMatr P) {
			for ( int i=0; i<M; i++) {
				for ( int j=0; j<M; j++)
					Matr[i*(M+1)+j] += P.Matr[i*(P.M+1)+j];
				Matr[i*(M+1)+M] += P.Matr[i*(P.M+1)+P.M];
			}
		}
		
		/// <summary>
		/// Gauss solving of Matr[M][M+1].
		/// Result is x[i] = Matr[i][M];
		/// </summary>
		public static double[] Gauss( double[,] Matr) {
			// Works in place on the caller's array and expects N = M+1, since answers are read
			// from column M.
			int M = Matr.GetLength(0);
			int N = Matr.GetLength(1);

			for ( int k=0; k<M; k++) {
				// choose major row
				double s = 0;
				int l=0;
				for ( int i=k; i<M; i++) {
					double t = Math.Abs(Matr[i,k]);
					if ( t > s) {
						s = t;
						l = i;
					}
				}
				if ( s==0)
					return null;
				if ( l != k) {
					for ( int i=0; i<N; i++) {
						double t = Matr[k,i];
						Matr[k,i] = Matr[l,i];
						Matr[l,i] = t;
					}
				}
				// do it
				for ( int i=k+1; i<N; i++)
					Matr[k,i] /= Matr[k,k];
				Matr[k,k] = 1;

				for ( int j=0; j<M; j++)
					if ( j != k) {
						for ( int i=k+1; i<N; i++)
							Matr[j,i] -= Matr[j,k]*Matr[k,i];
                    	Matr[j,k] = 0;
					}
			}

			double[] res = new double[M];
			for ( int k=0; k<M; k++)
				res[k] = Matr[k,M];
			
			return res;
		}

		public static double[] SmartLSQ( int _nvar, System.Collections.Generic.IEnumerable<double[]> _src, double _sdlim, int _niter, out double _sderr, double _stab=1e-6) {
			return SmartLSQ (_nvar, _src, _sdlim, _niter, false, null, out _sderr, false, _stab);
		}

		/// <summary>
		/// Each point holds _nvar coefficients and then its target. _src is enumerated once per
		/// pass. Even passes fit the line; odd passes measure the residuals E. With _niter = 2 and
		/// no _sline: j=0 fits all points, j=1 sets maxerr, j=2 refits, and j=3 gives _sderr for
		/// the final line. A supplied _sline skips j=0 and is overwritten.
		/// </summary>
		public static double[] SmartLSQ( int _nvar, System.Collections.Generic.IEnumerable<double[]> _src, double _sdlim, int _niter, bool _forceFirst, double[] _sline, out double _sderr, bool _newMethod, double _stab = 1e-6) {
			double maxerr = Double.MaxValue;
			double[] line = _sline;
			bool haveLine = true;
			_sderr = 0;
			if ( line == null) {
				haveLine = false;
				line = new double[_nvar+1];
			}
			HistMed hh = null;
			SQMatr sq = new SQMatr( _nvar);
			for ( int j=0; j<_niter*2; j++) if ( (j>0)||(!haveLine)) {
				if ( j%2==0)
					sq.Init();
				else
					hh = new HistMed();
				int Nhh = 0;
				int Nsq = 0;
				bool force = _forceFirst;
				foreach ( double[] point in _src)
				{
					// Only the first point can be forced. It is fitted with weight 1e−3 and kept
					// out of the residual histogram.
					bool forcelocal = force;
					force = false;
					double E = 0;
					if ( j>0) {
						E = -point[_nvar];
						for ( int i=0; i<_nvar; i++)
							E += point[i]*line[i];
						// The old method drops points beyond maxerr from both the fit and the
						// histogram. The new method filters only the fit and histograms every
						// point.
						if ( !_newMethod && !forcelocal && Math.Abs(E)>maxerr)
							continue;
					}
					if ( j%2==0)
					{
						if ( (!_newMethod) || forcelocal || (Math.Abs(E)<=maxerr)) {
							sq.AddLine(point, forcelocal ? 1e-3 : 1.0);
							Nsq++;
						}
					}
					else
					{
						if ( ! forcelocal)
						{
							hh.Add( Math.Abs(E) );
							Nhh++;
						}
					}
				}
				if ( j%2 != 0)
				{
					// maxerr = hh.Get(0.7)·_sdlim bounds the next fit.
					_sderr = hh.Get(0.7);
					maxerr = _sderr*_sdlim;
					if ( TW != null)
						TW.WriteLine("NPts={0}, sderr={1}", Nhh, _sderr);
				}
				else
				{
					sq.Stabilize(_stab);
					sq.GetBest(line);
					if ( TW != null)
					{
						string s = "NPtx="+Nsq+" Line=";
						for ( int i=0; i<_nvar; i++)
							s += line[i].ToString()+" ";
						TW.WriteLine(s);
					}
				}
			}
			return line;
		}
	}
	
	/// <summary>
	/// Stat holds LHist counters, all starting at zero.
	/// </summary>
	public class HistMed {
		private const int RShift = 15;
		private const int RZero = 30688;
		private const int LHist = 4097;
		private int[] Stat;
		private int N;

		public HistMed() {
			Stat = new int[LHist];
			N = 0;
		}
	}

	public class InvDouble {
		/// <summary>
		/// Drops one trailing comma and treats any other comma as a decimal point: "1,5" → 1.5,
		/// "3," → 3. Unparseable text such as "1,234.5", which becomes "1.234.5", yields 0.
		/// </summary>
		public static double Parse( string _str) {
			if ( _str.EndsWith(","))
				_str = _str.Substring(0, _str.Length-1);
			double v;
			double.TryParse(_str.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
			return v;
		}

		public static string toString( double _val, string _fmt = null) {
			if ( _fmt == null)
				return _val.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return _val.ToString( _fmt, System.Globalization.CultureInfo.InvariantCulture);
					
		}

		/// <summary>
		/// Empty pieces are dropped; a null string gives an empty list.
		/// </summary>
		public static List<string> SplitString( string str, params char[] sep) {
			var res = new List<string>();
			if ( str != null) {
			foreach ( string x in str.Split(sep))
				if ( x != "" && x != null)
					res.Add( x);
			}
			return res;
		}

		public static List<double> StringToDoubleList( string str, params char[] sep) {
			return StringToDoubleList (str, Int32.MaxValue, sep);
		}
		
		/// <summary>
		/// Returns at most maxnum values: with maxnum 2, the third token drives the counter to −1
		/// and stops the loop.
		/// </summary>
		public static List<double> StringToDoubleList( string str, int maxnum, params char[] sep) {
			var res = new List<double>();
			if ( str != null) {
				foreach ( string x in str.Split(sep, StringSplitOptions.RemoveEmptyEntries)) {
					if ((--maxnum) < 0) {
						break;
					}
					res.Add( Parse(x));
				}
			}
			return res;
		}

		public static List<int> StringToIntList( string str, params char[] sep) {
			return StringToIntList (str, Int32.MaxValue, sep);
		}
		
		/// <summary>
		/// Same limit as the double version, but int.Parse throws on a malformed token instead of
		/// giving 0.
		/// </summary>
		public static List<int> StringToIntList( string str, int maxnum, params char[] sep) {
			var res = new List<int>();
			if ( str != null) {
				foreach ( string x in str.Split(sep, StringSplitOptions.RemoveEmptyEntries)) {
					if ((--maxnum) < 0) {
						break;
					}
					res.Add( int.Parse(x));
				}
			}
			return res;
		}

		public static string ArrayToString( double[] arr, string fmt, string sep) {
			if ( arr == null || arr.Length == 0)
				return "";
			return String.Join( sep, Array.ConvertAll<double,string>( arr, x=>toString(x, fmt)));
		}
	}
}
