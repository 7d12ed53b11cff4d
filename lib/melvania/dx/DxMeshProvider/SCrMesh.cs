/*
 * Holds one BsMesh for its MMI, built by the handler on the first GetObject call. Clear cleans the
 * mesh up and drops it, so the next GetObject builds a new one.
 */
using melvania.lib.Gen;

namespace melvania.dx.DxMeshProvider
{
	public class SCrMesh:ISelfCreator
	{
		protected BsMesh m_Instance;
		private CreateMeshHandler m_CreateMeshHandler;
		private MMI m_mmi;

		/// <summary>
		/// Всегда делайте проверку, не равен ли экземпляр null.
		/// </summary>
		public virtual object GetObject()
		{
			// The handler receives the owning MMI.
			if (m_Instance == null)
				m_Instance = m_CreateMeshHandler(m_mmi);
			return m_Instance;
		}

		public virtual void Clear()
		{
			if (m_Instance != null) m_Instance.CleanUp();
			m_Instance = null;
		}

		public virtual bool IsAlive
		{
			get { return m_Instance != null; }
		}

		public SCrMesh(CreateMeshHandler _CreateMeshHandler, MMI _mmi)
		{
			this.m_CreateMeshHandler = _CreateMeshHandler;
			this.m_mmi = _mmi;
		}
	}
}
