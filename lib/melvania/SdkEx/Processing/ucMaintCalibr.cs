/*
 * Dialog whose three labels show caller-given text; its four buttons close it with OK, Ignore,
 * Cancel or Retry results.
 */
namespace melvania.SdkEx.Processing

{
            using System.Windows.Forms;
public partial class ucMaintCalibr : Form

{
    public ucMaintCalibr()
    {
        InitializeComponent();
    }

    /// <summary>
    /// InitializeComponent must run first, since it creates the labels these texts overwrite.
    /// </summary>
    public ucMaintCalibr(string Line1, string Line2, string Line3)
    {
        InitializeComponent();
        m_Line1.Text = Line1;
        m_Line2.Text = Line2;
        m_Line3.Text = Line3;
    }
}
}
