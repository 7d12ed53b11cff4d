/*
 * When its description is enabled, creates an HV correction aggregate block, copies its parameters
 * from the description and registers it under HV_Correction.
 */
using System;

using melvania.sc.ScanLib;
using melvania.lib.RelPRV;

namespace melvania.sc.InitModules
{
	public class HVCorrectionPC_Builder: FunctionalBlockBuilder
	{
		AggregateFunctionalBlock fb;

		public HVCorrectionPC_Builder(ModuleManager mm, IFBlock descr)
        : base(mm, descr)
		{
		}

		public override void InstantiateFB()
		{
			if (FBDescr.Enabled == false)
				return;

			fb = new HVCorrectionPC();
			fb.Init();
			// The cast to IHVData is outside the try, so a description that does not implement it
			// throws here.
			InitializeHVData((IHVData)FBDescr);
			// The enabled flag follows FBlockSInitialized; a parameter failure in InitializeHVData
			// is only logged as a warning, and the block is still registered.
			fb.FBlockEnabled = fb.FBlockSInitialized;
			
			manager.Fblocks.AddFunctionalBlock(FBRole.HV_Correction, fb);
		}
		
		public void InitializeHVData(IHVData hvp)
		{
			// Needs fb already created by InstantiateFB, since it casts fb to HVCorrectionPC.
			HVCorrectionPC h = (HVCorrectionPC)fb;
			try
			{
				h.T0 = hvp.T0;
				h.A = hvp.A;
				h.B = hvp.B;
				h.HV_V0 = hvp.HV_V0;
				h.HasAutoMode = hvp.HasAutoMode;
				h.Auto = hvp.Auto;
			}
			catch (Exception ex)
			{
				ModuleManager.ErrHandler.NotifyError("Parameters access failure in HVCorrectionPC", ex,
														ErrorLevel.Warning, ErrorLocation.Processing);
			}			
		}
	}
}
