/*
 * Describes each DSP register address by one RI byte and converts addresses to and from names.
 * Info maps each address from 0 to 255 to an RI value. Its low nibble is the value kind that
 * DspConvert uses to pick scaling or enum and flag names; 0x10 is RO, 0x20 is Tolerance and the
 * top two bits give the motor. Motor registers fill two 80-address blocks starting at M0 and M1
 * and are named M0_ or M1_ plus an RM member, while other addresses are named G_ plus an RG
 * member. Units and ErrDesc give DspConvert its suffixes and error text, and CheckInfo and
 * DumpInfo write table checks and contents to the console.
 */
using System;
using System.Collections.Generic;
//
//  The 'Info' array consist data
//

namespace melvania.sc.DspInfo
{
	//---------------------------
	[Flags]
	public enum RI : byte
	{
		/// <summary>
		/// Values 0x00 to 0x0F form one kind number in the low nibble, not independent flags, and
		/// Info entries spell kinds as ORs of these names. RI.M0 alone has kind Number, V20|RO
		/// keeps kind 0x08, and Angle|V20 = 0x01|0x08 = 0x09 is CMD.
		/// </summary>
		Number			= 0x00,
		/// <summary>
		/// Its Factor is circle/360 raw counts per degree; examples are TANG and ANG.
		/// </summary>
		Angle			= 0x01,
		/// <summary>
		/// Its Factor is loop period × circle; VELTOL and CVELTOL add Tolerance to it.
		/// </summary>
		Speed			= 0x02,
		/// <summary>
		/// Info writes it as Angle|Speed (0x03), for example ACC, and its Factor equals the one for
		/// Speed.
		/// </summary>
		Acceleration	= 0x03,
		/// <summary>
		/// Written alone, for example TIMEOUT and KEEPTIME; its Factor is 2 divided by the loop
		/// period.
		/// </summary>
		Time			= 0x04,
		/// <summary>
		/// Info writes it as Angle|Time (0x05), for example global CUR and CURMAX.
		/// </summary>
		Current			= 0x05,
		/// <summary>
		/// Written as Speed|Time (0x06) in the motor blocks, for example OVC, CURLIM and CURMAX;
		/// its Factor scales it differently from Current.
		/// </summary>
		CurrentM		= 0x06,
		/// <summary>
		/// Written as Angle|Speed|Time (0x07), for example global V12.
		/// </summary>
		V12				= 0x07,
		/// <summary>
		/// Both voltage kinds and both current kinds have fixed Factors that ignore circle and
		/// motor.
		/// </summary>
		V20				= 0x08,
		/// <summary>
		/// Written as Angle|V20 (0x09) on each motor's CMD register, which CheckInfo tests.
		/// </summary>
		CMD				= 0x09,
		/// <summary>
		/// Written as Speed|V20 (0x0A), for example global STATUS.
		/// </summary>
		GST				= 0x0A,
		/// <summary>
		/// Written as Angle|Speed|V20 (0x0B), for example motor STATUS.
		/// </summary>
		ST				= 0x0B,
		/// <summary>
		/// Written as Time|V20 (0x0C), for example AFLAGS.
		/// </summary>
		AF				= 0x0C,
		/// <summary>
		/// Written as Angle|Time|V20 (0x0D), for example ERROR; ToStr adds its ErrDesc text.
		/// </summary>
		ERR				= 0x0D,
		/// <summary>
		/// Written as Speed|Time|V20 (0x0E), for example ACCEL; its Factor is the loop period
		/// squared × circle × 1024.
		/// </summary>
		AccelM			= 0x0E,
		/// <summary>
		/// Also the mask that Kind() applies; as a kind it has no unit and no description.
		/// </summary>
		Kind			= 0x0F,

		/// <summary>
		/// Sits above the kind nibble, so it never changes what Kind() returns.
		/// </summary>
		RO				= 0x10,

		/// <summary>
		/// Makes FromUnit square the scaled value and multiply it by 1000, and ToUnit reverses
		/// this.
		/// </summary>
		Tolerance		= 0x20,

