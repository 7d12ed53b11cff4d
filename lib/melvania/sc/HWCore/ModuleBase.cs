/*
 * Base for hardware modules, holding a name and an emulation flag, with defaults that subclasses
 * can override for hardware probing, initialization and scan preparation.
 */
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
    public class ModuleBase : IModuleBase
    {
        public bool IsHardwarePresent;
        bool _EmulationMode;
        /// <summary>
        /// Emulation is on when either this module's own flag or the global debugging flag is set,
        /// so setting false here cannot override the global flag.
        /// </summary>
        public bool EmulationMode
        {
            get { return _EmulationMode || HWDebugging.EmulationMode; }
            set { _EmulationMode = value; }
        }

        protected string m_name;
        public ModuleBase(string _name)
        {
            m_name = _name;
        }
        public string Name
        {
            get { return m_name; }
        }
        public string FullName
        {
            get { return m_name; }
        }

        public override string ToString()
        {
            return "Module " + Name;
        }
        /// <summary>
        /// By default a module reports hardware as present, initialization as not done, and returns
        /// TimeStamp.Zero for scan preparation.
        /// </summary>
        public virtual bool CheckHardwarePresense()
        {
            return true;
        }
        public virtual bool InitializeHardware()
        {
            return false;
        }
        public virtual TimeStamp PrepareForScan()
        {
            return TimeStamp.Zero;

        }
    }
}
