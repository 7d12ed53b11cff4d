using System;

namespace melvania.lib.Gen {
/// <summary>Работа с битовыми полями</summary>
public class BitStream
{
	// Input
	byte[]			buf;

	// Состояние декодирования
	int			ptr;		// указатель в буфере
	int			sh;			// кол-во неиспользованных битов в last
	int			len;		// длина кодируемой области буфера
	uint		last;		// последнее прочитанное слово из буфера
	bool		ovfl;	// Была попытка за конец потока

	public BitStream( byte[] _buf, int _start, int _len)
	{
		len = _len;
		buf	= _buf;
		ptr	= _start;
		sh	= 32;
		last = 0;
		ovfl = false;
	}
	void Restart()
	{
		ptr  = 0;
		sh	 = 32;
		last = 0;
	}


	/// <summary>продолжить чтение следующего буфера</summary>
	unsafe void NextBuf()
	{
		if( !ovfl)
		{
			ovfl = true;
			LogWin.Default.Log . WriteLine( "*** BitStream -- compressed section corrupted");
			LogWin.Default.LogEx . WriteLine( "*** BitStream -- compressed section corrupted");
		}
		ptr = 0;
	}

	/// <summary>Читает nb бит</summary>
	unsafe public int Read( int nb)
	{
		if( nb == 0) return 0;
		// k > 0 means the field runs past the current word. For example, sh=28, nb=8 takes the 4
		// remaining bits as the high part, loads the next word and reads 4 more bits from its top.
		int	k = nb + sh - 32;
		int	i = 0;

		if( k > 0)
		{
			if( sh != 32)
				i = ( int)( last << sh >> (32-nb));
			nb = k;
			// Past the end, NextBuf rewinds ptr to 0 and logs corruption only once per stream.
			// Decoding then continues from the buffer start.
			if ( ptr > len-4) NextBuf();
			fixed( byte* b = buf)
			{
				// Words are read in machine byte order and consumed from the most significant bit,
				// matching BitWStream.
				last = *( uint*)( b+ptr);
				ptr += 4;
				sh = 0;
			}
		}
		
		k = sh;
		sh += nb;
		i += ( int)( last << k >> (32-nb));
		return i;
	}
}

/// <summary>Работа с битовыми полями на запись</summary>
public class BitWStream
{
	byte[]		buf;
	int			LBuf;
	int			ptr;
	int			sh;
	int			last;

	public BitWStream( byte[] _buf, int bstart)
	{
		buf		= _buf;
		// The length is rounded down to whole words so a 4-byte store never runs past the array.
		LBuf		= buf.Length & ~3;
		ptr		= bstart;
		last		= 0;
		sh		= 32;
	}

	public int Count { get { return ptr;}}
	/// <summary>Write 0 <= nb <= 32 bits</summary>
	public unsafe void Write( int val, int nb)
	{
		// Masking keeps stray high bits out of neighbouring fields. nb=32 is skipped because C#
		// masks the shift count, so 1 << 32 is 1.
		if( nb < 32)	val &= ( 1 << nb)-1;
		sh -= nb;
		if( sh < 0)
		{
			// This field straddles two words. Its high -sh bits close this word; after sh += 32,
			// the shift on the last line keeps only its low bits.
			if( sh > -32)	last |= ( int)(( uint)val >> -sh);
			fixed( byte* bp = buf)
			{
				*( int*)(bp+ptr) = last;
			}
			ptr  += 4;
			if( ptr > LBuf - 4) 
			{ 
				ptr = 0; 
				throw new Exception( "Compressed stream overflow");
			}
			last = 0;
			sh  += 32;
		}
		last |= val << sh;
	}

	/// <summary>Closes the process of stream creation</summary>
	/// Returns an address following the last sctream byte
	public unsafe int Close()
	{
		// A partly filled word is flushed, so the returned offset is always bstart plus a multiple
		// of 4.
		if( sh != 32)
		{
			fixed( byte* bp = buf)
			{
				*( int*)(bp+ptr) = last;
			}
			ptr += 4;
		}
		return ptr;
	}
}

/// <summary>Read struct</summary>
public struct BinRead
{
	/// <summary>Number of bits</summary>
	public int NB;
	/// <summary>Range high bits</summary>
	public int XK;
	/// <summary>Range low bits</summary>
	public int XL;

