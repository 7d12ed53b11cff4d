/*
 * Fits corrections for a spherical ray deflector from matched markers by weighted linear least
 * squares. MFExtraSphCorr accumulates solved corrections, and MFDeflCalibr.SetSphMarkersExtra
 * applies them to recompute each found marker's 3D point before alignment. StepCalibrate aligns
 * the marker set through PrintStat, then feeds each accepted marker that has no unaccepted
 * conjugate into a DeflCalibr as one observation, and returns the solved SphericalRICorr, which
 * can be folded into MFExtraSphCorr before the next pass. DeflCalibr fixes its column layout in
 * the constructor from the flags, adds three equation rows per point, and solves in GetCalibr,
 * which also fits the distance table when enabled.
 */
using System;
using melvania.CorrLib;
using melvania.processing.markers.align;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers;
using System.Collections;
using melvania.lib.Gen;
using System.IO;

namespace melvania.scanProc.calibrationLib {

  /// <summary>
  /// The class used to find calibration of marker finding facility -- 
  /// 
  /// </summary>
  public class MFExtraSphCorr {
    /// <summary>
    /// Running totals of solved corrections: DAX shifts the axis angle, DR the distance, and DPan
    /// holds cosine/sine coefficients for pan harmonics 1 to 3, cos at even and sin at odd index.
    /// </summary>
    public double DAX;
    public double DR;
    public double[] DPan=new double[6];
    public DistDistCorrStruct DDCorr=new DistDistCorrStruct();

    /// <summary>
    /// Adds one solved step onto the totals, so repeated calls compose successive passes; a null
    /// DDCorr leaves the distance table as it is.
    /// </summary>
    public void AddFromSphCorr(SphericalRICorr corr) {
      DAX+=corr.AX;
      DR+=corr.R;
      for(int q=0;q<DPan.Length;q++)
        DPan[q]+=corr.DPan[q];
      if(corr.DDCorr!=null)
        DDCorr.AddCorr(corr.DDCorr);
    }
    /// <summary>
    /// Distance correction at range r: the constant offset plus the table value for that range.
    /// </summary>
    public double GetDCorr(double r) {
      return DR+DDCorr.GetCorr(r);
    }
  }

  public class MFDeflCalibr {
    private SphericalRayDeflector Defl;
    private TextWriter Log;
    private MFExtraSphCorr Extra;
    /// <summary>
    /// Flags passed through to DeflCalibr to choose which unknown groups are solved; ChDD only
    /// takes effect in linear steps.
    /// </summary>
    private bool ChDefl,ChDD,FFourier,FFourierPan,FindExc;
    /// <summary>
    /// Start and step for the fitted distance table; both stay 0 until SetDCorrData is called.
    /// </summary>
    private int DDStart, DDStep;

    public MFDeflCalibr(SphericalRayDeflector defl,MFExtraSphCorr _extra,bool _chDefl,bool _chDD,bool _ffourier,bool _ffourierPan,bool _findExc,TextWriter log) {
      Defl=defl;
      Log=log;
      Extra = _extra;
      ChDefl=_chDefl; ChDD=_chDD; FFourier=_ffourier; FFourierPan=_ffourierPan;FindExc=_findExc;
    }

    public void SetDCorrData(DistDistCorrStruct _ddcorr) {
      if(_ddcorr==null) {
        // With no existing table, start 0 and step 51000 are used.
        DDStart=0; DDStep=51000;
      }
      else {
        DDStart=_ddcorr.CStart; DDStep=_ddcorr.CStep;
      }
    }


    /// <summary>
    /// Only markers with status at or above STATUS_BADNORMAL are recomputed; the rest keep their
    /// Point3D.
    /// </summary>
    public static  void SetSphMarkersExtra(MarkersCorrSet mset,SphericalRayDeflector rays,MFExtraSphCorr ext) {
      foreach(MarkerCorr mk in mset.Markers) {
        if(mk.status>=MarkerCorr.STATUS.STATUS_BADNORMAL){
          VD3 ps=mk.MFound.PointSph;
          double _prd=2.3406689268274554e-8;
          double pan=207.1261234567901;
          double corrpan=ps.X;
          // With six DPan entries this adds harmonics 1 to 3 of the pan coordinate, each term
          // scaled by the pan constant.
          for(int k=0;k<ext.DPan.Length/2;k++)
            corrpan+=pan*(ext.DPan[2*k]*Math.Cos((ps.X*_prd)*(k+1))+ext.DPan[2*k+1]*Math.Sin((ps.X*_prd)*(k+1)));
          double axc=ps.Y+ext.DAX;
          // Both angles are rounded to integers before the lookup, while the distance stays
          // fractional and gets DR plus the table correction for its own range.
          mk.MFound.Point3D = rays.GetPointByFS(MyMath.IRound(axc),MyMath.IRound(corrpan),ps.Z+ext.GetDCorr(ps.Z));
        }
      }
    }

