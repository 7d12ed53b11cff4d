namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlSetupType
    {
        private int tML_KDPField;

        private bool tML_KDPFieldSpecified;

        private int tML_KIPField;

        private bool tML_KIPFieldSpecified;

        private int tML_KPPField;

        private bool tML_KPPFieldSpecified;

        private int tML_SFTKDPField;

        private bool tML_SFTKDPFieldSpecified;

        private int tML_SFTKIPField;

        private bool tML_SFTKIPFieldSpecified;

        private int tML_SFTKPPField;

        private bool tML_SFTKPPFieldSpecified;

        private int tML_KDFPField;

        private bool tML_KDFPFieldSpecified;

        private int tML_SATPField;

        private bool tML_SATPFieldSpecified;

        private int tML_SATSField;

        private bool tML_SATSFieldSpecified;

        private int tML_IMAXPField;

        private bool tML_IMAXPFieldSpecified;

        private int tML_IMAXSField;

        private bool tML_IMAXSFieldSpecified;

        private int tML_POSOKLIMField;

        private bool tML_POSOKLIMFieldSpecified;

        private int tML_TONPOSOKField;

        private bool tML_TONPOSOKFieldSpecified;

        private int tML_IDRSTEPField;

        private bool tML_IDRSTEPFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KDP
        {
            get
            {
                return this.tML_KDPField;
            }
            set
            {
                this.tML_KDPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KDPSpecified
        {
            get
            {
                return this.tML_KDPFieldSpecified;
            }
            set
            {
                this.tML_KDPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KIP
        {
            get
            {
                return this.tML_KIPField;
            }
            set
            {
                this.tML_KIPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KIPSpecified
        {
            get
            {
                return this.tML_KIPFieldSpecified;
            }
            set
            {
                this.tML_KIPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KPP
        {
            get
            {
                return this.tML_KPPField;
            }
            set
            {
                this.tML_KPPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KPPSpecified
        {
            get
            {
                return this.tML_KPPFieldSpecified;
            }
            set
            {
                this.tML_KPPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKDP
        {
            get
            {
                return this.tML_SFTKDPField;
            }
            set
            {
                this.tML_SFTKDPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKDPSpecified
        {
            get
            {
                return this.tML_SFTKDPFieldSpecified;
            }
            set
            {
                this.tML_SFTKDPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKIP
        {
            get
            {
                return this.tML_SFTKIPField;
            }
            set
            {
                this.tML_SFTKIPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKIPSpecified
        {
            get
            {
                return this.tML_SFTKIPFieldSpecified;
            }
            set
            {
                this.tML_SFTKIPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKPP
        {
            get
            {
                return this.tML_SFTKPPField;
            }
            set
            {
                this.tML_SFTKPPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKPPSpecified
        {
            get
            {
                return this.tML_SFTKPPFieldSpecified;
            }
            set
            {
                this.tML_SFTKPPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KDFP
        {
            get
            {
                return this.tML_KDFPField;
            }
            set
            {
                this.tML_KDFPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KDFPSpecified
        {
            get
            {
                return this.tML_KDFPFieldSpecified;
            }
            set
            {
                this.tML_KDFPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SATP
        {
            get
            {
                return this.tML_SATPField;
            }
            set
            {
                this.tML_SATPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SATPSpecified
        {
            get
            {
                return this.tML_SATPFieldSpecified;
            }
            set
            {
                this.tML_SATPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SATS
        {
            get
            {
                return this.tML_SATSField;
            }
            set
            {
                this.tML_SATSField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SATSSpecified
        {
            get
            {
                return this.tML_SATSFieldSpecified;
            }
            set
            {
                this.tML_SATSFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IMAXP
        {
            get
            {
                return this.tML_IMAXPField;
            }
            set
            {
                this.tML_IMAXPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IMAXPSpecified
        {
            get
            {
                return this.tML_IMAXPFieldSpecified;
            }
            set
            {
                this.tML_IMAXPFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IMAXS
        {
            get
            {
                return this.tML_IMAXSField;
            }
            set
            {
                this.tML_IMAXSField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IMAXSSpecified
        {
            get
            {
                return this.tML_IMAXSFieldSpecified;
            }
            set
            {
                this.tML_IMAXSFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_POSOKLIM
        {
            get
            {
                return this.tML_POSOKLIMField;
            }
            set
            {
                this.tML_POSOKLIMField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_POSOKLIMSpecified
        {
            get
            {
                return this.tML_POSOKLIMFieldSpecified;
            }
            set
            {
                this.tML_POSOKLIMFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_TONPOSOK
        {
            get
            {
                return this.tML_TONPOSOKField;
            }
            set
            {
                this.tML_TONPOSOKField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_TONPOSOKSpecified
        {
            get
            {
                return this.tML_TONPOSOKFieldSpecified;
            }
            set
            {
                this.tML_TONPOSOKFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IDRSTEP
        {
            get
            {
                return this.tML_IDRSTEPField;
            }
            set
            {
                this.tML_IDRSTEPField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IDRSTEPSpecified
        {
            get
            {
                return this.tML_IDRSTEPFieldSpecified;
            }
            set
            {
                this.tML_IDRSTEPFieldSpecified = value;
            }
        }
    }
}
