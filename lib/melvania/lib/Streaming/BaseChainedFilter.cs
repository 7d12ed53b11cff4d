namespace melvania.lib.Streaming
{
    /* Base filter being a part of filter chain, e.g. has indirect access to system wide stopEvent()*/
    public abstract class BaseChainedFilter : BaseFilter
    {
            protected IFilterChain m_Chain;

            /// <summary>
            /// The filter registers itself with the chain and shares the chain's stop event.
            /// </summary>
            public BaseChainedFilter(string name, IFilterChain _chain)
                : base(_chain.StopEvent)
            {
                m_Chain = _chain;
                _chain.AddFilter(name, this);
            }
    }
}
