/*
 * A callback shape that takes a name and a media sample and returns a bool.
 */
namespace melvania.lib.Streaming {
    public delegate bool DeferredProcessSample(string name, CMediaSample smp);
}
