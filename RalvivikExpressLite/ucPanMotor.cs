/*
 * Provides the pan (azimuth) motor panel. RotateMotor takes the target angle from the numeric
 * control, shifts it by one turn when it is out of range, moves the pan axis and then refreshes
 * the angle labels on the UI thread. The zero-mark and set-zero handlers log controller positions,
 * and set-zero also resets the working angle and the displayed values. Calls to RotateMotor are
 * serialized by a lock on the control, and m_bRotating is true only while a move is in progress.
 */
#region "Imports"
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Timers;

using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.lib.MarkerControls;

using melvania.SdkEx.Processing;



using melvania.lib.Resources;

#endregion

namespace RalvivikExpressLite 
    {
    #region "ucPanMotor"

    public class ucPanMotor : ucMotor
        {


        public override void RotateMotor()
            {
            TextWriter Log ;
            double CurAngle, iNewAngle;
            bool okay = false;
            try
                {
                // okay becomes true only once the lock is actually taken, so the outer finally
                // releases only a lock that was acquired.
                Monitor.Enter(this, ref okay);
                Log = LogWin.Default.LogEx;

                if (m_Motor == null)
                    return;
                if (m_Motor.IsRotating())
                    {
                    Log.WriteLine("RotateMotor button pressed while motor is rotating. Ignoring the command");
                    return;
                    }
                CurAngle = m_Motor.GetPosition();
                Log.WriteLine("RotateMotor button pressed. Current Angle {0:F3}, User: {1:F3}", CurAngle, UserAngle(CurAngle));
                iNewAngle = (double)m_RotAngNUD.Value;
                // A single turn is added or subtracted, so 370 becomes 10 and -30 becomes 330.
                if (iNewAngle>=360.0)
                    iNewAngle -= 360.0;
                else if (iNewAngle<0.0)
                    iNewAngle += 360.0;
                try
                    {
                        if (m_Motor != null) 
                            {
                            // The flag marks the move in progress; the finally below clears it and
                            // refreshes the labels even when MovePanTo throws.
                            m_bRotating = true;
                            m_Motor.MovePanTo(iNewAngle);
                            }
                    }
                finally
                    {
                    m_bRotating = false;
                    SetCurAngle() ;
                    }
                }
            finally
                {
                if (okay) Monitor.Exit(this);
                }
            }

        protected void _SetCurAngle()
            {
            // The user label shows CurrentAngle to one decimal, while the log shows the raw
            // controller position and its user conversion.
            double CurAngle = CurrentAngle ;
            WorkAngle = CurAngle;

            m_labelUserAngleVal.Text = CurAngle.ToString("f1");
			TextWriter Log = LogWin.Default.LogEx;
            double AbsAngle = m_Motor.GetPosition();
            m_labelAbsAngleVal.Text = m_Motor.AbsPositionString ;
            Log.WriteLine("Azimuth Current Angle  {0:F3}, User {1:F3}",  AbsAngle, UserAngle(AbsAngle));
            }

        public void SetCurAngle()
            {
            // Invoke runs _SetCurAngle on the thread that owns the label and blocks until it
            // finishes, so RotateMotor may call this from another thread.
            m_labelUserAngleVal.Invoke(new System.Windows.Forms.MethodInvoker(this._SetCurAngle));
            }
            




        public override void LocateZeroMark(bool qret)
            {
            SetToolTipFun();
     
            double InitialEmbValue = m_Motor.GetPosition();
            double InitialResultValue = 0;

            // The position is logged both before the search and from its result, for comparison.
            InitialResultValue = m_Motor.LocateZeroMarkFun(qret);
            TextWriter Log = melvania.lib.Gen.LogWin.Default.LogEx;
            Log.WriteLine("LocateZeroMark {2}: Initial Emb {0:F3}, Initial  Result {1:F3}", InitialEmbValue, InitialResultValue, m_Motor.Name);
            }

        protected override void _SetZeroClick()
            {
            try
                {
                // Nothing happens while the scanner is unpowered.
                if (!ScannerSpherical.Powered)
                    return ;

                LogWin.Default.Log.WriteLine("SetZero button clicked. Controller position = {0}", m_Motor.GetPosition());
                m_Motor.SetZeroPositionEx();
                WorkAngle = 0.0;
                m_labelUserAngleVal.Text = "0";
                m_labelAbsAngleVal.Text = m_Motor.AbsPositionString;
                m_RotAngNUD.Value = 0;

                // The subscriber is notified only after the controller and all displayed values
                // have been zeroed.
                if (m_OnSetZero != null)
                    m_OnSetZero();
                }
            catch (Exception e)
                {
                // Errors are logged and not rethrown, so fields updated before the failure keep
                // their new values.
                LogWin.TraceError(e);
                }
            }






        public ucPanMotor()
            {
            }

        protected delegate void DV(double d);
       
        }
    #endregion
    }
