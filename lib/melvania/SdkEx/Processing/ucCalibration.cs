/*
 * Lets an operator calibrate a scanner against the scan currently being processed. UpdateProject
 * binds the scan's helper, scan and scene and enables the calibration buttons. Most calibration
 * handlers first check that a ZENDENIX name is known and a marker file exists. They then build a
 * fresh Calibrator from the current checkbox state, have it write a new .zendenix whose name is
 * the current one with its trailing number increased, and then register that file with the
 * scanner. SetMaintRef must run before any handler builds a Calibrator, because the marker
 * callbacks come from that reference. Settings travel to and from a "Calibration" preferences
 * section through SyncUp and SyncDown.
 */
using System;
using System.Text;
using System.Windows.Forms;

using melvania.lib.Winc;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using SysaVio;

using melvania.CorrLib;
using melvania.sc.InitModules;
using melvania.sc.RalvivikBridge;
using melvania.lib.RelPRV;

using melvania.processing.mflib.project;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.work;
using melvania.processing.markers;
using norlania.lib.math.geom;
using System.IO;
using melvania.scanProc.calibrationLib;
using melvania.DxExport;


namespace melvania.SdkEx.Processing
{
  public partial class ucCalibration : UserControl
  {
      /// <summary>
      /// These fields stay null until _UpdateProject runs. Most calibration buttons start disabled
      /// in the designer and are enabled only there.
      /// </summary>
      MFHelper m_HProj= null;                       //  Рабочий объект
      MFScan m_Proj = null;                       //  Текущий размеченный сканНа КОТОРОМ МЫ РАБОТАЕМ
      MFScene m_Scene = null;
      /// <summary>
      /// Decides whether amplitude calibration is offered, and whether the "Process Scan to
      /// activate" hint is shown.
      /// </summary>
      bool m_ProjComputed;
      /// <summary>
      /// Taken from the scanner environment when a project is bound. A null value makes
      /// CheckZENDENIX refuse every calibration that writes a ZENDENIX.
      /// </summary>
      string m_ZENDENIXName;
      string m_ScanPath;
      const string INCOMPLETE = "Incomplete";    
      const string WAITCALIBR = "Awaiting AmpCorr";
      const string READYCALIBR = "Ready for Auto";  
      const string CALIBRATED = "Calibrated";
      /// <summary>
      /// Set through SetMaintRef. MakeCalibrator and the amplitude handler read it without a null
      /// check.
      /// </summary>
      private ucMaint m_ucMaint;

      public ucCalibration()
    {
        InitializeComponent();
    }

      public string Operator{
          get { return m_tbOperator.Text; }
      }

      public string WorkPlace
      {
          get { return m_tbWorkPlace.Text; }
      }

    #region ReferencedData
    
    /// <summary>
    /// Hands the scan to _UpdateProject through InvHelper.Call, packed as the only element of an
    /// object array.
    /// </summary>
    public void UpdateProject(ISingleScan _scp)
    {
      InvHelper.Call(this, new Thread2ThreadCall(_UpdateProject), new object[] { _scp });
    }

    public void _UpdateProject(params object[] list)
    {
      // The cast to SingleScan needs the concrete type, because Computed is read from it, not from
      // the interface.
      ISingleScan _scp =(ISingleScan)list[0];
      SingleScan zz=(SingleScan)_scp;
      MFHelper hprj =_scp.GetPrimaryProject as MFHelper;
      //CREATEVIRTUALSCENE( НУЖНО!! )
      hprj.InitScene();
      m_HProj = hprj;
      m_Proj = hprj.Scan;           
      m_Scene = hprj.Scene;
      m_ProjComputed=zz.Computed;
      m_ZENDENIXName=ScannerEnv.PrvContent.ScanParametersFile;
      // For example, with a backslash separator, a scan named dir\sub\x gives m_ScanPath
      // "dir\sub\".
      string s= m_Proj.ScanName;
      // Keeps the trailing separator so file names can be appended directly. With no separator in
      // the name, the path is empty.
      m_ScanPath = s.Substring(0,s.LastIndexOf(Path.DirectorySeparatorChar)+1);
      m_btnCalibrZPh.Enabled = true;
      m_btnFullCalibr.Enabled = true;
      m_btnCalibrDefl.Enabled = true;
      // Amplitude calibration needs a computed scan. The other buttons only need a bound project.
      m_btnCalibrAmpl.Enabled = m_ProjComputed;
      m_btnCheckMarkerBase.Enabled=true;
      m_lblProc.Visible =  !m_ProjComputed;
    }    

