/*
 * Declares forms callback delegates. Both Thread2Thread types take params object arrays, and only
 * the R form returns object.
 */
using System.Windows.Forms;

namespace melvania.lib.Winc {
    public delegate void ColorSelected(ToolStripItemClickedEventArgs e);
    public delegate void SetOwner(Form _f);
    public delegate void SetStatus(string _s);
    public delegate void Thread2ThreadCall(params object[] list);
    public delegate object Thread2ThreadCallR(params object[] list);
}
