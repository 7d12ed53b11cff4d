using System;
using System.Xml.Serialization;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// Settings of the mask view (uc2DView, FMaskView), kept as XML (uc2DView.GetParType):
	/// background colour ranges, masks, editing options, zoom and window placement.
	/// </summary>
	[Serializable]
	public class MaskViewParams
	{
		public MaskViewParamsBackgrounds Backgrounds = new MaskViewParamsBackgrounds();
		public MaskViewParamsMasks Masks = new MaskViewParamsMasks();
		public MaskViewParamsOptions Options = new MaskViewParamsOptions();
		public MaskViewParamsNavZoom NavZoom = new MaskViewParamsNavZoom();
		public MaskViewParamsFMaskView FMaskView = new MaskViewParamsFMaskView();
		public bool ShowToolbar = true;
		public bool ShowBackgrounds = true;
		public bool ShowBackgroundsSimple;
		public bool ShowOptions = true;
		public bool ShowMasks = true;
		public bool ShowMarkers;
		public MaskViewParamsVersion Version;
	}

	/// <summary>
	/// Version of the settings' layout: stored settings of another Major are not taken.
	/// </summary>
	[Serializable]
	public class MaskViewParamsVersion
	{
		public int Major;
	}

	[Serializable]
	public class MaskViewParamsBackgrounds
	{
		[XmlElement("Background")]
		public MaskViewParamsBackgroundsBackground[] Background = new MaskViewParamsBackgroundsBackground[0];
		public string BgLayer;
		public string BgLayer2;
		public bool BgLayer2Show;
		public bool ShowChangeBG = true;
	}

	/// <summary>
	/// Value-to-colour range of one background layer (BedName).
	/// </summary>
	[Serializable]
	public class MaskViewParamsBackgroundsBackground
	{
		public string NAME;
		public string BedName;
		public byte VisRank;
		public string Units;
		public double MinValue;
		public double MaxValue;
		public double Step;
		public bool Saturate;
		public bool Periodic;
		public int MinColor;
		public int MaxColor;
	}

	[Serializable]
	public class MaskViewParamsMasks
	{
		[XmlElement("Mask")]
		public MaskViewParamsMasksMask[] Mask = new MaskViewParamsMasksMask[0];
		public string ActiveMaskLayer;
		public decimal MasksWeight;
	}

	/// <summary>
	/// A mask (bit bed BedName) shown as NAME; a filter mask holds its limit as a whole Value or a
	/// DValue (whichever is given) and whether the 3D export uses it.
	/// </summary>
	[Serializable]
	public class MaskViewParamsMasksMask
	{
		public string NAME;
		public string BedName;
		public int Color;
		public byte VisRank;
		public bool UseIn3D;
		public string Units;
		public int Value;
		[XmlIgnore]
		public bool ValueSpecified;
		public int MinValue = int.MinValue;
		public int MaxValue = int.MaxValue;
		public double DValue;
		[XmlIgnore]
		public bool DValueSpecified;
		public double MinValueD = double.MinValue;
		public double MaxValueD = double.MaxValue;
	}

	[Serializable]
	public class MaskViewParamsOptions
	{
		public byte PenSize = 1;
		public byte EraseSize = 1;
		public byte GridSize = 10;
		public bool DrawCircle;
		public bool ShowGrid;
	}

	[Serializable]
	public class MaskViewParamsNavZoom
	{
		public int Zoom = 5;
	}

	[Serializable]
	public class MaskViewParamsFMaskView
	{
		public ushort SplitPosition;
		public int WindowWidth;
		public int WindowHeight;
		public int WindowTop;
		public int WindowLeft;
	}
}