    /// <summary>
    /// Builds a new parameter object on every call, so each Calibrator sees the checkboxes as they
    /// are at that moment. Quality limit, preview density, FindTransForCheck and FourierCalibrByPan
    /// are fixed here. The big-plane, tilt-base and auto-register boxes are read elsewhere.
    /// </summary>
    public melvania.scanProc.calibrationLib.CalibrationParams GetCalibrParams()
    {      
      var cpar = new melvania.scanProc.calibrationLib.CalibrationParams();
      cpar.AddNewMarkersOnCheck = m_cbAskNewMarkers.Checked;
      cpar.CalibratePanEncoder = m_cbPanEncoder.Checked;
      cpar.FindTransForCheck = true;
      cpar.FourierCalibr = m_cbFourier.Checked;
      cpar.MarkerFileName = m_tbFileName.Text;
      cpar.MarkerQualLimit = 0.60;
      cpar.PreviewPPD = 20.0;
      cpar.UseVarAmpStep = m_cbVarAmp.Checked;
      cpar.FourierCalibrByPan = false;
      cpar.AutoCalibration = m_cbAutoCalibr.Checked;
      cpar.UseDistance = m_cbUseDist.Checked;
      cpar.CalibrateDDist = m_cbDDist.Checked;
      cpar.ShuffleZENDENIX= m_cbShuffleZENDENIX.Checked;
      // The box reads "No Linear and 2nd", so checking it turns linear calibration off.
      cpar.CalibrateLinear = !cb_LikeFast.Checked;

      return cpar;    
    }

    private void OpenFile_Click(object sender, EventArgs e)
    {
      AskMarkersFile();
    }

    /// <summary>
    /// Returns null on cancel and leaves the text box unchanged. On OK it writes the chosen path
    /// into the text box, which GetCalibrParams then passes on as MarkerFileName.
    /// </summary>
    internal string AskMarkersFile()
    {
      OpenFileDialog ofd=new OpenFileDialog();
      ofd.Title = "Select Markers Base";
      ofd.Filter = "Markers file (*.mrk)|*.mrk|All Files (*.*)|*.*";	
      ofd.FilterIndex = 1;
      ofd.RestoreDirectory=true;

      if (ofd.ShowDialog()!=DialogResult.OK)
          return null;

      
      m_tbFileName.Text=ofd.FileName;
      return ofd.FileName;      
    }

    /// <summary>
    /// Accepts the typed name only if that file exists. Otherwise it falls back to the dialog and
    /// succeeds when any name is chosen.
    /// </summary>
    private bool CheckMarkersFile()
    {
        if (m_tbFileName.Text!=null && m_tbFileName.Text!="" && File.Exists(m_tbFileName.Text))
            return true;
        string fn=AskMarkersFile();
        if (fn==null ||fn=="" )
            return false;
        return true;
    }

    private bool CheckZENDENIX()
    {
      // The message ties a null name to the 'Use ZENDENIX from C3D' flag.
      if (m_ZENDENIXName!=null)
        return true;

      MessageBox.Show("Calibration is not possible with 'Use ZENDENIX from C3D' flag");
      return false;
    }

