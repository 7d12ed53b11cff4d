using System;

namespace melvania.lib.Interfaces
{
    #region Types

    /// <summary>
    /// Bus addresses of stations; several boards share one address space, so each value must stay
    /// unique.
    /// </summary>
    public enum CBUS_A : int
    {
        ADC = 0x02,         // adc10_v18
        S3DB0 = 0x03,       // spa_v20
        S3DB1 = 0x0C,
        S3DE = 0x0F,        // pan_v40
        S3DP = 0x12,        // HV Pan
        S3DI = 0x30,        // ibuf_v21
        S3DN = 0x33,        // mirr_v30
        S3DL2 = 0x39,
        S3DL0 = 0x3C,       // spot_v61
        S3DL1 = 0x3F,
        S3DL3 = 0x42,
        S3DC2 = 0x45,
        TST0 = 0x4B,       // ctrl_v20
        TST1 = 0x4E,
        BV0 = 0x4F,
        BV1 = 0x50,
        BV2 = 0x51,

        // BT36_0 v22
        BT2 = 0x52,
        TILT = 0x5B,
        S3DC = 0xC0,        // time_v41
        S3DO0 = 0xC3,       // cam_v30
        S3DO1 = 0xCC,
        S3DC1 = 0xCF,       // synth_v80            // all h or s
        S3DQ0 = 0xF0,       // fp_v70
        S3DQ = 0xF3,        // fp_v70 00,10,11
        PWR = 0xF7,         // power_v40
        LSFTY = 0xF9,        // laser safety v0
        S3DW = 0xFC,       // pbc_v20

        //BM01

        FAN0 = 0x14,        // BW56 BM03        
        FAN1 = 0x15,
        /// <summary>
        /// 0x100 is outside one byte, so it can never equal a real address.
        /// </summary>
        UNKNOWN = 0x100
    }

    public enum CONVMODE : int
    {
        A0 = 0,
        C1 = 1,
        C2 = 2,
        C4 = 3,
        C5 = 4,
        C7 = 5
    }

    public enum ThermoType
    {
        DS18S20 = 0x10,
        DS18B20 = 0x28,

        CYGNAL = 0x01
    };

    // new enum for two sensors with transistor
    public enum ThermoSensorConnectionType
    {
        Single,
        Dual,
        Multiple
    };

    public enum ScannerType
    {
        None,
        Spherical,  // spherical mirror
        Spiral  // spiral mirror
    };

    public enum TmlTransportType
    {
        RS232 = 0,
        Emb = 1,
        MCBsp = 2
    }

    public enum MODULE_ID : int
    {
        Contr_0 = 0x01,
        Contr_1 = 0x02,
        Fsynth_0_s = 0x0A,
        Fsynth_0_h = 0x0B,
        Fsynth_1_s = 0x0C,
        Fsynth_1_h = 0x0D,
        Fsynth_2_s = 0x0E,
        Fsynth_2_h = 0x0F,
        Fsynth_3_s = 0x10,
        Fsynth_3_h = 0x11,
        HF_Amp_0 = 0x14,
        HV_0 = 0x1E,
        HV_1 = 0x1F,
        IF_Amp_0 = 0x28,
        Laser_0 = 0x32,
        Laser_1 = 0x33,
        Laser_2 = 0x34,
        Laser_3 = 0x35,
        Laser_4 = 0x36,
        Laser_5 = 0x37,
        Receiver_0 = 0x3C,
        Receiver_1 = 0x3D,
        Receiver_2 = 0x3E,

        Receiver_1B = 0x3F,
        RF_Module_0 = 0x46,
        RF_Module_1 = 0x47,
        RF_Module_2 = 0x48,
        RF_Module_3 = 0x49,

        RF_Module_BR16 = 0x4A,
        RF_Module_BR15 = 0x4B,

        RF_Module_BR17 = 0x4C,
        Temp_0 = 0x50,
        Temp_1 = 0x51,
        Temp_2 = 0x52,
        Board_0 = 0x5A,

