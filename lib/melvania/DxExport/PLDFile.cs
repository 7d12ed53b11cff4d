/*
 * Reads a binary point file split into areas, where each area is an octree stored as bit streams,
 * one per level of detail, and hands the points out through an enumerator or through PLDArea read
 * methods. The constructor parses the header and the area table into HAreas. Each PLDArea indexes
 * that shared table at its own record and pulls its data words on demand through ReadPart, caching
 * them in SavedBuf. Decoding walks the octree recursively: IntPt carries the current cube, SubCube
 * selects children from an 8-bit mask, and InpStr pulls fixed-width bit fields from the words.
 */
using System;
using System.IO;
using System.Drawing;
using PositionColored = Microsoft.DirectX.Direct3D.CustomVertex.PositionColored;
using melvania.DxExport;
using norlania.lib.math;

namespace melvania.DxExport
{

  /// <summary>
  /// Keeps the file open for its whole life, because every area read seeks the shared reader
  /// through ReadPart; Close must come after the last read.
  /// </summary>
  public class PLDFile : IVertexEnumerator, System.Collections.IEnumerator
  {
		/// <summary>
		/// Codes stored in an area's BBox[0]. DistToArea handles codes 0 and 1 and returns 0 for
		/// any other code.
		/// </summary>
		public const int BBOX_SPHERE=0;
		public const int BBOX_ALIGNEDBOX=1;
		public const int BBOX_COMMONBOX=2;

		FileStream fs;
		BinaryReader br;
		public int NAreas;
		public int MaxLOD;
		public int Scale;
		public double ScaleStep;
		public int OutUnit;
		public int format;
		public int x0,y0,z0;
		/// <summary>
		/// Width in bits of each point's attribute field in the streams, made from two header
		/// words.
		/// </summary>
		public int BitSum;
		public int BitPrio;
		public int LHArea;
		/// <summary>
		/// Flat table holding LHArea ints per area, shared by reference with every PLDArea.
		/// </summary>
		public int[] HAreas;
		public PLDArea[] Areas;

		/// <summary>
		/// When not null, row 3 is an origin subtracted from each point and rows 0 to 2 form the
		/// 3x3 matrix applied after it; null leaves points untouched.
		/// </summary>
		private double[,] m_matr;

		/// <summary>
		/// Copied into each area's m_scale when the area is built, so it has to be set before the
		/// areas are created, as the constructor does.
		/// </summary>
		internal double ScaleFactor=1.0;

		public PLDFile(string fn, double[,] matr, double scale)
		{
			m_matr=matr;

			ScaleFactor=scale; //Remember the default scaling factor!

			fs=new FileStream(fn, FileMode.Open, FileAccess.Read);

			br=new BinaryReader(fs);
			// The low 24 bits hold the file tag and bits 24 to 30 hold the format version.
			int flg=br.ReadInt32();
			const int MASK=0x7F000000; // 1111111 00000000 00000000 00000000
			const int TAG=0x444C50;

			if (((flg & 0xFFFFFF) ^ TAG) !=0) throw (new Exception("Wrong PLD File tag")); // the top bit is ignored, as in format

			format=(flg & MASK) >> 24;
			int type=br.ReadInt32();    // type==0 -> header
			// The header size is stored in bytes; dividing by 4 turns it into an int count.
			int sz=br.ReadInt32()/4;    // total size

			if (type!=0) throw (new Exception("PLD File header is missing"));
			// Formats 3 and up add two words, MaxLOD and ScaleStep, to the header.
			int nh = format>=3 ? 10 : 8;  // size of header part
			if (sz!=nh) throw (new Exception("PLD File header is corrupted"));

			int[] H=new int[sz];

			for (int i=0;i<sz;i++) H[i]=br.ReadInt32();
			OutUnit=H[0]; x0=H[1];y0=H[2];z0=H[3];
			Scale=H[4]; NAreas=H[5];
			BitSum=H[6]+H[7];
			BitPrio=H[7];
			// A 15-bit attribute marks per-point 5-5-5 colour, which ReadPoints3 unpacks.
			m_rgb = (H[6] == 15);

			if (format>=3) 
			{
				MaxLOD=H[8];
				// 16.16 fixed point, so a stored 131072 gives a step of 2.0.
				ScaleStep=H[9]/65536.0; // = it's a fixed number 
			}
			else 
			{
				MaxLOD=Scale;
				ScaleStep=2;
			}

			int PSize = format>=2 ? 13 : 4;
			// Each area record holds PSize box words, MaxLOD+2 byte offsets (levels -1 to MaxLOD)
			// and MaxLOD+1 point counts. For example, format 3 with MaxLOD 4 gives 13+3+8 = 24
			// ints.
			LHArea=PSize + 3 + 2*MaxLOD;

			type=br.ReadInt32();        // type==1 -> areas
			sz=br.ReadInt32();          // total size

			// This size is in bytes, unlike the header size above, so it is compared with 4 bytes
			// per table int.
			if (type!=1 || sz!=4*LHArea*NAreas) throw new Exception("PLD Areas header is missing or corrupted");
			HAreas=new int[LHArea*NAreas];

			for (int i=0;i<LHArea*NAreas;i++) HAreas[i]=br.ReadInt32();
			
			Areas=new PLDArea[NAreas];

			// Areas read HAreas in their constructors, so the table has to be filled first.
			for (int i=0;i<NAreas;i++) Areas[i]=new PLDArea(this,i);

		}