    private void FNChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Each call creates a new Calibrator over m_Scene. The callers call Close on it when they are
    /// done. Version is the executable's file version, and operator and workplace come from the two
    /// text boxes.
    /// </summary>
    private melvania.scanProc.calibrationLib.Calibrator MakeCalibrator()
    {

        var _clbr=new melvania.scanProc.calibrationLib.Calibrator(m_Scene, GetCalibrParams());
        _clbr.AskMarkers=m_ucMaint.AskMarkers;
        _clbr.ShowWithMarkers=m_ucMaint.ShowWithMarkers;
        
        _clbr.Version=System.Diagnostics.FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
        _clbr.Operator=this.Operator;
        _clbr.Workplace=this.WorkPlace;
        
        return _clbr;
    }
    #endregion

    /// <summary>
    /// Steps in order: ZENDENIX check, marker file check, wait cursor, primary calibration into the
    /// next ZENDENIX name, then registration. The previous cursor is restored even on error.
    /// </summary>
    private void btnFullCalibration_Click(object sender, EventArgs e)
    {
        if (!CheckZENDENIX())
            return;

        if (!CheckMarkersFile())
        {
            return;
        }

        Cursor tcr=this.Cursor;
        this.Cursor=Cursors.WaitCursor;
        try
        {
                var calibr=MakeCalibrator();
                var corname = NextZENDENIX();
                calibr.PrimaryCalibration(DialogStep,corname);
                // With auto-register checked, qask is false, so the file is registered without
                // asking.
                RegisterZENDENIX(corname, !m_cbAutoReg.Checked);
                calibr.Close();
        }
        catch(Exception ex){
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
            this.Cursor=tcr;
        }

    }

    /// <summary>
    /// Requires at least three lines, which become the wizard step's dialog texts. Any dialog
    /// result not listed, such as Abort or None, ends the wizard as CANCEL.
    /// </summary>
    static private melvania.scanProc.calibrationLib.CalibrationWizardResult DialogStep(string[] lines){
        var form = new ucMaintCalibr(lines[0],lines[1],lines[2]);
        var res=form.ShowDialog();
        switch(res){
            case DialogResult.Cancel: return CalibrationWizardResult.CANCEL;
            case DialogResult.Ignore: return CalibrationWizardResult.SKIP;
            case DialogResult.OK    : return CalibrationWizardResult.PROCESS;
            case DialogResult.Retry : return CalibrationWizardResult.REPEAT;
            default                 : return CalibrationWizardResult.CANCEL;
        }
        
        }

    private void btnCalibrateZeroPhase_Click(object sender, EventArgs e)
    {
        if (!CheckZENDENIX())
            return;

        if (!CheckMarkersFile())
        {
            return;
        }

        var proj = m_Proj;
        Cursor tcr = this.Cursor;
        try
        {
            this.Cursor = Cursors.WaitCursor;
            // Any other deflector type makes this handler do nothing, without a message.
            if (proj.Conf.Deflector is SphericalRayDeflector){
                var calibr = MakeCalibrator();
                var corname = NextZENDENIX();
                calibr.CalibrateDeflection(false, true, true, corname);
                RegisterZENDENIX(corname, m_cbAutoReg.Checked);
                calibr.Close();
            }
        }
        catch(Exception ex){
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
            this.Cursor = tcr;
        }
    }

    private void btnCalibrateDeflection_Click(object sender, EventArgs e)
    {
        if (!CheckZENDENIX())
            return;

        if (!CheckMarkersFile())
        {
            return;
        }
        GetCalibrParams();
        var proj=m_Proj;
        Cursor tcr=this.Cursor;
        try
        {
            this.Cursor=Cursors.WaitCursor;
            if (proj.Conf.Deflector is SphericalRayDeflector)
                {
                    var calibr = MakeCalibrator();
                    var corname = NextZENDENIX();
                    calibr.CalibrateDeflection(true, true, true, corname);
                    RegisterZENDENIX(corname, m_cbAutoReg.Checked);
                    calibr.Close();
                }
        }
        catch(Exception ex){
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
            this.Cursor=tcr;
        }
    }