    public MarkerStat PrintStat(MarkersCorrSet mset,TextWriter log,bool useBase,bool LimitNorm) {
      // Corrections are applied first, so the alignment below works on corrected points.
      SetSphMarkersExtra(mset,Defl,Extra);
      // Without useBase the base is rebuilt from dual markers before aligning.
      if(!useBase)
        mset.SetBaseByDual();
      bool loadstat=MarkersAlign.DoSmartAlign(mset,true,LimitNorm);
      // A failed alignment yields null, which StepCalibrate passes on.
      if(!loadstat)
        return null;
      log.WriteLine("{0} markers, lim={1:F6}",mset.NGoodMarkers(),mset.ddmax);
      // Only accepted markers' differences reach the returned stat; the other markers above
      // STATUS_BADNORMAL go to stat1.
      MarkerStat stat=new MarkerStat(), stat1=new MarkerStat();
      foreach(MarkerCorr mk in mset.Markers) {
        if(mk.status>=MarkerCorr.STATUS.STATUS_BADNORMAL){
          MarkerDiff md= new MarkerDiff(mk.MFound.Point3D, mk.MGiven.Point3D,  (MyMath.IRound(mk.MGiven.PointSph.Y)>=0));
          if(mk.status==MarkerCorr.STATUS.STATUS_ACCEPTED){
            stat.AddMarkerDiff(ref md);
          }
          else{
            stat1.AddMarkerDiff(ref md);
          }
        }
      }
      return stat;
    }

    public SphericalRICorr StepCalibrate(MarkersCorrSet mset,bool qlinear,bool useBase,bool verb) {
      // PrintStat also runs the alignment that sets each marker's status, which the loop below
      // depends on.
      MarkerStat stat = PrintStat(mset,Log,useBase,true);
      if(stat==null)
        return null;
      // The distance table is fitted only when ChDD is set and this step is linear.
      DeflCalibr calibr = new DeflCalibr(qlinear,Defl.PanInverted,Defl.MirrorInverted,
        ChDefl, ChDD && qlinear,FFourier,FFourierPan,useBase,FindExc);
      calibr.SetDCorrData(DDStart,DDStep);
      double sdd=0; int cnt=0;
      foreach(MarkerCorr mk in mset.Markers) {
        if(verb && mk.status!=MarkerCorr.STATUS.STATUS_ACCEPTED) {
          MarkerAA mf = mk.MFound;
          LogWin.Default.LogMaint.WriteLine("Rejected: {0} status={1}, Amp={2:F2}, Angle={3:F2}, Dist={4:F0} Qual={5:F4}",
            mf.Name,mk.status,mf.AvgAmp/65536.0, mf.NormAngle*180.0/Math.PI,mf.Point3D.Length(), mf.qual);
        }
        // Markers whose base name begins with '&' never contribute.
        if(mk.status>=MarkerCorr.STATUS.STATUS_BADNORMAL && mk.MBase.Name[0]!='&') {
          bool mirror;
          MarkerCorr mk1=mset.GetConjugate(mk,out mirror);
          // hasDual is true only when a conjugate exists and was not accepted; an accepted marker
          // with such a conjugate is left out.
          bool hasDual=(mk1!=null) && mk1.status!=MarkerCorr.STATUS.STATUS_ACCEPTED;
          if(mk.status==MarkerCorr.STATUS.STATUS_ACCEPTED && !hasDual ) {
          sdd+=mk.MFound.Point3D.Dist2(mk.MGiven.Point3D); cnt++;
            VD3 scan0 = mk.MFound.Point3D;
            VD3 targ0 = mk.MGiven.Point3D;

            // Both points are remapped to (X, Z, −Y), the frame DeflCalibr works in; the weight
            // 1/|scan| gives distant markers less influence.
            scan0 = new VD3(scan0.X,scan0.Z,-scan0.Y);
            targ0 = new VD3(targ0.X,targ0.Z,-targ0.Y);


            calibr.AddPoint(scan0
              ,targ0, 1.0/Math.Sqrt(scan0.Length2()), mk.MFound.PointSph);
          }
        }
      }
      // RMS found-to-given distance over the points used; with none, 0/0 makes the logged value
      // NaN.
      LogWin.Default.LogMaint.WriteLine("SDErr={0:F2}, nmrk={1}",
        Math.Sqrt(sdd/cnt),cnt);
      return calibr.GetCalibr();
    }

