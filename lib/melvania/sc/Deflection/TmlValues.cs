namespace melvania.sc.Deflection
{
	public enum SingleBit
	{
		Clear=0,
		Set=1,
	};

	public enum ModelMovement
	{
		None=0,
		Run=1,
		Stop=2,
		Goto=3
	};

	public enum ModelState
	{
		Stop=0,
		Acc=1,
		Run=2,
		Dec=3
	};

	public enum AngularData
	{
		Encoder=1
	};

	public enum DeflectionAxis
	{
		Pan=0,
		Mirror=1
	};

	public enum EMBDeflection
	{
		FS0W0=11,
		FS0W1=12,
		TXDA=61,
		RXDA=62,
		TXDB=63,
		RXDB=64,
		AMX=65,
		AMY=66,
		ANGX=67,
		ANGY=68,
		TOTAL=76
	};

    /// <summary>
    /// Numbers are controller parameter addresses; TmlSetup maps names to them by the part after
    /// "TML_".
    /// </summary>
    public enum TmlParam
    {
        KPP = 606,
        SFTKPP = 607,
        KIP = 608,
        SFTKIP = 609,
        KDP = 610,
        SFTKDP = 611,
        KDFP = 612,
        SATP = 613,
        SATS = 619,
        IMAXP = 614,
        IMAXS = 620,
        POSOKLIM = 874, // Range of arrival point (in encoder increments)
        TONPOSOK = 875, // Reaction time on a point arrival in ms. (Amount of time the POSOK index is the same as POSOKLIM)
        IDRSTEP = 635 // Multiplying Time Constant (VFF-Feed forward)
    }

    /// <summary>
    /// Addresses of controller values read or written by ITmlController.
    /// </summary>
    public enum TmlValue
    {
        CACC = 674,
        CSPD = 672,
        CPOS = 670,
        APOS = 552,
        ASPD = 556,
        IQ = 560,
        IA = 569,
        IB = 570,
        IC = 572,
        MSR = 776,
        PCR = 771,
        UQREF = 562,
        UAREF = 566,
        UBREF = 567,
        UCREF = 568,
        SPDERR = 558,
        POSERR = 554,
        IMAXPROT = 663,
        THETA = 548,
        ELPOS = 545,
        CAPPOS = 700,
        MER = 2300,
        SRL = 2318,
        SRH = 2319,
        MCR = 777,
        REFTST = 641,
        RINCTST = 640,
        THTST = 642,
        TINCTST = 643
    }

    /// <summary>
    /// Bits of the controller's motion status register (MSR): axis on (0x2000) and motion
    /// complete (0x200), as TmlSupport and TmlControllerSim use them.
    /// </summary>
    public static class MotorStatus
    {
        public const int t_TMFLG = 0x200;
        public const int t_ASON = 0x2000;
    }

    /// <summary>
    /// Bit of the controller's fault status register (SRH) that reports an alarm.
    /// </summary>
    public static class FaultStatus
    {
        public const int ALARM = 0x8000;
    }
}