		public PLDFile(string fn, double scale) : this(fn, null, scale)
		{
		}

		public PLDArea GetArea(int n)
		{
			return Areas[n];
		}

		/// <summary>
		/// p0 and p1 are absolute byte offsets. Any trailing bytes that do not fill a whole int are
		/// dropped, and the shared stream position moves.
		/// </summary>
		public int[] ReadPart(int p0, int p1)
		{
			int nr=(p1-p0) / 4;
			int[] H=new int[nr];
			br.BaseStream.Seek(p0,SeekOrigin.Begin);
			for (int i=0;i<nr;i++) H[i]=br.ReadInt32();
			return H;
		}

		public void Close()
		{
			br.Close();fs.Close();
		}

    int m_npt=-1;
		/// <summary>
		/// Sums each area's LOD 0 count once and caches it, with -1 meaning not yet computed.
		/// </summary>
		public int NPoints()
		{
      if (m_npt!=-1) return m_npt;
			int sum=0;
			foreach(PLDArea A in Areas)
				sum+=A.GetNP(0);

      m_npt=sum;
			return sum;
		}

		/// <summary>
		/// Enumerator state: the index of the loaded area, the position inside it, and that area's
		/// decoded points.
		/// </summary>
		int m_narea=-1;
		int m_num=0;
		FPointA[] m_pts=null;

    public int Count
    {
      get {return NPoints();}
    }

    public int Segments
    {
      get {return 1;}
    }

    int m_inseg=0;

    /// <summary>
    /// True at the first point of each loaded area, not only at the first point overall.
    /// </summary>
    public bool IsFirst
    {
      get{return m_num==0;}
    }

		public virtual bool HasA
		{
			get{return true;}
		}

		public virtual bool HasRGB
		{
			get {return m_rgb;}
		}

	  private bool m_rgb;

    public int GetCount(int s)
    {
      // Returns -1 for s above 1; 0 and 1 both give the full count.
      if (s>1) return -1;
      return NPoints();
    }

    public void Free()
    {
    }

    public int Length()
    {
      return NPoints();
    }

    public object Current
    {
      get
      {
        // With a matrix, each read of Current runs Trform on the point before it is returned.
        if (m_matr==null)
          return m_pts[m_num];

        FPointA p=m_pts[m_num];
        Trform(ref p);
        return p;
      }
    }

    /// <summary>
    /// Subtracts the origin and then takes the dot product of each of rows 0 to 2 with the result.
    /// With the identity matrix and origin (10,0,0), the point (15,2,3) becomes (5,2,3).
    /// </summary>
    void Trform(ref FPointA pt)
    {
      double x=pt.X;
      double y=pt.Y;
      double z=pt.Z;

      x-=m_matr[3,0];
      y-=m_matr[3,1];
      z-=m_matr[3,2];
      double _x=x*m_matr[0,0] + y*m_matr[0,1] + z*m_matr[0,2];
      double _y=x*m_matr[1,0] + y*m_matr[1,1] + z*m_matr[1,2];
      double _z=x*m_matr[2,0] + y*m_matr[2,1] + z*m_matr[2,2];

      pt.X=(float)_x;
      pt.Y=(float)_y;
      pt.Z=(float)_z;

    }

    public void Reset()
    {
      // m_inseg of 0 makes the next MoveNext load the first area with points.
      m_num=-1;m_narea=-1;m_pts=null;m_inseg=0;
    }

    /// <summary>
    /// When the current area runs out, skips areas whose LOD 0 count is zero and decodes the next
    /// one in full into a new array. Returns false once every area has been used.
    /// </summary>
    public bool MoveNext()
    {
      m_num++;
      if (m_num>=m_inseg)
      {
        do
        {
          m_narea++;
          if (m_narea>=Areas.Length) return false;

          m_inseg=Areas[m_narea].GetNP(0);

        } while(m_inseg==0);

        m_pts=new FPointA[m_inseg];
        Areas[m_narea].ReadPoints(m_pts,0);
        m_num=0;
      }

      return true;
    }

  }

	/// <summary>
	/// One area's view of the shared table. Recursive decoders share their working state through
	/// fields such as lod0, lod1, ind, iss, Pts and the colour multipliers, so reads on the same
	/// area must not overlap.
	/// </summary>
	public class PLDArea
	{
		private PLDFile pld;
		private int num;
		/// <summary>
		/// Index of this area's record in HAreas.
		/// </summary>
		private int cind;
		int[] HAreas;

		int OutUnit;


		/// <summary>
		/// Scaled by OutUnit except the code in BBox[0]. A sphere keeps its centre in 1 to 3 and
		/// its radius in 4; a box keeps min and max pairs for x, y and z in 1 to 6.
		/// </summary>
		public int[] BBox;
		int Scale
		{
			get {return pld.Scale;}
		}

