/*
 * Finds ridge and valley lines in the height grid stored as bed "A" of an RSPadM, returning them
 * as masks and, when asked, as exported point runs. Find runs the steps in order: FillLapl builds
 * a smoothed Laplacian, GetSmooth marks large flat patches, ExpandZ extrapolates heights out from
 * those patches, and a Skeleton thins the strongly positive and strongly negative Laplacian into
 * chains. Lapl, exz, NX and NY are set inside Find and read by the later helpers. Cells are
 * addressed as x*NY + y, and a zero height means no data.
 */
using System;
using System.IO;
using System.Collections;
using melvania.sc;
using melvania.lib.RSParm;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.SdkEx.Processing
{
	public class FindRidgesA
    {
		ScanRect   ipp;
		FGetPoint  fpp;
        RSPadM     rsp;
		MemS       Z;

		/// <summary>
		/// Mean of the x and y second differences, then smoothed; zero where a cell has no usable
		/// neighbour pair.
		/// </summary>
		MemF Lapl; // laplace
		MemF Grad; // gradient
		/// <summary>
		/// Z inside the flat mask, extrapolated by local plane fits beyond it; ReadChains takes
		/// point heights from here rather than from Z.
		/// </summary>
		MemF exz;

		int NX;
		int NY;

 
		public FindRidgesA(RSPadM _rsp, ScanRect _ipp, FGetPoint _fpp)
		{
            rsp = _rsp;
            ipp = _ipp;
			fpp = _fpp;
			Z = (MemS)rsp.GetBedArray("A");
		} // FindRidges

		/// <summary>
		/// Sets one bit per cell index in any chain; a repeated index sets the same bit again. The
		/// parameters shadow the fields of the same name.
		/// </summary>
		BitMask makeBitMask(int[][] ch, int NX, int NY)
		{
			BitMask res = new BitMask(NX,NY);

			foreach(int[] c in ch)
				foreach(int j in c)
					res.SetBit(j);

			return res;
		}
    
        /// <summary>
        /// Returns a new RSPadM built from the constructor's pad, holding the beds "Lapl", "ExZ",
        /// "smt", "SPos" and "SNeg"; point runs go to pts only when it is non-null.
        /// </summary>
        public RSPadM Find(IParams par, melvania.DxExport.NewSegment pts )
		{
			if( Z == null ) return null;

			NX = Z.NX;
			NY = Z.NY;
		    FillLapl(par.GetDouble("FR_Smooth",1.0));

			RSPadM rs = new RSPadM(rsp);
		    BitMask Ex = rs.GetBedBitMask("ExportMask"); 

			rs.AddBedA("Lapl",Lapl);

            double dlim = par.GetDouble("FR_LaplLimit", 100.0);
            int Lmin    = par.GetInt("FR_MinTail"    , 20);
            int smin    = par.GetInt("FR_MinSegment" , 20);
            
            BitMask sm = GetSmooth(dlim, 10);
		    exz = ExpandZ(sm);
			rs.AddBedA("ExZ",exz);
			rs.AddBedB("smt",sm);

			MemF tem = new MemF(NX,NY);

			// Only values above dlim are kept; with dlim 100, a value of 150 stays 150 and 80
			// becomes 0.
			for(int i = 0; i < NX*NY; ++i)
			  tem[i]  = (Lapl[i] > dlim ? Lapl[i] : 0.0f); 

			Skeleton sk = new Skeleton(null);
			sk.SetField(tem);
 			int[][] chainsP = sk.BuildChains(Lmin,smin);
			BitMask sp = makeBitMask(chainsP,NX,NY);
			rs.AddBedB("SPos",sp);

			for(int i = 0; i < NX*NY; ++i)
			    tem[i]  = (Lapl[i] < -dlim ? -Lapl[i] : 0.0f); 

			sk = new Skeleton(null);
			sk.SetField(tem);
			int[][] chainsN = sk.BuildChains(Lmin,smin);
			sp = makeBitMask(chainsN,NX,NY);
			rs.AddBedB("SNeg",sp);

			if( pts != null )
			{
				// Negative-Laplacian chains are always exported; positive ones only when
				// FR_UseInternal is set.
				ReadChains(chainsN,par,pts,Ex);
				if( par.GetBool("FR_UseInternal",false) )
				  ReadChains(chainsP,par,pts,Ex);

			} // if need export

 			return rs;
		} // Find()

		/// <summary>
		/// Cuts each chain into runs of accepted points and passes every run of two or more points
		/// to pts. A point is skipped if it is in the export mask, has no height in Z, or has |exz|
		/// zero or outside [FR_LMin, FR_LMax]; skipped points do not break a run. A step from the
		/// last accepted point longer than mindist closes the run and discards the far point, and a
		/// one-point run is discarded.
		/// </summary>
		void ReadChains(int[][] ch1, IParams par, melvania.DxExport.NewSegment pts , BitMask _ex)
		{
            double lmin = par.GetInt("FR_LMin", 0);
            double lmax = par.GetInt("FR_LMax", 20000000);
			ArrayList src = new ArrayList();
			VD3 p0 = new VD3(0,0,0);
			double mindist = 10000000000;
 
		    for(int i = 0; i < ch1.Length; ++i)
			{
				int[] ci = ch1[i];

                foreach(int j in ci)
                {
                    int x = j / NY;
                    int y = j % NY;

					if( _ex != null && _ex[x,y] ) continue;

					if( Z[x,y] == 0 ) continue;

					double l10 = Math.Abs(exz[x,y]);
                    if( l10 == 0 ) continue;
                    if( l10 < lmin ) continue;
                    if( l10 > lmax ) continue;

					VD3 _p = fpp(x,y,exz[x,y]);

					if( src.Count == 0 ) p0 = _p;
					else
					{
						double _dist = p0.Dist2(_p);
						if( _dist > mindist )
						{
							if( src.Count == 1 )
							  src.Clear();
							else
							{
								pts(src);
								src.Clear();
							} // if export
							continue;
						} // if jump
						p0 = _p;
					} // not first
					src.Add(_p);
				} // for j

				if( src.Count > 1 )
				  pts(src);
				src.Clear();

			} // for i chains
      
        } // ReadChains


		/// <summary>
		/// In-place separable Gaussian blur, first along x for each y, then along y, with
		/// half-width r = (int)(3s)+1, so s = 1 gives r = 4. Zero cells stay zero and are left out
		/// of every sum, and each result is divided by the weights actually used, so no-data cells
		/// neither receive nor spread values.
		/// </summary>
		void Smooth(MemF R, double s)
		{			
			int r = (int)(s*3)+1;
        
			double[] Wx = new double[2*r+1];
			double[] row = new double[Math.Max(NX, NY)];

			for(int i = -r; i <= r; ++i)
			{
				double a = (double)i/s;
				Wx[i+r] = Math.Exp(-a*a/2.0);
			} // Wx



			for(int j = 0; j < NY; ++j)
			{
				for(int i = 0; i < NX; ++i)
				{
					if( R[j + i*NY] == 0 ) { row[i] = 0; continue; }

					double s1 = 0;
					double s2 = 0;

					for(int k = -r; k < r; ++k)
					{
						int m = i + k;
						if( m < 0 || m >= NX ) continue;

						double v = R[j + m * NY];
						if( v == 0 ) continue;

						s1 += Wx[k+r]*v;
						s2 += Wx[k+r];
					} // for k; Wx

					row[i] = s1/s2;
				} // for i

				for(int i = 0; i < NX; ++i)
				  R[j + i * NY] = (float)row[i];
			} // for j; write row

			

			for(int i = 0; i < NX; ++i)
			{
				for(int j = 0; j < NY; ++j)
				{
					if( R[i*NY + j] == 0 ) { row[j] = 0; continue; }

					double s1 = 0;
					double s2 = 0;

					for(int k = -r; k < r; ++k)
					{
						int l = j + k;
						if( l < 0 || l >= NY ) continue;

						double v = R[i*NY + l];
						if( v == 0 ) continue;

						s1 += Wx[k+r]*v;
						s2 += Wx[k+r];
					} // for k; Wx

					row[j] = s1/s2;
				} // for j

				for(int j = 0; j < NY; ++j)
				  R[i*NY + j] = (float)row[j];
			} // for i; write row

		} // Smooth

		/// <summary>
		/// For each nonzero cell, an axis counts only when both its neighbours on it are nonzero;
		/// Lapl is the mean second difference and Grad is sqrt(mean squared central difference)/2.
		/// Heights 10, 12, 16 along x alone give Lapl = 2 and Grad = sqrt(36)/2 = 3. Cells with no
		/// counted axis get 0, which Smooth treats as no data.
		/// </summary>
		void FillLapl(double rs)
		{
			Lapl = new MemF(NX,NY);
		    Grad = new MemF(NX,NY);

			for(int i = 0; i < NX; ++i)
				for(int j = 0; j < NY; ++j)
				{
					double zij = Z[i,j];
					if( zij == 0 ) continue;
					int num = 0;
					double lap = 0;
					double gs = 0;

					if(0 < i && i < NX-1)
					{
						int zn = Z[i-1,j];
						int zp = Z[i+1,j];
						if( zp != 0 && zn != 0 )
						{
						  lap  += zp + zn -2*zij;
						  gs   += MyMath.sqr((double)(zp-zn));
						  num  += 1;
						} // if can
					} // if internal i


					if(0 < j && j < NY-1)
					{
						int zn = Z[i,j-1];
						int zp = Z[i,j+1];
						if( zp != 0 && zn != 0 )
						{
						  lap  += zp + zn -2*zij;
						  gs   += MyMath.sqr((double)(zp-zn));
						  num  += 1;
						} // if can
					} // if internal j

					if( num == 0 ) { Lapl[i,j] = 0.0f; Grad[i,j] = 0.0f; }
					else
					{
						Lapl[i,j] = (float)(lap/num);
						Grad[i,j] = (float)(Math.Sqrt(gs/num)/2.0);
					} // if have values
				} // for i for j 

			Smooth(Lapl,rs);
			Smooth(Grad,rs);
		} // FillLapl

		/// <summary>
		/// Returns cells with |Lapl| &lt; dlim, minus each 4-connected patch of fewer than SMin
		/// such cells. nt starts as the complement and doubles as the visited set, so each cell is
		/// queued once and mi cannot overflow.
		/// </summary>
		BitMask GetSmooth(double dlim, int SMin)
		{
			BitMask sm = new BitMask(NX,NY);
			BitMask nt = new BitMask(NX,NY);

			for(int i = 0; i < NX*NY; ++i)
			{
				sm[i] = Math.Abs(Lapl[i]) < dlim;
				nt[i]  = !sm[i];
			} // regions of small laplacian

			MemI mi = new MemI(NX*NY);

			for(int i = 0; i < NX*NY; ++i)
			{
				if( nt[i] ) continue;
				nt[i] = true;
				mi[0] = i;
				int pos = 0;
				int num = 1;
				while(pos < num)
				{
					int v = mi[pos++];
					int x = v / NY;
					int y = v % NY;

					// put neib
					if( x > 0 && !nt[v-NY] )
					{
						nt[v-NY] = true;
						mi[num++] = v-NY;
					} // if put x-1;

					if( x < NX-1 && !nt[v+NY] )
					{
						nt[v+NY] = true;
						mi[num++] = v+NY;
					} // if put x+1;

					if( y > 0 && !nt[v-1] )
					{
						nt[v-1] = true;
						mi[num++] = v-1;
					} // if put y-1;

					if( y < NY-1 && !nt[v+1] )
					{
						nt[v+1] = true;
						mi[num++] = v+1;
					} // if put y+1;

				} // while added unvisited points

				if( num < SMin ) // small patch; remove
				{
					pos = 0;
					while(pos < num)
					  sm[mi[pos++]] = false;
				} // if small patch; reset to false

			} // for i main
			
			return sm;
		}

		/// <summary>
		/// Marks the smaller-magnitude cell of each x or y neighbour pair whose Laplacian changes
		/// sign, then keeps a mark only if cells strictly within rad reach both above dlim and
		/// below -dlim.
		/// </summary>
		BitMask FindZeros(double dlim, double rad)
		{
			BitMask sk = new BitMask(NX,NY);
			double im,ip;
			bool um,up;

			// first direction
			for(int i = 1; i < NX; ++i)
			  for(int j = 0; j < NY; ++j)
			  {
			  	 im = Lapl[i-1,j];
				 ip = Lapl[i,j];
				 um = (im < 0);
				 up = (ip < 0);
				 
				 if( um != up )
				 {
					// zero laplacian
					if( Math.Abs(im) < Math.Abs(ip) )
					  sk.SetBit(i-1,j);
					else
					  sk.SetBit(i,j);
				 } // if zero
			  } // for i,j

			// second direction
			for(int i = 0; i < NX; ++i)
			  for(int j = 1; j < NY; ++j)
			  {
			  	 im = Lapl[i,j-1];
				 ip = Lapl[i,j];
				 um = (im < 0);
				 up = (ip < 0);
				 if( um != up )
				 {
					if( Math.Abs(im) < Math.Abs(ip) )
					  sk.SetBit(i,j-1);
					else
					  sk.SetBit(i,j);
				 } // if zero
			  } // for i,j

			int r = (int)rad;
			double rr = rad*rad;
			for(int i = 0; i < NX; ++i)
			for(int j = 0; j < NY; ++j)
			  if( sk[i,j] )
			  {
			  	bool plus  = false;
				bool minus = false;

			  	for(int j1 = i-r; j1 <= i+r && !(plus && minus); ++j1)
				  if(0 <= j1 && j1 < NX )
				  {
				  	for(int j2 = j-r; j2 <= j+r && !(plus && minus); ++j2)
					  if(0 <= j2 && j2 < NY )
					  {
					  	if( MyMath.sqr((double)(j-j2))+MyMath.sqr((double)(i-j1)) >= rr ) continue;

						if( Lapl[j1,j2] > dlim ) plus = true;
						if( Lapl[j1,j2] <-dlim ) minus = true;
					  } // for j2
				  } // for j1
				if( !(plus && minus) )
				  sk.ClearBit(i,j);
			  } // for i,j sk

			return sk;
		} // FindZeros

		/// <summary>
		/// True for a cell outside mg that has a 4-neighbour inside mg.
		/// </summary>
		bool IsAtBound(int i, BitMask mg)
		{
		   int x = i/NY;
		   int y = i%NY;
		   if( mg[i] ) return false;
		   if( x > 0    && mg[i - NY] ) return true;
		   if( y > 0    && mg[i - 1]  ) return true;
		   if( x < NX-1 && mg[i + NY] ) return true;
		   if( y < NY-1 && mg[i + 1 ] ) return true;
		   return false;
		} // IsAtBound

		/// <summary>
		/// Boundary cells are fitted first from any filled neighbour; a breadth-first spread then
		/// visits outside cells whose Lapl sign matches the cell they are reached from. A cell
		/// whose fit fails is not queued but can be retried from another neighbour; unreached cells
		/// stay 0.
		/// </summary>
		MemF ExpandZ(BitMask mg)
		{
			MemF res = new MemF(NX,NY);
			BitMask ms = new BitMask(NX,NY);

			for(int i = 0; i < NX*NY; ++i)
			  if( mg[i] )
			    res[i] = Z[i];
				else
				  res[i] = 0.0f;

			MemI mi = new MemI(NX*NY);
			int num = 0;
			int pos = 0;

			for(int i = 0; i < NX*NY; ++i)
			{
				if( !IsAtBound(i,mg) ) continue;
				bool ok = FillZ(res,i,0);
				if( !ok ) continue;
				mi[num++] = i;
				ms.SetBit(i);
			} // for i

			while(pos < num)
			{
				int n0 = mi[pos++];
				int s = Math.Sign(Lapl[n0]);
				int x = n0/NY;
				int y = n0%NY;
				
				if( x > 0 && !mg[n0-NY] && !ms[n0-NY] && s == Math.Sign(Lapl[n0-NY]) )
				  if( FillZ(res,n0-NY,s) )
				  {
				  	 mi[num++] = n0-NY;
					 ms.SetBit(n0-NY);
				  } // if fitted

				if( x < NX-1 && !mg[n0+NY] && !ms[n0+NY] && s == Math.Sign(Lapl[n0+NY]) )
				  if( FillZ(res,n0+NY,s) )
				  {
				  	 mi[num++] = n0+NY;
					 ms.SetBit(n0+NY);
				  } // if fitted

				if( y > 0 && !mg[n0-1] && !ms[n0-1] && s == Math.Sign(Lapl[n0-1]) )
				  if( FillZ(res,n0-1,s) )
				  {
				  	 mi[num++] = n0-1;
					 ms.SetBit(n0-1);
				  } // if fitted

				if( y < NY-1 && !mg[n0+1] && !ms[n0+1] && s == Math.Sign(Lapl[n0+1]) )
				  if( FillZ(res,n0+1,s) )
				  {
				  	 mi[num++] = n0+1;
					 ms.SetBit(n0+1);
				  } // if fitted
			} // while

			return res;
		} // ExpandZ


		/// <summary>
		/// Least-squares fit of z = a + b*x1 + c*y1 over the 5x5 window without its corners,
		/// writing a, the value at the centre, by Cramer's rule; if the used cells lie on z = 5 +
		/// x1, the result is 5. Cells with res 0 are skipped, and with sgn nonzero, so are
		/// opposite-sign cells. A zero det, such as fewer than three cells or all on one line,
		/// leaves res[i] unchanged and returns false.
		/// </summary>
		bool FillZ(MemF res,int i, int sgn)
		{
            int x  = i/NY;
            int y  = i%NY;

		    double s,sx,sxx,sy,syy,sxy,sz,sxz,syz;
		    s = sx = sxx = sy = syy = sxy = sz = sxz = syz = 0;

		    for( int x1 = -2; x1 <= 2; ++x1)
				if( 0 <= x+x1 && x+x1 < NX )
				{
					for( int y1 = -2; y1 <= 2; ++y1)
					  if( 0 <= y+y1 && y+y1 < NY && Math.Abs(x1)+Math.Abs(y1) < 4 )
					  {
					  	int j = i + x1*NY+y1;

						if( res[j] == 0 ) continue;
						if( sgn >  0 && Lapl[j] < 0 ) continue;
						if( sgn <  0 && Lapl[j] > 0 ) continue;

						sxx += x1*x1;
						sxy += x1*y1;
						sxz += x1*res[j];
						syy += y1*y1;
						syz += y1*res[j];
						sx  += x1;
						sy  += y1;
						sz  += res[j];
						s   += 1;
			 		  } // for y1
				} // for x1


		    double det = (sxx*syy-sxy*sxy)*s + 2*sxy*sx*sy - sx*sx*syy - sy*sy*sxx;

		    if( det == 0 ) return false;

			res[i] = (float)(((sxx*syy - sxy*sxy)*sz+(sxy*sx 
					 - sxx*sy)*syz+(sxy*sy-syy*sx)*sxz)/det);

			return true;
		} // FillZ

		/// <summary>
		/// Clears each vk bit that has any vz bit strictly within rad.
		/// </summary>
		void ClearVic(BitMask vk, BitMask vz, double rad)
		{
            int ri = (int)rad;
            double r2 = rad*rad;

			for(int i = 0; i < NX; ++i)
			for(int j = 0; j < NY; ++j)
			  if( vk[i,j] )
			  {
			  	   for(int i1 = i-ri; i1 <= i+ri; ++i1)
				    if( 0 <= i1 && i1 < NX )
				    {
				  	 for(int j1 = j-ri; j1 <= j+ri; ++j1)
					  if( 0 <= j1 && j1 < NY && !(MyMath.sqr((double)(i-i1))+MyMath.sqr((double)(j-j1)) >= r2) )
					  {
						if( vz[i1,j1] )
					       vk.ClearBit(i,j);
					  } // for j1
			        } // for i1
			  } // for i,j sk
		} // ClearVic

		/// <summary>
		/// Joins a copy of the "Exclude" pad's "AEdges" with "APlanes", splits the union into areas
		/// and logs their count; the pad's own mask is unchanged, and null is returned on every
		/// path.
		/// </summary>
		public RSPadM CheckPlanes(IParams par)
		{
			TextWriter tw = melvania.lib.Gen.LogWin.Default.Log;

            RSPadM rs = null;
			if( !par.Has("Exclude") ) return null;

			rs = (RSPadM)par.Get("Exclude");

			BitMask plm = rs.GetBedBitMask("APlanes");
			if( plm == null ) return null;

			BitMask exm = rs.GetBedBitMask("AEdges");
			if( exm == null ) return null;
			exm    = new BitMask(exm);
			exm.AllOr(plm);

			BitMask[] ssm = exm.SplitArea();
			tw.WriteLine("{0} areas found",ssm.Length);

			foreach(BitMask sm in ssm)
			{
				BitMask rm = new BitMask(sm);
				rm.AllAnd(plm);
			} // for each area
			
			return null;
		} // CheckPlanes

		
    }
}
