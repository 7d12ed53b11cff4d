/*
 * Base register set for an ADC module. The constructor builds the main CSR through the overridable
 * CreateMainCSR, then adds RefDividerA at offset 4 and VERnum at offset 31.
 */
namespace melvania.sc.HWCore
{
	public abstract class ADCCommon : ADCRegisters
	{

		public RefDivider RefDividerA;
		public MAINCSRBase MAINCSR;
		public RegisterVERnumADC VERnum;

		public ADCCommon(LVDSModule _parent,string _name) : base(_parent, _name)
		{
            // This runs inside the base constructor, so an override executes before any derived
            // constructor body and cannot use fields that body assigns.
            CreateMainCSR();
			RefDividerA = new RefDivider(this, "RefDividerA",4);
			VERnum = new RegisterVERnumADC(this,"VERnum",31);
		}

        protected virtual void CreateMainCSR()
        {
            MAINCSR = new MAINCSRBase(this, 0);
        }
	}
}
