/*
 * Rasterizes resolved scan lines into the amplitude bed, and optionally a distance bed, of a
 * spherical RSPadM grid. Each ready point is projected through the deflector, converted to grid
 * units and joined to the previous point of the same line. Where that pair crosses a grid row, the
 * crossing is interpolated and then joined horizontally to the crossing the previous line left in
 * that row. The cells between the two crossings are filled. Crossings persist in lastline between
 * calls, so the result depends on the order lines arrive in.
 */
using System;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.processing.mflib.common;
using melvania.CorrLib;
using melvania.lib.Gen;

namespace melvania.processing.mflib.work
{
	public class MFCatchSphPic : MFProcessResolvedPoints
	{
		RSPadM res;
		IResultContainer m_ressv;
		MemS Amp;
		MemI Dist;
		LPt[] lastline;
		SphericalRayDeflector defl;
		int npts;
		bool IsBack;
		int m_mirrmask,NX,NY;

		public MFCatchSphPic(RSPadM _res,int _mirrmask,bool _IsBack,
			SphericalRayDeflector _defl,IResultContainer _rsv,bool _savedist)
		{
			NX=_res.Grid.NX; NY=_res.Grid.NY;
			res=_res;
			m_ressv=_rsv;
			IsBack=_IsBack;
			m_mirrmask=_mirrmask;
			defl=_defl;
			lastline=new LPt[NY];
			// -2 marks a row with no crossing from an earlier line yet.
			for(int i=0;i<NY;i++)
				lastline[i].idx=-2;
			if(!res.HasBed("A"))
				res.AddBedS("A");
			if(!res.HasBed("D") && _savedist) res.AddBedI("D");
			Amp=(MemS)res.GetBedArray("A");
			Dist=(MemI)res.GetBedArray("D");
		}

        public override void Process(MFResolvedPtsLine pts)
		{
			int last=-2;
			double lastdx=0,lastdz=0,lastdai=0;
			double lastdy=0;

			for(int i=0;i<pts.LPts;i++){
				int fl=pts.Points[i].Flag;

				if((fl&MFResolvedPoint.Ready)==0){
					last=-2;
					continue;
				}

				int ax=norlania.lib.math.Const.ExpandAngleSign(pts.Points[i].AX);
				int ay=pts.Points[i].AY;
				int dd=pts.Points[i].Dist;

				// Bit 1 of the mirror mask keeps points with non-negative ax, and bit 2 keeps
				// those with negative ax.
				if((((ax>=0) ? 1 : 2)&m_mirrmask)==0) continue;

				VD3 v=defl.GetPointByFS(ax,ay,dd);
				VD3 gv;
				defl.ToProj(ref v,out gv);

				double x=gv.X-res.Grid.X0;
				if(IsBack)
					x+=Math.PI;
				x=MyMath.Fraction(x,2*Math.PI);
				double y=gv.Y+Math.PI/2-res.Grid.Y0;

				double dx=x/res.Grid.DX;
				double dy=y/res.Grid.DY;

				double dz=gv.Z;
				double ampa=pts.Points[i].Amp;

				// A point outside the grid breaks the chain, so no span is drawn across it.
				if(dy>NY || dy<-1 || dx>NX || dx<-1) {
					last=-2;
					continue;
				} else {
					npts++;
				}

				int di=(int)Math.Floor(dy);

				if(last!=-2 && MyMath.IAbs(di-last)<4){

					for(int be=Math.Min(Math.Max(last,di),NY-1),si=Math.Min(last,di)+1; si<=be; si++){
						// Worked case: lastdy 10.7 and dy 12.3 cross rows 11 and 12. For row 11,
						// ux is (11-12.3)/(10.7-12.3) = 0.8125, which puts the crossing closer to
						// the previous point.
						double ux=(si-dy)/(lastdy-dy);
						double add=dz+ux*(lastdz-dz);
						double aa=ampa+ux*(lastdai-ampa);
						double adx=dx+ux*(lastdx-dx);

						int idx=(int)Math.Floor(adx);
						if(idx < -1 || idx>=NX) continue;

						int lkidx=lastline[si].idx;
						// Cells are filled only when the earlier crossing in this row is within 8
						// columns, so large jumps leave gaps.
						if(lkidx!=-2 && MyMath.IAbs(lkidx-idx)<8){
							for(int ye=Math.Max(lkidx,idx),yi=Math.Min(lkidx,idx)+1;yi<=ye;yi++){
								double ly=(yi-adx)/(lastline[si].adx-adx);
								double a=aa+ly*(lastline[si].Amp-aa);
								double d=add+ly*(lastline[si].Dist-add);
								((MemS)Amp)[yi,si]=(short)MyMath.Round(a/65536);
								if(Dist!=null)
									((MemI)Dist)[yi,si]=MyMath.IRound(d);
							}
						}
						lastline[si].idx=idx;
						lastline[si].adx=adx;
						lastline[si].Amp=aa;
						lastline[si].Dist=add;
					}
				}
				lastdx=dx; lastdy=dy; lastdz=dz; lastdai=ampa;
				last=di;
			}
		}

		public override void Abort()
		{
			// Abort runs the normal close path, so the container still receives the grid, and
			// GetResult returns null afterwards.
			DoClose();
			res=null;
		}

		public override void DoClose()
		{
			LogWin.Default.LogMaint.WriteLine("SphPicture: npts={0}, IsBack={1}"
				,npts,IsBack);
			Amp=null;
			Dist=null;
			lastline=null;
			if(m_ressv!=null)
				m_ressv.EndProcess(res);
		}

		public norlania.lib.math.geom.RSPadM GetResult()
		{
			return res;
		}

	}
}
