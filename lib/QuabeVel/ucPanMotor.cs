/*
 * Implements a pan-motor panel with four buttons (find zero, set zero, rotate, park), an angle
 * selector and a user-angle label, each exposed through a read-only property so the host can wire
 * its handlers. It holds the zero state, a user base and a work angle. Setting ZeroKnown enables
 * Find Zero only while the zero is unknown, and losing the zero clears the base. Setting WorkAngle
 * forwards the value to an optional callback, and UserAngle converts a raw position into an angle
 * relative to the base.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using melvania.SdkEx.GUI;

namespace QuabeVel
{
    public class ucPanMotor : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;
        protected double m_ZeroPanIndex = -500.0;
        protected Label m_labelUserAngleVal;
        protected ucUpAndDown m_RotAngNUD;
        private System.Windows.Forms.ToolTip m_tt = new System.Windows.Forms.ToolTip();
        private Button mb_SetZero;
        private Button mb_Rotate;
        private Label m_labelUserAngleTxt;
        protected double m_shiftAngle;
        protected double m_ubase;
        protected double m_workAngle;
        protected Button mb_Park;
        /// <summary>
        /// Starts false, which matches the Find Zero button being enabled from the designer
        /// defaults until ZeroKnown is first set.
        /// </summary>
        protected bool m_ZeroKnown = false;
        private OnWorkAngleSetDelegate m_OnWorkAngleSet = null;
        protected OnSetZeroDelegate m_OnSetZero;
        protected Button mb_Find0;
        protected Label m_UpDownAngleMove;
        private double m_an = 0.0;

        public Label UserAngleLable
        {
            get { return m_labelUserAngleVal; }
        }
        public ucUpAndDown RotAngNUD
        {
            get { return m_RotAngNUD; }
        }
        public Button ButtonFindZero
        {
            get { return mb_Find0; }
        }
        public Button ButtonPark
        {
            get { return mb_Park; }
        }
        public Button ButtonSetZero
        {
            get { return mb_SetZero; }
        }
        public Button ButtonRotate
        {
            get { return mb_Rotate; }
        }

        /// <summary>
        /// This reads m_ZeroKnown, so the field must be assigned before the call. It also touches a
        /// control, so it must run on the UI thread.
        /// </summary>
        private void _SetFind0()
        {
            mb_Find0.Enabled = !m_ZeroKnown;
        }
        public bool ZeroKnown
        {
            // This may be called from a worker thread. Invoke blocks the caller until the UI
            // thread has updated the button. Find Zero stays enabled only while the zero is
            // unknown.
            set
            {
                m_ZeroKnown = value;
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(_SetFind0));
                else
                    _SetFind0();
                // Losing the zero resets the user base, so UserAngle then equals the raw position.
                if (m_ZeroKnown == false) m_ubase = 0;
            }
            get
            {
                return m_ZeroKnown;
            }
        }
        public OnWorkAngleSetDelegate OnWorkAngleSet
        {
            get { return m_OnWorkAngleSet; }
            set { m_OnWorkAngleSet = value; }
        }
        public OnSetZeroDelegate OnSetZero
        {
            set { m_OnSetZero = value; }
            get { return m_OnSetZero; }
        }

        public double WorkAngle
        {
            get { return m_workAngle; }
            // The callback runs synchronously on the setter's thread on every assignment,
            // including one that repeats the same value.
            set
            {
                // The field is stored before the callback runs, so a callback that reads WorkAngle
                // sees the new value.
                m_workAngle = value;
                if (m_OnWorkAngleSet != null)
                    m_OnWorkAngleSet(value);
            }
        }
        public double CurrentAngle
        {
            get { return m_an; }
        }
        public double ControllerPosition
        {
            get { return 0.0; }
        }

        protected double UserAngle()
        {
            return UserAngle(ControllerPosition);
        }
        /// <summary>
        /// Only one 360 is subtracted, and negative results are left as they are. With base 5,
        /// position 370 gives 5, position 800 gives 435, and position 2 gives -3.
        /// </summary>
        protected double UserAngle(double pos)
        {
            double ua = pos - m_ubase;
            if (ua >= 360)
                ua -= 360;
            return ua;
        }
        /// <summary>
        /// Within this control, m_ubase is only written by the ZeroKnown setter, which zeroes it.
        /// </summary>
        public double UserAngleBase { get { return m_ubase; } }
        public double ZeroPanIndex
        {
            set { m_ZeroPanIndex = value; }
            get { return m_ZeroPanIndex; }
        }

        public ucPanMotor()
        {
            InitializeComponent();
            // In milliseconds, so a tooltip appears after one second of hovering.
            m_tt.InitialDelay = 1000;
            // Must follow InitializeComponent, because it attaches tooltips to buttons created
            // there and those fields are null before that call.
            SetToolTipFun();
        }
        /// <summary>
        /// Only Rotate, Set Zero and Find Zero get tooltips; Park has none. Calling this again
        /// replaces each button's text on the same ToolTip.
        /// </summary>
        protected void SetToolTipFun()
        {
            m_tt.SetToolTip(mb_Rotate, "Move To");
            m_tt.SetToolTip(mb_SetZero, "Set User 0");
            m_tt.SetToolTip(mb_Find0, "Locate Zero Reference");
        }	
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Button images come from this control's resource file, except Park, which uses
        /// SPCViews.Properties.Resources. The decimal arrays give the selector a range of -360 to
        /// 360 and a start value of 10, because the set sign bit in the last int makes the minimum
        /// negative. BeginInit and EndInit bracket the selector so these values are applied
        /// together. Layout stays suspended while the controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucPanMotor));
            this.m_labelUserAngleVal = new System.Windows.Forms.Label();
            this.m_labelUserAngleTxt = new System.Windows.Forms.Label();
            this.m_UpDownAngleMove = new System.Windows.Forms.Label();
            this.mb_Find0 = new System.Windows.Forms.Button();
            this.mb_SetZero = new System.Windows.Forms.Button();
            this.mb_Rotate = new System.Windows.Forms.Button();
            this.mb_Park = new System.Windows.Forms.Button();
            this.m_RotAngNUD = new ucUpAndDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_RotAngNUD)).BeginInit();
            this.SuspendLayout();
            // 
            // m_labelUserAngleVal
            // 
            this.m_labelUserAngleVal.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_labelUserAngleVal.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_labelUserAngleVal.Location = new System.Drawing.Point(328, 11);
            this.m_labelUserAngleVal.Name = "m_labelUserAngleVal";
            this.m_labelUserAngleVal.Size = new System.Drawing.Size(91, 26);
            this.m_labelUserAngleVal.TabIndex = 5;
            this.m_labelUserAngleVal.Text = "0.0";
            this.m_labelUserAngleVal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_labelUserAngleTxt
            // 
            this.m_labelUserAngleTxt.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_labelUserAngleTxt.Location = new System.Drawing.Point(223, 7);
            this.m_labelUserAngleTxt.Name = "m_labelUserAngleTxt";
            this.m_labelUserAngleTxt.Size = new System.Drawing.Size(158, 31);
            this.m_labelUserAngleTxt.TabIndex = 9;
            this.m_labelUserAngleTxt.Text = "Angle:";
            // 
            // m_UpDownAngleMove
            // 
            this.m_UpDownAngleMove.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_UpDownAngleMove.Location = new System.Drawing.Point(3, 9);
            this.m_UpDownAngleMove.Name = "m_UpDownAngleMove";
            this.m_UpDownAngleMove.Size = new System.Drawing.Size(131, 29);
            this.m_UpDownAngleMove.TabIndex = 9;
            this.m_UpDownAngleMove.Text = "Move to User angle:";
            // 
            // mb_Find0
            // 
            this.mb_Find0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mb_Find0.Image = ((System.Drawing.Image)(resources.GetObject("mb_Find0.Image")));
            this.mb_Find0.Location = new System.Drawing.Point(166, 245);
            this.mb_Find0.Name = "mb_Find0";
            this.mb_Find0.Size = new System.Drawing.Size(128, 128);
            this.mb_Find0.TabIndex = 10;
            this.mb_Find0.Visible = true;
            // 
            // mb_SetZero
            // 
            this.mb_SetZero.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mb_SetZero.Image = ((System.Drawing.Image)(resources.GetObject("mb_SetZero.Image")));
            this.mb_SetZero.Location = new System.Drawing.Point(8, 245);
            this.mb_SetZero.Name = "mb_SetZero";
            this.mb_SetZero.Size = new System.Drawing.Size(128, 128);
            this.mb_SetZero.TabIndex = 7;
            // 
            // mb_Rotate
            // 
            this.mb_Rotate.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolTip;
            this.mb_Rotate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mb_Rotate.Image = ((System.Drawing.Image)(resources.GetObject("mb_Rotate.Image")));
            this.mb_Rotate.Location = new System.Drawing.Point(8, 93);
            this.mb_Rotate.Name = "mb_Rotate";
            this.mb_Rotate.Size = new System.Drawing.Size(128, 128);
            this.mb_Rotate.TabIndex = 8;
            this.mb_Rotate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // mb_Park
            // 
            this.mb_Park.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mb_Park.Image = global::SPCViews.Properties.Resources.Park1;
            this.mb_Park.Location = new System.Drawing.Point(166, 93);
            this.mb_Park.Name = "mb_Park";
            this.mb_Park.Size = new System.Drawing.Size(128, 128);
            this.mb_Park.TabIndex = 10;
            this.mb_Park.Visible = true;
            // 
            // m_RotAngNUD
            // 
            this.m_RotAngNUD.DecimalPlaces = 1;
            this.m_RotAngNUD.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_RotAngNUD.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_RotAngNUD.Location = new System.Drawing.Point(133, 4);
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
            this.m_RotAngNUD.Size = new System.Drawing.Size(84, 33);
            this.m_RotAngNUD.TabIndex = 6;
            this.m_RotAngNUD.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // ucPanMotor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.mb_Park);
            this.Controls.Add(this.mb_Find0);
            this.Controls.Add(this.m_labelUserAngleVal);
            this.Controls.Add(this.m_RotAngNUD);
            this.Controls.Add(this.mb_SetZero);
            this.Controls.Add(this.mb_Rotate);
            this.Controls.Add(this.m_UpDownAngleMove);
            this.Controls.Add(this.m_labelUserAngleTxt);
            this.Name = "ucPanMotor";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(660, 392);
            ((System.ComponentModel.ISupportInitialize)(this.m_RotAngNUD)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
