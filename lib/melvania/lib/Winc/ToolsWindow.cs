using System.Windows.Forms;

namespace melvania.lib.Winc
{
    /// <summary>
    /// Side panel of a view holding its tool windows (each found by its Text), stacked top-down in
    /// the order added. The strip button folds the panel to the strip and opens it again at
    /// restoreSize; folding keeps the open width in restoreSize.
    /// </summary>
    public class ToolsWindow : Panel
    {
        private const int StripWidth = 12;
        private readonly Panel m_pages = new Panel();
        private readonly Button m_flip = new Button();
        private bool m_folded;
        public int restoreSize;

        public ToolsWindow()
        {
            m_pages.Dock = DockStyle.Fill;
            m_pages.AutoScroll = true;
            m_flip.Dock = DockStyle.Left;
            m_flip.Width = StripWidth;
            m_flip.Click += delegate { FlipState(); };
            Controls.Add(m_pages);
            Controls.Add(m_flip);
            restoreSize = Width;
        }

        public Control.ControlCollection ToolWindows
        {
            get { return m_pages.Controls; }
        }

        public void AddToolWindow(Control win)
        {
            win.Dock = DockStyle.Top;
            // a form (DxForm's property pages) is hosted as a child window
            Form form = win as Form;
            if (form != null)
            {
                form.TopLevel = false;
                form.Visible = true;
            }
            m_pages.Controls.Add(win);
            // docking goes from the last control to the first: the newest one comes to the front
            // so that it docks below the earlier ones
            win.BringToFront();
        }

        public Control GetToolWindow(string name)
        {
            foreach (Control win in m_pages.Controls)
                if (win.Text == name)
                    return win;
            return null;
        }

        public void SetVisible(string name, bool visible)
        {
            Control win = GetToolWindow(name);
            if (win != null)
                win.Visible = visible;
        }

        public void FlipState()
        {
            m_folded = !m_folded;
            if (m_folded)
                restoreSize = Width;
            m_pages.Visible = !m_folded;
            Width = m_folded ? StripWidth : restoreSize;
        }
    }
}
