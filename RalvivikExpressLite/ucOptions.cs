/*
 * Mirrors a shared scan-parameter object into checkboxes and radio buttons, and copies each user
 * change back into that object. SyncUp hands the parameters to _SyncUp through InvHelper.Call, and
 * _SyncUp loads every control from them. The CheckedChanged handlers then write back, and the
 * sound, tilt and detailed-log handlers also push the setting to the scanner modules or the log.
 * Init supplies the fans state used by the fans dialog, and the scan button queues a series of
 * scan commands.
 */
using System;
using System.Windows.Forms;

namespace RalvivikExpressLite
{
	public partial class ucOptions : UserControl
	{
		/// <summary>
		/// Set by Init. While it is null, the fans button and SyncFans do nothing.
		/// </summary>
		FansState				m_FansState;
		/// <summary>
		/// Parameters from the latest SyncUp. Before that it is null, so the guarded handlers skip
		/// writing back.
		/// </summary>
		melvania.SdkEx.Processing.GUIScanParameters		m_params;

		public ucOptions()
		{
			InitializeComponent();
			// Filters, the scan series group and the precomputed stream option are shown only in
			// maintenance mode.
			bool	mode =melvania.SdkEx.Processing.ASingleScan.IsMaint();
			mb_UseProc.Visible =mode;
			groupBox_series.Visible =mode;
			m_cbPrecomputedStream.Visible =mode;

			m_buttonScan.Click +=new EventHandler(m_buttonScan_Click);
		}

		public	void	Init(FansState fs)
		{
			m_FansState =fs;
		}

		public	void	SyncUp(melvania.SdkEx.Processing.GUIScanParameters _params)
		{
			melvania.lib.Winc.InvHelper.Call(this,new melvania.lib.Winc.Thread2ThreadCall (_SyncUp),new object[1]{_params});
		}

		protected	void	_SyncUp(params object[] _vals)
		{
			// Stored first, because the control assignments below raise handlers that write back
			// into this same object.
			m_params =(melvania.SdkEx.Processing.GUIScanParameters)_vals[0];

			m_checkBoxForce.Checked =m_params.FindAzimuth;
			m_checkBoxFrCur.Checked =m_params.StartFVanywhere;

			// One mask drives three radio buttons. Each assignment raises
			// m_rbCalibSect_CheckedChanged, which rebuilds the mask from whichever button ends up
			// checked.
			m_rbBAS.Checked =m_params.CalibSectMask ==(int)norlania.lib.math.scan.CalibrSect.ALL;
			m_rbBeforeS.Checked =m_params.CalibSectMask ==(int)norlania.lib.math.scan.CalibrSect.BEFORE;
			m_rbNoneS.Checked =m_params.CalibSectMask ==(int)norlania.lib.math.scan.CalibrSect.NONE;

			// Sound can be changed only when both the operation mode manager and its audio
			// indicator exist.
			if(melvania.sc.RalvivikBridge.OperationModeManager.Instance ==null)
				checkBox1.Enabled =false;
			else if(melvania.sc.RalvivikBridge.OperationModeManager.Modules.GetAudioIndicator()==null)
				checkBox1.Enabled =false;
			else
				checkBox1.Enabled =true;

			// Assigning an unchanged Checked value raises no event, so the handler is called
			// directly to still apply the sound setting. For example, SoundOn true with the box
			// already checked leads to a direct call.
			bool	oldSoundValue =m_params.SoundOn;
			bool	bCheckEvent =false;
			if(oldSoundValue ==checkBox1.Checked)
				bCheckEvent =true;
			checkBox1.Checked =oldSoundValue;
			if(bCheckEvent)
				checkBox1_CheckedChanged(null,null);

			m_cBProgr.Checked =m_params.ScanProgressOn;

			if(melvania.sc.ScanLib.ModuleManager.Instance !=null)
			{
				melvania.sc.ScanLib.FBCBUSDataStream	tilt =melvania.sc.ScanLib.ModuleManager.Instance.GetTilt();
				// Without an enabled tilt block the box is only disabled, and TiltOn is not loaded
				// into it.
				if(tilt ==null || tilt.FBlockEnabled ==false)
				{
					m_cbTilt.Enabled =false;
				}
				else
				{
					m_cbTilt.Enabled =true;
					m_cbTilt.Checked =m_params.TiltOn;
				}
			}
			else
			{
				m_cbTilt.Enabled =false;
			}

			// Outside maintenance mode the box is forced off, and its handler then writes false
			// into UseProcessFilters.
			if(melvania.SdkEx.Processing.ASingleScan.IsMaint())
				mb_UseProc.Checked =m_params.UseProcessFilters;
			else
				mb_UseProc.Checked =false;

			m_cbMirrorDown.Checked =m_params.ParkMirror;
			m_cbReturn.Checked =m_params.ReturnPan;

			//Show the Runtime images while scanning
			m_cbShowRTBmp.Checked =m_params.ShowRuntimeImage;
			m_cbAutoCloseBMP.Checked =m_params.AutoCloseRuntimeImage;

			// Same pattern as sound: the handler must run even when the value does not change, so
			// the log stream and deflection flag always get updated.
			bool	oldValue =m_DetailedLog.Checked;
			m_DetailedLog.Checked =m_params.DetailedLog;
			if(oldValue ==m_DetailedLog.Checked)
				m_DetailedLog_CheckedChanged(null,null);

			m_checkBoxPrFC.Checked =m_params.StartPreviewFVanywhere;

			m_rbBA.Checked =m_params.CalibPreviewMask ==(int)norlania.lib.math.scan.CalibrSect.ALL;
			m_rbBefore.Checked =m_params.CalibPreviewMask ==(int)norlania.lib.math.scan.CalibrSect.BEFORE;
			m_rbNone.Checked =m_params.CalibPreviewMask ==(int)norlania.lib.math.scan.CalibrSect.NONE;

			m_checkBoxDate.Checked			=m_params.InsertDateInC3DName ;

			m_cbPrecomputedStream.Checked	=m_params.SavePrecomputedStream;
		}

