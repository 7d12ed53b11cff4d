/*
 * Register set that builds the standard base registers and then, once they exist, gets its
 * transport from parent.InitRegistersTransport.
 */
namespace melvania.sc.HWCore
{
    public class MCBspRegistersBY : MCBspRegistersBase
	{

		public MCBspRegistersBY(IMCBspModule _par, string _name, int _enc, bool uartx =false) : base(_par, _name, _enc, uartx)
		{
			m_RegistersTransport = parent.InitRegistersTransport();
		}


        protected override void CreateRegisters(int _encoders, bool uartx)
		{
            base.CreateRegisters(_encoders, uartx);
		}

	}
}
