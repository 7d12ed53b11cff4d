/*
 * ADC functional block for an LVDS module that forwards reference and low divider settings to its
 * parent module through the IADC and IADC_BR interfaces, throwing when the parent lacks the needed
 * one. It also builds scan chains and chain segments (stop chains, fast-scan, tilt and compression
 * segments), filling in encoder data from the scanner's operation mode manager. The concrete
 * subclasses differ only in which convolution helper GetStreamScanHelper creates over the
 * communication module's digital interface.
 */
using System;
namespace melvania.sc.ScanLib
{
    using melvania.lib.HWEnv;
	using HWCore;
	using melvania.lib.Streaming;
	using ScanStreaming;
	using melvania.lib.Interfaces;
	using melvania.lib.RelPRV;
	using norlania.lib.math.scan;
using melvania.lib.Gen;


public abstract class FBADCChainBuilder : ModuleFunctionalBlock,
			IADC_BRA, IADC, IADC_BR, IFilterBuilder
	{
		public override string Id { get { return "ADC"; } }		
		public override string name()
		{
			return "ADC";
		}

		public override string GetInfo()
		{
			return String.Format( "Ref: {0}, Low: {1}", GetRefDivider(), GetLowDivider());
		}

		/// <summary>
		/// Casts the parent on every call; each low-divider method goes through here, so a parent
		/// without IADC_BR makes them throw ApplicationException.
		/// </summary>
		protected IADC_BR GetADC_BR()
		{
			IADC_BR adc = parent as IADC_BR;
			if(adc == null)
				throw new ApplicationException("Incompatible ADC module");
			return adc;			
		}

		public int GetLowDivider()
		{
			return GetADC_BR().GetLowDivider();
		}

		public void SetLowBitSeq( int n, byte[] seq)
		{
			
			IADC_BR br = GetADC_BR();
			// A parent that also implements IADC_BRA receives the whole bit sequence; any other
			// parent gets only the divider n, and seq is not used.
			if(br is IADC_BRA)
				((br as IADC_BRA)).SetLowBitSeq( n, seq);
			else
				br.SetLowDivider( n);
		}

		public void SetLowDivider( int n)
		{
			GetADC_BR().SetLowDivider( n);
		}
		
		public void DisableLowFreq()
		{
			GetADC_BR().DisableLowFreq();
		}

		/// <summary>
		/// Same check as GetADC_BR, used by the reference-divider members.
		/// </summary>
		protected IADC GetADC()
		{
			IADC adc = parent as IADC;

			if(adc == null)
				throw new ApplicationException("Incompatible ADC module");

			return adc;
		}

		public virtual int GetRefDivider()
		{
			return GetADC().GetRefDivider();
		}
		
		public virtual void SetRefDivider( int n)
		{
			GetADC().SetRefDivider( n);
		}

		public virtual void DisableRefA()
		{
			GetADC().DisableRefA();
		}

		public abstract StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, IEncoderData _enc);

		/// <summary>
		/// Initialization is passed to the parent module, and presence is reported as true without
		/// any probing.
		/// </summary>
		public override void InitializeHardware()
		{
			parent.InitializeHardware();
		}

		public override bool CheckHardwarePresence()
		{
			return true;
		}

		public FBADCChainBuilder( LVDSModule m)
			: base( m)
		{
			// The parent cast in GetADC and GetADC_BR works on this module.
			parent = m;
		}

		public virtual ScanChain ScanExtractStopChain( ulong len, StreamScanHelper _h)
		{
			FBCommunicationModule mm
				= ModuleManager.Instance.GetCommunicationModule();
			ScanChain _sc;
			
			// A length of zero gives a plain ScanChain; any other length gives a ScanStopChain
			// built with that length.
			if( len == 0)
                _sc = new ScanChain(_h);
			else
				_sc = new ScanStopChain(  _h, len);
			
			return _sc;
		}
		
