using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace melvania.ProcessC3DModel
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class C3DProcType
    {

        private C3DSystemType systemField;

        private C3DUCSType uCSField;

        private C3DProcessType procParsField;

        private C3DSectorType sectorField;

        private C3DCloudType cloudField;

        private C3DPictureType pictureField;

        private C3DMarkersType markersField;

        private C3DFiltersType filtersField;

        private C3DPhotosType photosField;
        /// <remarks/>
        public C3DSystemType System
        {
            get
            {
                return this.systemField;
            }
            set
            {
                this.systemField = value;
            }
        }

        /// <remarks/>
        public C3DUCSType UCS
        {
            get
            {
                return this.uCSField;
            }
            set
            {
                this.uCSField = value;
            }
        }

        /// <remarks/>
        public C3DProcessType ProcPars
        {
            get
            {
                return this.procParsField;
            }
            set
            {
                this.procParsField = value;
            }
        }

        /// <remarks/>
        public C3DSectorType Sector
        {
            get
            {
                return this.sectorField;
            }
            set
            {
                this.sectorField = value;
            }
        }

        /// <remarks/>
        public C3DCloudType Cloud
        {
            get
            {
                return this.cloudField;
            }
            set
            {
                this.cloudField = value;
            }
        }

        /// <remarks/>
        public C3DPictureType Picture
        {
            get
            {
                return this.pictureField;
            }
            set
            {
                this.pictureField = value;
            }
        }

        /// <remarks/>
        public C3DMarkersType Markers
        {
            get
            {
                return this.markersField;
            }
            set
            {
                this.markersField = value;
            }
        }

        /// <remarks/>
        public C3DFiltersType Filters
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
        public C3DPhotosType Photos
        {
            get
            {
                return this.photosField;
            }
            set
            {
                this.photosField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class C3DSystemType
    {

        private int nKernelField;

        private bool reProcessField;

        private bool waitForUserField;

        private bool deleteTempFilesField;

        private string lastScanFolderField;

        private bool hideWindowField;

        public C3DSystemType()
        {
            this.nKernelField = ((int)(4));
            this.reProcessField = false;
            this.waitForUserField = false;
            this.deleteTempFilesField = true;
            this.lastScanFolderField = "";
            this.hideWindowField = false;
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(4)]
        public int NKernel
        {
            get
            {
                return this.nKernelField;
            }
            set
            {
                this.nKernelField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool ReProcess
        {
            get
            {
                return this.reProcessField;
            }
            set
            {
                this.reProcessField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool WaitForUser
        {
            get
            {
                return this.waitForUserField;
            }
            set
            {
                this.waitForUserField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(true)]
        public bool DeleteTempFiles
        {
            get
            {
                return this.deleteTempFilesField;
            }
            set
            {
                this.deleteTempFilesField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute("")]
        public string LastScanFolder
        {
            get
            {
                return this.lastScanFolderField;
            }
            set
            {
                this.lastScanFolderField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool HideWindow
        {
            get
            {
                return this.hideWindowField;
            }
            set
            {
                this.hideWindowField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class C3DPhotosType
    {

        private bool useCameraField;

        private bool getCameraParamsFromXMLField;

        private string photosFolderField;

        private string cameraConfigField;

        private bool searchMarkersOnScannerField;

        private bool improveCameraForOnScannerField;

        private bool saveDiffPicturesField;

        private bool autoSelectFolderField;

        private double contrastField;

        private double saturationField;

        public C3DPhotosType()
        {
            this.useCameraField = false;
            this.getCameraParamsFromXMLField = false;
            this.searchMarkersOnScannerField = false;
            this.improveCameraForOnScannerField = false;
            this.saveDiffPicturesField = false;
            this.autoSelectFolderField = true;
            this.contrastField = 0D;
            this.saturationField = 1D;
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseCamera
        {
            get
            {
                return this.useCameraField;
            }
            set
            {
                this.useCameraField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool GetCameraParamsFromXML
        {
            get
            {
                return this.getCameraParamsFromXMLField;
            }
            set
            {
                this.getCameraParamsFromXMLField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string PhotosFolder
        {
            get
            {
                return this.photosFolderField;
            }
            set
            {
                this.photosFolderField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string CameraConfig
        {
            get
            {
                return this.cameraConfigField;
            }
            set
            {
                this.cameraConfigField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool SearchMarkersOnScanner
        {
            get
            {
                return this.searchMarkersOnScannerField;
            }
            set
            {
                this.searchMarkersOnScannerField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool ImproveCameraForOnScanner
        {
            get
            {
                return this.improveCameraForOnScannerField;
            }
            set
            {
                this.improveCameraForOnScannerField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool SaveDiffPictures
        {
            get
            {
                return this.saveDiffPicturesField;
            }
            set
            {
                this.saveDiffPicturesField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(true)]
        public bool AutoSelectFolder
        {
            get
            {
                return this.autoSelectFolderField;
            }
            set
            {
                this.autoSelectFolderField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(0D)]
        public double Contrast
        {
            get
            {
                return this.contrastField;
            }
            set
            {
                this.contrastField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(1D)]
        public double Saturation
        {
            get
            {
                return this.saturationField;
            }
            set
            {
                this.saturationField = value;
            }
        }
       
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class C3DFiltersType
    {

        private bool useMinAmpField;

        private bool useMaxAmpField;

        private bool useSmallAreasField;

        private bool useIncAngleField;

        private bool useGapField;

        private bool useMinDistField;

        private bool useMaxDistField;

        private double minAmpField;

        private double maxAmpField;

        private double smallAreasField;

        private double incAngleField;

        private double gapField;

        private double minDistField;

        private double maxDistField;

        public C3DFiltersType()
        {
            this.useMinAmpField = true;
            this.useMaxAmpField = false;
            this.useSmallAreasField = true;
            this.useIncAngleField = false;
            this.useGapField = false;
            this.useMinDistField = false;
            this.useMaxDistField = false;
            this.minAmpField = 100D;
            this.maxAmpField = 20000D;
            this.smallAreasField = 20D;
            this.incAngleField = 5D;
            this.gapField = 1D;
            this.minDistField = 0D;
            this.maxDistField = 150D;
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(true)]
        public bool UseMinAmp
        {
            get
            {
                return this.useMinAmpField;
            }
            set
            {
                this.useMinAmpField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseMaxAmp
        {
            get
            {
                return this.useMaxAmpField;
            }
            set
            {
                this.useMaxAmpField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(true)]
        public bool UseSmallAreas
        {
            get
            {
                return this.useSmallAreasField;
            }
            set
            {
                this.useSmallAreasField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseIncAngle
        {
            get
            {
                return this.useIncAngleField;
            }
            set
            {
                this.useIncAngleField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseGap
        {
            get
            {
                return this.useGapField;
            }
            set
            {
                this.useGapField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseMinDist
        {
            get
            {
                return this.useMinDistField;
            }
            set
            {
                this.useMinDistField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool UseMaxDist
        {
            get
            {
                return this.useMaxDistField;
            }
            set
            {
                this.useMaxDistField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(100D)]
        public double MinAmp
        {
            get
            {
                return this.minAmpField;
            }
            set
            {
                this.minAmpField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(20000D)]
        public double MaxAmp
        {
            get
            {
                return this.maxAmpField;
            }
            set
            {
                this.maxAmpField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(20D)]
        public double SmallAreas
        {
            get
            {
                return this.smallAreasField;
            }
            set
            {
                this.smallAreasField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(5D)]
        public double IncAngle
        {
            get
            {
                return this.incAngleField;
            }
            set
            {
                this.incAngleField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(1D)]
        public double Gap
        {
            get
            {
                return this.gapField;
            }
            set
            {
                this.gapField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(0D)]
        public double MinDist
        {
            get
            {
                return this.minDistField;
            }
            set
            {
                this.minDistField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(150D)]
        public double MaxDist
        {
            get
            {
                return this.maxDistField;
            }
            set
            {
                this.maxDistField = value;
            }
        }
    }
    
}
