namespace melvania.lib.RelPRVClasses {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ResolveAmbiguityConfType {
        
        private string confKeyField;
        
        private double minFreqField;
        
        private bool minFreqFieldSpecified;
        
        private string weightField;
        
        private double maxDistanceField;
        
        private string noiseCorrectionField;
        
        public ResolveAmbiguityConfType() {
            this.maxDistanceField = 2000000000;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinFreq {
            get {
                return this.minFreqField;
            }
            set {
                this.minFreqField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinFreqSpecified {
            get {
                return this.minFreqFieldSpecified;
            }
            set {
                this.minFreqFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(2000000000D)]
        public double MaxDistance {
            get {
                return this.maxDistanceField;
            }
            set {
                this.maxDistanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoiseCorrection {
            get {
                return this.noiseCorrectionField;
            }
            set {
                this.noiseCorrectionField = value;
            }
        }
    }
}
