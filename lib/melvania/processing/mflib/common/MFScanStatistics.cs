/*
 * Data records shared by the scan readers: a section header with its pan range, flat integer point
 * buffers with a fixed number of ints per point, resolved point records with flag bits, and
 * statistics holders. MFPtsLine and MFResolvedPtsLine keep their arrays across Realloc calls when
 * the size allows, so one buffer can be reused for many sections.
 */
using System;
using norlania;
using System.Collections.Generic;

namespace melvania.processing.mflib.common {
	public class C3DSectHeader {
		public int NFreq;
		public int NEnc;
		public int PanStart;
		public int PanEnd;
	  /// <summary>
		/// Update PanAngles with current pan angle (pending) taking into account possible SYN pulse angle alteration
		/// </summary>
		/// <param name="_pend">pending pan angle</param>
		public int UpdatePanAngles(int _pend)
		{
		  // If the pending angle is above PanStart nothing changes; otherwise both ends move by
		  // the same offset, so the width of the span is kept.
		  if (PanStart < _pend)
        return PanEnd;
      
       // The mask keeps only bits from 2^28 up, so the offset is the difference rounded down to a
       // multiple of 0x10000000: a difference of 0x10000005 gives 0x10000000, and -5 gives
       // -0x10000000.
       int dpan = (_pend - PanEnd) & ~0x0FFFFFFF;      // align SYN pulse
       
       PanStart += dpan;
       return PanEnd += dpan;
		}

	}
	public class MFPtsLine {
		public int[]	Points;
		public int		NPts;
		public int		LPt;
		public int		X0;
		public double	DX;
		public MFPtsLineType Type;
		
		public MFPtsLine (int npts, int lpt, int x0, double dx, MFPtsLineType type) {
			LPt=lpt;		NPts=npts;	Type=type;	X0=x0;	DX=dx;
			Points=new int[NPts*LPt];
		}

		public void Realloc (int npts, int lpt, int x0, double dx, MFPtsLineType type) {
			int nl=npts*lpt;
			// The array grows only when the new size is larger, so Points can be longer than
			// NPts*LPt and its tail may hold old values.
			if (nl>Points.Length)
				Points=new int [npts*lpt];
			LPt=lpt;		NPts=npts;	Type=type;	X0=x0;	DX=dx;
		}
		
		public void CopyFrom(MFPtsLine dat) {
			Realloc (dat.NPts, dat.LPt, dat.X0, dat.DX, dat.Type);
			// Only NPts*LPt ints are copied; any longer tail of the destination array is left as
			// it was.
			Buffer.BlockCopy (dat.Points, 0, Points, 0, NPts*LPt*sizeof(int));
		}
		
		/// <summary>
		/// The main constructor allocates an array of the right size, so the Realloc inside
		/// CopyFrom keeps that array and only the values are copied.
		/// </summary>
		public MFPtsLine (MFPtsLine dat) : 
			this(dat.NPts, dat.LPt, dat.X0, dat.DX, dat.Type){
			CopyFrom(dat);
		}
	
		
		
	}
	
	public struct MFResolvedPoint {
		public int Flag;
		// Flag bits, as PTFlags numbers them
		public const int Ready = (int)PTFlags.PT_Set, FilteredP = (int)PTFlags.PT_ExportMask, UserMask = (int)PTFlags.PT_UserMask,
			AMinFilter = (int)PTFlags.PT_AMin, AMaxFilter = (int)PTFlags.PT_AMax, DMinFilter = (int)PTFlags.PT_DMin, DMaxFilter = (int)PTFlags.PT_DMax,
			CrackFlag = (int)PTFlags.PT_Crack, SmallArea = (int)PTFlags.PT_MinArea, CorrData = (int)PTFlags.PT_Contr, CorrAmp = (int)PTFlags.PT_ContrAmp;
		public int AX, AY, Amp, Dist;
		
		public void Clear() {
			 Flag=AX=AY=Amp=Dist=0;
		}
		
		public void Set(int flag, int ax, int ay, int amp, int dist) {
			Flag=flag;
			AX=ax; AY=ay; Amp=amp; Dist=dist;
		}
		
		public bool PointSet() {
			// A point counts as set when mask 2 is on and mask 32 is off; PointGood also requires
			// mask 4096 to be off.
			return ((Flag & 2)!=0) &&
						 ((Flag & 32)==0);
		}
		
		public bool PointGood() {
			return PointSet() &&
						 ((Flag & 4096)==0);
		}
	}
	
	public class MFResolvedPtsLine {
		public MFResolvedPoint[] Points;
		public int LPts;
		public int X0;
		public double DX;
		
		public MFResolvedPtsLine(int len, int x0, double dx) {
			Points=new MFResolvedPoint[len];
			LPts=len;	X0=x0;	DX=dx;
		}
		
		public void Realloc (int lpts, int x0, double dx)
		{
			// The array is replaced whenever the length differs, larger or smaller; at an equal
			// length the old points stay and are not cleared.
			if(lpts!=LPts)
			{
				LPts=lpts;
				Points=new MFResolvedPoint[lpts];
			}
			X0=x0;	DX=dx;
		}
	}
	
	public class ReflMarkerStat {
		public double AmpAvg;
		public double PhAvg;
		public double AmpStd;
		public double PhStd;
		public List<double> Amp;
		public List<double> Ph;
	}
	
	public class MFScanStatistics {
		public int NFreq;
		public int NPoints;
		public XTStat[] XTalk;
		public ReflMarkerStat[] RMarker;
	}

}
