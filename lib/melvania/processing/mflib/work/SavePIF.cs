/*
 * Writes a point file made of a 512-byte header, a data block of three floats per point and a
 * color block of one byte per point. MFSavePIF creates the file on the first AddLines call. It
 * pre-fills the data block with the invalid-point value and the color block with zeros, then seeks
 * to each batch's position given by its line id. Close is reference counted through
 * RegisterParent, and only the final close reports the file name.
 */
using System;
using melvania.processing.mflib.common;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.processing.mflib.work
{
	internal class PIFHeader
	{
		internal string FormatVersion="PIF Format v2.0";
		internal string UserComments="";

		internal byte[] Dummy1;
		internal int ImageParamFlag;
		internal int ImageDataType=1 ;
		internal float InvalidPoint=1e38f;

		internal int Width;
		internal int Height;
		internal int DataBlockLength;

		internal int ScaleFlag;
		internal float IScale=1f;
		internal float JScale=1f;

		internal int TransfoMatrixFlag;
		internal double[] TransfoMatrix;

		internal int ImageColorFlag=1;
		internal float RScale=1f;
		internal int ColorBlockLength;

		internal int CameraPositionFlag;
		internal float CameraX,CameraY,CameraZ;

		internal int[] Dummy2;

		internal void SetWidth(int w)
		{
			Width=w;
			// Each point takes 12 data bytes and 1 color byte: width 4 and height 3 give 144 and
			// 12 bytes.
			DataBlockLength=12*Width*Height;
			ColorBlockLength=Width*Height;
		}

		internal void SetHeight(int h)
		{
			Height=h;
			DataBlockLength=12*Width*Height;
			ColorBlockLength=Width*Height;
		}

		unsafe internal byte[] Pack()
		{
			int i;
			byte[] ret=new byte[512];
			for(i=0;i<512;i++) ret[i]=0;
			// Strings keep only the low byte of each character and are cut at their field size.
			// Numbers are stored in the machine's byte order.
			for(i=0;i<64 && i<FormatVersion.Length;i++)
				ret[i]=(byte)((int)FormatVersion[i]);
			for(i=0;i<128 && i<UserComments.Length;i++)
				ret[64+i]=(byte)((int)UserComments[i]);
			if(Dummy1!=null)
				for(i=0;i<8 && i<Dummy1.Length;i++)
					ret[192+i]=Dummy1[i];

			fixed(byte* pr=ret){
				*(int*)(pr+200)=ImageParamFlag;
				*(int*)(pr+204)=ImageDataType;
				*(float*)(pr+208)=InvalidPoint;

				*(int*)(pr+212)=Width;
				*(int*)(pr+216)=Height;
				*(int*)(pr+220)=DataBlockLength;

				*(int*)(pr+224)=ScaleFlag;
				*(float*)(pr+228)=IScale;
				*(float*)(pr+232)=JScale;

				*(int*)(pr+236)=TransfoMatrixFlag;
				// Without a matrix, indices 0, 5, 10 and 15 get 1, which forms a 4×4 identity.
				for(i=0;i<16;i++)
					*((double*)(pr+240)+i)= (TransfoMatrix!=null) ? TransfoMatrix[i] : (i%5==0)?1:0;

				*(int*)(pr+368)=ImageColorFlag;
				*(int*)(pr+372)=ColorBlockLength;

				*(int*)(pr+376)=CameraPositionFlag;
				*(float*)(pr+380)=CameraX;
				*(float*)(pr+384)=CameraY;
				*(float*)(pr+388)=CameraZ;

				if(Dummy2!=null)
					for(i=0;i<30 && i<Dummy2.Length;i++)
						*((int*)(pr+392)+i)=Dummy2[i];
			}
			return ret;
		}
	}

	public class MFSavePIF : IMFMakeBTX
	{
		private string m_fn;
		private int NX,NY;
		private double m_Scale;
		private bool m_ZUp;
		private int OffsetDat,OffsetColor;
		private System.IO.FileStream m_sw;
		private float IllValue;
		private int m_NParent;
		private IResultContainer m_proc;
		private byte[] m_outbuf;
		private int m_LOutBuf;

		public MFSavePIF(int _NX,int _NY,string FName,double scale,bool ZUp)
		{
			m_fn=FName;
			NX=_NX; NY=_NY;
			m_Scale=scale;
			m_sw=null;
			m_NParent=0;
			m_ZUp=ZUp;
		}

		unsafe void InitStream()
		{
			PIFHeader hdr=new PIFHeader();
			// Height is the line count NX and width the NY points per line, which matches the line
			// offset of id times NY in AddLines.
			hdr.SetHeight(NX);
			hdr.SetWidth(NY);
			hdr.RScale=(float)m_Scale;
			byte[] b=hdr.Pack();
			OffsetDat=b.Length;
			OffsetColor=OffsetDat+hdr.DataBlockLength;
			IllValue=hdr.InvalidPoint;
			m_LOutBuf=1048576;
			m_outbuf=new byte[m_LOutBuf];

			m_sw=new System.IO.FileStream(m_fn,System.IO.FileMode.Create,System.IO.FileAccess.Write);
			m_sw.Write(b,0,512);
			fixed(byte* pb=m_outbuf){
				for(int i=0;i<m_LOutBuf;i+=4)
					*(float*)(pb+i)=IllValue;
			}
			FillByBuffer(hdr.DataBlockLength);
			for(int i=0;i<m_LOutBuf;i++) m_outbuf[i]=0;
			FillByBuffer(hdr.ColorBlockLength);
		}

		private void FillByBuffer(int c)
		{
			while(c>0){
				int cs=Math.Min(m_LOutBuf,c);
				m_sw.Write(m_outbuf,0,cs);
				c-=cs;
			}
		}

		public void SetProc(IResultContainer proc)
		{
			m_proc=proc;
		}

		~MFSavePIF()
		{
			// A writer dropped while its stream is still open has its partial file deleted when
			// finalized.
			Abort();
		}

		//----- implementations ------
		public void Abort()
		{
			if(m_sw!=null){
				m_sw.Close();
				System.IO.File.Delete(m_fn);
				if(m_proc!=null)
					m_proc=null;
			}
		}

		public void RegisterParent()
		{
			m_NParent++;
		}

		public void Close()
		{
			// Each RegisterParent needs a matching Close. If no lines were ever added, no file
			// exists and nothing is reported.
			if(--m_NParent>0) return;
			if(m_sw==null) return;
			m_sw.Close(); m_sw=null;
			if(m_proc!=null)
				m_proc.EndProcess(m_fn);
		}

		public void AddArea(int xstart, int xend, int astart, int aend)
		{
		}

		unsafe public void AddLines(BTXLine[] arr, int idx0, int idx1)
		{
			if(m_sw==null) InitStream();

			int cx=arr[idx0].id;
			int lby=idx1-idx0;
			// The buffer holds 12 coordinate bytes per point, followed from poffa by one color
			// byte per point.
			int mby=NY*lby*13;
			if(mby>m_LOutBuf){
				m_LOutBuf=mby;
				m_outbuf=new byte[mby];
			}
			int poffa=NY*lby*12;
			int offsetx=cx;
			int bnrow=0;
			for(int lin=idx0;lin<=idx1;lin++){
				if(lin==idx1 ||  arr[lin].id!=cx){
					m_sw.Seek((long)(OffsetDat+offsetx*NY*12),System.IO.SeekOrigin.Begin);
					m_sw.Write(m_outbuf,0,bnrow*12);
					m_sw.Seek((long)(OffsetColor+offsetx*NY),System.IO.SeekOrigin.Begin);
					m_sw.Write(m_outbuf,poffa,bnrow);
					if(lin==idx1) break;
					offsetx=cx=arr[lin].id;
					bnrow=0;
				}

				if(arr[lin].LPts!=NY)
					throw new Exception("wrong line length in SaveBTX.AddLines: "+arr[lin].LPts+" instead of "+NY);

				int[] pts=arr[lin].Pts;
				fixed(byte* pm=m_outbuf){
					float* pr=(float*)pm;
					for(int ip=0;ip<NY;ip++){
						int ip1=bnrow+ip;
						bool ok;

						// A point whose three coordinates are all zero is written as invalid.
						ok=(pts[4*ip]!=0||pts[4*ip+1]!=0||pts[4*ip+2]!=0);

						if(ok){
							// With m_ZUp set, the axes are written in the order x, -z, y.
							if(m_ZUp){
								pr[3*ip1]=(float)(pts[4*ip]/m_Scale);
								pr[3*ip1+1]=(float)(-pts[4*ip+2]/m_Scale);
								pr[3*ip1+2]=(float)(pts[4*ip+1]/m_Scale);
							} else {
								pr[3*ip1]=(float)(pts[4*ip]/m_Scale);
								pr[3*ip1+1]=(float)(pts[4*ip+1]/m_Scale);
								pr[3*ip1+2]=(float)(pts[4*ip+2]/m_Scale);
							}
						}
						else
							pr[3*ip1]=pr[3*ip1+1]=pr[3*ip1+2]=IllValue;
						// Color is the square root of the fourth value divided by 20000, capped at
						// 255 and truncated; 2,000,000 gives 10.
						pm[poffa+ip1]=(byte)Math.Min(255,Math.Sqrt(pts[4*ip+3]/20000.0));
					}
				}
				bnrow+=NY;
				cx++;
			}
		}
	}
}
