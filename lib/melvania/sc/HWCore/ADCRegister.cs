/*
 * Register inside an ADCRegisters set. Before each write it syncs the set's main CSR, and when a
 * write check fails it lists that CSR before reporting.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	public class ADCRegister : MCBspRegister
	{

		public ADCRegisters ParentSet;

		/// <summary>
		/// The hardware address is the given offset plus 0x20, so offset 0 becomes address 32.
		/// </summary>
		public ADCRegister(ADCRegisters mm, string _name, uint _offset) : 
			base(mm, _name, _offset + 0x20)
		{
			ParentSet = mm;
		}

		public override void _Sync()
		{
			// An inactive parent set only produces a diagnostic, and the write still proceeds.
			if (!ParentSet.Active)
			{
				HWDebugging.DiagnosticMessage(
					string.Format("Attempt to Synchronize {0} while parent register set is not active"
							   , FullName));
			}


			ParentSet.SyncMAINCSR();
			base._Sync();
		}

		protected override void VerifyWriteDiagnostics(ushort _expected, ushort _received)
		{
			ParentSet.ParentADC.GetMainCSR().ListAll();
			base.VerifyWriteDiagnostics(_expected,_received);
		}
	}
}
