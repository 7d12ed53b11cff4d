/*
 * Shows a zoom level with zoom-out and zoom-in buttons, a label for the zoom factor and a MaskView
 * preview. The level is split into a stored step m_zoom and a correction m_zcorr, and Zoom exposes
 * their sum. Every change goes through ZoomChanged, which converts the level with
 * MaskView.ZoomToDouble, raises OnZoom, writes m_zoom back to whichever parameter object SyncUp
 * bound, and updates the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.RSParm;
using melvania.lib.Layers;

namespace melvania.lib.MaskView
{
	public class ucNavZoom : System.Windows.Forms.UserControl, ISyncParams, IReadParams
	{

		public event ZoomHandler OnZoom;

		private System.Windows.Forms.Label label1;
		private int m_zoom = 1;
		MaskView m_maskView;
		private int m_zcorr;
		private System.Windows.Forms.Button m_btnLT;
		private System.Windows.Forms.Button m_btnGT;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Example: with m_zcorr 2, setting Zoom to 5 stores m_zoom 3 and reading Zoom returns 5;
		/// setting 5 again raises nothing.
		/// </summary>
		public int Zoom
		{ 
			get { return m_zoom+m_zcorr; }
			set
			{
				int zv = value-m_zcorr;
				if (m_zoom != zv)
				{
					m_zoom = zv;
					ZoomChanged();
				}
			}
		}

		/// <summary>
		/// Write-only, and it always raises ZoomChanged, even when the value is unchanged.
		/// </summary>
		public int ZCorr
		{ 
			set
			{
				m_zcorr = value;
				ZoomChanged();
			}
		}
	
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private IParams m_ipars;
		private MaskViewParamsNavZoom m_pars;

		public ucNavZoom()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			InitPreView(0);
		}

		/// <summary>
		/// Creates the preview only on the first call but resets its settings on every call, to
		/// zoom 1 with no grid and no active layer.
		/// </summary>
		public void InitPreView(int _zcorr)
		{
			m_zcorr = _zcorr;
			if (m_maskView == null)
			{
				m_maskView = new MaskView();
			}
			m_maskView.ActiveColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			m_maskView.ActiveLayer = null;
			m_maskView.AutoScroll = true;
			m_maskView.Edt = null;
			m_maskView.Grid = 0;
			m_maskView.GridColor = System.Drawing.Color.FromArgb(128, 128, 128);
			m_maskView.Location = new System.Drawing.Point(16, 16);
			m_maskView.Name = "m_maskView";
			m_maskView.Size = new System.Drawing.Size(200, 200);
			m_maskView.TabIndex = 3;
			m_maskView.Zoom = 1;
			Controls.Add(PreView);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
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
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_btnGT = new System.Windows.Forms.Button();
			this.m_btnLT = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 247);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 23);
			this.label1.TabIndex = 4;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(64, 224);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 23);
			this.label2.TabIndex = 4;
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_btnGT
			// 
			this.m_btnGT.BackgroundImage = global::melvania.lib.MaskView.Properties.Resources.zoomin;
			this.m_btnGT.BackgroundImageLayout = ImageLayout.Zoom;
			this.m_btnGT.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnGT.Location = new System.Drawing.Point(97, 290);
			this.m_btnGT.Name = "m_btnGT";
			this.m_btnGT.Size = new System.Drawing.Size(30, 30);
			this.m_btnGT.TabIndex = 6;
			this.m_btnGT.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
			this.m_btnGT.Click += new System.EventHandler(this.m_btnGT_Click);
			// 
			// m_btnLT
			// 
			this.m_btnLT.BackgroundImage = global::melvania.lib.MaskView.Properties.Resources.zoomout;
			this.m_btnLT.BackgroundImageLayout = ImageLayout.Zoom;
			this.m_btnLT.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnLT.Location = new System.Drawing.Point(41, 289);
			this.m_btnLT.Name = "m_btnLT";
			this.m_btnLT.Size = new System.Drawing.Size(30, 30);
			this.m_btnLT.TabIndex = 5;
			this.m_btnLT.Click += new System.EventHandler(this.m_btnLT_Click);
			// 
			// ucNavZoom
			//
			this.Controls.Add(this.m_btnGT);
			this.Controls.Add(this.m_btnLT);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "ucNavZoom";
			this.Size = new System.Drawing.Size(182, 323);
			this.ResumeLayout(false);

		}
		#endregion

		public MaskView PreView
		{
			get { return m_maskView; }
		}

		public void ZoomChanged()
		{
			int z = Zoom;
			double d = MaskView.ZoomToDouble(z);
			if (OnZoom != null)
			{
				OnZoom(d);
			}

			if (m_ipars != null)
			{
				SyncDown(m_ipars);
			}
			else
			{
				SyncDown(m_pars);
			}
			// Formats to two decimals, so a factor of 1.5 shows as "Zoom = 1.50".
			label1.Text = String.Format("Zoom = {0:0.00}", d);
		}

		public void SyncDown(IParams pars)
		{
			// Stores m_zoom rather than Zoom, so the correction is not saved and reloading adds
			// whatever m_zcorr is current. Before any SyncUp, both overloads return without
			// writing.
			if (m_ipars == null) return;
			pars.Set	("ME_Zoom",		m_zoom);
		}

		public void SyncUp(IParams pars)
		{
			m_ipars = pars;
			m_zoom = pars.GetInt	("ME_Zoom");
			ZoomChanged();
		}
		public void SyncDown(MaskViewParamsNavZoom pars)
		{
			if (m_pars == null) return;
			pars.Zoom = m_zoom;
		}

		public void SyncUp(MaskViewParamsNavZoom pars)
		{
			m_pars = pars;
			m_zoom = pars.Zoom;
			ZoomChanged();
		}


		public void Clear()
		{
			if (m_maskView != null) m_maskView.Clear();
		}

		/// <summary>
		/// Steps the uncorrected level by one, with no lower bound; the zoom-in handler has no
		/// upper bound.
		/// </summary>
		private void m_btnLT_Click(object sender, System.EventArgs e)
		{
			m_zoom -= 1;
			ZoomChanged();
		}

		private void m_btnGT_Click(object sender, System.EventArgs e)
		{
			m_zoom += 1;
			ZoomChanged();
		}
	}
}
