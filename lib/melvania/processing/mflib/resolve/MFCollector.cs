/*
 * Buffers the point lines of one scan pass so that an MFCombine can align them with lines of the
 * main pass. Process copies each incoming line into a growable buffer of reused MFPtsLine objects
 * and then lets the combiner try to combine. DoClose marks the collector as closing and gives the
 * combiner a last call. TryToFill interpolates this pass's channels into a combined line from the
 * two buffered lines that bracket each point, then drops buffered lines that are no longer needed.
 */
using System;
using System.Linq;
using melvania.lib.Gen;


using melvania.processing.mflib.common;

namespace melvania.processing.mflib.resolve
{
    public class MFCollector : MFProcessCheckedPoint
    {

	
	/// <summary>
	/// Trimming after a fill stops once the earliest bracket midpoint index falls below this, so
	/// two lines before it remain.
	/// </summary>
	const int m_MinPastLine = 3;
	/// <summary>
	/// Initial buffer capacity; Process doubles it when full.
	/// </summary>
	const int m_NLINE = 10;

        int m_pass;
        int[] m_freqmap;
	MFPtsLine[] m_pts;
	int m_nline;
	int m_NLine0;
	MFCombine m_comb;
	public bool Closing;

	
	public MFCollector(int pass, MFCombine  _comb)	
	{
	    m_pass = pass;
	    m_freqmap =  _comb.GetMap(pass);
	    m_comb = _comb;
	    m_comb.RegisterCollector(pass, this);
	    m_NLine0 = m_NLINE;
	    m_pts = new MFPtsLine[m_NLine0];
	    m_nline = 0;
	    Closing = false;
	}
	
	public override void Process(MFPtsLine pts)
	{
	    if (IsComplete)
		return;
	    if(m_comb.IsComplete)
	    {
		EndProcess();
		return;
	    }
	    // Doubles capacity when full and moves the existing line objects across, so 10 lines
	    // become 20.
	    if(m_nline == m_NLine0)
	    {
		int n=m_NLine0*2;
		
		MFPtsLine[] nv = new  MFPtsLine[n];
		for(int i=0;i<m_NLine0;i++)
		    nv[i] = m_pts[i];
		
		m_pts = nv;
		m_NLine0 = n;
	    }
	    // Line objects past m_nline survive from earlier use, so data is copied into them instead
	    // of allocating new ones.
	    MFPtsLine pl = m_pts[m_nline];
	    if(pl == null)
		m_pts[m_nline] = pl = new MFPtsLine(pts);
	    else
		pl.CopyFrom(pts);
	    
	    m_nline++;
	    m_comb.Process(m_pass);
	    if(m_comb.IsComplete)
		EndProcess();
	}

	public override void DoClose()
        { // Close postprocessing
            LogWin.Default.Log.WriteLine("MFCollector, pass {0}: NLine0={1}", m_pass, m_NLine0);
            Closing = true;
            m_comb.Process(m_pass);
        }
        public int NLines { get { return m_nline; } }
        public MFPtsLine HeadLine { get { return m_pts[0]; } }

