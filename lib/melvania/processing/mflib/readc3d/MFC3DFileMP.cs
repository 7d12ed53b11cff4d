/*
 * Runs several MFC3DFile readers, one per pass, together. Each round resumes the unfinished reader
 * with the lowest LastPan, so the passes advance in step by pan angle.
 */
using System.Diagnostics;
using melvania.lib.Gen;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.readc3d {
	public class MFC3DFileMP : MFProcHead {
		private string m_FileName;
		private int npass;
		private MFC3DFile[] m_Readers;
		
		public MFC3DFileMP(string fn) {
		  m_FileName=fn;
		  npass=0;
		  m_Readers=null;
		}
		
		public void AddPass(MFC3DFile rd) {
			// Grows the reader array by one element and keeps the earlier readers in order.
			MFC3DFile[] tr=new MFC3DFile[npass+1];
			for(int i=0; i<npass; i++)
				tr[i]=m_Readers[i];
			tr[npass++]=rd;
			m_Readers=tr;
		}

		public override void Process ()
		{
			for(;;) {
				int ind=-1;
				int p=0;
				for(int i=0; i<npass; i++) {
					MFC3DFile rd=m_Readers[i];
					// A reader that has not yet paused is run first, so its LastPan comes from a
					// real section.
					if(!rd.Started) rd.Process();
					if(rd.IsComplete) continue;
					int lp=rd.LastPan;
					// Takes the smallest LastPan; on a tie the earlier reader wins.
					if(ind<0 || lp-p<0) { p=lp; ind=i; }
				}
				// The loop ends only when every reader is complete.
				if(ind<0) {
					EndProcess();
					return;
				}
				else {
					m_Readers[ind].Process();
				}
			}
		}

		public override void DoClose ()
		{
			if(m_Readers!=null)
			foreach(MFC3DFile rd in m_Readers)
				rd.EndProcess();
		}
		
		public void Abort() {
			if(m_Readers!=null)
			foreach(var rd in m_Readers)
				rd.Abort();
		  m_Readers=null;
		}
	}
}
