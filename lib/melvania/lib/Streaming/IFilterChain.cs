/*
 * The contract for a chain of filters that is built, started, run synchronously or asynchronously,
 * stopped or cancelled, and that exposes a shared stop event.
 */
using System.Threading;

namespace melvania.lib.Streaming {

public interface IFilterChain {
    ManualResetEventSlim StopEvent { get; }

    bool IsFileChain { get; }

    void Cancel();
    void RunSync();
    void RunAsync();
    void Stop();
    void PrintStatistics(System.IO.TextWriter _log);
    bool AddFilter(string name, BaseFilter filter);

    void Start();

    void BuildChainComponents();

    void SyncWaitComplete();
}}
