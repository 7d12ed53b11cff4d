/*
 * Shows and drives a pan axis as a WinForms user control, with user and absolute angle labels, a
 * target-angle spinner, and rotate, set-zero, find-zero and park buttons. The constructor builds
 * the controls and enables Park and Find0 from the module's pan axis. Init then stores the axis
 * that most later calls use and wires the Rotate and SetZero clicks. A set-zero goes through
 * _SetZeroClick to the controller and then to _SetZeroGUI, which resets the work angle, labels and
 * spinner and calls the host. Rotate and Find0 go to host delegates or to virtual methods whose
 * base versions only refresh tooltips.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
//
using melvania.lib.Gen;
using melvania.sc.RalvivikBridge;
using norlania.lib.math.scan;
using norlania.lib.log;
using melvania.lib.Interfaces;
using melvania.SdkEx.Processing;
using melvania.lib.RSParm;

namespace RalvivikExpressLite
{
	/// <summary>
	/// Turntable motor control panel.
	/// </summary>
	public class ucMotor : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		protected System.Windows.Forms.Label m_labelUserAngleVal;
		protected melvania.SdkEx.GUI.ucUpAndDown m_RotAngNUD;
		private System.Windows.Forms.Button mb_SetZero;
		private System.Windows.Forms.Button mb_Rotate;
		private System.Windows.Forms.Label m_labelUserAngleTxt;
		/// <summary>
		/// Stored by Init and null until then; UpdateAbs, ControllerPosition, AbsPosition and
		/// _SetZeroGUI use it without a null check, so they need a prior Init with an axis.
		/// </summary>
		protected IAzimuthAxis m_Motor = null;
		/// <summary>
		/// Cached work angle: Init shows it in the label and spinner, and a set-zero resets it to
		/// 0.
		/// </summary>
		protected double m_workAngle = 0;
		protected bool m_ZeroKnown = false;
		/// <summary>
		/// Chooses between the stop branch and the rotate branch in mb_Rotate_Click.
		/// </summary>
		protected bool m_bRotating = false;
		/// <summary>
		/// Host callback that receives each value written to WorkAngle.
		/// </summary>
		private OnWorkAngleSetDelegate m_OnWorkAngleSet = null;
		/// <summary>
		/// Host callback run at the end of _SetZeroGUI.
		/// </summary>
		protected OnSetZeroDelegate m_OnSetZero = null;
		protected Button mb_Find0;
		protected Button mb_Park;
		protected Label label1;
		protected Label m_labelAbsAngleTxt;
		protected Label m_labelAbsAngleVal;
		private System.Windows.Forms.ToolTip m_tt = new System.Windows.Forms.ToolTip();

		public ucMotor()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			m_tt.InitialDelay = 1000;
			SetToolTipFun();
			// Init has not run yet, so the axis is fetched directly. Park is enabled only when a
			// parking position exists, and Find0 only while the zero index is not yet found.
			IAzimuthAxis mot = Scan.Modules.GetPanAxis();
			mb_Park.Enabled = mot.GetParkingPositionSpecified();
			mb_Find0.Enabled = !mot.GetZeroPanIndexFound();
		}
	
		protected void SetToolTipFun() {
			m_tt.SetToolTip(mb_Rotate, "Move To");
			m_tt.SetToolTip(mb_SetZero, "Set User 0"); 
			m_tt.SetToolTip(mb_Find0, "Locate Zero Reference"); 
			m_tt.SetToolTip(mb_Park, "Move to Parking Position");
		}

		public void SetCCW()
		{
			// Swaps the Rotate button image for a bitmap read from the resource set tied to
			// SscanMain.
			var rs = GRes.Inst(typeof(SscanMain));
			System.Drawing.Image miCCW = new System.Drawing.Bitmap(rs.ResourceStream("CClk.bmp"));
			mb_Rotate.Image = miCCW;

		}
		#region Protected/Public members

		/// <summary>
		/// Returns the Init axis typed as IMotorAxis, or null before Init.
		/// </summary>
		public IMotorAxis Motor
		{
			get 
			{	return m_Motor;	}
		}

		public Label UserAngleLable
		{
			get 
			{	return m_labelUserAngleVal; }
		}
		public void UpdateAbs() {
			m_labelAbsAngleVal.Text = m_Motor.AbsPositionString;
		}
		public melvania.SdkEx.GUI.ucUpAndDown RotAngNUD
		{
			get 
			{	return m_RotAngNUD;	}
		}

		public Button ButtonFindZero {
			get { return mb_Find0; }
		}
		public Button Park {
			get { return mb_Park; }
		}

		private void _SetFind0()
		{
			// true if zero was found.
			mb_Find0.Enabled = !ZeroKnown();
		}

		/// <summary>
		/// Asks the module's pan axis on each call rather than m_Motor, so it also works before
		/// Init.
		/// </summary>
		public bool ZeroKnown()
		{
			IAzimuthAxis ax = Scan.Modules.GetPanAxis();
			// true if zero was found.
			return ax.GetZeroPanIndexFound();
		}

		public OnWorkAngleSetDelegate OnWorkAngleSet
		{
			get
			{
				return m_OnWorkAngleSet;
			}
			set
			{
				m_OnWorkAngleSet = value;	
			}
		}

		public OnSetZeroDelegate OnSetZero
		{
			set
			{
				m_OnSetZero = value;
			}
		}

		public double WorkAngle
		{
			set
			{
				m_workAngle = value;
				// The host is notified on every set, even when the value is unchanged.
				if (m_OnWorkAngleSet != null)
				{	m_OnWorkAngleSet(value);	}
			}
			get
			{	
				return m_workAngle;	
			}
		}

		public double CurrentAngle 
		{
			get
			{
				// While the motor turns, or before Init supplies one, the last cached angle is
				// returned without querying the controller. It is 0 if no angle has been read yet.
				if (m_Motor == null || m_Motor.IsRotating())
				{	return m_an;	}
				m_an =  UserAngle();
				return m_an;
			}
		}

		public double ControllerPosition
		{
			get
			{
				return m_Motor.GetPosition();
			}
		}

		public double AbsPosition
		{
			get
			{
				// Offset of the controller position from the controller's zero index, before
				// wrapping.
				double a = ControllerPosition - m_Motor.GetZeroPanIndex();
                // Wraps the offset from the zero index into [0, 360), even when it is negative.
                // Example: position 10 with zero index 30 gives -20, Floor(-20/360) = -1, so the
                // result is -20 + 360 = 340.
                a = a - (Math.Floor(a / 360) * 360);
                return a;				
			}
		}
		#endregion

		#region Protected members

		protected double UserAngle() 
		{
			// User angle is the raw controller position wrapped into [0, 360), with no offset
			// applied.
			return UserAngle( m_Motor.GetPosition());
		}
		
		protected double UserAngle(double pos) 
		{
			// Same wrap into [0, 360): 725 gives 5, and -90 gives 270.
			return pos -  360 * Math.Floor(pos/360);
		}

		#endregion

		#region VS

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucMotor));
			this.m_labelUserAngleVal = new System.Windows.Forms.Label();
			this.mb_SetZero = new System.Windows.Forms.Button();
			this.mb_Rotate = new System.Windows.Forms.Button();
			this.m_labelUserAngleTxt = new System.Windows.Forms.Label();
			this.mb_Find0 = new System.Windows.Forms.Button();
			this.mb_Park = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.m_labelAbsAngleTxt = new System.Windows.Forms.Label();
			this.m_labelAbsAngleVal = new System.Windows.Forms.Label();
			this.m_RotAngNUD = new melvania.SdkEx.GUI.ucUpAndDown();
			((System.ComponentModel.ISupportInitialize)(this.m_RotAngNUD)).BeginInit();
			this.SuspendLayout();
			// 
			// m_labelUserAngleVal
			// 
			this.m_labelUserAngleVal.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_labelUserAngleVal.ForeColor = System.Drawing.SystemColors.Highlight;
			this.m_labelUserAngleVal.Location = new System.Drawing.Point(325, 5);
			this.m_labelUserAngleVal.Name = "m_labelUserAngleVal";
			this.m_labelUserAngleVal.Size = new System.Drawing.Size(124, 20);
			this.m_labelUserAngleVal.TabIndex = 5;
			this.m_labelUserAngleVal.Text = "0.0";
			this.m_labelUserAngleVal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mb_SetZero
			// 
			this.mb_SetZero.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mb_SetZero.Image = ((System.Drawing.Image)(resources.GetObject("mb_SetZero.Image")));
			this.mb_SetZero.Location = new System.Drawing.Point(58, 50);
			this.mb_SetZero.Name = "mb_SetZero";
			this.mb_SetZero.Size = new System.Drawing.Size(48, 49);
			this.mb_SetZero.TabIndex = 7;
			// 
			// mb_Rotate
			// 
			this.mb_Rotate.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolTip;
			this.mb_Rotate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mb_Rotate.Image = ((System.Drawing.Image)(resources.GetObject("mb_Rotate.Image")));
			this.mb_Rotate.Location = new System.Drawing.Point(2, 50);
			this.mb_Rotate.Name = "mb_Rotate";
			this.mb_Rotate.Size = new System.Drawing.Size(50, 49);
			this.mb_Rotate.TabIndex = 8;
			this.mb_Rotate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// m_labelUserAngleTxt
			// 
			this.m_labelUserAngleTxt.Location = new System.Drawing.Point(223, 7);
			this.m_labelUserAngleTxt.Name = "m_labelUserAngleTxt";
			this.m_labelUserAngleTxt.Size = new System.Drawing.Size(96, 18);
			this.m_labelUserAngleTxt.TabIndex = 9;
			this.m_labelUserAngleTxt.Text = "User angle:";
			// 
			// mb_Find0
			// 
			this.mb_Find0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mb_Find0.Image = ((System.Drawing.Image)(resources.GetObject("mb_Find0.Image")));
			this.mb_Find0.Location = new System.Drawing.Point(151, 50);
			this.mb_Find0.Name = "mb_Find0";
			this.mb_Find0.Size = new System.Drawing.Size(52, 49);
			this.mb_Find0.TabIndex = 10;
			this.mb_Find0.Click += new System.EventHandler(this.mb_Find0_Click);
			// 
			// mb_Park
			// 
			this.mb_Park.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mb_Park.Image = ((System.Drawing.Image)(resources.GetObject("mb_Park.Image")));
			this.mb_Park.Location = new System.Drawing.Point(209, 50);
			this.mb_Park.Name = "mb_Park";
			this.mb_Park.Size = new System.Drawing.Size(52, 49);
			this.mb_Park.TabIndex = 10;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(138, 21);
			this.label1.TabIndex = 9;
			this.label1.Text = "Move to User angle:";
			// 
			// m_labelAbsAngleTxt
			// 
			this.m_labelAbsAngleTxt.Location = new System.Drawing.Point(223, 25);
			this.m_labelAbsAngleTxt.Name = "m_labelAbsAngleTxt";
			this.m_labelAbsAngleTxt.Size = new System.Drawing.Size(177, 16);
			this.m_labelAbsAngleTxt.TabIndex = 9;
			this.m_labelAbsAngleTxt.Text = "Absolute angle:";
			// 
			// m_labelAbsAngleVal
			// 
			this.m_labelAbsAngleVal.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_labelAbsAngleVal.ForeColor = System.Drawing.SystemColors.Highlight;
			this.m_labelAbsAngleVal.Location = new System.Drawing.Point(325, 25);
			this.m_labelAbsAngleVal.Name = "m_labelAbsAngleVal";
			this.m_labelAbsAngleVal.Size = new System.Drawing.Size(140, 16);
			this.m_labelAbsAngleVal.TabIndex = 5;
			this.m_labelAbsAngleVal.Text = "0.0";
			this.m_labelAbsAngleVal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_RotAngNUD
			// 
			this.m_RotAngNUD.DecimalPlaces = 1;
			this.m_RotAngNUD.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_RotAngNUD.ForeColor = System.Drawing.SystemColors.Highlight;
			this.m_RotAngNUD.Location = new System.Drawing.Point(147, 5);
			this.m_RotAngNUD.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
			this.m_RotAngNUD.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
			this.m_RotAngNUD.Name = "m_RotAngNUD";
			this.m_RotAngNUD.Size = new System.Drawing.Size(59, 21);
			this.m_RotAngNUD.TabIndex = 6;
			this.m_RotAngNUD.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			// 
			// ucMotor
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.mb_Park);
			this.Controls.Add(this.mb_Find0);
			this.Controls.Add(this.m_labelAbsAngleVal);
			this.Controls.Add(this.m_labelUserAngleVal);
			this.Controls.Add(this.m_RotAngNUD);
			this.Controls.Add(this.mb_SetZero);
			this.Controls.Add(this.mb_Rotate);
			this.Controls.Add(this.m_labelAbsAngleTxt);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_labelUserAngleTxt);
			this.Name = "ucMotor";
			this.Size = new System.Drawing.Size(400, 107);
			((System.ComponentModel.ISupportInitialize)(this.m_RotAngNUD)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Init

		/// <summary>
		/// UI values are written only when an axis is given and the scanner is powered. For
		/// example, WorkAngle 45 puts "45" in the label and 45 in the spinner, and a placeholder in
		/// the absolute label.
		/// </summary>
		public void Init(IAzimuthAxis mot)
		{
			m_Motor = mot;
			if (m_Motor != null && ScannerSpherical.Powered)
			{
				m_labelUserAngleVal.Text = (this.WorkAngle).ToString();
				(m_RotAngNUD).Value = (decimal)this.WorkAngle;
				m_labelAbsAngleVal.Text = "--.--";
			}

			// Handlers are added on every call, so a second Init makes each click run twice.
			mb_Rotate.Click += new EventHandler(mb_Rotate_Click);
			mb_SetZero.Click += new EventHandler(mb_SetZero_Click);
		}
		#endregion
		#region Event Handlers
		protected virtual void _SetZeroClick()
		{
			try
			{
				// Does nothing when the scanner is off or no motor is set. Errors below are
				// logged, not rethrown.
				if (!ScannerSpherical.Powered || m_Motor == null)
				{	return;	}

				// Logs the position before zeroing, so the log keeps the value the zero was taken
				// from.
				LogWin.Default.Log.WriteLine("SetZero button clicked. Controller position = {0}",
					m_Motor.GetPosition());

				// The controller is zeroed first, and the GUI is reset only if that call does not
				// throw.
				m_Motor.SetZeroPositionEx();
				_SetZeroGUI();
			}
			catch(Exception ex)
			{
				LogWin.TraceError( ex );
			}
	}

		private void _SetZeroGUI()
		{
			// The host sees the new work angle before the OnSetZero callback runs.
			this.WorkAngle = 0;
			m_labelUserAngleVal.Text = "0";
			// The absolute label is refreshed from the axis after the zero, not set to a fixed
			// value.
			m_labelAbsAngleVal.Text = m_Motor.AbsPositionString;
			(m_RotAngNUD).Value = new decimal(0);
			if (m_OnSetZero != null) 
				m_OnSetZero();
		}

		public void SetZeroClick() {
				// Runs on the UI thread and blocks the caller until it finishes.
				this.Invoke(new MethodInvoker(_SetZeroClick));
			SetToolTipFun();
		}
		/// <summary>
		/// Resets only the GUI and host state, with no controller call, and marshals both steps
		/// onto the UI thread.
		/// </summary>
		public void SetGUIAzimuthZero() {
			this.Invoke(new MethodInvoker(_SetZeroGUI));
			this.Invoke(new MethodInvoker(SetToolTipFun));
		}

		/// <summary>
		/// Public handler attached by Init; it goes through Invoke like an external caller would.
		/// </summary>
		public void mb_SetZero_Click(object sender, System.EventArgs e)
		{
			SetZeroClick();
			SetToolTipFun();
		}

		private void mb_Rotate_Click(object sender, System.EventArgs e)
		{
			if (!ScannerSpherical.Powered)
			{
				// Shows error 26 and returns before any motor or delegate call.
				MsgErr.Err(26, "Scanner is off", "Error");
				return;
			}

			if (m_bRotating)
			{
				// A host stop delegate takes priority; m_Motor.Stop runs only when none is set.
				if (OnRotateStop != null)
					OnRotateStop();
				else
					m_Motor.Stop();
			}
			else
			{
				// Host delegates, when set, replace the built-in rotate and stop.
				if (OnRotate != null)
					OnRotate();
				else
					RotateMotor();
			}
			SetToolTipFun();
		}
		/// <summary>
		/// The base version only refreshes tooltips.
		/// </summary>
		public virtual void RotateMotor()
		{
			SetToolTipFun();
		}
		/// <summary>
		/// Attached in InitializeComponent, unlike Rotate and SetZero, which Init attaches; it
		/// always passes true.
		/// </summary>
		private void mb_Find0_Click(object sender, System.EventArgs e)
		{
			LocateZeroMark(true);
		}

		public virtual void LocateZeroMark(bool qret)
		{
			SetToolTipFun();
		}

		#endregion

		/// <summary>
		/// Last angle read by CurrentAngle, returned while the motor turns or before Init.
		/// </summary>
		double m_an;
		/// <summary>
		/// Host hooks for the Rotate button; when null, RotateMotor or m_Motor.Stop run instead.
		/// </summary>
		public FVV OnRotate, OnRotateStop;

	}
}
