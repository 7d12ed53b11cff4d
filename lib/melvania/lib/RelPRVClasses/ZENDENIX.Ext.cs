using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace melvania.lib.RelPRVClasses
{
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class PARAMETERS
    {
        private HistoryType historyField;
        private ConfigurationsType configurationsField;
        private OperationModesType operationModesField;
        private Corrections correctionsField;
        private FunctionalConfiguration functionalConfigurationField;
        private HardwareConfiguration hardwareConfigurationField;
        private HardwareSettings hardwareSettingsField;
        private ScannerIdentification scannerIdentificationField;
        private ParameterFileIdentificationType parameterFileIdentificationField;
        private string versionField;
        private int checkSumField;
        private bool checkSumFieldSpecified;

        /// <remarks/>
        public HistoryType History
        {
            get { return this.historyField; }
            set { this.historyField = value; }
        }

        /// <remarks/>
        public ConfigurationsType Configurations
        {
            get { return this.configurationsField; }
            set { this.configurationsField = value; }
        }

        /// <remarks/>
        public OperationModesType OperationModes
        {
            get { return this.operationModesField; }
            set { this.operationModesField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "corr")]
        public Corrections Corrections
        {
            get { return this.correctionsField; }
            set { this.correctionsField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "hwc")]
        public FunctionalConfiguration FunctionalConfiguration
        {
            get { return this.functionalConfigurationField; }
            set { this.functionalConfigurationField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "hwc")]
        public HardwareConfiguration HardwareConfiguration
        {
            get { return this.hardwareConfigurationField; }
            set { this.hardwareConfigurationField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "hwc")]
        public HardwareSettings HardwareSettings
        {
            get { return this.hardwareSettingsField; }
            set { this.hardwareSettingsField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "hwc")]
        public ScannerIdentification ScannerIdentification
        {
            get { return this.scannerIdentificationField; }
            set { this.scannerIdentificationField = value; }
        }

        /// <remarks/>
        public ParameterFileIdentificationType ParameterFileIdentification
        {
            get { return this.parameterFileIdentificationField; }
            set { this.parameterFileIdentificationField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get { return this.versionField; }
            set { this.versionField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CheckSum
        {
            get { return this.checkSumField; }
            set { this.checkSumField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CheckSumSpecified
        {
            get { return this.checkSumFieldSpecified; }
            set { this.checkSumFieldSpecified = value; }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    public class HistoryType
    {
        private HistoryItemType[] itemField;
        private string zendeNixDeviceIDField;
        private int zendeNixSeqNumberField;
        private bool zendeNixSeqNumberFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Item")]
        public HistoryItemType[] Item
        {
            get { return this.itemField; }
            set { this.itemField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZENDENIXDeviceID
        {
            get { return this.zendeNixDeviceIDField; }
            set { this.zendeNixDeviceIDField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ZENDENIXSeqNumber
        {
            get { return this.zendeNixSeqNumberField; }
            set { this.zendeNixSeqNumberField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZENDENIXSeqNumberSpecified
        {
            get { return this.zendeNixSeqNumberFieldSpecified; }
            set { this.zendeNixSeqNumberFieldSpecified = value; }
        }
    }
}
