/*
 * Fits a piecewise cubic Hermite curve to (x, y) point pairs by least squares and samples it at a
 * fixed step into an integer table. FillDDTbl drives this: GetSplines sorts and fits, then the
 * curve is evaluated at CStart, CStart+CStep, and so on. Helpers sort and smooth point pairs and
 * smooth integer arrays.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using norlania.lib.math;
#region Подключение System

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;
#endregion

namespace melvania.lib.Gen
{
/// <summary>
/// Структура для работы с deltadelta 
/// </summary>
public class HelpDistDist
{
static double[,] GetSplines( double[,] _pts, int _N, double _LS )
{
// Sort in by 0 components
RSort(_pts, _N, 0); /* Sorting in sample space */
double LT = _pts[_N-1,0] - _pts[0,0];
// Knot count from range over step; e.g. LT=10, _LS=4 gives M=3. FillDDTbl passes 1e6, so usually
// M=2 (the minimum) and only the end knots remain.
int M = Math.Max( 2, (int)(LT/_LS + 0.5) + 1 );
int[] m = new int[M];
double[,] par = new double[M,3];

m[0] = 0;
m[M-1] = _N-1;
// Interior knots are placed right to left: each splits the span left of the next knot into equal
// parts and snaps to the nearer sample.
for( int i = M-2;  i > 0;  i-- )
   {
   int j = m[i+1]-1;
   double x1 = _pts[j+1,0];
   double Ls = (x1-_pts[0,0])/(i+1);
   for( ; _pts[j,0] > x1-Ls; j-- )
      {
      }
   if( j != m[i+1]-1  &&  _pts[j,0] + _pts[j+1,0] < 2*(x1-Ls) )
      j++;
   m[i] = j;
   }

SQMatr M2 = new SQMatr( 2*M );
double[] b = new double[2*M+1];

int kk = 1;
for( int j = 0;  j < _N;  j++ )
   {
   if( j > m[kk] )
      kk++;
   int jl = m[kk-1];
   int jr = m[kk];
   double x10 = _pts[jr,0]-_pts[jl,0];
   double x1 = (_pts[j,0]-_pts[jl,0])/x10;
   for( int i = 0;  i <= 2*M;  i++ )
      b[i] = 0;
   // Hermite weights for the values and slopes of the two bounding knots; at x1=0.5 they are 0.5,
   // 0.125*x10, 0.5 and -0.125*x10, and the last column holds the target y.
   b[2*kk-2] =  (2*x1-3)*x1*x1 + 1;
   b[2*kk-1] =  x1*(1-x1)*(1-x1) * x10;
   b[2*kk] =    x1*x1 * (3-2*x1);
   b[2*kk+1] =  x1*x1*(x1-1) * x10;
        
   b[2*M] = _pts[j,1];
   M2.AddLine( b, 1 );
   }
for( int i = 0;  i < M-1;  i++ )
   {
   for( int j = 0;  j <= 2*M;  j++ )
       b[j] = 0;
   // These rows, weighted 1/_N, pull the slopes of neighbouring knots toward each other.
   b[2*i+1] = 1;
   b[2*i+3] = -1;
   M2.AddLine( b, 1.0/_N );
   }
M2.GetBest(b);
for( int i = 0;  i < M;  i++ )
   {
   par[i,0] = _pts[m[i],0];
   par[i,1] = b[2*i  ];
   par[i,2] = b[2*i+1];
   }
return par;
}

