/*
 * Abstract base for the ADC board behind the digital module's LVDS link. It holds a dump and a
 * convolution microcode image and tracks a requested and a loaded ImageState. Activate and
 * LoadXilImage download the requested image through Digital.DownloadADCMicrocode only when the two
 * states differ or a load is forced; they then activate the common register set plus the set for
 * that image and recalibrate the link. The constructor registers the module as Digital.LVDS, which
 * BYModule's calibration and counter reads use. PrepareForScan and EndOfScan switch the LVDS link
 * on and off around a scan.
 */
using System;
using melvania.lib.StreamFormats;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using HW = melvania.lib.HWEnv.HWEnv;

namespace melvania.sc.HWCore
{
	// BA82 is a specialized version with features unique to the new iodc073.bit XIL files.
	public abstract class LVDSModule : ModuleBase, IADC
	{
		/// <summary>
		/// As a request, None makes CheckLoadXilImage throw; as the loaded state, it means no image
		/// is known to be loaded.
		/// </summary>
		public enum ImageState
		{
			None = 0,
			Dump = 1,
			Convolution = 2
		}

		public int PacketID = -1;
		public const ushort CCLK_DIV   = 1;  // ALL DONE USING CCLK_DIV =1, SAME AS 10 MHZ
		internal IMCBspModule Digital; // Common I/O module
		protected byte[] XilConv = null;
		protected byte[] XilDump = null;
		protected bool dumpmode = false;
		public bool ConvolutionTableLoaded = false;
		public bool ConvolutionTableGenerated = false;
		protected ushort[][] ConvolutionTableData;	
		protected int[] ConvolutionTableShift;
		protected bool[] ConvolutionNodeEnabled;
		public int cMaxNode = 3; //Physical number -1, for historical reasons [3] used to be 4 size
		/// <summary>
		/// Has four slots indexed by ConvolutionNode.m_CNVID, while the per-node arrays below are
		/// sized cMaxNode, which is 3.
		/// </summary>
		protected ConvolutionNode[] m_ConvolutionNodes = new ConvolutionNode[4];

		public ADCCommon _RegistersCommon;  // ---- new model: register props of sub-boards
		protected ADCConvolutionRegisters _RegistersConvolution;
		protected ADCDumpRegisters _RegistersDump;
		public bool LVDSCalibrated = false;
		public readonly BAVersion m_BoardVer = BAVersion.BA8302 ;
		protected internal ImageState xilState = ImageState.None;
		public ImageState xilStateRequested = ImageState.None;

		protected LVDSModule(IMCBspModule m, BAVersion _ver, string _name) : base(_name + "0")
		{
			Digital = m;
			Digital.LVDS = this;
			ConvolutionTableData = new ushort[cMaxNode][];
			ConvolutionTableShift = new int[cMaxNode];
			ConvolutionNodeEnabled = new bool[cMaxNode];
			// Requests the convolution image, since dumpmode starts false.
			SetDumpMode(dumpmode); // SetDumpMode initializes dumpmode register
			// CreateCommonRegisters, CreateConvolutionRegisters and GetMicrocode are virtual calls
			// made from this constructor, so derived overrides run before the derived constructor
			// body does.
			InitializeRegisters();	// Create board register property's
			Digital.Registers.ADCCMD.LVDSEnable.SValue = 0; //Need to be 0 for loadNormal //So (UpdateFIRCoeff takes effect)
			m_BoardVer = _ver;
			if ( XilConv == null)
				GetMicrocode();
		}


		public virtual IMCBSPHelper InitRegistersTransport()
		{
			return Digital.MCBsp;
		}

		protected void InitializeRegisters()
		{
			CreateCommonRegisters();
			CreateConvolutionRegisters();
			CreateDumpRegisters();
		}

		protected abstract void CreateCommonRegisters();

		protected abstract void CreateConvolutionRegisters();

		protected virtual void CreateDumpRegisters()	{_RegistersDump = new ADCDumpRegisters(this, "ADCDumpRegisters");}