		int MaxLOD
		{
			get {return pld.MaxLOD;}
		}

		double ScaleStep
		{
			get {return pld.ScaleStep;}
		}

		int format
    {
      get {return pld.format;}
    }

		/// <summary>
		/// HAreas[IndOffset+j] is the start byte of level j, and level j ends where level j-1
		/// starts, so coarser levels lie first. IndNPoints+j gives the point count of levels j to
		/// MaxLOD.
		/// </summary>
		int IndOffset, IndNPoints; // Offsets in HAreas;
		int BitSum;

		/// <summary>
		/// Cached words read from the start of the coarsest level onward.
		/// </summary>
		int [] SavedBuf;

		/// <summary>
		/// Turns byte offsets relative to toff into a word slice of SavedBuf. For example, toff
		/// 1000, ioff 1040 and idata 1100 give word 10 and a length of 15. The pointer is valid
		/// only inside the caller's fixed block.
		/// </summary>
		unsafe InpStr OpenStream(int *pSavedBuf, int toff, int ioff, int idata)
		{
			long start=(long)ioff-toff;
			long n=((long)idata-ioff)/4;
			if (start<0 || n<0 || start/4+n>SavedBuf.Length) throw new Exception("PLD area data is corrupted");
			return new InpStr(pSavedBuf+(int)(start/4),(int)n);
		}

		private double m_scale=1.0;

		/// <summary>
		/// For a box this is the integer midpoint; for a sphere it is the stored centre.
		/// </summary>
		public int X
		{
			get{
				if (BBox[0]!=0) return (BBox[1]+BBox[2])/2;
				return BBox[1];
			}
		}

		public int Y
		{
			get{
				if (BBox[0]!=0) return (BBox[3]+BBox[4])/2;
				return BBox[2];
			}
		}

		public int Z
		{
			get{
				if (BBox[0]!=0)return (BBox[5]+BBox[6])/2;
				return BBox[3];
			}
		}

		/// <summary>
		/// Half the box diagonal, with each half extent divided as an int first: extents 6, 8 and 0
		/// give 3, 4 and 0, so R is 5.
		/// </summary>
		public int R
		{
			get{
				if (BBox[0]==0) return BBox[4];
				// R444: diag 
				double _x=(BBox[2]-BBox[1])/2;
 				double _y=(BBox[4]-BBox[3])/2;
				double _z=(BBox[6]-BBox[5])/2;
				return (int)Math.Sqrt(_x*_x+_y*_y+_z*_z);
			}
		}

		/// <summary>
		/// Format 0 and 1 files store only a 4-word sphere, so BBox[0] is set to the sphere code.
		/// </summary>
		public PLDArea(PLDFile r,int n) 
		{
			pld=r;
			num=n;
			OutUnit=pld.OutUnit;
		  	m_scale=pld.ScaleFactor; //Scale factor was set in the constructor PDLFile()!
		  	cind=pld.LHArea*num;
			HAreas=pld.HAreas;
			BitSum=pld.BitSum;
			int format=pld.format;

			int PSize = 4;
			if (format >= 2) PSize = 13;

			BBox=new int[13];

			if (format>=2)
			{
				BBox[0]=HAreas[cind];

				for (int i=1;i<PSize;i++) BBox[i]=HAreas[cind+i]*OutUnit;
			}
			else
			{
				BBox[0]=0;
				for (int i=0;i<4;i++) BBox[i+1]=HAreas[cind+i]*OutUnit;
			}

		  IndOffset=cind+1+PSize;
			IndNPoints=cind+1+PSize+1+MaxLOD;
		}

		#region Различные оценки

		/// <summary>
		/// Scans from the coarsest level for the first count above np and returns the next coarser
		/// level. With counts [1000,250,60,15] and np 100, the scan stops at level 1 and returns 2.
		/// If the coarsest count already exceeds np, the result is MaxLOD+1.
		/// </summary>
		public int GetLODbyNP(int np)
		{
			// получить уровень соответствующий np точкам
			if (np<=1) return MaxLOD;
			for (int j=MaxLOD;j>=0;j--)
	    		if (HAreas[IndNPoints+j]>np) return j+1;
			return 0;
		}

		public int GetLODbyDist(int dist)
		{
			// получить уровень соответствующий расстоянию до нее dist
			if (dist <= 0) return 0;
			// Rounds the log of dist/OutUnit to base ScaleStep: with OutUnit 1 and step 2, a
			// distance of 16 gives level 4, clamped to 0..MaxLOD.
			int q = norlania.lib.math.MyMath.Round(Math.Log((double)dist/OutUnit) / Math.Log(ScaleStep));
			return Math.Max(0,Math.Min(q,MaxLOD));
		}

		static double sqr(double x) {return x*x;}

