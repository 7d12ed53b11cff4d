/*
 * Pairs a numeric box with a track bar so one double value can be typed or dragged between limits
 * shown in two labels. The bar only holds integers, so values are multiplied by scale, which
 * SetTickFreq picks from the range width whenever SetRange sets new limits. SyncBar carries box
 * changes to the bar and raises ValueChanged, and SyncBox carries bar scrolls back into the box.
 * The relaxed flag is shared state that mutes SyncBar while SetRange rebuilds the limits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.sc.XSelection{
	public class ucFloatBar : System.Windows.Forms.UserControl {

		private System.ComponentModel.Container components;
        private Label ml_minValue;
        private Label ml_maxValue;
        public NumericUpDown m_valueBox;
        public TrackBar m_bar;
        /// <summary>
        /// True only inside SetRange, until just before the final bar update.
        /// </summary>
        private bool relaxed;
        /// <summary>
        /// Both formats receive the unrounded min and max passed to SetRange.
        /// </summary>
        public string fromFmt = "from {0:f2}";
        public string toFmt = "to {0:f2}";
        
        #region CTor
        public ucFloatBar(){
			InitializeComponent();

			// Setting the box from SyncBox raises ValueChanged, which runs SyncBar, so a bar
			// scroll also reaches ValueChanged listeners.
			EventHandler sync = new EventHandler(SyncBar);
			m_valueBox.ValueChanged += sync;
			m_valueBox.LostFocus += sync;
			this.LostFocus += sync;			
			m_bar.Scroll += new EventHandler(SyncBox);
		}
		
		protected override void Dispose( bool disposing ){
			if( disposing ){
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent(){
            this.m_bar = new System.Windows.Forms.TrackBar();
            this.ml_minValue = new System.Windows.Forms.Label();
            this.ml_maxValue = new System.Windows.Forms.Label();
            this.m_valueBox = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_valueBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_bar
            // 
            this.m_bar.Location = new System.Drawing.Point(24, 40);
            this.m_bar.Name = "m_bar";
            this.m_bar.Size = new System.Drawing.Size(264, 42);
            this.m_bar.TabIndex = 0;
            // 
            // ml_minValue
            // 
            this.ml_minValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_minValue.Location = new System.Drawing.Point(8, 8);
            this.ml_minValue.Name = "ml_minValue";
            this.ml_minValue.Size = new System.Drawing.Size(88, 22);
            this.ml_minValue.TabIndex = 1;
            this.ml_minValue.Text = "from: 4000";
            // 
            // ml_maxValue
            // 
            this.ml_maxValue.Location = new System.Drawing.Point(208, 8);
            this.ml_maxValue.Name = "ml_maxValue";
            this.ml_maxValue.Size = new System.Drawing.Size(88, 22);
            this.ml_maxValue.TabIndex = 2;
            this.ml_maxValue.Text = "to 12000";
            this.ml_maxValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_valueBox
            // 
            this.m_valueBox.Location = new System.Drawing.Point(104, 8);
            this.m_valueBox.Name = "m_valueBox";
            this.m_valueBox.Size = new System.Drawing.Size(96, 20);
            this.m_valueBox.TabIndex = 3;
            // 
            // ucFloatBar
            // 
            this.Controls.Add(this.m_valueBox);
            this.Controls.Add(this.ml_maxValue);
            this.Controls.Add(this.ml_minValue);
            this.Controls.Add(this.m_bar);
            this.Name = "ucFloatBar";
            this.Size = new System.Drawing.Size(300, 96);
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_valueBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        #region properties
        /// <summary>
        /// Limits are read back from the box, so they are the values rounded to its DecimalPlaces.
        /// </summary>
        public double MinValue{
			get{ return (double)m_valueBox.Minimum; }
        }
        public double MaxValue{
			get{ return (double)m_valueBox.Maximum; }			
        }
        #endregion
        #region event
        /// <summary>
        /// Raised only from SyncBar.
        /// </summary>
        private event EventHandler ValueChangeEvent;
        public event EventHandler ValueChanged{
            add { ValueChangeEvent += value; }
            remove { ValueChangeEvent -= value; }
        }
        #endregion
        #region functions
        /// <summary>
        /// Bar units per value unit; stays 1 until the first SetRange.
        /// </summary>
        double scale = 1;
        public void SetRange(double min, double max){
			int dp = m_valueBox.DecimalPlaces;
            // Stops SyncBar from moving the bar or raising ValueChanged while the limits change.
            relaxed = true;
            // Rounded to the box's DecimalPlaces so the limits are values the box can hold.
            decimal _min = Math.Round((decimal)min, dp);
            decimal _max = Math.Round((decimal)max, dp);
			// Widen both limits first so the clamped value below is accepted by both controls
			// before the narrowing further down.
			m_valueBox.Minimum = Math.Min(m_valueBox.Minimum, _min);
			// This still uses the previous scale; it is recomputed after SetTickFreq.
			m_bar.Minimum = (int)(m_valueBox.Minimum * (decimal)scale);
			m_valueBox.Maximum = Math.Max(m_valueBox.Maximum, _max);
            m_bar.Maximum = (int)(m_valueBox.Maximum * (decimal)scale);
			// Runs while both limit pairs are still widened, so the clamped value fits either
			// range.
			Value = Math.Min((double)_max, Math.Max((double)_min, Value));
			SetTickFreq(max-min);

            ml_minValue.Text = string.Format(fromFmt, min);
            m_valueBox.Minimum = _min;
			// With the new scale, 4000 to 12000 gives bar limits of 80 and 240.
			m_bar.Minimum = (int)Math.Round(min*scale);
            ml_maxValue.Text = string.Format(toFmt, max);
            m_valueBox.Maximum = _max;
			m_bar.Maximum = (int)Math.Round(max*scale);
            relaxed = false;
            // Clamped to the bar's limits so rounding cannot put the position outside them.
            m_bar.Value = Math.Max(m_bar.Minimum, Math.Min(m_bar.Maximum, (int)Math.Round((decimal)scale*m_valueBox.Value)));
        }
        public double Value{
	        get{ return (double)m_valueBox.Value; }
	        set{
				// NumericUpDown rejects values outside its limits, so clamp first.
				if( value < (double)m_valueBox.Minimum ){
					m_valueBox.Value = m_valueBox.Minimum;
				} else if( value > (double)m_valueBox.Maximum ){
					m_valueBox.Value = m_valueBox.Maximum;
				} else {
					m_valueBox.Value = (decimal)value;
				}
			}
		}
		
		private void SyncBar(object sender, EventArgs ea){
			if( !relaxed ){
				// With scale 0.02, a box value of 5000 puts the bar at 100.
				m_bar.Value = (int)Math.Round((decimal)scale*m_valueBox.Value);
			}
            if( ValueChangeEvent != null && !relaxed ){
                ValueChangeEvent(this, EventArgs.Empty);
            }
        }
		private void SyncBox(object sender, EventArgs ea){
			// Bar 100 with scale 0.02 gives 5000.
			double true_val = m_bar.Value / scale;
			// If the box already matches the bar position, leave it so the typed value is not
			// overwritten.
			if( Math.Abs(m_valueBox.Value - (decimal)true_val) < 0.0001M ){
				return;
			} else if( true_val < (double)m_valueBox.Minimum + 0.5 / scale ){
				m_valueBox.Value = m_valueBox.Minimum;
			} else if( true_val > (double)m_valueBox.Maximum  - 0.5 / scale ){
				m_valueBox.Value = m_valueBox.Maximum;
			} else {
				m_valueBox.Value = (decimal)true_val;
			}
		}
		private void SetTickFreq(double diff){
			// Tick spacing and page step stay at 10 bar units whatever the scale.
			m_bar.TickFrequency = 10;
			m_bar.LargeChange = 10;
			
			// Scale gives about 100 to 200 bar steps over the range. Example: 4000 to 12000 gives
			// diff 8000, by 1000 and 8, so scale is 0.02 (bar 80 to 240) and the increment is 200.
			double by = Math.Pow(10, Math.Floor(Math.Log10(diff)));
			diff /= by;
			// Diff now lies from 1 up to 10. For a range of 150, by is 100 and diff is 1.5, so
			// scale is 1 (150 bar steps) and the increment is 5.
			if( diff < 2 ){
				scale = 100 / by;
				m_valueBox.Increment = (decimal)(by/20);
			} else if(diff < 4){
				scale = 50 / by;
				m_valueBox.Increment = (decimal)(by/10);
			} else {
				scale = 20 / by;
				m_valueBox.Increment = (decimal)(by/5);
			}
		}
        #endregion
	}

}
