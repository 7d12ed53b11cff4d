/*
 * Writes the interpolated points of one sub-picture into a shared RSPadM as amplitude, optional
 * distance and flag bitmasks. The constructor turns the sub-picture's InvPan and RevDir into a
 * start and a step per axis. CreateInterpolator builds an MFInterp2D that sends its points back
 * here through PutADPoint. FillHorZeroes is a separate pass that closes short zero gaps in
 * amplitude rows.
 */
using System;
using melvania.processing.mflib.common;
using norlania.lib.math.geom;
using melvania.processing.mflib.project;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.processing.mflib.work
{
	public class MFCreatePartRSP : MFCollectInterpolatedPoints
	{
		private const int MaxGap = 5;

		RSPadM rsp;
		SubPicture spic;
		MFGetPointFunc m_func;
		MemS m_A;
		MemI m_D;
		BitMask[] m_Flags;
		int nflags;
		int NX,NY;
		int GNX,GNY;
		IResultContainer m_proc;
		int X0,Y0,DX,DY;

		public MFCreatePartRSP(RSPadM _rsp,SubPicture _spic,MFGetPointFunc _func)
		{
			rsp=_rsp;
			spic=_spic;
			m_func=_func;
			NX=spic.Part.NX;
			NY=spic.Part.NY;
			GNX=rsp.Grid.NX;
			GNY=rsp.Grid.NY;
			nflags=MFMakePictureParams.BitMasks.Length;
			m_A=(MemS)rsp.GetBedArray("A");
			m_D=(MemI)rsp.GetBedArray("D");
			m_Flags=new BitMask[nflags];
			for(int i=0;i<nflags;i++)
				m_Flags[i]=rsp.GetBedBitMask(MFMakePictureParams.BitMasks[i]);
			if(spic.InvPan){
				// Example: X0 100 and NX 50 with InvPan give start 149 and step -1, so local
				// column 0 lands at 149 and column 49 lands at 100.
				X0=spic.X0+NX-1;
				DX=-1;
			} else {
				X0=spic.X0;
				DX=1;
			}
			if(spic.RevDir){
				Y0=spic.Y0+NY-1;
				DY=-1;
			} else {
				Y0=spic.Y0;
				DY=1;
			}
		}

		public MFInterp2D CreateInterpolator(SphericalResolution hres,SphericalResolution vres)
		{
			double x,y;
			if(spic.InvPan)
				x=-((Grid)spic.Part.XGrid).IToD(NX-1);
			else
				x=spic.Part.X0;
			if(spic.RevDir)
				y=-((Grid)spic.Part.YGrid).IToD(NY-1);
			else
				y=spic.Part.Y0;

			double dx=spic.Part.DX;
			double dy=spic.Part.DY;
			return new MFInterp2D(x,y,dx,dy,NX,NY,false,hres.UnitsPerPoint*4,
				vres.UnitsPerPoint*4,true,this,m_func);
		}

		public override void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis)
		{
			// Local indices outside the sub-picture are dropped before mapping. Bit i of flg sets
			// the bitmask named by MFMakePictureParams.BitMasks[i] when that mask exists.
			if(ix<0 || ix>=NX || iy<0 || iy>=NY)
				return;
			int a=(int)dis;
			ix=X0+ix*DX;
			iy=Y0+iy*DY;
			m_A[ix,iy]=(short)(am/65536);
			if(m_D!=null)
				m_D[ix,iy]=a;
			for(int i=0;i<nflags;i++){
				if(m_Flags[i]!=null && (flg&(1<<i))!=0)
					m_Flags[i].SetBit(ix,iy);
			}
		}

		public override void DoClose()
		{
			LogWin.Default.Log.WriteLine("MFCreatePartRSP - closing");
			if(m_proc!=null)
				m_proc.EndProcess(rsp);
		}

		public override void Abort()
		{
			// Without a container, DoClose only logs.
			if(m_proc!=null) m_proc=null;
		}

		public void SetProc(IResultContainer proc)
		{
			m_proc=proc;
		}

		public static void FillHorZeroes(MemS Amp,int NX,int NY)
		{
			for(int i=0;i<NY;i++){
				int j0=-1;
				int a0=0;
				for(int j=0;j<NX;j++){
					int a=Amp[j,i];
					if(a<0) throw new Exception("Error: negative amplitude in FillHorZeroes");
					if(a!=0){
						// Fills only when the previous nonzero column is at most MaxGap back and
						// not adjacent; for example, 10,0,0,40 becomes 10,20,30,40. Leading and
						// trailing zeros stay as they are.
						if(j0>=0 && j0>=j-MaxGap && j0!=j-1){
							double ch=(double)(a-a0)/(double)(j-j0);
							for(int k=j0+1;k<j;k++){
								short v=(short)(a0+ch*(k-j0));
								if(v<0) throw new Exception("Error: negative amplitude generated in FillHorZeroes");
								Amp[k,i]=v;
							}
						}
						j0=j;
						a0=a;
					}
				}
			}
		}
	}
}