		/// <summary>
		/// Gives 0 for points inside the shape. For a box it measures how far the point lies beyond
		/// the bounds on each axis.
		/// </summary>
		public double DistToArea(int x, int y, int z)
		{
			double dist;
			switch(BBox[0])
			{
				case 0: // sphere
					dist=Math.Sqrt(sqr(x-BBox[1])+sqr(y-BBox[2])+sqr(z-BBox[3]))-BBox[4];
					return Math.Max(dist,0);
				case 1:
					double dx=Math.Max(0,Math.Max(x-BBox[2],BBox[1]-x));
					double dy=Math.Max(0,Math.Max(y-BBox[4],BBox[3]-y));
					double dz=Math.Max(0,Math.Max(z-BBox[6],BBox[5]-z));
					return Math.Sqrt(dx*dx+dy*dy+dz*dz);
			}
			return 0;
		}

		public int GetLODbyPOV(int x,int y,int z, double eps)
		{
			double dist=DistToArea(x,y,z);

			if (dist<=0) return 0;
			// eps scales the distance before it is mapped to a level.
			return GetLODbyDist((int)(dist*eps));
		}

		public int GetNP(int lod)
		{
			if (lod>MaxLOD) return 0;

			return HAreas[IndNPoints+lod];
		}

		/// <summary>
		/// The upper level is inclusive and counts are cumulative. With [1000,250,60,15],
		/// GetNP(1,2) is 250-15 = 235.
		/// </summary>
		public int GetNP(int _lod0,int _lod1)
		{
			_lod1++;
			if (_lod0>=_lod1 || _lod0>MaxLOD) return 0;

			int c1=(_lod1>MaxLOD) ? 0 : HAreas[IndNPoints+_lod1];

			int ret= HAreas[IndNPoints+_lod0]-c1;
			return ret;
		}

		#endregion

		/// <summary>
		/// Byte budget applied to the cache after each ReadPoints call; the default 0 drops the
		/// cache every time.
		/// </summary>
		public int MaxLCache=0;
		public int LCache
		{
			// Shrinks SavedBuf to a prefix whose length comes from the first offset-table entry,
			// scanned from level -1, that lies within the request from the coarsest start. No
			// cache or a request at or above the current size does nothing, and a result of zero
			// drops the cache.
			set
			{ // take only value from [0 .. stored data]

				int nSave=value/4;

				if (SavedBuf==null|| SavedBuf.Length <= nSave) return;

				int n0,n1;
				if (nSave>0)
				{
					// reduce cache
					n0=HAreas[IndOffset + MaxLOD];

					for(n1=-1;n1<=MaxLOD;n1++)
						if (HAreas[IndOffset+n1]-n0<=nSave) {nSave=HAreas[IndOffset+n1]-n0;break;}
				}

				if (nSave==0) {SavedBuf=null;return;}

				int [] cbuf=new int[nSave];
				for(int i=0;i<nSave;i++) cbuf[i]=SavedBuf[i];
				SavedBuf=cbuf;
			}
			get
			{
				if (SavedBuf!=null) return SavedBuf.Length*4;
				return 0;
			}

		}
		#region ReadPoints

    #region first alg.
    /// <summary>
    /// Each level has its own stream in iss[scale]. A node holds its offset in the cube, the
    /// attribute, a child flag and then an 8-bit child mask. Levels above lod1 are decoded so the
    /// walk can go deeper but are not stored, and the walk stops at lod0. ind[scale] puts each
    /// level in its own block.
    /// </summary>
    void ReadPoints(FPointA[] _Pts, int scale, ref IntPt cub)
    {
      int mask=(1<<scale)-1;
      int X=cub.X;
      int Y=cub.Y;
      int Z=cub.Z;
      InpStr ins=iss[scale];
      
      if (scale>0)
      {
        X+=ins.Read(scale) & mask;
        Y+=ins.Read(scale) & mask;
        Z+=ins.Read(scale) & mask;
      }

      int H=ins.Read(BitSum);
      int mask1=(1<<BitSum)-1;
      H&=mask1;

      if (format!=5)
      {
        // Formats below 4 flip the field's top bit and then multiply by 5. With BitSum 8, a raw
        // 0x85 becomes 5 and then 25.
        if (format<4) H^=(1 + mask1) >> 1;
        H*=5;
      }else H=(int)Math.Exp(H*dcf + dc1);

      if (scale<=lod1)
      {
        int ptr=ind[scale]++;

        _Pts[ptr].X=X*OutUnit;
        _Pts[ptr].Y=Y*OutUnit;
        _Pts[ptr].Z=Z*OutUnit;
        _Pts[ptr].A=H;
      }

      int flg=ins.Read(1);
      if (flg==0) return;

		// Format 2 has one more bit after the child flag, which is skipped.
		if (pld.format==2) ins.Read(1);

      int ptrns=ins.Read(8);

      // At lod0 the child mask is read from the stream but the children are not visited.
      if (scale==lod0) return;

      for (int i=0;i<8;i++)
      {
        if ((ptrns & (1<<i))==0) continue;
        IntPt cub2=cub.SubCube(i);
        ReadPoints(_Pts, scale-1, ref cub2);
      }
    }

