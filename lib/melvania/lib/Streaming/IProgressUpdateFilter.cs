/*
 * The filter side of progress reporting: a settable callback that receives an int count of work
 * done.
 */
using System;

namespace melvania.lib.Streaming {
    public delegate void IncrementEventHandler(int done);

public interface IProgressUpdateFilter {
    IncrementEventHandler Progress { get; set; }
}
}
