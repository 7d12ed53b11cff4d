/*
 * Builds a borderless side panel for a DxForm, with a mesh list in a top strip, a splitter, and a
 * tab control below that holds an align control and six property pages. The constructor wires each
 * page to the form, records it in a keyed table and places it on its tab. Callers reach the table,
 * the list and the align control through properties. Parameter sync is passed on to the list, and
 * a flag set can strip tabs. Disposal releases the code-built controls together with the designer
 * ones.
 */
#region Using directives

using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Drawing.Drawing2D;

using norlania.lib.math.geom;
using norlania.lib.math;

using melvania;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.lib.Resources;
using melvania.lib.GUIInterfaces;

using melvania.dx;
using melvania.dx.DxControl;
using melvania.dx.DxInterfaces;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxProvider;
using melvania.lib.Interfaces;

#endregion Using directives

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for DxFormPropertyPages.
	/// </summary>
	public class DxFormPropertyPages : System.Windows.Forms.Form, ISyncParamsEx
	{
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Tab pages keyed by "PARAMS", "SHOWHIDE", "ALIGNINFO", "BOUNDBOX", "MASKS" and "PICK";
		/// Hashtable.Add throws on a duplicate key, so each key is added once.
		/// </summary>
		private Hashtable m_PPages = new Hashtable();

		/// <summary>
		/// Returns the live table itself, so a caller who adds or removes entries changes what this
		/// form holds, and the tabs are not updated to match.
		/// </summary>
		public Hashtable Pages { get { return m_PPages; } }
		private System.Windows.Forms.Panel m_panelTab;
		/// <summary>
		/// Holds eight tab pages; the Turn Table page gets no content in this code.
		/// </summary>
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage m_PickPage;
		private System.Windows.Forms.TabPage m_maskPage;
		private System.Windows.Forms.TabPage m_ttPage;
		private System.Windows.Forms.TabPage m_AlignInfoPage;
		private System.Windows.Forms.TabPage m_showPage;
		private System.Windows.Forms.TabPage m_AlCtrlPage;
		private System.Windows.Forms.TabPage m_ParamsPage;
		private System.Windows.Forms.TabPage m_BoundPage;

		private System.Windows.Forms.Splitter m_splitterHor;
		/// <summary>
		/// Top-docked strip 96 pixels high above an 8-pixel splitter, so the tab control fills the
		/// remaining 309 - 96 - 8 = 205 pixels, which matches its designer size.
		/// </summary>
		private System.Windows.Forms.Panel m_panelShowHide;
		/// <summary>
		/// Created as MeshLV and cast to Control for layout and disposal and to ISyncParamsEx for
		/// syncing, so whatever is assigned here must be both.
		/// </summary>
		private IMLVControl m_listView;
		private AlignControl m_alctrl;

		public IMLVControl MLV { get { return m_listView; } }
		public IAlignControl AlignControl { get { return m_alctrl; } }

		public DxFormPropertyPages(DxForm form)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The mesh list is built in code, not by the designer, so it is added to the top panel
			// and docked here after InitializeComponent has created that panel.
			m_listView = new MeshLV();
			m_listView.Init(null);
			m_panelShowHide.Controls.AddRange(new System.Windows.Forms.Control[] { (Control) m_listView });
			// The four widths add up to 98 + 26 + 42 + 42 = 208 pixels, which is the width the
			// designer gives the panel and the form.
			m_listView.SetColumnWidth("Name", 98);
			m_listView.SetColumnWidth("##", 26);
			m_listView.SetColumnWidth("Visible", 42);
			m_listView.SetColumnWidth("Status", 42);
			((Control) m_listView).Dock = System.Windows.Forms.DockStyle.Fill;
			((Control) m_listView).Name = "m_listView";
			((Control) m_listView).Size = new System.Drawing.Size(208, 92);
			((Control) m_listView).TabIndex = 0;

			// SetEnv receives the list created above, so the list must exist before the align
			// control is set up.
			m_alctrl = new AlignControl();
			m_alctrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_alctrl.SetEnv(form, m_listView);
			m_AlCtrlPage.Controls.Add(m_alctrl);


			ParametersPPage ppparams = new ParametersPPage();
			ppparams.Dock = System.Windows.Forms.DockStyle.Fill;
			ppparams.HostedControl = form;
			ppparams.MeshView = form;
			m_PPages.Add("PARAMS", ppparams);

			ShowHidePPage ppshowhide = new ShowHidePPage();
			ppshowhide.Dock = System.Windows.Forms.DockStyle.Fill;
			ppshowhide.HostedControl = form;
			ppshowhide.MeshView = form;
			m_PPages.Add("SHOWHIDE", ppshowhide);

			AllignInfoPPage ppal = new AllignInfoPPage();
			ppal.Dock = System.Windows.Forms.DockStyle.Fill;
			ppal.HostedControl = form;
			ppal.MeshView = form;
			m_PPages.Add("ALIGNINFO", ppal);

			BoundBoxPPage ppbb = new BoundBoxPPage();
			ppbb.Dock = System.Windows.Forms.DockStyle.Fill;
			ppbb.HostedControl = form;
			ppbb.MeshView = form;
			m_PPages.Add("BOUNDBOX", ppbb);

			// Masks and Pick host form.m_dxCtrl, while the other pages host the form itself;
			// MeshView is the form for all of them.
			MasksPPage ppmasks = new MasksPPage();
			ppmasks.Dock = System.Windows.Forms.DockStyle.Fill;
			// The m_dxCtrl reference is read once here, so these two pages keep whatever control
			// the form held at construction.
			ppmasks.HostedControl = form.m_dxCtrl;
			ppmasks.MeshView = form;
			m_PPages.Add("MASKS", ppmasks);

			// Pick is the first tab added in InitializeComponent and SelectedIndex is 0, so its
			// page shows when the form opens unless PagesToShow removes it.
			PickPPage pppick = new PickPPage();
			pppick.Dock = System.Windows.Forms.DockStyle.Fill;
			pppick.HostedControl = form.m_dxCtrl;
			pppick.MeshView = form;
			m_PPages.Add("PICK", pppick);

			// Pages are only attached to their tabs after all six are built, so every entry in
			// Pages is also shown on a tab.
			m_ParamsPage.Controls.Add(ppparams);
			m_showPage.Controls.Add(ppshowhide);
			m_AlignInfoPage.Controls.Add(ppal);
			m_BoundPage.Controls.Add(ppbb);
			m_maskPage.Controls.Add(ppmasks);
			m_PickPage.Controls.Add(pppick);

		}

		/// <summary>
		/// Parameter syncing goes to the mesh list only; the tab pages are not synced from here.
		/// </summary>
		public virtual void SyncUp(IVParams pars)
		{
			((ISyncParamsEx)m_listView).SyncUp(pars);
		}
		public virtual void SyncDown(IVParams pars)
		{
			((ISyncParamsEx)m_listView).SyncDown(pars);
		}

		/// <summary>
		/// Each cleared flag removes its tab; set flags never re-add one, so only the first
		/// assignment can narrow the set and later ones can only remove more. The Turn Table tab
		/// has no flag and always stays.
		/// </summary>
		public DXPAGES PagesToShow { set {
				// Example: with value = BOX | PICK, the MASK, ALIGN, SHOW, PARS and ACTRL tests
				// are all zero, so five tabs go and BoundBox, Pick and Turn Table remain.
				if ((value&DXPAGES.BOX) == 0)
					tabControl1.TabPages.Remove(m_BoundPage);
				if ((value&DXPAGES.MASK) == 0)
					tabControl1.TabPages.Remove(m_maskPage);
				if ((value&DXPAGES.PICK) == 0)
					tabControl1.TabPages.Remove(m_PickPage);
				if ((value&DXPAGES.ALIGN) == 0)
					tabControl1.TabPages.Remove(m_AlignInfoPage);
				if ((value&DXPAGES.SHOW) == 0)
					tabControl1.TabPages.Remove(m_showPage);
				if ((value&DXPAGES.PARS) == 0)
					tabControl1.TabPages.Remove(m_ParamsPage);
				if ((value&DXPAGES.ACTRL) == 0)
					tabControl1.TabPages.Remove(m_AlCtrlPage);
			}
		}

		/// <summary>
		/// The mesh list and align control are created in code, not tracked by components, so they
		/// are disposed explicitly here.
		/// </summary>
		protected override void Dispose( bool disposing )
        {
			// When called from the finalizer with disposing false, only the base class runs, and
			// no managed controls are touched.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				((Control)m_listView).Dispose();
				m_alctrl.Dispose();
			}
			base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.m_panelTab = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.m_PickPage = new System.Windows.Forms.TabPage();
            this.m_maskPage = new System.Windows.Forms.TabPage();
            this.m_ttPage = new System.Windows.Forms.TabPage();
            this.m_AlignInfoPage = new System.Windows.Forms.TabPage();
            this.m_showPage = new System.Windows.Forms.TabPage();
            this.m_AlCtrlPage = new System.Windows.Forms.TabPage();
            this.m_ParamsPage = new System.Windows.Forms.TabPage();
            this.m_BoundPage = new System.Windows.Forms.TabPage();
            this.m_splitterHor = new System.Windows.Forms.Splitter();
            this.m_panelShowHide = new System.Windows.Forms.Panel();
            this.m_panelTab.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelTab
            // 
            this.m_panelTab.Controls.Add(this.tabControl1);
            this.m_panelTab.Controls.Add(this.m_splitterHor);
            this.m_panelTab.Controls.Add(this.m_panelShowHide);
            this.m_panelTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelTab.Location = new System.Drawing.Point(0, 0);
            this.m_panelTab.Name = "m_panelTab";
            this.m_panelTab.Size = new System.Drawing.Size(208, 309);
            this.m_panelTab.TabIndex = 3;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.m_PickPage);
            this.tabControl1.Controls.Add(this.m_maskPage);
            this.tabControl1.Controls.Add(this.m_ttPage);
            this.tabControl1.Controls.Add(this.m_AlignInfoPage);
            this.tabControl1.Controls.Add(this.m_showPage);
            this.tabControl1.Controls.Add(this.m_AlCtrlPage);
            this.tabControl1.Controls.Add(this.m_ParamsPage);
            this.tabControl1.Controls.Add(this.m_BoundPage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 104);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(208, 205);
            this.tabControl1.TabIndex = 0;
            // 
            // m_PickPage
            // 
            this.m_PickPage.Location = new System.Drawing.Point(4, 22);
            this.m_PickPage.Name = "m_PickPage";
            this.m_PickPage.Size = new System.Drawing.Size(200, 179);
            this.m_PickPage.TabIndex = 0;
            this.m_PickPage.Text = "Pick";
            // 
            // m_maskPage
            // 
            this.m_maskPage.Location = new System.Drawing.Point(4, 22);
            this.m_maskPage.Name = "m_maskPage";
            this.m_maskPage.Size = new System.Drawing.Size(196, 175);
            this.m_maskPage.TabIndex = 3;
            this.m_maskPage.Text = "Masks";
            this.m_maskPage.Visible = false;
            // 
            // m_ttPage
            // 
            this.m_ttPage.Location = new System.Drawing.Point(4, 22);
            this.m_ttPage.Name = "m_ttPage";
            this.m_ttPage.Size = new System.Drawing.Size(196, 175);
            this.m_ttPage.TabIndex = 7;
            this.m_ttPage.Text = "Turn Table";
            this.m_ttPage.Visible = false;
            // 
            // m_AlignInfoPage
            // 
            this.m_AlignInfoPage.Location = new System.Drawing.Point(4, 22);
            this.m_AlignInfoPage.Name = "m_AlignInfoPage";
            this.m_AlignInfoPage.Size = new System.Drawing.Size(196, 175);
            this.m_AlignInfoPage.TabIndex = 2;
            this.m_AlignInfoPage.Text = "Align Info";
            this.m_AlignInfoPage.Visible = false;
            // 
            // m_showPage
            // 
            this.m_showPage.Location = new System.Drawing.Point(4, 22);
            this.m_showPage.Name = "m_showPage";
            this.m_showPage.Size = new System.Drawing.Size(196, 175);
            this.m_showPage.TabIndex = 4;
            this.m_showPage.Text = "Show/Hide";
            this.m_showPage.Visible = false;
            // 
            // m_AlCtrlPage
            // 
            this.m_AlCtrlPage.Location = new System.Drawing.Point(4, 22);
            this.m_AlCtrlPage.Name = "m_AlCtrlPage";
            this.m_AlCtrlPage.Size = new System.Drawing.Size(196, 175);
            this.m_AlCtrlPage.TabIndex = 6;
            this.m_AlCtrlPage.Text = "AlignControl";
            this.m_AlCtrlPage.Visible = false;
            // 
            // m_ParamsPage
            // 
            this.m_ParamsPage.Location = new System.Drawing.Point(4, 22);
            this.m_ParamsPage.Name = "m_ParamsPage";
            this.m_ParamsPage.Size = new System.Drawing.Size(196, 175);
            this.m_ParamsPage.TabIndex = 5;
            this.m_ParamsPage.Text = "Parameters";
            this.m_ParamsPage.Visible = false;
            // 
            // m_BoundPage
            // 
            this.m_BoundPage.Location = new System.Drawing.Point(4, 22);
            this.m_BoundPage.Name = "m_BoundPage";
            this.m_BoundPage.Size = new System.Drawing.Size(196, 175);
            this.m_BoundPage.TabIndex = 1;
            this.m_BoundPage.Text = "BoundBox";
            this.m_BoundPage.Visible = false;
            // 
            // m_splitterHor
            // 
            this.m_splitterHor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_splitterHor.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_splitterHor.Location = new System.Drawing.Point(0, 96);
            this.m_splitterHor.Name = "m_splitterHor";
            this.m_splitterHor.Size = new System.Drawing.Size(208, 8);
            this.m_splitterHor.TabIndex = 5;
            this.m_splitterHor.TabStop = false;
            // 
            // m_panelShowHide
            // 
            this.m_panelShowHide.AutoScroll = true;
            this.m_panelShowHide.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_panelShowHide.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_panelShowHide.Location = new System.Drawing.Point(0, 0);
            this.m_panelShowHide.Name = "m_panelShowHide";
            this.m_panelShowHide.Size = new System.Drawing.Size(208, 96);
            this.m_panelShowHide.TabIndex = 4;
            // 
            // DxFormPropertyPages
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(208, 309);
            this.Controls.Add(this.m_panelTab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "DxFormPropertyPages";
            this.Text = "DxFormPropertyPages";
            this.m_panelTab.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
