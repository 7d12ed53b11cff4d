/*
 * Holds one ray's calibration data for measuring with several modulation frequencies, and resolves
 * phase ambiguity across those frequencies. RayInfoEx is filled through IRayInfoExSetter calls,
 * usually pushed by a configuration in its constructor. SetNFreq or AddPassNFreq sizes the
 * per-frequency arrays, MakeFreqSetter puts an OParCorrData in each slot, and Close then copies
 * every slot's frequency into m_freqs. MinFreq, GetAmbiguityLength and GetResolver read m_freqs,
 * so they need Close first. OParCorrData and SphericalCorrData store setter values and can replay
 * them into another setter through PushInformation. MFResolver precomputes integer multipliers and
 * a reduced integer matrix, then turns vectors of 32-bit phase fractions into one synthetic phase.
 */
using System;
using System.Collections.Generic;

namespace melvania.CorrLib
{
  /// <summary>
  /// Every per-frequency array is indexed by the same frequency number. A name's text before its
  /// first '.' is parsed as that frequency's pass number.
  /// </summary>
  public class RayInfoEx : melvania.lib.Interfaces.IRayInfoExSetter
  {
    public static double MaxFreqErr = 1e-3;

	  /// <summary>
	  /// Kept the same length as m_Correctors by SetNFreq and AddPassNFreq; MakeFreqSetter fills
	  /// the entries.
	  /// </summary>
	  private string[] m_FreqPasses;
    private string m_FreqSet;
    private string[] m_OpModes;
    private int m_NPasses;
    private int m_NFreqs;
    /// <summary>
    /// Written only by Close from the correctors' Freq values; it stays null until Close runs.
    /// </summary>
    private double[] m_freqs;

    private IRayCorrData[] m_Correctors;
    private melvania.lib.Interfaces.IRayDeflector m_Defl;

    private int m_WWidth;
    private int m_WWidth2;
    private double m_QFreq;

    private double m_GainValue;
    private double m_CentralDistance;
    /// <summary>
    /// Default returned by GetNoiseCorrecction until SetMaxDistance replaces it.
    /// </summary>
    private double m_MaxResolveDist = 2e9;

    private double m_AmbResMinFreq;
    /// <summary>
    /// When null, both MFResolver and GetResolver(pass) give every frequency weight 1.
    /// </summary>
    private int[] m_AmbResWeights;

    private double[] m_NoiseCorrection;
    private RaysTiltData m_tilt;
    public List<norlania.lib.math.scan.CameraData> Cameras
    {
      get;
      private set;
    }
    private bool m_delaySet;
    private double m_delayAbs;
    private double m_delayCf;

    public bool AbsDelaySet
    {
      get { return m_delaySet; }
      set { m_delaySet = value; }
    }

    public RayInfoEx()
    {
    }

    /// <summary>
    /// The configuration calls back into this object's setter methods, so the object comes back
    /// already filled.
    /// </summary>
    public RayInfoEx( melvania.lib.RelPRV.IPrvConfiguration conf ) : this()
    {
      conf.PushInformation( this );
    }

    /// <summary>
    /// Only m_AmbResWeights is cloned. Every other array, the correctors and the deflector are
    /// shared by reference, so ClearCorrections on either object changes both. Cameras is not
    /// carried over and stays null in the copy.
    /// </summary>
    public RayInfoEx Copy()
    {
      RayInfoEx riex = new RayInfoEx();
      riex.m_FreqPasses = m_FreqPasses;
      riex.m_FreqSet = m_FreqSet;
      riex.m_OpModes = m_OpModes;
      riex.m_NPasses = m_NPasses;
      riex.m_NFreqs = m_NFreqs;
      riex.m_freqs = m_freqs;
      riex.m_Correctors = m_Correctors;
      riex.m_Defl = Deflector;
      riex.m_GainValue = m_GainValue;
      riex.m_CentralDistance = m_CentralDistance;
      riex.m_tilt = m_tilt;
      riex.m_delayAbs = m_delayAbs;
      riex.m_delayCf = m_delayCf;
      riex.m_delaySet = m_delaySet;
      riex.m_AmbResMinFreq = m_AmbResMinFreq;
      riex.m_AmbResWeights = m_AmbResWeights==null? null:(int[])m_AmbResWeights.Clone();
      riex.m_WWidth = m_WWidth;
      riex.m_WWidth2 = m_WWidth2;
      riex.m_QFreq = m_QFreq;
      riex.m_NoiseCorrection = m_NoiseCorrection;
      riex.m_MaxResolveDist = m_MaxResolveDist;
      return riex;
    }

    /// <summary>
    /// Linear search that returns the first matching index, or -1 when no name matches.
    /// </summary>
    public int GetFreqNumber( string path )
    {
      for( int i = 0; i < m_NFreqs; i++ )
        if( m_FreqPasses[i] == path )
        {
          return i;
        }
      return -1;
    }

    public double Freq( int nf )
    {
      return m_Correctors[nf].Freq;
    }

    /// <summary>
    /// An unknown name gives frequency 0 instead of an index error.
    /// </summary>
    public double Freq( string path )
    {
      int nf = GetFreqNumber( path );
      if( nf < 0 )
        return 0;
      return m_Correctors[nf].Freq;
    }

    public string[] FreqPasses()
    {
      return m_FreqPasses;
    }

    public string[] OpModes()
    {
      return m_OpModes;
    }

    public string FreqSet()
    {
      return m_FreqSet;
    }

    public RaysTiltData TiltData
    {
      get { return m_tilt; }
    }

    public int NPasses()
    {
      return m_NPasses;
    }

    public int NFreqs()
    {
      return m_NFreqs;
    }