    /// <summary>
    /// One stream holds every node. Flag 0 means a leaf point follows; 1 means an 8-bit child mask
    /// follows and the children are read depth first. Each leaf is appended at ind[0].
    /// </summary>
    void ReadPoints3(FPointA[] _Pts, int scale, ref IntPt cub)
    {
      InpStr ins=iss[0];
      int flg=ins.Read(1);

      if (flg==0)
      {
        int mask=(1<<scale)-1;
        int X=cub.X;
        int Y=cub.Y;
        int Z=cub.Z;

        if (scale>0)
        {
          X+=ins.Read(scale) & mask;
          Y+=ins.Read(scale) & mask;
          Z+=ins.Read(scale) & mask;
        }

        int H=ins.Read(BitSum);
        int mask1=(1<<BitSum)-1;
        H&=mask1;

        if (format!=5)
        {
          if (format<4) H^=(1 + mask1) >> 1;
          H*=5;
        }else H=(int)Math.Exp(H*dcf + dc1);

        int ptr=ind[0]++;

        _Pts[ptr].X=X*OutUnit;
        _Pts[ptr].Y=Y*OutUnit;
        _Pts[ptr].Z=Z*OutUnit;
        _Pts[ptr].A=H;
        return;
      }

      int ptrns=ins.Read(8);

      for (int i=0;i<8;i++)
      {
        if ((ptrns & (1<<i))==0) continue;
        IntPt cub2=cub.SubCube(i);
        ReadPoints3(_Pts, scale-1, ref cub2);
      }
    }
    #endregion

		PositionColored[] Pts=null;
		int[] ind=null;
		InpStr[] iss=null;
		float r_mlt,g_mlt,b_mlt;
    Color fgcolor;

    /// <summary>
    /// Exponent coefficients used only by format 5 when it decodes attributes.
    /// </summary>
    double dc1,dcf;
		int lod0,lod1;

		int lod0A,lod1A;
		int[] indA=null;
		InpStr[] issA=null;

		public void ReadPoints(FPointA[] _Pts,int _lod0)
		{
			ReadPoints(_Pts,_lod0,MaxLOD);
		}
    /// <summary>
    /// _Pts must hold GetNP(lod0,lod1) points.
    /// </summary>
    public void ReadPoints(FPointA[] _Pts,int _lod0, int _lod1)
    {
			lod0=_lod0;lod1=_lod1; //lod0,lod1: Range of nodes to read in!
			int toff=HAreas[IndOffset+MaxLOD];
			int tend=HAreas[IndOffset+lod0-1];
			int tlen=tend - toff; // всего байт
			// The cache is reused only if it covers levels lod0 to MaxLOD in words; otherwise that
			// byte range is read again.
			if (SavedBuf==null || SavedBuf.Length < tlen/4) SavedBuf=pld.ReadPart(toff,tend);
			switch(format)
			{
				case 0:
				case 2:
				{
					ind=new int[lod1+1]; //pointers to points to fill within _Pts[]
					int np1=(lod1<this.MaxLOD) ? HAreas[this.IndNPoints+lod1+1] : 0; //1st node for lod==0
					ind[lod1]=0; //1st node to read in is node 0
					// Places level lod1 first and each finer level after all coarser ones. With
					// counts [1000,250,60,15] and the range 0 to 3, ind is [250,60,15,0].
					for (int j=lod0;j<lod1;j++) ind[j]=HAreas[IndNPoints+j+1]-np1; //last node of coarser node = first node of finer node
					//ind[j] is now the ptr into final array _Pts[] where to place SubNode where: j=LOD of sub node!

					unsafe
					{
						fixed(int *pSavedBuf=SavedBuf)
						{
							iss=new InpStr[1+MaxLOD];

							// Streams are opened up to MaxLOD, not only up to lod1, because the
							// walk has to pass through coarser nodes to reach finer ones.
							for(int j=lod0;j<=MaxLOD;j++)
							{
								int ioff=HAreas[IndOffset+j];
								int idata=HAreas[IndOffset+j-1];
								iss[j]=OpenStream(pSavedBuf,toff,ioff,idata);
							}

							// Root cube at the file origin with edge 2^Scale; the walk starts at
							// level Scale.
							IntPt cub=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
							ReadPoints(_Pts, Scale, ref cub);
							iss=null;
						}
					}
				}	break;
				case 1: // no scanning, no hierarchy
				{
					// Raw records of 4 words each (x, y, z offsets and attribute), so the byte
					// span divided by 16 gives the count.
					int nte0=(tend-HAreas[IndOffset+lod1])/(4*4);

					int m=(1<<BitSum) - 1;
					for (int i=0;i<nte0;i++)
					{
						int A=SavedBuf[4*i+3] & m;
						A^=(m+1)>>1;

						A*=5;
						if (A<0) A=0;
						_Pts[i].X=(SavedBuf[4*i]+pld.x0)*OutUnit;
						_Pts[i].Y=(SavedBuf[4*i+1]+pld.y0)*OutUnit;
						_Pts[i].Z=(SavedBuf[4*i+2]+pld.z0)*OutUnit;
						_Pts[i].A=A;
					}
				} break;
				case 3:
				case 4:
				case 5: // huffman3
				{
					if (format==5)
					{
						double logBase=Math.Log(2);
						dc1=-16*logBase;
						dcf=logBase*32/(1<<BitSum);
						dc1=-logBase;
					}
					ind=new int[1]; //pointers to points to fill within _Pts[]
					ind[0]=0;
					iss=new InpStr[1];
					if (lod1>=lod0)
					{
						unsafe
						{
							fixed(int *pSavedBuf=SavedBuf)
							{
								// Each level from lod1 down to lod0 has its own stream and a fresh
								// root cube, and its leaves are appended after the coarser ones.
								// If lod1 is below lod0, nothing is decoded.
								for (int j=lod1;j>=lod0;j--)
								{
									int ioff=HAreas[IndOffset+j];
									int idata=HAreas[IndOffset+j-1];
									iss[0]=OpenStream(pSavedBuf,toff,ioff,idata);
									IntPt cub=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
									ReadPoints3(_Pts, Scale, ref cub);
								}
							}
						}
					}
					iss=null;
				} break;
			}
			// Clears the caller's array and readers that point into the pinned buffer.
			Pts=null;ind=null;iss=null;

			LCache=MaxLCache;
		}

