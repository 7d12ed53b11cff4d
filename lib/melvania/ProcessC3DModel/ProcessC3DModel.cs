using System;
using System.IO;
using System.Xml.Serialization;

namespace melvania.ProcessC3DModel {
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DMarkersType {
    
    private bool searchMarkersField;
    
    private string markersFormatField;
    
    private int maxNMarkersField;
    
    private int markersMaxDistField;
    
    private int markersMinDistField;
    
    private bool rectangularField;
    
    private bool sphericalField;
    
    private bool circularField;
    
    private double rMinField;
    
    private double rMaxField;
    
    private double rectangularQualField;
    
    private double sphericalQualField;
    
    private int thresholdField;
    
    private double sSizeField;
    
    public C3DMarkersType() {
        this.searchMarkersField = true;
        this.markersFormatField = "mrk";
        this.maxNMarkersField = 32;
        this.markersMaxDistField = 100000000;
        this.markersMinDistField = 0;
        this.rectangularField = true;
        this.sphericalField = false;
        this.circularField = false;
        this.rMinField = 15D;
        this.rMaxField = 250D;
        this.rectangularQualField = 0.66D;
        this.sphericalQualField = 0.05D;
        this.thresholdField = 1000;
        this.sSizeField = 3D;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool SearchMarkers {
        get {
            return this.searchMarkersField;
        }
        set {
            this.searchMarkersField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("mrk")]
    public string MarkersFormat {
        get {
            return this.markersFormatField;
        }
        set {
            this.markersFormatField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxNMarkers {
        get {
            return this.maxNMarkersField;
        }
        set {
            this.maxNMarkersField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(100000000)]
    public int MarkersMaxDist {
        get {
            return this.markersMaxDistField;
        }
        set {
            this.markersMaxDistField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int MarkersMinDist {
        get {
            return this.markersMinDistField;
        }
        set {
            this.markersMinDistField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool Rectangular {
        get {
            return this.rectangularField;
        }
        set {
            this.rectangularField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool Spherical {
        get {
            return this.sphericalField;
        }
        set {
            this.sphericalField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool Circular {
        get {
            return this.circularField;
        }
        set {
            this.circularField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(15D)]
    public double RMin {
        get {
            return this.rMinField;
        }
        set {
            this.rMinField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(250D)]
    public double RMax {
        get {
            return this.rMaxField;
        }
        set {
            this.rMaxField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0.66D)]
    public double RectangularQual {
        get {
            return this.rectangularQualField;
        }
        set {
            this.rectangularQualField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0.05D)]
    public double SphericalQual {
        get {
            return this.sphericalQualField;
        }
        set {
            this.sphericalQualField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(1000)]
    public int Threshold {
        get {
            return this.thresholdField;
        }
        set {
            this.thresholdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(3D)]
    public double SSize {
        get {
            return this.sSizeField;
        }
        set {
            this.sSizeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DPictureType {
    
    private bool saveImageField;
    
    private string imgFormatField;
    
    private double res2DField;
    
    private bool sphericalImgField;
    
    public C3DPictureType() {
        this.saveImageField = false;
        this.imgFormatField = "jpg";
        this.res2DField = 20D;
        this.sphericalImgField = false;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SaveImage {
        get {
            return this.saveImageField;
        }
        set {
            this.saveImageField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("jpg")]
    public string ImgFormat {
        get {
            return this.imgFormatField;
        }
        set {
            this.imgFormatField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(20D)]
    public double Res2D {
        get {
            return this.res2DField;
        }
        set {
            this.res2DField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SphericalImg {
        get {
            return this.sphericalImgField;
        }
        set {
            this.sphericalImgField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DCloudType {
    
    private bool savePointCloudField;
    
    private string cloudFormatField;
    
    private double xYZDensityField;
    
    private int gridPointsField;
    
    private bool pTXEqResolField;
    
    private bool adjAmpField;
    
    private bool normAmpField;
    
    private double normAmpPercentField;
    
    public C3DCloudType() {
        this.savePointCloudField = true;
        this.cloudFormatField = "ptx";
        this.xYZDensityField = 100D;
        this.gridPointsField = 0;
        this.pTXEqResolField = true;
        this.adjAmpField = false;
        this.normAmpField = false;
        this.normAmpPercentField = 100D;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool SavePointCloud {
        get {
            return this.savePointCloudField;
        }
        set {
            this.savePointCloudField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("ptx")]
    public string CloudFormat {
        get {
            return this.cloudFormatField;
        }
        set {
            this.cloudFormatField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(100D)]
    public double XYZDensity {
        get {
            return this.xYZDensityField;
        }
        set {
            this.xYZDensityField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int GridPoints {
        get {
            return this.gridPointsField;
        }
        set {
            this.gridPointsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool PTXEqResol {
        get {
            return this.pTXEqResolField;
        }
        set {
            this.pTXEqResolField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool AdjAmp {
        get {
            return this.adjAmpField;
        }
        set {
            this.adjAmpField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool NormAmp {
        get {
            return this.normAmpField;
        }
        set {
            this.normAmpField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(100D)]
    public double NormAmpPercent {
        get {
            return this.normAmpPercentField;
        }
        set {
            this.normAmpPercentField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DSectorType {
    
    private bool useSectorField;
    
    private int scanSideField;
    
    private double sectorBottomField;
    
    private double sectorTopField;
    
    private double sectorLeftField;
    
    private double sectorRightField;
    
    public C3DSectorType() {
        this.useSectorField = true;
        this.scanSideField = 3;
        this.sectorBottomField = 45D;
        this.sectorTopField = 180D;
        this.sectorLeftField = 0D;
        this.sectorRightField = 185D;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool UseSector {
        get {
            return this.useSectorField;
        }
        set {
            this.useSectorField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(3)]
    public int ScanSide {
        get {
            return this.scanSideField;
        }
        set {
            this.scanSideField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(45D)]
    public double SectorBottom {
        get {
            return this.sectorBottomField;
        }
        set {
            this.sectorBottomField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(180D)]
    public double SectorTop {
        get {
            return this.sectorTopField;
        }
        set {
            this.sectorTopField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0D)]
    public double SectorLeft {
        get {
            return this.sectorLeftField;
        }
        set {
            this.sectorLeftField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(185D)]
    public double SectorRight {
        get {
            return this.sectorRightField;
        }
        set {
            this.sectorRightField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DProcessType {
    
    private bool zendeNixFromScanField;
    
    private string zendeNixFolderField;
    
    private string filtersFileNameField;
    
    private double cDistField;
    
    private int lFSmoothField;
    
    private double altitudeField;
    
    public C3DProcessType() {
        this.zendeNixFromScanField = false;
        this.zendeNixFolderField = "";
        this.filtersFileNameField = "";
        this.cDistField = 1D;
        this.lFSmoothField = 1;
        this.altitudeField = 0D;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool ZENDENIXFromScan {
        get {
            return this.zendeNixFromScanField;
        }
        set {
            this.zendeNixFromScanField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("")]
    public string ZENDENIXFolder {
        get {
            return this.zendeNixFolderField;
        }
        set {
            this.zendeNixFolderField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("")]
    public string FiltersFileName {
        get {
            return this.filtersFileNameField;
        }
        set {
            this.filtersFileNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(1D)]
    public double CDist {
        get {
            return this.cDistField;
        }
        set {
            this.cDistField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(1)]
    public int LFSmooth {
        get {
            return this.lFSmoothField;
        }
        set {
            this.lFSmoothField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(0D)]
    public double Altitude {
        get {
            return this.altitudeField;
        }
        set {
            this.altitudeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class C3DUCSType {
    
    private bool absPanField;
    
    private bool useTiltField;
    
    private bool zUpField;
    
    private bool altCoordField;
    
    private bool useTransFilesField;
    
    private string unitsField;
    
    private bool useTargetsBaseField;
    
    private string targetsBaseField;
    
    private string baseUnitsField;
    
    private bool expandBaseField;
    
    private bool changeMarkersFromBaseField;
    
    private bool useOldTraFilesField;
    
    private bool useTargetsBaseExField;
    
    private string targetsBaseExField;
    
    private bool unmatchedField;
    
    public C3DUCSType() {
        this.absPanField = false;
        this.useTiltField = false;
        this.zUpField = true;
        this.altCoordField = false;
        this.useTransFilesField = false;
        this.unitsField = "m";
        this.useTargetsBaseField = false;
        this.baseUnitsField = "auto";
        this.expandBaseField = false;
        this.changeMarkersFromBaseField = false;
        this.useOldTraFilesField = false;
        this.useTargetsBaseExField = false;
        this.unmatchedField = false;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool AbsPan {
        get {
            return this.absPanField;
        }
        set {
            this.absPanField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseTilt {
        get {
            return this.useTiltField;
        }
        set {
            this.useTiltField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool ZUp {
        get {
            return this.zUpField;
        }
        set {
            this.zUpField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool AltCoord {
        get {
            return this.altCoordField;
        }
        set {
            this.altCoordField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseTransFiles {
        get {
            return this.useTransFilesField;
        }
        set {
            this.useTransFilesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("m")]
    public string Units {
        get {
            return this.unitsField;
        }
        set {
            this.unitsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseTargetsBase {
        get {
            return this.useTargetsBaseField;
        }
        set {
            this.useTargetsBaseField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TargetsBase {
        get {
            return this.targetsBaseField;
        }
        set {
            this.targetsBaseField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("auto")]
    public string BaseUnits {
        get {
            return this.baseUnitsField;
        }
        set {
            this.baseUnitsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool ExpandBase {
        get {
            return this.expandBaseField;
        }
        set {
            this.expandBaseField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool ChangeMarkersFromBase {
        get {
            return this.changeMarkersFromBaseField;
        }
        set {
            this.changeMarkersFromBaseField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseOldTraFiles {
        get {
            return this.useOldTraFilesField;
        }
        set {
            this.useOldTraFilesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseTargetsBaseEx {
        get {
            return this.useTargetsBaseExField;
        }
        set {
            this.useTargetsBaseExField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TargetsBaseEx {
        get {
            return this.targetsBaseExField;
        }
        set {
            this.targetsBaseExField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool Unmatched {
        get {
            return this.unmatchedField;
        }
        set {
            this.unmatchedField = value;
        }
    }
}

public class ScanData {
    public string FName;
    public long   Size;
    public bool   HasC3D;

    public void Update() {
      HasC3D = File.Exists(FName + ".c3d");
      if (HasC3D) {
        try {
          FileStream file = new FileStream(FName + ".c3d", FileMode.Open, FileAccess.Read);
          Size = file.Length;
          file.Close();
        }
        catch {
          HasC3D = false;
        }
      }
    }
    public string GetString() {
      string t = Path.GetFileName(FName);
      if (HasC3D) {
        t += string.Format(" ({0:F2} MB) c3d", ((double)Size)/1024/1024);
      }
      return t;
    }

    public string GetC3D() {
      return FName + ".c3d";
    }

    public string GetResName(string ext) {
      return FName + "." + ext;
    }

    public string GetPTS(string fmt) {
      return FName + "." + ProcessC3DFormModel.ExtensionByCloudFormat(fmt);
    }
    public string GetMrkName(string ext) {
      if (ext.ToLower()=="mrk") return FName + ".mrk";
      return FName + "_mrk." + ext;
    }
    
    public string GetKey() {
      return Path.GetFileName(FName).ToLower();
    }
    public string GetTempCloudName() {
      return FName + "_ex.btx";
    }
    public string GetTempMRKName() {
      return FName + "_ex.mrk";
    }
    public override bool Equals(object obj) {
      return obj is ScanData && ((ScanData)obj).FName==FName;
    }
    public override int GetHashCode() {
      return FName.GetHashCode();
    }
    
  }

  class NewScanData {
    public NewScanData() {}
    internal string Name;
    internal long   Size;
    internal DateTime  CreTime;
    internal DateTime  ModTime;
  }
}
