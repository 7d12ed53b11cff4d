/*
 * Defines the bus command codes, the board addresses, and IABUS, which sends one command with two
 * byte parameters.
 */
using norlania.hwlib.module;

namespace norlania.hwlib.bus {
    #region abus

    /// <summary>
    /// Codes after QSTAT=1 are implicit, so inserting a member shifts every later code up to the
    /// CPUID=72 pin. WPRM codes are not contiguous: WPRM7 is 15 and WPRM8 is 25.
    /// </summary>
    public enum ABUS_CMD {QSTAT=1,

        ACT0,ACT1,WEE,REE, ID,RVAL,
        WPRM0,WPRM1,WPRM2,WPRM3,
        WPRM4,WPRM5,WPRM6,WPRM7,

        VER,
 
        RESTR,

        WSIGS,
        RSIGS,

        RPGM,
        RDAT,

        DSCMD,
        DSRST,
        DSWBT,

        WPRM8,
        WPRM9,
        WPRM10,
        WPRM11,

        
        WDAT,   

        WD8,

        CPGM,

        WADR,
        CEE,

        WPGM,   

        JPGM,


        ADCN,   
        ADCS,
        ADCR,

        MDBG0,
        MDBG1,

        WPRM12, 
        WPRM13,
        WPRM14, 
        WPRM15,    

        WSTB,
        RD8,

        FCPY,

        GETBA,
        RPRM,
        DCPY,

        ADCD,

        TMPD,

        REGD,

        WPRM16, 
        WPRM17,
        WPRM18, 
        WPRM19,    

        WPRM20,
        WPRM21, 
        WPRM22,
        WPRM23,    

        WPRM24,
        WPRM25, 
        WPRM26,
        WPRM27,    

        WPRM28,
        WPRM29, 
        WPRM30,
        WPRM31,

        CMEAS,

        /// <summary>
        /// The pin skips 71. Codes then run on to SNSD 73 and ENB 75, up to SET_BYTE 80, and DATA
        /// sits apart at 254.
        /// </summary>
        CPUID=72,

        SNSD,
        DBGD,

        ENB,DSB,EEB,

        EEW,EEF,

        // Sets one signal (P0) of the addressed board to a byte value (P1) (maintenance client).
        SET_BYTE,


        DATA =254
    }

    /// <summary>
    /// Real addresses fit in a byte. UNKNOWN is 256, outside byte range, so it never equals a real
    /// address.
    /// </summary>
    public enum ABUS_A {  
        ADC=0x02,  S3DB0=0x03,S3DB1=0x0c,
        S3DE=0x0f,
        S3DP=0x12,
        
        S3DI=0x30,

        S3DN=0x33,        

        S3DL2=0x39,
        S3DL0=0x3c,S3DL1=0x3f,S3DL3=0x42,

        S3DC2=0x45, 
        
        TST0=0x4b,TST1=0x4e,

        TILT=0x5b, TILT2=0x5c,

        S3DC =0xc0, S3DO0=0xc3,S3DO1 = 0xcc,S3DC1=0xcf,        

        S3DQ0=0xf0, S3DQ=0xf3,

        PWR=0xf7,

         LSFTY=0xf9,

         S3DW=0xfc,


         CLDR=0xff,

         UNKNOWN=256
      }

    #endregion abus

    #region ubus

    /// <summary>
    /// BB is 100 and the rest follow in order, so SELF is 107.
    /// </summary>
    public enum UBUS_A {BB=100, BC, BT, BY, BE, BG, BH, SELF, UNKNOWN=256 }

    #endregion ubus;

    #region IABUS

    public interface IABUS {
        /// <summary>
        /// The address is a UBUS_A, not an ABUS_A. P0, P1 and the result are single bytes.
        /// </summary>
        byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1);
        bool Ready { get; }
        void Reset();


    }

    #endregion IABUS
}
