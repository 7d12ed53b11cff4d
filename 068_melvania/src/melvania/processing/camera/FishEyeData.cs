using System;
using System.Xml.Serialization;

namespace melvania.processing.camera
{
    // Используем объявления, предназначенные для инструментов XSD.exe
    // Класс, описывающий параметры и позицию fish-eye камеры
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
    public class FishEyeData
    {

        private string parametersField;
        private string positionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string parameters
        {
            // Возвращает полную строку со всеми параметрами
            get
            {
                return this.parametersField;
            }
            set
            {
                this.parametersField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string position
        {
            get
            {
                return this.positionField;
            }
            set
            {
                this.positionField = value;
            }
        }
    }  
}
