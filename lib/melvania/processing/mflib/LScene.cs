/*
 * Maps grid pixels to 3D scene points and back through an IRayDeflector, using ScanRect for
 * pixel/unit conversion. GetPoint converts a pixel to unit coordinates, takes its level from the
 * "D" bed array and asks the deflector for the point. FindPoint projects a point, back-calculates
 * it with both flag values and converts each result to a pixel.
 */
using System;
using System.Collections.Generic;

using System.Drawing.Imaging;

using melvania.lib.RelPRV;
using melvania.lib.Interfaces;

using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using VD3=norlania.lib.math.geom.VD3;

namespace melvania.processing.mflib
{
	public class LScene
	{
		#region vars
		IRayDeflector m_defl;
		RSPadCS m_rsp;
		ScanRect m_cs;
		int NX,NY;
		#endregion

		public LScene(RSPadCS _rsp,IRayDeflector _defl)
		{
			m_defl=_defl;
			m_rsp=_rsp;
			m_cs=m_rsp.CS;
			NX=_rsp.RSP.NX;
			NY=_rsp.RSP.NY;
		}

		public VD3 GetPoint(int _x,int _y)
		{
			int fx,fy;
			ScanRect.GetUVUnit(m_cs.ScanRectData,_x,_y, out fx,out fy);
			int level=((MemI)m_rsp.RSP.GetBedArray("D"))[_x,_y];
			return m_defl.GetPointByFS(fx, fy, level);
		}


		/// <summary>
		/// find nearest pixel
		/// </summary>
		/// <param name="_pt">3d scene point</param>
		/// <param name="_x">global x</param>
		/// <param name="_y">global y</param>
		public bool FindPoint(ref VD3 _pt,out double _x,out double _y)
		{
			_x=_y=0;
			VD3 txyf;
			((IProjPoint)m_defl).ToProj(ref _pt, out txyf);
			double tx,ty,tf;
			bool ok=m_defl.BackCalc(true, txyf.X,txyf.Y,txyf.Z, out tx,out ty, out tf);
			double tx2, ty2, tf2;
			bool ok2=m_defl.BackCalc(false, txyf.X,txyf.Y,txyf.Z, out tx2,out ty2, out tf2);
			double fx,fy;
			ok&=ScanRect.GetXYFUnit(m_cs.ScanRectData, (int)(tx), (int)(ty), out fx, out fy);
			double fx2, fy2;
			ok2&=ScanRect.GetXYFUnit(m_cs.ScanRectData, (int)(tx2), (int)(ty2), out fx2, out fy2);
			// long path checking
			if (ok)
				if (ok2)
				{
					// When both back-calculations succeed, keep the one lying deeper inside its
					// half of the row: the halves are split by a 16-pixel gap, e.g. NX=1040 gives
					// 0..512 and 528..1040, so fx=100 scores 100; on a tie the second candidate is
					// kept.
					int FLM=(NX-16)/2;
					int FLM2=NX-FLM;
					double long1=Math.Max(Math.Min(fx,FLM-fx), Math.Min(fx-FLM2, NX-fx));
					double long2=Math.Max(Math.Min(fx2,FLM-fx2), Math.Min(fx2-FLM2, NX-fx2));
					if(long1>long2) ok2=false;
					else ok=false;
				}
			// nearest selector
			if(ok)
			{
				_x=fx;
				_y=fy;
				return true;
			}
			if(ok2)
			{
				_x=fx2;
				_y=fy2;
				return true;
			}
			return false;
		}
	}
}
