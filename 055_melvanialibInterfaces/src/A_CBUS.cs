using System;

namespace melvania.lib.Interfaces
{
    #region Types
    /// <summary>
    /// Station identifiers; values are not contiguous, so code must not assume every number between
    /// two members is defined.
    /// </summary>
    public enum CBUS_ID : int
    { // station id
        Unknown = 0,
        S3DBv20 = 1,
        S3DEv40 = 2,
        S3DEv41 = 3,
        S3DIv21 = 4,
        S3DLv54 = 5,
        S3DLv61 = 6,
        S3DNv30 = 7,
        S3DLv70 = 8,
        S3DOv20 = 9,
        S3DLv75 = 10,
        S3DQv61 = 13,
        S3DRv25 = 14,
        S3DWv20 = 21,
        S3DCv40 = 24,
        S3DOv30 = 29,
        S3DCv41 = 30,
        S3DCv42 = 31,
        S3DQv62 = 33,
        S3DCv43 = 34,
        S3DLv77 = 36,
        S3DLv80 = 37,
        /// <summary>
        /// Values 11, 12, 15 to 20 and others below are unassigned; casting such an int still
        /// yields a CBUS_ID value that matches no name.
        /// </summary>
        S3DCv80 = 38,   // Enhanced Synth Control
        S3DHv41x12 = 39,
        
        // HV Pan board
        S3DEv50 = 40,   // modular version (HV at ext. board)

        S3DP_0 = 50,   // HV Pan
        S3DP_1 = 51,   

        //Laser
        S3DLv85_0 = 52,
        S3DLv85_1 = 53,
        S3DLv85_2 = 54,

        //Optical unit
        S3DQv70_0 = 55,
        S3DQv70_1 = 56,

        S3DPv48_0 = 57, // HV Mirr
        S3DPv48_1 = 58,

        S3DPv50_0 = 59, // HV Pan add RF input for spectrometer
        S3DPv50_1 = 60,

        //BP05 - HV Scanner, on-board HV generation
        BP05_1 = 61,
        BX05 = 62,

        MHZ210_0 = 63,
        MHZ210_1 = 64,

        // BW55 - BV05B (Board for Laser in Measurement box, single channel)
        BW55 = 65,
        LSFTY = 66,

        // BP05 HV - Mirror Scanner with HV generation instead of external HV supply
        BP05_HV = 67,

        // BW56 - BM03 (13-ch measuring box) Board
        BW56 = 68,

        // BL92 - BM03 Laser Board
        BL92_1 = 69,

        // BR16 - BM03 RF Board
        BR16_0 = 70,
        BR16_1 = 71,

        // BR15 - BM03 Spectroscope RF Board
        BR15_0 = 72,
        BR15_1 = 73,

        // BT36 - Temperature board (plugged to all BT36 supported boxes) 
        BT36 = 74,
        // BT38 - Temperature board v2 (DS2482 1-Wire, 4-ch)
        BT38 = 75,

        // BW57 - BM03 power module
        BW57 = 76,

        // BX62 for BX61C
        BX62 = 77,

        // BR17 BM03 HV RF Generator
        BR17_0 = 78,
        BR17_1 = 79,
        BR17_2 = 80,

        //BW58 - PBC MADC Generator for BX61
        BW58 = 81,

        // BV in Measurement Box
        BV30 = 82,

        // BP06 - AWG Multiscan Solid-state Laser driver board (B04-board)
        BP06_1 = 83,

        // BR18 - BM04 HV RF Generator board
        BR18_0 = 84,
        BR18_1 = 85,
        BR18_2 = 86,

        // BP06B - AWG Multiscan Solid-state Laser driver board (B05-board)
        BP06B_1 = 87,
        BP06B_0 = 88,

        // BL93 - Enhanced Laser board
        BL93_0 = 89,
        BL93_1 = 90,

        // BL92B - Modified Laser board, Pol3pPrism special
        BL92B_1 = 91,

        // BR17B - Extended RF generator, Pol3pPrism special
        BR17B_2 = 92,

        // BP05B - Extended V/O control, Pol3pPrism special
        BP05B_1 = 93,

        // BL93D - Mixed Laser board, Pol3pPrism special
        BL93D_1 = 94,

        // BX62B - measurement box demonstration model
        BX62B = 95,

        // BL93 - Enhanced Laser board
        BL93G_1 = 96,

        // BL93 - Enhanced Laser board
        BL93C_1 = 97,

        // BL93 - Enhanced Laser board
        BL93E_1 = 98,

        // BL93 - Enhanced Laser board
        BL93F_1 = 99,