    /// <summary>
    /// Skips the marker file check. The work is delegated to the maintenance control, which calls
    /// ApplyADCor with the name of each correction file it produces.
    /// </summary>
    private void btnAmplitudeDependency_Click(object sender, EventArgs e)
    {
        if (!CheckZENDENIX())
            return;

        Cursor tcr=this.Cursor;
        try
        {
            this.Cursor=Cursors.WaitCursor;            
            m_ucMaint.SceneAmpDep(m_HProj.Scene,this.m_cbVarAmp.Checked,this.m_cbBigPlane.Checked,ApplyADCor);
        }
        catch(Exception ex){
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
             this.Cursor=tcr;
        }
    }

    /// <summary>
    /// Combines the scan's current ZENDENIX with the new correction file, tagged as operation
    /// "Calibrate_AmpDist".
    /// </summary>
    private void ApplyADCor(string cname){
        ApplyCorr(m_Proj.ZENDENIXName, cname, Operator, "Calibrate_AmpDist", WorkPlace,m_cbShuffleZENDENIX.Checked,m_cbAutoReg.Checked);        
    }

    /// <summary>
    /// Needs no ZENDENIX name, because checking markers writes no new file.
    /// </summary>
    private void btnCheckMarkers(Object obj, EventArgs args)
    {
        if (!CheckMarkersFile())
        {
            return;
        }
        Cursor tcr=this.Cursor;
        try
        {
            this.Cursor=Cursors.WaitCursor;
            melvania.scanProc.calibrationLib.Calibrator _clbr=MakeCalibrator();
            _clbr.CheckMarkers();
            _clbr.Close();

        }
        catch(Exception ex){
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
            this.Cursor=tcr;
        }
    }
    public void SetMaintRef(ucMaint _ucMaint)
    {
        m_ucMaint = _ucMaint;
    }

    private void btnCalibrateByEtalon_Click(object sender, EventArgs e)
    {
        // Uses exactly the two markers in the default set as the ends of a reference length.
        var mr=Markers.Default;
        if (mr.Count!=2){
            MessageBox.Show("Two markers required");
            return;
        }
        var mnames = mr.Names;
        VD3 l = mr[mnames[0]].Pt3D;
        VD3 r = mr[mnames[1]].Pt3D;
        // Length in mm times 1000. Marker coordinates are treated in thousandths of a millimetre,
        // which matches the log line dividing by 1000 to print mm.
        var leng = (double)this.m_nudEtLen.Value*1e3;

        var dr = l.Dist(r);
        var a=l.Length();
        var b= r.Length();
        if (a==0 || b==0)
        {
            MessageBox.Show("Wrong marker");
            return;
        }

        // Cosine of the angle between the two marker rays, seen from the origin.
        var cos = l.CMul(r)/a / b;

        
        var xx=0.0;
        double nd;
        double resl;  
        // Looks for a range offset xx that, added to both ranges, gives the reference length by
        // the law of cosines. Each step is a Newton step with the derivative taken at xx = 0.
        // Example: a = b = 3000, cos = 0, leng = 5000. At xx = 0, resl = 4242.64 and dif = 757.36
        // × 4242.64 / 6000 ≈ 535.53. At xx = 535.53, resl = 5000.0, so the next step ends the
        // loop.
        for(;;){
          nd=(a+xx)*(a+xx)+(b+xx)*(b+xx)- 2.0*cos*(a+xx)*(b+xx);
          resl = Math.Sqrt(nd); 
          var dif=(leng-resl)*resl /( (a+b)*(1.0-cos) );
          // Stops once the step is below one millionth of the reference length.
          if (Math.Abs(dif/leng) < 1e-6)
            break;
          xx+=dif;
        }
          
        LogWin.Default.LogEx.WriteLine("Phase Correction: {0:F3} mm", xx/1000.0);

        SaveFileDialog ofd=new SaveFileDialog();
        ofd.Title = "Save Correction File";
        ofd.Filter = "ZENDENIX Correction File|*.cor";	
        ofd.FilterIndex = 1;
        ofd.RestoreDirectory=true;

        var dr2=ofd.ShowDialog();
        if (dr2 != DialogResult.OK)
            return;

        var fname=ofd.FileName;        
        var rw=new StreamWriter(fname);
        var ri = m_Proj.Conf;
        var opmodes = ri.OpModes();
        var frs = ri.FreqPasses();
        rw.NewLine = "\r\n";

        rw.WriteLine(@"<PARAMETERS xmlns:corr=""corr"">");
        rw.WriteLine("  <corr:Corrections>");
        rw.WriteLine("    <corr:C.PhaseInfoGroup>");

        // Writes one PhaseInfo per frequency pass. Character 0 of a pass entry is a digit that
        // picks the op mode. Characters from index 2 on form the frequency key. The zero phase of
        // corrector j is shifted by xx, truncated toward zero, for example 535.53 becomes 535.
        for(var j=0;j<frs.Length;j++){

            var fr=frs[j].Substring(2);
            var op = opmodes[frs[j][0]-'0'];
            var pz =  ri.Corrector(j).ZPhase;
            rw.WriteLine("      <corr:C.PhaseInfo FreqTypeKey=\"{0}\" OpModeKey=\"{1}\" PhZ=\"{2}\" />", fr, op, pz+((int)xx));
        }

        rw.WriteLine("    </corr:C.PhaseInfoGroup>");    
        rw.WriteLine("  </corr:Corrections>");
        rw.WriteLine("</PARAMETERS>");
        rw.Close();


    }

