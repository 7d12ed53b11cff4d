namespace melvania.sc.HWCore
{
    /// <summary>
    /// EMB memory of a communication module addressed by plain number, for the variable tables
    /// of other modules (e.g. the deflection variables).
    /// </summary>
    public class EmbWrapper
    {
        protected ICommunicationModule m_Module;

        public EmbWrapper(ICommunicationModule mm)
        {
            m_Module = mm;
        }

        public uint ReadEmb(uint n)
        {
            return m_Module.Emb.ReadEmb((EMB)n);
        }

        public void WriteEmb(uint n, uint value)
        {
            m_Module.Emb[(EMB)n] = value;
        }
    }
}