		/// <summary>
		/// Motor bits: MNum gives 0 for M0 and 1 for M1, and MLoop picks the loop period from them.
		/// </summary>
		M0				= 0x40,
		M1				= 0x80,
		/// <summary>
		/// Masks both motor bits; an entry with neither bit is global, and MLoop throws for it.
		/// </summary>
		Axis			= 0xc0,
	}
	//------------------------------------------------------
	public static class DspDesc
	{
		/// <summary>
		/// Motor 0 spans addresses 20 to 99 and motor 1 spans 100 to 179, 80 addresses each; ME is
		/// the first address past both blocks.
		/// </summary>
		public const int M0 = 0x14; // motor 0 registers
		public const int M1 = 0x64; // motor 1 registers
		public const int ME = 0xB4; // end	of motor registers
        //-------------------------
		public static int[] Pairs = new int[] { 26, 30, 59, 92, 95, 106, 110, 139, 172, 175 };
        //-------------------------
        public static bool IsPair(int reg)
        {
            // A linear search; each M1 address in Pairs is an M0 address plus 80 (M1 − M0), for
            // example 26 and 106.
            return Array.IndexOf(Pairs, reg) >= 0;
        }

        public static bool IsFraction(int reg)
        {
            // True only for 26, 92, 106 and 172, which are all in Pairs: two M0 addresses and the
            // same two plus 80.
            switch (reg)
            {
                case 26:
                case 92:
                case 106:
                case 172:
                    return true;
                default:
                    return false;
            }

        }
        //-------------------------
        public static RI Kind(this RI ri)
		{
			// Drops the RO, Tolerance and motor bits, so Speed|Tolerance|M0 (0x62) gives Speed
			// (0x02).
			return ri & RI.Kind;
		}
		//----------------------------
		public static bool IsTolerance(this RI ri)
		{
			// Tolerance is independent of kind, so any kind may carry it; in Info it appears on
			// Speed and Angle entries.
			return (ri & RI.Tolerance) != 0;
		}
		//----------------------------
		public static bool IsConvertible(this RI ri)
		{
			// Every kind except Number counts, including the 0x0F value.
			return ri.Kind() != RI.Number;
		}
		//----------------------------
		public static bool IsFalgs(this RI ri)
		{
			// These are the kinds DspConvert prints as '+'-joined bit names; IsBits adds CMD to
			// them.
			switch (ri.Kind())
			{
				case RI.GST:
				case RI.ST:
				case RI.AF:
				return true;
				default: return false;
			}
		}
		//----------------------------
		public static bool IsBits(this RI ri)
		{
			switch (ri.Kind())
			{
				case RI.GST:
				case RI.ST:
				case RI.AF: 
				case RI.CMD:
				return true;
				default: return false;
			}
		}
		//----------------------------
		public static int AxisNum(this RI ri)
        {
            switch (ri.Kind())
            {
            	case RI.Angle:
            	case RI.Speed:
            	case RI.Acceleration:
            	case RI.AccelM:
            		// The top two bits minus one: M0 gives 0, M1 gives 1, no motor bit gives -1
            		// and both bits give 2. Non-axis kinds return -1.
            		return ((int)(ri & RI.Axis) >> 6)-1;
            	default:
            		return -1;
            }
        }
        //----------------------------
		public static int MNum(this RI ri)
        {
			// Unlike AxisNum, both motor bits set give -1 here.
			switch (ri & RI.Axis)
			{
				case RI.M0: return 0;
				case RI.M1: return 1;
				default: return -1;
			}
        }
        //----------------------------
		public static int MNum(int x)
        {
        	// Works on addresses: 20 to 99 gives 0 and 100 to 179 gives 1, while globals,
        	// addresses from 180 up and negatives give -1.
        	if (x >= M0 && x < M1) return 0;
			if (x >= M1 && x < ME) return 1;
			return -1;
        }
        //----------------------------
		public static RM MReg(int x, int m)
        {
        	// Gives the offset inside the block, so 29 with m 0 and 109 with m 1 both give (RM)9;
        	// any other m gives (RM)(-1).
        	if (m == 0) return (RM)(x - M0);
			if (m == 1) return (RM)(x - M1);
        	return (RM)(-1);
        }
        //-----------------------------------------------------------------------------------`---------------------------
		public static string RegName(int x)
		{
			var m = MNum(x);
			// Motor ranges are tried first, so an RG value from 20 to 179 is never shown as G_. An
			// RM offset with no member prints as its number.
			if (m >= 0) return String.Format("M{0}_{1}", m, MReg(x, m));
			if (Enum.IsDefined(typeof(RG), x)) return String.Format("G_{0}", (RG)x);
			// Globals with no RG member get an empty name.
			return "";
		}
		//----------------------------
		public static bool NameToReg(string s, out int res)
		{
			// The name needs exactly one '_'. The prefix is compared after ToUpper and the member
			// without regard to case, and Enum.TryParse also accepts digits, so "m0_5" gives 25.
			var ss = s.Split('_');
			if (ss.Length != 2) { res = 0; return false; }
			RM m;
			switch (ss[0].ToUpper())
			{
				case "M0":
					if (!Enum.TryParse<RM>(ss[1], true, out m)) break;
					res = (int)m + M0;
					// An M0 offset of 80 or more would reach motor 1's block, so it fails.
					if (res >= M1) { res = 0; return false; }
					return true;
				case "M1":
					if (!Enum.TryParse<RM>(ss[1], true, out m)) break;
					res = (int)m + M1;
					return true;
				case "G":
					RG g;
					if (!Enum.TryParse<RG>(ss[1], true, out g)) break;
					res = (int)g;
					return true;
			} 
			// Unknown prefixes and members that fail to parse end here with res 0.
			res = 0; return false;
		}
		//----------------------------
		public static string GetUnit(this RI ri)
		{
			// Units has 16 entries in RI kind order; the suffix is appended when printing and must
			// end the text when parsing. CMD and the flag kinds list "enum" and "flags" here, but
			// DspConvert handles those kinds by name without reading Units.
			return Units[(int)ri.Kind()];
		}
		//----------------------------
		public static string[] Units = new string[]
		{
			"", 		//RI.Number
			"deg", 		//RI.Angle 
			"rps", 		//RI.Speed
			"rps2", 	//RI.Acceleration
			"s", 		//RI.Time
			"A", 		//RI.Current
			"A", 		//RI.CurrentM
			"V", 		//RI.V12
			"V", 		//RI.V20
			"enum",		//RI.CMD
			"flags",	//RI.GST
			"flags",	//RI.ST
			"flags", 	//RI.AF
			"",			//RI.Err
			"rps2",		//RI.AccelM
			"",			//RI.Kind
		};
		/// <summary>
		/// Holds the text DspConvert.ToStr adds after the ERR name; every ERR member has an entry.
		/// </summary>
		public static Dictionary<ERR, string> ErrDesc = new Dictionary<ERR, string>()
		{
			{ ERR.NONE, "No error" },      
			{ ERR.GOVC, "Global over current" },   
			{ ERR.GUNDV12, "12 V power supply under voltage" },
			{ ERR.GUNDV20, "20 V power supply under voltage" },  
			{ ERR.OVC, "Motor over current" }, 
			{ ERR.FLT, "Motor driver fault indicated" }, 
			{ ERR.OVT, "Motor driver over temperature" }, 
			{ ERR.UNKNOWN, "Unknown command" },   
			{ ERR.VMAX, "Maximum velocity exceeded" }, 
			{ ERR.TIMEOUT, "Time out" },  
			{ ERR.VEL, "Target velocity is zero or out of limits" },  
			{ ERR.ACC, "Acceleration isn’t positive" },   
			{ ERR.SIGN, "Velocity is of wrong sign" },   
			{ ERR.INIT, "Initialization isn’t done" }, 
			{ ERR.ROTVEL, "ROTVEL is zero" }, 
			{ ERR.SFORCE, "SFORCE is zero or too large" },  
			{ ERR.STALL, "Failed status not cleared" }, 
			{ ERR.TANG, "Target angle out of range" },  
			{ ERR.BUSY, "Changing velocity while acceleration/deceleration" },
			{ ERR.ANG, "Angle encoder contradicts to Hall transitions" },  
			{ ERR.WPROT, "Write attempt to protected register" }, 
			{ ERR.NHNIDX, "Neither Hall nor index is available" },
			{ ERR.VUNSAFE0, "VMAX limit exceeded (check 0)" }, 
			{ ERR.VUNSAFE1, "VMAX limit exceeded (check 1)" }, 
			{ ERR.VUNSAFE2, "VMAX limit exceeded (check 2)" }, 
			{ ERR.VUNSAFE3, "VMAX limit exceeded (check 3)" }, 
			{ ERR.VUNSAFE4, "VMAX limit exceeded (check 4)" },
		};
		//----------------------------
		public static RI[] Info = new RI[]
		{
			RI.CMD, 												//	0	CMD
			RI.Speed	|RI.V20	|RI.RO,								//	1	STATUS
			RI.Current, 											//	2	OVC
			RI.V12,     											//	3	UNDV12
			RI.V20,     											//	4	UNDV20
			RI.Angle	|RI.Time	|RI.RO,  						//	5	CUR
			RI.Angle	|RI.Speed	|RI.Time	|RI.RO,  			//	6	V12
			RI.V20	|RI.RO,     									//	7	V20
			RI.Angle	|RI.Time	|RI.RO,  						//	8	CURS
			RI.Angle	|RI.Speed	|RI.Time	|RI.RO,  			//	9	V12S
			RI.V20	|RI.RO,     									//	10	V20S
			RI.RO,      											//	11	VERSION
			RI.Angle	|RI.Time	|RI.V20	|RI.RO,  				//	12	ERROR
			RI.Angle	|RI.Time	|RI.RO,  						//	13	CURMAX
			RI.Number,  											//	14
			RI.Number,  											//	15
			RI.Number,  											//	16
			RI.Number,  											//	17
			RI.Number,  											//	18
			RI.Number,  											//	19
			RI.Angle	|RI.V20	|RI.M0,								//	20	CMD
			RI.Angle	|RI.Speed	|RI.V20	|RI.RO,					//	21	STATUS
			RI.M0,  												//	22	ANGMAX
			RI.M0,  												//	23	POLES
			RI.M0,  												//	24	PHASE4
			RI.M0,  												//	25	HALLMAP
			RI.Speed	|RI.M0,										//	26	TVELL
			RI.Speed	|RI.M0,  									//	27	TVELH
			RI.Angle	|RI.Speed	|RI.M0,  						//	28	ACC
			RI.Angle	|RI.M0,  									//	29	TANG
			RI.Angle	|RI.M0,										//	30	TRAVL
			RI.Angle	|RI.M0,  									//	31	TRAVH
			RI.M0,  												//	32	ROTVEL
			RI.M0,  												//	33	FORCE
			RI.M0,  												//	34	SFORCE
			RI.Time		|RI.M0,  									//	35	TIMEOUT
			RI.M0,  												//	36	KVEL
			RI.M0,  												//	37	KANG
			RI.M0,  												//	38	KINT
			RI.Speed	|RI.M0,  									//	39	VDMAX
			RI.M0,  												//	40	FDEC
			RI.M0,  												//	41	MFDEC
			RI.M0,  												//	42	ACTTAB
			RI.Time		|RI.V20	|RI.M0,  							//	43	AFLAGS
			RI.Speed	|RI.Tolerance	|RI.M0,						//	44	VELTOL
			RI.Speed	|RI.M0,										//	45	VELZERO
			RI.Angle	|RI.M0,  									//	46	POSTOL
			RI.M0,  												//	47	MAXSTEPS
			RI.Angle	|RI.RO	|RI.M0,  							//	48	ANG
			RI.Angle	|RI.RO	|RI.M0,  							//	49	ANGTRJL
			RI.Angle	|RI.RO	|RI.M0,  							//	50	ANGTRAJ
			RI.Speed	|RI.RO	|RI.M0,  							//	51	VELM
			RI.RO	|RI.M0,  										//	52	VELTRJL
			RI.Speed	|RI.RO	|RI.M0,  							//	53	VELTRAJ
			RI.RO	|RI.M0,  										//	54	INT
			RI.RO	|RI.M0,  										//	55	RFORCE
			RI.RO	|RI.M0,											//	56	CFORCE
			RI.Speed	|RI.RO	|RI.Tolerance	|RI.M0,  			//	57	CVELTOL
			RI.Angle	|RI.RO	|RI.Tolerance	|RI.M0,  			//	58	CPOSTOL
			RI.Angle	|RI.RO	|RI.M0,  							//	59	TOGOL
			RI.RO	|RI.M0,  										//	60	TOGOH
			RI.RO	|RI.M0,  										//	61	FMAX
			RI.RO	|RI.M0,  										//	62	HALL
			RI.Angle	|RI.RO	|RI.M0,  							//	63	ANGSTOP
			RI.Angle	|RI.RO	|RI.M0,  							//	64	ANGSTART
			RI.Speed	|RI.M0,										//	65	VMAX
			RI.Speed	|RI.M0,										//	66	VLIM
			RI.Speed	|RI.Time	|RI.M0,  						//	67	OVC
			RI.Speed	|RI.Time	|RI.M0,  						//	68	CURLIM
			RI.Speed	|RI.Time	|RI.RO	|RI.M0,  				//	69	CUR
			RI.Speed	|RI.Time	|RI.RO	|RI.M0,  				//	70	CURS
			RI.RO	|RI.M0,  										//	71	CNT
			RI.RO	|RI.M0,  										//	72	NPHASE
			RI.Angle	|RI.RO	|RI.M0,  							//	73	INDANG
			RI.M0,  												//	74	PWM0
			RI.M0,  												//	75	PWM1
			RI.M0,  												//	76	PWM2
			RI.Speed	|RI.Time	|RI.M0,  						//	77	CURMAX
			RI.RO	|RI.M0,  										//	78	ANGERR
			RI.RO	|RI.M0,  										//	79	PHASE
			RI.Speed	|RI.Time	|RI.V20	|RI.RO	|RI.M0,  		//	80	ACCEL
			RI.M0,  												//	81	KACC
			RI.RO	|RI.M0,  										//	82	AVRACC
			RI.Number,												//	83
			RI.M0,  												//	84	RFDEC
			RI.Angle	|RI.M0,  									//	85	HALLCOR
			RI.Angle	|RI.RO	|RI.M0,  							//	86	HALLANG
			RI.M0,  												//	87	FLIMIT
			RI.M0,  												//	88	INDTOL
			RI.RO	|RI.M0,  										//	89	INDERR
			RI.RO	|RI.M0,  										//	90	VELERR
			RI.M0,  												//	91	VELMAX
			RI.Speed	|RI.RO	|RI.M0,  							//	92	VELL
			RI.Speed	|RI.RO	|RI.M0,  							//	93	VEL
			RI.M0,  												//	94	WVEL
			RI.Angle	|RI.RO	|RI.M0,  							//	95	TOGOXL
			RI.RO	|RI.M0,  										//	96	TOGOXH
			RI.Time	|RI.RO	|RI.M0,  								//	97	ESTTIME
			RI.Angle	|RI.Time	|RI.V20	|RI.RO	|RI.M0,  		//	98	ERROR
			RI.Time	|RI.M0,											//	99	KEEPTIME
			RI.Angle	|RI.V20	|RI.M1,  							//	100	CMD
			RI.Angle	|RI.Speed	|RI.V20	|RI.RO	|RI.M1,  		//	101	STATUS
			RI.M1,  												//	102	ANGMAX
			RI.M1,  												//	103	POLES
			RI.M1,  												//	104	PHASE4
			RI.M1,  												//	105	HALLMAP
			RI.Speed	|RI.M1,  									//	106	TVELL
			RI.Speed	|RI.M1,  									//	107	TVELH
			RI.Angle	|RI.Speed	|RI.M1,  						//	108	ACC
			RI.Angle	|RI.M1,  									//	109	TANG
			RI.Angle	|RI.M1,  									//	110	TRAVL
			RI.Angle	|RI.M1,  									//	111	TRAVH
			RI.M1,  												//	112	ROTVEL
			RI.M1,  												//	113	FORCE
			RI.M1,  												//	114	SFORCE
			RI.Time		|RI.M1,  									//	115	TIMEOUT
			RI.M1,  												//	116	KVEL
			RI.M1,  												//	117	KANG
			RI.M1,  												//	118	KINT
			RI.Speed	|RI.M1,  									//	119	VDMAX
			RI.M1,  												//	120	FDEC
			RI.M1,  												//	121	MFDEC
			RI.M1,  												//	122	ACTTAB
			RI.Time		|RI.V20	|RI.M1,  							//	123	AFLAGS
			RI.Speed	|RI.Tolerance	|RI.M1,						//	124	VELTOL
			RI.Speed	|RI.M1,  									//	125	VELZERO
			RI.Angle	|RI.M1,  									//	126	POSTOL
			RI.M1,  												//	127	MAXSTEPS
			RI.Angle	|RI.RO	|RI.M1,  							//	128	ANG
			RI.Angle	|RI.RO	|RI.M1,  							//	129	ANGTRJL
			RI.Angle	|RI.RO	|RI.M1,  							//	130	ANGTRAJ
			RI.Speed	|RI.RO	|RI.M1,  							//	131	VELM
			RI.RO	|RI.M1,  										//	132	VELTRJL
			RI.Speed	|RI.RO	|RI.M1,  							//	133	VELTRAJ
			RI.RO	|RI.M1,  										//	134	INT
			RI.RO	|RI.M1,  										//	135	RFORCE
			RI.RO	|RI.M1,  										//	136	CFORCE
			RI.Speed	|RI.RO	|RI.Tolerance	|RI.M1,  			//	137	CVELTOL
			RI.Angle	|RI.RO	|RI.Tolerance	|RI.M1,  			//	138	CPOSTOL
			RI.Angle	|RI.RO	|RI.M1,  							//	139	TOGOL
			RI.RO	|RI.M1,  										//	140	TOGOH
			RI.RO	|RI.M1,  										//	141	FMAX
			RI.RO	|RI.M1,  										//	142	HALL
			RI.Angle	|RI.RO	|RI.M1,  							//	143	ANGSTOP
			RI.Angle	|RI.RO	|RI.M1,  							//	144	ANGSTART
			RI.Speed	|RI.M1,										//	145	VMAX
			RI.Speed	|RI.M1,										//	146	VLIM
			RI.Speed	|RI.Time	|RI.M1,  						//	147	OVC
			RI.Speed	|RI.Time	|RI.M1,  						//	148	CURLIM
			RI.Speed	|RI.Time	|RI.RO	|RI.M1,  				//	149	CUR
			RI.Speed	|RI.Time	|RI.RO	|RI.M1,  				//	150	CURS
			RI.RO	|RI.M1,  										//	151	CNT
			RI.RO	|RI.M1,  										//	152	NPHASE
			RI.Angle	|RI.RO	|RI.M1,  							//	153	INDANG
			RI.M1,  												//	154	PWM0
			RI.M1,  												//	155	PWM1
			RI.M1,  												//	156	PWM2
			RI.Speed	|RI.Time	|RI.M1,  						//	157	CURMAX
			RI.RO	|RI.M1,  										//	158	ANGERR
			RI.RO	|RI.M1,  										//	159	PHASE
			RI.Speed	|RI.Time	|RI.V20	|RI.RO	|RI.M1,  		//	160	ACCEL
			RI.M1,  												//	161	KACC
			RI.RO	|RI.M1,  										//	162	AVRACC
			RI.Number,												//	163
			RI.M1,  												//	164	RFDEC
			RI.Angle	|RI.M1,  									//	165	HALLCOR
			RI.Angle	|RI.RO	|RI.M1,  							//	166	HALLANG
			RI.M1,  												//	167	FLIMIT
			RI.M1,  												//	168	INDTOL
			RI.RO	|RI.M1,  										//	169	INDERR
			RI.RO	|RI.M1,  										//	170	VELERR
			RI.M1,  												//	171	VELMAX
			RI.Speed	|RI.RO	|RI.M1,  							//	172	VELL
			RI.Speed	|RI.RO	|RI.M1,  							//	173	VEL
			RI.M1,  												//	174	WVEL
			RI.Angle	|RI.RO	|RI.M1,  							//	175	TOGOXL
			RI.RO	|RI.M1,  										//	176	TOGOXH
			RI.Time	|RI.RO	|RI.M1,  								//	177	ESTTIME
			RI.Angle	|RI.Time	|RI.V20	|RI.RO	|RI.M1,  		//	178	ERROR
			RI.Time	|RI.M1,											//	179	KEEPTIME
			//-------------------------------------------------------------------------------------------------			
			RI.Number, 	RI.Number, 	RI.Number,  	RI.Number,						//	180 - 183
			RI.Number, 	RI.Number,  RI.Number, 		RI.Number,						//	184 - 187
			RI.Number,  											//	188	STALLCNT
			RI.Number, 												//	189	STALL
			RI.RO, 													//	190	CNT
			RI.Number,  											//	191 CERRCNT
			RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO,	//	192 - 199 ADC0-7
			RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO, RI.RO,	//	200 - 207 ADC8-15
			RI.RO,  												//	208 TMPLOW
			RI.Number, 												//	209
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	210 - 213
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	214 - 217
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	218 - 221
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	222 - 225
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	226 - 229
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	230 - 233
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	234 - 237
			RI.Number, 	RI.Number,  							//	238 - 239
			RI.RO,													//	240 DEBUG0
			RI.RO, RI.RO, RI.RO, RI.RO, RI.RO,						//	241 - 245 DEBUG1-5
			RI.Number,  											//	246	SPI
			RI.RO,  												//	247	SPICNT
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	248 - 251 SENDMASK0-3
			RI.Number, 	RI.Number, 	RI.Number, 	RI.Number, 		//	252 - 255 SENDMASK4-7
		};