    /// <summary>
    /// A negative np means all frequencies and returns 0..m_NFreqs-1. Otherwise it collects indices
    /// whose name starts with "np.". For names "0.0","1.0","1.1", pass 1 gives [1,2]. The trailing
    /// dot keeps pass 1 from matching "10.x".
    /// </summary>
    public int[] FreqsForPass( int np )
    {
      int[] fidxs;
      int i;
      if( np < 0 )
      {
        fidxs = new int[ m_NFreqs ];
        for( i = 0; i < m_NFreqs; i++ )
          fidxs[ i ] = i;
        return fidxs;
      }
      // Only the upper bound matters here, because negative np has already returned.
      if( np < 0 || np >= m_NPasses )
        return null;
      System.Collections.ArrayList idxs = new System.Collections.ArrayList();
      string prefx = np.ToString() + ".";
      for( i = 0; i < m_NFreqs; i++ )
        if( m_FreqPasses[i].StartsWith( prefx ) )
        {
          idxs.Add( i );
        }
      return ( int[] )idxs.ToArray( typeof( int ) );
    }

    public IRayCorrData Corrector( int nfr )
    {
      return m_Correctors[nfr];
    }

    public int GetWaveLength( int nfr )
    {
      return m_Correctors[nfr].WaveLength;
    }

    /// <summary>
    /// 1.49896229E+8 is half of the 2.99792458E+8 that FindMatrix divides by 2, so this matches
    /// MFResolver.LAmb for the same frequencies and weights-independent minimum frequency.
    /// </summary>
    public double GetAmbiguityLength()
    {
      return 1.49896229E+8 / MinFreq();
    }

    public double CentralDistance
    {
      get { return m_CentralDistance; }
    }

    public melvania.lib.Interfaces.IRayDeflector Deflector
    {
      get { return m_Defl; }
      set { m_Defl = value; }
    }

    /// <summary>
    /// Wraps the corrector of the main frequency, which GetMainFreq fixes at index 0.
    /// </summary>
    public IAmpCorrector GetAmpCorrector()
    {
      return new CorrectorVD( Corrector( GetMainFreq() ) ).GetAmpCorrector();
    }

    /// <summary>
    /// Both outputs are 0 when SetDelays has not been called; the return value tells the caller
    /// which case applies.
    /// </summary>
    public bool GetDelayInfo( out double _abs, out double _cf )
    {
      _abs = _cf = 0;
      if( !m_delaySet )
        return false;
      _abs = m_delayAbs;
      _cf = m_delayCf;
      return true;
    }

    public int GetMainFreq()
    {
      return 0;
    }

    /// <summary>
    /// Returns the index with the shortest WaveLength. On ties the earlier index is kept, and 0 is
    /// returned when there are no frequencies.
    /// </summary>
    private int GetHighFreq()
    {
      int iFreq = 0;
      double WLen = double.MaxValue;
      for( int i = 0; i < m_NFreqs; i++ )
      {
        double L = m_Correctors[i].WaveLength;
        if( L < WLen )
        {
          WLen = L;
          iFreq = i;
        }
      }
      return iFreq;
    }

    /// <summary>
    /// rc and lc only receive GetSyntFreq's multipliers and are discarded; only the returned
    /// synthetic frequency is used.
    /// </summary>
    public double MinFreq()
    {
      int[] rc = new int[m_NFreqs];
      int[] lc = new int[m_NFreqs];
      return MFResolver.GetSyntFreq( m_freqs, m_AmbResMinFreq, rc, lc );
    }

    public MFResolver GetResolver()
    {
      return new MFResolver( m_freqs, m_AmbResMinFreq, m_AmbResWeights );
    }
    /// <summary>
    /// Builds a resolver from one pass's frequencies and weights, in the order FreqsForPass returns
    /// them. pass must be below m_NPasses because FreqsForPass returns null there.
    /// </summary>
    public MFResolver GetResolver( int pass )
    {
      if( pass < 0 )
        return GetResolver();
      int[] idxs = FreqsForPass( pass );
      int N = idxs.Length;
      double[] fr = new double[N];
      int[] weights = new int[N];
      for( int j = 0; j < N; j++ )
      {
        fr[j] = m_freqs[idxs[j]];
        weights[j] = m_AmbResWeights == null ? 1 : m_AmbResWeights[idxs[j]];
      }
      return new MFResolver( fr, m_AmbResMinFreq, weights );
    }

    /// <summary>
    /// Returns the position inside idxs, not the overall frequency number, or -1.
    /// </summary>
    private int getidx( string p, int[] idxs )
    {
      for( int i = 0; i < idxs.Length; i++ )
        if( m_FreqPasses[idxs[i]] == p )
          return i;
      return -1;
    }

    /// <summary>
    /// For names "1.0","0.0","1.1" and nfreq 2, npass is 1 and freqinpass is 1, because one earlier
    /// name starts with "1.". The name must contain a '.', otherwise Substring gets length -1 and
    /// throws.
    /// </summary>
    public void GetFreqAndPass( int nfreq, out int npass, out int freqinpass )
    {
      string p = m_FreqPasses[nfreq];
      int k = p.IndexOf( '.' );
      string s1 = p.Substring( 0, k );
      npass = int.Parse( s1 );
      s1 += ".";
      freqinpass = 0;
      for( int i = 0; i < nfreq; i++ )
        if( m_FreqPasses[i].StartsWith( s1 ) )
          freqinpass++;
    }

    public void SetOpModes( string[] oms )
    {
      m_OpModes = oms;
    }

    /// <summary>
    /// Grows both arrays by nfreqs and keeps earlier entries. Two calls with 2 and 3 give 5 slots,
    /// where slots 2..4 belong to the second pass.
    /// </summary>
    public void AddPassNFreq( int nfreqs )
    {
      m_NFreqs += nfreqs;
      m_NPasses++;
      if( m_Correctors == null )
        m_Correctors = new IRayCorrData[m_NFreqs];
      else
        Array.Resize<IRayCorrData>( ref m_Correctors, m_Correctors.Length + nfreqs );
      if( m_FreqPasses == null )
        m_FreqPasses = new string[m_NFreqs];
      else
        Array.Resize<string>( ref m_FreqPasses, m_FreqPasses.Length + nfreqs );
    }

