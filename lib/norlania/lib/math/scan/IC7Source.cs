/*
 * Declares a source that steps through sections via ProcessNext, with a settable processor.
 */
namespace norlania.lib.math.scan
{
    public interface IC7Source
    {
        IC7ProcBuffers Proc { get; set; }
        bool ProcessNext(int nsects);
        int GetCurPan();
        void Close();
        void Abort();
    }
}
