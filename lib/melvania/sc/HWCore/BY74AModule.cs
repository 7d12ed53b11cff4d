/*
 * Adapts the BY7Y module base for BY74 board versions. It maps each accepted version to a
 * microcode file and throws for any other version. Outside emulation, FIFOCTR hardware is
 * required. DSP motor support is reported only for BY74_C. That flag is passed to the MCBsp
 * register constructor, so the register layout follows the board version, and hall emulation
 * registers are then added to the same block.
 */
using System;
using System.Linq;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore {
    public class BY74AModule : BY7YModuleBase {

	public BY74AModule(BY73Version _ver, int _MaintCode) : base(_ver,_MaintCode) {
	}

#region Overriden BY7Y firmware settings functions
	protected override string GetXilMicroCodeName() {
	    string codeName="";
	    switch(MBoardVer) {
	    case BY73Version.BY74_T1:
		codeName="BY74_D_v085_020.xil";
		break;
	    case BY73Version.BY74_A:
	    case BY73Version.BY74_T2:
	    case BY73Version.BY74_T3:
		codeName="BY74_D_v077_013.xil";
		break;
	    case BY73Version.BY74_B:
		codeName="BY74_D_v083_007.xil";
		break;
	    case BY73Version.BY74_C:
		codeName="BY74_D_v078_006.xil";
		break;
	    default:
		throw new ApplicationException("Incompatible BY7X Board version in BY74A");
	    }
	    // Outside emulation mode, missing FIFOCTR is an error. In emulation mode, FIFOCTR is
	    // marked supported whether or not it is present.
	    if(!HWDebugging.EmulationMode && !bFIFOCTR_Present) {
		throw new ApplicationException("Internal software problem: missing FIFOCTR support");
	    }
	    bFIFOCTR_Supported=true;

	    return codeName;
	}

	public override bool SupportsDspMotor {
	    get { return MBoardVer == BY73Version.BY74_C; }
	}

//disable BoardWare of CPCIe504 card from the beginning
	public override bool disableBWonStart { get { return true; } }
#endregion

#region Hardware registers interfacing

	protected override void CreateMCBspRegisters() {
	    m_Registers=new MCBspRegistersBY(this,"MCBspRegisters",5,SupportsDspMotor);
	    // Hall emulation registers are created through m_Registers, so this call must follow the
	    // assignment above.
	    m_Registers.CreateHallEmulationRegisters();
	}

#endregion

    }
}
