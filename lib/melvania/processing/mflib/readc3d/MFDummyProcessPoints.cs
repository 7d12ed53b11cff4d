/*
 * A point processor that writes no output and reports every point as unwanted. On one chosen pass
 * it feeds a row built from each found point into a SQMatr accumulator, and GetBackXTalk later
 * returns the accumulated solution as a phase point. Sections are filtered by their pan start
 * against AMax.
 */
using melvania.processing.mflib.common;
using norlania.lib.math;
using melvania.CorrLib;

namespace melvania.processing.mflib.readc3d
{
	public class MFDummyProcessPoints: MFProcessPoint
	{
		private int AMax=int.MaxValue;
		private int reqpass=-1,reqfreq;
		private SQMatr M=new SQMatr(3);
		private double[] ml=new double[4];
		private bool thispass=false;
		private int[] retAngle=new int[]{0,int.MinValue,int.MaxValue,0};

		public MFDummyProcessPoints()
		{
		}

		public MFDummyProcessPoints(int amax)
		{
			AMax=amax;
		}

		public MFDummyProcessPoints(int amax,int rpass,int rfreq)
		{
			AMax=amax;
			reqpass=rpass;
			reqfreq=rfreq;
		}
		#region MFProcessPoint Members

		public override void SetNPass(int np)
		{
			// With the first two constructors reqpass stays -1, so rows are only collected on a
			// pass numbered -1.
			thispass=np==reqpass;
		}

		public override bool WantSect(C3DSectHeader head)
		{
			// The cast to uint turns a negative pan start into a large value, so such a section is
			// rejected even with the default AMax.
			if(((uint)head.PanStart)>AMax) return false;
			return true;
		}

		public override int[] NextAngle(int[] val)
		{
			// The same retAngle array is returned on every call, so a caller holding an earlier
			// result sees it change.
			if(val[1]<AMax){
				retAngle[0]=-1; retAngle[3]=AMax;
			}
			else
				retAngle[0]=2;
			return retAngle;
		}

		public override void Process(MFPtsLineType type, AmpDistPT[] pt, int ax, int ay, bool qjmp, int[] pts, int hfind, out bool wantIt, CorrLib.CorrectorVD[] crx = null)
		{
			if(thispass && hfind>=0){
				double x=pts[hfind]/65536.0;
				double y=pts[hfind+1]/65536.0;
				double dx=pts[hfind+2]/65536.0;
				double dy=pts[hfind+3]/65536.0;
				double l=MyMath.pyth(dx,dy);
				ml[0]=1;
				ml[1]=x;
				ml[2]=y;
				ml[3]=l;
				M.AddLine(ml,1);
			}
			wantIt=false;
		}

		public melvania.CorrLib.PhasePT GetBackXTalk()
		{
			if(!M.GetBest(ml)) return new PhasePT();
			// The solution is divided by its first component. If GetBest fails, an empty PhasePT
			// is returned.
			return new PhasePT(ml[1]/ml[0],ml[2]/ml[0]);
		}

		public override void DoClose()
		{
		}

		public override void Abort()
		{
		}

		#endregion
	}
}