    /// <summary>
    /// Example: a current name of scan07.zendenix gives m_ScanPath + "scan08.zendenix".
    /// </summary>
    private string NextZENDENIX()
    {
      // The new file goes into the scan's folder, not the folder of m_ZENDENIXName.
      string name=m_ScanPath+NextString(Path.GetFileNameWithoutExtension(m_ZENDENIXName))+".zendenix";
      return name;
    }

    /// <summary>
    /// Increases the trailing decimal number of p, carrying through nines. "ab19" gives "ab20",
    /// "ab99" gives "ab100", "x8" gives "x9", "abc" gives "abc1" and "" gives "1".
    /// </summary>
    private static string NextString(string p)
    {
        string extr= "";
        int ls = p.Length-1;
        for (; ls >= 0 && p[ls] == '9'; ls--)
        {
            extr="0"+extr;
        }
        if (ls>=0 && p[ls]>='0' && p[ls]<'9'){
            extr=string.Format("{0}{1}", (char)(p[ls]+1), extr);
            ls--;
        }
        else
            extr="1"+extr;
        
        return p.Substring(0,ls+1)+extr;
    }

    /// <summary>
    /// Replaces the designer's "0 Files" text with "Files: n". A null tilt collection counts as
    /// zero.
    /// </summary>
    private void UpdateTiltNFiles()
    {
        int tiln=m_CTilt == null? 0: m_CTilt.NTilt;
        m_lblTiltNFiles.Text="Files: "+tiln;
    }

    #region Calibration Tilt
    /// <summary>
    /// Collects tilt data across Add clicks until Reset. It is null until the first successful add
    /// and is passed by reference, so the Calibrator can create or replace it.
    /// </summary>
    private MFCalibrTilt m_CTilt=null;

    private void m_btnTiltReset_Click(object sender, EventArgs e)
    {
        Calibrator.ResetTilt(ref m_CTilt);
        UpdateTiltNFiles();
    }

    private void m_btnTiltAdd_Click(object sender, EventArgs e)
    {
        if (!CheckMarkersFile())
        {
            return;
        }
        Cursor tcr = this.Cursor;        
        try
        {
            this.Cursor = Cursors.WaitCursor;
            var clbr = MakeCalibrator();
            bool dr = clbr.AddTilt(ref m_CTilt);
            clbr.Close();
            // With no tilt data, the label is left as it was.
            if (!dr)
            {
                MessageBox.Show(this, "No Tilt Data");
                return;
            }
            UpdateTiltNFiles();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message);
        }
        finally
        {
            this.Cursor = tcr;
        }
    }

