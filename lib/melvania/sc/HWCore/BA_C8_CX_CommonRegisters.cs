/*
 * Builds the register sets as three stacked layers. BA_CX_CommonRegisters adds bit-sequence and
 * four overflow registers and swaps in BA83_CX_MAINCSR. BA8X_Base_CommonRegisters adds DCM phase,
 * pattern-check and DNA registers and sizes adc_chips, but leaves sercsr and the chip entries
 * unset. BA87_CX_CommonRegisters fills both with ADS62P4X parts.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	public class BA_CX_CommonRegisters : ADCCommon
	{
		public BitSeqCSR BitCSR;
		public BitSeqData BitDAT;
		public BitSeqCSM BitCSM;
		public ADCOVF[] ADCovf;

		public BA_CX_CommonRegisters(LVDSModule _parent, string _name) : base(_parent, _name)
		{
			BitCSR        = new BitSeqCSR(this,"BitCSR",8);
			BitDAT        = new BitSeqData(this,"BitDAT",9);
			BitCSM        = new BitSeqCSM(this,"BitCSM",11);
			ADCovf        = new ADCOVF[4];
			ADCovf[0]     = new ADCOVF(this,"ADCovf0",20);
			ADCovf[1]     = new ADCOVF(this,"ADCovf1",21);
			ADCovf[2]     = new ADCOVF(this,"ADCovf2",22);
			ADCovf[3]     = new ADCOVF(this,"ADCovf3",23);
 
		}

		/// <summary>
		/// ADCCommon's constructor calls this, so the main CSR exists before any register in this
		/// class is created.
		/// </summary>
		protected override void CreateMainCSR()
		{
			MAINCSR = new BA83_CX_MAINCSR(this, 0);
		}
	}

	public class BA8X_Base_CommonRegisters : BA_CX_CommonRegisters
	{
		public const int maxAdcChan = 4;
		public DCM_PHASE dcm_adc;
		public DCM_PHASE dcm_bseq;
		[JetBrains.Annotations.NotNull]
		public SERCSR[] sercsr;        // Serial control port
		public PTRNCHK[] ptrnchk;
		public DNAREG dnareg;
		[JetBrains.Annotations.NotNull]
		public readonly ADS_TI[] adc_chips;

		public BA8X_Base_CommonRegisters(LVDSModule _parent, string _name)
			: base(_parent, _name)
		{
			dcm_adc       = new DCM_PHASE(this,"DCM_ADC",1);
			dcm_bseq      = new DCM_PHASE(this,"DCM_BSEQ",12);
			ptrnchk       = new PTRNCHK[maxAdcChan];
			ptrnchk[0]    = new PTRNCHK(this,"PTRNCHKA",24);
			ptrnchk[1]    = new PTRNCHK(this,"PTRNCHKB",25);
			ptrnchk[2]    = new PTRNCHK(this,"PTRNCHKC",26);
			ptrnchk[3]    = new PTRNCHK(this,"PTRNCHKD",27);
			// maxAdcChan/2 is 2, one chip per pair of channels. The entries stay null here and are
			// filled by a subclass.
			adc_chips     = new ADS_TI[maxAdcChan/2];
			dnareg      = new DNAREG(this,"DNAREG",30);
		}
	}

	public class BA87_CX_CommonRegisters : BA8X_Base_CommonRegisters
	{
		public BA87_CX_CommonRegisters(LVDSModule _parent, string _name) : base(_parent, _name)
		{
			// sercsr is marked NotNull but is assigned only here, so another subclass of
			// BA8X_Base_CommonRegisters must set it too.
			sercsr      = new SERCSR_ADS62P4X[maxAdcChan/2];
			sercsr[0]   = new SERCSR_ADS62P4X(this,"SERABCSR",14);
			sercsr[1]   = new SERCSR_ADS62P4X(this,"SERCDCSR",15);

			// Each chip receives its serial control register, that register's RST bit, and its
			// index 0 or 1.
			adc_chips[0] = new ADS62P4X(sercsr[0],((SERCSR_ADS62P4X)sercsr[0]).RST,0);
			adc_chips[1] = new ADS62P4X(sercsr[1],((SERCSR_ADS62P4X)sercsr[1]).RST,1);
		}
   
    }
}
