/*
 * Exposes the shared project helper m_proj through a private accessor.
 */
using melvania.processing.mflib.helper;

namespace BsProcessApi
{
    public partial class ProcScanInt
    {
        private MFHelper GetHelper() { return m_proj; }
    }
}