    /// <summary>
    /// Replaces both arrays, so every corrector made before this call is dropped.
    /// </summary>
    public void SetNFreq( int npasses, int nfreqs )
    {
      m_NFreqs = nfreqs;
      m_NPasses = npasses;
      m_Correctors = new IRayCorrData[m_NFreqs];
      m_FreqPasses = new string[m_NFreqs];
    }

    public void SetAmbResolveMinFreq( double val )
    {
      m_AmbResMinFreq = val;
    }

    /// <summary>
    /// Cloned, so the caller changing its array later does not change the stored weights.
    /// </summary>
    public void SetAmbResolveWeight( int[] wght )
    {
      m_AmbResWeights = ( int[] )wght.Clone();
    }

    public void SetFreqSet( string freqset )
    {
      m_FreqSet = freqset;
    }

    public void SetCentralDistance( double val )
    {
      m_CentralDistance = val;
    }
    public void SetNoiseCorrection( double[] coeffs )
    {
      m_NoiseCorrection = coeffs;
    }

    public void SetGainValue( double val )
    {
      m_GainValue = val;
    }
    public void SetConvParams( int _ww, int _ww2, double _qfr )
    {
      m_WWidth = _ww;
      m_WWidth2 = _ww2;
      m_QFreq = _qfr;
    }
    public void GetConvParams( out int _ww, out int _ww2, out double _qfr )
    {
      _ww = m_WWidth;
      _ww2 = m_WWidth2;
      _qfr = m_QFreq;
    }

    public void SetMaxDistance( double val )
    {
      m_MaxResolveDist = val;
    }

    /// <summary>
    /// Every slot must already hold a corrector, because an empty slot throws on .Freq.
    /// </summary>
    public void Close()
    {
      m_freqs = new double[ m_NFreqs ];
      for( int i = 0; i < m_NFreqs; i++ )
        m_freqs[ i ] = m_Correctors[ i ].Freq;
    }

    /// <summary>
    /// Slot nf must already exist from SetNFreq or AddPassNFreq. The returned setter is the same
    /// object stored as the corrector, so later calls on it fill this slot.
    /// </summary>
    public melvania.lib.Interfaces.IRayCorrSetter MakeFreqSetter( int nf, string passfreqname )
    {
      m_FreqPasses[nf] = passfreqname;
      OParCorrData opc = new OParCorrData();
      m_Correctors[nf] = opc;
      return opc;
    }

    /// <summary>
    /// Replaces any earlier deflector; GetGeomParameters needs this spherical kind.
    /// </summary>
    public melvania.lib.Interfaces.ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter()
    {
      SphericalRayDeflector sr = new SphericalRayDeflector();
      Deflector = sr;
      return sr;
    }

    public melvania.lib.Interfaces.IFixedRayDeflectorSetter MakeFixedDeflectorSetter()
    {
      FixedRayDeflector fr = new FixedRayDeflector();
      Deflector = fr;
      return fr;
    }

    /// <summary>
    /// The constant equals 648000/π. Coefficients are multiplied by it, angles are divided by it,
    /// and the delay and tCorr are stored as given.
    /// </summary>
    public void SetTiltData( double CfX, double CfY, double AnX, double AnY, double Delay, double[] tCorr )
    {
      double TiltUnits = 206264.80624709636;
      RayInfoEx rx = this;
      rx.m_tilt = new RaysTiltData { CoeffX = CfX * TiltUnits, CoeffY = CfY * TiltUnits, AngleX = AnX / TiltUnits, AngleY = AnY / TiltUnits, TDel = Delay, TCorr = tCorr };
    }

    public void SetDelays( double _abs, double _cf )
    {
      m_delayAbs = _abs;
      m_delayCf = _cf;
      AbsDelaySet = true;
    }

    public void AddCamera( string id, double[] position, double[] parameters )
    {
      if( Cameras == null )
        Cameras = new List<norlania.lib.math.scan.CameraData>();
      Cameras.Add( new norlania.lib.math.scan.CameraData { Id = id, Position = position, Parameters = parameters } );
    }

    /// <summary>
    /// The cast throws InvalidCastException unless a spherical deflector was set. Zero phase comes
    /// from the corrector with the shortest wavelength.
    /// </summary>
    public GeomRepr GetGeomParameters()
    {
      GeomRepr gr = ( ( SphericalRayDeflector )Deflector ).GetGeomParameters();
      int iFreq = GetHighFreq();
      IRayCorrData corr = m_Correctors[iFreq];
      int L = corr.WaveLength;
      // C# % keeps the sign of the dividend, so a negative result is shifted up. For example,
      // ZPhase -3 with L 100 gives -3, then 97.
      int zph = corr.ZPhase % L;
      if( zph < 0 )
        zph += L;
      gr.AddZPh( zph );
      double mph = 0;
      // The marker position is the fraction computed from the second MarkerData element and L;
      // without marker data it is 0.
      if( corr.MarkerData != null && corr.MarkerData.Length > 0 )
      {
        mph = norlania.lib.math.MyMath.Fraction( corr.MarkerData[1], L );
      }
      gr.SetMarkerPos( mph );
      return gr;
    }

    public void GetNoiseCorrecction( out double _MaxResolveDist, out double[] _NoiseCorrection )
    {
      _MaxResolveDist = m_MaxResolveDist;
      _NoiseCorrection = m_NoiseCorrection;
    }

