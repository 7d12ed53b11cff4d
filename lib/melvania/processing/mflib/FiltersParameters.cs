using System;
using System.Xml.Serialization;

namespace melvania.processing.mflib
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class FiltersParameters
    {
        private ProjManageType projectManageField;

        private FiltersType filtersField;

        private MakeScanType makeScanField;
        private FiltersParametersVersion versionField;

        private string processingClassField;

        public FiltersParameters()
        {
            this.processingClassField = "unknown";
        }

        /// <remarks/>
        public ProjManageType ProjectManage
        {
            get
            {
                return this.projectManageField;
            }
            set
            {
                this.projectManageField = value;
            }
        }

        /// <remarks/>
        public FiltersType Filters
        {
            get
            {
                return this.filtersField;
            }
            set
            {
                this.filtersField = value;
            }
        }

        /// <remarks/>
        public MakeScanType MakeScan
        {
            get
            {
                return this.makeScanField;
            }
            set
            {
                this.makeScanField = value;
            }
        }

        /// <remarks/>
        public FiltersParametersVersion Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("unknown")]
        public string ProcessingClass
        {
            get
            {
                return this.processingClassField;
            }
            set
            {
                this.processingClassField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ProjManageType
    {
        private bool saveResolvedPointsField;

        public ProjManageType()
        {
            this.saveResolvedPointsField = true;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool SaveResolvedPoints
        {
            get
            {
                return this.saveResolvedPointsField;
            }
            set
            {
                this.saveResolvedPointsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MakeScanType
    {
        private RU_Algorithm algorithmField;

        private int smoothLFField;

        private double centralDistanceField;

        public MakeScanType()
        {
            this.algorithmField = RU_Algorithm.Heuristic1D;
            this.smoothLFField = 1;
            this.centralDistanceField = 1000000;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(RU_Algorithm.Heuristic1D)]
        public RU_Algorithm Algorithm
        {
            get
            {
                return this.algorithmField;
            }
            set
            {
                this.algorithmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int SmoothLF
        {
            get
            {
                return this.smoothLFField;
            }
            set
            {
                this.smoothLFField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1000000)]
        public double CentralDistance
        {
            get
            {
                return this.centralDistanceField;
            }
            set
            {
                this.centralDistanceField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FiltersType
    {
        private int aMaxField;

        private int aMinField;

        private int dMaxField;

        private int dMinField;

        private double gapWidthField;

        private double minAreaField;

        private double incidenceAngleField;

        private bool wideCracksField;

        private bool bUseAMaxField;

        private bool bUseAMinField;

        private bool bUseDMaxField;

        private bool bUseDMinField;

        private bool bUseGapsField;

        private bool bUseCtrDataField;

        private bool bUseInsDataField;

        private bool bUseMinAreaField;

        private bool bUseIncAngleField;

        private bool bUseContrAmpField;

        private bool bUseWideCracksField;

        public FiltersType()
        {
            this.aMaxField = 20000;
            this.aMinField = 100;
            this.dMaxField = 1000000000;
            this.dMinField = 0;
            this.gapWidthField = 1.0;
            this.minAreaField = 20.0;
            this.incidenceAngleField = 5.0;
            this.wideCracksField = false;
            this.bUseAMaxField = false;
            this.bUseAMinField = true;
            this.bUseDMaxField = false;
            this.bUseDMinField = false;
            this.bUseGapsField = false;
            this.bUseCtrDataField = false;
            this.bUseInsDataField = false;
            this.bUseMinAreaField = true;
            this.bUseIncAngleField = false;
            this.bUseContrAmpField = false;
            this.bUseWideCracksField = false;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(20000)]
        public int AMax
        {
            get
            {
                return this.aMaxField;
            }
            set
            {
                this.aMaxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(100)]
        public int AMin
        {
            get
            {
                return this.aMinField;
            }
            set
            {
                this.aMinField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1000000000)]
        public int DMax
        {
            get
            {
                return this.dMaxField;
            }
            set
            {
                this.dMaxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int DMin
        {
            get
            {
                return this.dMinField;
            }
            set
            {
                this.dMinField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1.0)]
        public double GapWidth
        {
            get
            {
                return this.gapWidthField;
            }
            set
            {
                this.gapWidthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(20.0)]
        public double MinArea
        {
            get
            {
                return this.minAreaField;
            }
            set
            {
                this.minAreaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(5.0)]
        public double IncidenceAngle
        {
            get
            {
                return this.incidenceAngleField;
            }
            set
            {
                this.incidenceAngleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WideCracks
        {
            get
            {
                return this.wideCracksField;
            }
            set
            {
                this.wideCracksField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseAMax
        {
            get
            {
                return this.bUseAMaxField;
            }
            set
            {
                this.bUseAMaxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool bUseAMin
        {
            get
            {
                return this.bUseAMinField;
            }
            set
            {
                this.bUseAMinField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseDMax
        {
            get
            {
                return this.bUseDMaxField;
            }
            set
            {
                this.bUseDMaxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseDMin
        {
            get
            {
                return this.bUseDMinField;
            }
            set
            {
                this.bUseDMinField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseGaps
        {
            get
            {
                return this.bUseGapsField;
            }
            set
            {
                this.bUseGapsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseCtrData
        {
            get
            {
                return this.bUseCtrDataField;
            }
            set
            {
                this.bUseCtrDataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseInsData
        {
            get
            {
                return this.bUseInsDataField;
            }
            set
            {
                this.bUseInsDataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool bUseMinArea
        {
            get
            {
                return this.bUseMinAreaField;
            }
            set
            {
                this.bUseMinAreaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseIncAngle
        {
            get
            {
                return this.bUseIncAngleField;
            }
            set
            {
                this.bUseIncAngleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseContrAmp
        {
            get
            {
                return this.bUseContrAmpField;
            }
            set
            {
                this.bUseContrAmpField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool bUseWideCracks
        {
            get
            {
                return this.bUseWideCracksField;
            }
            set
            {
                this.bUseWideCracksField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FiltersParametersVersion
    {
        private int majorField;

        private bool majorFieldSpecified;

        private int minorField;

        private bool minorFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Major
        {
            get
            {
                return this.majorField;
            }
            set
            {
                this.majorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MajorSpecified
        {
            get
            {
                return this.majorFieldSpecified;
            }
            set
            {
                this.majorFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Minor
        {
            get
            {
                return this.minorField;
            }
            set
            {
                this.minorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinorSpecified
        {
            get
            {
                return this.minorFieldSpecified;
            }
            set
            {
                this.minorFieldSpecified = value;
            }
        }
    }
}
