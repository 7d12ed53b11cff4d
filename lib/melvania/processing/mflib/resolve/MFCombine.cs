/*
 * Merges the lines of several scan passes, each carrying some of the frequencies, into lines
 * holding every frequency, driven by the pass that carries the main frequency. Each pass's
 * MFCollector calls Process after buffering a line. Before combining starts, passes other than the
 * main one must each have received CWAIT lines and every collector must hold data. Each combined
 * line starts from the main pass's head line via FillLine, is completed by the other collectors'
 * TryToFill, and is handed to the processor given to SetProcessor. Every pass needs a registered
 * collector before Process runs.
 */
using melvania.lib.Interfaces;
using melvania.CorrLib;
using melvania.processing.mflib.common;


namespace melvania.processing.mflib.resolve
{
    public class MFCombine 
    {
	/// <summary>
	/// Number of lines a non-main pass must receive before combining tries it again.
	/// </summary>
	const int CWAIT = 5;

	int m_id;
	static int r_id;
        public bool IsComplete { get { return m_complete; } }
        int m_NPass;
        int m_NFreq;
        int[][] m_FreqMaps;
        int[] m_Wait;
        int m_MainPass;
	MFCollector[] m_Collectors;
	IRayDeflector m_Defl;
	MFPtsLine m_Pts;
	MFProcessCheckedPoint  m_proc;
	bool m_complete;

	public MFCombine(RayInfoEx rays)
	{
	    m_NPass = rays.NPasses();
	    m_NFreq = rays.NFreqs();

	    m_Defl = rays.Deflector;

	    m_FreqMaps = new int[m_NPass][];
	    // If several passes carry the main frequency, the last one becomes the main pass.
	    int MainFreq = rays.GetMainFreq();
	    m_MainPass=0;
	    for(int i=0;i<m_NPass;i++)
	    {
		m_FreqMaps[i]=  rays.FreqsForPass(i);
		foreach ( int f in m_FreqMaps[i])
		    if (f ==  MainFreq)
			m_MainPass = i;
	    }
	    m_Wait = new int [m_NPass];
	    for(int i=0;i<m_NPass;i++)
		m_Wait[i] = CWAIT;
	    

	    m_Wait[m_MainPass] = 0;
	    m_Collectors = new MFCollector[m_NPass];
	    m_id = r_id++;
	    m_complete = false;
	}

	public void SetProcessor(MFProcessCheckedPoint prc)
	{
	    m_proc = prc;
	}

	internal int[] GetMap(int pass)
	{
	    return m_FreqMaps[pass];
	}

	internal void RegisterCollector(int pass, MFCollector mFCollector)
	{
	    m_Collectors[pass] = mFCollector;
	}

	internal void Process(int pass)
	{
	    if (IsComplete)
		return;
	    // A closing collector will send no more lines, so its wait is cancelled.
	    if(m_Collectors[pass].Closing)
		m_Wait[pass]=0;
	    else
	    {
		if(m_Wait[pass] > 0)
		m_Wait[pass]--;
	    }
	    if(TestStatus())
		return;
	    for (int i=0;i<m_NPass;i++)
		if(m_Wait[i] != 0)
		    return;
	    int mp;
	    mp = m_MainPass;
	    MFCollector cm = m_Collectors[mp];
	    
	    // Without a processor, or once the processor is complete, the combiner finishes at once.
	    if(m_proc == null || m_proc.IsComplete)
	    {
		Close();
		return;
	    }
	more:
	    for(;;)
	    {
		if(TestStatus())
		    return;
		MFPtsLine pts = cm.HeadLine;
		FillLine(pts);
		for (int i=0;i<m_NPass;i++)
		{
		    if(i != mp)
		    {
			// Try to fill
			int stat = m_Collectors[i].TryToFill(m_Pts,m_FreqMaps[i]);
			// Bit 0 set, or a closing collector, means this main line cannot be completed, so it
			// is discarded and the next one is tried. Otherwise the pass needs more lines, and
			// combining pauses until that pass has received CWAIT more.
			if(stat != 0)
			{
			    // No way, If the second collector is closing and no data - then no data for this angle
			    if((stat & 1) != 0 || m_Collectors[i].Closing)
			    {
				cm.DropLine();
				goto more;
			    }
			
			    // Need waiting - may be
			    m_Wait[i] = CWAIT;
			    return;
			}
		    }
		}
		m_proc.Process(m_Pts);
		cm.DropLine();
		if(m_proc.IsComplete)
		    break;
	    }
	    Close();
	}

	/// <summary>
	/// Returns true when any collector is empty. An empty collector that is also closing ends the
	/// combine, because the remaining main lines can never be completed.
	/// </summary>
	private bool TestStatus()
	{

	    // 1 - some pass is empty and wait
	    for(int i=0;i<m_NPass;i++)
		if(m_Collectors[i].NLines ==0 && m_Collectors[i].Closing)
		{
		    Close();
		    return true;
		}
	    for(int i=0;i<m_NPass;i++)
		if(m_Collectors[i].NLines ==0)
		    return true;

	    return false;
	}

        private void Close()
        {
            m_complete = true;
            if(m_proc != null)
               m_proc.EndProcess();
        }

        /// <summary>
        /// m_Pts is one buffer rewritten for every line: the 3 leading fields are copied as they
        /// are, then come two slots per frequency. The main pass's j-th pair lands at 3 + 2*map[j]
        /// and the other slots stay zero until TryToFill fills them; with map {2, 0}, the first
        /// pair goes to slots 7 and 8.
        /// </summary>
        private void FillLine(MFPtsLine pts)
	{
	    int N = pts.NPts;
	    int ln0 = 3; //3 extended parameters
	    int ln= ln0 + 2 * m_NFreq;
	    if (m_Pts == null)
	    {
		m_Pts = new MFPtsLine(N, ln, pts.X0, pts.DX, MFPtsLineType.Conv);
	    }
	    else
	    {
		m_Pts.Realloc(N,ln,pts.X0, pts.DX, MFPtsLineType.Conv);
	    }
	    int [] map = m_FreqMaps[m_MainPass];
	    int  lp = pts.LPt;
            int n1 = (lp - ln0) / 2;// num channels of point	


	    for(int i=0;i<N;i++)
	    {
		for(int j=0;j<ln0;j++)
		    m_Pts.Points[i*ln+j] = pts.Points[i*lp+j];
		for(int j=ln0;j<ln;j++)
		    m_Pts.Points[i*ln+j] = 0;
		for(int j=0;j<n1;j++)
		{
		    int k = map[j];
		    m_Pts.Points[i*ln+ln0+2*k] = pts.Points[i*lp+ln0+2*j];
		    m_Pts.Points[i*ln+ln0+2*k+1] = pts.Points[i*lp+ln0+2*j+1];
		}
	    }
	}
	/// <summary>
	/// True if any point has a nonzero first value in every channel pair.
	/// </summary>
	bool TestLine(MFPtsLine  pts)
	{
	    int N = pts.NPts;
	    int ln = pts.LPt;
	    int ln0 = 3;
	    for (int i = 0; i < N; i++)
	    {
		bool ok = true;
		for (int k = ln0; k < ln; k+=2)
		    if(pts.Points[i * ln + k] == 0)
		    {
			ok=false;
			break;
		    }
		if(ok)
		    return true;
	    }
	    return false;
	}
        internal void Abort()
        {
            if (m_proc != null)
            {
                m_proc.Abort();
                m_proc = null;
            }
        }
    }
}