    // for checking calibration

    public static TextWriter CalibrationLog=null;
    /// <summary>
    /// Set by DeflCalibr.GetCalibr to the RMS range difference of the last distance-table fit.
    /// </summary>
    public static double LastDDCorr;

    public static void SetCalibrationLog(TextWriter _tw) {
      CalibrationLog = _tw;
    }
    /// <summary>
    /// Must follow SetCalibrationLog; with no log set, the Close call throws.
    /// </summary>
    public static void CloseCalibrationLog() {
      CalibrationLog.Close();
      CalibrationLog=null;
    }
  }

  class DeflCalibr {
    /// <summary>
    /// Fourier slots that receive the five linear unknowns in Fourier mode, in column order.
    /// </summary>
    private int[] FourierLinMap = { 10, 11, 12, 20, 22 };

    /// <summary>
    /// Normal-equation accumulator; each row given to AddLine has ND coefficients plus the
    /// right-hand side at index ND.
    /// </summary>
    private SQMatr Matr;
    private double[] lineX;
    private double[] lineY;
    private double[] lineZ;
    private bool FindLinear;
    private bool FindExc;
    private bool FindAngular;
    private bool QInverted;
    private double SInverted;
    private bool MInverted;
    bool FindFourier, FindFourierPan,UseBase, FindDD;
    private int DPanLen;
    /// <summary>
    /// First column of each unknown group, set in the constructor and shared by AddPoint and
    /// GetCalibr.
    /// </summary>
    private int _iAng, _iLin, _iExc, _iFPan;
    private int ND;
    private int DDStart, DDStep;
    private ArrayList m_ddpairs;
    
    /// <summary>
    /// Columns 0–5 are translation and linearised rotation in every mode. Example without Fourier,
    /// with chDefl, useBase, findExc and findLinear: 6 is the distance offset, angular 7–11, linear
    /// 12–15, DPan 16–21, ND=22. With Fourier, linear and pan Fourier on but findExc off: angular
    /// 6–15, linear 16–20, DPan 21–22, pan Fourier 23–30, ND=31.
    /// </summary>
    public DeflCalibr(bool findLinear, bool qinv, bool minv,bool chDefl,bool chDD,bool ffourier ,bool ffourierPan,bool useBase,bool findExc) {
      FindFourier = ffourier && chDefl;
      FindFourierPan = FindFourier && ffourierPan;
      UseBase=useBase;
      FindLinear = findLinear && chDefl;
      FindExc = chDefl && useBase && findExc;
      FindAngular = chDefl;
      FindDD = chDD;
      QInverted = qinv;
      SInverted=qinv?-1:1;
      MInverted = minv;
      // DPanLen is 6 only when chDefl, useBase and findExc all hold, 2 for other chDefl runs and 0
      // without chDefl.
      DPanLen = FindExc?6:chDefl?2:0;
      int idx=6;
      // FindFourier implies chDefl, so FindAngular is set and _iAng reserved; here the distance
      // offset lives in the linear group instead of at index 6.
      if(FindFourier) {
        _iAng = idx; idx+=10;
        if(FindLinear){
          _iLin = idx; idx+=FourierLinMap.Length;
        }
        else if(UseBase){
          _iLin = idx; idx++;
        }
        _iExc = idx; idx+=DPanLen;
        if(FindFourierPan){
          _iFPan = idx; idx+=8;
        }
      }
      else{
        // Index 6 is reserved for the distance offset only with a base.
        if(UseBase)
          idx=7;
        if(FindAngular){
          _iAng = idx; idx+=UseBase?5:4;
        }
        if(FindLinear){
          _iLin = idx; idx+=4;
        }
        _iExc = idx;
        idx+=DPanLen;
      }
      ND=idx;
      Matr=new SQMatr(ND);
      lineX= new double[ND+1];
      lineY= new double[ND+1];
      lineZ= new double[ND+1];
      if(FindDD)
        m_ddpairs=new ArrayList();
    }

