/*
 * Register set for one LVDSModule. It is built on the module's Digital part, takes its transport
 * from the module, and lets member registers sync the module's main CSR.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class ADCRegisters : MCBspRegisterSet
    {
        internal LVDSModule ParentADC;
        public bool Active;

        public ADCRegisters(LVDSModule _parent, String _name) : base(_parent.Digital, _name)
        {
            ParentADC = _parent;
            m_RegistersTransport = ParentADC.InitRegistersTransport();
        }

        public void SyncMAINCSR()
        {
            ParentADC.GetMainCSR().Sync();
        }
    }
}
