/*
 * Models the divider and multiplier settings that derive a low frequency and one or two high
 * frequencies from a main frequency, together with each channel's convolution window parameters.
 * FreqStateLH has one high channel; FreqStateLHH has two, the first with an extra divider MK0. A
 * state is filled through the Set methods, checked with TestConsistency (the strict equations,
 * plus an optional divisibility check for scanning), and read through the Get methods. In both
 * classes LF = MainFrequency/RDB and HF = MainFrequency/RDA*MS/MR, with channel 0 of FreqStateLHH
 * divided further by MK0. The difference frequency DF uses MS-MH in place of MS.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// One low and one high channel; every value is a plain field set on its own, so nothing is
	/// checked until a TestConsistency method runs.
	/// </summary>
	public class FreqStateLH : IFStateLH
	{
		private int m_MH;
		private int m_MS;
		private int m_MR;

		/// <summary>
		/// MainFrequency/RDA is the synth generation frequency that the high channel multiplies,
		/// while RDB divides MainFrequency directly to give LF.
		/// </summary>
		private int m_RDA;
		private int m_RDB;

		/// <summary>
		/// m_LActive is set directly by SetLowFreqParams, whereas m_HActive only follows whether MS
		/// is nonzero in SetSynthParams.
		/// </summary>
		private bool m_LActive;
		private bool m_HActive;
		private ConvParameters m_LConv;
		private ConvParameters m_HConv;
		private double m_MainFrequency;

		public FreqStateLH(double _fCr)
		{
			m_MainFrequency = _fCr;
		}
		public double MainFrequency
		{
			get{ return m_MainFrequency; }
		}
		public int WindowLength
		{
			get
			{
				// Prefers the low channel's window and falls back to the high one; it throws
				// ApplicationException when neither conv-params setter has been called.
				if(m_LConv != null)
					return m_LConv.WindowLength;
				else
				if(m_HConv != null)
					return m_HConv.WindowLength;

				throw new ApplicationException("No convolution object in FreqStateLH in SeMF");
			}
		}

		public void SetSynthParams(int _MS, int _MH, int _MR){
			// A zero MS marks the high channel inactive, but MS, MH and MR are stored in either
			// case.
			if(_MS==0)
				m_HActive = false;
			else
				m_HActive = true;

			m_MH = _MH;
			m_MS = _MS;
			m_MR = _MR;
		}

		public void SetSynthDivider(int _RDA){
			m_RDA = _RDA;
		}

		public void SetLowFreqParams(int _RDB, bool _active){
			m_RDB = _RDB;
			m_LActive = _active;
		}

		public void SetLFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC){
			// The low channel has a single ADC, so it is passed as both ADC0 and ADC1.
			m_LConv = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC, _ADC);
		}

		public void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1){
			m_HConv = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
		}

		public int FSyntS{get{return m_MS;}}
		public int FSyntH{get{return m_MH;}}
		public int FSyntR{get{return m_MR;}}
		public int RefDividerA{get{return m_RDA;}}
		public int RefDividerB{get{return m_RDB;}}
		public bool LFActive{get{return m_LActive;}}
		public bool HFActive{get{return m_HActive;}}

		/// <summary>
		/// The generation-enabled flags default to true and are independent of the active flags.
		/// </summary>
		private bool m_LGenEnabled = true;
		public bool HFGenerationEnabled{
			get{return m_HGenEnabled;}
			set{m_HGenEnabled=value;}
		}
		private bool m_HGenEnabled = true;
		public bool LFGenerationEnabled{
			get{return m_LGenEnabled;}
			set{m_LGenEnabled=value;}
		}
		public IConvParameters HConv{get{return m_HConv;}}
		public IConvParameters LConv{get{return m_LConv;}}

		public bool TestConsistencyStrict(){
			// Each equation makes WindowLength*LF/MainFrequency and WindowLength*DF/MainFrequency
			// equal NPeriods: RDB 8 with NPeriods 4 needs a window of 32; MS 50, MH 40, RDA 10, MR
			// 5, NPeriods 2 give 10*window = 100, a window of 10. Inactive channels are not
			// checked.
			if(m_LActive){
				if(m_LConv==null || m_RDB*m_LConv.NPeriods!=m_LConv.WindowLength)
					return false;
			}

			if(m_HActive){
				if(m_HConv==null)
					return false;

				// Rejecting MR of zero here keeps it out of the modulo divisor when
				// TestConsistency goes on to TestConsistencyForScan.
				if(m_MH>=m_MS || m_MR==0)
					return false;

				if((m_MS-m_MH)*m_HConv.WindowLength != m_HConv.NPeriods*m_RDA*m_MR)
					return false;

				// With both channels active they must share one window length.
				if(m_LActive)
					if(m_HConv.WindowLength != m_LConv.WindowLength)
						return false;
			}

			return true;
		}

		public bool TestConsistencyForScan(){
			// HF/LF equals RDB*MS/(RDA*MR), so this requires HF to be a whole multiple of LF: RDB
			// 8, MS 50, RDA 10, MR 5 give 400 % 50 = 0, a ratio of 8.
			if(m_LActive && m_HActive){
				if( (m_RDB*m_MS) % (m_RDA*m_MR) != 0 )
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Test consistency of the frequency state.
		/// </summary>
		/// <returns> null if it's OK or String with description of warsning if there's something not good.</returns>
		public string TestConsistencyWarnings(){
			string warn = "";

			// Only checked while LF is active; the tests flag LF equal to the synth frequency (RDB
			// == RDA), DF equal to LF (RDB*(MS-MH) == RDA*MR) and DF equal to the synth frequency
			// (MS-MH == MR).
			if(m_LActive){
				if(m_RDB==m_RDA)
					warn += "Warning: LF==Synth generation freq\r\n";

				if(m_HActive && (m_RDA*m_MR==(m_MS-m_MH)*m_RDB))
					warn += "Warning: Intermediate for HF0==LF\r\n";

				if(m_HActive && (m_MS-m_MH==m_MR))
					warn += "Warning: Intermediate for HF0==Synth generation freq\r\n";
			}

			// An empty result becomes null, so callers test for null rather than for an empty
			// string.
			if(warn=="")
				return null;
			else
				return warn;
		}
		
		public bool TestConsistency(bool CheckDiv){
			if(!TestConsistencyStrict())
				return false;
			// The divisibility check is optional, for callers that need HF to be a whole multiple
			// of LF.
			if(CheckDiv)
				if(!TestConsistencyForScan())
					return false;

			return true;
		}
		
		public void GetFrequencies(out double FLow, out double FHigh){
			// FLow is 0 when LF is inactive, but FHigh is computed whatever the high flag; the
			// first division is double by int, so every step is floating point and a zero divider
			// yields infinity or NaN, not an exception.
			if(m_LActive)
				FLow = m_MainFrequency/m_RDB;
			else
				FLow = 0;

			FHigh = m_MainFrequency/m_RDA*m_MS/m_MR;
		}

		#region Filler

		public double GetHFreq(){
			return m_MainFrequency/m_RDA*m_MS/m_MR;
		}

		public double GetLFreq(){
			if(m_LActive)
				return m_MainFrequency/m_RDB;
			else
				return 0;
		}

		/// <summary>
		/// MainFrequency 1000, RDA 10, MS 50, MH 40, MR 5 give HF 100*50/5 = 1000 and DF 100*10/5 =
		/// 200.
		/// </summary>
		public double GetDF(){
			return m_MainFrequency/m_RDA*(m_MS-m_MH)/m_MR;
		}

		// Set HF and change DF to keep constant
		public void SetHFreq(double f){
			// MS-MH is saved first so DF stays fixed; MS becomes f over the step
			// MainFrequency/(RDA*MR), rounded, so with step 20, f 1200 gives MS 60 and, from MS 50
			// and MH 40, MH 50.
			int dmh = m_MS-m_MH;
			m_MS = (int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR)));
			m_MH = m_MS-dmh;
		}

		/// <summary>
		/// A frequency state holds no resources, so closing the setter leaves nothing to release.
		/// </summary>
		public void Close()
		{
		}

		public override string ToString(){
			// Index 4 places the type name first in the text.
			return String.Format("Frequency State {4}: LF {0} {1} HF {2} {3}",GetLFreq(),LFActive,GetHFreq(),HFActive,GetType());
		}

		#endregion
	}


	
	/// <summary>
	/// Methods taking a channel number treat 0 as channel 0 and any other value as channel 1;
	/// channel 0's HF and DF are also divided by MK0.
	/// </summary>
	public class FreqStateLHH : IFStateLHH
	{
		private int m_MH0;
		private int m_MS0;
		private int m_MR0;
		/// <summary>
		/// Starts at 1 so channel 0 has no extra division until MK is set; the strict check allows
		/// only 1, 2, 4 or 8.
		/// </summary>
		private int m_MK0 = 1;
		
		private int m_MH1;
		private int m_MS1;
		private int m_MR1;

		private int m_RDA;
		private int m_RDB;
		private double m_MainFrequency;
		public double MainFrequency{ get{ return m_MainFrequency; } }

		private bool m_LActive;
		public bool m_HActive0;
		public bool m_HActive1;
		private ConvParameters m_LConv;
		private ConvParameters m_HConv0;
		private ConvParameters m_HConv1;
		
		public FreqStateLHH(double _fcr)
		{
			m_MainFrequency = _fcr;
		}

		public int WindowLength
		{
			get
			{
				if(m_LConv != null)
					return m_LConv.WindowLength;
				else if(m_HConv0 != null)
					return m_HConv0.WindowLength;
				else if(m_HConv1 != null)
					return m_HConv1.WindowLength;

				throw new ApplicationException("No convolution object in FreqStateLH in SeMF");
			}
		}

		public void SetSynthParams(int _MS, int _MH, int _MR){
			// Sets channel 0 and keeps the current MK0.
			SetSynthParams(0, _MS, _MH, _MR, m_MK0);
		}

		public void SetSynthParams(int fn, int _MS, int _MH, int _MR, int _MK){// Frequency 0 and 1
			// A zero MS only clears the channel's active flag and leaves its earlier MS, MH, MR
			// and MK0 in place; _MK is used only for channel 0.
			if(fn == 0)
			{
				if(_MS==0)
					m_HActive0 = false;
				else
				{
					m_MH0 = _MH;
					m_MS0 = _MS;
					m_MR0 = _MR;
					m_MK0 = _MK;
					m_HActive0 = true;
				}
			}
			else
			{
				if(_MS==0)
					m_HActive1 = false;
				else
				{
					m_MH1 = _MH;
					m_MS1 = _MS;
					m_MR1 = _MR;
					m_HActive1 = true;
				}
			}
		}

		public void SetSynthDivider(int _RDA){
			m_RDA = _RDA;
		}
		
		public void SetLowFreqParams(int _RDB, bool _active){
			m_RDB = _RDB;
			m_LActive = _active;
		}

		public void SetLFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC){
			m_LConv = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC, _ADC);
		}

		public void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1){
			SetHFConvParams(0, _ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
		}

		public void SetHF1ConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1){
			SetHFConvParams(1, _ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
		}

		public void SetHFConvParams(int nf, int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1){
			ConvParameters nc = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
			if(nf == 0)
				m_HConv0 = nc;
			else
				m_HConv1 = nc;
		}

		public int FSyntR{
			get{
				// The single-channel properties report channel 0 when active, otherwise channel 1,
				// otherwise 0.
				if(HFActive)
					return GetFSyntR(0);
				else if(HF1Active)
					return GetFSyntR(1);
				return(0);
			}
		}
		public int FSyntS{
			get{
				if(HFActive)
					return GetFSyntS(0);
				else if(HF1Active)
					return GetFSyntS(1);
				return(0);
			}
		}
		public int FSyntH{
			get{
				if(HFActive)
					return GetFSyntH(0);
				else if(HF1Active)
					return GetFSyntH(1);
				return(0);
			}
		}

		public int GetFSyntS(int nf){
			if(nf == 0)
				return m_MS0;
			else
				return m_MS1;
		}

		public int GetFSyntH(int nf){
			if(nf == 0)
				return m_MH0;
			else
				return m_MH1;
		}

		public int GetFSyntR(int nf){
			if(nf == 0)
				return m_MR0;
			else
				return m_MR1;
		}

		public int FSyntK0
		{
			get{ return m_MK0; }
			set{ m_MK0 = value; }
		}
		public int RefDividerA{get{return m_RDA;}}
		public int RefDividerB{get{return m_RDB;}}
		public bool LFActive{get{return GetLFActive();}}
		public IConvParameters LConv{get{return GetLConv();}}
		public bool GetLFActive(){return m_LActive;}

		public bool HFActive{get{return GetHFActive(0);}}
		public bool HF1Active{get{return GetHFActive(1);}}
		public bool GetHFActive(int nf)
		{
			if(nf == 0)
				return m_HActive0;
			else
				return m_HActive1;
		}


		private bool m_LGenEnabled = true;
		public bool HFGenerationEnabled{
			get{return m_HGenEnabled;}
			set{m_HGenEnabled=value;}
		}
		private bool m_HGenEnabled = true;
		public bool LFGenerationEnabled{
			get{return m_LGenEnabled;}
			set{m_LGenEnabled=value;}
		}
		public IConvParameters HConv{get{return GetHConv(0);}}
		public IConvParameters HConv1{get{return GetHConv(1);}}
		public IConvParameters GetHConv(int nf)
		{
			if(nf == 0)
				return m_HConv0;
			else
				return m_HConv1;
		}

		public IConvParameters GetLConv(){return m_LConv;}

		public bool TestConsistencyStrict(){
			// Reading WindowLength first makes this throw ApplicationException when no convolution
			// parameters exist, even if no channel is active.
			int w = WindowLength;

			if(m_LActive){
				if(m_LConv==null || m_RDB*m_LConv.NPeriods!=m_LConv.WindowLength)
					return false;
				// Each active channel's window length must equal the shared window length w, the
				// first one found of low, HF0, HF1.
				if(m_LConv.WindowLength != w)
					return false;
			}

			if(m_HActive0){
				if(m_HConv0==null)
					return false;

				if(m_MH0>=m_MS0 || m_MR0==0)
					return false;

				if(m_MK0!=1 && m_MK0!=2 && m_MK0!=4 && m_MK0!=8)
					return false;

				// MK0 joins the right side because channel 0's DF is divided by it: MS0 50, MH0
				// 40, RDA 10, MR0 5, MK0 2, NPeriods 1 need a window of 10.
				if((m_MS0-m_MH0)*m_HConv0.WindowLength != m_HConv0.NPeriods*m_RDA*m_MR0*m_MK0)
					return false;

				if(m_HConv0.WindowLength != w)
					return false;
			}

			if(m_HActive1){
				if(m_HConv1==null)
					return false;
				
				if(m_MH1>=m_MS1 || m_MR1==0)
					return false;
				
				if((m_MS1-m_MH1)*m_HConv1.WindowLength != m_HConv1.NPeriods*m_RDA*m_MR1)
					return false;

				if(m_HConv1.WindowLength != w)
					return false;
			}

			return true;
		}

		public bool TestConsistencyForScan()
		{
			// Each active high channel must be a whole multiple of LF; channel 0's divisor
			// includes MK0.
			if(m_LActive)
			{
				if(m_HActive0 && (m_RDB*m_MS0) % (m_RDA*m_MR0*m_MK0) != 0)
					return false;
				if(m_HActive1 && (m_RDB*m_MS1) % (m_RDA*m_MR1) != 0)
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Test consistency of the frequency state.
		/// </summary>
		/// <returns> null if it's OK or String with description of warsning if there's something not good.</returns>
		public string TestConsistencyWarnings()
		{
			// Frequencies are compared as fractions of MainFrequency: synth 1/RDA, LF 1/RDB,
			// intermediates (MS-MH)/(MR*MK) for channel 0 and (MS-MH)/MR for channel 1; inactive
			// entries stay 0 and are skipped.
			double[] freqs = new double[4];
			freqs[0] = 1.0/m_RDA;
			if(m_LActive)
				freqs[1] = 1.0/m_RDB;

			if(m_HActive0)
				freqs[2] = (double)(m_MS0-m_MH0)/((double)m_MR0*m_MK0);
			if(m_HActive1)
				freqs[3] = (double)(m_MS1-m_MH1)/(double)m_MR1;

			string warn = "";
			string[] cprefix = new string[]{"Synth generator","Low Freq","Intermediate 0","Intermediate 1"};
			// The loops visit each of the six pairs once, and values closer than 0.0001 warn, so
			// RDA 10 and RDB 10 both give 0.1 and flag synth against low; unlike FreqStateLH, no
			// check waits for LF to be active.
			for(int i=0; i<3; i++)
				for(int j = i+1; j<4; j++)
				{
					if(freqs[i]!=0 && freqs[j]!=0 && Math.Abs(freqs[j]-freqs[i])<0.0001)
						warn += "Warning: Equal frequencies "+cprefix[i]+" and "+cprefix[j]+"\r\n";
				}


			if(warn=="")
				return null;
			else
				return warn;
		}
		
		public bool TestConsistency(bool CheckDiv)
		{
			if(!TestConsistencyStrict())
				return false;
			if(CheckDiv)
				if(!TestConsistencyForScan())
					return false;

			
			return true;
		}

		public void GetHFreq1(out double FHigh1)
		{
			double a, b;  // ignored
			// Keeps only channel 1 from the three-output form.
			GetFrequencies(out a, out b, out FHigh1);
		}

		/// <summary>
		/// Returns the frequencies of the first high frequency and the low frequency
		/// </summary>
		public void GetFrequencies(out double FLow, out double FHigh0)
		{
			double a;  // ignored
			GetFrequencies(out FLow, out FHigh0, out a);
		}
		
		public void GetFrequencies(out double FLow, out double FHigh0, out double FHigh1)
		{
			// Each output is 0 when its channel is inactive.
			if(m_LActive)
				FLow = m_MainFrequency/m_RDB;
			else
				FLow = 0;
			if(m_HActive0)
				FHigh0 = m_MainFrequency/m_RDA*m_MS0/m_MR0/m_MK0;
			else
				FHigh0 = 0;
			if(m_HActive1)
				FHigh1 = m_MainFrequency/m_RDA*m_MS1/m_MR1;
			else
				FHigh1 = 0;
		}

		#region Filler

		public double GetHFreq()
		{
			return HFreq;
		}
		public double HFreq
		{
			get
			{
				if(m_HActive0)
					return GetHFreq(0);
				else if(m_HActive1)
					return GetHFreq(1);
				else return 0.0;
			}
		}
		
		public double DF
		{
			get
			{
				if(m_HActive0)
					return GetDF(0);
				else if(m_HActive1)
					return GetDF(1);
				else return 0.0;
			}
		}

		public double LF
		{
			get
			{
				if(m_LActive)
					return m_MainFrequency/m_RDB;
				else
					return 0;
			}
		}

		public double GetHFreq1()
		{
			return GetHFreq(1);
		}
		
		public double GetHFreq(int nf)
		{
			// An inactive channel gives 0.0.
			if(nf == 0 && m_HActive0)
				return m_MainFrequency/m_RDA*m_MS0/m_MR0/m_MK0;
			else if(nf != 0 && m_HActive1)
				return m_MainFrequency/m_RDA*m_MS1/m_MR1;
			else return 0.0;
		}

		public double GetLFreq(){
			if(m_LActive)
				return m_MainFrequency/m_RDB;
			else
				return 0;
		}

		// Obsolete
		public double GetDF()
		{
			return GetDF(0);
		}
		// Obsolete
		public double GetDF1()
		{
			return GetDF(1);
		}
		public double GetDF(int nf)
		{
			// Unlike GetHFreq(int), this ignores the active flags and computes from the stored
			// values.
			double df=0;
			if(nf == 0)
				df = m_MainFrequency/m_RDA*(m_MS0-m_MH0)/m_MR0/m_MK0;
			else
				df = m_MainFrequency/m_RDA*(m_MS1-m_MH1)/m_MR1;
			return df;
		}

		// Set HF and change DF to keep constant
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
			// As in FreqStateLH, MS-MH is kept so DF stays constant; channel 0's step also divides
			// by MK0.
			int dmh;
			if(nf == 0)
			{
				dmh = m_MS0-m_MH0;
				m_MS0 = (int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR0*m_MK0)));
				m_MH0 = m_MS0-dmh;
			}
			else
			{
				dmh = m_MS1-m_MH1;
				m_MS1 = (int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR1)));
				m_MH1 = m_MS1-dmh;
			}
		}

		/// <summary>
		/// A frequency state holds no resources, so closing the setter leaves nothing to release.
		/// </summary>
		public void Close()
		{
		}

		public override string ToString(){
			return String.Format("Frequency State {0}: LF {1} {2} HF0 {3} {4} HF1 {5} {6} DF {7} DF1 {8} ",GetType(),GetLFreq(),LFActive,GetHFreq(),HFActive,GetHFreq1(),HF1Active,GetDF(),GetDF1());
		}

		#endregion
	}
}
