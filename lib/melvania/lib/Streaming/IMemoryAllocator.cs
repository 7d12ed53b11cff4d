/*
 * A pool of media samples that is committed before use, hands out buffers and is notified when a
 * sample is freed.
 */
namespace melvania.lib.Streaming {

public interface IMemoryAllocator {
    bool Commit();
    bool Decommit();
    CMediaSample GetBuffer();
    void NotifyFree(CMediaSample smp);
    int SampleCount { get; }
    bool Commited { get; }
}}
