using System;

namespace melvania.sc.HWCore
{
    //--------------------------------------------------------------------------
    ///<summary>CBUS Commands for communication with CYGNAL</summary>
    public enum CBUS_CMD:int     
    {
        ///<summary>Execute the state machine
        /// A Q Ea Ea Ed Ed
        ///</summary>
        QSTAT = 0x01,	 
        ///<summary>Get the status, clear the error only
        /// .   . Q Q
        ///</summary>
        ACT0 = 0x02,	
        ///<summary>Set the active bit on the bus and blink LED
        /// A  Q 
        ///</summary>
        ACT1 = 0x03,	 
        ///<summary>Write the word in word 3 to xmem[word2] not active. On error flags some bits.
        /// A  A Aa Q Q
        ///</summary>
        WEE = 0x04,	
        ///<summary>Read xmem[word2] to word3 if active. Error if not active.   A      A Aa     Q Q
        ///</summary>
        REE = 0x05,		 
        ///<summary>Send string 'CERNBUS SLAVE' not active   .      .   Q Q
        ///</summary>
        ID = 0x06,		 
        ///<summary>Get last results (Present setup for echo of xfer)  A      .  .  Q  Q
        ///</summary>
        RVAL = 0x07,		 
        ///<summary>Write Param. 0</summary>
        WPRM0 = 0x08,
        ///<summary>Write Param. 1</summary>
        WPRM1 = 0x09,
        WPRM2 = 0x0A,
        WPRM3 = 0x0B,
        WPRM4 = 0x0C,
        WPRM5 = 0x0D,
        WPRM6 = 0x0E,
        WPRM7 = 0x0F,	 
        VER = 0x10,		 /* Send protocol version word (1 for this version). Not active possible    .      .   .       .      Q       Q */
        ///<summary>Restart (jump to restart vector) A      .   .       .      .       .</summary>
        RESTR = 0x11,		 
        ///<summary>Write prepared signals in word2 not active   A      .   .       .      .       . </summary>
        WSIGS = 0x12,		 
        ///<summary>A      .   .       .      .       . </summary>
        RSIGS = 0x13,		 
        RPGM = 0x14,		 /* Read flash memory to word 2. Requires active.  A      A   A       .      Q       Q */
        RDAT = 0x15,		 /* Read LED signals to word 2    A      .   .       .      Q       Q */
        DSCMD = 0x16,		 /* Pass command to LVDS Control Logic (word2) not active   A      .   .       .      .      .*/
        DSRST = 0x17,		 /* Hard Reset to LVDS Control Logic not active   A      .   .       .      .      .*/
        DSWBT = 0x18,		 /* Set the section of the code that LCL will fetch after reset not active   A      .   .       .      .      .*/
        WPRM8 = 0x19,
        /// <summary>
        /// Implicit values: WPRM9..WPRM11 are 0x1A..0x1C, filling the gap before WDAT = 0x1D.
        /// </summary>
        WPRM9,
        WPRM10,
        WPRM11,
        WDAT = 0x1D,		 /* Write data to memory A      A   .       .      A      .*/
        WD8 = 0x1E,		 /* Write 8 bytes to memory A      A   .       .      .      .*/
        CPGM = 0x1F,		 /* CRC CCITT of the working flash (16 bit). Requires active A      .   .       .      .      Q       Q */
	WADR = 0x20,		 /* Write address   .      .   .       .      Q      .*/
	CEE = 0x21,		 /* Set checksum of flash data. Requires active.  A      A   .       .      Q       Q */
	WPGM = 0x22,		 /* A      A   .       .      Q       Q */
	JPGM = 0x23,		 /* Prog. Loads Program and jumps to it (SAME AS LOAD in NOTATION) A      A   .       .      Q       Q */
	ADCN = 0x24,        	 /* Select ADC mode  NORMAL*/
	ADCS = 0x25,        	 /* Select ADC mode  SELFTEST*/
	ADCR = 0x26,        	 /* Read ADC data and send to C-BUS*/
	MDBG0 = 0x27,        /* Send debug data (mode0) to master */
	MDBG1 = 0x28,        /* Send debug data (mode1) to master */
	/// <summary>
	/// WPRM12..WPRM15 take 0x29..0x2C, directly before WSTB = 0x2D; inserting a member here shifts
	/// them.
	/// </summary>
	WPRM12,        	 /* Dummy parameter write - PRM12*/
	WPRM13,        	 /* Dummy parameter write - PRM13*/
	WPRM14,        	 /* Dummy parameter write - PRM14*/
	WPRM15,        	 /* Dummy parameter write - PRM15*/
	WSTB = 0x2D,        	 /* Load the History of the STRIP CONFIG (STB1)*/
	RD8 = 0x2E,		 /* Read 8 bytes from memory */
	FCPY = 0x2F,		 /* Copy Angle EEPROM to flash */
	GETBA = 0x30,           /* Restart BA for a new set of DIAGNOSTIC data*/
	RPRM = 0x31,        	 /* Read the parameter with the address specified in word2*/
	DCPY = 0x32,        	 /* Copy flash data from param 10,11 from board to board that requested*/
	ADCD = 0x33,        	 /* Request ADC data in byte format*/
	TMPD = 0x34,        	 /* Request CYGNAL Temperture sensor reading*/
	REGD = 0x35,        	 /* Request registers settings*/
	WPRM16 = 0x36,      	 /* Write PRM16*/
	WPRM17 = 0x37,      	 /* Write PRM17*/
	WPRM18 = 0x38,      	 /* Write PRM18*/
	WPRM19 = 0x39,      	 /* Write PRM19*/
	WPRM20 = 0x3A,      	 /* Write PRM20*/
	WPRM21 = 0x3B,      	 /* Write PRM21*/
	WPRM22 = 0x3C,      	 /* Write PRM22*/
	WPRM23 = 0x3D,      	 /* Write PRM23*/
	WPRM24 = 0x3E,      	 /* Write PRM24*/
	WPRM25 = 0x3F,      	 /* Write PRM25*/
	WPRM26 = 0x40,      	 /* Write PRM26*/
	WPRM27 = 0x41,      	 /* Write PRM27*/
	WPRM28 = 0x42,      	 /* Write PRM28*/
	WPRM29 = 0x43,      	 /* Write PRM29*/
	WPRM30 = 0x44,      	 /* Write PRM30*/
	WPRM31 = 0x45,      	 /* Write PRM31*/
	CMEAS=0x46,		 /* Select CableMeasurements*/
	/// <summary>
	/// 0x47 is not assigned; CPUID follows CMEAS with a gap.
	/// </summary>
	CPUID=0x48,		 /* Request CPU id*/
        /// <summary>
        /// 0x049 is the same value as 0x49.
        /// </summary>
        SNSD=0x049,          /* Restore soft state after hardware reset*/
        DBGD=0x4A,	     /* Run debugger*/
        ENB=0x4B,	     /* Enable CBUS responses*/
        DSB=0x4C,	     /* Disable CBUS responses*/
        DATA = 0xfe,		 /* Data to put in the echo buffer during processing (doublebuffered)   .      .   .       .      .       .*/
        /// <summary>
        /// Commands of particular stations (vector write, lasers, shutters, fans, one-wire sensors,
        /// batteries, ...) that the functional blocks send. Their codes are not given in the
        /// sources; they take free values from 0x80 on.
        /// </summary>
        WSIMM = 0x80,
        STB = 0x81,
        RDVNC = 0x82,
        RDADC = 0x83,
        PWR_MOT = 0x84,
        CCMD_VCSR = 0x86,
        CCMD_SG_L = 0x87,
        CCMD_NNN = 0x88,
        SHUTTER_SOL_OPEN = 0x89,
        SHUTTER_SOL_CLOSE = 0x8A,
        CBSTATUS = 0x8B,
        SFTY = 0x8C,
        LSFTY = 0x8D,
        LSFTYM = 0x8E,
        RQLSFTY = 0x8F,
        LASER_QUERY = 0x91,
        GET_BATTERY = 0x92,
        CygnalSetup = 0x93,
        CygnalStart = 0x94,
        CygnalWait = 0x95,
        CygnalRead = 0x96,
        SelectOwTree = 0x97,
        ReceiverOwReset = 0x98,
        ReceiverOwPutData = 0x99,
        ReceiverOwCmd = 0x9A,
        PutData = 0x9B,
        LockDeviceIDAndSendCmd = 0x9C,
        CBUS_RD_TEXT = 0x9D,
        CBUS_RD_KBYTE = 0x9E,
        CBUS_RD_CMDSTAT = 0x9F,
        SINGLE_WR_TO = 0xA0,
        SINGLE_WR = 0xA1,
        SINGLE_RD = 0xA2,
        RD_OW_INPUT = 0xA3,
        CONFIGURE = 0xA4,
        mtrdrv_ = 0xA5,
        _mtrdrv_ = 0xA6,
        _flsh_ = 0xA7,
        CMD_TRIGGER = 0xA8
    };
    //--------------------------------------------------------------------------
    ///<summary>Known CBUS params<br>
    /// Paramerer id-s are up to 32</summary>
    public enum CBUS_PRM:int
    {
        ///<summary>Fault Mask Register. Write to 0 to zero faults</summary>	
        VCSR	=	9,
        ///<summary>Temperature Control Register</summary>
        TCSR	=	10,
        ///<summary>xFail Register</summary>
        ACSR	=	14,
        ///<summary>Max param id</summary>
        MAXPRM	=	31,
    };
    //--------------------------------------------------------------------------
    ///<summary>Addresses in External (EEPROM) Memory</summary>
    public enum CBUS_EE:int
    {
        ///<summary>Offset-Hi+Midrange+LORange, Scale-Midrange+LORange, Predivider(U2)-R1, Predivider(L2)-R2</summary>
        CALIB	=	0x00,
        /// <summary>
        /// PRM0..PRM11 are 2 bytes apart, from 0x20 up to 0x36.
        /// </summary>
        PRM0	=	0x20,
        PRM1	=	0x22,	
        PRM2	=	0x24,	
        PRM3	=	0x26,	
        PRM4	=	0x28,	
        PRM5	=	0x2A,	
        PRM6	=	0x2C,	
        PRM7	=	0x2E,	
        PRM8	=	0x30,	
        PRM9	=	0x32,	
        PRM10	=	0x34,	
        PRM11	=	0x36,	
        /// <summary>
        /// PRM12 jumps to 0x40, past SN (0x38), MyNumber (0x3E) and OK (0x3F).
        /// </summary>
        PRM12	=	0x40,	
        PRM13	=	0x42,	
        PRM14	=	0x44,  /* #14, ADC filter. Priority Window */
        PRM15	=	0x46,
        /// <summary>
        /// PRM16..PRM31 reuse addresses 0x00..0x1E, so PRM16 equals CALIB and PRM24 equals
        /// CYGNAL_TSENSOR; an enum with duplicate values cannot tell such names apart when
        /// converted back to a name.
        /// </summary>
        PRM16	=	0x00,  /* Boot- High+Mid+LO magnitud */
        PRM17	=	0x02,  /* Boot- offsets */
        PRM18	=	0x04,  /* Half/Full_Hi(W0),Width_Hi(W1) */
        PRM19	=	0x06,  /* Half/Full_Mid(W0),Width_Mid(W1) */
        PRM20	=	0x08,  /* Half/Full_Low(W0),Width_Low(W1) */
        PRM21	=	0x0A,  /* Single pulse length */
        PRM22	=	0x0C,  /* Start of measurements (gated) */
        PRM23	=	0x0E,  /* Length of measurements (gated) */
        PRM24	=	0x10,  /* Offset of normal data. */
        PRM25	=	0x12,  /* Length of normal data */
        PRM26	=	0x14,  /* Hold off, AC make-up (W0), Frame length (W1) */
        PRM27	=	0x16,  /* Cross talk gains */		/* Should be 0 !! */
        PRM28	=	0x18,  /* Main parameters A */		/* unused now */
        PRM29	=	0x1A,  /* Main parameters, Readout rate(W0), Square pulse length/4(Frqw)(W1) */
        PRM30	=	0x1C,  /* Amplitudes of base wavelets */
        PRM31	=	0x1E,  /* Bank Inhbit, Length Cutoff, PLL Alpha */
        SN	    =	0x38,  /* Serial Number */
        MyNumber=	0x3E,	/* Mychannel number for daisy mode */
        OK	    =	0x3F,  /* Magic */
        /// <summary>
        /// BASE lies far outside the other addresses here.
        /// </summary>
        BASE    =   0x1a00, /* Default address when using CBUS Tunneling */
        CYGNAL_TSENSOR = 0x10, /* Cygnal Temperature sensor internal, reading EE only */
        NOTFOUND = -1 /* parameter with no EEPROM address (EEPRMa gives -1) */
    }
    //--------------------------------------------------------------------------
    ///<summary>Status of CYGNAL registers available trough CBUS</summary>
    public enum CBUS_STAT:int
   {
        ///<summary>Bus is active</summary>
        ACT	=0x0001, 
        ///<summary>Not ready (e.g. error status)</summary> 
        BSY	=0x0002, 
        ///<summary>CBUS Mode. 0...3 [Only visible in ST_ACT]</summary>
        MOD	=0x0004, 
        /// <summary>
        /// Each status value is a single bit, so several can be combined with | and tested with
        /// &amp;.
        /// </summary>
        EEOK	=0x0008, /* EEPROM is OK */
        SNS1	=0x0010, /* Serial Number bit */
        NUM	=0x0020, /* Mychannel number (flips) */
        ERR	=0x0040, /* Means XFAIL bit must be written for someething bad. */	
        TSNSOK	=0x0080, /* Temperature Sensor Data Correct */
    }
    //--------------------------------------------------------------------------
    ///<summary>Modes of operation CBUS</summary>
    public enum CBUS_MODE:int
    {
        ///<summary>Standard CBUS, Have serial bus, request for more</summary>
        CBUS_MD_STD   =0x0000, 
        ///<summary>ILOCK Mode Waitlist via pin, Have serial bus, request for more</summary>
        CBUS_MD_WLST  =0x0001, 
        ///<summary>ILOCK Mode Chainlist via pin, No serial bus</summary>
        CBUS_MD_CLST  =0x0002, 
       ///<summary>Extension Mode via pin, No serial bus, Request for more</summary>
        CBUS_MD_EXT   =0x0003, 
        ///<summary>Arguments of the vector write (CBUSWrite22): byte load, and auto load (sets the auto load bit of CRM5); values not given in the sources</summary>
        CMODE         =0x0000,
        AMODE         =0x0001,
    }
    //--------------------------------------------------------------------------
    ///<summary>Version of BY7301 electronics</summary>
    public enum BY73Version : int
    {
        ///<summary> Sync Surce = MIR, No Digital Angle Converter, No VME</summary>
        BY7301 = 0,
        ///<summary>Added IRQ outputs, added 12 bits of D/A converter amp.count</summary>
        BY7302 = 1,
        ///<summary>ALU Dim3->6 bits</summary>
        BY7302_X = 2,	
        ///<summary>All of below are TS suported versions, Upped Serial speed to 20</summary>
        BY73_T1 = 3,	
        ///<summary>Serializer speed at 28.(5714286 Hz), ALU 9 bits</summary>
        BY73_T2 = 4,	
        ///<summary>Corrected scaling of slope & offset for DSCY twist omega</summary>
        BY73_TS = 5,	
        ///<summary>Added possibility to set sprog on interlock</summary>
        BY73_T3 = 6,	
        ///<summary>Working frame counter</summary>
        BY73_C = 7,		
        ///<summary>Counting mode on +3.3 only</summary> 
        BY74_A = 8,		
        ///<summary>To do this (hardware) the frame phase counter was added. It was not possible to add an</summary>
        BY74_T1 = 9,		
        /// <summary>
        /// BY74_T2 through BY76_T3 keep consecutive values 10..17; inserting a version in between
        /// renumbers every later one.
        /// </summary>
        BY74_T2 = 10,		
        BY74_T3 = 11,
        BY74_B = 12,
        BY74_C = 13,

