using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace melvania.lib.RelPRVClasses
{
	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "corr")]
	public class AngleThermoCorrType
	{
		private double alphaField;

		private double beta0Field;

		private double beta1Field;

		private double beta2Field;

		private double beta3Field;

		private double t0Field;

		private bool enabledField;

		private bool enabledFieldSpecified;

		private bool fourierField;

		private bool fourierFieldSpecified;

		private double gammaXField;

		private double gammaYField;

		public AngleThermoCorrType()
		{
			gammaXField = 0.0;
			gammaYField = 0.0;
		}

		[XmlAttribute]
		public double Alpha
		{
			get
			{
				return alphaField;
			}
			set
			{
				alphaField = value;
			}
		}

		[XmlAttribute]
		public double Beta0
		{
			get
			{
				return beta0Field;
			}
			set
			{
				beta0Field = value;
			}
		}

		[XmlAttribute]
		public double Beta1
		{
			get
			{
				return beta1Field;
			}
			set
			{
				beta1Field = value;
			}
		}

		[XmlAttribute]
		public double Beta2
		{
			get
			{
				return beta2Field;
			}
			set
			{
				beta2Field = value;
			}
		}

		[XmlAttribute]
		public double Beta3
		{
			get
			{
				return beta3Field;
			}
			set
			{
				beta3Field = value;
			}
		}

		[XmlAttribute]
		public double T0
		{
			get
			{
				return t0Field;
			}
			set
			{
				t0Field = value;
			}
		}

		[XmlAttribute]
		public bool Enabled
		{
			get
			{
				return enabledField;
			}
			set
			{
				enabledField = value;
			}
		}

		[XmlIgnore]
		public bool EnabledSpecified
		{
			get
			{
				return enabledFieldSpecified;
			}
			set
			{
				enabledFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public bool Fourier
		{
			get
			{
				return fourierField;
			}
			set
			{
				fourierField = value;
			}
		}

		[XmlIgnore]
		public bool FourierSpecified
		{
			get
			{
				return fourierFieldSpecified;
			}
			set
			{
				fourierFieldSpecified = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0.0)]
		public double GammaX
		{
			get
			{
				return gammaXField;
			}
			set
			{
				gammaXField = value;
			}
		}

		[DefaultValue(0.0)]
		[XmlAttribute]
		public double GammaY
		{
			get
			{
				return gammaYField;
			}
			set
			{
				gammaYField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "corr")]
	public class EncoderCorrTableType
	{
		private int nPointsField;

		private string[] textField;

		[XmlAttribute]
		public int NPoints
		{
			get
			{
				return nPointsField;
			}
			set
			{
				nPointsField = value;
			}
		}

		[XmlText(DataType = "integer")]
		public string[] Text
		{
			get
			{
				return textField;
			}
			set
			{
				textField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "corr")]
	public class ReflectiveMarkerType
	{
		private string reflectiveMarker_AmplitudeField;

		private double reflectiveMarker_DistanceField;

		private string reflectiveMarker_PositionField;

		[XmlAttribute(DataType = "integer")]
		public string ReflectiveMarker_Amplitude
		{
			get
			{
				return reflectiveMarker_AmplitudeField;
			}
			set
			{
				reflectiveMarker_AmplitudeField = value;
			}
		}

		[XmlAttribute]
		public double ReflectiveMarker_Distance
		{
			get
			{
				return reflectiveMarker_DistanceField;
			}
			set
			{
				reflectiveMarker_DistanceField = value;
			}
		}

		[XmlAttribute(DataType = "integer")]
		public string ReflectiveMarker_Position
		{
			get
			{
				return reflectiveMarker_PositionField;
			}
			set
			{
				reflectiveMarker_PositionField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.MirrorType", Namespace = "corr")]
	public class CMirrorType
	{
		private double sAXField;

		private bool sAXFieldSpecified;

		private double sRayDirXField;

		private bool sRayDirXFieldSpecified;

		private double sRayDirYField;

		private bool sRayDirYFieldSpecified;

		private double sMirrorAngleField;

		private bool sMirrorAngleFieldSpecified;

		private double sMirrorAxisAngleField;

		private bool sMirrorAxisAngleFieldSpecified;

		private double sMirrorPrecField;

		private bool sMirrorPrecFieldSpecified;

		private string sMarkerAnglesField;

		private double aXRField;

		private bool aXRFieldSpecified;

		private double rayDirXField;

		private bool rayDirXFieldSpecified;

		private double rayDirYField;

		private bool rayDirYFieldSpecified;

		private double mirrorAngleField;

		private bool mirrorAngleFieldSpecified;

		private double mirrorAxisAngleField;

		private bool mirrorAxisAngleFieldSpecified;

		private string markerAnglesField;

		private double mirrorAxisShiftField;

		private int rayShiftXField;

		private int rayShiftYField;

		private int mirrorPosField;

		public CMirrorType()
		{
			mirrorAxisShiftField = 0.0;
			rayShiftXField = 0;
			rayShiftYField = 0;
			mirrorPosField = 0;
		}

		[XmlAttribute]
		public double SAX
		{
			get
			{
				return sAXField;
			}
			set
			{
				sAXField = value;
			}
		}

		[XmlIgnore]
		public bool SAXSpecified
		{
			get
			{
				return sAXFieldSpecified;
			}
			set
			{
				sAXFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double SRayDirX
		{
			get
			{
				return sRayDirXField;
			}
			set
			{
				sRayDirXField = value;
			}
		}

		[XmlIgnore]
		public bool SRayDirXSpecified
		{
			get
			{
				return sRayDirXFieldSpecified;
			}
			set
			{
				sRayDirXFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double SRayDirY
		{
			get
			{
				return sRayDirYField;
			}
			set
			{
				sRayDirYField = value;
			}
		}

		[XmlIgnore]
		public bool SRayDirYSpecified
		{
			get
			{
				return sRayDirYFieldSpecified;
			}
			set
			{
				sRayDirYFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double SMirrorAngle
		{
			get
			{
				return sMirrorAngleField;
			}
			set
			{
				sMirrorAngleField = value;
			}
		}

		[XmlIgnore]
		public bool SMirrorAngleSpecified
		{
			get
			{
				return sMirrorAngleFieldSpecified;
			}
			set
			{
				sMirrorAngleFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double SMirrorAxisAngle
		{
			get
			{
				return sMirrorAxisAngleField;
			}
			set
			{
				sMirrorAxisAngleField = value;
			}
		}

		[XmlIgnore]
		public bool SMirrorAxisAngleSpecified
		{
			get
			{
				return sMirrorAxisAngleFieldSpecified;
			}
			set
			{
				sMirrorAxisAngleFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double SMirrorPrec
		{
			get
			{
				return sMirrorPrecField;
			}
			set
			{
				sMirrorPrecField = value;
			}
		}

		[XmlIgnore]
		public bool SMirrorPrecSpecified
		{
			get
			{
				return sMirrorPrecFieldSpecified;
			}
			set
			{
				sMirrorPrecFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string SMarkerAngles
		{
			get
			{
				return sMarkerAnglesField;
			}
			set
			{
				sMarkerAnglesField = value;
			}
		}

		[XmlAttribute]
		public double AXR
		{
			get
			{
				return aXRField;
			}
			set
			{
				aXRField = value;
			}
		}

		[XmlIgnore]
		public bool AXRSpecified
		{
			get
			{
				return aXRFieldSpecified;
			}
			set
			{
				aXRFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double RayDirX
		{
			get
			{
				return rayDirXField;
			}
			set
			{
				rayDirXField = value;
			}
		}

		[XmlIgnore]
		public bool RayDirXSpecified
		{
			get
			{
				return rayDirXFieldSpecified;
			}
			set
			{
				rayDirXFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double RayDirY
		{
			get
			{
				return rayDirYField;
			}
			set
			{
				rayDirYField = value;
			}
		}

		[XmlIgnore]
		public bool RayDirYSpecified
		{
			get
			{
				return rayDirYFieldSpecified;
			}
			set
			{
				rayDirYFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double MirrorAngle
		{
			get
			{
				return mirrorAngleField;
			}
			set
			{
				mirrorAngleField = value;
			}
		}

		[XmlIgnore]
		public bool MirrorAngleSpecified
		{
			get
			{
				return mirrorAngleFieldSpecified;
			}
			set
			{
				mirrorAngleFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double MirrorAxisAngle
		{
			get
			{
				return mirrorAxisAngleField;
			}
			set
			{
				mirrorAxisAngleField = value;
			}
		}

		[XmlIgnore]
		public bool MirrorAxisAngleSpecified
		{
			get
			{
				return mirrorAxisAngleFieldSpecified;
			}
			set
			{
				mirrorAxisAngleFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string MarkerAngles
		{
			get
			{
				return markerAnglesField;
			}
			set
			{
				markerAnglesField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0.0)]
		public double MirrorAxisShift
		{
			get
			{
				return mirrorAxisShiftField;
			}
			set
			{
				mirrorAxisShiftField = value;
			}
		}

		[DefaultValue(0)]
		[XmlAttribute]
		public int RayShiftX
		{
			get
			{
				return rayShiftXField;
			}
			set
			{
				rayShiftXField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0)]
		public int RayShiftY
		{
			get
			{
				return rayShiftYField;
			}
			set
			{
				rayShiftYField = value;
			}
		}

		[DefaultValue(0)]
		[XmlAttribute]
		public int MirrorPos
		{
			get
			{
				return mirrorPosField;
			}
			set
			{
				mirrorPosField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "corr")]
	public class SphericalDeflectionSystemType
	{
		private CMirrorType cMirrorField;

		private ReflectiveMarkerType reflectiveMarkerField;

		private string fourierField;

		private string fourierPanField;

		private EncoderCorrTableType mirrorEncoderCorrTableField;

		private EncoderCorrTableType panEncoderCorrTableField;

		private AngleThermoCorrType angleThermoCorrField;

		private OpticsType opticsField;

		private double panEncoderCoeffField;

		private bool panInvertedField;

		private bool mirrorInvertedField;

		private int panXorFlagField;

		private int mirrorXorFlagField;

		public SphericalDeflectionSystemType()
		{
			mirrorInvertedField = false;
			panXorFlagField = 0;
			mirrorXorFlagField = 0;
		}

		[XmlElement("C.Mirror")]
		public CMirrorType CMirror
		{
			get
			{
				return cMirrorField;
			}
			set
			{
				cMirrorField = value;
			}
		}

		public ReflectiveMarkerType ReflectiveMarker
		{
			get
			{
				return reflectiveMarkerField;
			}
			set
			{
				reflectiveMarkerField = value;
			}
		}

		public string Fourier
		{
			get
			{
				return fourierField;
			}
			set
			{
				fourierField = value;
			}
		}

		public string FourierPan
		{
			get
			{
				return fourierPanField;
			}
			set
			{
				fourierPanField = value;
			}
		}

		public EncoderCorrTableType MirrorEncoderCorrTable
		{
			get
			{
				return mirrorEncoderCorrTableField;
			}
			set
			{
				mirrorEncoderCorrTableField = value;
			}
		}

		public EncoderCorrTableType PanEncoderCorrTable
		{
			get
			{
				return panEncoderCorrTableField;
			}
			set
			{
				panEncoderCorrTableField = value;
			}
		}

		public AngleThermoCorrType AngleThermoCorr
		{
			get
			{
				return angleThermoCorrField;
			}
			set
			{
				angleThermoCorrField = value;
			}
		}

		[XmlAttribute]
		public OpticsType Optics
		{
			get
			{
				return opticsField;
			}
			set
			{
				opticsField = value;
			}
		}

		[XmlAttribute]
		public double PanEncoderCoeff
		{
			get
			{
				return panEncoderCoeffField;
			}
			set
			{
				panEncoderCoeffField = value;
			}
		}

		[XmlAttribute]
		public bool PanInverted
		{
			get
			{
				return panInvertedField;
			}
			set
			{
				panInvertedField = value;
			}
		}

		[DefaultValue(false)]
		[XmlAttribute]
		public bool MirrorInverted
		{
			get
			{
				return mirrorInvertedField;
			}
			set
			{
				mirrorInvertedField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0)]
		public int PanXorFlag
		{
			get
			{
				return panXorFlagField;
			}
			set
			{
				panXorFlagField = value;
			}
		}

		[DefaultValue(0)]
		[XmlAttribute]
		public int MirrorXorFlag
		{
			get
			{
				return mirrorXorFlagField;
			}
			set
			{
				mirrorXorFlagField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.ExtraFreqInfoType", Namespace = "corr")]
	public class CExtraFreqInfoType
	{
		private double maxXTalkField;

		private int xorFlagField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		public CExtraFreqInfoType()
		{
			maxXTalkField = 50.0;
			xorFlagField = 0;
		}

		[XmlAttribute]
		[DefaultValue(50.0)]
		public double MaxXTalk
		{
			get
			{
				return maxXTalkField;
			}
			set
			{
				maxXTalkField = value;
			}
		}

		[DefaultValue(0)]
		[XmlAttribute]
		public int XorFlag
		{
			get
			{
				return xorFlagField;
			}
			set
			{
				xorFlagField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.PhaseInfoType", Namespace = "corr")]
	public class CPhaseInfoType
	{
		private int phZField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public int PhZ
		{
			get
			{
				return phZField;
			}
			set
			{
				phZField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.OptXTalkType", Namespace = "corr")]
	public class COptXTalkType
	{
		private double optXTXField;

		private bool optXTXFieldSpecified;

		private double optXTYField;

		private bool optXTYFieldSpecified;

		private double backXTXField;

		private double backXTYField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		public COptXTalkType()
		{
			backXTXField = 0.0;
			backXTYField = 0.0;
		}

		[XmlAttribute]
		public double OptXTX
		{
			get
			{
				return optXTXField;
			}
			set
			{
				optXTXField = value;
			}
		}

		[XmlIgnore]
		public bool OptXTXSpecified
		{
			get
			{
				return optXTXFieldSpecified;
			}
			set
			{
				optXTXFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double OptXTY
		{
			get
			{
				return optXTYField;
			}
			set
			{
				optXTYField = value;
			}
		}

		[XmlIgnore]
		public bool OptXTYSpecified
		{
			get
			{
				return optXTYFieldSpecified;
			}
			set
			{
				optXTYFieldSpecified = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0.0)]
		public double BackXTX
		{
			get
			{
				return backXTXField;
			}
			set
			{
				backXTXField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0.0)]
		public double BackXTY
		{
			get
			{
				return backXTYField;
			}
			set
			{
				backXTYField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.MarkerDataType", Namespace = "corr")]
	public class CMarkerDataType
	{
		private double[] markerDataField;

		private double[] rMCorrAField;

		private double[] rMCorrTRCField;

		private double[] rMCorrTLField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public double[] MarkerData
		{
			get
			{
				return markerDataField;
			}
			set
			{
				markerDataField = value;
			}
		}

		[XmlAttribute]
		public double[] RMCorrA
		{
			get
			{
				return rMCorrAField;
			}
			set
			{
				rMCorrAField = value;
			}
		}

		[XmlAttribute]
		public double[] RMCorrTRC
		{
			get
			{
				return rMCorrTRCField;
			}
			set
			{
				rMCorrTRCField = value;
			}
		}

		[XmlAttribute]
		public double[] RMCorrTL
		{
			get
			{
				return rMCorrTLField;
			}
			set
			{
				rMCorrTLField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.LTempReceiverType", Namespace = "corr")]
	public class CLTempReceiverType
	{
		private double[] lTempReceiverField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public double[] LTempReceiver
		{
			get
			{
				return lTempReceiverField;
			}
			set
			{
				lTempReceiverField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.LTempLaserType", Namespace = "corr")]
	public class CLTempLaserType
	{
		private double[] lTempLaserField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public double[] LTempLaser
		{
			get
			{
				return lTempLaserField;
			}
			set
			{
				lTempLaserField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.LTempBoardType", Namespace = "corr")]
	public class CLTempBoardType
	{
		private double[] lTempBoardField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public double[] LTempBoard
		{
			get
			{
				return lTempBoardField;
			}
			set
			{
				lTempBoardField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.GainType", Namespace = "corr")]
	public class CGainType
	{
		private int correctionField;

		private bool correctionFieldSpecified;

		private double valueField;

		private string freqTypeKeyField;

		private string opModeKeyField;

		[XmlAttribute]
		public int Correction
		{
			get
			{
				return correctionField;
			}
			set
			{
				correctionField = value;
			}
		}

		[XmlIgnore]
		public bool CorrectionSpecified
		{
			get
			{
				return correctionFieldSpecified;
			}
			set
			{
				correctionFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public double Value
		{
			get
			{
				return valueField;
			}
			set
			{
				valueField = value;
			}
		}

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.DistDistType", Namespace = "corr")]
	public class CDistDistType
	{
		private string freqTypeKeyField;

		private string opModeKeyField;

		private int dCorrStartField;

		private int dCorrStepField;

		private string[] textField;

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}

		[XmlAttribute]
		public int DCorrStart
		{
			get
			{
				return dCorrStartField;
			}
			set
			{
				dCorrStartField = value;
			}
		}

		[XmlAttribute]
		public int DCorrStep
		{
			get
			{
				return dCorrStepField;
			}
			set
			{
				dCorrStepField = value;
			}
		}

		[XmlText(DataType = "integer")]
		public string[] Text
		{
			get
			{
				return textField;
			}
			set
			{
				textField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "corr")]
	public class DistDistGroupType
	{
		private CDistDistType[] cDistDistField;

		private CDistAmplVarType[] cDistDistVarField;

		[XmlElement("C.DistDist")]
		public CDistDistType[] CDistDist
		{
			get
			{
				return cDistDistField;
			}
			set
			{
				cDistDistField = value;
			}
		}

		[XmlElement("C.DistDistVar")]
		public CDistAmplVarType[] CDistDistVar
		{
			get
			{
				return cDistDistVarField;
			}
			set
			{
				cDistDistVarField = value;
			}
		}
	}

	[GeneratedCode("xsd", "4.0.30319.1")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(TypeName = "C.DistAmplVarType", Namespace = "corr")]
	public class CDistAmplVarType
	{
		private string freqTypeKeyField;

		private string opModeKeyField;

		private string[] textField;

		[XmlAttribute]
		public string FreqTypeKey
		{
			get
			{
				return freqTypeKeyField;
			}
			set
			{
				freqTypeKeyField = value;
			}
		}

		[XmlAttribute]
		public string OpModeKey
		{
			get
			{
				return opModeKeyField;
			}
			set
			{
				opModeKeyField = value;
			}
		}

		[XmlText(DataType = "integer")]
		public string[] Text
		{
			get
			{
				return textField;
			}
			set
			{
				textField = value;
			}
		}
	}
}
