using System;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
	/// <summary>
	///  Base-class (virtual) for Frequency size Manager
	/// </summary>
	public abstract class FBFreqBase : AggregateFunctionalBlock, IFFreq {
		protected double MainFreq; // Mainfrequency information
		public IADC_BRA adc;
		// FBFreqBase fields
		public override string Id { get { return "FBFreq"; } }
        public override string name() { return Id; }
		Boolean m_HardwareInitialized = false;

		public FBFreqBase() {
			InitOrder = 70;
		}
        public IFSynth FSynthByRole(FBRole r)
        {
            return (IFSynth)manager.Fblocks[r];
        }

		/// <summary>
		/// Получает главную частоту
		/// </summary>
		protected double MainFrequency() {
			return manager.GetMainFrequency();
		}
		
		/// <summary>
		/// Проверяет наличие хардова для ЭТОГО блока в системе
		/// </summary>
		public override Boolean CheckHardwarePresence() {
			// Hardware presence follows the ADC block only.
			FBHardwarePresent = ((FunctionalBlock)adc).CheckHardwarePresence();
			return FBHardwarePresent;
		}
		/// <summary>
		/// Инициализация хардвары
		/// </summary>
		public override void InitializeHardware() {
			if ( m_HardwareInitialized )
				return;
			// strange behaviour if called twice it leads to fatal error
			IOperationModeManager pManager = manager.OpModeManager;
			// Signal generation must start only once, so the flag guards repeated calls.
			pManager.StartSignalGeneration(0);
			m_HardwareInitialized = true;
		}

		public abstract Double Freq { get; }
		public abstract Double LFreq { get; }
		public abstract Double DF { get; }
		public abstract FreqDriverType GetFreqDriverType();
		public abstract IConvParameters[] SetFrequencies(IFState fs, bool force = false);
		public abstract IFStateLH FillFreqState(IPrvConfiguration cfg, int ip);
		public abstract void RestoreFrequency();
	}
}