    /// <summary>
    /// Corrector objects are shared with any Copy, so copies lose their corrections too.
    /// </summary>
    public void ClearCorrections()
    {
      foreach( IRayCorrData corr in m_Correctors )
        corr.ClearCorrections();
    }
  }
  /// <summary>
  /// Stores one frequency's corrections: setter calls write into m_CorrData or the two correction
  /// structs, and the virtual properties read them back.
  /// </summary>
  public class OParCorrData : IRayCorrData, melvania.lib.Interfaces.IRayCorrSetter
  {
    public string m_fidx;
    public ACorrStruct m_acorr;
    public DistDistCorrStruct m_ddcorr;
    public CorrData m_CorrData;

    public OParCorrData()
    {
      m_CorrData = new CorrData();
    }

    public string FIdx
    {
      get { return m_fidx; }
    }

    public virtual double[] LTempLaser
    {
      get { return m_CorrData.LTempLaser; }
    }

    public virtual double[] LTempReceiver
    {
      get { return m_CorrData.LTempReceiver; }
    }

    public virtual double[] LTempBoard
    {
      get { return m_CorrData.LTempBoard; }
    }

    /// <summary>
    /// Always null; SetLTempRM ignores its argument, so nothing is stored for it.
    /// </summary>
    public virtual double[] LTempRM
    {
      get { return null; }
    }

    public virtual ACorrStruct ACorr
    {
      get { return m_acorr; }
    }

    public virtual DistDistCorrStruct DCorr
    {
      get { return m_ddcorr; }
    }

    public virtual double Freq
    {
      get { return m_CorrData.m_Freq; }
    }

    public virtual int WaveLength
    {
      get { return m_CorrData.m_L0; }
    }

    public virtual int ZPhase
    {
      get { return m_CorrData.m_Ph0; }
    }

    public virtual bool InvFreq
    {
      get { return false; }
    }

    public double[] DACorr
    {
      get { return m_CorrData.m_DACorr; }
    }

    public virtual double[] MarkerData
    {
      get { return m_CorrData.m_MarkerData; }
    }

    public virtual double[] RMCorrA
    {
      get { return m_CorrData.m_RMCorrA; }
    }

    public virtual double[] RMCorrTRC
    {
      get { return m_CorrData.m_RMCorrTRC; }
    }

    public virtual double OptXTX
    {
      get { return m_CorrData.OXTX; }
    }

    public virtual double OptXTY
    {
      get { return m_CorrData.OXTY; }
    }

    public virtual double BackXTX
    {
      get { return m_CorrData.BackXTX; }
    }

    public virtual double BackXTY
    {
      get { return m_CorrData.BackXTY; }
    }

    public virtual double MaxXTalk
    {
      get { return m_CorrData.MaxXTValue; }
    }

    /// <summary>
    /// Replays stored values into irs and finishes with Close. DCorr and ACorr are pushed only when
    /// set, and ACorr is always pushed with step 1 whatever step built it.
    /// </summary>
    public void PushInformation( melvania.lib.Interfaces.IRayCorrSetter irs )
    {
      irs.SetFreqIdx( m_fidx );
      irs.SetFreq( m_CorrData.m_Freq );
      irs.SetZPhase( m_CorrData.m_Ph0 );
      irs.SetLTempLaser( m_CorrData.LTempLaser );
      irs.SetLTempReceiver( m_CorrData.LTempReceiver );
      irs.SetLTempBoard( m_CorrData.LTempBoard );
      irs.SetOptXT( m_CorrData.OXTX, m_CorrData.OXTY, m_CorrData.BackXTX, m_CorrData.BackXTY );
      irs.SetMarkerData( m_CorrData.m_MarkerData );
      irs.SetRMCorrA( m_CorrData.m_RMCorrA );
      irs.SetRMCorrTRC( m_CorrData.m_RMCorrTRC );
      if( m_ddcorr != null )
        irs.SetDCorr( m_ddcorr.CStart, m_ddcorr.CStep, m_ddcorr.Tbl );
      if( m_acorr != null )
        irs.SetACorr( 1, m_acorr.ACorr );
      irs.Close();
    }

    public void SetFreqIdx( string fidx )
    {
      m_fidx = fidx;
    }

    public void Close()
    {
    }

    /// <summary>
    /// Each call replaces the previous ACorr; SetACorrVar below builds it with the other
    /// ACorrStruct constructor.
    /// </summary>
    public void SetACorr( int step, int[] val )
    {
      m_acorr = new ACorrStruct( step, val );
    }

    public void SetACorrVar( int[] val )
    {
      m_acorr = new ACorrStruct( val );
    }

    public void SetDCorr( int start, int step, int[] val )
    {
      m_ddcorr = new DistDistCorrStruct( start, step, val );
    }

    public void SetFreq( double val )
    {
      m_CorrData.SetFreqValue( val );
    }

    public void SetLTempBoard( double[] val )
    {
      m_CorrData.LTempBoard = val;
    }

    public void SetLTempLaser( double[] val )
    {
      m_CorrData.LTempLaser = val;
    }

    public void SetLTempRM( double[] val )
    {
    }

    public void SetLTempReceiver( double[] val )
    {
      m_CorrData.LTempReceiver = val;
    }

    public void SetMarkerData( double[] val )
    {
      m_CorrData.m_MarkerData = val;
    }

    public void SetRMCorrA( double[] val )
    {
      m_CorrData.m_RMCorrA = val;
    }
    public void SetRMCorrTRC( double[] val )
    {
      m_CorrData.m_RMCorrTRC = val;
    }

    public void SetOptXT( double x, double y, double bx, double by )
    {
      m_CorrData.OXTX = x;
      m_CorrData.OXTY = y;
      m_CorrData.BackXTX = bx;
      m_CorrData.BackXTY = by;
    }

    public void SetZPhase( int val )
    {
      m_CorrData.m_Ph0 = val;
    }

