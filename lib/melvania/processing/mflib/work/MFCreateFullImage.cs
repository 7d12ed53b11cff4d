/*
 * Builds a full-sphere raster by projecting each ready point and storing its amplitude and rounded
 * distance in the nearest cell. A later point overwrites an earlier one in the same cell.
 */
using System;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.processing.mflib.common;
using melvania.CorrLib;
using melvania.lib.Interfaces;

namespace melvania.processing.mflib.work
{
	public class MFCreateFullImage : MFCollectResolvedPoints
	{
		RSPadM rsp;
		GridRect gr;
		int NX,NY;
		RayInfoEx conf;
		IAmpCorrector m_iac;
		MemS m_A;
		MemI m_Z;
		BitMask m_fill;

		public MFCreateFullImage(double _btm,double _res,RayInfoEx _conf,bool UseAdjusted)
		{
			double res=_res;
			NX=MyMath.IRound(2*Math.PI/res);
			// The step is adjusted so that NX cells cover exactly 2π: a requested 0.01 gives NX
			// 628 and a step of 2π/628. Rows end at π/2 and extend NY steps below it.
			res=2*Math.PI/NX;
			NY=MyMath.IRound((Math.PI-_btm)/res);
			double y0=Math.PI/2-res*NY;
			gr=new GridRect(-Math.PI,res,NX,y0,res,NY);
			rsp=new RSPadM(gr);
			rsp.AddBedS("A");
			rsp.AddBedI("Z");
			conf=_conf;
			m_A=(MemS)rsp.GetBedArray("A");
			m_Z=(MemI)rsp.GetBedArray("Z");
			m_fill=new BitMask(NX,NY);
			if(UseAdjusted)
				m_iac=conf.GetAmpCorrector();
		}

		public override void Process(MFResolvedPtsLine pts)
		{
			if(IsComplete) return;

			VD3 v=new VD3();
			VD3 gv;
			MFResolvedPoint[] p=pts.Points;
			for(int i=0;i<pts.LPts;i++){
				int fl=p[i].Flag;

				if((fl&MFResolvedPoint.Ready)==0)
					continue;

				v=conf.Deflector.GetPointByFS(p[i].AX,p[i].AY,p[i].Dist);
				((IProjPoint)conf.Deflector).ToProj(ref v,out gv);
				double gx=((Grid)gr.XGrid).DInd(gv.X);
				double gy=((Grid)gr.YGrid).DInd(gv.Y);
				int ix=MyMath.Round(gx);
				int iy=MyMath.Round(gy);
				// Columns wrap around the seam, while rows outside the grid are dropped.
				ix=(ix+NX)%NX;
				if(iy<0 || iy>=NY) continue;
				int a=p[i].Amp;
				int d=MyMath.Round(gv.Z);
				// When enabled, the amplitude is corrected by distance before its upper 16 bits
				// are stored.
				if(m_iac!=null)
					a=m_iac.GetAdjustedAmplitude(d,a);
				m_A[ix,iy]=(short)(a>>16);
				m_Z[ix,iy]=d;
				m_fill.SetBit(ix,iy);
			}
		}

		public override void DoClose()
		{
		}

		public RSPadM GetResult()
		{
			return rsp;
		}

		public override void Abort()
		{
		}

	}
}
