using System.Xml;
using System.Xml.Serialization;

namespace melvania.processing.markers
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class MarkersXML {
    
    private MarkersXMLMarkerXML[] markerXMLField;
    
    [System.Xml.Serialization.XmlElementAttribute("MarkerXML")]
    public MarkersXMLMarkerXML[] MarkerXML {
        get {
            return this.markerXMLField;
        }
        set {
            this.markerXMLField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MarkersXMLMarkerXML {
    
    private string nameField;
    
    private string typeField;

    private int colorField;
    
    private decimal xField;
    
    private decimal yField;
    
    private decimal zField;
    
    private decimal vxField;
    
    private decimal vyField;
    
    private decimal vzField;
    
    private decimal p1Field;
    
    private decimal p2Field;
    
    private decimal p3Field;
    
    private decimal p4Field;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Color
      {
      get
        {
        return this.colorField;
        }
      set
        {
        this.colorField = value;
        }
      }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal Z {
        get {
            return this.zField;
        }
        set {
            this.zField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal VX {
        get {
            return this.vxField;
        }
        set {
            this.vxField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal VY {
        get {
            return this.vyField;
        }
        set {
            this.vyField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal VZ {
        get {
            return this.vzField;
        }
        set {
            this.vzField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal p1 {
        get {
            return this.p1Field;
        }
        set {
            this.p1Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal p2 {
        get {
            return this.p2Field;
        }
        set {
            this.p2Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal p3 {
        get {
            return this.p3Field;
        }
        set {
            this.p3Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal p4 {
        get {
            return this.p4Field;
        }
        set {
            this.p4Field = value;
        }
    }
    }
}
