/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace melvania.sc.RalvivikBridge
{
    public class ScanWriterNBase
    {
        public ScanWriterNBase()
        {

        }
    }
}
