/*
 * Adapts the base streaming filter so that subclasses get each sample as an ObjectSample through a
 * single abstract hook.
 */
namespace melvania.sc.ScanStreaming {
    public abstract class ObjectSampleFilter : melvania.lib.Streaming.BaseFormattedStreamFilter {

        protected abstract bool ProcessSample(ObjectSample smp);

        public ObjectSampleFilter(string name, melvania.lib.Streaming.IFilterChain _chain) : base(name, _chain) { }

        protected override bool ProcessSample(string name, melvania.lib.Streaming.CMediaSample smp) 
        {
            // The name argument is dropped here, and the subclass's result is passed back
            // unchanged.
            return ProcessSample((ObjectSample)smp);
        }

    }

    }