    internal void SetDCorrData(int _ddStart, int _ddStep) {
      DDStart=_ddStart;
      DDStep=_ddStep;
    }


    internal void AddPoint(VD3 __scan,VD3 __targ,double w,VD3 __sph) {
      VD3 scan = __scan;
      VD3 targ=__targ;
      VD3 sph = __sph;

      double MSign=1;
      if(!FindFourier) {
        // Mirror inversion negates X and Z of both points and the axis coordinate, and MSign flips
        // the axis-angle column; Fourier mode skips this.
        if(MInverted){
          scan.X=-scan.X;scan.Z=-scan.Z;
          targ.X=-targ.X;targ.Z=-targ.Z;
          sph.Y=-sph.Y;
          MSign=-1;
        }
      }

      double sx=scan.X, sy=scan.Y, sz=scan.Z;
      // The right-hand side is target minus scan, so the solved unknowns move scan points toward
      // targets.
      lineX[ND] = targ.X-sx;
      lineY[ND] = targ.Y-sy;
      lineZ[ND] = targ.Z-sz;
      MyMath.pyth(lineX[ND],lineY[ND],lineZ[ND]);

      // Every row is cleared on each call, so columns a mode does not fill stay zero.
      for(int _i=0;_i<ND;_i++)
        lineX[_i]=lineY[_i]=lineZ[_i]=0;
      lineX[0]=1;
      lineY[1]=1;
      lineZ[2]=1;
      // Columns 3–5 are the cross product of the scan point with each unit axis, the linearised
      // rotation terms.
      lineY[3]=sz; lineZ[3]=-sy;
      lineZ[4]=sx; lineX[4]=-sz;
      lineX[5]=sy; lineY[5]=-sx;

      double len= Math.Sqrt(sx*sx+sy*sy+sz*sz);
      double ex=sx/len, ey=sy/len, ez=sz/len;

      double ax = 4.272282972352698e7;
      double axr = sph.X/ax;
      double axamds = sph.Y/ax;
      double a3drds = 2.3406689268274554e-8;
      double yaxis = MyMath.IRound(sph.Y)>=0?1:-1;
      double sqx = Math.Sqrt(sx*sx+sz*sz);
      // dmx is the horizontal radius, negative when the rounded axis coordinate is negative; a
      // point with sx and sz both zero makes it 0 and the columns divided by it infinite or NaN.
      double dmx = sqx*yaxis;
      double ddmdx = -sx/dmx*sy;
      double ddmdy = dmx;
      double ddmdz = -sz/dmx*sy;
      double c3drds=a3drds;
      double cpdrds = 0.004827976226806641;
      double DCorrMult = c3drds/cpdrds;


      double dist;
      if(FindDD) {
        dist=targ.Length();
        // Each pair is scan range and the target-minus-scan range difference, used later for the
        // distance table.
        m_ddpairs.Add(new double[] {len,dist-len});
      }

      if(!FindFourier) {
        if(UseBase) {
          // Radial unit vector column; its unknown is read back as res.R.
          lineX[6]=ex; lineY[6]=ey; lineZ[6]=ez;
        }

        if(FindAngular){
          // Angular offsets 0–4 map in GetCalibr to AX, MA, RDX, RDY and, with a base, MAA.
          lineX[_iAng] = c3drds*ddmdx*MSign; // DAX
          lineY[_iAng] = c3drds*ddmdy*MSign;
          lineZ[_iAng] = c3drds*ddmdz*MSign;
          if(UseBase){
            lineX[_iAng+4] = cpdrds*sy*sz/dmx;
            lineZ[_iAng+4] = -cpdrds*sy*sx/dmx;
          }
          lineX[_iAng+1] = -cpdrds*2*len*sz/dmx;
          lineZ[_iAng+1] = cpdrds*2*len*sx/dmx;
        }

        if(FindLinear){
          // Linear offsets 0–3 map to MirrorPos, RSX, RSY and MAS.
          lineX[_iLin] = -sz/dmx-ex;
          lineY[_iLin] = -ey;
          lineZ[_iLin] = sx/dmx-ez;
          lineX[_iLin+3] = -sx/dmx; lineY[_iLin+3] = 0;
          lineZ[_iLin+3] = -sz/dmx;
        }


        // Pair j holds the cos and sin of harmonic j+1, in the same cos-then-sin order DPan is
        // read in SetSphMarkersExtra.
        for(int i = DPanLen/2, j=0; j<i; j++){
          double sinX=Math.Sin(axr*(j+1));
          double cosX=Math.Cos(axr*(j+1));
          lineX[_iExc+2*j]=-cpdrds*sz*cosX*SInverted;
          lineY[_iExc+2*j]=0;
          lineZ[_iExc+2*j]=cpdrds*sx*cosX*SInverted;
          lineX[_iExc+2*j+1]=-cpdrds*sz*sinX*SInverted;
          lineY[_iExc+2*j+1]=0;
          lineZ[_iExc+2*j+1]=cpdrds*sx*sinX*SInverted;
        }

        //  Panel shift equations
        double c45=Math.Sqrt(0.5);
        double c45m=-c45;
        double c45dsx=c45*sy/len;
        double c45dsz=-c45*dmx/len;
        // These are columns of I − 2nnᵀ for n=(c45m, c45dsx, c45dsz): the z column here and the y
        // column below, one per panel shift.
        double _rdmx=-2*c45m*c45dsz;
        double _rdmy=-2*c45dsx*c45dsz;
        double _rdmz=-2*c45dsz*c45dsz+1;

        if(FindAngular){
          // Dx shift
          lineX[_iAng+2] = -cpdrds*len*(_rdmx*sz+_rdmz*sx)/dmx;
          lineY[_iAng+2] = cpdrds*len*(_rdmy);
          lineZ[_iAng+2] = -cpdrds*len*(-_rdmx*sx+_rdmz*sz)/dmx;
        }
        if(FindLinear){
          lineX[_iLin+1] = -(_rdmx*sz+_rdmz*sx)/dmx;
          lineY[_iLin+1] = (_rdmy);
          lineZ[_iLin+1] = -(-_rdmx*sx+_rdmz*sz)/dmx;
        }

        _rdmx=-2*c45m*c45dsx;
        _rdmy=-2*c45dsx*c45dsx+1;
        _rdmz=-2*c45dsz*c45dsx;

        // Dy shift
        if(FindAngular){
          lineX[_iAng+3] = -cpdrds*len*(_rdmx*sz+_rdmz*sx)/dmx;
          lineY[_iAng+3] = cpdrds*len*(_rdmy);
          lineZ[_iAng+3] = -cpdrds*len*(-_rdmx*sx+_rdmz*sz)/dmx;
        }
        if(FindLinear){
          lineX[_iLin+2] = -(_rdmx*sz+_rdmz*sx)/dmx;
          lineY[_iLin+2] = (_rdmy);
          lineZ[_iLin+2] = -(-_rdmx*sx+_rdmz*sz)/dmx;
        }
      }
      else{
        double s1 = Math.Cos(axamds);
        double d1 = Math.Sin(axamds);
        // Basis 1, cos a, sin a, cos 2a, sin 2a of the axis coordinate, built with the
        // double-angle identities.
        double[] axFPan = { 1,s1,d1, s1*s1-d1*d1, s1*d1*2.0 };

        if(FindAngular){
          for(int q=0;q<5;q++){
          lineX[_iAng+q] = -DCorrMult*len*sz/dmx*axFPan[q];
          lineY[_iAng+q] = 0;
          lineZ[_iAng+q] = DCorrMult*len*sx/dmx*axFPan[q];
          lineX[_iAng+q+5] = -ddmdx*axFPan[q]*DCorrMult;
          lineY[_iAng+q+5] = -ddmdy*axFPan[q]*DCorrMult;
          lineZ[_iAng+q+5] = -ddmdz*axFPan[q]*DCorrMult;
        }
        }

        if(FindLinear){
          lineX[_iLin] = -sz/dmx;
          lineY[_iLin] = 0;
          lineZ[_iLin] = sx/dmx;
          lineX[_iLin+1] = -sz/dmx*s1+(ddmdx/len*d1);
          lineY[_iLin+1] = (ddmdy/len*d1);
          lineZ[_iLin+1] = sx/dmx*s1+(ddmdz/len*d1);
          lineX[_iLin+2] = -sz/dmx*d1-(ddmdx/len*s1);
          lineY[_iLin+2] = -(ddmdy/len*s1);
          lineZ[_iLin+2] = sx/dmx*d1-(ddmdz/len*s1);

          // Offset 3 is the radial unit vector; it lands in Fourier[20], which GetCalibr moves
          // into R.
          lineX[_iLin+3] = ex;
          lineY[_iLin+3] = ey;
          lineZ[_iLin+3] = ez;
          lineX[_iLin+4] = ex*d1-(ddmdx/len*s1);
          lineY[_iLin+4] = ey*d1-(ddmdy/len*s1);
          lineZ[_iLin+4] = ez*d1-(ddmdz/len*s1);
        }
        else if(UseBase) {
          lineX[_iLin] = ex;
          lineY[_iLin] = ey;
          lineZ[_iLin] = ez;
        }
        if(FindFourierPan){
          double s2=Math.Sin(axr);
          double c2=Math.Cos(axr);
          // cos, sin, cos 2·, sin 2· of the pan coordinate; offsets 0–3 and 4–7 apply them to two
          // direction patterns.
          double[] scc= { c2, s2, 2*c2*c2-1, 2*c2*s2 };

          for(int k=0;k<4; k++) {
            lineX[_iFPan+k]= -cpdrds*len*sz/dmx*scc[k];
            lineY[_iFPan+k]=0;
            lineZ[_iFPan+k]= cpdrds*len*sx/dmx*scc[k];
            lineX[_iFPan+k+4]= -ddmdx*scc[k]*DCorrMult;
            lineY[_iFPan+k+4]= -ddmdy*scc[k]*DCorrMult;
            lineZ[_iFPan+k+4]= -ddmdz*scc[k]*DCorrMult;
          }
        }
        for(int i = DPanLen/2, j=0; j<i; j++){
          double sinX=Math.Sin(axr*(j+1));
          double cosX=Math.Cos(axr*(j+1));
          lineX[_iExc+2*j]=-DCorrMult*sz*cosX*SInverted;
          lineY[_iExc+2*j]=0;
          lineZ[_iExc+2*j]=DCorrMult*sx*cosX*SInverted;
          lineX[_iExc+2*j+1]=-DCorrMult*sz*sinX*SInverted;
          lineY[_iExc+2*j+1]=0;
          lineZ[_iExc+2*j+1]=DCorrMult*sx*sinX*SInverted;
        }
      }
      // Each point adds three rows, one per axis, all with weight w.
      Matr.AddLine(lineX,w);
      Matr.AddLine(lineY,w);
      Matr.AddLine(lineZ,w);
    }

