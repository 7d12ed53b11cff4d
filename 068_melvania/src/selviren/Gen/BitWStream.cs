using System;
using System.Windows;
using System.Windows.Interop;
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
/// «аписывает в бинарный поток.
/// </summary>
public class BitWStream
{
byte[]    buf;
int       LBuf;
int     ptr;
int     sh;
int     last;

public BitWStream(byte[] _buf, int bstart)
{
buf = _buf;
// Rounded down to a multiple of 4 so every word store fits; e.g. Length 10 gives LBuf 8.
LBuf = buf.Length & -4;
ptr = bstart;
last = 0;
sh = 32;
}

/// <summary>
/// «аписывает в поток значение nb младших бит параметра val
/// </summary>
public unsafe void Write( int val, int nb )
{
// Clears bits above nb so a negative val does not spill into bits already in last.
if( nb < 32 )
	val &= (1<<nb)-1;
sh -= nb;
if( sh < 0 )
	{
	// Word overflowed: the high bits of val end this word, and the low -sh bits go into the next.
	last |= (int)((uint)val >> -sh);
	fixed(byte * b = buf)
		*(int*)(b+ptr) = last;
	ptr += 4;
	// Running to where the next word would pass LBuf raises an exception; data already written is left in buf.
	if( ptr > LBuf - 4 )
		{
		ptr = 0;
		throw new Exception( "Compressed stream overflow" );
		}
	last = 0;
	sh += 32;
	}
last |= val << sh;
}

/// <summary>
/// ‘ормировка: должна вызыватьс¤ после записи последней информации !!!
/// </summary>
public unsafe int Close()
{
// A partly filled word is written out whole, so Count after Close is always a multiple of 4 past
// bstart.
if( sh != 32 ) 
	{
	fixed(byte * b = buf)
		*(int*)(b+ptr) = last;
	ptr += 4;
	}
return ptr;
}

public int Count { get { return ptr; } }
}

} // namespace