		public ADCDumpRegisters Dump { get { return _RegistersDump; }}
		public ADCCommon Common			{		get {  return _RegistersCommon;	}}
		public ADCConvolutionRegisters Convolution { get { return _RegistersConvolution; } }
		public virtual uint StreamMarkerFactor		{		get {  return 2;		}}
		public uint MicroCodeVERh()	{		return _RegistersCommon.VERnum.VerH;}
		public uint MicroCodeVERl()	{		return _RegistersCommon.VERnum.VerL;}
		public MAINCSRBase GetMainCSR()	{		return _RegistersCommon.MAINCSR;}
		protected abstract void GetMicrocode();

		public void SetDumpMode(bool _dumpmode)
		{
			if (_dumpmode)
			{
				xilStateRequested = ImageState.Dump;
				dumpmode = true;	
			}
			else
			{
				xilStateRequested = ImageState.Convolution;
				dumpmode = false;
			}
		}
		// 1) Reset Xilinx2,  
		// 2) Load Xilinx Image 
		// 3) Initialize Registers
		// 4) Create DCM
		public virtual void Activate()
		{
			if (EmulationMode)
				return;

			// LoadXilImage returns true only when an image was downloaded, and only then are the
			// CSR send enable and the LVDS calibration redone.
			bool changed = LoadXilImage(false);
			_RegistersCommon.Sync(); 
			if (changed)
			{
				HW.WriteLine(string.Format(" ADC board XILINX microcode version detected: v{0:D3}_{1:D3}\r", MicroCodeVERh(), MicroCodeVERl()));
				if (dumpmode)
					Dump.DUMPCSR.SNDCSRENB.ForcedValue= 1;
				else 
					Convolution.SENDCSR.SNDCSRENB.ForcedValue = 1; //Turn On convolution send

				Digital.CalibrateLVDS();
			}
				
		}		   

		public void EndOfScan()
		{
			if (EmulationMode)
				return;
			// Clears the LVDSEnable that PrepareForScan sets.
			Digital.Registers.ADCCMD.LVDSEnable.ForcedValue = 0; //shut down lvds microcode
		}

		public void SetDumpMicrocode(byte[] _xilDump)
		{
			XilDump = _xilDump;
		}

		public virtual bool VerifyConvolutionTable(ConvolutionNode _c) { return true; }

		public uint GetConvolutionLength()
		{
			// Returns the window length of the first non-null node, or 0 when no node is set.
			foreach (ConvolutionNode cnode in m_ConvolutionNodes)
				if( cnode != null )
					return cnode.WindowLength;
			return 0;
		}
		public int GetRefDivider()
		{
			return (int)Common.RefDividerA.Ratio.SValue + 2;
		}
		public void SetRefDivider(int n) //DIVISOR = 2 to 256,REG = DIVISOR-2
		{
			// The register holds the divisor minus 2, so SetRefDivider(10) stores 8 and
			// GetRefDivider then returns 10. Setting the divider also sets CLKCSRENABLE.
			if (n < 2)
				throw new System.ArgumentException("Invalid reference frequency divider");
			Common.RefDividerA.Ratio.SValue = (uint)(n - 2);
			Common.RefDividerA.CLKCSRENABLE.SetOn();
		}
		public void DisableRefA()
		{
			Common.RefDividerA.CLKCSRENABLE.SetOff();
		}

		private void ResetImage()
		{
			HW.WriteLine("Reset Image Requested for {0}", Name);
			// Clearing xilState makes the next LoadXilImage call download again, even without
			// force.
			xilState = ImageState.None;
			LVDSCalibrated = false;
			ResetRegisters();
		}

		public void ResetRegisters()
		{
			// All three sets are deactivated here; LoadXilImage reactivates the common set and
			// only the set matching the loaded image.
			_RegistersCommon.Active = false;
			_RegistersConvolution.Active = false;
			_RegistersDump.Active = false;
			_RegistersCommon.MAINCSR.Reload();
			_RegistersCommon.ResetAll();
			_RegistersConvolution.ResetAll();
			_RegistersDump.ResetAll();
			ConvolutionTableLoaded = false; // reset all register values to defaults
		}

		protected bool CheckLoadXilImage()
		{
			if (xilStateRequested == ImageState.None)
				throw new ApplicationException("No image state requested for" + Name);
			if (xilStateRequested == xilState)
				return false;
			return true;
		}