        // BX61
        BX61 = 0x5B,

        // BT36_0
        BT36 = 0x5C,

        // BT38
        BT38 = 0x5D,

        // BW58
        BW58 = 0x5E,

        // BR18 - BM04 HV RF Generator board
        RF_Module_BR18 = 0x5F,

        // BK02 - BX59C and BX58C Control (used in BM02)
        BK02 = 0x60,

        // BR19 - BM05 HV RF Generator board
        RF_Module_BR19 = 0x61,

        // BP07 - BM05 enhanced V/O control
        Receiver_BP07 = 0x62,

        // BW61 - BM05 MADC
        BW61 = 0x63,

        // BW62 - BX59C 12-ch Measuring Box board
        BW62 = 0x64,

        // BA87CBUS - CBUS module
        BA87CBUS = 0x65,

        // BW58B - BX61C_Z MADC
        BW58B = 0x66,

        // BW63 - BX58C Measuring Box board
        BW63 = 0x67,

        // BW64 - BX58C Measuring Box board
        BW64 = 0x68,

        // BX59C control
        BX59C = 0x69,

        // BT43 - BM05 temperature control port expander
        BT43 = 0x6A
    }

    public enum OscID : int
    {
        Osc0 = 0,
        Osc1 = 1
    }

    public enum OscRole : int
    {
        Signal = 0,
        Heterodyne = 1
    }


    #endregion

    /// <summary>
    /// Translates between bus addresses, their names and raw integers, searching only the All
    /// table.
    /// </summary>
    public class CbusTranslation
    {
        /// <summary>
        /// Only addresses listed here are found by NameToAdr and IntToAdr; S3DP and others added to
        /// CBUS_A must also be added here or lookups throw.
        /// </summary>
        public static CBUS_A[] All = new CBUS_A[] {
            CBUS_A.ADC,
            CBUS_A.S3DB0,
            CBUS_A.S3DB1,
            CBUS_A.S3DE,
            CBUS_A.S3DP,
            CBUS_A.S3DI,
            CBUS_A.S3DN,
            CBUS_A.S3DL0,
            CBUS_A.S3DL1,
            CBUS_A.TST0,
            CBUS_A.TST1,
            CBUS_A.BV0,
            CBUS_A.BV1,
            CBUS_A.BV2,
            CBUS_A.BT2,
            CBUS_A.S3DC,
            CBUS_A.S3DO0,
            CBUS_A.S3DO1,
            CBUS_A.S3DC1,
            CBUS_A.S3DQ0,
            CBUS_A.S3DQ,
            CBUS_A.PWR,
            CBUS_A.LSFTY,
            CBUS_A.S3DW,
            CBUS_A.S3DL2,
            CBUS_A.S3DL3,
            CBUS_A.S3DC2,
            CBUS_A.TILT,
            CBUS_A.FAN0,
            CBUS_A.FAN1
        };

        /// <summary>
        /// The name is the enum member name, so renaming a member changes the text that NameToAdr
        /// accepts.
        /// </summary>
        public static String AdrToName(CBUS_A a)
        {
            return a.ToString();
        }
        
        /// <summary>
        /// Comparison is exact and case-sensitive; a null or unmatched name throws
        /// ApplicationException rather than returning UNKNOWN.
        /// </summary>
        public static CBUS_A NameToAdr(String nm)
        {
            foreach (CBUS_A a in All)
                if (nm == AdrToName(a))
                    return a;
            throw new System.ApplicationException(String.Format("Unknown CBUS name: {0}", nm));
        }

        /// <summary>
        /// Linear search over All; an int not listed, including 0x100, throws ApplicationException.
        /// </summary>
        public static CBUS_A IntToAdr(int nm)
        {
            foreach (CBUS_A a in All)
                if (nm == (int)a)
                    return a;
            // The message says name although the argument is a number.
            throw new System.ApplicationException(String.Format("Unknown CBUS name: {0}", nm));
        }
    }
}
