/*
 * Edits a scan sector in a two-column table. InitializeFields loads the values and remembers the
 * selection; OnOk writes them back into it. Cancel leaves the selection untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SPCViews;

namespace QuabeVel
{
    /// <summary>
    /// The scan sector: full volume, or the horizontal angles from..to with the front and back
    /// sides and the vertical angles of one side. OK writes the choice into the selection given
    /// to InitializeFields.
    /// </summary>
    public class ScanSectorDialog : Form
    {
        CheckBox m_cbFull = new CheckBox { Text = "Full volume", AutoSize = true };
        /// <summary>
        /// Horizontal bounds accept -360 to 720, so a sector may be given past one turn.
        /// </summary>
        NumericUpDown m_from = new NumericUpDown { Minimum = -360, Maximum = 720, DecimalPlaces = 1 };
        NumericUpDown m_to = new NumericUpDown { Minimum = -360, Maximum = 720, DecimalPlaces = 1 };
        CheckBox m_cbFront = new CheckBox { Text = "Front", AutoSize = true };
        CheckBox m_cbBack = new CheckBox { Text = "Back", AutoSize = true };
        /// <summary>
        /// Vertical bounds are limited to 0 to 180.
        /// </summary>
        NumericUpDown m_low = new NumericUpDown { Minimum = 0, Maximum = 180, DecimalPlaces = 1 };
        NumericUpDown m_high = new NumericUpDown { Minimum = 0, Maximum = 180, DecimalPlaces = 1 };
        RegionsGUISelection m_sel;

        public ScanSectorDialog()
        {
            Text = "Scan Sector";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            var t = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            t.Controls.Add(m_cbFull, 0, 0);
            t.Controls.Add(new Label { Text = "Horizontal from", AutoSize = true }, 0, 1);
            t.Controls.Add(m_from, 1, 1);
            t.Controls.Add(new Label { Text = "Horizontal to", AutoSize = true }, 0, 2);
            t.Controls.Add(m_to, 1, 2);
            t.Controls.Add(m_cbFront, 0, 3);
            t.Controls.Add(m_cbBack, 1, 3);
            t.Controls.Add(new Label { Text = "Vertical from", AutoSize = true }, 0, 4);
            t.Controls.Add(m_low, 1, 4);
            t.Controls.Add(new Label { Text = "Vertical to", AutoSize = true }, 0, 5);
            t.Controls.Add(m_high, 1, 5);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            t.Controls.Add(ok, 0, 6);
            t.Controls.Add(cancel, 1, 6);
            Controls.Add(t);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(300, 260);
            // Also runs when Enter triggers AcceptButton. The handler fires before ShowDialog
            // returns OK, so the selection is already updated when the caller sees OK.
            ok.Click += OnOk;
        }

        /// <summary>
        /// Must be called before the dialog is shown, because OnOk writes into the selection passed
        /// here.
        /// </summary>
        public void InitializeFields(ucScanModes.SectorData d, RegionsGUISelection sel)
        {
            m_sel = sel;
            m_cbFull.Checked = d.fv;
            // Unlike the vertical bounds, from and to are not clamped; a value outside -360..720
            // makes NumericUpDown throw ArgumentOutOfRangeException.
            m_from.Value = (decimal)d.from;
            m_to.Value = (decimal)d.to;
            m_cbFront.Checked = d.front;
            m_cbBack.Checked = d.back;
            // Vertical values are clamped into 0..180: -5 becomes 0, and 200 becomes 180.
            m_low.Value = (decimal)Math.Min(180, Math.Max(0, d.btm));
            m_high.Value = (decimal)Math.Min(180, Math.Max(0, d.top));
        }

        void OnOk(object sender, EventArgs e)
        {
            m_sel.m_FullVolume = m_cbFull.Checked;
            m_sel.m_HFrom = m_from.Value;
            m_sel.m_HTo = m_to.Value;
            // The two side boxes are folded into one vertical mode by VerticalFromFrontBack.
            m_sel.m_Vertical = RegionsGUISelection.VerticalFromFrontBack(m_cbFront.Checked, m_cbBack.Checked);
            m_sel.m_VLow = m_low.Value;
            m_sel.m_VHigh = m_high.Value;
        }
    }
}
