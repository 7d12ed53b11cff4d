/// @file MFAmpDistSectRead.cs 
/// @brief Class for reading point cloud file 

using System;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using norlania.lib.math;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.readc3d {
	/// <summary>
	/// Reads one amplitude-distance section from MFC3DFile. ReadInfo must run first, because it
	/// consumes the 48-byte header and sets the point count and remaining length that ReadAllPoints
	/// depends on.
	/// </summary>
	internal class MFAmpDistSectRead : IC3DSectReader {
		private MFC3DFile m_src;
		private MFPtsLine m_buf;
		private int m_sectlen;
		private int m_npts;
		
		public MFAmpDistSectRead(MFC3DFile src, int sectlen, MFPtsLine buf) {
			m_src=src;
			m_sectlen=sectlen;
			m_buf=buf;
		}
		
		/// <summary>
		/// Reads the four bytes at byte offset idx as one int in machine byte order.
		/// </summary>
		private unsafe int GetInt(byte[] B, int idx) {
			fixed(byte* bb=B) {
				return *((int*) (bb+idx));
			}
		}
		
		public C3DSectHeader ReadInfo (int dpan, ref int lastPan)
		{
		  const int NEnc = 2, ncnt = 1024;
		  
		  C3DSectHeader hdr=new C3DSectHeader ();
		  int currpan1 = 0;
		  int currpan2 = 0;

		  byte[] tr = m_src.ReadSect(3*4*4);
		  // The point count is the twelfth header int. A negative count, or one too large for 16
		  // bytes per point in the rest of the section, is replaced by that capacity: 1648
		  // remaining bytes give 103 points.
		  m_npts = GetInt(tr,11*4);
		  m_sectlen-=48;
		  if (m_npts < 0 || m_npts > m_sectlen/16)
			  m_npts = Math.Max(0, m_sectlen/16);


		  int nn = Math.Min(ncnt, m_npts);
		  // lstp 0 makes ContReadSect seek back after reading, so ReadAllPoints later starts at
		  // the first point. The loop takes the first nonzero pan from the starts of the 16-byte
		  // records.
		  tr = m_src.ContReadSect(ref nn, 0);
		  for (int x=0; x<=nn-NEnc*4*NEnc; x+=16){
			  currpan1 = GetInt(tr,x);
		    if (currpan1 != 0)
			     break;
		  }
		  
			// ReadEndSect restores the stream position, and the backward loop finds the last
			// nonzero pan, counting from the end of the section.
			tr = m_src.ReadEndSect(ref nn);
			for(int i = 16; i <= nn; i+=16) {
				currpan2 = GetInt(tr, nn-i);
					if (currpan2 != 0)
						break;
			}
			
			// Both pans are shifted by dpan and passed to AngleMath.MoveToSegment with a reference
			// 1491308 below the previous pan; the end pan uses the start pan as its reference.
			currpan1 = AngleMath.MoveToSegment (currpan1 + dpan, lastPan - 1491308);
			currpan2 = AngleMath.MoveToSegment (currpan2 + dpan, currpan1 - 1491308);


			hdr.PanStart = Math.Min(currpan1, currpan2);
			// The larger pan becomes both PanEnd and the lastPan that the next section's ReadInfo
			// uses.
			hdr.PanEnd   = lastPan=Math.Max(currpan1, currpan2);
			hdr.NEnc=NEnc;
			hdr.NFreq=1;
			
			return hdr;
		}
		
		
		public void SetDelay(double _abs, double _cf)
		{			
		}
		
		public unsafe MFPtsLine ReadAllPoints (AddTilt adt, Action<int, int, double> ontemp=null)
		{
			
		  // Each point is four ints taken directly from the file. The second is sign-expanded by
		  // Const.ExpandAngleSign, and a fourth value of 1 or less is stored as 0.
		  m_buf.Realloc (m_npts, 4, 0, (1 << 14), MFPtsLineType.AmpDist);
		  byte[] aa = m_src.ContReadSect(m_npts*4 * 4);
		  fixed (byte* a = aa)
		    for(int i = 0 ; i < (m_npts*4) ; i += 4){
		  		m_buf.Points[i+0] = ((int*)a)[i+0];
					m_buf.Points[i+1] = Const.ExpandAngleSign (((int*)a)[i+1]);
					m_buf.Points[i+2] = ((int*)a)[i+2];
		  		int plz = ((int*)a)[i+3];
		  		if (plz <= 1)
		  			plz = 0;
		  		m_buf.Points[i+3] = plz;
		    }
			return m_buf;
		}
		
		public void Close ()
		{
			m_buf=null;
		}
		
		
	}
}
