/*
 * Runs a dataflow graph of connectors and sync points on a pool of threads. Each thread loops:
 * under the shared lock it claims a connector that wants work, checking from the highest index
 * down, or failing that a sync point. It then runs the claimed item outside the lock, and the
 * claim flags set by WantWork keep two threads off the same item. A thread ends when the abort
 * flag is set, or when no connector wants work and every sync point is closed.
 */
using System.Threading;

namespace melvania.lib.Gen
{
	public class PSChain
	{
		PSConnector[] m_Connectors;
		PSSyncPoint[] m_SPoints;
		private bool m_AbortFlag;
		public PSChain()
		{
			m_SPoints=new PSSyncPoint[0];
			m_Connectors=new PSConnector[0];
		}
		public void AddSPoint(PSSyncPoint _pt)
		{
			int N=m_SPoints.Length;
			PSSyncPoint[] A=new PSSyncPoint[N+1];
			for(int i=0;i<N;i++)
				A[i]=m_SPoints[i];
			A[N]=_pt;
			m_SPoints=A;
		}
		public void AddConnector(PSConnector _pt)
		{
			int N=m_Connectors.Length;
			PSConnector[] A=new PSConnector[N+1];
			for(int i=0;i<N;i++)
				A[i]=m_Connectors[i];
			A[N]=_pt;
			m_Connectors=A;
		}
		internal static object m_lockObj=new object();
		void Process(object _pr)
		{
			int prId=(int)_pr;
			while(true)
			{
				if(m_AbortFlag)
					return;
				int j=-1;
				lock(m_lockObj)
				{
					int i=m_Connectors.Length;
					while(--i>=0)
					{
						if(m_Connectors[i].WantWork())
						{
							j=i;
							break;
						}
					}
				}
				if(j>=0)
					m_Connectors[j].Work();
				else
				{
					bool ff=true;
					lock(m_lockObj)
					{
						int i=m_SPoints.Length;
						while(--i>=0)
						{
							if(!m_SPoints[i].IsClosed())
							{
								ff=false;
								if(m_SPoints[i].WantWork())
								{
									j=i;
									break;
								}
							}
						}
					}
					if(j<0)
					{
						// With no sync points at all, ff stays true, so threads stop as soon as no
						// connector has pending work.
						if(ff)
							return;
					}
					if(j>=0)
					{
						m_SPoints[j].Work(prId);
						m_SPoints[j].ResetActive();
					}
					else
					{
						Thread.Sleep(100);
					}
				}
			}
		}
		public bool Work(int _NCNT)
		{
			Thread[] TA=new Thread[_NCNT];
			// Thread ids 1..N-1 run on new threads and id 0 runs on the caller, so a count of 0 or
			// 1 creates no threads.
			for(int i=1;i<_NCNT;i++)
			{
				TA[i]=new Thread(new ParameterizedThreadStart(Process));
				TA[i].Start(i);
			}
			Process(0);
			for(int i=1;i<_NCNT;i++)
				TA[i].Join();
			if(m_AbortFlag)
			{
				foreach(PSSyncPoint SP in m_SPoints)
					SP.Abort();
			}
			return !m_AbortFlag;
		}
		public void SetAbortFlag()
		{
			m_AbortFlag = true;
		}
	}
}
