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
/// —четчик бит
/// </summary>
public class BitStream
{
byte[]    buf; // Ѕуфер
int     ptr; // ”казатель в буфере
int     sh;  // —двиг в буфере
int     len; // ƒлина буфера, в байтах
uint    last; // “екущий 32-битный фрагмент
bool    ovfl; // ќшибка переполнени¤

/// <summary>
/// —брос в начало буфера
/// </summary>
void Restart()
{
ptr = 0;
sh = 32;
last = 0;
}

/// <summary>
/// ¬ход: buf - буфер, start - смещение в буфере до данных, len - длина данных
/// </summary>
public BitStream(byte[] _buf, int _start, int _len)
{
len = _len;
buf = _buf;
ptr = _start;
sh = 32;
last = 0;
ovfl = false;
}

void NextBuf()
{
if( !ovfl )
	{
	ovfl = true;
	LogWin.Default.Log.WriteLine("*** BitStream -- compressed section corrupted");
	LogWin.Default.LogEx.WriteLine("*** BitStream -- compressed section corrupted");
	}
ptr = 0; // ѕовтор из начала
}

/// <summary>
/// „тение пор¤дка nb бит. ¬ход: nb - длина в битах <= 32
/// </summary>
public unsafe int Read(int nb)
{
if( nb == 0 )
   return 0;
// Bits still left in last plus the new word; d > 0 means the request crosses into the next 32-bit
// word.
int d = (nb + sh - 32);
int a = 0;
if( d > 0 )
	{
	if( sh != 32 )
		a = (int)((last << sh) >> (32-nb));
	nb = d;
	// Fewer than 4 bytes left: NextBuf logs once and rewinds ptr to 0, so corrupt input yields
	// junk values rather than an exception.
	if( ptr > len-4 )
		NextBuf();
	fixed(byte * b = buf)
		last = *(uint*)(b+ptr);
	ptr += 4;
	sh = 0;
	}

d = sh;
sh += nb;
a += (int)((last << d) >> (32-nb));
return a;
}

}

} // namespace