    public SphericalRICorr GetCalibr() {
      SphericalRICorr res = new SphericalRICorr();
      if(FindFourier) {
        // Clearing through index ND also zeroes the right-hand side, so each constraint row below
        // asks its single unknown to be zero.
        for(int _i=0;_i<=ND;_i++)
          lineX[_i]=0;
        if(FindAngular){
          // The 1E6 coefficient pins angular offset 2 near zero; offsets 3, 4, 8 and 9 are pinned
          // as well unless FindExc is set.
          lineX[_iAng+2]=1E6;
          Matr.AddLine(lineX,1);
          lineX[_iAng+2]=0;
        }
        if(!FindExc) {
        int[] indms = { 3, 4, 8, 9 }; // AMA, AMS  RDX, RDY
        foreach(int tti in indms) {
          int ii = _iAng+tti;
          lineX[ii] = 1E6;
          Matr.AddLine(lineX,1);
          lineX[ii]=0;
        }
        }
        Matr.Normalize();
        // Writes the normalised system to $$matr.txt in the working directory on every Fourier
        // solve.
        PrintSQMatr( "$$matr.txt" );
        Matr.GetBest(lineX);

        res.Fourier = new double[25];

        if(FindAngular){
          for(int i=0; i<5; i++)
            res.Fourier[i] = lineX[_iAng+0+i];
          for(int i=0; i<5; i++)
            res.Fourier[i+5] = lineX[_iAng+5+i];
        }

        if(FindLinear){
          for(int i=0; i<FourierLinMap.Length; i++)
            res.Fourier[FourierLinMap[i]] = lineX[_iLin+i]; 
          // Two slots are derived, not solved. Example: Fourier[11]=0.5, [12]=1, [22]=2 give
          // [17]=−0.5 and [16]=3.
          res.Fourier[17] = -res.Fourier[11];
          res.Fourier[16] = res.Fourier[12]+res.Fourier[22];
          }
        else if(UseBase)
          res.Fourier[20]=lineX[_iLin];

        // panels
        for(int i=0; i<6; i++) {
          // Entries beyond DPanLen are 0; with DPanLen 2 only the first harmonic pair is solved.
          res.DPan[i] = i<DPanLen?lineX[_iExc+i]:0;
        }
        // R and AX move out of the Fourier array and their slots are zeroed; AX is Fourier[5] with
        // sign reversed, times the pan constant.
        res.R = res.Fourier[20];
        res.Fourier[20]=0;
        res.AX= - res.Fourier[5]*207.1261234567901;
        res.Fourier[5]=0;

        if(FindFourierPan){
          res.FourierPan = new double[8];
          for(int i=0; i<8; i++)
            res.FourierPan[i]=lineX[_iFPan+i];
        }
      }
      else {
        Matr.GetBest(lineX);
        if(UseBase){
          res.R = lineX[6];
        }
        if(FindAngular){
          res.AX = lineX[_iAng];
          res.MA = lineX[_iAng+1];
          res.RDX = lineX[_iAng+2];
          res.RDY = lineX[_iAng+3];
          if(UseBase){
            res.MAA = lineX[_iAng+4];
          }
        }
        if(FindLinear){
          res.MirrorPos = lineX[_iLin];
          res.RSX = lineX[_iLin+1];
          res.RSY = lineX[_iLin+2];
          res.MAS = lineX[_iLin+3];
        }

        // panels
        for(int i=0; i<6; i++) {
          res.DPan[i] = i<DPanLen?lineX[_iExc+i]:0;
        }
      }

      if(FindDD) {
        int cnt=m_ddpairs.Count;
        double s=0;
        foreach(double[] par in m_ddpairs)
          s+=par[1]*par[1];
        // The outlier cut is the larger of 1000 and three times the RMS. Example: nine differences
        // of 0 and one of 3000 give RMS about 949 and a cut about 2846, so the 3000 pair is
        // dropped.
        double std=Math.Sqrt(s/cnt);
        s=Math.Max(1000,std*3);
        double[,] pars = new double[cnt,2];
        int rp=0;
        foreach(double[] par in m_ddpairs)
        {
          if(Math.Abs(par[1])<s) {
            pars[rp,0] = par[0];
            // The solved offset R is subtracted, so the table holds only the range-dependent part.
            pars[rp,1]=par[1]-res.R;
            rp++;
          }
        }
        MFDeflCalibr.LastDDCorr = std;
        // Only the first rp rows of pars are filled and passed.
        int[] ss=HelpDistDist.FillDDTbl(pars,rp,DDStart,DDStep);
        res.DDCorr = new DistDistCorrStruct(DDStart,DDStep,ss);
        HelpDistDist.Smooth(res.DDCorr.Tbl, res.DDCorr.NPoints);
      }
      return res;
    }

