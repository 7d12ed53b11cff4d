/*
 * Write-only field that joins its register through AddOverlapOK instead of Add; the override runs
 * from the base constructor.
 */
namespace melvania.sc.HWCore
{
    public class CSRFieldOverlappedWO : CSRField
    {
        public CSRFieldOverlappedWO(CSRFieldSet _reg, string _name, int _offset, int _len)
            : base(_reg, _name, _offset, _len, AccessMode.WO)
        {
        }
        protected override void AddToSet()
        {
            register.AddOverlapOK(this);
        }

    }
}