		//-------------------------------------
		public static void DumpInfo()
		{
            // Writes each Info entry with its address, its RegName (empty for unnamed globals) and
            // its RI value, first as hex of the byte and then as the enum's text.
            var len = Info.Length;
            Console.WriteLine("Info count: {0}", len);
      		for (int i = 0; i < len; ++i)
            {
                Console.WriteLine("{0} ({1}): 0x{2:X} ({2})", i, RegName(i), Info[i]);
            }
		}
		//-------------------------------------
		private static void CheckDesc(RI v, RI e, string msg)
		{
			// Reports a mismatch and returns; nothing is thrown.
			if (v == e) return;
			Console.WriteLine("Invalid {0} description: {1}, expected {2}", msg, v, e);
		}
		//-------------------------------------
		public static void CheckInfo()
		{
			// Info is indexed by address, so it must hold 256 entries; a wrong length is only
			// reported.
			if (Info.Length != 256)
			{
				Console.WriteLine("Invalid Info length: {0}", Info.Length);
			}
			// Spot checks compare whole bytes. The entries at M0+RM.CMD and M1+RM.CMD must be kind
			// CMD with their own motor bit, and four globals must be exactly RO or Number.
			CheckDesc(Info[M0+(int)RM.CMD], RI.Angle|RI.V20|RI.M0, "M0 CMD");
			CheckDesc(Info[M1+(int)RM.CMD], RI.Angle|RI.V20|RI.M1, "M1 CMD");
			CheckDesc(Info[(int)RG.CNT], RI.RO, "G CNT");
			CheckDesc(Info[(int)RG.DEBUG0], RI.RO, "G DEBUG0");
			CheckDesc(Info[(int)RG.SPI], RI.Number, "G SPI");
			CheckDesc(Info[(int)RG.SPICNT], RI.RO, "G SPICNT");
		}
		//---------------------------
	}
}
