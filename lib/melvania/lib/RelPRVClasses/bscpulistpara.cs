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

namespace melvania.lib.RelPRVClasses
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBOlympusCameraType  {
        
        private string typeField;
        
        private string nameField;
        
        private double hAngleField;
        
        private double dirAngleField;
        
        public FBOlympusCameraType() {
            this.dirAngleField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HAngle {
            get {
                return this.hAngleField;
            }
            set {
                this.hAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0D)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DirAngle {
            get {
                return this.dirAngleField;
            }
            set {
                this.dirAngleField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBTmlActivatorType  {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBFreqType  {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private double dfField;
        
        private bool dfFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DF {
            get {
                return this.dfField;
            }
            set {
                this.dfField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DFSpecified {
            get {
                return this.dfFieldSpecified;
            }
            set {
                this.dfFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HVParametersType  {
        
        private double hV_AField;
        
        private double hV_BField;
        
        private double hV_T0Field;
        
        private int hV_V0Field;
        
        private string opModeKeyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_A {
            get {
                return this.hV_AField;
            }
            set {
                this.hV_AField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_B {
            get {
                return this.hV_BField;
            }
            set {
                this.hV_BField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_T0 {
            get {
                return this.hV_T0Field;
            }
            set {
                this.hV_T0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HV_V0 {
            get {
                return this.hV_V0Field;
            }
            set {
                this.hV_V0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HVCorrectionPCType  {
        
        private HVParametersType[] parametersField;
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private bool autoField;
        
        private bool autoFieldSpecified;
        
        private bool hasAutoModeField;
        
        private bool hasAutoModeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Parameters")]
        public HVParametersType[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Auto {
            get {
                return this.autoField;
            }
            set {
                this.autoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoSpecified {
            get {
                return this.autoFieldSpecified;
            }
            set {
                this.autoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasAutoMode {
            get {
                return this.hasAutoModeField;
            }
            set {
                this.hasAutoModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasAutoModeSpecified {
            get {
                return this.hasAutoModeFieldSpecified;
            }
            set {
                this.hasAutoModeFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUSModuleType  {
        
        private ProcessorsType processorsField;
        
        private ModuleNameType nAMEField;
        
        private SynthTypes fS_TypeField;
        
        private bool fS_TypeFieldSpecified;
        
        private string mODULE_DESCRField;
        
        private string mODULE_IDField;
        
        private int hWModifyNField;
        
        private bool hWModifyNFieldSpecified;
        
        private int mODULE_SNField;
        
        private bool mODULE_SNFieldSpecified;
        
        private int mODULE_VERField;
        
        private bool mODULE_VERFieldSpecified;
        
        private MODULE_STRUCTURE_Type mODULE_STRUCTUREField;
        
        private bool mODULE_STRUCTUREFieldSpecified;
        
        private MODULE_PROTOCOL_Type mODULE_PROTOCOLField;
        
        private bool mODULE_PROTOCOLFieldSpecified;
        
        /// <remarks/>
        public ProcessorsType Processors {
            get {
                return this.processorsField;
            }
            set {
                this.processorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ModuleNameType NAME {
            get {
                return this.nAMEField;
            }
            set {
                this.nAMEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SynthTypes FS_Type {
            get {
                return this.fS_TypeField;
            }
            set {
                this.fS_TypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FS_TypeSpecified {
            get {
                return this.fS_TypeFieldSpecified;
            }
            set {
                this.fS_TypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MODULE_DESCR {
            get {
                return this.mODULE_DESCRField;
            }
            set {
                this.mODULE_DESCRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MODULE_ID {
            get {
                return this.mODULE_IDField;
            }
            set {
                this.mODULE_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HWModifyN {
            get {
                return this.hWModifyNField;
            }
            set {
                this.hWModifyNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HWModifyNSpecified {
            get {
                return this.hWModifyNFieldSpecified;
            }
            set {
                this.hWModifyNFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_SN {
            get {
                return this.mODULE_SNField;
            }
            set {
                this.mODULE_SNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_SNSpecified {
            get {
                return this.mODULE_SNFieldSpecified;
            }
            set {
                this.mODULE_SNFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_VER {
            get {
                return this.mODULE_VERField;
            }
            set {
                this.mODULE_VERField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_VERSpecified {
            get {
                return this.mODULE_VERFieldSpecified;
            }
            set {
                this.mODULE_VERFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_STRUCTURE_Type MODULE_STRUCTURE {
            get {
                return this.mODULE_STRUCTUREField;
            }
            set {
                this.mODULE_STRUCTUREField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_STRUCTURESpecified {
            get {
                return this.mODULE_STRUCTUREFieldSpecified;
            }
            set {
                this.mODULE_STRUCTUREFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_PROTOCOL_Type MODULE_PROTOCOL {
            get {
                return this.mODULE_PROTOCOLField;
            }
            set {
                this.mODULE_PROTOCOLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_PROTOCOLSpecified {
            get {
                return this.mODULE_PROTOCOLFieldSpecified;
            }
            set {
                this.mODULE_PROTOCOLFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CameraType  {
        
        private object itemField;
        
        private ItemChoiceType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FBOlympusHWSwitchBt22", typeof(FBOlympusCameraType))]
        [System.Xml.Serialization.XmlElementAttribute("FBBlueFox3CameraSet", typeof(FBBlueFox3CameraSetType))]
        [System.Xml.Serialization.XmlElementAttribute("FBDMMCameraSet", typeof(FBDMMCameraSetType))]
        [System.Xml.Serialization.XmlElementAttribute("FbOlympusHwSwitch", typeof(FBOlympusCameraType))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CameraParamsType  {
        
        private double[] positionField;
        
        private double[] parametersField;
        
        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class TiltSensorType  {
        
        private double coeffXField;
        
        private double coeffYField;
        
        private double angleXField;
        
        private double angleYField;
        
        private double delayField;
        
        private string tCorrField;
        
        public TiltSensorType() {
            this.delayField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffX {
            get {
                return this.coeffXField;
            }
            set {
                this.coeffXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffY {
            get {
                return this.coeffYField;
            }
            set {
                this.coeffYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AngleX {
            get {
                return this.angleXField;
            }
            set {
                this.angleXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AngleY {
            get {
                return this.angleYField;
            }
            set {
                this.angleYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double Delay {
            get {
                return this.delayField;
            }
            set {
                this.delayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TCorr {
            get {
                return this.tCorrField;
            }
            set {
                this.tCorrField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DelayInfoType  {
        
        private double absDelayField;
        
        private double coeffDelayField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AbsDelay {
            get {
                return this.absDelayField;
            }
            set {
                this.absDelayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffDelay {
            get {
                return this.coeffDelayField;
            }
            set {
                this.coeffDelayField = value;
            }
        }
    }
}
