/*
 * Declares a power call made at startup and a boolean status query.
 */
namespace melvania.sc.RalvivikBridge
{
    public interface IPowerActivator
    {
        void PowerDownOnStart();
        bool IsTMLActive();
    }
}