	/// <summary>
	/// Returns 0 when at least one point was filled, 1 when none could be filled and waiting will
	/// not help, and 2 when more lines are needed, either because the buffer is empty or because a
	/// point lies at or beyond the last buffered line. A 2 can also come with some points filled,
	/// since bit 0 is cleared either way.
	/// </summary>
	internal int  TryToFill(MFPtsLine Pts,  int[] map )
	{// 1-noway 
	    // 0-ok 

	    
	    if(m_nline == 0)
		return 2; //No way, no data

	    int ret=1; //no way by default

	    int N = Pts.NPts;
	    int[] pd = Pts.Points;

	    int lnp = Pts.LPt;
	    int lpd = m_pts[0].LPt;
	    
	    // il0 carries over from point to point as the starting guess for the search.
	    int il0 = 0;
	    int il=m_nline;
	    
	    for(int i=0;i<N;i++)
	    {
		if((pd[i*lnp] & MFProcessResolvedPoints.DEVICE_VISIBLE) ==0)
		    continue;
		if((m_pts[il0].Points[i*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) ==0)
	        {
		    il0 = 0; //Search from the beginning, may be time wasting   
		    for(;(m_pts[il0].Points[i*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) ==0;
			)
			if(++il0 == m_nline)
			{
			    il0 = 0;
			    goto ignore;
			}
		}
		// Field 2 orders the lines: the search finds il00, the last visible line whose value is at
		// or below the point's, and il0, the first one above it.
		int di = pd[i*lnp+2] - m_pts[il0].Points[i*lpd+2];
		int il00=il0;
		int db=di;
		if(di >= 0)
		{// Next lines (maybe empty) 
		    for(il0++;il0<m_nline;il0++)
		    {
			// check next el
			if((m_pts[il0].Points[i*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) ==0)
			    continue;
                        db = pd[i * lnp + 2] - m_pts[il0].Points[i * lpd + 2];
			if(db < 0)
			    break;
			il00 = il0;
		    }
		
		    if(il0 != m_nline)
			goto clcont;
		    il0 = il00;
		    if(il00 == m_nline - 1)
		    {
			ret = 2;
			goto ignore;
		    }
		    goto ignore; // Last line
		}
		else
		{// theline - 1 - perhaps empty
		    il00--;
		    while(il00 >= 0)
		    {
			// check next el
			if((m_pts[il00].Points[i*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) ==0)
			{
			    il00--;
			    continue;
			}
			db = pd[i*lnp+2] - m_pts[il00].Points[i*lpd+2];
			if(db >= 0)
			    break;
			il0 = il00;
			il00--;
		    }
		    if(il00 <0)
			goto ignore; // First line
		}
	clcont:
		il = System.Math.Min(il,(il0+il00)/2);
		int[] p1 = m_pts[il0].Points;
		int[] p2 = m_pts[il00].Points;
		int d0 = pd[i*lnp+1];
		int ri1,ri2;
		ri1 = i;
		ri2 = i;
		
//-----------------
		double a1;
		// Field 1 places the point along each bracketing line: the segment used is [i-1, i] when
		// that line's point i lies above d0, otherwise [i, i+1], and both ends must be visible.
		// Values 100 and 110 with d0 = 105 give a1 = 0.5.
		if(p1[i*lpd+1] > d0)
		{
		// point are on the different sides of bar		
		    if(i != 0 && (p1[(i-1)*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) != 0)
			ri1--;
		    else
			goto ignore; // Not compartable - different corners
		}
		else
		{
		    if(i != N-1 && (p1[(i+1)*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) != 0)
			;
		    else 
			goto ignore; // Not compartable - different corners
		}
		a1 = ((double)(d0 - p1[ri1*lpd+1]))/((double)(p1[(ri1+1)*lpd+1] - p1[ri1*lpd+1]));
//---------
		
		double a2;
		if(p2[i*lpd+1] > d0)
		{
		// point are on the different sides of bar		
		    if(i != 0  && (p2[(i-1)*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) != 0)
			ri2--;
		    else
			goto ignore; // Not compartable - different corners
		}
		else
		{
		    if(i != N-1 && (p2[(i+1)*lpd] & MFProcessResolvedPoints.DEVICE_VISIBLE) != 0)
			;
		    else 
			goto ignore; // Not compartable - different corners
		}
		a2 = ((double)(d0 - p2[ri2*lpd+1]))/((double)(p2[(ri2+1)*lpd+1] - p2[ri2*lpd+1]));

		// Points outside either segment get zeros instead of extrapolated values. ad is the
		// point's field-2 position between the lines measured from p1, so p1 at 20, p2 at 10 and
		// the point at 12 give ad = 0.8.
		bool fisok=a1 >= 0.0 &&  a1 <= 1.0 &&  a2 >= 0.0 &&  a2 <= 1.0;
		double ad=((double)(pd[i*lnp+2] - p1[i*lpd+2]))/((double)(p2[i*lpd+2] - p1[i*lpd+2]));
		for(int j=3;j<lpd;j+=2)
		{
		    // The pass's k-th channel pair is written to combined slot 3 + 2*map[k].
		    int ii = 3+2*map[(j-3)/2];
		    if(fisok)
		    {
			
			pd[i*lnp+ii] = (int)(((1-ad)*((1-a1)*p1[ri1*lpd+j]+a1*p1[(ri1+1)*lpd+j]))+
			    (ad*((1-a2)*p2[ri2*lpd+j]+a2*p2[(ri2+1)*lpd+j])));

			// The second value of each pair uses the same bilinear weights, applied to differences
			// from v1 that are then added back to v1.
			int v1 = p1[ri1*lpd+j+1];
			int v12 = p1[(ri1+1)*lpd+j+1] - v1;
			int v21 = p2[ri2*lpd+j+1] - v1;
			int v22 = p2[(ri2+1)*lpd+j+1] - v1;
		    pd[i*lnp+ii+1] =  v1+(int)((1-ad)*a1*v12+ad*((1-a2)*v21+a2*v22));

		    }
		    else
		    {
		    pd[i*lnp+ii] =  pd[i*lnp+ii+1] = 0; //undef point 
		    }
		}
		
		ret &= ~1; //Process data
		continue;
ignore:		for(int k=0; k < map.Length;k++)
		{
		    int ii=3+2*map[k];
		    pd[i*lnp+ii] = pd[i*lnp+ii+1]=0;
		}
	    }
	    // Lines are dropped while il is at least m_MinPastLine, so il = 5 drops three lines.
	    if((ret & 1) == 0)
	    {
		for(;il>=m_MinPastLine;il--)
		    DropLine();
	    }
	    return ret;
	}
	/// <summary>
	/// The first line's object is moved to the freed end slot so Process can reuse it.
	/// </summary>
	internal void DropLine() // Drop first line
	{
	    MFPtsLine l = m_pts[0];
	    for(int i=1;i<m_nline;i++)
		m_pts[i-1] = m_pts[i];
	    m_pts[--m_nline]=l;
	}
	
	/// <summary>
	/// Passes the abort to the combiner once and then detaches from it.
	/// </summary>
	public override void Abort()
	{
	    if(m_comb != null)
	    {
		m_comb.Abort();
		m_comb = null;
	    }
	}

    }
}