		public virtual ScanChainBase ScanExtractStopChain( string sFromFile, string sToFile, ulong len, StreamScanHelper _h)
		{
			FBCommunicationModule mm
				= ModuleManager.Instance.GetCommunicationModule();
			
			// A non-null sFromFile selects the file-based chain and passes both file names; null
			// selects the scan-based chain with only sToFile. Both explicit casts throw
			// InvalidCastException if _h does not implement IStreamScanHelper.
			if( sFromFile != null)
				return new BA83FileExtractStopChain( (IStreamScanHelper)_h, len, sFromFile, sToFile);
			else
				return new BA83ScanExtractStopChain( (IStreamScanHelper)_h, len, sToFile);
		}

		public virtual ChainSegment FastScanSegment( IFilterChain head, ScanRecordParams sparm, IScanRun scanner)
		{
			// The encoder data is written into the caller's sparm before the segment is built;
			// scanner must also implement IUpdater or the cast throws.
			sparm._encData = scanner.OperationModeManager.GetEncoderData();
			FastScanChainSegment _sg =	new FastScanChainSegment( head, sparm, (IUpdater)scanner);
			return _sg;
		}

		public virtual ChainSegment CalcTiltSegment( IFilterChain head, CalcTiltData sparm, IScanRun scanner)
		{
			// Only the pan encoder value is copied into the tilt data.
			sparm.EncPan = scanner.OperationModeManager.GetEncoderData().EncPan;
			CalcTiltChainSegment _sg =	new CalcTiltChainSegment( head, sparm, (IUpdater)scanner);
			return _sg;
		}

		public virtual ChainSegment CompressSegment( IFilterChain head, ScanRecordParams sparm, IScanRun scanner, IBY71Processor processor)
		{
			sparm._encData = scanner.OperationModeManager.GetEncoderData();
			BY71_ECSSegmentStat _sg = new BY71_ECSSegmentStat( head, sparm, (IUpdater)scanner, processor);
			return _sg;
		}
	}


	public class Ba8XC4ChainBuilder
		: FBADCChainBuilder
	{
		public Ba8XC4ChainBuilder( LVDSModule m)
			: base( m)
		{}

		public override StreamScanHelper GetStreamScanHelper( IConvParameters[] cp, IEncoderData _enc)
		{
			// The helper is built on the digital interface of the communication module obtained
			// from manager.
			IMCBspModule mc =  manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA83_C4( mc, cp, _enc);
		}
	}

	public class Ba8XC5ChainBuilder
		: FBADCChainBuilder
	{
		public Ba8XC5ChainBuilder( LVDSModule m)
			: base( m)
		{}

		public override StreamScanHelper GetStreamScanHelper( IConvParameters[] cp, IEncoderData _enc)
		{
			IMCBspModule mc =  manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA83_C5( mc, cp, _enc);
		}
	}


	public class BA87_C5_ChainBuilder
		: FBADCChainBuilder
	{
		public BA87_C5_ChainBuilder( LVDSModule m)
			: base( m)
		{}

		public override StreamScanHelper GetStreamScanHelper( IConvParameters[] cp, IEncoderData _enc)
		{
			IMCBspModule mc =  manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA87_C5( mc, cp, _enc);
		}
	}

	public class BA87_C7_ChainBuilder
		: FBADCChainBuilder
	{
		public BA87_C7_ChainBuilder( LVDSModule m)
			: base( m)
		{}

		public override StreamScanHelper GetStreamScanHelper( IConvParameters[] cp, IEncoderData _enc)
		{
			IMCBspModule mc =  manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA87_C7( mc, cp, _enc);
		}
	}



	public class Ba8XA0ChainBuilder
		: FBADCChainBuilder
	{
		public Ba8XA0ChainBuilder( LVDSModule m)
			: base( m)
		{}

		public override StreamScanHelper GetStreamScanHelper( IConvParameters[] cp, IEncoderData _enc)
		{
			FBCommunicationModule qvc = manager.GetCommunicationModule();
			IMCBspModule mc =  qvc.m_digital;
			return new ConvolutionHelperBA83_A0( mc, cp, _enc);
		}
	}

}
