namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="corr")]
    [System.Xml.Serialization.XmlRootAttribute("Corrections", Namespace="corr", IsNullable=false)]
    public partial class Corrections {
        
        private string[] ampCorrectionGroupField;
        
        private DistAmplGroupType cDistAmplGroupField;
        
        private CDistAngleType[] cDistAngleGroupField;
        
        private DistDistGroupType cDistDistGroupField;
        
        private CGainType[] cGainGroupField;
        
        private CLTempBoardType[] cLTempBoardGroupField;
        
        private CLTempLaserType[] cLTempLaserGroupField;
        
        private CLTempReceiverType[] cLTempReceiverGroupField;
        
        private CMarkerDataType[] cMarkerDataGroupField;
        
        private COptXTalkType[] cOptXTalkGroupField;
        
        private CPhaseInfoType[] cPhaseInfoGroupField;
        
        private CExtraFreqInfoType[] cExtraFreqInfoGroupField;
        
        private SphericalDeflectionSystemType[] sphericalDeflectionSystemGroupField;
        
        private DelayInfoType delayInfoField;

        private TiltSensorType tiltSensorField;

        private CameraParamsType[] cameraSetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("AmpCorrection", IsNullable=false)]
        public string[] AmpCorrectionGroup {
            get {
                return this.ampCorrectionGroupField;
            }
            set {
                this.ampCorrectionGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmplGroup")]
        public DistAmplGroupType CDistAmplGroup {
            get {
                return this.cDistAmplGroupField;
            }
            set {
                this.cDistAmplGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.DistAngleGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.DistAngle", IsNullable=false)]
        public CDistAngleType[] CDistAngleGroup {
            get {
                return this.cDistAngleGroupField;
            }
            set {
                this.cDistAngleGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistDistGroup")]
        public DistDistGroupType CDistDistGroup {
            get {
                return this.cDistDistGroupField;
            }
            set {
                this.cDistDistGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.GainGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.Gain", IsNullable=false)]
        public CGainType[] CGainGroup {
            get {
                return this.cGainGroupField;
            }
            set {
                this.cGainGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempBoardGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempBoard", IsNullable=false)]
        public CLTempBoardType[] CLTempBoardGroup {
            get {
                return this.cLTempBoardGroupField;
            }
            set {
                this.cLTempBoardGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempLaserGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempLaser", IsNullable=false)]
        public CLTempLaserType[] CLTempLaserGroup {
            get {
                return this.cLTempLaserGroupField;
            }
            set {
                this.cLTempLaserGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempReceiverGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempReceiver", IsNullable=false)]
        public CLTempReceiverType[] CLTempReceiverGroup {
            get {
                return this.cLTempReceiverGroupField;
            }
            set {
                this.cLTempReceiverGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.MarkerDataGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.MarkerData", IsNullable=false)]
        public CMarkerDataType[] CMarkerDataGroup {
            get {
                return this.cMarkerDataGroupField;
            }
            set {
                this.cMarkerDataGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.OptXTalkGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.OptXT", IsNullable=false)]
        public COptXTalkType[] COptXTalkGroup {
            get {
                return this.cOptXTalkGroupField;
            }
            set {
                this.cOptXTalkGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.PhaseInfoGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.PhaseInfo", IsNullable=false)]
        public CPhaseInfoType[] CPhaseInfoGroup {
            get {
                return this.cPhaseInfoGroupField;
            }
            set {
                this.cPhaseInfoGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("C.ExtraFreqInfoGroup")]
        [System.Xml.Serialization.XmlArrayItemAttribute("C.FreqInfo", IsNullable=false)]
        public CExtraFreqInfoType[] CExtraFreqInfoGroup {
            get {
                return this.cExtraFreqInfoGroupField;
            }
            set {
                this.cExtraFreqInfoGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("SphericalDeflectionSystem", IsNullable=false)]
        public SphericalDeflectionSystemType[] SphericalDeflectionSystemGroup {
            get {
                return this.sphericalDeflectionSystemGroupField;
            }
            set {
                this.sphericalDeflectionSystemGroupField = value;
            }
        }
        
        /// <remarks/>
        public DelayInfoType DelayInfo {
            get {
                return this.delayInfoField;
            }
            set {
                this.delayInfoField = value;
            }
        }

        /// <remarks/>
        public TiltSensorType TiltSensor {
            get {
                return this.tiltSensorField;
            }
            set {
                this.tiltSensorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Camera", IsNullable=false)]
        public CameraParamsType[] CameraSet {
            get {
                return this.cameraSetField;
            }
            set {
                this.cameraSetField = value;
            }
        }
    }
}
