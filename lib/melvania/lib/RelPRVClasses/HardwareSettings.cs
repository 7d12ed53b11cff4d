namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute("HardwareSettings", Namespace="hwc", IsNullable=false)]
    public partial class HardwareSettings {
        
        private CBUS_ParameterType[] cBUS_SettingsField;
        
        private CommonParametersType[] commonParametersField;
        
        private ConvDeviceType[] convDeviceField;
        
        private HFDeviceType[] hFDeviceField;
        
        private LFDeviceType[] lFDeviceField;
        
        private ConvDeviceBR18Type[] convDeviceBR18Field;
        
        private HeterodyneDeviceBR18Type[] heterodyneDeviceBR18Field;
        
        private BitGenDeviceBR18Type[] bitGenDeviceBR18Field;
        
        private int fOCAL_DISTANCEField;
        
        private bool fOCAL_DISTANCEFieldSpecified;
        
        private UsageType usageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CBUSParameter", IsNullable=false)]
        public CBUS_ParameterType[] CBUS_Settings {
            get {
                return this.cBUS_SettingsField;
            }
            set {
                this.cBUS_SettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommonParameters")]
        public CommonParametersType[] CommonParameters {
            get {
                return this.commonParametersField;
            }
            set {
                this.commonParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice")]
        public ConvDeviceType[] ConvDevice {
            get {
                return this.convDeviceField;
            }
            set {
                this.convDeviceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HFDevice")]
        public HFDeviceType[] HFDevice {
            get {
                return this.hFDeviceField;
            }
            set {
                this.hFDeviceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LFDevice")]
        public LFDeviceType[] LFDevice {
            get {
                return this.lFDeviceField;
            }
            set {
                this.lFDeviceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDeviceBR18")]
        public ConvDeviceBR18Type[] ConvDeviceBR18 {
            get {
                return this.convDeviceBR18Field;
            }
            set {
                this.convDeviceBR18Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HeterodyneDeviceBR18")]
        public HeterodyneDeviceBR18Type[] HeterodyneDeviceBR18 {
            get {
                return this.heterodyneDeviceBR18Field;
            }
            set {
                this.heterodyneDeviceBR18Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BitGenDeviceBR18")]
        public BitGenDeviceBR18Type[] BitGenDeviceBR18 {
            get {
                return this.bitGenDeviceBR18Field;
            }
            set {
                this.bitGenDeviceBR18Field = value;
            }
        }
        
        /// <remarks/>
        public int FOCAL_DISTANCE {
            get {
                return this.fOCAL_DISTANCEField;
            }
            set {
                this.fOCAL_DISTANCEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FOCAL_DISTANCESpecified {
            get {
                return this.fOCAL_DISTANCEFieldSpecified;
            }
            set {
                this.fOCAL_DISTANCEFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public UsageType Usage {
            get {
                return this.usageField;
            }
            set {
                this.usageField = value;
            }
        }
    }
}
