/*
 * Contract for taking comment bytes, reporting StartData and reading angle setup from
 * IC7ProcBuffers.
 */
namespace norlania.lib.math.scan
{
	public interface IC3DProcComments
	{
		void ProcComments(byte[] buf, int offset, int len);
		bool StartData();
		void SetAngleInfo(IC7ProcBuffers m_proc);
	}
}
