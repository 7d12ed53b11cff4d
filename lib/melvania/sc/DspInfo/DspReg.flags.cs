/*
 * Names the command codes and the bit masks behind CMD, ST, GST, AF and IND words. DspConvert
 * parses and prints CMD values by member name, and ST, GST and AF values as '+'-joined single-bit
 * names.
 */
using System;
/*
// The meaningfull masks of some global register for cmd line
*/

namespace melvania.sc.DspInfo
{
	//---------------------------
	public enum CMD
	{
		// Command
		NOP		= 0x00,
		SRESET	= 0x40,
		CLRERR  = 0x50,

		RUN		= 0x01,
		STOP	= 0x02,
		ABORT 	= 0x03,

		SPHASE = 0x10,
		ROTATE = 0x20,
		ROTIND1 = 0x21,
		ROTPOS = 0x23,
		ROTFIX = 0x30,
		HALIND = 0x31,

		CLRSTAT = 0x51,
		CLRIND = 0x52,

		BYPASS = 0x60,
	}
	//----------------------------
	[Flags]
	public enum ST
	{
		UNDEFINED=0,
		READY  	= 0x0001,
		OK     	= 0x0002,
		
		INDEX1 	= 0x0004,
		HALLEDGE= 0x0008,  
		INITOK  = 0x0010,
		ON     	= 0x0020,
		STOP    = 0x0040,
		ACC     = 0x0080,
		RUN     = 0x0100,
		DCC     = 0x0200,
		UNIT    = 0x0400,
		KEEP	= 0x0800,
		NOIND	= 0x1000,
		EDGEOK	= 0x2000,
		STALL	= 0x4000,
		MSTALL	= 0x8000,
		CURLIM	= 0x10000,
		VLIM	= 0x20000,

		BADCMD	= 0x40000,
		/// <summary>
		/// MWARN covers bits 16 to 23, including CURLIM, VLIM and BADCMD; FlagsToStr never prints
		/// such multi-bit names, only their single bits.
		/// </summary>
		MWARN	= 0xFF0000,

		ANGERR	= 0x4000000,
		VMAX	= 0x8000000,
		TIMEOUT	= 0x10000000,
		HARDF	= 0x20000000,
		FAIL 	= 0x40000000,
		/// <summary>
		/// MFAIL covers bits 24 to 29 (ANGERR, VMAX, TIMEOUT and HARDF) but not FAIL at bit 30.
		/// </summary>
		MFAIL 	= 0x3F000000,
	}
	//----------------------------
	[Flags]
	public enum GST 
	{
		// global status
		GOVC	= 0x0001,
		UNDV12 	= 0x0002,
		UNDV20 	= 0x0004,
		/// <summary>
		/// GFAIL, M0FAIL and M1FAIL each span one byte of global status, and FAIL spans all three
		/// bytes.
		/// </summary>
		GFAIL  	= 0x00FF,
		OVC0   	= 0x0100,
		FLT0   	= 0x0200,
		OVT0   	= 0x0400,
		M0FAIL 	= 0xFF00,
		OVC1   	= 0x010000,
		FLT1   	= 0x020000,
		OVT1   	= 0x040000,
		M1FAIL 	= 0xFF0000,
		FAIL   	= 0xFFFFFF,
	}
	//----------------------------
	[Flags]
	public enum AF
	{
		ZERO3     = 0x0001,
		COILSWAP  = 0x0002,
		ASYMPWM	  = 0x0004,
		NOHALL    = 0x0008,
		FHALL     = 0x0010,

		KEEP      = 0x0020,
		NOIND     = 0x0040,
		INDOK     = 0x0080,
		USEXILANG = 0x0100,

		/// <summary>
		/// Bit 0x0200 has no name, so FlagsToStr prints it as "?".
		/// </summary>
		PULSE 		= 0x0400,
		AFTERSTALLANG  = 0x0800,
		NOSTALLACTION =  0x1000,
		VCHECK 		= 0x2000,
	}
	//----------------------------
	[Flags]
	public enum IND : int 
	{
        /// <summary>
        /// MASK covers bits 0 to 25; the other members are single bits above it, and bit 26 has no
        /// name.
        /// </summary>
        MASK    = 0x03FFFFFF,
        FIRST   = 0x08000000,
        SKIP    = 0x10000000,
        INDEX   = 0x20000000,
        DIR     = 0x40000000,
    }
}