    /// <summary>
    /// Null is stored as null. Otherwise a clone is stored where the values at indices 3, 5, 7… are
    /// divided by 16667.0, and the first pair is kept as given. For [a,b,c,d], d becomes d/16667.0.
    /// </summary>
    public void SetDACorr( double[] val )
    {
      m_CorrData.m_DACorr = val;
      if( val != null )
      {
        m_CorrData.m_DACorr = ( double[] )val.Clone();
        for( int i = 2; i < val.Length; i += 2 )
          m_CorrData.m_DACorr[i + 1] = val[i + 1] / 16667.0;
      }
    }

    public void SetMaxXTalk( double val )
    {
      m_CorrData.MaxXTValue = val;
    }
    /// <summary>
    /// Drops ACorr and DCorr, so PushInformation skips them afterwards.
    /// </summary>
    public void ClearCorrections()
    {
      m_acorr = null;
      m_ddcorr = null;
      m_CorrData.ClearCorrections();
    }
  }

  /// <summary>
  /// Stores spherical mirror geometry in public fields, exposes it through IDeflectionData, and can
  /// replay it into a deflector setter.
  /// </summary>
  public class SphericalCorrData : ISphericalCorrData, IDeflectionData
  {
    public double m_AX;
    /// <summary>
    /// Fixed at 16 (1 &lt;&lt; 4); no setter here changes it.
    /// </summary>
    private int m_DAngErr = 1 << 4;
    public double m_MirrorAxisAngle;
    public double m_MirrorAxisShift;
    public double m_MirrorAngle;
    public double m_MirrorPos;
    public double m_MirrorPrec;

    public double m_RayDirX;
    public double m_RayDirY;
    public double m_RayShiftX;
    public double m_RayShiftY;
    public double m_PanEncoderCoeff;
    public bool m_PanInverted;
    public bool m_MirrorInverted;
    public int[] m_MarkerAngles;

    public SphericalCorrData()
    {
    }

    public void SetPanData( double _PanEncoderCoeff, bool _PanInverted, bool _MirrorInverted )
    {
      m_PanEncoderCoeff = _PanEncoderCoeff;
      m_PanInverted = _PanInverted;
      m_MirrorInverted = _MirrorInverted;
    }

    // IDeflectionData properties
    public double AX
    {
      get { return m_AX; }
    }

    /// <summary>
    /// Always 0; only AX is stored.
    /// </summary>
    public double AY
    {
      get { return 0; }
    }

    public int DAngErr
    {
      get { return m_DAngErr; }
    }

    public double MirrorAxisAngle
    {
      get { return m_MirrorAxisAngle; }
    }

    public double MirrorAxisShift
    {
      get { return m_MirrorAxisShift; }
    }

    public double MirrorAngle
    {
      get { return m_MirrorAngle; }
    }

    public double MirrorPos
    {
      get { return m_MirrorPos; }
    }

    public double MirrorPrec
    {
      get { return m_MirrorPrec; }
    }

    public double RayDirX
    {
      get { return m_RayDirX; }
    }

    public double RayDirY
    {
      get { return m_RayDirY; }
    }

    public double RayShiftX
    {
      get { return m_RayShiftX; }
    }

    public double RayShiftY
    {
      get { return m_RayShiftY; }
    }

    public double PanEncoderCoeff
    {
      get { return m_PanEncoderCoeff; }
    }

    public bool PanInverted
    {
      get { return m_PanInverted; }
    }

    /// <summary>
    /// The specification of markers in the angle space
    /// </summary>
    public int[] MarkerAngles
    {
      get { return m_MarkerAngles; }
    }

    /// <summary>
    /// Sends AX, the mirror values, marker angles, encoder coefficient and inversion flags, then
    /// calls Close.
    /// </summary>
    public void PushInformation( melvania.lib.Interfaces.ISphericalRayDeflectorSetter irs )
    {
      irs.SetAX( m_AX );
      irs.SetMirror( m_MirrorAxisAngle, m_MirrorAxisShift, m_MirrorAngle,
        m_MirrorPos,
        m_RayDirX, m_RayDirY, m_RayShiftX, m_RayShiftY, m_MirrorPrec );
      irs.SetMarkerAngles( m_MarkerAngles );
      irs.SetEncoderCoeff( m_PanEncoderCoeff );
      irs.SetPanInverted( m_PanInverted, m_MirrorInverted );
      irs.Close();
    }
  }

  /// <summary>
  /// Plain holder returning its public gain and table fields.
  /// </summary>
  public class DACorrData : IDACorrData
  {
    public double m_Gain;
    public double[] m_DACorrTable;

    public double GainValue
    {
      get { return m_Gain; }
    }

    public double[] DACorrTable
    {
      get { return m_DACorrTable; }
    }

  }

  /// <summary>
  /// The constructor finds integer multipliers m_coeff with a common base frequency, and a matrix
  /// whose rows are orthogonal to m_coeff. GetSyntPhase uses them to combine phases into one
  /// synthetic phase.
  /// </summary>
  public class MFResolver : IMFResolver
  {
    private const int LSTAT = 100;  // Max. number of error statistics
    private int m_NF;
    private int[] m_coeff;
    private int[] m_weight;
    /// <summary>
    /// Each row holds NF integer phase weights plus a last column that adds rounded multiples of
    /// 2^32 into W0. Only rows 0..NF-2 are read.
    /// </summary>
    private int[,] m_matr;
    /// <summary>
    /// Weighted squared length of m_coeff, the denominator of the synthetic phase. For coeff 10 and
    /// 11 with weight 1 it is 221.
    /// </summary>
    private int m_D;
    private double m_LAmb;
    private double m_MinErr;
    private double m_MinFreq;
    /// <summary>
    /// Row per statistics index, with 2·NF columns. Columns 0..NF-2 hold squared residuals per row,
    /// column NF-1 holds the call count, and columns NF.. count residuals of 0.4 or more.
    /// </summary>
    private double[,] m_sumerr;

