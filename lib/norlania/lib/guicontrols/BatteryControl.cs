using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Interfaces;

namespace norlania.lib.guicontrols
{
    /// <summary>
    /// Battery tab: the charge gauge (percent), the battery's state as text and the warning time
    /// (minutes of charge left) with its Apply button, which calls OnApply.
    /// </summary>
    public class BatteryControl : UserControl
    {
        public ProgressBar Gage = new ProgressBar { Minimum = 0, Maximum = 100, Location = new Point(10, 10), Size = new Size(300, 30) };
        public NumericUpDown WarningTime = new NumericUpDown { Minimum = 0, Maximum = 600, Location = new Point(10, 50), Size = new Size(100, 30) };
        public WarnTime OnApply;
        Button m_apply = new Button { Text = "Apply", Location = new Point(120, 50), AutoSize = true };
        Label m_info = new Label { Location = new Point(10, 90), AutoSize = true };

        public BatteryControl()
        {
            m_apply.Click += (s, e) => { if (OnApply != null) OnApply(); };
            Controls.AddRange(new Control[] { Gage, WarningTime, m_apply, m_info });
        }

        public void SetInfo(BatteryInfo bi)
        {
            m_info.Text = BatteryStatic.BatteryInfoToString(bi);
        }

        public string TextEx()
        {
            return m_info.Text;
        }

        public void SetWarningTime(double minutes)
        {
            WarningTime.Value = (decimal)minutes;
        }
    }
}
