/*
 * Collects settings for checking marker quality: a base file path, typed in or picked with a file
 * browser, a quality limit and three option flags. OK stays disabled until the path names an
 * existing file, which is rechecked on every text change. After the dialog closes with OK, the
 * caller reads the choices through the properties.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace melvania.SdkEx.Processing
{
    // =========================================================================

    public partial class ucMaintCheckMarkersDlg : Form
    {
        public ucMaintCheckMarkersDlg()
        {
            InitializeComponent();
        }

        // -------------------------------------------------------------------------

        private void m_bOpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select Markers Base";
            dlg.Filter = "Markers file (*.mrk)|*.mrk|All Files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            // If the browser is cancelled, the current path is left as it was.
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            // Assigning Text raises TextChanged when the path differs, so the OK button is
            // re-evaluated.
            m_tbFileName.Text = dlg.FileName;
        }

        // -------------------------------------------------------------------------

        public string FName { get { return m_tbFileName.Text; } set { m_tbFileName.Text = value; } }
        public bool FindBestTrans        { get { return m_cbFindTrans.Checked; } }
        public bool AddNewMarkers        { get { return m_cbFindNewMarkers.Checked; } }
        public bool SavePointClouds      { get { return m_cbSavePointCloud.Checked; } }
        /// <summary>
        /// The control stores a decimal, which is converted to double here.
        /// </summary>
        public double QualityLimit       { get { return (double)m_udQualityLimit.Value; } }

        // -------------------------------------------------------------------------

        private void mFNTextChanged(object sender, EventArgs e)
        {
            // An empty path short-circuits before the disk check.
            m_bOk.Enabled = m_tbFileName.Text != "" && File.Exists(m_tbFileName.Text);
        }
    }
}