		private void m_DetailedLog_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.DetailedLog =m_DetailedLog.Checked;

			if(melvania.sc.RalvivikBridge.Scan.Modules !=null)
			{
				// Only a deflection system that implements IDeflectionSpherical receives the flag.
				melvania.sc.Deflection.IDeflectionSpherical	ddef =melvania.sc.RalvivikBridge.Scan.Modules.DeflectionSystem() as melvania.sc.Deflection.IDeflectionSpherical;
				if(ddef !=null)
					ddef.DetailedLog =m_DetailedLog.Checked;
			}


			// Both trace flags are cleared on every call, whatever the checkbox state.
			melvania.lib.HWEnv.HWDebugging.Trace.CBUSTrace =false;
			melvania.lib.HWEnv.HWDebugging.Trace.EMBtrace =false;

			// When unchecked, log output goes to TextWriter.Null, which discards it.
			melvania.lib.Gen.Env.SetStream(m_DetailedLog.Checked ? melvania.lib.Gen.LogWin.Default.Log : System.IO.TextWriter.Null);
		}

		protected void SyncFans()
		{
			if(m_FansState ==null)
				return;

			if (m_FansState.On)
				m_lbFansState.Text = "On";
			else
				m_lbFansState.Text = "Off";
		}

		private void m_fansButton_Click(object sender, EventArgs e)
		{
			if(m_FansState ==null)
				return;

			// SyncFans runs after the modal dialog closes, so the label shows any change made in
			// it.
			FansForm	fans =new FansForm();
			fans.Init(m_FansState);
			fans.ShowDialog(Form.ActiveForm);

			SyncFans();

			return;
		}

		private void m_btnMirrorDown_Click(object sender, EventArgs e)
		{
			melvania.lib.Interfaces.IMirrorAxis		mirrorAxis =melvania.sc.RalvivikBridge.Scan.Modules.GetMirrorAxis();
			// Does nothing when there is no mirror axis or when lowering the mirror is disabled.
			if(mirrorAxis ==null || mirrorAxis.MirrorDownEnabled ==false)
				return;
			mirrorAxis.MirrorDown();
		}

