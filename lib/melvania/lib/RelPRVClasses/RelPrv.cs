using System;
using System.Xml.Serialization;

namespace melvania.lib.RelPRVClasses
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum AxisRole {
        
        /// <remarks/>
        MirrorAxis,
        
        /// <remarks/>
        PanAxis,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum BA83Version {
        
        /// <remarks/>
        BA8301,
        
        /// <remarks/>
        BA8302,
        
        /// <remarks/>
        BA83_VV_10,
        
        /// <remarks/>
        BA87_V0,
        
        /// <remarks/>
        BA87_T0,
        
        /// <remarks/>
        BA87_T1,
        
        /// <remarks/>
        BA87_T2,
        
        /// <remarks/>
        BA87_P0,
        
        /// <remarks/>
        BA87_P1,
        
        /// <remarks/>
        BA87_P2,
        
        /// <remarks/>
        BA87_R0,
        
        /// <remarks/>
        BA87_R1,
        
        /// <remarks/>
        BA87_R2,
        
        /// <remarks/>
        BA8X_P0,
        
        /// <remarks/>
        BA8X_P1,
        
        /// <remarks/>
        BA8X_P2,
        
        /// <remarks/>
        BA83_T2,
        
        /// <remarks/>
        BA8303,
        
        /// <remarks/>
        BA8801,
        
        /// <remarks/>
        BAUSB,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum BY73Version {
        
        /// <remarks/>
        BY7301,
        
        /// <remarks/>
        BY7302,
        
        /// <remarks/>
        BY7302_X,
        
        /// <remarks/>
        BY73_T1,
        
        /// <remarks/>
        BY73_T2,
        
        /// <remarks/>
        BY73_TS,
        
        /// <remarks/>
        BY73_T3,
        
        /// <remarks/>
        BY73_C,

        /// <remarks/>
        BY74_A,
        
        /// <remarks/>
        BY74_T1,
        
        /// <remarks/>
        BY74_T2,
        
        /// <remarks/>
        BY74_T3,
        
        /// <remarks/>
        BY74_B,
        
        /// <remarks/>
        BY74_C,

        /// <remarks/>
        BY76_A,
        
        /// <remarks/>
        BY76_T1,
        
        /// <remarks/>
        BY76_T2,
        
        /// <remarks/>
        BY76_T3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum CBUS_ID_Type {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        S3DBv20,
        
        /// <remarks/>
        S3DEv40,
        
        /// <remarks/>
        S3DEv41,
        
        /// <remarks/>
        S3DIv21,
        
        /// <remarks/>
        S3DLv54,

        /// <remarks/>
        S3DLv61,
        
        /// <remarks/>
        S3DNv30,
        
        /// <remarks/>
        S3DLv70,
        
        /// <remarks/>
        S3DOv20,
        
        /// <remarks/>
        S3DLv75,
        
        /// <remarks/>
        S3DQv61,
        
        /// <remarks/>
        S3DRv25,
        
        /// <remarks/>
        S3DWv20,
        
        /// <remarks/>
        S3DCv40,
        
        /// <remarks/>
        S3DOv30,

        /// <remarks/>
        S3DCv41,
        
        /// <remarks/>
        S3DCv42,

        /// <remarks/>
        S3DQv62,

        /// <remarks/>
        S3DCv43,
        
        /// <remarks/>
        S3DLv77,
        
        /// <remarks/>
        S3DLv80,


        /// <remarks/>
        S3DCv80,

        /// <remarks/>
        S3DHv41x12,
        
        /// <remarks/>
        S3DEv50,

        /// <remarks/>
        S3DP_0,
        
        /// <remarks/>
        S3DP_1,

        /// <remarks/>
        S3DLv85_0,
        
        /// <remarks/>
        S3DLv85_1,
        
        /// <remarks/>
        S3DLv85_2,

        /// <remarks/>
        S3DQv70_0,
        
        /// <remarks/>
        S3DQv70_1,



        /// <remarks/>
        S3DPv48_0,
        
        /// <remarks/>
        S3DPv48_1,
        
        /// <remarks/>
        S3DPv50_0,
        
        /// <remarks/>
        S3DPv50_1,
        
        /// <remarks/>
        MHZ210_0,
        
        /// <remarks/>
        MHZ210_1,
        
        /// <remarks/>
        BR15_0,
        
        /// <remarks/>
        BR15_1,
        
        /// <remarks/>
        BR16_0,
        
        /// <remarks/>
        BR16_1,
        
        /// <remarks/>
        BR17_0,

        /// <remarks/>
        BR17_1,
        
        /// <remarks/>
        BR17_2,
        
        /// <remarks/>
        BR17B_2,

        /// <remarks/>
        BR18_0,
        
        /// <remarks/>
        BR18_1,
        
        /// <remarks/>
        BR18_2,
        
        /// <remarks/>
        BR19_0,
        
        /// <remarks/>
        BR19_1,
        
        /// <remarks/>
        BR19_2,
        
        /// <remarks/>
        BR20_0,
        
        /// <remarks/>
        BR20_1,

        /// <remarks/>
        BR20_2,

        /// <remarks/>
        BW55,

        /// <remarks/>
        BW56,
        
        /// <remarks/>
        BW57,
        
        /// <remarks/>
        BW58,
        
        /// <remarks/>
        BW58B,
        
        /// <remarks/>
        BW61,
        
        /// <remarks/>
        BW62,
        
        /// <remarks/>
        BW63,
        
        /// <remarks/>
        BW64,
        
        /// <remarks/>
        BP05B_1,
        
        /// <remarks/>
        BP05_1,
        
        /// <remarks/>
        BP05_HV,
        
        /// <remarks/>
        BP06_1,
        
        /// <remarks/>
        BP06B_1,
        
        /// <remarks/>
        BP06B_0,
        
        /// <remarks/>
        BP07A,
        
        /// <remarks/>
        BP07B,
        
        /// <remarks/>
        BP07C,
        
        /// <remarks/>
        BP11,
        
        /// <remarks/>
        BP11B,
        
        /// <remarks/>
        BP11C,
        
        /// <remarks/>
        BP12A,
        
        /// <remarks/>
        BP12B,
        
        /// <remarks/>
        BP12C,
        
        /// <remarks/>
        BP12D,
        
        /// <remarks/>
        BP14A,
        
        /// <remarks/>
        BP14B,
        
        /// <remarks/>
        BP15A,
        
        /// <remarks/>
        BP15B,
        
        /// <remarks/>
        BP16A,
        
        /// <remarks/>
        BP16B,
        
        /// <remarks/>
        LSFTY,
        
        /// <remarks/>
        BX61,
        
        /// <remarks/>
        BX61C,
        
        /// <remarks/>
        BX05,
        
        /// <remarks/>
        BX62,
        
        /// <remarks/>
        BX62B,
        
        /// <remarks/>
        BX62C,

        /// <remarks/>
        BX63B,

        /// <remarks/>
        BX63C,

        /// <remarks/>
        BX65C,

        /// <remarks/>
        BX65B,

        /// <remarks/>
        BX66C,

        /// <remarks/>
        BX66B,
        
        /// <remarks/>
        BX59C,
        
        /// <remarks/>
        BX59B,
        
        /// <remarks/>
        BX58C,
        
        /// <remarks/>
        BX58B,
        
        /// <remarks/>
        BX57C,
        
        /// <remarks/>
        BX57B,
        
        /// <remarks/>
        BX58E,
        
        /// <remarks/>
        BX58D,
        
        /// <remarks/>
        BX40C,
        
        /// <remarks/>
        BX40B,
        
        /// <remarks/>
        BX41C,
        
        /// <remarks/>
        BX41B,
        
        /// <remarks/>
        BX41E,
        
        /// <remarks/>
        BX41D,
        
        /// <remarks/>
        BX41T0,
        
        /// <remarks/>
        BL20,
        
        /// <remarks/>
        BL92H_1,
        
        /// <remarks/>
        BL92_1,
        
        /// <remarks/>
        BL92B_1,
        
        /// <remarks/>
        BL93_0,
        
        /// <remarks/>
        BL93_1,
        
        /// <remarks/>
        BL93D_1,
        
        /// <remarks/>
        BL93G_1,
        
        /// <remarks/>
        BL93C_1,
        
        /// <remarks/>
        BL93E_1,
        
        /// <remarks/>
        BL93F_1,
        
        /// <remarks/>
        BL93H_1,
        
        /// <remarks/>
        BL94H_1,
        
        /// <remarks/>
        BL95_0,
        
        /// <remarks/>
        BL95G_1,
        
        /// <remarks/>
        BL95H_1,
        
        /// <remarks/>
        BL96,
        
        /// <remarks/>
        BL97,
        
        /// <remarks/>
        BL97B,
        
        /// <remarks/>
        BL81,
        
        /// <remarks/>
        BL82,
        
        /// <remarks/>
        BL82B,
        
        /// <remarks/>
        BL40,
        
        /// <remarks/>
        BL40B,
        
        /// <remarks/>
        EXP,
        
        /// <remarks/>
        BT36,
        
        /// <remarks/>
        BT38,
        
        /// <remarks/>
        BT3804,
        
        /// <remarks/>
        BT43A,
        
        /// <remarks/>
        BM01,
        
        /// <remarks/>
        BK01,
        
        /// <remarks/>
        BK02,
        
        /// <remarks/>
        BM01T,
        
        /// <remarks/>
        BM02,
        
        /// <remarks/>
        CLDR,
        
        /// <remarks/>
        BA87,

        /// <remarks/>
        BV03A,

        /// <remarks/>
        BV07A,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum DeflectionSystemIdentificationType {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Spherical,
        
        /// <remarks/>
        OEMDeflectionA,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum FBRole {
        
        /// <remarks/>
        Receiver,
        
        /// <remarks/>
        Laser,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum FanRole {
        
        /// <remarks/>
        MotorFan,
        
        /// <remarks/>
        OpticalFan,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        /// <remarks/>
        FBBlueFox3CameraSet,
        
        /// <remarks/>
        FBDMMCameraSet,
        
        /// <remarks/>
        FBOlympusHWSwitchBt22,
        
        /// <remarks/>
        FbOlympusHwSwitch,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum MODULE_ADDR_Type {
        
        /// <remarks/>
        S3DC2,
        
        /// <remarks/>
        S3DC1,
        
        /// <remarks/>
        S3DC,
        
        /// <remarks/>
        S3DO0,
        
        /// <remarks/>
        S3DO1,
        
        /// <remarks/>
        S3DE,
        
        /// <remarks/>
        S3DL0,
        
        /// <remarks/>
        S3DL1,
        
        /// <remarks/>
        S3DL2,
        
        /// <remarks/>
        S3DL3,
        
        /// <remarks/>
        TST0,
        
        /// <remarks/>
        TST1,
        
        /// <remarks/>
        BV0,
        
        /// <remarks/>
        BV1,
        
        /// <remarks/>
        BV2,
        
        /// <remarks/>
        BT2,
        
        /// <remarks/>
        TILT,
        
        /// <remarks/>
        S3DP,
        
        /// <remarks/>
        S3DQ,
        
        /// <remarks/>
        S3DQ0,
        
        /// <remarks/>
        LSFTY,
        
        /// <remarks/>
        S3DN,
        
        /// <remarks/>
        PWR,
        
        /// <remarks/>
        INCLINOMETER,
        
        /// <remarks/>
        ADC,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum MODULE_PROTOCOL_Type {
        
        /// <remarks/>
        CBUS_REV45,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum MODULE_STRUCTURE_Type {
        
        /// <remarks/>
        CBUS_Module,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum ModuleNameType {
        
        /// <remarks/>
        Laser_1,
        
        /// <remarks/>
        Laser_2,
        
        /// <remarks/>
        Laser_2B,
        
        /// <remarks/>
        Laser_2C,
        
        /// <remarks/>
        Laser_2D,
        
        /// <remarks/>
        Laser_2E,
        
        /// <remarks/>
        Laser_2F,
        
        /// <remarks/>
        Laser_2G,
        
        /// <remarks/>
        Laser_3,
        
        /// <remarks/>
        Laser_4,
        
        /// <remarks/>
        Laser_5,
        
        /// <remarks/>
        Laser_6,

        /// <remarks/>
        Contr_0,
        
        /// <remarks/>
        Contr_1,
        
        /// <remarks/>
        HV_1,
        
        /// <remarks/>
        RF_Module_2B,
        
        /// <remarks/>
        RF_Module_2,
        
        /// <remarks/>
        RF_Module_1,

        /// <remarks/>
        Receiver_2,
        
        /// <remarks/>
        Receiver_1,
        
        /// <remarks/>
        Receiver_1B,
        
        /// <remarks/>
        Receiver_BP07,

        /// <remarks/>
        BX61,
        
        
        /// <remarks/>
        BX62,
        
        /// <remarks/>
        BW55,
        
        /// <remarks/>
        BW56,
        
        /// <remarks/>
        BW57,
        
        /// <remarks/>
        BW58,
        
        /// <remarks/>
        BW58B,
        
        /// <remarks/>
        BW61,
        
        /// <remarks/>
        BW62,
        
        /// <remarks/>
        BW63,
        
        /// <remarks/>
        BW64,
        
        /// <remarks/>
        BT36,
        
        /// <remarks/>
        BT38,
        
        /// <remarks/>
        Module_Thermo,

        /// <remarks/>
        BK02,

        /// <remarks/>
        RF_Module_BR15,

        /// <remarks/>
        RF_Module_BR16,

        /// <remarks/>
        RF_Module_BR17,

        /// <remarks/>
        RF_Module_BR17B,

        /// <remarks/>
        RF_Module_BR18,

        /// <remarks/>
        RF_Module_BR19,
        
        /// <remarks/>
        RF_Module_BR20,
        
        /// <remarks/>
        Cross_Module_2,
        
        /// <remarks/>
        Cross_Module_3,
        
        /// <remarks/>
        Cross_Module_4,
        
        /// <remarks/>
        Cross_Module_BX58,

        /// <remarks/>
        Cross_Module_BX4X,
        
        /// <remarks/>
        BA87CBUS,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public enum OpticsType {
        
        /// <remarks/>
        HemiSpherical,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum OscActivityType {
        
        /// <remarks/>
        Concurrent,
        
        /// <remarks/>
        Exclusive,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum OscBrandType {
        
        /// <remarks/>
        ZCOMM,
        
        /// <remarks/>
        Si4133,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum OscIDType {
        
        /// <remarks/>
        Osc0,
        
        /// <remarks/>
        Osc1,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum OscRoleType {
        
        /// <remarks/>
        Signal,
        
        /// <remarks/>
        Heterodyne,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum PacketId {
        
        /// <remarks/>
        Inclinometer,
        
        /// <remarks/>
        Inclinometer1,
        
        /// <remarks/>
        PowerData_BW61,
        
        /// <remarks/>
        PowerData_BW62,
        
        /// <remarks/>
        PowerData_BW63,
        
        /// <remarks/>
        PowerData_BW64,
        
        /// <remarks/>
        RFData_BR19,
        
        /// <remarks/>
        ReceiverData_BPxx,
        
        /// <remarks/>
        LaserData_BL96,

        /// <remarks/>
        LaserData_BL97,
        
        /// <remarks/>
        LaserData_BL81,
        
        /// <remarks/>
        LaserData_BL20,

        /// <remarks/>
        LaserData_BLxx,
        
        /// <remarks/>
        CrossModuleData_BX59,
        
        /// <remarks/>
        CrossModuleData_BX58,

        /// <remarks/>
        ADCModuleData_BA87,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum ProcessingClassType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("..\\Processing\\ViLong.prp")]
        ProcessingViLongprp,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("..\\Processing\\ViShort.prp")]
        ProcessingViShortprp,
        
        /// <remarks/>
        ViLong,
        
        /// <remarks/>
        ViShort,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    public enum ZENDENIXClassTypes {
        
        /// <remarks/>
        CommunicationOnly,
        
        /// <remarks/>
        RangeUnit,
        
        /// <remarks/>
        DeflectionOnly,
        
        /// <remarks/>
        CompleteScanner,
    }
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum StreamRole {
        
        /// <remarks/>
        Inclinometer,
        
        /// <remarks/>
        Inclinometer1,
        
        /// <remarks/>
        PowerData,
        
        /// <remarks/>
        RFData,
        
        /// <remarks/>
        ReceiverData,
        
        /// <remarks/>
        LaserData,
        
        /// <remarks/>
        CrossModuleData,
        
        /// <remarks/>
        ADCModuleData,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum SynthTypes {
        
        /// <remarks/>
        ZCOMM,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum TSRole {
        
        /// <remarks/>
        RF,
        
        /// <remarks/>
        RFV,
        
        /// <remarks/>
        RF2,
        
        /// <remarks/>
        Receiver,
        
        /// <remarks/>
        Laser,
        
        /// <remarks/>
        Power,
        
        /// <remarks/>
        Test,
        
        /// <remarks/>
        ADCBA,
        
        /// <remarks/>
        Exper0,
        
        /// <remarks/>
        Exper1,
        
        /// <remarks/>
        Exper2,
        
        /// <remarks/>
        Exper3,
        
        /// <remarks/>
        Exper4,
        
        /// <remarks/>
        Exper5,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public enum TmlTransportType {
        
        /// <remarks/>
        Emb,
        
        /// <remarks/>
        MCBsp,
    }
}
