/*
 * Walks a C3D file one section at a time; each section has an 8-byte header, an int tag and an int
 * length, followed by its payload. Process passes each section to the MFProcSection given to
 * SetProcessor, which reads the payload through ReadSect, ContReadSect, ReadEndSect and the
 * comment readers. All of these rely on m_Pos and m_len still describing the current section. A
 * processor can pause the walk through stop, and the next Process call continues from the
 * following section. When a header fails GoodHeader, the file is searched byte by byte for the
 * next acceptable header.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using melvania.lib.Gen;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.readc3d {
	public class MFC3DFile : MFProcHead {
		private const int INITBUFLEN=1048832;
		private string m_FileName;
		private FileStream m_fs;
		private int m_startPan;
		private int m_endPan;
		private long m_FLen;
		private long m_Pos;
		private int m_tag;
		private int m_len;
		private byte[] m_cmtsect;
		private int m_cmtlen;
		
		private bool m_haveXT;
		
		
		private DynamicByteArray m_buf;
		private MFProcSection m_proc;
		
		public int LastPan;
		
		public bool Started;
		
		/// <summary>
		/// Starts at -1 so that the first section always counts as a new pass and clears m_haveXT.
		/// </summary>
		private int m_currpass=-1;

		public MFC3DFile(string fn) {
		  m_FileName=fn;
			m_fs=null;
      m_Pos=0;
      m_buf=new DynamicByteArray(INITBUFLEN);
		}
		
		public void SetProcessor(MFProcSection proc) {
		  m_proc=proc;
		}
		
		public void SetStartPan(int val, int eval) {
		  // LastPan starts at the start pan and later follows the value the processor writes back
		  // through its ref argument.
		  LastPan=m_startPan=val;
		  m_endPan=eval;
		}
		
		unsafe public override void Process ()
		{
		  if(IsComplete) return;
		  
		  // Once the processor is missing or complete, the reader ends itself through EndProcess.
		  if(m_proc==null || m_proc.IsComplete) {
		    EndProcess();
		    return;
		  }

		  // The stream is opened on the first call and stays open across paused calls.
		  if(m_fs==null) {
		  	m_fs=new FileStream(m_FileName, FileMode.Open, FileAccess.Read);
		  	m_FLen=m_fs.Length;
		  }
		  // A header is read only while more than 8 bytes remain after m_Pos; progress is reported
		  // in whole MiB.
		  while(m_Pos<m_FLen-8) {
		    LogWin.SetProgressAndStatus((int)(m_Pos>>20), (int)(m_FLen>>20), "Processing");
		    m_fs.Seek(m_Pos, SeekOrigin.Begin);
		    byte[] tr=GetBuffer(8);
		    m_fs.Read(tr, 0, 8);
		    fixed(byte* trr=tr) {
		      m_tag=*((int*) trr);
		      m_len=*(((int*) trr)+1);
		    }
		    if(!GoodHeader()) {
		    	LogWin.Default.Log.WriteLine("C3D is broken at {0:X}: tag={1}, len={2}. Try to correct",
		    	                             m_Pos, m_tag, m_len);
		    	if(!FindSectionStart(tr)) {
		    		LogWin.Default.Log.WriteLine("New Section not found");
		    		break;
		    	}
		    	LogWin.Default.Log.WriteLine("New Section found at {0:X}:  tag={1}, len={2}",
		    	                             m_Pos, m_tag, m_len);
		    }
		    // The tens digit of the tag is the pass number and the units digit the kind: for tag
		    // 1213 the pass is 1 and the kind 3.
		    if(m_tag/10%10!=m_currpass) {
		    	m_haveXT=false;
		    	m_currpass=m_tag/10%10;
		    }
	  	  if(m_tag%10==3)
	  	  	m_haveXT=true;
	  	  
	  	  if(m_tag%10==4) {
	  	  	if(!m_haveXT) {
	  	  		m_haveXT=true;
	  	  	}
	  	  }

	  	  // The length is clamped to the bytes left in the file, so a truncated last section does
	  	  // not reach past the end.
	  	  m_len=(int) Math.Min(m_len, m_FLen-m_Pos-8);

		    // The comment cache belongs to a single section and is cleared before each one.
		    m_cmtsect=null; m_cmtlen=0;
		    
		    bool stop;
		    m_proc.ProcessSection (m_tag, m_len, this, out stop, ref LastPan);
        // m_Pos moves to the next section before stop is checked, so a resumed Process does not
        // reread this one.
        m_Pos+=m_len+8;
		    if(stop) {
		      Started=true;
		      return;
		    }
		    
		    if(m_proc.IsComplete)
		      break;
		  }
		  EndProcess();
		}
		
		/// <summary>
		/// Slides the 8-byte window forward one byte at a time. Each step reads the next byte from
		/// the stream, which sits just past the window, and m_Pos follows the window start until
		/// GoodHeader accepts it.
		/// </summary>
		unsafe private bool FindSectionStart(byte[] b) {
			for(;;) {
				if(m_Pos==m_FLen-8) return false;
				for(int i=1; i<8; i++)
					b[i-1]=b[i];
				m_fs.Read(b, 7, 1);
				++m_Pos;
				fixed(byte* trr=b) {
		      m_tag=*((int*) trr);
		      m_len=*(((int*) trr)+1);
		    }
				if(GoodHeader())
					break;
			}
			return true;
		}
		
		/// <summary>
		/// Kinds below 3 need only a positive length. Kinds 3 to 5 also need a length that is a
		/// multiple of 4 and no more than 1114112, a pass digit of 0 or 1, and a leading part of 12
		/// or 13. So tag 1213 with length 4096 passes, and tag 1223 fails on its pass digit.
		/// </summary>
		private bool GoodHeader() {
			if(m_len<=0) return false;
			int tag1=m_tag/100;
			int tag2=m_tag/10%10;
			int tag3=m_tag%10;
			if(tag3<3) return true;
			if(m_len>1114112) return false;
    	if((m_len%4!=0)  || tag3>5)	return false;
			if(tag2>1 || (tag1!=12 && tag1!=13)) return false;
			return true;
		}

		
		/// <summary>
		/// Closes the stream, resets the shared progress display, and then ends the processor.
		/// </summary>
		public override void DoClose ()
		{
		  if(m_fs!=null) {
		  	m_fs.Close(); m_fs=null;
		  }
		  (LogWin.Default as IProgress).SetProgress(0);
		  (LogWin.Default as IProgress).SetText("Ready");
		  if(m_proc!=null)
		    m_proc.EndProcess();
		}
		
		public byte[] GetBuffer() {
			return GetBuffer(INITBUFLEN);
		}
		
		public byte[] GetBuffer(int len) {
			return m_buf.getArray(len);
		}

		public byte[] ReadSect(int len) {
	  	// Seeks to the payload start, just past the 8-byte header, so this call is how a reader
	  	// begins reading a section.
	  	m_fs.Seek(m_Pos+8, SeekOrigin.Begin);
	  	return ContReadSect(len);
		}
		
	  public string ReadComment() {
	    // Without a prior ReadCommentName, the whole payload is returned as UTF-8.
	    if(m_cmtsect==null) ReadCommentSect();
	  	return ReadCommentRest();
	  }

		private void ReadCommentSect()
		{
			// Reads the payload from the current stream position, which Process leaves just after
			// the header.
			m_cmtsect=GetBuffer(m_len);
		    m_cmtlen=0;
		    m_fs.Read(m_cmtsect, 0, m_len);
		}

	  /// <summary>
	  /// Bytes up to the first '=' form the name, one char per byte, and m_cmtlen ends just past
	  /// the '='. For "Gain=1,5" the name is "Gain", ReadCommentRest gives "1,5" and
	  /// ReadCommentRestUS gives "1.5".
	  /// </summary>
	  public string ReadCommentName() {
	    if(m_cmtsect==null) ReadCommentSect();
	  	string s="";
	  	int i=0;
	  	while(i<m_len) {
	  	  char c=(char) m_cmtsect[i++];
	  	  if(c=='=') break;
	  	  s+=c;
	  	}
		    m_cmtlen=i;
		    return s;
	  }
	  
	  public string ReadCommentRestUS() {
	    string s=ReadCommentRest();
	    if(s==null) return null;
			return s.Replace(',', '.');
	  }

	  public string ReadCommentRest() {
	    // Returns null when the name used up the whole payload, for example when it has no '='.
	    if(m_cmtlen==m_len) return null;
		  byte[] a=new byte [m_len-m_cmtlen];
		  int j=0;
		  for (int i=0; i<m_len-m_cmtlen; i++)
		    a[j++]=m_cmtsect[m_cmtlen+i];
		  var s=Encoding.UTF8.GetString(a);
		  return s;
		}
		
		public byte[] ContReadSect(ref int len, int lstp) {
		  byte[] tr=GetBuffer(len);
		  
		  // len comes back as the number of bytes actually read, which is smaller than requested
		  // near the end of the section.
		  len=ContReadSect(tr, 0, len, lstp);
	  	return tr;
		}

		
		public byte[] ContReadSect(int len) {
			int tlen=len;
			// Passing the requested length as lstp moves the stream forward by the full request,
			// even if the read was cut short.
			return ContReadSect(ref tlen, len);
		}
		
		/// <summary>
		/// lstp is where the stream should end up relative to its start: after reading len bytes it
		/// seeks lstp-len further. So lstp 0 rewinds to the start.
		/// </summary>
		public int ContReadSect(byte[] buf, int ind, int len, int lstp) {
	    long endPos=m_fs.Position;
      // Reads never run past the end of the current section's payload.
      if(endPos+len>m_Pos+8+m_len)
        len=(int)(m_Pos+8+m_len-endPos);

	  	m_fs.Read(buf, ind, len);
		  if(lstp!=len) m_fs.Seek(lstp-len,  SeekOrigin.Current);
		  
		  return len;
		}
		
		/// <summary>
		/// Returns the last len bytes of the payload, with len capped at the section length, and
		/// puts the stream back where it was.
		/// </summary>
		public byte[] ReadEndSect(ref int len) {
			if(len>m_len) len=(int) m_len;
			byte[] tr=GetBuffer(len);
			
			long endPos=m_fs.Position;

		  m_fs.Seek(m_Pos+8+m_len-len, SeekOrigin.Begin);
	  	m_fs.Read(tr, 0, len);

		  m_fs.Seek(endPos,  SeekOrigin.Begin);
			return tr;
		}
		
	  public long Position {
	    get { return m_Pos; }
	    set { m_Pos=value; }
	  }
	  
	  public long SectLength {
	    get { return m_len; }
	  }
	  
	  internal void Abort() {
	  	// Dropping the processor makes the next Process call end this reader.
	  	if(m_proc!=null) m_proc.Abort();
	    m_proc=null;
	  }
	  

	  /// <summary>
	  /// From the current section, scans forward through the sections of the given pass and hands
	  /// only kind-5 sections to the processor, skipping the others. It stops at the first tag from
	  /// another pass, then restores m_Pos and m_len.
	  /// </summary>
	  unsafe private void FastReadXTalk(int currpass) {
	  	int ax;
	  	LogWin.Default.LogMaint.WriteLine("Look for After XTalk");
  	  ax=0;
	   		long lpos=m_Pos;
				int llen=m_len;
				while(m_Pos < m_FLen-8) {
		 		  m_fs.Seek(m_Pos, SeekOrigin.Begin);
		 		  byte[] tr=GetBuffer(8);
		 		  m_fs.Read(tr, 0, 8);
		 		  fixed(byte* trr=tr) {
			      m_tag=*((int*) trr);
			      m_len=*(((int*) trr)+1);
			   }			    
	  	  	m_len=(int) Math.Min(m_len, m_FLen-m_Pos-8);
	  	  	if(m_tag/10%10!=currpass)
	  	  		break;
			    if(m_tag%10!=5)
			      m_Pos+=m_len+8;
			    else {
			    	
			    bool fs; int lp=0;
		      m_cmtsect=null; m_cmtlen=0;
				  m_proc.ProcessSection (m_tag, m_len, this, out fs, ref lp);
				  ax++;
					m_Pos+=m_len+8;
				  }
			  }
	  	if(ax==0)
	  		LogWin.Default.LogMaint.WriteLine("After XTalk not found");
	  	else
	  		LogWin.Default.LogMaint.WriteLine("After XTalk: {0} sections", ax);
	  		
		  m_Pos=lpos;
		  m_len=llen;
		  
	}
	
	
	}
}