    /// <summary>
    /// ww may be null for weight 1 each; otherwise it needs at least freqs.Length entries.
    /// FindMatrix must run before SetMinErr, which reads m_matr and m_D.
    /// </summary>
    public MFResolver( double[] freqs, double fmin, int[] ww )
    {
      m_NF = freqs.Length;
      m_weight = new int[m_NF];
      for( int i = 0; i < m_NF; i++ )
        m_weight[i] = (ww==null)?1:ww[i];
      FindMatrix( freqs, fmin );
      SetMinErr();
      m_sumerr = new double[LSTAT, 2 * m_NF];
    }

    public int NF
    {
      get { return m_NF; }
    }

    public double LAmb
    {
      get { return m_LAmb; }
    }

    public double MinFreq
    {
      get { return m_MinFreq; }
    }

    /// <summary>
    /// Calculates synthetic phase from the vector of phase measurements
    /// </summary>
    /// <param name="phase">Vector of measured phases</param>
    /// <param name="ctr">Central phase search value</param>
    /// <returns>Double synthetic phase value</returns>
    public double GetSyntPhase( int[] phase, double ctr )
    {
      double err0, err1;
      return GetSyntPhase( phase, ctr, -1, out err0, out err1 );
    }

    public double GetSyntPhase( int[] phase, double ctr, int statidx )
    {
      double err0, err1;
      return GetSyntPhase( phase, ctr, statidx, out err0, out err1 );
    }
    /// <summary>
    /// Phases are fractions of a cycle scaled by 2^32. A statidx of -1, or LSTAT and above, skips
    /// statistics.
    /// </summary>
    public double GetSyntPhase( int[] phase, double ctr, int statidx, out double err0, out double err1 )
    {
      if( statidx >= LSTAT )
        statidx = -1;
      long W0 = 0;
      err0 = err1 = 0;
      int i;
      for( i = 0; i < m_NF; i++ )
        W0 += ( long )phase[i] * ( long )m_coeff[i];
      for( i = 0; i < m_NF - 1; i++ )
      {
        long delta0 = 0;
        for( int np = 0; np < m_NF; np++ )
          delta0 += ( long )phase[np] * ( long )m_matr[i, np];
        // Rounds delta0 to the nearest multiple of 2^32 by adding 2^31-1 and clearing the low 32
        // bits. The integer part of delta0 is what wrapped phases hide.
        long delta1 = ( delta0 + int.MaxValue ) & ( ~( long )uint.MaxValue );
        W0 += ( long )m_matr[i, m_NF] * delta1;
        if( statidx >= 0 )
        {
          // Residual fraction in [0, 0.5]. err0 takes the largest over all but the last row, and
          // err1 takes the last row.
          double err = Math.Abs( ((double)( delta0 - delta1)) / 0x100000000L );
          m_sumerr[statidx, i] += err * err;
          if( err >= 0.4 )
            m_sumerr[ statidx, i + m_NF ] ++;
          if( i < m_NF - 2 )
            err0 = Math.Max( err0, err );
          else
            err1 = err;
        }
      }
      if( statidx >= 0 )
        m_sumerr[statidx, m_NF-1] ++;
      // Example with coeff 10 and 11 and row [11,-10,-21]: phases 0.5 and 0.65 give delta0 -1 and
      // W0 = 5 + 7.15 + 21 = 33.15 cycles, so X0 = 33.15/221 = 0.15.
      double X0 = W0 / ( double )( ( ( long )m_D << 32 ) );
      // Adds the whole number that brings X0 closest to ctr, since X0 is known only modulo 1.
      return X0 + Math.Round( ctr - X0 );
    }

    /// <summary>
    /// Uses centre 0.5, so the result lies near [0,1), and records into statistics row 0.
    /// </summary>
    public double GetSyntPhase( int[] m_phx, out double err0, out double err1 )
    {
      return GetSyntPhase( m_phx, 0.5, 0, out err0, out err1 );
    }

    /// <summary>
    /// Calculates disparity in the initial frequency scale from the vector of phase differences
    /// </summary>
    /// <param name="dphase">Vector of differences of measured phases</param>
    /// <returns>Disparity</returns>
    public double GetDPhase( int[] dphase )
    {
      // Weighted projection of the phase differences onto m_coeff, scaled by 1/(D·2^32).
      double tmp = 0;
      for( int i = 0; i < m_NF; i++ )
        tmp += ( double )dphase[i] * ( double )m_coeff[i] * m_weight[i];
      return tmp / m_D / ( ( double )0x100000000L );
    }

    /// <summary>
    /// Calculates and accumulates the distance difference between the selected
    /// distance row and measurement data
    /// </summary>
    /// <param name="phase">Measurement data</param>
    /// <param name="sph">Value in the selected distance row</param>
    /// <returns>The sum of square deviations in the scale of the first frequency</returns>
    public double GetErr( int[] phase, double sph )
    {
      double sum = 0;
      for( int i = 0; i < m_NF; i++ )
      {
        // Per-frequency residual in cycles, wrapped to the nearest integer before squaring, so the
        // result does not change when whole cycles are added.
        double di = phase[i] / ( double )0x100000000L - sph * m_coeff[i];
        sum += norlania.lib.math.MyMath.sqr( di - Math.Round( di ) );
      }
      return sum;
    }

    public double GetMinErr()
    {
      return m_MinErr;
    }

