/*
 * Holds one marker correspondence (base, given and found markers), a relative distance and a
 * STATUS, and can clone that record with renamed markers.
 */
using System;
using System.Windows.Forms;

using melvania.lib.RSParm;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
	public class MarkerCorr
	{
		public enum STATUS
		{
			  STATUS_NOTFOUND = 0
			, STATUS_REJECTED = 1
			, STATUS_LOWDIST = 2
			, STATUS_BADNORMAL = 3
			, STATUS_FARDIST  = 4
			, STATUS_HIDIST   = 5
			, STATUS_ACCEPTED = 6
		}
		public MarkerAA MBase;
		public MarkerAA MGiven;
		public MarkerAA MFound;
		public double dist;
		public STATUS status;
		/// <summary>
		/// dist is the square root of MFound's Dist2 to MGiven divided by MGiven's Dist2 to
		/// VD3.Zero, so it is measured relative to the given point's own offset from VD3.Zero.
		/// </summary>
		public void SetDist() {dist = Math.Sqrt(MFound.Point3D.Dist2(MGiven.Point3D)/MGiven.Point3D.Dist2(VD3.Zero));}

		/// <summary>
		/// Each marker is copied through the MarkerAA copy constructor. MBase always gets the
		/// suffix, while MGiven and MFound get it only when they already have a name.
		/// </summary>
		internal MarkerCorr AddSuff(string suff) {
			MarkerCorr mC  = new MarkerCorr();
			mC.MBase       = new MarkerAA(this.MBase);
			mC.MBase.Name += suff;
			mC.MGiven         = new MarkerAA(this.MGiven);
			if(MGiven.Name != null) 
				mC.MGiven.Name += suff;
			mC.MFound         = new MarkerAA(this.MFound);
			if(MFound.Name != null) 
				mC.MFound.Name += suff;
			mC.dist           = this.dist;
			mC.status         = this.status;
			return mC;
		}
	}
}
