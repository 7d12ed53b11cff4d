/*
 * Narrows the filter's sample callback to packet samples, so subclasses override the PacketSample
 * overload and never see the name.
 */
namespace melvania.lib.Streaming {
    public abstract class BasePacketFilter : BaseFormattedStreamFilter {
        public BasePacketFilter(string name, IFilterChain _chain) : base(name, _chain) { }

        protected abstract bool ProcessSample(PacketSample smp);

        protected override bool ProcessSample(string name, CMediaSample smp) {
            // Casting via object checks the type only at run time; a non-packet sample throws
            // InvalidCastException.
            return ProcessSample((PacketSample)(object)smp);
        }
    }
}
