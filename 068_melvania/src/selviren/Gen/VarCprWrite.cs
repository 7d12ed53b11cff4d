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
/// Сжимает процессом варьирования префикс, выделяемый из сжимаемого значения
/// Выход - поток BitWStream
/// </summary>
public class VarCprWrite
{
int  NHBit;     // Число значимых бит в выходном значении, заданное пользователем

int  Cntr;      // Счетчик отработанных значений

public int NCpr = 0;     // Размер префикса!!!

int VL, VH;     // Редактируемые границы

int VL0, VH0;   // NCpr-1
int Stat0;

int VL1, VH1;   // NCpr+1
int Stat1;

/// <param name="NH"> Число значимых бит </param>
public VarCprWrite(int NH)
{
NHBit = NH;
Cntr = 0;
// Start prefix; VarCprRead starts from the same value when its _NCpr is 0.
NCpr = NHBit-3;
InitMargins();
}

void InitMargins()
{
init(NCpr,   out VL,  out VH);
init(NCpr-1, out VL0, out VH0);
init(Math.Min(NCpr+1,NHBit-3), out VL1, out VH1);
Stat0 = Stat1 = 0;
}

void init(int nc, out int vl, out int vh)
{
if( nc < 0 )
	{
	vl = vh = 0;
	return;
	}
if( nc == 0 )
	{
	vl = -1;
	vh = 2;
	}
else
	{
	// Short-code range is [-vh, vh); e.g. nc=2 gives -6..5.
	vh = 3*(1<<(nc-1));
	vl = -vh;
	}
}

/// <summary>
/// Выполняет запись значения в bitstream
/// </summary>
public void Write(BitWStream bw, int s)
{
if( s >= VL && s < VH )
	{
	// Stat1 and Stat0 are running costs of a wider or narrower prefix; each hit costs one bit more
	// with a longer prefix.
	Stat1--;
	if( s >= VL0 && s < VH0 )
		Stat0++;
	else
		Stat0 -= NHBit-NCpr;
	// s-VH always lies in [-2*VH, 0), so its top two bits are never 00 and stay apart from the
	// escape code.
	bw.Write(s-VH, NCpr+2);
	}
else
	{
	if( s >= VL1 && s < VH1 )
		Stat1 += NHBit-NCpr-1;
	// Escape 00 followed by the full value; a reader with this NCpr sees the 00 as top bits of the
	// prefix field.
	bw.Write(0, 2);
	bw.Write(s, NHBit);
	}
Cntr++;
if( Cntr == VarCprRead.NPORT ) 
	{
	// Runs only every NPORT values, matching the point where VarCprRead reads the flag.
	if( (Stat0 > 0 && NCpr != 0) || (Stat1 >= 0 && NCpr != NHBit-3) )
		{
		bw.Write(1, 1);
		if( Stat0 > Stat1 )
			{
			bw.Write(0, 1);
			NCpr--;
			}
		else
			{
			bw.Write(1, 1);
			NCpr++;
			}
		}
	else
		bw.Write(0, 1);
	Cntr = 0;
	// NCpr must stay in 0..NHBit-3; leaving it throws before the margins are rebuilt.
	if( NCpr < 0 || NCpr > NHBit-3 )
		throw new Exception(string.Format("Wrong NCpr={0}: Stat0={1}, Stat1={2}",NCpr,Stat0,Stat1));
	InitMargins();
	}
}

} // end class VarCprWrite

} // namespace
