/*
 * Holds the frequency setup for a scan: one main frequency, integer dividers and synthesizer
 * multipliers, flags for which generators are on, and convolution window parameters. Setter
 * methods only store integers. Getters derive each frequency as MainFrequency divided by a
 * divider, scaled by multipliers for the high-frequency synthesizers. Consistency methods check
 * window lengths against periods and dividers, and the warning methods list pairs of frequencies
 * that coincide. FreqStateLHH_Ex also builds a packed bit table for its low-frequency signal, from
 * a hex string or from the sign of a sum of sines. Callers must set dividers before reading
 * frequencies, and set at least one convolution before reading WindowLength.
 */
using System;
using melvania.sc.ScanStreaming;


using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Two low-frequency channels, A and B. Each has a reference divider, an active flag, a
	/// generator flag and one convolution, and its frequency is MainFrequency / divider while the
	/// channel is active.
	/// </summary>
	public class FreqStateLL : IFStateLL, IFreqStateSetterLL
	{
		#region Fields
		
		int m_RDA;
		int m_RDB;
		bool m_LA_Active;
		bool m_LB_Active;
        bool m_GeneratorA_Active;
        bool m_GeneratorB_Active;


		/// <summary>
		/// Stays null until SetLFAConvParams is called; WindowLength and TestConsistencyStrict both
		/// treat null as "not configured".
		/// </summary>
		ConvParameters m_LAConv;
		ConvParameters m_LBConv;

		
		/// <summary>
		/// Set only by the constructor; there is no setter, so every derived frequency scales with
		/// this value.
		/// </summary>
		double m_MainFrequency;

        #endregion
		#region Constructors

        public FreqStateLL(double _fCr)
        {
            m_MainFrequency = _fCr;
        }

		#endregion

		#region IFState Member
		public double MainFrequency
		{
			get {return m_MainFrequency;}
		}

        public int  WindowLength
        {
            get 
            { 
                // Channel A's window wins when present; the method does not check that A and B
                // agree on the window.
                if (m_LAConv != null)
                    return m_LAConv.WindowLength; 
                else if (m_LBConv != null)
                    return m_LBConv.WindowLength;
                else
                    throw new ApplicationException("No convolution object in FreqStateLL in SeMF");
            }
        }

		#endregion
		
		#region IFreqStateSetterLL Members
		/// <summary>
		/// Both the LFA flag and the generator flag take the same value here; afterwards the
		/// GeneratorA_Active property can change the generator flag on its own.
		/// </summary>
		public void SetLowFreqAParams(int RDA, bool active)
		{
			m_RDA = RDA;
			m_LA_Active = active;
            m_GeneratorA_Active = active;
        }
		public void SetLowFreqBParams(int RDB, bool active)
		{
			m_RDB = RDB;
			m_LB_Active = active;
            m_GeneratorB_Active = active;
		}
        public void SetLFAConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC)
        {
            // The single ADC value is passed twice, filling both ADC arguments; each call replaces
            // the previous object.
            m_LAConv = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC, _ADC);
        }
        public void SetLFBConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC)
        {
            m_LBConv = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC, _ADC);
        }
		
		#endregion

		#region IFStateLL Members

		public int RefDividerA {get{return m_RDA;}}
		public int RefDividerB {get{return m_RDB;}}
		public bool LFA_Active {get{return m_LA_Active;}}
		public bool LFB_Active {get{return m_LB_Active;}}
        public bool GeneratorA_Active 
        {
            get {return m_GeneratorA_Active;}
            set {m_GeneratorA_Active = value;}
        }
        public bool GeneratorB_Active 
        {
            get {return m_GeneratorB_Active;}
            set {m_GeneratorB_Active = value;}
        }

        public IConvParameters LAConv {get {return m_LAConv;}}
        public IConvParameters LBConv {get {return m_LBConv;}}

    #endregion

		#region IFState Members
		/// <summary>
		/// An active channel passes only if its convolution exists and divider * NPeriods ==
		/// WindowLength. For example RDA 100, NPeriods 4 and WindowLength 400 pass, while
		/// WindowLength 399 fails. Inactive channels are skipped.
		/// </summary>
		public bool TestConsistencyStrict()
		{
			if (m_LA_Active)
			{
				if (m_LAConv == null || 
					m_RDA * m_LAConv.NPeriods != m_LAConv.WindowLength)
					return false;
			}
			if (m_LB_Active)
			{
				if (m_LBConv == null ||
					m_RDB * m_LBConv.NPeriods != m_LBConv.WindowLength)
					return false;
			}
			return true;
		}

		public bool TestConsistencyForScan()
		{
			// When both channels are active, the larger divider must be a multiple of the smaller.
			// For example 40 and 120 pass and 40 and 100 fail; a zero divider makes the modulo
			// throw DivideByZeroException.
			if (m_LA_Active && m_LB_Active)
			{
				int min = Math.Min(m_RDA, m_RDB);
				int max = Math.Max(m_RDA, m_RDB);
				if (max % min != 0)
					return false;
				return true;
			}
			return true;
		}

		/// <summary>
		/// This type produces no warnings, so it returns null; the other types also return null
		/// when they have nothing to report.
		/// </summary>
		public string TestConsistencyWarnings()
		{
			return null;
		}
		public bool TestConsistency(bool CheckDiv)
		{
			// The strict check always runs, but the divider check runs only when CheckDiv is true.
			if (!TestConsistencyStrict())
				return false;

			if (CheckDiv && !TestConsistencyForScan())
				return false;
			return true;
		}

		public void GetFrequencies(out double FLowA, out double FLowB)
		{
			// An inactive channel reports 0.0. An active one uses double division, for example 1e6
			// / 250 = 4000.
			if (m_LA_Active)
			{
				FLowA = m_MainFrequency/m_RDA;
			}
			else
				FLowA = 0.0;

			if (m_LB_Active)
			{
				FLowB = m_MainFrequency/m_RDB;
			}
			else
				FLowB = 0.0;
		}

		public double GetLA_Freq()
		{
			if (m_LA_Active)
				return m_MainFrequency/m_RDA;
			return 0.0;
		}
		public double GetLB_Freq()
		{
			if (m_LB_Active)
				return m_MainFrequency/m_RDB;
			return 0.0;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// A frequency state holds no resources, so closing the setter leaves nothing to release.
		/// </summary>
		public void Close()
		{
		}

		public override string ToString()
		{
			// The type name is argument {4} but is printed first.
			return string.Format(
				"Frequency State {4}: LFA {0} {1} LFB {2} {3}"
				, GetLA_Freq()
				, LFA_Active
				, GetLB_Freq()
				, LFB_Active
				,this.GetType()
				);
		}

        #endregion
    }

	/// <summary>
	/// Все, что связано с частотами.
	/// </summary>
	public class FreqStateLH_Ex : IFStateLH_Ex, IFreqStateSetterH_Ex
	{
		#region Fields
		/// <summary>
		/// Set only by the constructor; all frequencies below scale with it.
		/// </summary>
		double m_MainFrequency;

		//Parameters for synthesizer high frequency
		int		m_MH;
		/// <summary>
		/// A zero here marks the synthesizer as inactive in SetSynthParams.
		/// </summary>
		int		m_MS;
		int		m_MR;

		/// <summary>
		/// Synthesizer reference divider: HF = MainFrequency / RDA * MS / MR.
		/// </summary>
		int		m_RDA;

		//Параметры для генератора LF
		int		m_RDB;
		bool	m_LActive;

		bool	m_HActive;

		bool m_LGenEnabled=true;
		bool m_HGenEnabled=true;

		/// <summary>
		/// Four slots indexed by convolution ID; an ID outside 0..3 throws IndexOutOfRangeException
		/// in SetConvParams and GetConv.
		/// </summary>
		ConvParameters[] m_Conv;
		
		#endregion
		#region Constructors

		public FreqStateLH_Ex(double _fCr)
		{
			m_MainFrequency = _fCr;
			m_Conv = new ConvParameters[4];
		}

		#endregion
		#region IFState Member

		public double MainFrequency {get{return m_MainFrequency;}}

		public int WindowLength 
		{
			get
			{
				// Returns the window of the first filled slot in index order, and throws when all
				// four are empty.
				foreach(ConvParameters conv in m_Conv)
				{
					if (conv != null)
						return conv.WindowLength;
				}
				throw new ApplicationException("No convolution object in FreqStateLH_Ex in SeMF");

			}
		}

		#endregion

		#region IFreqStateSetterH_Ex Members
		public void SetSynthParams(int _MS, int _MH, int _MR)
		{
            // HF is active exactly when _MS is non-zero; all three multipliers are stored either
            // way.
            if (_MS == 0)
            {
                m_HActive = false;
            }
            else
            {
                m_HActive = true;
            }

			m_MH = _MH;
			m_MS = _MS;
			m_MR = _MR;
		}

		public void SetSynthDivider(int _RDA)
		{
			m_RDA = _RDA;
		}
		public void SetLowFreqParams(int _RDB, bool _active)
		{
			m_RDB = _RDB;
			m_LActive = _active;
		}

		public void SetConvParams(int _ID, 
			int _WindowLength, int _NPeriods, int _ADC0, int _ADC1)
		{
			// _ID serves both as the slot index and as the ID stored in the object.
			m_Conv[_ID] = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
		}

		#endregion

		public int FSyntS {get{return m_MS;} }
		public int FSyntH {get{return m_MH;} }
		public int FSyntR {get{return m_MR;} }

		
		public int RefDividerA {get{return m_RDA;}}
		public int RefDividerB {get{return m_RDB;}}

		public bool LFActive {get{return m_LActive;}}
		public bool HFActive {get{return m_HActive;}}

        public bool HFGenerationEnabled
        {
            get{return m_HGenEnabled;}
            set{m_HGenEnabled = value;}
        }
        public bool LFGenerationEnabled
        {
            get{return m_LGenEnabled;}
            set{m_LGenEnabled = value;}
        }

        public IConvParameters GetConv(int id)
		{
			// Returns null for a slot that was never set.
			return m_Conv[id];
		}


		public bool TestConsistencyStrict()
		{
			// The first filled slot fixes the reference window, and every other filled slot must
			// match it. For example windows 512 and 512 pass, while 512 and 256 fail.
			int checkWindow = 0;
			foreach(ConvParameters conv in m_Conv)
			{
				if (conv != null)
				{
					if (checkWindow == 0)
						checkWindow = conv.WindowLength;
					if (checkWindow != conv.WindowLength)
						return false;
				}
			}
			return true;
		}

		public bool TestConsistencyForScan()
		{
			// Always passes; only the strict window check matters for this type.
			return true;
		}

		public string TestConsistencyWarnings()
		{
			string result = "";
			// Flags an LF divider equal to the synthesizer divider, a convolution whose NPeriods *
			// RDA equals its window, and two convolutions with equal NPeriods. Such a pair is
			// reported twice, once in each order.
			if (m_LActive && m_RDB == m_RDA)
			{
				result += "Warning: LF==Synth generation freq\r\n";
			}

			foreach(ConvParameters conv in m_Conv)
			{
				if (conv != null)
				{

					if (conv.NPeriods * m_RDA == conv.WindowLength)
					{
						result += "Warning: Intermediate for Conv[" + conv.ID + "]==Synth generation freq\r\n";
					}
					
					foreach(ConvParameters conv1 in m_Conv)
					{
						if (conv1 != conv && conv1 != null && conv.NPeriods == conv1.NPeriods)
						{
							result += "Warning: Intermediates for Conv[" + conv.ID + "] and Conv[" + conv1.ID + "] are equal\r\n";
						}

					}
				}
			}
			
			if (result == "")
				return null;
			return result;
		}
		public bool TestConsistency(bool CheckDiv)
		{
			if (!TestConsistencyStrict())
				return false;

			if (CheckDiv && !TestConsistencyForScan())
				return false;
			return true;
		}

		public void GetFrequencies(out double FLow, out double FHigh)
		{
			if (m_LActive) 
			{
				FLow = m_MainFrequency/m_RDB;
			}
			else
				FLow = 0.0;

			// Computed even when HF is inactive, in which case MS is 0 and the result is 0. The
			// expression is evaluated left to right in double, for example 10e6 / 10 * 300 / 2 =
			// 150e6.
			FHigh = m_MainFrequency/m_RDA * m_MS/m_MR;
		}
		public double GetHFreqEx()
		{
			// Returns the sum when slot 2 is empty and the difference when it is filled.
			if (m_Conv[2] == null)
				return GetHFreq() + GetLFreq();
			return GetHFreq()-GetLFreq();
		}

		public double GetHFreq()
		{
			return m_MainFrequency/m_RDA*m_MS/m_MR;
		}
		public double GetLFreq()
		{
			if (m_LActive)
				return m_MainFrequency/m_RDB;
			return 0.0;
		}

		public double GetDF()
		{
			// Scaled like HF, but by (MS - MH) instead of MS.
			return m_MainFrequency/m_RDA * (m_MS - m_MH)/m_MR;
		}

		public void SetHFreq(double f)
		{
			// The MS - MH difference is kept, so GetDF stays unchanged while MS is rounded to a
			// step of Main/(RDA*MR). For example with 10e6, RDA 10 and MR 2 the step is 500000, so
			// f = 150.2e6 gives MS 300; an old pair 310/300 becomes 300/290.
			int DF = m_MS - m_MH;
			m_MS = (int)System.Math.Round(f/(m_MainFrequency/(m_RDA * m_MR)));
			m_MH = m_MS - DF;
		}

		/// <summary>
		/// A frequency state holds no resources, so closing the setter leaves nothing to release.
		/// </summary>
		public void Close()
		{
		}

		public override string ToString()
		{
			return string.Format(
				"Frequency State {4}: LF {0} {1} HF {2} {3}"
				, GetLFreq()
				, LFActive
				, GetHFreq()
				, HFActive
				,this.GetType()
				);
		}
	}

	/// <summary>
	/// Two HF synthesizers, where synth 0 has an extra divisor MK0. It also holds an LF signal
	/// stored as a packed bit table, four convolution slots, and can be copied through Clone.
	/// </summary>
	public class FreqStateLHH_Ex : IFStateLHH_Ex, IFreqStateSetterHH_Ex, ICloneable
	{
		#region Fields

		//Parameters for synthesizer high frequency
		int		m_MH0;
		int		m_MS0;
		int		m_MR0;
		/// <summary>
		/// Divides only HF0 (GetHFreq(0), GetDF, SetHFreq for synth 0); synth 1 always uses 1.
		/// </summary>
		int		m_MK0 = 1;			// for HF0 only!
		
		//Parameters for synthesizer high frequency
		int		m_MH1;
		int		m_MS1;
		int		m_MR1;

		int		m_RDA;				//Divider for RF (low frequency)

		int		m_RDB;				//Divider for LF1 and LF2
		/// <summary>
		/// A cached value refreshed by SetLowFreqParams and SetLowFreqBitSeq; the LF property
		/// returns this cache rather than recomputing it.
		/// </summary>
		double		m_LF;					//Low frequency = MainFrequency/m_RDB

		/// <summary>
		/// Bit n sits in byte n&gt;&gt;3 at position n&amp;7, lowest bit first; the table holds
		/// (length+7)/8 bytes.
		/// </summary>
		byte[]	m_bitTbl;			//bit sequence for M_RB-long low frequency

		bool	m_LActive;
		bool	m_HActive0;		// for HF0
		bool	m_HActive1;		// for HF1

		ConvParameters[] m_Conv;

		//Параметры основной частоты
		double m_MainFrequency;
		public double MainFrequency
		{
			get {return m_MainFrequency;}
		}

        public int  WindowLength
        {
            get 
            { 
                // Returns the first filled slot's window, and throws when all four are empty;
                // SetLowFrequency, UpdateInputChannelFrequency and GetFrequenceInfo all depend on
                // it.
                foreach(ConvParameters conv in m_Conv)
                {
                    if (conv != null)
                        return conv.WindowLength;
                }
                throw new ApplicationException("No convolution object in FreqStateLHH_Ex in SeMF");
            }
        }


        //Параметры низкочастотного сигнала
		int m_LFBitSequenceLength;
		int m_LFNumber;						//how many harmonics
		string m_LFGenType;					//"Frequency" or "Sequence" or "Median" 
		int[] m_LFPeriods;						//number of periods in the window   
		double[] m_LFCoefficient;				//array of coefficients
		string m_LFBitSequence;				//Bit sequence to generate
		#endregion
		#region Constructors

		public FreqStateLHH_Ex(double _fm)
		{
			m_MainFrequency = _fm;
			m_Conv = new ConvParameters[4];
		}

		/// <summary>
		/// Rebuilds the copy through the setters, so the bit table is regenerated from the stored
		/// generation parameters. Inactive synths are not replayed, so their multipliers stay zero
		/// in the copy, and m_RDB comes from SetLowFreqBitSeq.
		/// </summary>
		public object Clone()
		{
			FreqStateLHH_Ex s = new FreqStateLHH_Ex(MainFrequency);
			if (m_HActive0)
				s.SetSynthParams(0, m_MS0, m_MH0, m_MR0, m_MK0);
			if (m_HActive1)
				s.SetSynthParams(1, m_MS1, m_MH1, m_MR1, 1);
			
			s.SetSynthDivider(m_RDA);
			
			if (m_LFBitSequenceLength != 0)
				s.SetLowFreqBitSeq(m_LFBitSequenceLength, m_LFNumber, m_LFGenType, m_LFPeriods, m_LFCoefficient, m_LFBitSequence);
			
			foreach(ConvParameters conv in m_Conv)
			{
				if (conv != null)
					s.SetConvParams(conv.ID, conv.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1);
			}
			s.LFGenerationEnabled = m_LGenEnabled;
			s.HFGenerationEnabled = m_HGenEnabled;

			return s;

		}

		#endregion

		#region IFreqStateSetterHH_Ex Members


		public void SetSynthParams(int _MS, int _MH, int _MR)
		{
			// The three-argument form targets synth 0 and keeps the current MK0.
			SetSynthParams(0, _MS, _MH, _MR, m_MK0);
		}

		public void SetSynthParams(int _fn, int _MS, int _MH, int _MR, int _MK)
		{
			// _fn 0 selects synth 0 and any other value selects synth 1. MS and MH both zero only
			// clears the active flag and returns, leaving the old multipliers in place; _MK is
			// ignored for synth 1.
			if (_fn == 0)
			{
				if (_MS == 0 && _MH == 0)
				{
					m_HActive0 = false;
					return;
				}

				m_MH0 = _MH;
				m_MS0 = _MS;
				m_MR0 = _MR;
				m_MK0 = _MK;

				m_HActive0 = true;
			}
			else
			{
				if (_MS == 0 && _MH == 0)
				{
					m_HActive1 = false;
					return;
				}

				m_MH1 = _MH;
				m_MS1 = _MS;
				m_MR1 = _MR;

				m_HActive1 = true;
			}

		}

		public double UpdateSignalFrequency(double _hf)
		{
			// Synth 0 is used when active, otherwise synth 1. The target is rounded to a whole
			// multiplier, and the achieved frequency is returned. For example Main 10e6, RDA 10,
			// MR0 4, MK0 1 and _hf 2.3e6 give 9.2, rounded to 9, and return 2.25e6.
			double DF = MainFrequency/RefDividerA;

			double newHFreq;
			if (m_HActive0)
			{
				int mh = (int)System.Math.Round(_hf/DF*m_MR0*m_MK0);
				SetSynthParams(0, mh, m_MH0, m_MR0, m_MK0);
				newHFreq = DF*mh/m_MR0/m_MK0;
			}
			else
			{
				int mh = (int)System.Math.Round(_hf/DF*m_MR1);
				SetSynthParams(1, mh, m_MH1, m_MR1, 1);
				newHFreq = DF*mh/m_MR1;
			}

			return newHFreq;
		}

		public double UpdateHeterodyneFrequency(double _df)
		{
			double DF = MainFrequency/RefDividerA;

			double newHFreq;
			if (m_HActive0)
			{
				// The same rounding as UpdateSignalFrequency, applied to the heterodyne (MH)
				// position while MS is kept.
				int MDF = (int)System.Math.Round(_df/DF*m_MR0*m_MK0);
				SetSynthParams(0, m_MS0, MDF, m_MR0, m_MK0);
				newHFreq = DF*MDF/m_MR0/m_MK0;
			}
			else
			{
				int MDF = (int)System.Math.Round(_df/DF*m_MR1);
				SetSynthParams(1, m_MS1, MDF, m_MR1, 1);
				newHFreq = DF*MDF/m_MR1;
			}

			return newHFreq;

		}

		public double UpdateLowFrequency(int _n, double _lf, double _Coefficient)
		{
			// Only the "Frequency" type is updated. Harmonic _n is rounded to whole periods over
			// RDB samples and the table is regenerated, for example Main 1e6, RDB 1000 and 3.4e3
			// give 3 periods and return 3000. Other types return the negated base frequency
			// Main/RDB.
			if (m_LFGenType == "Frequency")
			{
				m_LFPeriods[_n] = (int)System.Math.Round(_lf/MainFrequency*m_RDB);
				m_LFCoefficient[_n] = _Coefficient;
				SetLowFreqBitSeq(m_RDB, m_LFPeriods.Length, "Frequency", m_LFPeriods, m_LFCoefficient, "");

				double result = MainFrequency/m_RDB*m_LFPeriods[_n];
				return result;
			}
			else
			{
				double result = MainFrequency/m_RDB;
				return -result;
			}
		}
		public double SetLowFrequency(double _lf)
		{
			// The target is clamped to at least one period per window, then stored as a single
			// harmonic with coefficient 1 over the window length. For example Main 1e6, W 1000 and
			// 2600 give 3 periods and m_LF 3000.
			if (_lf < MainFrequency/WindowLength)
				_lf = MainFrequency/WindowLength;
			
			int w = WindowLength;
			int m = (int)System.Math.Round(_lf/MainFrequency*w);
			
			SetLowFreqBitSeq(w, 1, "Frequency", new int[]{m}, new double[]{1.0}, "");

			return m_LF;
		}
		public double UpdateInputChannelFrequency(int _id, double _if)
		{
			// Slot _id must already be set, because its ADCs are reused. The frequency is rounded
			// to whole periods per window, and the achieved value is returned.
			int npers = (int)System.Math.Round(_if/MainFrequency*WindowLength);
			IConvParameters cp = GetConv(_id);

			SetConvParams(_id, WindowLength, npers, cp.ADC0, cp.ADC1);


			return MainFrequency/WindowLength*npers;
		}

		#endregion

		#region IFreqStateSetterH_Ex Members
		public void SetSynthDivider(int _RDA)
		{
			m_RDA = _RDA;
		}
		
		#endregion

		#region IFreqStateSetterLH_Ex Members
		/// <summary>
		/// Resets the LF signal to one square wave: the first RDB/2 bits are set and the rest are
		/// clear. For example RDB 10 gives byte 0 = 0x1F and byte 1 = 0. m_LF is set to Main/RDB
		/// whatever the active flag is.
		/// </summary>
		public void SetLowFreqParams(int _RDB, bool _active)
		{
			m_LF = m_MainFrequency/_RDB;
			m_LActive = _active;
			m_LFPeriods = new int[]{1};
			m_LFNumber = 1;
			m_LFCoefficient = new double[]{1.0};
			m_LFGenType = "Frequency";
			m_RDB = _RDB;
			m_LFBitSequenceLength = m_RDB;
			//Будем вычислять побитово
			int l = (_RDB+7)/8;
			m_bitTbl = new byte[l];

			//вычисление lowfrequency
			for (int n=0; n<_RDB/2; n++)
			{
				m_bitTbl[n>>3] |= (byte)(1<<(n&7));
			}


		}


        public int LFBitSequenceLength
        {
            get {return m_LFBitSequenceLength;}
            set 
            {
                // Changes only the stored length; the bit table and m_RDB are left as they were.
                m_LFBitSequenceLength = value;
            }
        }
        public string LFGenType
        {
            get{return m_LFGenType;}
            set{m_LFGenType = value;}
        }
		
		public void SetLowFreqBitSeq(int _LSeq, int _NFreq, string _GenType, int[] _NPeriods, double[] Coeffs, string BitSeq)
		{
			// The sequence length also becomes the LF divider, LF is marked active, and the table
			// is cleared before being filled. m_LF uses the first period count, or Main/_LSeq when
			// there are no periods.
			m_LFBitSequenceLength	= _LSeq;
			m_RDB		= _LSeq;
			m_LFNumber		= _NFreq;
            if (_NPeriods != null)
            {
                m_LF = MainFrequency * _NPeriods[0] / _LSeq;
            }
            else
            {
                m_LF = MainFrequency / _LSeq;
            }
			m_LActive	= true;
			int l = (_LSeq+7)/8;
			m_bitTbl = new byte[l];		//Здесь будут сформированные биты
			
			// Each hex digit gives four bits, lowest first, and other characters are skipped;
			// filling stops once at least _LSeq bits are written. For example "3" sets bits 0 and
			// 1. Periods and coefficients are not updated in this mode.
			if (_GenType == "Sequence")
			{
				//Сконвертируем битовую последовательность в массив байт
				//которые будут служить таблицей бит
				m_LFBitSequence = BitSeq.ToLower();
				m_LFGenType = "Sequence";
				int bitNumber = 0;
				string vals = BitSeq.ToLower();
				foreach(char c in vals)
				{
					int n=0;
					if (c < '0' || c>'9')
					{
						if (c>='a' && c <= 'f')
						{
							n=c-'a'+10;
						}
						else
							continue;
					}
					else
					{
						n=c-'0';
					}
					
					for (int i=0; i<4; i++)
					{
						if ((n&1) != 0)
						{
							m_bitTbl[bitNumber>>3] |= (byte)(1 << (bitNumber&7));
						}
						++bitNumber;
						n>>=1;
					}
					if (bitNumber >= _LSeq)
						return;
				}
				return;
			}
			m_LFGenType	= _GenType;
			m_LFNumber		= _NFreq;
			// The non-sequence modes require _NPeriods and Coeffs with at least _NFreq entries;
			// copies are stored, so the caller's arrays stay separate.
			m_LFPeriods		= (int[])_NPeriods.Clone();
			m_LFCoefficient = (double[])Coeffs.Clone();
			
			double [] values = new double[_LSeq];
			double epsilon = 2*Math.PI/_LSeq;

			for (int n=0; n<_LSeq; n++)
			{
                //смещаемся на полпериода - это позволяет увести
                //ложные нули из-за дискретизации
				double v = (n + 0.5318309886183791)*epsilon;
				double d = 0.0;
				for (int i=0; i<_NFreq; i++)
				{
					// Harmonic i completes _NPeriods[i] cycles over the _LSeq samples.
					d += Coeffs[i] * Math.Sin(v*_NPeriods[i]);
				}
				values[n]=d;
			}
			if (_GenType == "Median")
			{
				//Расчитаем значение как итеративное среднее
				//взвешенное интервалом, в котором знак постоянен
				for (int i=0; i<_LSeq; i++)
				{
					// At each rise from a value ≤0 to a value >0, the positive run that follows is
					// walked. The loop ends because wrap-around reaches the starting value, which
					// is ≤0.
					if ( values[i] <= 0.0 && values[(i+1)%_LSeq] >0.0)
					{
						int nseq = 1;
						double dseq = 0;
						double vseq = 0;
						while (true)
						{
							double d = values[(i+nseq)%_LSeq];
							if (d <= 0)
								break;
							dseq += d;
							vseq += d*nseq;
							++nseq;
						}
						//Средняя позиция интервала
						int ii = (int)(vseq/dseq);
						int iii = (i+ii)%_LSeq;
						m_bitTbl[(iii)>>3] |= (byte)(1 << ((iii)&7));
						if (ii < nseq-1)
						{
							iii = (iii+1)%_LSeq;
							m_bitTbl[(iii)>>3] |= (byte)(1 << ((iii)&7));
						}
					}
				}
			}
			else
			{
				//результат-амплитуда синуса в данной точке
				for (int i=0; i<_LSeq; i++)
				{
					// In the plain "Frequency" mode a bit is set wherever the sampled sum is
					// positive.
					if (values[i] > 0.0)
					{
						m_bitTbl[(i)>>3] |= (byte)(1 << ((i)&7));
					}
				}
			}
		}

        public void SetConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1)
        {
            m_Conv[_ID] = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
        }
		#endregion


		/// <summary>
		/// These properties report synth 0 when it is active, otherwise synth 1.
		/// </summary>
		public int FSyntS {	get {if (HFActive) return GetFSyntS(0); else return GetFSyntS(1);} }
		public int FSyntH {	get {if (HFActive) return GetFSyntH(0); else return GetFSyntH(1);} }
		public int FSyntR {	get {if (HFActive) return GetFSyntR(0); else return GetFSyntR(1);} }
		public int GetFSyntS(int nf)	{ if (nf == 0) return m_MS0; else return m_MS1; }
		public int GetFSyntH(int nf)	{ if (nf == 0) return m_MH0; else return m_MH1; }
		public int GetFSyntR(int nf)	{ if (nf == 0) return m_MR0; else return m_MR1; }

		/// <summary>
		/// The setter stores any value without checking it, and later HF0 calculations divide by
		/// it.
		/// </summary>
		public int FSyntK0 {get{return m_MK0;} set{m_MK0 = value;}}

		public int RefDividerA {get{return m_RDA;}}

		public int RefDividerB {get{return m_RDB;}}

		/// <summary>
		/// Returns the internal array itself, so changes made by a caller alter this state.
		/// </summary>
		public byte[] BitTbl {get{return m_bitTbl;}}


        public IConvParameters GetConv(int id)
        {
            return m_Conv[id];
        }

		public bool LFActive {get{return GetLFActive();}}
		public bool GetLFActive() {return m_LActive;}


		public bool HFActive {get{return GetHFActive(0);}}


		public bool HF1Active {get{return GetHFActive(1);}}
		public bool GetHFActive(int nf) {if (nf == 0) return m_HActive0; else return m_HActive1;}
        /// <summary>
        /// Copied by Clone but not used in any frequency calculation here.
        /// </summary>
        private bool    m_LGenEnabled=true;
        private bool    m_HGenEnabled=true;

        public bool HFGenerationEnabled
        {
            get{return m_HGenEnabled;}
            set{m_HGenEnabled = value;}
        }
        public bool LFGenerationEnabled
        {
            get{return m_LGenEnabled;}
            set{m_LGenEnabled = value;}
        }
		#region IFState Members
		public bool TestConsistencyStrict()
		{
			// The same window rule as FreqStateLH_Ex: every filled slot must share the first
			// slot's window.
			int checkWindow = 0;
			foreach(ConvParameters conv in m_Conv)
			{
				if (conv != null)
				{
					if (checkWindow == 0)
						checkWindow = conv.WindowLength;
					if (checkWindow != conv.WindowLength)
						return false;
				}
			}
			return true;
		}

		public bool TestConsistencyForScan()
		{
			return true;
		}

		public string TestConsistencyWarnings()
		{
			// The same three warning checks as FreqStateLH_Ex, again returning null when nothing
			// is found.
			string result = "";
			if (m_LActive && m_RDB == m_RDA)
			{
				result += "Warning: LF==Synth generation freq\r\n";
			}

			foreach(ConvParameters conv in m_Conv)
			{
				if (conv != null)
				{

					if (conv.NPeriods * m_RDA == conv.WindowLength)
					{
						result += "Warning: Intermediate for Conv[" + conv.ID + "]==Synth generation freq\r\n";
					}
					
					foreach(ConvParameters conv1 in m_Conv)
					{
						if (conv1 != conv && conv1 != null && conv.NPeriods == conv1.NPeriods)
						{
							result += "Warning: Intermediates for Conv[" + conv.ID + "] and Conv[" + conv1.ID + "] are equal\r\n";
						}

					}
				}
			}
			
			if (result == "")
				return null;
			return result;
		}
		public bool TestConsistency(bool CheckDiv)
		{
			if (!TestConsistencyStrict())
				return false;

			if (CheckDiv && !TestConsistencyForScan())
				return false;
			return true;
		}

		public void GetHFreq1(out double FHigh1)
		{
			double l, h;
			GetFrequencies(out l, out h, out FHigh1);
		}

		public void GetFrequencies(out double FLow, out double FHigh0)
		{
			double high1;
			GetFrequencies(out FLow, out FHigh0, out high1);
		}
		public void GetFrequencies(out double FLow, out double FHigh0, out double FHigh1)
		{
			// An inactive generator reports 0.0. HF0 is divided by MK0 and HF1 is not.
			if (m_LActive)
			{
				FLow = m_MainFrequency/m_RDB;
			}
			else
				FLow = 0.0;

			if (m_HActive0)
			{
				FHigh0 = m_MainFrequency/m_RDA * m_MS0/m_MR0/m_MK0;
			}
			else
				FHigh0 = 0.0;

			if (m_HActive1)
			{
				FHigh1 = m_MainFrequency/m_RDA * m_MS1/m_MR1;
			}
			else
				FHigh1 = 0.0;
		}
		public double GetHFreq()
		{
			return HFreq;
		}

		public double HFreq
		{
			get
			{
				// Synth 0 takes precedence when both are active.
				if (m_HActive0)
					return GetHFreq(0);
				if (m_HActive1)
					return GetHFreq(1);
				return 0.0;
			}
		}
		public double DF
		{
			get
			{
				if (m_HActive0)
					return GetDF(0);
				if (m_HActive1)
					return GetDF(1);
				return 0.0;
			}
		}

		public double LF
		{
			get
			{
				// This returns the cached m_LF, which includes the first harmonic's period count.
				// For example periods {3}, length 1000 and Main 1e6 give 3000 here, while
				// GetFrequencies reports Main/RDB = 1000.
				if (m_LActive)
					return m_LF;
				return 0.0;
			}
		}

		public double GetHFreqEx()
		{
			if (m_Conv[2] == null)
				return GetHFreq() + GetLFreq();
			return GetHFreq()-GetLFreq();
		}
		public double GetHFreq1()
		{
			return GetHFreq(1);
		}
		public double GetHFreq(int nf)
		{
			// Computed whatever the active flag, from whatever multipliers are stored.
			if (nf == 0)
				return m_MainFrequency/m_RDA * m_MS0/m_MR0/m_MK0;
			else
				return m_MainFrequency/m_RDA * m_MS1/m_MR1;
		}
		public double GetLFreq()
		{
			return LF;
		}

		public double GetDF()
		{
			return m_MainFrequency/m_RDA * (m_MS0 - m_MH0)/m_MR0/m_MK0;
		}

		public double GetDF1()
		{
			return m_MainFrequency/m_RDA * (m_MS1  - m_MH1)/m_MR1;
		}

		public double GetDF(int nf)
		{
			if (nf == 0)
				return GetDF();
			return GetDF1();
		}

        public void SetHFreq(double f)
        {
            SetHFreq(f, 0);
        }

		public void SetHFreq1(double f)
		{
			SetHFreq(f, 1);
		}
		public void SetHFreq(double f, int nf)
		{
			if (nf == 0)
			{
				// Keeps MS - MH fixed and rounds MS to a step of Main/(RDA*MR0*MK0); synth 1 uses
				// the same rule without MK0.
				int DF = m_MS0 - m_MH0;
				m_MS0 = (int)System.Math.Round(f/(m_MainFrequency/(m_RDA * m_MR0*m_MK0)));
				m_MH0 = m_MS0 - DF;
			}
			else
			{
				int DF = m_MS1 - m_MH1;
				m_MS1 = (int)System.Math.Round(f/(m_MainFrequency/(m_RDA * m_MR1)));
				m_MH1 = m_MS1 - DF;
			}
		}

		#endregion

		#region Overrides
		/// <summary>
		/// A frequency state holds no resources, so closing the setter leaves nothing to release.
		/// </summary>
		public void Close()
		{
		}

		public override string ToString()
		{
			// DF and DF1 are computed even for inactive synths.
			return string.Format(
				"Frequency State {0}: LF {1:F3} {2} HF0 {3:F2} {4} HF1 {5:F2} {6} DF {7:F2} DF1 {8:F2} "
				,this.GetType()
				, GetLFreq()
				, LFActive
				, GetHFreq()
				, HFActive
				, GetHFreq1()
				, HF1Active
				, GetDF()
				, GetDF1()
				);
		}

        /// <summary>
        /// Builds a readable dump using both "\n" and "\r" line ends. It throws the same
        /// ApplicationException as WindowLength when no convolution slot is set.
        /// </summary>
        public string GetFrequenceInfo()
        {
            string stateInfo;
            stateInfo = "LHH_Ex\n";

            int rr;
            int mm;
            stateInfo += "F Main:" + MainFrequency + "\n";
            stateInfo += "F Reference:" + (MainFrequency / RefDividerA).ToString("F3")+ "\n";
            stateInfo += "OSC" + (m_HActive0 ? "0" : "1") + (m_HActive0 ? " K:" + m_MK0 : "") + "\n";
            rr = m_HActive0 ? m_MR0 : m_MR1;
            mm = m_HActive0 ? m_MK0 : 1;
            // The signal and heterodyne lines are skipped when the chosen divisor is zero.
            if (rr != 0 && mm != 0)
            {
                stateInfo += "F Sygnal:" + (MainFrequency / RefDividerA * (m_HActive0 ? m_MS0 : m_MS1) / rr / mm).ToString("F3") + "\r";
                stateInfo += "F Heterodyne:" + (MainFrequency / RefDividerA * (m_HActive0 ? m_MH0 : m_MH1) / rr / mm).ToString("F3") + "\r";
            }
            if (m_LFGenType == "Sequence")
            {
                stateInfo += "F Low sequence: " + m_LFBitSequence + "\n";
            }
            else
            {
                //Compute frequency
                stateInfo += "F Low (bit length:" + m_LFBitSequenceLength + ")harmonic sum: \n";
                // One line per harmonic, each frequency being Main * periods / sequence length.
                for(int n=0; n<m_LFNumber;n++)
                {
                    stateInfo += "  " + m_LFCoefficient[n].ToString("f2") + "*sin(" +
                        (MainFrequency * m_LFPeriods[n] / m_LFBitSequenceLength).ToString("f3") +
                        "*t) [Periods: " + m_LFPeriods[n] + "]\n";
                }
            }
            if (WindowLength != 0)
            {
                stateInfo += "Convolution window length:" + WindowLength + " (Frequency sample:" + (MainFrequency / WindowLength).ToString("F3") + ")\r";
                foreach (ConvParameters c in m_Conv)
                {
                    if (c != null)
                    {
                        // Each convolution's frequency uses its own window, as Main * NPeriods /
                        // WindowLength.
                        stateInfo += "  " + c.ID + ":" + (this.MainFrequency * c.NPeriods / c.WindowLength).ToString("F3") + " [Periods:" + c.NPeriods + "]\n";
                    }
                }
               
            }


            return stateInfo;
        }


		#endregion
	}
}
