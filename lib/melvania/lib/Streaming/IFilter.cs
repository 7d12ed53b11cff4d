/*
 * The contract a filter offers to its pins and chain: pin tables keyed by name, callbacks for each
 * sample and for end of stream, start and stop control, and statistics output.
 */
using System.Collections;

namespace melvania.lib.Streaming {
public interface IFilter {
    Hashtable OutPins { get; }
    Hashtable InPins { get; }

    bool OnBeforeReceiveSample(string pinname, CMediaSample smp);
    bool OnAfterReceiveSample(string pinname, CMediaSample smp);
    bool OnReceiveEndOfStream(string pinname);
    bool _Start();
    void Start();
    bool _Stop();
    bool StartSync();
    void SyncWaitStop();
    void OnInPinAfterReceiveConnection(IPin _pin);
    void PrintStatistics(System.IO.TextWriter _log);
}}
