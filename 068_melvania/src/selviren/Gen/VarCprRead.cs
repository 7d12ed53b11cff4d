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
/// „итает на декомпресию данные, записанные сжимателем VarCprWrite.
/// –абота: NHBit - «начимое число бит число в промежуточной последовательности,
/// Cntr - —четчик числа прочитанных отсчетов, NPORT - задает интервал перестройки
/// </summary>
public class VarCprRead
{
public int NHBit;      // «начимых бит в сыром значении
public int NLBit;      // ƒополнительных нулевых бит (добавл¤¤ютс¤ с низких разр¤дов)
int  Cntr;    // —четчик отсчетов после последнего изменени¤ схемы
public int  NCpr;    // “екущий размер безнакового префикса
int  VL;      // Ќаименьшее чило в переменной части
int  VMask;   // ћаска переменной части кода
int  VLMask;  // ћаска переменной части кода

public int   NSample;   // Number of reads
public long  NTotalBits;// Total read bits
public int[] CStat;     // Compress setting statistics

public VarCprRead(int NH, int _NCpr) : this(NH, 0, _NCpr)
{}

/// <summary>
/// _NCpr: если !=0 - фиксированна¤ начальна¤ длина преф, если ==0 - обычный режим
/// </summary>
public VarCprRead(int NH, int NL, int _NCpr)
{
NHBit = NH;
NLBit = NL;
Cntr = 0;
// In adaptive mode the prefix starts at NHBit-3, the same start VarCprWrite uses; the two must
// stay in step.
NCpr = (_NCpr == 0 && NPORT != 0) ? NHBit - 3 : _NCpr;
InitMargins();
NSample = 0;
NTotalBits = 0;
CStat = new int[33];
}

void InitMargins()
{
// Offset of short codes; NCpr=2 gives VL=10, so a short code s maps back to s-10.
VL    = NCpr == 0 ? 2 : 5*(1<<(NCpr-1));
VMask = 3<<NCpr;
VLMask = (1<<(NHBit-NCpr))-1;
}

/// <summary>
/// „тение одного значени¤ sample из потока bs
/// </summary>
public int Read(BitStream bs)
{
NSample++;

int s = bs.Read(NCpr+2);
NTotalBits += NCpr + 2;
// Both top bits zero is the escape: the NCpr bits just read are the high part of a full NHBit-bit
// value.
if( (s & VMask) == 0 )
	{
	s = (s << (NHBit-NCpr)) + (bs.Read(NHBit-NCpr) & VLMask);
	NTotalBits += NHBit-NCpr;
	}
else
	s -= VL;
// Sign-extends to NHBit bits.
s = (s << (32-NHBit)) >> (32-NHBit); // acc. NHBit

Cntr++;

// Every NPORT samples the writer leaves a flag bit, and a direction bit when the flag is set;
// reading must follow the same order.
if( NPORT!=0 && Cntr == NPORT )
	{
	int q = bs.Read(1);
	NTotalBits++;
	if( q != 0 ) // было полное устаревание
		{
		q = bs.Read(1);
		NTotalBits++;
		if( q == 0 ) // 0 -> занижение prefix
			NCpr--;
		else
			NCpr++;
		InitMargins();
		}
	// Clamped to 0..NHBit-2 because the writer may drift outside; CStat counts each prefix length
	// in use.
	NCpr = Math.Max(0, Math.Min(NCpr, NHBit-2));
	CStat[NCpr]++;
	Cntr = 0;
	}
return s << NLBit;
}

public static int NPORT = 16;
}


} // namespace