		private void m_buttonScan_Click(object sender, EventArgs e)
		{
			// Does nothing unless the scanner is powered.
			if(melvania.SdkEx.Processing.ScannerSpherical.Powered ==false)
				return;	

			// numericUpDown1 has a minimum of 1, so at least one scan is queued.
			int		howMany =(int)numericUpDown1.Value;
			int		interval =(int)m_time.Value;

			// Each scan queues NEWSCAN, then SIMPLESCAN, whose flag is true only when the interval
			// is 0. A WAIT is queued between scans but not after the last one. Example with 2
			// scans and interval 5: NEWSCAN, SIMPLESCAN(false), WAIT(5), NEWSCAN,
			// SIMPLESCAN(false), then RESETMIRRORFLAG.
			for(int k =0; k < howMany; k++)
			{
				SscanMain.PutCommand(new CmdArg(SELCMD.NEWSCAN));
				SscanMain.PutCommand(new CmdArg(SELCMD.SIMPLESCAN,interval ==0));

				if(k !=(howMany -1) && interval !=0)
					SscanMain.PutCommand(new CmdArg(SELCMD.WAIT,interval));
			}

			SscanMain.PutCommand(new CmdArg(SELCMD.RESETMIRRORFLAG));

			return;
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			// Without the manager nothing happens, and SoundOn in the parameters is left unchanged
			// as well.
			if(melvania.sc.RalvivikBridge.OperationModeManager.Instance ==null)
				return;
			melvania.lib.Gen.LogWin.Default.Log.WriteLine("Setting Audio "+(checkBox1.Checked ?"On" : "Off"));
			melvania.sc.RalvivikBridge.OperationModeManager.Instance.SoundOn(checkBox1.Checked);
			if(m_params !=null)
				m_params.SoundOn = checkBox1.Checked;
		}

		private void m_cbTilt_CheckedChanged(object sender, EventArgs e)
		{
			// Same order as for sound: log the change, apply it to the manager, then store it in
			// the parameters.
			if(melvania.sc.RalvivikBridge.OperationModeManager.Instance ==null)
				return;
			melvania.lib.Gen.LogWin.Default.Log.WriteLine("Setting Tilt "+(m_cbTilt.Checked ?"On" : "Off"));
			melvania.sc.RalvivikBridge.OperationModeManager.Instance.TiltOn(m_cbTilt.Checked);
			if(m_params !=null)
				m_params.TiltOn =m_cbTilt.Checked;
		}

		private void m_checkBoxForce_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.FindAzimuth =m_checkBoxForce.Checked;
		}

		private void m_checkBoxFrCur_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.StartFVanywhere =m_checkBoxFrCur.Checked;
		}

		private void m_cbMirrorDown_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.ParkMirror =m_cbMirrorDown.Checked;
		}

		private void m_cbReturn_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.ReturnPan =m_cbReturn.Checked;
		}

		/// <summary>
		/// Shared by the three scan radio buttons, and raised for both the button being cleared and
		/// the one being checked. BEFORE is chosen whenever neither BAS nor NoneS is checked.
		/// </summary>
		private void m_rbCalibSect_CheckedChanged(object sender, EventArgs e)
		{
			if(m_rbBAS.Checked)
				m_params.CalibSectMask =(int)norlania.lib.math.scan.CalibrSect.ALL;
			else if(m_rbNoneS.Checked)
				m_params.CalibSectMask =(int)norlania.lib.math.scan.CalibrSect.NONE;
			else
				m_params.CalibSectMask =(int)norlania.lib.math.scan.CalibrSect.BEFORE;
		}

		private void mb_UseProc_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.UseProcessFilters =mb_UseProc.Checked;
		}

		/// <summary>
		/// Same rule as m_rbCalibSect_CheckedChanged, applied to the preview buttons and
		/// CalibPreviewMask.
		/// </summary>
		private void m_rbPreviewSect_CheckedChanged(object sender, EventArgs e)
		{
			if(m_rbBA.Checked)
				m_params.CalibPreviewMask =(int)norlania.lib.math.scan.CalibrSect.ALL;
			else if(m_rbNone.Checked)
				m_params.CalibPreviewMask =(int)norlania.lib.math.scan.CalibrSect.NONE;
			else
				m_params.CalibPreviewMask =(int)norlania.lib.math.scan.CalibrSect.BEFORE;
		}

		private void m_checkBoxPrFC_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.StartPreviewFVanywhere =m_checkBoxPrFC.Checked;
		}

		private void m_checkBoxDate_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.InsertDateInC3DName =m_checkBoxDate.Checked;
		}

		private void m_cBProgr_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.ScanProgressOn =m_cBProgr.Checked;
		}

		private void m_cbPrecomputedStream_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.SavePrecomputedStream =m_cbPrecomputedStream.Checked;
		}

		private void m_cbShowRTBmp_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.ShowRuntimeImage =m_cbShowRTBmp.Checked;
		}

		private void m_cbAutoCloseBMP_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.AutoCloseRuntimeImage =m_cbAutoCloseBMP.Checked;
		}

		private void m_cbIgnoreCameraError_CheckedChanged(object sender, EventArgs e)
		{
			if(m_params !=null)
				m_params.IgnoreCameraError =m_cbIgnoreCameraError.Checked;
		}
	}
}
