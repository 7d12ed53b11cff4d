using System;

namespace melvania.lib.Gen {

/// <summary>Элемент очереди с приоритетами</summary>
public struct PriQItem
{
	/// <summary>Приоритет</summary>
	public float	val;
	/// <summary>Индекс элемента</summary>
	public int		ind;
	/// <summary>Конструктор</summary>
	public PriQItem( double v, int i)
	{ 
		// Priorities are stored as float, so close doubles can tie and Get returns the rounded
		// value.
		val=(float)v; ind = i;
	}
}

/// <summary>система управления памятью для PriQItem</summary>
public class MemPriQItem : norlania.lib.math.MemX<PriQItem>
{
	public MemPriQItem( int n) : base( n) {}
	protected override unsafe int ElSize(){ return sizeof( PriQItem);}
	protected override object Alloc( int n) { return new PriQItem[n];}
}

/// <summary>Очередь с приоритетами</summary>
public class PriQueue
{
	norlania.lib.math.MemX<PriQItem>		ArrH;	// value and data
	int L0, L;		// allocted dim of stock and real len

	/// <summary>Конструктор</summary>
	/// <param name="_L0">Начальная длина очереди</param>
	public PriQueue( int _L0)
	{
		L0 = _L0;
		L = 0;
		ArrH = new MemPriQItem( L0);
	}
	/// <summary>Запись нового элемента с размещением его в очереди по возрастанию v</summary>
	/// <param name="v">Приоритет</param>
	/// <param name="d">Индекс добавляемого элемента</param>
	public void Put ( double v, int d)
	{
		// Capacity doubles when the queue is full, so an initial length of 0 would stay 0.
		if( L == L0)
		{
			try
			{
				L0 *= 2;
				MemPriQItem _ArrH = new MemPriQItem( L0);
				for( int i = 0; i < L; i++)
					_ArrH[i] = ArrH[i];
				ArrH = _ArrH;
			}
			catch( Exception )
			{
				LogWin.Default.Log . WriteLine( "PriQueue failed: L={0}", L);
				LogWin.Default.Log . Flush();
				throw;
			}
		}
		// This is a min-heap sift-up: parents larger than v move down into the hole. An equal
		// priority stops the climb, so ties keep no insertion order.
		int j = L, k;
		for( ; j > 0; j = k)
		{
			k = ( j - 1)/2;
			PriQItem f = ArrH[k];
			if( v >= f.val)
				break;
			ArrH[j] = f;
		}
		ArrH[j] = new PriQItem( v, d);
		L++;
	}
	/// <summary>Взять и удалить первый элемент очереди</summary>
	/// <returns>индекс элемента. -1 - очередь пуста</returns>
	public int Get()
	{
		double w;
		return Get( out w);
	}
	public int Get( out double w)
	{
		w = 0;
		// An empty queue returns -1 with w = 0.
		if( L == 0) return -1;
		int ind = ArrH[0].ind;
		w = ArrH[0].val;
		L--;
		if( L !=0)
		{
			int j = 0;
			// The former last element is sifted down from the root. The smaller child moves up
			// until it is no smaller than vL.
			double vL = ArrH[L].val;
			while( true)
			{
				int k = 2 * j + 1;
				if( k >= L) break;
				PriQItem f = ArrH[k];
				if( k < L-1)
				{
					PriQItem pq1 = ArrH[k+1];
					if( f.val > pq1.val)
					{
						k ++;
						f = pq1;
					}
				}
				
				if( vL <= f.val) break;
				ArrH[j] = f;
				j = k;
			}
			ArrH[j] = ArrH[L];
		}
		return ind;
	}

	/// <summary>Количество элементов очереди</summary>
	public int Count { get {return L;}}
}

  /// <summary>Тип ориентации декартовой сетки и др.
  /// В этих типах может храниться ориентация вида 0bc,
  /// cвязанная с соотвествующей ориентацией входных данных
  /// </summary>
  public sealed class ScanOrient
  {
	// Выходные данные - ориентация системы координат и тип упаковки
	/// <summary>Y - вверх</summary>
	public const int YUp=78;
	/// <summary>Z-up для Ralvivik2</summary>
	public const int ZUp_v2=66;
	/// <summary>Z-up для Ralvivik1</summary>
	public const int ZUp_v1=38;

	/// <summary>Из ориентации "хорошей" структУры ТЕШГ
	/// produces x,y,z согласно _or
	/// (-1,+3)*(1,+3)*(-1,+3)
	/// </summary>
	/// <returns>_c* in [0...2]; _s* in [-1,1]
	/// _or = _c[x]*2 + (_s[x]> 0?0:1; _c[y]*2 + (_s[y]> 0?0:1); _c[z]*2 + (_s[z]> 0?0:1)
	/// </returns>
	public static void Unpack(int _or, out int _cx, out int _sx,
		out int _cy, out int _sy, out int _cz, out int _sz)
	{
		// Reads mixed radix 3,2,3,2,3,2 from the low end: an axis index, then a sign bit where 0
		// means +1. For example, YUp=78 gives axes 0,1,2, all with sign +1.
		_cx =_or%3; _or/=3;	_sx= 1-((_or&1)<<1); _or>>= 1;
		_cy =_or%3; _or/=3;	_sy= 1-((_or&1)<<1); _or>>= 1;
		_cz =_or%3; _or/=3;	_sz= 1-((_or&1)<<1);
	}

	/// <summary>Из свойств структуры в ориентацию</summary>
	/// <param name="_zup">Z-oriented grid</param>
	/// <param name="_v2">версия настройки</param>
	public static int Get(bool _zup, bool _v2)
	{return	_zup?(_v2?ZUp_v2:ZUp_v1):YUp;
	}
}
}