		void ReadPoints(PositionColored[] _Pts, int Ind, int _lod0, Color fgcolor, int mincol, int maxcol)
		{
			ReadPoints(_Pts, Ind, _lod0, MaxLOD, fgcolor, mincol, maxcol);
		}

		/// <summary>
		/// Ind is the first slot to fill. Colour is fg scaled by (attribute-mincol)/(maxcol-mincol)
		/// and capped at fg on each channel: fg (200,100,0), range 0 to 1000 and attribute 500 give
		/// (100,50,0).
		/// </summary>
		void ReadPoints(PositionColored[] _Pts, int Ind, int _lod0, int _lod1, Color fg, int mincol, int maxcol)
		{
			lod0=_lod0;lod1=_lod1;
			int dd=maxcol-mincol;
			r_mlt=(float)fg.R/dd;
			g_mlt=(float)fg.G/dd;
			b_mlt=(float)fg.B/dd;

			fgcolor=fg;
			Pts=_Pts;
			int toff=HAreas[IndOffset+MaxLOD];
			int tend=HAreas[IndOffset+lod0-1];
			int tlen=tend - toff; // всего байт
			if (SavedBuf==null|| SavedBuf.Length < tlen/4) SavedBuf=pld.ReadPart(toff,tend);
			switch(format)
			{
				case 0:
				case 2:
				{
                    
					ind=new int[lod1+1]; //pointers to points to fill within _Pts[]
					int np1=(lod1<this.MaxLOD) ? HAreas[this.IndNPoints+lod1+1] : 0; //1st node for lod==0
					ind[lod1]=Ind; //1st node to read in is node 0
					for (int j=lod0;j<lod1;j++) ind[j]=Ind+HAreas[IndNPoints+j+1]-np1; //last node of coarser node = first node of finer node
					//ind[j] is now the ptr into final array _Pts[] where to place SubNode where: j=LOD of sub node!

					unsafe
					{
						fixed(int *pSavedBuf=SavedBuf)
						{
							iss=new InpStr[1+MaxLOD];

							for(int j=lod0;j<=MaxLOD;j++)
							{
								int ioff=HAreas[IndOffset+j];
								int idata=HAreas[IndOffset+j-1];
								iss[j]=OpenStream(pSavedBuf,toff,ioff,idata);
							}

								IntPt cub=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
							ReadPoints(Scale, ref cub,mincol);
							iss=null;
						}
					}
				}	break;
				case 1: // no scanning, no hierarchy
				{
					int nte0=(tend-HAreas[IndOffset+lod1])/(4*4);

					int m=(1<<BitSum) - 1;
					for (int i=0;i<nte0;i++)
					{
						int A=SavedBuf[4*i+3] & m;
						A^=(m+1)>>1;

						A*=5;
						A-=mincol;
						if (A<0) A=0;
						Pts[i].X=(SavedBuf[4*i]+pld.x0)*OutUnit;
						Pts[i].Y=(SavedBuf[4*i+1]+pld.y0)*OutUnit;
						Pts[i].Z=(SavedBuf[4*i+2]+pld.z0)*OutUnit;
                        int r=(int)(r_mlt*A);
                        int g=(int)(g_mlt*A);
                        int b=(int)(b_mlt*A);

                        short R=Math.Min((short)fgcolor.R,(short)(r));
                        short G=Math.Min((short)fgcolor.G,(short)(g));
                        short B=Math.Min((short)fgcolor.B,(short)(b));

                        Pts[i].Color=Color.FromArgb(R,G,B).ToArgb();
					}
				} break;
				case 3:
				case 4:
				case 5: // huffman3
				{
                                        
					if (format==5)
					{
						double logBase=Math.Log(2);
						dc1=-16*logBase;
						dcf=logBase*32/(1<<BitSum);
						dc1=-logBase;
					}
					ind=new int[1]; //pointers to points to fill within _Pts[]
					ind[0]=Ind;
					iss=new InpStr[1];
					if (lod1>=lod0)
					{
						unsafe
						{
							fixed(int *pSavedBuf=SavedBuf)
							{
								for (int j=lod1;j>=lod0;j--)
								{
									int ioff=HAreas[IndOffset+j];
									int idata=HAreas[IndOffset+j-1];

									iss[0]=OpenStream(pSavedBuf,toff,ioff,idata);
									IntPt cub=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
									ReadPoints3(Scale, ref cub,mincol);
								}
							}
						}
					}
					iss=null;
				} break;
			}
			Pts=null;ind=null;iss=null;

			LCache=MaxLCache;
		}

