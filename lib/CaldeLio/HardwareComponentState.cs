/*
 * Wraps a hardware object so its on/off State can be read and written through a shared interface,
 * with FanState forwarding State to an IFan.
 */
using melvania.sc.ScanLib;

namespace CaldeLio
{
    abstract class HardwareComponentState : ICaldeLio.IHardwareComponentState
    {
        protected readonly object Component;

		protected HardwareComponentState(object _obj)
		{
			Component = _obj;
		}

		public abstract bool State { get; set; }
    }

    class FanState : HardwareComponentState
    {
        public FanState(IFan _obj) : base(_obj) { }

        public override bool State
        {
            get { return ((IFan) Component).State; }
            set { ((IFan) Component).State = value; }
        }
    }
}