        ///<summary>
        ///We have introduced digital switches.  Due to PCB limitations on the BY74 we could not   fit a buch
        ///</summary>
        BY76_A = 14,		
        ///<summary>Firmwere identical to BY76_A</summary>
        BY76_T1 = 15,		
        ///<summary>First version with isotropic firmwere</summary>
        BY76_T2 = 16,		
        ///<summary>Firmwere identical to BY74_TS.</summary>
        BY76_T3 = 17,		
    };
    //--------------------------------------------------------------------------
    ///<summary>Shortest data from counters on BY board.</summary>
    public struct BY_COUNTERS
    {
        /// <summary>
        /// Widths of the 48-bit and 32-bit hardware counters fit in UInt64.
        /// </summary>
        public UInt64 TIM48;
        public UInt64 PPSCNT;
        public UInt64 PPS_TIM;
        public UInt64 T10MHZ;
        public UInt64 TADC;
        public UInt64 TCLK;
        /// <summary>
        /// Correction factors, 1.0 when no correction applies.
        /// </summary>
        public double ADCcorr;
        public double BYcorr;
        public UInt64 TIM_latched_BY;
        public UInt64 TIM_latched_BA;
    }
    //--------------------------------------------------------------------------
    ///<summary>Version of BA boards</summary>
    public enum BAVersion:int
    {
        BA8301=0,       // no filter, no maincsr
        BA8302=1,
        BA83_VV_10=2,   // Maincsr added PWR good
        BA87_V0 = 3,
        BA83_T2 = 4,
        /// <summary>
        /// Unvalued members count on from BA83_T2 = 4, so BA87_T0 is 5 and BA8801 ends at 17.
        /// </summary>
        BA87_T0,
        BA87_T1,
        BA87_T2,
        // These are the versions that have a pullup on the ADCovf line, which ought to mean that
        // the first channel is always not used of from the 12 channel version any channel is in error it is 
        // assumed to be ADCovf therefor can't have pullup. 
        BA87_P0,
        /// <summary>
        /// Adding a member anywhere in this run shifts the values of all that follow it.
        /// </summary>
        BA87_P1,
        BA87_P2,
        BA87_R0,
        BA87_R1,
        BA87_R2,
	    BA8X_P0,
	    BA8X_P1,
	    BA8X_P2,
        BA8801,
    };
}
