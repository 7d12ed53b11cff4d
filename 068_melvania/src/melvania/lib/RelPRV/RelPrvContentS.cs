/*
 * Subclass of RelPrvContent, hidden from COM, that only forwards its constructor arguments to the
 * base.
 */
namespace melvania.lib.RelPRV
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RelPrvContentS : RelPrvContent {

        public RelPrvContentS(string fname, bool bchk) : base(fname, bchk) {
        }
    }
}
