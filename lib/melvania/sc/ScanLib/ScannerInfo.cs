/*
 * Holds the ModuleManager passed at construction in the public modules field and stores nothing
 * else.
 */
using melvania.sc;
using melvania.sc.HWCore;
using melvania.lib.Streaming;
using System.IO.Ports;
using norlania.lib.system;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class ScannerInfo
    {
        public ModuleManager modules;
        public ScannerInfo(ModuleManager _modules)
        {
            modules = _modules;
        }
    } // End of ScannerInfo class

}