		/// <summary>
		/// Handles formats 3 to 5 only. It decodes levels lod0 to lod1 without storing them and
		/// returns the smallest and largest attribute; for other formats min stays int.MaxValue and
		/// max int.MinValue. It does not trim the cache afterwards.
		/// </summary>
		public void ReadPointsA(out int min, out int max, 
			int Ind, int _lod0, int _lod1)
		{
			min=int.MaxValue;
			max=int.MinValue;
			lod0A=_lod0;lod1A=_lod1;
			int toff=HAreas[IndOffset+MaxLOD];
			int tend=HAreas[IndOffset+lod0A-1];
			int tlen=tend - toff; // всего байт
			if (SavedBuf==null|| SavedBuf.Length < tlen/4) SavedBuf=pld.ReadPart(toff,tend);
			switch(format)
			{
				case 3:
				case 4:
				case 5: // huffman3
				{
					if (format==5)
					{
						double logBase=Math.Log(2);
						dc1=-16*logBase;
						dcf=logBase*32/(1<<BitSum);
						dc1=-logBase;
					}
					indA=new int[1]; //pointers to points to fill within _Pts[]
					indA[0]=Ind;
					issA=new InpStr[1];
					if (lod1A>=lod0A)
					{
						unsafe
						{
							fixed(int *pSavedBuf=SavedBuf)
							{
								for (int j=lod1A;j>=lod0A;j--)
								{
									int ioff=HAreas[IndOffset+j];
									int idata=HAreas[IndOffset+j-1];

									issA[0]=OpenStream(pSavedBuf,toff,ioff,idata);
									IntPt cub=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
									int _min=int.MaxValue,_max=int.MinValue;
									ReadPoints3A(out _min, out _max, Scale, ref cub);
									if (_min<min) min=_min;
									if (_max>max) max=_max;
								}
							}
						}
					}
					issA=null;
				} break;
			}
			indA=null;issA=null;
		}

		/// <summary>
		/// Follows the same stream layout as ReadPoints3. A leaf reports its own value as both min
		/// and max, an inner node folds in its children, and an empty mask leaves the sentinels in
		/// place.
		/// </summary>
		void ReadPoints3A(out int min, out int max, int scale, ref IntPt cub)
		{
			min=int.MaxValue;
			max=int.MinValue;
			InpStr ins=issA[0];
			int flg=ins.Read(1);

			if (flg==0)
			{
				min=int.MaxValue;
				max=int.MinValue;

				int mask=(1<<scale)-1;
				int X=cub.X;
				int Y=cub.Y;
				int Z=cub.Z;

				if (scale>0)
				{
					X+=ins.Read(scale) & mask;
					Y+=ins.Read(scale) & mask;
					Z+=ins.Read(scale) & mask;
				}

				int H=ins.Read(BitSum);
				int mask1=(1<<BitSum)-1;
				H&=mask1;

				if (format!=5)
				{
					if (format<4) H^=(1 + mask1) >> 1;
					H*=5;
				}else H=(int)Math.Exp(H*dcf + dc1);

				if (H < min) min=H;
				if (H > max) max=H;
				
				indA[0]++;
				return;
			}

			int ptrns=ins.Read(8);

			for (int i=0;i<8;i++)
			{
				if ((ptrns & (1<<i))==0) continue;
				IntPt cub2=cub.SubCube(i);
				int _min=int.MaxValue,_max=int.MinValue;
				ReadPoints3A(out _min, out _max, scale-1, ref cub2);
				if (_min<min) min=_min;
				if (_max>max) max=_max;
			}
		}

		/// <summary>
		/// Uses the per-level layout of the first ReadPoints but writes coloured vertices into Pts.
		/// </summary>
		void ReadPoints(int scale, ref IntPt cub, int mincol)
		{
			int mask=(1<<scale)-1;
			int X=cub.X;
			int Y=cub.Y;
			int Z=cub.Z;
			InpStr ins=iss[scale];

			if (scale>0)
			{
				X+=ins.Read(scale) & mask;
				Y+=ins.Read(scale) & mask;
				Z+=ins.Read(scale) & mask;
			}

			int H=ins.Read(BitSum);
			int mask1=(1<<BitSum)-1;
			H&=mask1;

			if (format!=5)
			{
				if (format<4) H^=(1 + mask1) >> 1;
				H*=5;
			}else H=(int)Math.Exp(H*dcf + dc1);

			if (scale<=lod1)
			{
				int ptr=ind[scale]++;

				Pts[ptr].X=X*OutUnit;
				Pts[ptr].Y=Y*OutUnit;
				Pts[ptr].Z=Z*OutUnit;
				H-=mincol;
				if (H<0) H=0;
				int r=(int)(r_mlt*H);
				int g=(int)(g_mlt*H);
				int b=(int)(b_mlt*H);

				short R=Math.Min((short)fgcolor.R,(short)(r));
				short G=Math.Min((short)fgcolor.G,(short)(g));
				short B=Math.Min((short)fgcolor.B,(short)(b));

				Pts[ptr].Color=Color.FromArgb(R,G,B).ToArgb();
			}

			int flg=ins.Read(1);
			if (flg==0) return;

			if (pld.format==2) ins.Read(1);

			int ptrns=ins.Read(8);

			if (scale==lod0) return;

			for (int i=0;i<8;i++)
			{
				if ((ptrns & (1<<i))==0) continue;
				IntPt cub2=cub.SubCube(i);
				ReadPoints(scale-1, ref cub2,mincol);
			}
		}