static int SortDDTbl( double[,] _pts, int _N )
{
const int NRepeat=5;
const double r = 0.25;

RSort( _pts, _N, 0 );

if( _N <= 2*NRepeat+1 )
	return _N;

// Each pass blends a point with its neighbours' pre-pass values using weights r/2, 1-r and r/2;
// the last point uses r/2 and 1-r/2.
for( int j = 0;  j < NRepeat;  j++ )
	{
	double qj = _pts[0,0], qv = _pts[0,1];
	for( int i = 0;  i < _N-1;  i++ )
		{
		double vi = _pts[i,0], vv = _pts[i,1];
		_pts[i,0] = ((qj+_pts[i+1,0])*r/2) + vi * (1-r);
          _pts[i,1] = ((qv+_pts[i+1,1])*r/2) + vv * (1-r);
          qj = vi;
          qv = vv;
		}
	        
	_pts[_N-1,0] = qj*r/2 + _pts[_N-1,0]*(1-r/2);
       _pts[_N-1,1] = qv*r/2 + _pts[_N-1,1]*(1-r/2);
	}
return _N;
}

/// <summary>
/// Получение таблицы для фильтрации delatadelta
/// </summary>
public static int[] FillDDTbl( double[,] _pts, int N, int CStart, int CStep)
{
double[,] par = GetSplines( _pts, N, 1e6 );
int M = par.GetLength(0)-1;
// The span is truncated to int before the integer division; e.g. last knot 95, CStart 0 and CStep
// 10 give Y1=9, so the table has 10 entries.
int Y1 = (int)(par[M,0]-CStart)/CStep;
if( Y1<=0 )
	return null;

int[] TabVal = new int[Y1+1];
int j = 0, i = 0;
int C = CStart;
// Positions at or before the first knot copy its value; the trailing loop likewise fills the rest
// with the last knot's value.
for( ;  C <= par[0,0];  C += CStep )
    TabVal[j++] = (int)par[0,1];
while( C < par[M,0] )
	{
	while( C > par[i,0] )
	    i++;
	  double D = par[i,0] - par[i-1,0];
	  double r = (C - par[i-1,0])/D;
	double V = par[i-1,1] * ((2*r-3)*r*r + 1) + par[i-1,2]*D * r*(1-r)*(1-r)
                 + par[i  ,1] * r*r * (3-2*r) + par[i  ,2]*D * r*r*(r-1);
	TabVal[j++] = (int)V;
	C += CStep;
	}
for( ;  j <= Y1;  )
    TabVal[j++] = (int)par[M,1];
return TabVal;
}


/// <summary>
/// Сортировка Шелла пар точек по компоненте _idx
/// </summary>
private static void RSort( double[,] _S, int _N, int _idx )
{
for( int j = _N/2;  j > 0;  j /= 2 )
	{
	int N1 = _N - j;
	for(;;)
		{
		int TPR = -1;
		for( int i = 0; i < N1; ++i) 
			if( _S[ i       ,_idx] > _S[i+j   ,_idx] ) 
				{
				double R = _S[i,0];
				_S[i,0] = _S[i+j,0];
				_S[i+j,0] = R;

				R = _S[i,1];
				_S[i,1] = _S[i+j,1];
				_S[i+j,1] = R;
				TPR = i;
				}
		// The next pass only needs to reach the last swap; a pass with no swap makes N1 negative
		// and moves on to the next gap.
		N1 = TPR - j+1;
		if( N1 < 0 )
			break;
		}
	}
}


/// <summary>
/// Этот метод сглаживает исходну¤ последовательность _arr длины _L.
/// </summary>
public static void Smooth( int[] _arr, int _L )
{
for( int ffl = 0;  ffl < 10;  ffl++ )
    {
    int q0 = _arr[0];
    int q1 = _arr[0];
    for( int i = 0;  i < _L;  i++ )
        {
        int q2 = _arr[i];
        // The kernel is 1,2,3,2,1 over nine; q0 and q1 hold values from before they were
        // overwritten, and indices past the end clamp to the last element.
        _arr[i] = (int)((q0 + 2.0*q1 + 3.0*q2 + 2.0*_arr[Math.Min(i+1,_L-1)] + _arr[Math.Min(i+2,_L-1)])/9.0);
        q0 = q1;
        q1 = q2;
        }
    }
}


} // end class HelpDistDist 
} // namespace
