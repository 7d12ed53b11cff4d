using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Layers;
using melvania.SdkEx.Processing;
using norlania.lib.math.geom;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The Preview tab: the last preview picture, the choice of new scan areas on it or on the
	/// last scan, and what becomes of the preview scan file (kept or deleted, exported).
	/// </summary>
	public class ucPreViewDens : UserControl
	{
		private GUIScanParameters m_pars;
		private PictureBox m_pic;
		private CheckBox m_cbDelete, m_cbExport;
		public Button NewArea, AreaFromLastScan, SaveAreaFromLastScan;

		public ucPreViewDens()
		{
			m_pic = new PictureBox() { Left = 8, Top = 8, Width = 250, Height = 125, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
			NewArea = new Button() { Text = "New Area", Left = 8, Top = 140, Width = 250 };
			AreaFromLastScan = new Button() { Text = "Area from Last Scan", Left = 8, Top = 168, Width = 250 };
			SaveAreaFromLastScan = new Button() { Text = "Last Scan as Preview", Left = 8, Top = 196, Width = 250 };
			m_cbDelete = new CheckBox() { Text = "Delete Preview Scan", Left = 8, Top = 228, Width = 250 };
			m_cbExport = new CheckBox() { Text = "Export Preview Scan", Left = 8, Top = 252, Width = 250 };
			m_cbDelete.CheckedChanged += delegate { if (m_pars != null) m_pars.DeletePreviewScan = m_cbDelete.Checked; };
			m_cbExport.CheckedChanged += delegate { if (m_pars != null) m_pars.AutoExportPreview = m_cbExport.Checked; };
			Controls.AddRange(new Control[] { m_pic, NewArea, AreaFromLastScan, SaveAreaFromLastScan, m_cbDelete, m_cbExport });
		}

		public void Init(GUIScanParameters pars)
		{
			m_pars = pars;
			SyncUp();
		}

		public void SyncUp()
		{
			if (m_pars == null)
				return;
			m_cbDelete.Checked = m_pars.DeletePreviewScan;
			m_cbExport.Checked = m_pars.AutoExportPreview;
		}

		public bool bDel() { return m_cbDelete.Checked; }
		public bool bExp() { return m_cbExport.Checked; }

		/// <summary>
		/// Shows the amplitude of a new preview picture.
		/// </summary>
		public void newPreview(object sender, RSPadCS pic)
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate { newPreview(sender, pic); }));
				return;
			}
			Image old = m_pic.Image;
			m_pic.Image = pic == null ? null : RGBComposite.MakeBitmap(pic.RSP.GetBedArray("A"), "A");
			if (old != null)
				old.Dispose();
		}
	}
}