    /// <summary>
    /// For each row, it evaluates the GetErr sum that zero phases would give at sph = last column /
    /// D, and keeps the smallest. With row last -21 and D 221 the value is about 0.0045.
    /// </summary>
    private void SetMinErr()
    {
      m_MinErr = double.MaxValue;
      for( int i = 0; i < m_NF - 1; i++ )
      {
        double tmp = ( double )m_matr[i, m_NF] / ( double )m_D;
        double sum = 0;
        for( int i1 = 0; i1 < m_NF; i1++ )
        {
          double D1 = tmp * m_coeff[i1];
          sum += norlania.lib.math.MyMath.sqr( D1 - Math.Round( D1 ) );
        }
        if( sum < m_MinErr )
          m_MinErr = sum;
      }
    }

    /// <summary>
    /// disp needs NF entries; each wrapped residual is divided by its multiplier to express it in
    /// synthetic-phase units.
    /// </summary>
    public void Disparity( int[] phase, double sph, double[] disp )
    {
      for( int i = 0; i < m_NF; i++ )
      {
        double deltai = phase[i] / ( double )0x100000000L - sph * m_coeff[i];
        disp[i] = ( deltai - Math.Round( deltai ) ) / m_coeff[i];
      }
    }

    /// <summary>
    /// Calculates the "optimal" composition of input frequencies in the form of a synthetic frequency
    /// with accuracy level of distance determination (0.1 mm, for example)
    /// </summary>
    /// <param name="freqs">Input frequency vector (f0 to fn)</param>
    /// <param name="fmin">The minimum frequency value defined by hardware.</param>
    /// <param name="rcoeff">Output vector of multipliers achieving optimal composion</param>
    /// <param name="mcoeff">Output vector of integer frequency multipliers</param>
    /// <returns>Synthetic frequency</returns>
    public static double GetSyntFreq( double[] freqs, double fmin, int[] rcoeff, int[] mcoeff )
    {
      int N = freqs.Length;
      int i, j;
      // Zero fmin selects the smallest frequency or nonzero pairwise difference. For 10 and 11
      // that is 1, so mcoeff becomes 10 and 11.
      if( fmin == 0 )
      {
        fmin = freqs[0];
        for( i = 1; i < N; i++ )
        {
          fmin = Math.Min( freqs[i], fmin );
          for( j = 0; j < i; j++ )
          {
            double di = freqs[i] - freqs[j];
            if( di != 0 )
              fmin = Math.Min( fmin, Math.Abs( di ) );
          }
        }
      }
      for( i = 0; i < N; i++ )
        mcoeff[i] = norlania.lib.math.MyMath.IRound( freqs[i] / fmin );
      // Each row starts as the identity plus mcoeff in the last column. Row operations keep each
      // row's last column equal to its first N entries dotted with the original mcoeff.
      int[,] matr = new int[N, N + 1];
      for( i = 0; i < N; i++ )
      {
        matr[i, i] = 1;
        matr[i, N] = mcoeff[i];
      }
      int n = N;
      // Euclid-style loop: it sorts smaller nonzero last columns upward, zeroes a value divisible
      // by an earlier row's value, or subtracts a multiple of the previous row. It ends when one
      // nonzero row remains. For 10 and 11, row [1,0,10] and row [0,1,11] reduce to [-1,1,1].
      while( n > 1 )
      {
        for( i = 0; i < n; i++ )
          for( j = 0; j < i; j++ )
            if( matr[i, N] != 0 )
              if( matr[j, N] == 0 || matr[j, N] > matr[i, N] )
                for( int k = 0; k <= N; k++ )
                {
                  int tmp = matr[i, k];
                  matr[i, k] = matr[j, k];
                  matr[j, k] = tmp;
                }
        for( i = n - 1; i > 0; i-- )
          if( matr[i, N] == 0 )
            n = i;
          else
          {
            for( j = 0; j < i; j++ )
              if( matr[i, N] % matr[j, N] == 0 )
              {
                matr[i, N] = 0;
                break;
              }
            if( matr[i, N] != 0 )
            {
              int di = matr[i, N] / matr[i - 1, N];
              for( int k = 0; k <= N; k++ )
                matr[i, k] -= matr[i - 1, k] * di;
            }
          }
      }
      // d is the common divisor that row 0 reached; the multipliers are divided by it. rcoeff is
      // minus row 0, so rcoeff·mcoeff = -1. For 10 and 11, rcoeff is [1,-1].
      int d = matr[0, N];
      double v1 = 0;
      double v2 = 0;
      for( i = 0; i < N; i++ )
      {
        mcoeff[i] /= d;
        rcoeff[i] = -matr[0, i];
        v1 += freqs[i] * freqs[i];
        v2 += mcoeff[i] * mcoeff[i];
      }
      // Least-squares base frequency for freqs ≈ base·mcoeff; for 10 and 11 it returns 1.
      return Math.Sqrt( v1 / v2 );
    }