    private void m_btnTiltCalibrate_Click(object sender, EventArgs e)
    {
        if (!CheckZENDENIX())
            return;

        var vr=m_cbTiltUseBase.Checked;
        // Returns silently when nothing has been added yet.
        if (m_CTilt==null || m_CTilt.NTilt <= 0)
        {            
            return;
        }
        try
        {
            var clbr=MakeCalibrator();
            try
            {
                var corname=NextZENDENIX();
                clbr.CalibrateTilt(m_CTilt,m_cbTiltUseBase.Checked,corname);
                RegisterZENDENIX(corname,m_cbAutoReg.Checked);
            }
            finally
            {
                // The calibrator is closed even when tilt calibration or registration throws.
                clbr.Close();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message);
        }
    }
    #endregion Calibration Tilt

    /// <summary>
    /// Example: corName D:\c\amp.cor and zendenixName scan07.zendenix give D:\c\scan08.zendenix.
    /// Registration asks first only when autoReg is false.
    /// </summary>
    internal static void ApplyCorr(string zendenixName, string corName, string operatorId, string operation, string workPlace, bool crunch, bool autoReg)
    {
        // The new ZENDENIX goes into the folder of corName. It is named after zendenixName with its trailing
        // number increased.
        string res=corName.Substring(0,corName.LastIndexOf(Path.DirectorySeparatorChar)+1) +NextString(Path.GetFileNameWithoutExtension(zendenixName))+".zendenix";
        var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;

        Calibrator.ApplyCorr(zendenixName, res, corName, operation, operatorId, workPlace, version, crunch);                
        RegisterZENDENIX(res, !autoReg);
    }

