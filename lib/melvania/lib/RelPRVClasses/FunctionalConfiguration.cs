namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute("FunctionalConfiguration", Namespace="hwc", IsNullable=false)]
    public partial class FunctionalConfiguration {
        
        private HVCorrectionPCType hVCorrectionPCField;
        
        private FBFreqType fBFreqField;
        
        private FBTmlActivatorType fBTmlActivatorField;
        
        private CameraType cameraField;
        
        private FunctionalBlockType itemField;
        
        /// <remarks/>
        public HVCorrectionPCType HVCorrectionPC {
            get {
                return this.hVCorrectionPCField;
            }
            set {
                this.hVCorrectionPCField = value;
            }
        }
        
        /// <remarks/>
        public FBFreqType FBFreq {
            get {
                return this.fBFreqField;
            }
            set {
                this.fBFreqField = value;
            }
        }
        
        /// <remarks/>
        public FBTmlActivatorType FBTmlActivator {
            get {
                return this.fBTmlActivatorField;
            }
            set {
                this.fBTmlActivatorField = value;
            }
        }
        
        /// <remarks/>
        public CameraType Camera {
            get {
                return this.cameraField;
            }
            set {
                this.cameraField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FBSphericalDeflection")]
        public FunctionalBlockType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
