/*
 * A fixed ring of N preallocated source/result object pairs links a producer, the processing
 * function and a consumer through three running counters. m_p2 counts sources submitted, m_p1
 * counts sources dispatched to m_Proc, and m_p0 counts results released, with m_p0 <= m_p1 <= m_p2
 * <= m_p0 + N.
 */
using System;

namespace melvania.lib.Gen
{
	public class PSConnector
	{
		private int    m_N;
		private Object[] m_ArrSrc;
		private Object[] m_ArrRes;
		private Func<object, object, bool> m_Proc;
		private int    m_p0,m_p1, m_p2;
		private bool   m_Closing, m_Closed;

		private bool   m_AskWork;
		public PSConnector(int _N, Func<object, object,bool> _proc, Func<object> _genSrc, Func<object> _genRes)
		{
			m_N=_N;
            m_ArrSrc=new Object[_N];
            m_ArrRes=new Object[_N];
			for(int i=0;i<_N;i++)
			{
				m_ArrSrc[i]=_genSrc();
				m_ArrRes[i]=_genRes();
			}
			m_Proc=_proc;
			m_p0=m_p1=m_p2=0;
			m_Closed=m_Closing=false;
		}
		public bool HaveSrcSpace()
		{
			// Example with N=4: after 6 sources and 2 releases, 6 < 2+4 fails, so the ring stays
			// full until the next release.
			return (m_p2<m_p0+m_N)&&!m_Closing;
		}
		public Object GetSrcSpace()
		{
			return m_ArrSrc[m_p2%m_N];
		}
		public void SetSrc()
		{
			m_p2++;
		}
		public bool HaveResult()
		{
			return !m_Closed&&m_p0<m_p1&&m_ArrRes[m_p0%m_N]!=null;
		}
		public Object GetResult()
		{
			return m_ArrRes[m_p0%m_N];
		}
		public void ReleaseResult()
		{
			m_p0++;
			if(m_Closing&&m_p0==m_p2)
				CloseRes();
		}
		public bool IsClosed()
		{
			return m_Closed;
		}

		internal void CloseSrc()
		{
			m_Closing=true;
			if(m_p0==m_p2)
				CloseRes();
		}
		internal void CloseRes()
		{
			m_Closing = m_Closed = true;
		}
		internal bool WantWork()
		{
			if(m_AskWork||m_Closed||m_p1==m_p2)
				return false;
			m_AskWork=true;
			return true;
		}
		internal void Work()
		{
			int _p=m_p1%m_N;
			Object OSrc=m_ArrSrc[_p];
			Object ORes=m_ArrRes[_p];
			// The result slot is nulled while m_Proc runs, so HaveResult reports nothing for it
			// until the object is put back.
			m_ArrRes[_p]=null;
			m_p1++;
			m_AskWork=false;
			m_Proc(OSrc, ORes);
			m_ArrRes[_p]=ORes;
		}
	}
}