    private void PrintSQMatr(string fn) {
      StreamWriter sw = new StreamWriter ( fn );		
      sw.WriteLine("M:=matrix({0},{0},[",ND,ND);
      // Matr.Matr is read row-major with stride ND+1, the last column being the right-hand side,
      // printed separately as VFree.
      double[] d = Matr.Matr;
      {
        string s = ""; 
        for( int i = 0 ; i < ND ; i ++ ){
          s = "";
          for( int j = 0 ; j < ND ; j ++ ){
            // A comma precedes every element but the first, so all rows form one flat list across
            // lines.
            if( i+j != 0 )
              s = s + ",";
            s = s + d[ i * (ND+1) + j ].ToString("G12");
          }
          sw.WriteLine(s);
        }
        sw.WriteLine("]);");
        s="VFree:=[";
        for( int j = 0 ; j < ND ; j ++ ){
          if(  j != 0 )
            s = s + ",";
          s = s + d[ j * (ND+1) + ND ].ToString("G12");
        }
        sw.WriteLine(s+"]);");
        d = Matr.VNorm;
        // VNorm is printed only when non-null.
        if(d!=null){
          s="V:=[";
          for( int j = 0 ; j < ND ; j ++ ){
            if(  j != 0 )
              s = s + ",";
            s = s + d[j].ToString("G12");
          }
          sw.WriteLine(s+"];");
        }
      }

      sw.Close();
    }

  
  }


}
