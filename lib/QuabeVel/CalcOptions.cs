/*
 * Lets the user choose the units for the density display and writes them back into a
 * ResolutionParameters object. Init must be called before the dialog is shown, because it keeps a
 * reference to the parameters and fills the controls from them. OK copies the controls back into
 * that same object and recomputes the horizontal and vertical density coefficients. Cancel only
 * closes the dialog, so the parameters stay as they were.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using norlania.valsato.ispc;
using SPCViews;

namespace QuabeVel
{
    /// <summary>
    /// Units of the density dialog: metric or English distance, how horizontal and vertical
    /// densities are shown (per inch, per degree, point spacing) and the nominal distance the
    /// per-inch figures refer to. OK writes them and the density factors back into the
    /// parameters given to Init.
    /// </summary>
    public class CalcOptions : Form
    {
        RadioButton m_metric = new RadioButton { Text = "Metric", AutoSize = true };
        RadioButton m_english = new RadioButton { Text = "English", AutoSize = true };
        ComboBox m_hstyle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        ComboBox m_vstyle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Setting a value outside 0.1 to 10000 throws, so Init raises smaller distances to 0.1
        /// before assigning them.
        /// </summary>
        NumericUpDown m_distance = new NumericUpDown { Minimum = 0.1M, Maximum = 10000, DecimalPlaces = 2 };
        ResolutionParameters m_params;

        public CalcOptions()
        {
            Text = "Units";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            // Manual placement makes the position given through Loc take effect when the dialog
            // opens.
            StartPosition = FormStartPosition.Manual;
            // Both lists hold the ShowResolutionMode names in the order Enum.GetNames returns
            // them, which is by value.
            foreach (ComboBox cb in new[] { m_hstyle, m_vstyle })
                cb.Items.AddRange(Enum.GetNames(typeof(ShowResolutionMode)));
            var t = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            t.Controls.Add(m_metric, 0, 0);
            t.Controls.Add(m_english, 1, 0);
            t.Controls.Add(new Label { Text = "Horizontal density", AutoSize = true }, 0, 1);
            t.Controls.Add(m_hstyle, 1, 1);
            t.Controls.Add(new Label { Text = "Vertical density", AutoSize = true }, 0, 2);
            t.Controls.Add(m_vstyle, 1, 2);
            t.Controls.Add(new Label { Text = "Nominal distance (m)", AutoSize = true }, 0, 3);
            t.Controls.Add(m_distance, 1, 3);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            t.Controls.Add(ok, 0, 4);
            t.Controls.Add(cancel, 1, 4);
            Controls.Add(t);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(320, 200);
            ok.Click += OnOk;
        }

        public Point Loc
        {
            set { Location = value; }
        }

        public void Init(ResolutionParameters _params)
        {
            m_params = _params;
            m_metric.Checked = _params.UseMetrics;
            m_english.Checked = !_params.UseMetrics;
            // The enum value is used directly as the list index, which lines up only when the
            // values run 0, 1, 2 and so on without gaps.
            m_hstyle.SelectedIndex = (int)_params.HDensityShowStyle;
            m_vstyle.SelectedIndex = (int)_params.VDensityShowStyle;
            // A stored distance of 0 or less is shown as 0.1.
            m_distance.Value = (decimal)Math.Max(0.1, _params.CentralDistance);
        }

        void OnOk(object sender, EventArgs e)
        {
            m_params.UseMetrics = m_metric.Checked;
            m_params.HDensityShowStyle = (ShowResolutionMode)m_hstyle.SelectedIndex;
            m_params.VDensityShowStyle = (ShowResolutionMode)m_vstyle.SelectedIndex;
            m_params.CentralDistance = (double)m_distance.Value;
            // ResolutionParameters holds the distance in metres, the display settings in mm.
            var ds = new ClientDisplaySettings { CentralDistance = m_params.CentralDistance * 1000.0 };
            // Each factor is stored under both of its names with the same value, which comes from
            // the chosen display style at the new distance, for example 2500 mm for 2.5 m.
            m_params.hcf = m_params.HDensityCoeff = ds.GetDensCoeff(m_params.HDensityShowStyle);
            m_params.vcf = m_params.VDensCoeff = ds.GetDensCoeff(m_params.VDensityShowStyle);
        }
    }
}
