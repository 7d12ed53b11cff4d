/*
 * A functional block that is marked initialized as soon as it is built, and that prepares firmware
 * download by cycling its station.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Класс для записи Firmware в И87 через графовый контроллер
	/// </summary>
	public class FBBA87Download : CBUSFunctionalBlock, IBA87Download {
		
		public FBBA87Download(CBUSStation st) 
		: base(st) {
			FBlockSInitialized = true;
		}
		public override String name() { return "FBBA87Download"; }
		public override String Id { get { return "FBBA87Download"; } }


		public void EnableBA87Download() {			
			// Deactivating first makes the call a full off-then-on cycle, even when the station is
			// already active.
			Station.Deactivate(0, 0);
			Station.Activate(0, 0);
		}
		
	}
}
