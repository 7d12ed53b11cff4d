using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Module is a group of stations
	/// (electronic cards communicating to the host over the same backplane and bridge).
	/// </summary>
    public class Module : ModuleBase
    {
        public Module(string _name)
            : base(_name)
        {
        }

        public override string ToString()
        {
            return "Module " + Name;
        }

        /// <summary>
        /// Always reports present, so a plain Module never fails the presence check.
        /// </summary>
        public override bool  CheckHardwarePresense()
        {
            return true;
        }
	  }
}
