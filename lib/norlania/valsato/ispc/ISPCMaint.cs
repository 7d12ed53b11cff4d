/*
 * Declares getting and setting of an auto-start flag, outside any service contract.
 */
namespace norlania.valsato.ispc
{
    public interface ISPCMaint
    {
        void SetAutoStart(bool autoStart);
        bool GetAutoStart();
    }

}
