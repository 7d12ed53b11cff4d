/*
 * Adapts the BY7X module base for BY73 boards. It picks the microcode file for the board version
 * and builds the MCBsp register block. When FIFOCTR hardware is present, choosing the microcode
 * also marks FIFOCTR as supported.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore {
    public class BY73AModule : BY7XModuleBase {

	public BY73AModule(BY73Version _ver, int _MaintCode) : base(_ver,_MaintCode) {
	}

#region Overriden BY7X firmware settings functions
	protected override string GetXilMicroCodeName()
	{
	    bool bHasFIFOCTR=this.bFIFOCTR_Present;
	    string codeName;
	    // BY73_T3 is rejected. Every other version, listed or not, gets the same microcode file.
	    switch(MBoardVer) {
	    case BY73Version.BY73_T3:
		throw new ApplicationException("Wrong BY73Version in BY73Module");
	    case BY73Version.BY7302:
	    case BY73Version.BY73_T1:
	    case BY73Version.BY73_T2:
	    case BY73Version.BY73_TS:
	    default:
		codeName = "BY73_D_v067_011.xil";
		if(bHasFIFOCTR) { bFIFOCTR_Supported=true; }
		break;
	    }
	    return codeName;
	}

#endregion Overriden BY7X firmware settings consts

#region Hardware registers interfacing

	protected override void CreateMCBspRegisters() {
	    // Register block built with arguments 2 and false, where BY74A passes 5 and its DSP motor
	    // flag.
	    m_Registers=new MCBspRegistersBY(this,"MCBspRegisters",2,false);
	}

#endregion

    }
}
