/*
 * An abstract step that consumes results from its QSrc connectors and feeds sources into its QRes
 * connectors. WantWork claims it only when it is not already active or closed, every open output
 * has room and every input has a result. Finding all outputs closed, or any input closed, calls
 * Close instead.
 */
namespace melvania.lib.Gen
{
	public abstract class PSSyncPoint
	{
		protected PSConnector[]  QSrc;
		protected PSConnector[]  QRes;
		public abstract void Work(int _prId);
		private bool m_Closed;
		public void CloseSP()
		{
			// Inputs are closed at once, while outputs only stop taking sources and close after
			// their pending results are released.
			if(QSrc!=null) foreach(PSConnector C in QSrc) C.CloseRes();
			if(QRes!=null) foreach(PSConnector C in QRes) C.CloseSrc();
			m_Closed=true;
		}
		private bool m_Active;

		public abstract void Close();

		internal bool WantWork()
		{
			if(m_Active || m_Closed) return false;
			if(!TestResults()) return false;
			if(!TestSources()) return false;
			m_Active=true;
			return true;
		}
		public abstract void Abort();

		public virtual bool TestResults()
		{
			bool b1=true;
			bool b2=false;
			foreach (PSConnector C in QRes)
			{
				if(!C.IsClosed())
				{
					b1=false;
					if(!C.HaveSrcSpace())b2=true;
				}
			}
			// An empty QRes also reaches here, so a point without outputs is closed rather than
			// run.
			if(b1)
			{
				Close();
				return false;
			}
			return !b2;
		}
		public virtual bool TestSources()
		{
			bool b1=false;
			bool b2=false;
			foreach (PSConnector C in QSrc)
			{
				if(C.IsClosed())b1=true;
				if(!C.HaveResult())b2=true;
			}
			if(b1)
			{
				Close();
				return false;
			}
			return !b2;
		}
		internal void ResetActive()
		{
			m_Active=false;
		}
		internal bool IsClosed()
		{
			return m_Closed;
		}
	}
}