        // BL93 - Enhanced Laser board
        BL93H_1 = 100,

        // BX62C - measurement box special
        BX62C = 101,

        // BW58B - MADC for BX61C_Z measurement box
        BW58B = 102,

        // BL95 - Extended Laser board
        BL95_0 = 103,

        // BL95G
        BL95G_1 = 104,

        // BL95H
        BL95H_1 = 105,

        // BL92H board
        BL92H_1 = 106,

        // BX61C_Z
        BX61C = 107,

        // BL94H board
        BL94H_1 = 108,

        // BT3804A
        BT3804 = 109,

        BM01 = 110,

        BK01 = 111,

        BM01T = 112,

        BW61 = 113,

        BX63C = 114,

        BK02 = 115,

        BX63B = 116,

        BX65C = 117,

        BX65B = 118,

        BX66C = 121,

        BX66B = 122,

        // BA87 - CBUS module
        BA87 = 126,

        // BR19 - BM05 HV RF Generator board
        BR19_0 = 127,
        BR19_1 = 128,
        BR19_2 = 129,

        // BP07 - BM05 enhanced V/O control
        BP07A = 130,
        BP07B = 131,

        // BT43E - BM05 temperature control port expander
        BT43E = 132,

        // BW62 - BX59C 12-ch Measuring Box board
        BW62 = 133,

        // BX59C - BX59C 12-ch Measuring Box
        BX59C = 134,
        BX59B = 135,

        // BM02 - control board for BX59C Measuring Box
        BM02 = 136,

        // BW63 - control BX58C Measuring Box
        BW63 = 137,

        // BL96 - BX58C 4-ch solid state Laser driver
        BL96 = 138,

        // BV03A - BX59C 3-ch laser V/O control
        BV03A = 139,

        // BL97 - BX58C 5-ch laser profile modulator
        BL97 = 140,

        //BL20 - BX58C RF Frequency generation card
        BL20 = 141,

        // BX58C - 6-ch Measuring Box
        BX58C = 142,
        BX58B = 143,

        // BW64 - BX58C measuring box board
        BW64 = 144,

        // BR20 - BM05 HV RF Generator board for 150-200 MHz
        BR20_0 = 145,
        BR20_1 = 146,
        BR20_2 = 147,

        // BL81 - BILDR_SubD9
        BL81 = 201,

        // Expansion box BX04K
        EXP = 202,

        BX57C = 203,
        BX57B = 204,

        BX58E = 205,
        BX58D = 206,

        BP11 = 207,

        BL80 = 208,
        
        BL40 = 209,
        BX40B = 210,
        BX40C = 211,

        BL82 = 212,

        BX57E = 213,
        BX57D = 214,
        BP11B = 215,
        BP11C = 216,
        BV06A = 217,
        BV07A = 218,

        BP12A = 219,
        BP12B = 220,
        BX41B = 221,
        BX41C = 222,
        BX41D = 223,
        BX41E = 224,
        BT48A = 225,
        BT49A = 226,

        BP14A = 227,
        BT43A = 228,

        // extended id
        EXTID = 250,
        CLDR = 255,

        /// <summary>
        /// Extended identifiers start at 256 + 769, above the byte range used by the ids below
        /// EXTID, so they cannot be stored in a single byte.
        /// </summary>
        BX41T0 = 256 + 769,

        BT49T = 256 + 770,
        BP15A = 256 + 771,
        BP16A = 256 + 772,
        BP16B = 256 + 773,
        BI10A = 256 + 774,
        BT50A = 256 + 775,

        BT51A = 256 + 776,
        BL40B = 256 + 777,

        BP14B = 256 + 778,
        BP15B = 256 + 779,
        BL82B = 256 + 780,

        BP12C = 256 + 781,
        BP12D = 256 + 782,
        
        BL97B = 256 + 783,

        BP07C = 256 + 784,

        /// <summary>
        /// Sentinel placed at the top of the int range so it cannot clash with any real identifier.
        /// </summary>
        Invalid = Int32.MaxValue

    }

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

    public enum Activity : int
    {
        Exclusive = 0,
        Concurrent = 1
    }

    public enum CBUSParams : int
    {
        E_V,
        E_C,
        L0_A,
        L0_P0,
        L0_P1,
        L1_A,
        L1_P0,
        L1_P1,
        Q_P,
        Q_K,
        P1_A,
        Generic,
        L2_A,
        L3_A,
        L0_B,
        L0_R,
        L1_B,
        A_0,
        C_A0,
        C_A1,
        C_A2,
        C_A3,
        Q_L,
        Q_M,
        Q_S,
        Q_D,
        Q_W,
        Q_C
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
