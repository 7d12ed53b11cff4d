/*
 * Type with no state or behavior beyond an empty constructor.
 */
namespace melvania.sc.RalvivikBridge.SLSupport
{
    public class AsyncTask
    {
        public AsyncTask()
        {
        }
    }
}
