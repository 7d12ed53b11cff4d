/*
 * Passes the module, input encoder and output encoder unchanged to FBDspAzimuthBase, adding no
 * behaviour of its own.
 */
using melvania.lib.Interfaces;
using melvania.sc.DspInfo;
using melvania.sc.HWCore;
namespace melvania.sc.Deflection
{
    public class FBDspAzimuthFull : FBDspAzimuthBase
    {
        public FBDspAzimuthFull( ModuleBase m, IEncoder _ctr, IEncoder ctrOutput ) : base( m, _ctr, ctrOutput )
        {
        }
    }


}
