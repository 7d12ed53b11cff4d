/*
 * Lazily creates and caches a BsMesh for one MMI through its handler. Clear cleans up and drops
 * the mesh, so the next GetObject call builds a new one.
 */
namespace melvania.dx.DxMeshProvider
{
    /// <summary>
    /// Makes me, when asked
    /// </summary>
    public class SCrMesh:melvania.lib.Gen.ISelfCreator
    {
        protected BsMesh m_Instance=null;
        private CreateMeshHandler m_CreateMeshHandler;
        private MMI m_mmi;

        public SCrMesh(CreateMeshHandler _CreateMeshHandler,MMI _mmi)
        {
            m_CreateMeshHandler = _CreateMeshHandler;
            m_mmi = _mmi;
        }

        /// <summary>
        /// Returns object
        /// If not created yet, creates
        /// </summary>
        /// <returns>actual object</returns>
        public virtual object GetObject()
        {
            if (m_Instance == null)
                m_Instance = m_CreateMeshHandler(m_mmi);
            return m_Instance;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public virtual void Clear()
        {
            // CleanUp runs before the reference is dropped; with no mesh cached, Clear does
            // nothing.
            if (m_Instance != null) m_Instance.CleanUp();
            m_Instance = null;
        }

        public virtual bool IsAlive
        {
            get { return (m_Instance != null); }
        }
    }
}
