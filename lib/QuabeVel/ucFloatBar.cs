/*
 * Pairs a slider with a numeric box so both show the same value, which may have decimals even
 * though the slider holds only whole numbers. Box edits and focus loss move the slider through
 * SyncBar, and slider scrolling sets the box through SyncBox. SetRange changes the limits of both
 * controls and picks the scale through SetTickFreq. While SetRange runs, the relaxed flag stops
 * SyncBar from moving the slider and from raising ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using norlania.lib.math;

namespace QuabeVel
{
    /// <summary>
    /// Pairs a TrackBar with a numeric box. The bar holds only integers, so it stores value *
    /// scale, and the two controls are kept in step by SyncBar and SyncBox.
    /// </summary>
    public class ucFloatBar : UserControl
    {
        /// <summary>
        /// SetRange applies these as temporary limits to the box and the bar before it sets the
        /// requested range.
        /// </summary>
        private double min_value;
        private double max_value = 10000;


        private Container components;
        private Label ml_minValue;
        private Label ml_maxValue;
        public TrackBar m_bar;
        public melvania.SdkEx.GUI.ucUpAndDown m_valueBox1;
        /// <summary>
        /// SetRange fills these with one double; f0 shows it with no decimals.
        /// </summary>
        public string fromFmt = "from {0:f0}";
        public string toFmt = "to {0:f0}";

        /// <summary>
        /// True only inside SetRange, while the limits are inconsistent; SyncBar then does nothing.
        /// </summary>
        private bool relaxed = false;

        public ucFloatBar()
        {
            InitializeComponent();
            // Focus loss on the box or on the control also calls SyncBar, so the bar catches up
            // even when no value change fired.
            m_valueBox1.ValueChanged += new EventHandler(SyncBar);
            m_valueBox1.LostFocus += new EventHandler(SyncBar);
            this.LostFocus += new EventHandler(SyncBar);
            // Scroll is raised only by user movement of the bar, not when code sets m_bar.Value,
            // so SyncBar's own writes do not loop back here.
            m_bar.Scroll += new EventHandler(SyncBox);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_bar = new System.Windows.Forms.TrackBar();
            this.ml_minValue = new System.Windows.Forms.Label();
            this.ml_maxValue = new System.Windows.Forms.Label();
            this.m_valueBox1 = new melvania.SdkEx.GUI.ucUpAndDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).BeginInit();
            this.SuspendLayout();
            // 
            // m_bar
            // 
            this.m_bar.Location = new System.Drawing.Point(13, 109);
            this.m_bar.Name = "m_bar";
            this.m_bar.Size = new System.Drawing.Size(352, 45);
            this.m_bar.TabIndex = 0;
            // 
            // ml_minValue
            // 
            this.ml_minValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ml_minValue.Location = new System.Drawing.Point(0, 37);
            this.ml_minValue.Name = "ml_minValue";
            this.ml_minValue.Size = new System.Drawing.Size(121, 29);
            this.ml_minValue.TabIndex = 1;
            this.ml_minValue.Text = "from: 4000";
            // 
            // ml_maxValue
            // 
            this.ml_maxValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ml_maxValue.Location = new System.Drawing.Point(269, 34);
            this.ml_maxValue.Name = "ml_maxValue";
            this.ml_maxValue.Size = new System.Drawing.Size(119, 29);
            this.ml_maxValue.TabIndex = 2;
            this.ml_maxValue.Text = "to 12000";
            this.ml_maxValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_valueBox1
            // 
            this.m_valueBox1.DecimalPlaces = 0;
            this.m_valueBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 26F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_valueBox1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_valueBox1.Location = new System.Drawing.Point(105, 3);
            this.m_valueBox1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_valueBox1.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
            this.m_valueBox1.Minimum = new decimal(new int[] {
            -1,
            -1,
            -1,
            -2147483648});
            this.m_valueBox1.Name = "m_valueBox1";
            this.m_valueBox1.Size = new System.Drawing.Size(157, 100);
            this.m_valueBox1.TabIndex = 4;
            this.m_valueBox1.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // ucFloatBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.m_valueBox1);
            this.Controls.Add(this.ml_maxValue);
            this.Controls.Add(this.ml_minValue);
            this.Controls.Add(this.m_bar);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Name = "ucFloatBar";
            this.Size = new System.Drawing.Size(385, 154);
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public double MinValue
        {
            // Reads the box limit, which SetRange sets to the rounded requested minimum.
            get { return (double)m_valueBox1.Minimum; }
        }
        public double MaxValue
        {
            get { return (double)m_valueBox1.Maximum; }
        }

        public event EventHandler ValueChanged;

        public void SetRange(double min, double max)
        {
            int dp = m_valueBox1.DecimalPlaces;

            relaxed = true;
            m_valueBox1.Minimum = (decimal)min_value;
            m_bar.Minimum = (int)min_value;
            m_valueBox1.Maximum = (decimal)max_value;
            m_bar.Maximum = (int)max_value;
            // This runs before the scaled limits are set because it chooses scale. For a range of
            // 0 to 3, diff is 3, so scale is 5 and the bar spans 0 to 15.
            SetTickFreq((int)(max - min));

            // Assigned while relaxed, so it is clamped to the temporary limits and raises no
            // ValueChanged.
            Value = min;

            // Negative minimums become 0, and the result is rounded to the box's decimal places.
            double r = Math.Round(Math.Max(min, 0), dp);
            ml_minValue.Text =
                string.Format(fromFmt, r);
            m_valueBox1.Minimum = (decimal)r;
            // For a minimum of 0.5 at scale 10, the bar minimum is 5.
            m_bar.Minimum = (int)Math.Round(r * scale);
            r = Math.Round(max, dp);
            ml_maxValue.Text =
                string.Format(toFmt, max);
            m_valueBox1.Maximum = (decimal)r;
            m_bar.Maximum = (int)Math.Round(r * scale);

            relaxed = false;
            // Set directly because the box changes made while relaxed did not move the bar.
            m_bar.Value = (int)Math.Round(scale * m_valueBox1.Value);
        }

        public double Value
        {
            get { return (double)m_valueBox1.Value; }
            set
            {
                // Out-of-range input is clamped to the box limits instead of being assigned
                // directly.
                if (value < (double)m_valueBox1.Minimum)
                {
                    m_valueBox1.Value = m_valueBox1.Minimum;
                    return;
                }
                if (value > (double)m_valueBox1.Maximum)
                {
                    m_valueBox1.Value = m_valueBox1.Maximum;
                    return;
                }
                m_valueBox1.Value = (decimal)value;
            }
        }

        private void SyncBar(object sender, EventArgs ea)
        {
            // With value 1.3 and scale 10, the bar moves to 13.
            if (!relaxed)
                m_bar.Value = (int)Math.Round(scale * m_valueBox1.Value);

            // Not raised while relaxed, so SetRange reports no change.
            if (ValueChanged != null && !relaxed)
                ValueChanged(this, EventArgs.Empty);
        }

        private void SyncBox(object sender, EventArgs ea)
        {
            // A bar position of 7 at scale 5 gives 1.4.
            double r = (double)m_bar.Value / scale;

            // If the box already shows this value, it is not set again, so SyncBar does not
            // re-raise ValueChanged.
            if (Math.Abs(m_valueBox1.Value - (decimal)r) < 0.0001M)
                return;

            // Не е сигурно, че ще се задържи във вътр. областите!

            if (r < (double)m_valueBox1.Minimum + 0.5 / scale)
            {
                // This is reached when r is within half a bar step of the minimum. At scale 5 with
                // minimum 1, the cutoff is 1.1, so r = 1.0 snaps to exactly 1.
                m_valueBox1.Value = m_valueBox1.Minimum;
                return;
            }
            // This is the same half-step snap at the top. At scale 2 with maximum 9.5, any r above
            // 9.25 becomes 9.5.
            if (r > (double)m_valueBox1.Maximum - 0.5 / scale)
            {
                m_valueBox1.Value = m_valueBox1.Maximum;
                return;
            }
            // This is an inner position. It is written as is, and the box setter raises SyncBar,
            // which re-rounds the bar.
            m_valueBox1.Value = (decimal)r;
        }

        /// <summary>
        /// Bar units per value unit. SetTickFreq resets it on every range change.
        /// </summary>
        int scale = 1;
        /// <summary>
        /// diff is the truncated width of the range. Increment is set only in some branches; the
        /// others keep the increment from the previous call.
        /// </summary>
        private void SetTickFreq(int diff)
        {
            // It is reset first, so every branch that does not set scale leaves it at 1.
            scale = 1;

            // A range of 0 to 1.5 truncates to diff 1 and gets scale 10, so the bar moves in steps
            // of 0.1.
            if (diff < 2)
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                m_valueBox1.Increment = 0.05M;
                scale = 10;
                return;
            }
            if (diff < 5)
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                m_valueBox1.Increment = 0.1M;
                scale = 5;
                return;
            }
            if (diff < 10)
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                m_valueBox1.Increment = 0.2M;
                scale = 2;
                return;
            }
            if (diff < 20)
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                m_valueBox1.Increment = 0.5M;
                return;
            }
            // From this point no branch sets scale. Only the diff < 100 branch sets Increment, so
            // other ranges keep whichever step an earlier call set.
            if (diff < 50)
            {
                m_bar.TickFrequency = 2;
                m_bar.LargeChange = 5;
                return;
            }
            if (diff < 100)
            {
                m_bar.TickFrequency = 5;
                m_bar.LargeChange = 10;
                m_valueBox1.Increment = 5;
                return;
            }
            if (diff < 200)
            {
                m_bar.TickFrequency = 10;
                return;
            }
            if (diff < 500)
            {
                m_bar.TickFrequency = 20;
                return;
            }
            if (diff < 1000)
            {
                m_bar.TickFrequency = 50;
                return;
            }
            if (diff < 2000)
            {
                m_bar.TickFrequency = 100;
                return;
            }
            if (diff < 5000)
            {
                m_bar.TickFrequency = 200;
                return;
            }
            // This covers diff of 5000 or more, and also covers ranges too large for an int. For
            // those, the truncated diff is undefined and may come out negative, which the diff < 2
            // branch catches first.
            m_bar.TickFrequency = 500;
        }

    }
}