    /// <summary>
    /// With qask set, the user must confirm first. TextWriter.Null discards the helper's text
    /// output. Any exception becomes a generic failure message. A null result ends the method
    /// without any message.
    /// </summary>
    static void RegisterZENDENIX(string rprname, bool qask)
    {
        DialogResult dr;
        if (qask)
        {
            dr = MessageBox.Show("Register ZENDENIX?", "Register ZENDENIX?", MessageBoxButtons.YesNo);
            if (dr != DialogResult.Yes)
                return;
        }
        string svv = null;
        try
        {
            svv = ScannerHelper.SetScannerParamsFiles(rprname, TextWriter.Null, true);
        }
        catch (Exception)
        {
            MessageBox.Show("Failed to register scanner");
            return;
        }
        if (svv != null)
        {
            MessageBox.Show(string.Format("Scaner {0} registered", svv), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }     
    }



    #region Settings



    /// <summary>
    /// Parameterless delegate used to marshal _SyncUp onto the UI thread.
    /// </summary>
    delegate void SP();
    internal melvania.lib.RSParm.IVParams calpar;

    /// <summary>
    /// Reads the section on the calling thread and stores it in calpar, then applies it on the UI
    /// thread. Invoke waits until that is done.
    /// </summary>
    public void SyncUp(melvania.lib.RSParm.IVParams sPrefPars)
    {
        calpar = sPrefPars.GetSection("Calibration");
        if (InvokeRequired){
            Invoke(new SP(_SyncUp));
            return;
        }
        _SyncUp();
    }

    /// <summary>
    /// A null section leaves every control as it is. Keys must match SyncDown's spelling, including
    /// CalibWorkPlaceName. The "No Linear and 2nd" box has no key, so it keeps its current state.
    /// </summary>
    public void _SyncUp()
    {
        if (calpar==null)
            return;
        m_cbAskNewMarkers.Checked = calpar.GetBool("CalibrAskNewMarkers", false);
        m_cbAutoCalibr.Checked = calpar.GetBool("CalibrAutoCalibration", true);
        m_cbAutoReg.Checked = calpar.GetBool("CalibrAutoRegistrateZENDENIX", true);
        m_cbBigPlane.Checked = calpar.GetBool("CalibrAmpCorrByBigPlane", false);
        m_cbDDist.Checked = calpar.GetBool("CalibrDistDist", true);
        m_cbFourier.Checked = calpar.GetBool("CalibrFourier", true);
        m_cbPanEncoder.Checked = calpar.GetBool("CalibrPanEncoder", true);
        m_cbShuffleZENDENIX.Checked = calpar.GetBool("CalibrCrunchZENDENIX", true);
        m_cbTiltUseBase.Checked = calpar.GetBool("CalibrUseBaseVertical", false);
        m_cbUseDist.Checked = calpar.GetBool("CalibrUseZeroPhases", false);
        m_cbVarAmp.Checked = calpar.GetBool("CalibrVarStepAmpCorr", false);
        m_tbFileName.Text = calpar.GetString("CalibrMarkersFileName", "");
        m_tbOperator.Text = calpar.GetString("CalibrOperatorName", "Operator");
        m_tbWorkPlace.Text = calpar.GetString("CalibWorkPlaceName", "Workplace");
        // NumericUpDown throws if the stored length falls outside its 0 to 1000000 range.
        m_nudEtLen.Value = (decimal)calpar.GetDouble("CalibrEtalonLength", 2000);
    }

    /// <summary>
    /// Writes only into the preferences section. The processing and scan parameters are not
    /// touched, and the calpar field used by _SyncUp is not replaced.
    /// </summary>
    public void SyncDown(ProjectParameters sProcPars,IVParams sPrefPars,IVParams sScanPars)
    {
        var calpar = sPrefPars.GetSection("Calibration");
        calpar.Set("CalibrAskNewMarkers", m_cbAskNewMarkers.Checked);
        calpar.Set("CalibrAutoCalibration", m_cbAutoCalibr.Checked);
        calpar.Set("CalibrAutoRegistrateZENDENIX", m_cbAutoReg.Checked);
        calpar.Set("CalibrAmpCorrByBigPlane", m_cbBigPlane.Checked);
        calpar.Set("CalibrDistDist", m_cbDDist.Checked);
        calpar.Set("CalibrFourier", m_cbFourier.Checked);
        calpar.Set("CalibrPanEncoder", m_cbPanEncoder.Checked);
        calpar.Set("CalibrCrunchZENDENIX", m_cbShuffleZENDENIX.Checked);
        calpar.Set("CalibrUseBaseVertical", m_cbTiltUseBase.Checked);
        calpar.Set("CalibrUseZeroPhases", m_cbUseDist.Checked);
        calpar.Set("CalibrVarStepAmpCorr", m_cbVarAmp.Checked);
        calpar.Set("CalibrMarkersFileName", m_tbFileName.Text);
        calpar.Set("CalibrOperatorName", m_tbOperator.Text);
        calpar.Set("CalibWorkPlaceName", m_tbWorkPlace.Text);
        calpar.Set("CalibrEtalonLength", (double)m_nudEtLen.Value);
        

    }
    #endregion Settings

    /// <summary>
    /// Overwrites CalibrationStatus.txt in the scan folder with one status line, and does nothing
    /// before a project is bound. If m_ScanPath is empty, the file goes to the current directory.
    /// </summary>
    private void SaveStatus(string txt)
    {
        if (m_ScanPath==null)
        {
            return;
        }
        var fname=m_ScanPath+"CalibrationStatus.txt";
        var wr=new StreamWriter(fname);
        wr.NewLine = "\r\n";
        wr.WriteLine(txt);
        wr.Close();

    }

    private void m_btnSetIncomplete_Click(object sender, EventArgs e){
        SaveStatus(INCOMPLETE);
    }
    private void m_btnWait_Click(object sender, EventArgs e){
        SaveStatus(WAITCALIBR);
    }
    private void m_btnReady_Click(object sender, EventArgs e){
        SaveStatus(READYCALIBR);
    }
    private void m_btnCalibrated_Click(object sender, EventArgs e){
        SaveStatus(CALIBRATED);
    }
  }
}