	/// <summary>Смещение S1 прибавляется к старшему полю для
	///	использования симметрии.
	/// </summary>
	int S1;

	/// <summary>блок чтения</summary>
	public BinRead( int g)
	{
		unsafe {
			// g packs NB, XK and XL as signed bytes 0..2 in machine byte order.
			sbyte* a = stackalloc sbyte[4];
			*(int*)a = g;
			NB = *a;
			XK = *(a+1);
			XL = *(a+2);
		}
		// S1 is half of 2^XK - 2^XL, rounded up. For example, XK=8 and XL=4 give 120.
		S1 = ( ( 1 << XK) - ( 1 << XL));
		S1 = ( S1 + 1) / 2;
	}


	/// <summary>Read from input stream</summary>
	public int Cvt( BitStream a) { return Cvt( a, NB);}
	/// <summary>Sign extend the lowest bits</summary>
	public static int SLowBits( int a, int n)
	{
		n = 32 - n;
		// For example, with n=4, 0xF becomes -1 and 0x7 stays 7.
		return (int)(a << n) >> n;
	}
	/// <summary>декодирование</summary>
	int Cvt( BitStream a, int nb)
	{
		if( NB == 0) return 0;
		int i;
		if( nb > NB) nb = NB;
		// A nonzero XK-XL bit prefix means the coarse form. A zero prefix escapes to nb raw bits,
		// where a raw zero stands for Int32.MinValue.
		if( ( i = a.Read( XK-XL)) != 0)
		{
			
			i = SLowBits(
						( ( int)i << XL)+ a.Read( XL) + S1, XK);
		}
		else
		{
			i = a.Read( nb);
			if( i == 0)
			{
				i = Int32.MinValue;
			}
		}
		return i;
	}
}


public class VarCprRead
{
	/// <summary>Кол-во бит на грубую компоненту</summary>
	public int NHBit;
	/// <summary>Кол-во бит на мелкую компоненту</summary>
	public int NLBit;
	/// <summary>Счетчик снижений</summary>
	int Cntr;
	/// <summary>Кол-во бит для текущей компоненты</summary>
	public int NCpr;
	/// <summary>Окно v2-v1</summary>
	int	VL, VMask, VLMask;
	/// <summary>Кол-во прочитанных отсчетов</summary>
	public int NSample;
	/// <summary>Число прочитанных битов</summary>
	public long NTotalBits;
	/// <summary>CPR statistics</summary>
	public int[] CStat;

	/// <summary>Report cpr to this port(base|cpr)</summary>
	public static int NPORT = 16;

	///<summary>Constructor</summary>
	public VarCprRead(int NH, int _NCpr) : this(NH,0, _NCpr)
	{
	}

	///<summary>Constructor</summary>
	public VarCprRead(int NH, int NL, int _NCpr)
	{
		NHBit = NH;
		NLBit = NL;
		Cntr = 0;
		NCpr = _NCpr;
		// This default matches the writer's starting NCpr.
		if( NCpr == 0 && NPORT != 0) NCpr = NHBit - 3;
		InitMargins();
		NSample = 0;
		NTotalBits = 0;
		CStat = new int[33];
	}