		public virtual bool LoadXilImage(bool force)
		{
			bool changed = CheckLoadXilImage();
			if (!changed && !force)
				return false;

			byte[] xil; // array of bytes

			if (xilStateRequested == ImageState.Dump)
				xil = XilDump;
			else
				xil = XilConv;
			HW.WriteLine("Load Image Requested for {0}", Name);
			HW.WriteLine("  CurrentState {0}, requested state {1}", xilState, xilStateRequested);
			// For a non-null image, a failed download has already run ResetImage, clearing the
			// state and deactivating the registers. A null image fails without that reset, and in
			// both cases an ApplicationException is thrown.
			if (!DownloadMicrocode(xil))
				throw new ApplicationException(string.Format("DownloadMicrocode Failure in {0} for {1}", Name, xilStateRequested));
			if (xilStateRequested == ImageState.Dump)
			{
				xilState = ImageState.Dump;
				dumpmode = true;
				_RegistersCommon.Active = true;
				_RegistersDump.Active = true;
			}
			else
			{
				xilState = ImageState.Convolution;
				dumpmode = false;
				_RegistersCommon.Active = true;
				_RegistersConvolution.Active = true;
			}
			return true; // changed and we reset xilinx for dump/convolution so registers have been invalidated
		}

		//---------------------------------------------------------
		// Turn off Convolution (for Dump)
		public void ResetConvolution(int NodeNumber)
		{
			// Valid nodes are 0 to cMaxNode-1. A nonzero HResult after writing 0 is reported as a
			// diagnostic message, not thrown.
			if (NodeNumber < 0 || NodeNumber >= cMaxNode)
				throw new System.ArgumentOutOfRangeException("NodeNumber", NodeNumber, "Convolution unit number out of range");
			Convolution.CNVDATA[NodeNumber].Value = 0;  // Reset the memory pointer
			ushort sr = Convolution.CNVDATA[NodeNumber].HResult; // to 0.
			if (sr != 0)
				HWDebugging.DiagnosticMessage(string.Format("Error writing CNV{0}[{1}])", Convolution.CNVDATA[NodeNumber].FullName, NodeNumber));
			HW.WriteLine("Convolution unit {0} disabled\r", NodeNumber);
		}

	 
		public override bool InitializeHardware()
		{  
			Activate();
			return true;
		}

		protected bool DownloadMicrocode(byte[] XilCode)
		{
			bool old_FWR = HWDebugging.Trace.ForcedWriteMode;
			// Forced write mode is on only for the download and is restored to its earlier value;
			// LVDSCalibrated is cleared whether or not the download ran.
			HWDebugging.Trace.ForcedWriteMode = true;
			bool ret = true;
			if (XilCode != null)
			{
				ResetImage(); // Explicitly invalidate register copies
				ret = Digital.DownloadADCMicrocode(XilCode, this);
			}
			else
				ret = false;
			LVDSCalibrated = false;
			HWDebugging.Trace.ForcedWriteMode = old_FWR;
			return ret;
		}

		public bool CheckHardwarePresence()
		{ return true; }

		public virtual void SetConvolutionNode(ConvolutionNode _m)
		{
			// m_CNVID must be 0 to 3 to fit the four-slot array.
			m_ConvolutionNodes[_m.m_CNVID] = _m;
		}

		public void ResetConvolutionNodes()
		{
			m_ConvolutionNodes = new ConvolutionNode[4];
		}

		public override TimeStamp PrepareForScan()
		{
			if (EmulationMode)
			{
				return TimeStamp.Zero;
			}

			// Dump mode enables the dump CSR send, and convolution mode reinitialises the nodes
			// first; LVDSEnable is set last in both modes.
			if (dumpmode)
			{
				Dump.DUMPCSR.SNDCSRENB.SValue = 1;
				_RegistersDump.PrepareForScan();
			}
			else
			{ 
				InitConvolutionNodes(); 
				_RegistersConvolution.PrepareForScan();
			}

			Digital.Registers.ADCCMD.LVDSEnable.ForcedValue = 1; 
			return TimeStamp.Zero;
		}

		public abstract string GetDumpModeMicrocodeName();
		public abstract double GetADCovf(int n);
		public abstract bool InitConvolutionNodes();
		public abstract bool InitNode(int i);
		protected abstract void ResetNode(int i);
		public abstract bool LoadConvolutionTable(ConvolutionNode _c);
	}
}