    /// <summary>
    /// Calculates the matrix of coefficients used to resolve ambiguity
    /// </summary>
    /// <param name="freqs">Input vector of modulation frequencies (fn-1, fn)</param>
    /// <param name="fmin">The minimum frequency value defined by hardware.</param>
    private void FindMatrix( double[] freqs, double fmin )
    {
      int[] r_coeff = new int[m_NF];
      m_coeff = new int[m_NF];
      m_MinFreq = GetSyntFreq( freqs, fmin, r_coeff, m_coeff );
      // Half the wavelength of the synthetic frequency, with 2.99792458E+8 as the numerator.
      m_LAmb = 2.99792458E+8 / m_MinFreq / 2;
      m_matr = new int[m_NF, m_NF + 1];
      double[] ma = new double[m_NF];
      m_D = 0;
      int i;
      for( i = 0; i < m_NF; i++ )
        m_D += m_coeff[i] * m_coeff[i] * m_weight[i];

      int nm = 0;
      // Row i is coeff[i]·r_coeff plus the unit vector i, so its dot product with m_coeff is
      // coeff[i]·(-1) + coeff[i] = 0. All-zero rows are not counted in nm.
      for( i = 0; i < m_NF; i++ )
      {
        double tmp = 0;
        int k;
        for( k = 0; k < m_NF; k++ )
        {
          m_matr[nm, k] = m_coeff[i] * r_coeff[k];
          if( i == k )
            m_matr[nm, k]++;
          tmp += ( double )( m_matr[nm, k] * m_matr[nm, k] ) / m_weight[k];
        }
        m_matr[nm, m_NF] = -m_coeff[i] * m_weight[i];
        ma[nm] = tmp;

        bool zf = true;
        for( k = 0; k < m_NF; k++ )
          if( m_matr[nm, k] != 0 )
            zf = false;
        if( !zf )
          nm++;
      }

      bool ch;
      // Size reduction: when a row's weighted overlap with a row at least as long exceeds half the
      // shorter length, it subtracts the rounded multiple. The subtracted multiple is moved into
      // the shorter row's last column, and rows that become zero are dropped. For 10 and 11 both
      // rows are [11,-10] and reduce to [11,-10,-21].
      do
      {
        ch = false;
        for( int n1 = 0; n1 < nm; n1++ )
          for( int n2 = 0; n2 < nm; n2++ )
          {
            double maC = ma[n1];
            if( n1 == n2 || ma[n2] < maC )
              continue;
            double over = 0;
            int k;
            for( k = 0; k < m_NF; k++ )
              over += ( double )( m_matr[n1, k] * m_matr[n2, k] ) / m_weight[k];
            if( Math.Abs( over ) <= maC / 2 )
              continue;
            int q = norlania.lib.math.MyMath.Round( ( double )over / maC );
            for( k = 0; k < m_NF; k++ )
              m_matr[n2, k] -= q * m_matr[n1, k];
            m_matr[n1, m_NF] += q * m_matr[n2, m_NF];
            double ma2 = 0;
            for( k = 0; k < m_NF; k++ )
              ma2 += ( double )( m_matr[n2, k] * m_matr[n2, k] ) / m_weight[k];
            ma[n2] = ma2;
            //Zero found, let's reduce nm from now on
            if( ma2 == 0 )
            {
              nm--;
              for( k = 0; k <= m_NF; k++ )
                m_matr[n2, k] = m_matr[nm, k];
              ma[n2] = ma[nm];
              n2--; // The line number nm was moved to n2 and should be checked
            }
            ch = true;
          }
      } while( ch );
    }

    /// <summary>
    /// Writes the setup, the matrix, three consistency checks and, when accumulated, per-index
    /// statistics.
    /// </summary>
    public void PrintResult( System.IO.TextWriter tw )
    {
      tw.WriteLine( "NF={0}, LAmb={1:F0}, D={2}", m_NF, m_LAmb, m_D );
      string line = "Coeffs:";
      int i;
      for( i = 0; i < m_NF; i++ )
        line += " " + m_coeff[i];
      tw.WriteLine( line );
      tw.WriteLine( "Matrix:" );
      for( i = 0; i < m_NF - 1; i++ )
      {
        line = "";
        for( int j = 0; j <= m_NF; j++ )
          line += m_matr[i, j] + " ";
        tw.WriteLine( line );
      }
      // Test that we have everything right
      bool error = false;
      // Check 1: every used row must be orthogonal to m_coeff.
      for( i = 0; i < m_NF - 1; i++ )
      {
        int sum = 0;
        for( int j = 0; j < m_NF; j++ )
          sum += m_coeff[j] * m_matr[i, j];
        if( sum != 0 )
        {
          tw.WriteLine( "Error 1 in line {0}: p={1}", i, sum );
          error = true;
        }
      }
      // Check 2 needs each column sum divisible by D, and check 3 needs those quotients dotted
      // with m_coeff to equal 1. For [11,-10,-21] the quotients are -1 and 1, so 10·(-1) + 11·1 =
      // 1.
      int scoef = 0;
      for( i = 0; i < m_NF; i++ )
      {
        int sum = m_coeff[i];
        for( int j = 0; j < m_NF - 1; j++ )
          sum += m_matr[j, i] * m_matr[j, m_NF];
        if( sum % m_D != 0 )
        {
          tw.WriteLine( "Error 2 in column {0}: d={1}", i, sum );
          error = true;
        }
        scoef += m_coeff[i] * ( sum / m_D );
      }
      if( scoef != 1 )
      {
        tw.WriteLine( "Error 3: SC={0}", scoef );
        error = true;
      }
      if( !error )
        tw.WriteLine( "Matrix is OK" );
      if( m_sumerr != null )
      {
        bool seheader = false;
        for( int i1 = 0; i1 < LSTAT; i1++ )
        {
          // Column NF-1 holds the call count for this statistics row, so rows never used are
          // skipped.
          int num = norlania.lib.math.MyMath.IRound( m_sumerr[i1, m_NF - 1] );
          if( num != 0)
          {
            if( !seheader )
            {
              tw.WriteLine( "Statistics:" );
              seheader = true;
            }
            if( melvania.lib.HWEnv.HWDebugging.Verbose )
            {
              // The label shows the index times 10. It is followed by the RMS residual per row and
              // the share of calls whose residual reached 0.4.
              string str = string.Format( "#extInf A: {0} N:{1}", i1 * 10, num );
              for( int j = 0; j < m_NF - 1; j++ )
              {
                double err = Math.Sqrt( m_sumerr[i1, j] / num );
                str += string.Format( " {0:F4}", err );
              }
              str += " Ovfl:";
              for( int j = 0; j < m_NF - 1; j++ )
              {
                double err = m_sumerr[i1, j + m_NF] / num;
                str += string.Format( " {0:F4}", err );
              }
              tw.WriteLine( str );
            }
          }
        }
      }
    }
  }
}
