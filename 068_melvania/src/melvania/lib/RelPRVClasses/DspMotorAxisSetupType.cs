namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class DspMotorAxisSetupType {
        
        private int pOLESField;
        
        private bool pOLESFieldSpecified;
        
        private int rOTVELField;
        
        private bool rOTVELFieldSpecified;
        
        private int fORCEField;
        
        private bool fORCEFieldSpecified;
        
        private int sFORCEField;
        
        private bool sFORCEFieldSpecified;
        
        private double tIMEOUTField;
        
        private bool tIMEOUTFieldSpecified;
        
        private int kVELField;
        
        private bool kVELFieldSpecified;
        
        private int kANGField;
        
        private bool kANGFieldSpecified;
        
        private double vDMAXField;
        
        private bool vDMAXFieldSpecified;
        
        private int fDECField;
        
        private bool fDECFieldSpecified;
        
        private int mFDECField;
        
        private bool mFDECFieldSpecified;
        
        private int aFLAGSField;
        
        private bool aFLAGSFieldSpecified;
        
        private double vELTOLField;
        
        private bool vELTOLFieldSpecified;
        
        private double vELZEROField;
        
        private bool vELZEROFieldSpecified;
        
        private double pOSTOLField;
        
        private bool pOSTOLFieldSpecified;
        
        private int mAXSTEPSField;
        
        private bool mAXSTEPSFieldSpecified;
        
        private double vMAXField;
        
        private bool vMAXFieldSpecified;
        
        private double vLIMField;
        
        private bool vLIMFieldSpecified;
        
        private double oVCField;
        
        private bool oVCFieldSpecified;
        
        private double cURLIMField;
        
        private bool cURLIMFieldSpecified;
        
        private int kINTField;
        
        private bool kINTFieldSpecified;
        
        private double hALLCORField;
        
        private bool hALLCORFieldSpecified;
        
        private int fLIMITField;
        
        private bool fLIMITFieldSpecified;
        
        private int iNDTOLField;
        
        private bool iNDTOLFieldSpecified;
        
        private int vELMAXField;
        
        private bool vELMAXFieldSpecified;
        
        private int wVELField;
        
        private bool wVELFieldSpecified;
        
        private double kEEPTIMEField;
        
        private bool kEEPTIMEFieldSpecified;
        
        private int kACCField;
        
        private bool kACCFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int POLES {
            get {
                return this.pOLESField;
            }
            set {
                this.pOLESField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool POLESSpecified {
            get {
                return this.pOLESFieldSpecified;
            }
            set {
                this.pOLESFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ROTVEL {
            get {
                return this.rOTVELField;
            }
            set {
                this.rOTVELField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ROTVELSpecified {
            get {
                return this.rOTVELFieldSpecified;
            }
            set {
                this.rOTVELFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FORCE {
            get {
                return this.fORCEField;
            }
            set {
                this.fORCEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FORCESpecified {
            get {
                return this.fORCEFieldSpecified;
            }
            set {
                this.fORCEFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SFORCE {
            get {
                return this.sFORCEField;
            }
            set {
                this.sFORCEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SFORCESpecified {
            get {
                return this.sFORCEFieldSpecified;
            }
            set {
                this.sFORCEFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TIMEOUT {
            get {
                return this.tIMEOUTField;
            }
            set {
                this.tIMEOUTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TIMEOUTSpecified {
            get {
                return this.tIMEOUTFieldSpecified;
            }
            set {
                this.tIMEOUTFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int KVEL {
            get {
                return this.kVELField;
            }
            set {
                this.kVELField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KVELSpecified {
            get {
                return this.kVELFieldSpecified;
            }
            set {
                this.kVELFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int KANG {
            get {
                return this.kANGField;
            }
            set {
                this.kANGField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KANGSpecified {
            get {
                return this.kANGFieldSpecified;
            }
            set {
                this.kANGFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double VDMAX {
            get {
                return this.vDMAXField;
            }
            set {
                this.vDMAXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VDMAXSpecified {
            get {
                return this.vDMAXFieldSpecified;
            }
            set {
                this.vDMAXFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FDEC {
            get {
                return this.fDECField;
            }
            set {
                this.fDECField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FDECSpecified {
            get {
                return this.fDECFieldSpecified;
            }
            set {
                this.fDECFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MFDEC {
            get {
                return this.mFDECField;
            }
            set {
                this.mFDECField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MFDECSpecified {
            get {
                return this.mFDECFieldSpecified;
            }
            set {
                this.mFDECFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AFLAGS {
            get {
                return this.aFLAGSField;
            }
            set {
                this.aFLAGSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AFLAGSSpecified {
            get {
                return this.aFLAGSFieldSpecified;
            }
            set {
                this.aFLAGSFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double VELTOL {
            get {
                return this.vELTOLField;
            }
            set {
                this.vELTOLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VELTOLSpecified {
            get {
                return this.vELTOLFieldSpecified;
            }
            set {
                this.vELTOLFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double VELZERO {
            get {
                return this.vELZEROField;
            }
            set {
                this.vELZEROField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VELZEROSpecified {
            get {
                return this.vELZEROFieldSpecified;
            }
            set {
                this.vELZEROFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double POSTOL {
            get {
                return this.pOSTOLField;
            }
            set {
                this.pOSTOLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool POSTOLSpecified {
            get {
                return this.pOSTOLFieldSpecified;
            }
            set {
                this.pOSTOLFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MAXSTEPS {
            get {
                return this.mAXSTEPSField;
            }
            set {
                this.mAXSTEPSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MAXSTEPSSpecified {
            get {
                return this.mAXSTEPSFieldSpecified;
            }
            set {
                this.mAXSTEPSFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double VMAX {
            get {
                return this.vMAXField;
            }
            set {
                this.vMAXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VMAXSpecified {
            get {
                return this.vMAXFieldSpecified;
            }
            set {
                this.vMAXFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double VLIM {
            get {
                return this.vLIMField;
            }
            set {
                this.vLIMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VLIMSpecified {
            get {
                return this.vLIMFieldSpecified;
            }
            set {
                this.vLIMFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double OVC {
            get {
                return this.oVCField;
            }
            set {
                this.oVCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OVCSpecified {
            get {
                return this.oVCFieldSpecified;
            }
            set {
                this.oVCFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CURLIM {
            get {
                return this.cURLIMField;
            }
            set {
                this.cURLIMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CURLIMSpecified {
            get {
                return this.cURLIMFieldSpecified;
            }
            set {
                this.cURLIMFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int KINT {
            get {
                return this.kINTField;
            }
            set {
                this.kINTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KINTSpecified {
            get {
                return this.kINTFieldSpecified;
            }
            set {
                this.kINTFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HALLCOR {
            get {
                return this.hALLCORField;
            }
            set {
                this.hALLCORField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HALLCORSpecified {
            get {
                return this.hALLCORFieldSpecified;
            }
            set {
                this.hALLCORFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FLIMIT {
            get {
                return this.fLIMITField;
            }
            set {
                this.fLIMITField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FLIMITSpecified {
            get {
                return this.fLIMITFieldSpecified;
            }
            set {
                this.fLIMITFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int INDTOL {
            get {
                return this.iNDTOLField;
            }
            set {
                this.iNDTOLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool INDTOLSpecified {
            get {
                return this.iNDTOLFieldSpecified;
            }
            set {
                this.iNDTOLFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VELMAX {
            get {
                return this.vELMAXField;
            }
            set {
                this.vELMAXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VELMAXSpecified {
            get {
                return this.vELMAXFieldSpecified;
            }
            set {
                this.vELMAXFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WVEL {
            get {
                return this.wVELField;
            }
            set {
                this.wVELField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WVELSpecified {
            get {
                return this.wVELFieldSpecified;
            }
            set {
                this.wVELFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double KEEPTIME {
            get {
                return this.kEEPTIMEField;
            }
            set {
                this.kEEPTIMEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KEEPTIMESpecified {
            get {
                return this.kEEPTIMEFieldSpecified;
            }
            set {
                this.kEEPTIMEFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int KACC {
            get {
                return this.kACCField;
            }
            set {
                this.kACCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KACCSpecified {
            get {
                return this.kACCFieldSpecified;
            }
            set {
                this.kACCFieldSpecified = value;
            }
        }
    }
}
