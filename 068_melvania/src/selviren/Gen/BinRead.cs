using System.Windows;
using System.Windows.Interop;
#region Подключение System

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;
#endregion

namespace melvania.lib.Gen
{
/// <summary>
/// „итает расширенные значени¤ NB бит из bitstream.
/// XK-XL - количество старших бит дл¤ чтени¤ последовательного кода
/// NB-XK - количество бит дл¤ равномерного чтени¤ младших бит значени¤
/// </summary>
public struct BinRead
{
public int NB;
public int XK;
public int XL;
int S1;

/// <summary>
/// Cчитывает из bitstream очередное значени¤
/// </summary>
public int Cvt( BitStream a ) { return Cvt(a,NB); }

/// <summary>
/// Sign-extends the low n bits; e.g. SLowBits(0b110, 3) = -2.
/// </summary>
public static int SLowBits( int a, int n )
{
n = 32 - n;
return (a<<n)>>n;
}

int Cvt( BitStream a, int nb )
{
if( NB == 0 )
   return 0;
if( nb > NB ) nb = NB;

// A non-zero top part marks the sequential code; zero switches to a plain nb-bit value.
int q = a.Read(XK-XL);
if( q != 0 )
   { // ѕоследовательный код, продолжаетс¤ старший компонент значени¤
   q = SLowBits( (q<<XL) + a.Read(XL) + S1, XK );
   }
else
   {
   q = a.Read( nb );
   // A zero raw value is returned as int.MinValue, a marker that callers must tell apart from real
   // data.
   if( q == 0 )
      q = int.MinValue;
   }
return q;
}

} // end struct BinRead

} // namespace
