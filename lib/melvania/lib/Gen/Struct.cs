using System;
using norlania.lib.math;

namespace melvania.lib.Gen {
/// <summary>Struc of char name and not null type</summary>
public struct NameInfo : IComparable
{
	/// <summary>Special name for exception case</summary>
	public static readonly NameInfo None = new NameInfo(null,"no name info");
	string	m_name;
	object	m_info;
	/// <summary>Name</summary>
	public string Name { get {return m_name;}}
	/// <summary>Not-null info or any else</summary>
	public object Info { get {return m_info;}}
	/// <summary>No name</summary>
	public bool IsNone { get {return null==m_name;}}
	/// <summary>constructor</summary>
	public NameInfo( string n, object i)
	{ m_name = n; m_info = i;}
	/// <summary>hash</summary>
	public override int GetHashCode()
	{
		// None hashes to 0, and a null Info leaves only the name hash.
		if( IsNone) return 0;
		int r = m_name.GetHashCode();
		if( m_info != null)
			r ^= ~m_info.GetHashCode();
		return r;
	}
	/// <summary>obj is equal</summary>
	public override bool Equals(object x)
	{
		return x is NameInfo &&  this.Equals((NameInfo)x);
	}
	/// <summary>NameInfo is equal</summary>
	public bool Equals(NameInfo ni)
	{
		// Info is compared by reference, so equal values in different boxes are unequal even
		// though their hashes may match.
		return 
			 IsNone
			?ni.IsNone
			:Name.Equals(ni.Name) && Info == ni.Info;
	}
	/// <summary>na == nb</summary>
	static public bool operator ==(NameInfo na, NameInfo nb)
	{ return na.Equals(nb); }
	/// <summary>na != nb</summary>
	static public bool operator !=(NameInfo na, NameInfo nb)
	{ return !na.Equals(nb); }
	/// <summary>string represantation for debug</summary>
	public override string ToString()
	{
		return String.Format( "#<NameInfo {0} : {1}>", Name, Info);
	}
	int IComparable.CompareTo( object x)
	{
		// Ordering ignores Info. None sorts first, and a named item sorts after None because
		// string.CompareTo(null) is positive. Any other type throws on the cast.
		NameInfo ni = (NameInfo)x;
		if( IsNone)
		{
			if( !ni.IsNone) return -1;
			else return 0;
		}
		return Name.CompareTo( ni.Name);
	}
}


#region HelpDistDist
/// <summary>Утилиты распрделения расстояний между всеми парами</summary>
public class HelpDistDist
{
	/// <summary>построение сплайна</summary>
	static double[,] GetSplines( double[,] _pts, int _N, double _LS)
	{
		// тут заодно сортируем исходный массив
		RSort( _pts, _N, 0);

		// Sorting makes rows 0 and _N-1 the ends of the x range. The caller's array is reordered,
		// and _N must be at least 2.
		double _MaxX = _pts[ _N-1, 0] - _pts[0, 0];
		
		// The knot count is the range divided by _LS, rounded, plus one, and at least two. For example, a range of
		// 2.5e6 with _LS 1e6 gives 4 knots.
		int NSpl = Math.Max( 2, (int)( ( _MaxX) / _LS + .5) + 1);

		int[]		Indx = new int[ NSpl];
		double[,]	S = new double[ NSpl, 3];		// Spline

		// 1. Построение точек распеределния на основе равномерного 
		// распределения по "ширине"
		Indx[0] = 0;
		Indx[ NSpl-1] = _N-1;
		// Knots are placed right to left so each splits the remaining x range evenly. Each then
		// snaps to whichever neighbouring point is nearer that target.
		for( int i = NSpl-2; i > 0; i--)
		{
			int j = Indx[i+1]-1;
			double wx  = _pts[ j+1, 0];
			double htx = ( wx - _pts[ 0, 0] )/( i+1);
			while( _pts[ j, 0] > wx - htx) j--;
			if( j != Indx[i+1]-1 &&	_pts[ j, 0] + _pts[ j+1, 0] < 2 * ( wx - htx))
				j++;
			Indx[i] = j;	
		}

		/// 2. Построение линейного уравнениения для нахождения сплайна
		SQMatr m = new SQMatr( 2*NSpl);
		double[] ld = new double[ 2*NSpl+1];
		for( int k = 1, i = 0; i < _N; i++)
		{
			// Проверка на сдвиг полосы
			if( i > Indx[k]) k++;

			int k0 = Indx[ k-1];
			int k1 = Indx[ k];
			double wx = _pts[k1, 0] - _pts[ k0, 0];

			double w = ( _pts[i, 0] - _pts[ k0, 0])/wx;
			for( int l = 0; l <= 2 * NSpl; l++) ld[l] = 0;
			// This is the cubic Hermite basis. Unknowns 2k-2 and 2k-1 are the value and slope at
			// the left knot, 2k and 2k+1 those at the right knot. Slopes are scaled by the segment
			// width, and column 2*NSpl holds the target y.
			ld[ 2*k-2] = ( 2 * w - 3) * w * w + 1;
			ld[ 2*k-1] = w * ( 1 - w) * ( 1 - w) * wx;
			ld[ 2*k]   = w * w * ( 3 - 2 * w);
			ld[ 2*k+1] = w * w * ( w - 1) * wx;
			ld[ 2*NSpl]= _pts[ i, 1];

			m.AddLine( ld, 1.0);
		}

		// Дополнительные условия на производные
		for( int i = 0; i < NSpl-1; i++)
		{
			for( int l = 0; l <= 2 * NSpl; l++) ld[l] = 0;
			// These soft rows pull adjacent knot slopes together, each weighted 1/_N against one
			// row per point.
			ld[ 2*i+1] = 1;	ld[ 2*i+3] = -1;
			m.AddLine( ld, 1.0/_N);
		}
		

		// The solution, a value and a slope per knot, is read back from ld.
		m.GetBest( ld);
		

		/// 3. Формирование результирующего массива
		for( int i = 0; i < NSpl; i++)
		{
			S[i,0] = _pts[ Indx[i],0];
			S[i,1] = ld[ 2*i];
			S[i,2] = ld[ 2*i+1];
		}
		return S;
	}
	/// <summary>Восстановление равномерной сетки из распределения Дистанция - Количество</summary>
	static int SortDDTbl( double[,] _pts, int _N)
	{
		int N = 5;			// Number of iteration
		double Q = 0.25;	// Packing Coefficient
		RSort( _pts, _N, 0);
		// Tables of 2N+1 points or fewer are only sorted.
		if( _N <= 2*N+1) return _N;

		for( int k = 0; k < N; k++)
		{
			double x = _pts[ 0, 0];
			double y = _pts [0, 1];
			for( int i = 0; i < _N-1; i++)
			{
				double L_x = _pts[ i, 0];
				double L_y = _pts[ i, 1];
				// Each point blends with the mean of its neighbours at weight Q. x and y hold the
				// left neighbour from before this pass overwrote it.
				_pts[i, 0] = ( x + _pts[ i+1, 0]) * Q / 2 + L_x * ( 1 - Q);
				_pts[i, 1] = ( y + _pts[ i+1, 1]) * Q / 2 + L_y * ( 1 - Q);
				x = L_x;
				y = L_y;
			}
			_pts[_N-1, 0] = x * Q / 2 + _pts[ _N-1, 0] * ( 1 - Q / 2);
			_pts[_N-1, 1] = y * Q / 2 + _pts[ _N-1, 1] * ( 1 - Q / 2);
		}
		return _N; 
	}
	/// <summary>Заполнение массива распределения по сплайну</summary>
	public static int[] FillDDTbl( double[,] _pts, int N, int CStart, int CStep)
	{
		double[,] S = GetSplines( _pts, N, 1000000);

		int SplN = S.GetLength(0) - 1;
		// L counts CStep steps from CStart to the last knot, and the cast truncates before the
		// division. For example, a last knot at 25 with CStart 0 and CStep 10 gives L=2 and three
		// slots. The result is null when the last knot is not past CStart.
		int L = (int)( S[SplN,0] - CStart)/CStep;
		if( L <= 0) return null;
		int[] res = new int[L+1];


		int DstC = 0;
		int SplI = 0;
		int g;
		// res[i] belongs to CStart + i*CStep. Slots before the first knot take its value and slots
		// after the last knot take the last value; all are truncated to int.
		for( g = CStart; g <= S[0,0]; g+= CStep)
			res[ DstC++] = (int)S[0,1];
		for(   ; g < S[SplN, 0]; g += CStep)
		{
			while( g > S[SplI, 0]) SplI ++;
			double wx = S[ SplI, 0] - S[ SplI-1, 0];
			double w  = ( g - S[SplI-1, 0])/wx;
			double re;

			re = S[ SplI - 1, 1] * ( ( 2 * w - 3) * w * w + 1) + 
				S[ SplI - 1, 2] * wx * w * ( 1 - w) * ( 1 - w) + 
				S[ SplI, 1] * w * w * ( 3 - 2 * w) + 
				S[ SplI, 2] * wx * w * w * ( w - 1);
			
			res[ DstC++] = (int)re;
		}
		for( ; DstC <= L; ) res[ DstC++] = (int)S[ SplN, 1];

		return res;
	}
	static void RSort( double[,] _S, int _N, int _idx)
	{
		// These are Shell-style passes with a halving gap, and each pass ends at its last swap.
		// Only columns 0 and 1 are swapped, keyed on _idx.
		for( int i = _N / 2; i > 0; i /= 2)
		{
			int n = _N - i;
			while(  n >= 0) 
			{
				int k = -1;
				for( int j = 0; j < n; j++)
				{
					if( _S[ j, _idx] > _S[ j + i, _idx])
					{
						double A = _S[ j, 0];
						_S[ j, 0] = _S[ j + i, 0];
						_S[ j + i, 0] = A;
						A = _S[ j, 1];
						_S[ j, 1] = _S[ j + i, 1];
						_S[ j + i, 1] = A;
						k = j;
					}
				}
				n = k - i + 1;
			} 
		} 
	}

	/// <summary>Разглаживание массива</summary>
	/// <param name="_arr">указатель на массив для разглаживания</param>
	/// <param name="_L">длина массива</param>
	public static void Smooth( int[] _arr, int _L)
	{
		for( int k = 0; k < 10; k++)
		{
			int A = _arr[0];
			int B = _arr[0];
			for( int i = 0; i < _L; i++)
			{
				int C = _arr[i];
				// This applies a 1-2-3-2-1 kernel over 9. A and B hold the original left values,
				// and the right side is clamped to the last element. Values are truncated on each
				// of the 10 passes, and _L must be at least 1.
				_arr[i] = (int)( ( A + 2.0*B + 3.0*C + 2.0*_arr[Math.Min( i+1, _L-1)] + _arr[Math.Min( i+2, _L-1)])/9.0);
				A = B;
				B = C;
			}
		}
	}
}
#endregion
}
