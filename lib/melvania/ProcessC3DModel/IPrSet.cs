/*
 * Declares the members for getting the next RunningTask, counting the remaining tasks, listing
 * task strings and reading NeedWait.
 */
using System.Collections.Generic;

namespace melvania.ProcessC3DModel
{
    interface IPrSet
    {
        RunningTask GetNextTask();
        int NRestTasks();
        List<string> GetTaskStrings(List<string> res);
        bool NeedWait
        {
            get;
        }
    }
}
