/*
 * Wraps a head filter chain and forwards almost every IFilterChain call to it, so a derived
 * segment only needs to override building, scanning preparation or statistics. RunSyncForced
 * builds the components, starts the head chain and waits for it to complete. It then stops the
 * chain in every case, and any exception is logged as a diagnostic message instead of being
 * thrown.
 */
using System;
using System.Threading;

namespace melvania.lib.Streaming {

abstract public class ChainSegment : IFilterChain {
    protected IFilterChain m_HeadChain;
    public IFilterChain HeadChain { get { return m_HeadChain; } }
    public virtual bool IsFileChain { get { return m_HeadChain.IsFileChain; } }
    protected ChainSegment(IFilterChain _head) { 
        m_HeadChain = _head;
    }

    public ManualResetEventSlim StopEvent {
        get {
            return m_HeadChain.StopEvent;
        }
    }
    public void Cancel() {
        m_HeadChain.Cancel();
    }
    /// <summary>
    /// In emulation mode only a file chain runs; any other chain returns at once without starting.
    /// </summary>
    public void RunSync() {
        if ( melvania.lib.HWEnv.HWDebugging.EmulationMode && !HeadChain.IsFileChain ) { 
            return;
        }
        RunSyncForced();
    }
    public void RunSyncForced() {
        if ( !m_BuildDone )
            throw new ApplicationException(
                "Attempt to run the chain before BuildChainComponents is complete");
        try {
            RunAsync();
            SyncWaitComplete();
        } catch ( Exception ex ) {
            melvania.lib.HWEnv.HWDebugging.DiagnosticMessage(ex.ToString());
        } finally {
            Stop();
        }
    }

    public void SyncWaitComplete() {
        m_HeadChain.SyncWaitComplete();
    }

    public bool AddFilter(string name, BaseFilter filter) {
        return m_HeadChain.AddFilter(name, filter);
    }
    /// <summary>
    /// BuildChainComponents runs before each Start. A failure while starting is logged and the
    /// chain is then stopped, but an exception thrown while building reaches the caller.
    /// </summary>
    public void RunAsync() {
        BuildChainComponents();
        try {
            m_HeadChain.Start();
        } catch ( Exception ex ) {
            melvania.lib.HWEnv.HWDebugging.DiagnosticMessage(ex.ToString());
            Stop();
        }
    }
    public void Stop() {
        m_HeadChain.Stop();
    }
    public void Start() {
        m_HeadChain.Start();
    }
    public virtual void PrintStatistics(System.IO.TextWriter _log) {
        m_HeadChain.PrintStatistics(_log);
    }
    public virtual void PrepareForScan() {
    }

    private bool m_BuildDone = true;
	public virtual void BuildChainComponents() {
        m_BuildDone = true;
        m_HeadChain.BuildChainComponents();
    }
}}