		void ReadPoints3(int scale, ref IntPt cub, int mincol)
		{
			InpStr ins=iss[0];
			int flg=ins.Read(1);

			if (flg==0)
			{
				int mask=(1<<scale)-1;
				int X=cub.X;
				int Y=cub.Y;
				int Z=cub.Z;

				if (scale>0)
				{
					X+=ins.Read(scale) & mask;
					Y+=ins.Read(scale) & mask;
					Z+=ins.Read(scale) & mask;
				}

				int H=ins.Read(BitSum);
				int mask1=(1<<BitSum)-1;
				H&=mask1;
				int rgb=H;

				if (format!=5)
				{
					if (format<4) H^=(1 + mask1) >> 1;
					H*=5;
				}else H=(int)Math.Exp(H*dcf + dc1);

				int ptr=ind[0]++;

				Pts[ptr].X=X*OutUnit;
				Pts[ptr].Y=Y*OutUnit;
				Pts[ptr].Z=Z*OutUnit;
				short R,G,B;
				// With 15-bit colour, the raw field splits 5-5-5 and each channel maps to
				// value*8+4, so 31 becomes 252 and 0 becomes 4.
				if (pld.HasRGB)
				{
					R=(short)(((rgb & 0x7C00)>>10)*8+4);
					G=(short)(((rgb & 0x03E0)>>5)*8+4);
					B=(short)(((rgb & 0x001F))*8+4);
				}else
				{
					H-=mincol;
					if (H<0) H=0;
					int r=(int)(r_mlt*H);
					int g=(int)(g_mlt*H);
					int b=(int)(b_mlt*H);

					R=Math.Min((short)fgcolor.R,(short)(r));
					G=Math.Min((short)fgcolor.G,(short)(g));
					B=Math.Min((short)fgcolor.B,(short)(b));
				}
				Pts[ptr].Color=Color.FromArgb(R,G,B).ToArgb();

				return;
			}

			int ptrns=ins.Read(8);

			for (int i=0;i<8;i++)
			{
				if ((ptrns & (1<<i))==0) continue;
				IntPt cub2=cub.SubCube(i);
				ReadPoints3(scale-1, ref cub2, mincol);
			}
		}
 #endregion
	}

    /// <summary>
    /// A cube with origin X, Y, Z and edge length A.
    /// </summary>
    internal struct IntPt
    {
      public int X, Y, Z, A;

      public IntPt(int x, int y, int z, int a) { X=x; Y=y; Z=z; A=a;}

      /// <summary>
      /// Halves the edge, and bits 0, 1 and 2 of n choose the upper half on x, y and z: (0,0,0,8)
      /// with n 5 gives (4,0,4,4).
      /// </summary>
      public IntPt SubCube(int n)
      {
        IntPt c=this;
        c.A>>=1;
        if ((n & 1)!=0) c.X+=c.A;
        if ((n & 2)!=0) c.Y+=c.A;
        if ((n & 4)!=0) c.Z+=c.A;
        return c;
      }
    }

    /// <summary>
    /// Reads bits most significant first from a run of ints. sh counts the bits already used from
    /// last, and 32 means no word is loaded yet.
    /// </summary>
    internal class InpStr
    {
      unsafe int *buf;
      int ptr;
      int sh;
      int len;

      uint last;

      void Restart()
      {
        ptr=0;
        sh=32;last=0;
      }

      public unsafe InpStr(int *_buf, int _len)
      {
        len=_len;buf=_buf;ptr=0;sh=32;last=0;
      }

      /// <summary>
      /// When a request crosses a word boundary, the bits left in last become the high part of the
      /// result and the rest comes from the next word. With sh 28 and nb 8, 4 old bits are followed
      /// by 4 new bits. Past the end, zeros are read.
      /// </summary>
      public unsafe int Read(int nb)
      {
        if (nb==0) return 0;

        int dsh=nb + sh - 32;

        int res=0;
        if (dsh>0)
        {
          if (sh!=32) res=(int)((last<<sh)>>(32-nb));
          nb=dsh;
          last=ptr<len ? (uint)(buf[ptr++]) : 0;
          sh=0;
          if (ptr==len && len>0) ptr--;
        }

        dsh=sh;
        sh+=nb;

        res+=(int)((last<<dsh)>>(32-nb));
        return res;
      }

    }

}
