/*
 * Converts 32-bit DSP register values to and from printable text, choosing the form by the RI kind
 * DspDesc gives each register. Unit kinds are scaled by Factor, which uses circle (raw counts per
 * 360 degrees) and the per-motor period from MLoop, and they carry a suffix from DspDesc.Units.
 * CMD and ERR values use enum names, while ST, GST and AF values use '+'-joined flag names.
 * FromUnit and ToUnit undo each other.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Text;

namespace melvania.sc.DspInfo
{
	//-  Static helper for Dsp value <-> string printable conversions.
	//--------------------------------------------------------------------------------------------------------------------
	public static class DspConvert
	{
		/// <summary>
		/// Indexed by kind through GetDesc, so the order must follow the RI values 0x00 to 0x0F.
		/// </summary>
		public static string[] Desc = new string[] 
		{
			"",									// RI.Number
			"angle (e.g. 30deg)",				// RI.Angle 
			"velocity (e.g 1.5rps)",			// RI.Speed
			"acceleration (e.g 0.5rps2)",		// RI.Acceleration
			"time (e.g. 0.5s)",					// RI.Time
			"current (e.g. 0.5A)",				// RI.Current
			"current (e.g. 0.5A)",				// RI.CurrentM
			"voltage (e.g. 11.5V)",				// RI.V12
			"voltage (e.g. 19.5V)",				// RI.V20
			"command name", 					// RI.CMD 
			"combination of status bits names",	// RI.GST
			"combination of status bits names",	// RI.ST
			"combination of algorithm flags names", // RI.AF
			"", 								// RI.Err
			"acceleration (e.g 0.5rps2)",		// RI.AccelM
			"", 								// RI.Kind
		};
		//----------------------------
		public static bool FromStr(this RI ri, string s, out uint res, int circle)
		{
			// A failed name parse falls through to Number, which returns false with res 0, so
			// Number registers never parse here.
			switch (DspDesc.Kind(ri))
			{
				case RI.CMD : 
					if (EnumFromStr<CMD>(s, out res)) return true;
					goto case RI.Number;
				case RI.GST :
					if (FlagsFromStr<GST>(s, out res)) return true;
					goto case RI.Number;
				case RI.ST :
					if (FlagsFromStr<ST>(s, out res)) return true;
					goto case RI.Number;
				case RI.AF :
					if (FlagsFromStr<AF>(s, out res)) return true;
					goto case RI.Number;
				case RI.ERR :
					if (EnumFromStr<ERR>(s, out res)) return true;
					goto case RI.Number;
				case RI.Number :
					res = 0; 
					return false;
				default:			
					double v;
					// The text must end in the kind's unit: "30deg" on an Angle with circle 3600
					// gives 30 × 10 = 300.
					if (UnitsFromStr(s, out v, ri.GetUnit()))
					{
						// Rounds to the nearest integer; a negative result is kept as its
						// two's-complement bit pattern.
						res = ToInt(FromUnit(ri, v, circle));
						return true;
					}
					goto case RI.Number;				
			}
		}
		//----------------------------
		public static double FromUnit(this RI ri, double v, int circle)
		{
			// Tolerance values are squared and multiplied by 1000, so 2 with factor 1 stores 4000;
			// the square root in ToUnit undoes this.
			var res = v*ri.Factor(circle);
			if (ri.IsTolerance()) res *= res * 1000;
			return res;
		}
		//----------------------------
		public static double Factor(this RI ri, int circle) 
		{
			// Raw counts per unit. Time gives 2/0.0002 = 10000 on M0 and 2/0.004 = 500 on M1, and
			// Speed on M1 with circle 3600 gives 14.4. MLoop throws for registers without motor
			// bits.
			switch (ri.Kind())
			{
				default: return 1;
				case RI.Number: return 1;
				case RI.Angle: return circle/360.0;
				case RI.Speed: 
				case RI.Acceleration: return MLoop(ri)*circle;
				case RI.Time: return 2/MLoop(ri);
				case RI.Current: return 512689;
				case RI.CurrentM: return 1.35243e6;
				case RI.V12: return 300000;
				case RI.V20: return 155000;
				case RI.AccelM: 
					var ml = MLoop(ri);
					return ml*ml*circle*1024;
			}
		}
		//----------------------------
		public static string ToStr(this RI ri, uint v, int circle)
		{
			// ERR appends its ErrDesc text, so 101 gives "OVC: Motor over current"; a CMD or ERR
			// value with no name gives null from Enum.GetName.
			switch (DspDesc.Kind(ri))
			{
				default: return UnitsToStr(ToUnit(ri, ToDouble(v), circle), DspDesc.GetUnit(ri));
				case RI.Number: return "";
				case RI.CMD: return EnumToStr<CMD>(v);
				case RI.GST: return FlagsToStr<GST>(v);
				case RI.ST: return FlagsToStr<ST>(v);
				case RI.AF: return FlagsToStr<AF>(v);
				case RI.ERR:
					string s = EnumToStr<ERR>(v);
					string d;
					if (DspDesc.ErrDesc.TryGetValue((ERR)v, out d)) return String.Format("{0}: {1}", s, d);
					return s;
			}
		}
		//----------------------------
		public static double ToUnit(this RI ri, double v, int circle)
		{
			var res = v;
			if (ri.IsTolerance()) res = Math.Sqrt(res/1000);
			return res/ri.Factor(circle);
		}
		//-----------------------------------------------------------------------------------`---------------------------
		public static string GetDesc(this RI ri)
		{
			return Desc[(int)ri.Kind()];
		}
		//----------------------------
		public static uint ToInt(double v)
		{
			// Math.Round sends midpoints to the even neighbour, so 2.5 gives 2.
			return unchecked((uint)(long)Math.Round(v));
		}
		//----------------------------
		public static double ToDouble(uint v)
		{
			// Reads the bits as signed, so 0xFFFFFFFF prints as -1.
			return (int)v;
		}
		//----------------------------
		public static double MLoop(RI ri)
		{
			// M0 alone gives 0.0002, and M1 or both bits give 0.004.
			switch (ri & RI.Axis)
			{
				case RI.Number: throw new ApplicationException("Internal error: control loop period undefined for global register");
				case RI.M0: return 0.2/1000;
				default: return 4.0/1000;
			}
		}
		//-----------------------------------------------------------------------------------------------------------
		public static bool EnumFromStr<TEnum>(string s, out uint res) where TEnum: struct
		{
			TEnum v;
			if (Enum.TryParse<TEnum>(s, true, out v))
			{
				res = Convert.ToUInt32(v);
				return true;
			}
			res = 0;
			return false;
		}
		//----------------------------
		public static string EnumToStr<TEnum>(uint v)
		{
			return Enum.GetName(typeof(TEnum), v);
		}
		//----------------------------
		public static bool FlagsFromStr<TEnum>(string s, out uint res) where TEnum : struct
		{
			// FlagsToStr writes zero as "[]", so that text parses back to 0.
			if (s == "[]")
			{
				res = 0; 
				return true;
			}
			// One bad '+' part fails the whole text with res 0. "READY+OK" for ST gives 0x3, and
			// "" fails as an empty name.
			var ss = s.Split('+');
			uint rr = 0;
			foreach (var ii in ss)
			{
				TEnum v;
				if (!Enum.TryParse<TEnum>(ii, true, out v))
				{
					res = 0; 
					return false;
				}
				rr |= Convert.ToUInt32(v);
			}
			res = rr; 
			return true;
		}
		//----------------------------
		public static string FlagsToStr<TEnum>(uint v)
		{
			if (v == 0) return "[]";
			var sb = new StringBuilder();
			// Bits are looked up one at a time from bit 31 down, so ST 0x3 prints "OK+READY",
			// multi-bit names never appear and unnamed bits show as "?".
			var mask = 0x80000000u;
			for (int i = 0; i < 32; ++i)
			{
				if ((v&mask) != 0)
				{
					var name = Enum.GetName(typeof(TEnum), mask) ?? "?";
					if (sb.Length > 0) sb.Append('+');
					sb.Append(name);
				}
				mask >>= 1;
			}
			return sb.ToString();
		}
		//-----------------------------------------------------------------------------------`---------------------------
		public static string CheckUnits(string s, string units)
		{
			// The suffix match ignores case and must leave some text: "30DEG" gives "30", but
			// "deg" alone gives null.
			if (!s.EndsWith(units, StringComparison.InvariantCultureIgnoreCase)) return null;
			var res = s.Substring(0, s.Length-units.Length);
			return res == "" ? null : res;
		}
		//----------------------------
		public static bool UnitsFromStr(string s, out double res, string units)
		{
			var ss = CheckUnits(s, units);
			if (ss == null) { res = 0; return false; }
			// The decimal point must be '.'; exponents and surrounding spaces are accepted, so "
			// 0.5 A" reads as 0.5.
			if (!Double.TryParse(ss, NumberStyles.Float, CultureInfo.InvariantCulture, out res)) { res = 0; return false; }
			return true;
		}
		//----------------------------
		public static string UnitsToStr(double v, string units)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}{1}", v, units);
		}
		//-----------------------------------------------------------------------------------`---------------------------
	}
}
