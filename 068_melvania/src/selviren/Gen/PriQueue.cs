using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using DevHelper;
using norlania.Ras;
using Picture;
using LUtil;
using norlania.bs20.doc;
using norlania.lib.math;

namespace melvania.lib.Gen
{
public struct PriQItem
{
public float  val;
public int    ind;

public PriQItem( double v, int i )
{
val = (float)v;
ind = i;
}
}

public class MemPriQItem : MemX<PriQItem>
{
public MemPriQItem( int n ) : base(n)
{}

protected override unsafe int ElSize()
{
return sizeof(PriQItem);
}

protected override object Alloc(int n)
{
return new PriQItem[n];
}

} // end MemPriQItem


/// <summary>
/// Priority queue класс
/// </summary>
public class PriQueue
{
/// <summary>
/// Вектор элементов с приоритетом и индексом
/// </summary>
MemX<PriQItem>  ArrH;
/// <summary>
/// Текущая ёмкость массива
/// </summary>
int         L0;
/// <summary>
/// Актуальная длина
/// </summary>
int         L;

public PriQueue( int _L0 )
{
L0 = _L0;
L = 0;
ArrH = new MemPriQItem(L0);
}

/// <summary>
/// Добавление элемента
/// </summary>
public void Put( double v, int d )
{
// Full: capacity doubles and items are copied; a failed allocation is logged and rethrown with the
// queue unchanged.
if( L == L0 )
	{
	try
		{
		L0 *= 2;
		MemPriQItem NewH = new MemPriQItem(L0);
		for( int i = 0;  i < L;  i++ )
			NewH[i] = ArrH[i];
		ArrH = NewH;
		}
	catch( Exception )
		{
		LogWin.Default.Log.WriteLine("PriQueue failed: L={0}", L );
		LogWin.Default.Log.Flush();
		throw;
		}
	}
// Sift-up of a min-heap: parents larger than v move down until v fits.
int N = L++;
while( N > 0 )
	{
	int  p = (N-1) / 2;
	PriQItem  a = ArrH[p];
	// >= stops at an equal parent, so equal priorities do not overtake earlier ones on the way up.
	if( v >= a.val )
		break;
	ArrH[N] = a;
	N = p;
	}
ArrH[N] = new PriQItem(v,d);
}

/// <summary>
/// Возвращает индекс ec, удаляя его из пирамиды(очереди)
/// </summary>
public int Get()
{
double w;
return Get( out w );
}

/// <summary>
/// Возвращает индекс и вес ec, удаляя их из пирамиды(очереди)
/// </summary>
public int Get( out double w )
{
// Empty queue returns -1 with w = 0; callers must check for -1.
w = 0;
if( L == 0 )
	return -1;
int d = ArrH[0].ind;
// val is a float, so w has only single precision.
w = ArrH[0].val;
L--;
if( L == 0 )
	return d; // Пирамида опустошена

int p = 0;
// The last item fills the hole left at the root and sifts down from it.
double v = ArrH[L].val;
for(;;)
   {
   int q = 2 * p + 1; // Номер ветви с меньшим приоритетом
   if( q >= L )
      break;              // Ветвей нет
   PriQItem a = ArrH[q]; // Вес ветви
   if( q < L-1 )
      { // Есть вторая ветвь
      PriQItem b = ArrH[q+1]; // Вес второй ветви
      // Picks the smaller child so the min-heap order holds.
      if( a.val > b.val )
	{
        q++;
        a = b;
	}
      }
   if( v <= a.val )
      break;
   ArrH[p] = a;
   p = q;
   }
ArrH[p] = ArrH[L];
return d;
}

/// <summary>
/// Возвращает число записанных элементов
/// </summary>
public int Count { get { return L; } }

} // end class PriQueue
} // namespace