	void InitMargins()
	{
		VL = ( NCpr == 0) ? 2 : 5 << ( NCpr-1);
		VMask = 3 << NCpr;
		VLMask= ( 1 << ( NHBit-NCpr))-1;
	}
	public int Read( BitStream bs)
	{
		NSample ++;
		int i = bs.Read( NCpr+2);
		NTotalBits += NCpr+2;
		// A zero top pair in the first NCpr+2 bits marks an escape: the low NCpr bits are the high
		// part of a full NHBit value, and NHBit-NCpr more bits follow. Otherwise the field holds
		// s+VL. For example, with NCpr=2, VL is 10 and s in [-6,6) arrives as 4..15.
		if( ( i & VMask) == 0)
		{
			i = ( i << NHBit-NCpr)+( bs.Read( NHBit-NCpr) & VLMask);
			NTotalBits += NHBit-NCpr;
		}
		else
			i -= VL;
		i = i << 32 - NHBit >> 32 - NHBit;
		Cntr ++;
		if( NPORT != 0)
		{
			if( Cntr == NPORT)
			{
				int j = bs.Read( 1);
				NTotalBits ++;
				if( j != 0) 
				{
					j = bs.Read( 1);
					NTotalBits ++;
					if( j == 0)
						NCpr --;
					else
						NCpr ++;
					InitMargins();
				}
				// This keeps NCpr in [0, NHBit-2], which CStat and the shifts rely on.
				NCpr = System.Math.Max( 0, System.Math.Min( NCpr, NHBit-2));
				CStat[NCpr] ++;
				Cntr = 0;
			}
		}
		// The NLBit fine bits come back as zeros.
		return i << NLBit;
	}
}

public class VarCprWrite
{
	int NHBit;
	int Cntr;
	public int NCpr;

	int VL, VH;
	// Границы окна выгодного для портового этапа при уменьшении на 1 шаг
	int VL0, VH0;
	/// <summary>
	/// Stat0 estimates the bits saved by one step lower precision. It gains 1 per sample that would
	/// still fit and loses the escape cost NHBit-NCpr per sample that would not.
	/// </summary>
	int Stat0;
	// Границы окна выгодного для портового этапа при увеличении на 1 шаг
	int VL1, VH1;
	/// <summary>
	/// Stat1 loses 1 per in-window sample, for the extra bit. It gains NHBit-NCpr-1 per escape that
	/// the wider window would avoid.
	/// </summary>
	int Stat1;

	public VarCprWrite(int NH)
	{
		NHBit = NH;
		Cntr = 0;
		NCpr = NHBit-3;
		InitMargins();
	}

	void InitMargins()
	{
		init( NCpr, out VL, out VH);
		init( NCpr-1, out VL0, out VH0);
		init( System.Math.Min( NCpr+1, NHBit-3), out VL1, out VH1);
		Stat0 = Stat1 = 0;
	}

	/// <summary>
	/// A negative nc gives an empty window, so no sample counts as fitting it. nc=0 gives the
	/// window [-1,2).
	/// </summary>
	void init( int nc, out int vl, out int vh)
	{
		if( nc < 0)
		{
			vl = vh = 0;
			return;
		}
		if( nc == 0)
		{
			vl = -1;
			vh = 2;
			return;
		}
		vh = 3 << nc-1;
		vl = -vh;
	}
	public void Write( BitWStream bw, int s)
	{
		if( s >= VL && s < VH) 
		{
			// В покрытом базовом окне - нет смысла квантовать грубее
			Stat1 --;
			if( s >= VL0 && s < VH0)
				Stat0 ++;
			else
				Stat0 -= NHBit - NCpr;
			// The value s-VH, masked to NCpr+2 bits, equals s+VL as the reader sees it. Its top
			// pair is never zero, so it cannot look like an escape.
			bw.Write( s-VH, NCpr+2);
		}
		else
		{
			if( s >= VL1 && s < VH1)
				Stat1 += NHBit - NCpr-1;
			bw.Write( 0, 2);
			bw.Write( s, NHBit);
		}
		Cntr ++;
		if( Cntr == VarCprRead.NPORT)
		{
			// This must emit exactly the one or two bits that VarCprRead.Read consumes every NPORT
			// samples, or the two streams fall out of step.
			if( ( Stat0 > 0 && NCpr != 0) || ( Stat1 >= 0 && NCpr != NHBit-3))
			{
				bw.Write( 1, 1);
				if( Stat0 > Stat1) 
				{
					bw.Write( 0, 1); // Уменьшить
					NCpr --;
				}
				else
				{
					bw.Write( 1, 1);
					NCpr ++;
				}
			}
			else
				bw.Write( 0, 1); // ничего не менять
			Cntr = 0;
			if( NCpr < 0 || NCpr > NHBit-3) // for Debug
				throw new System.Exception( String.Format
							( "Wrong NCpr={0}: Stat0={1}, Stat1={2}", NCpr, Stat0, Stat1));
			InitMargins();
		}
	}
}

}
