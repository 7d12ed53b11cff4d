/*
 * Builds a borderless form for a DxForm: a mesh list view sits above a splitter, with a tab
 * control of property pages below it. The constructor runs the designer layout, then creates the
 * list view, an align control and six property pages. It wires each page to the form and registers
 * each one in Pages under a string key. PagesToShow removes the tabs whose DXPAGES flag is
 * missing, and SyncUp and SyncDown pass parameters straight to the list view.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using melvania.lib.GUIInterfaces;
using melvania.lib.RSParm;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxCore;
using melvania.dx.DxInterfaces;

namespace melvania.rs.DxMesh
{
	public class DxFormPropertyPages : System.Windows.Forms.Form, ISyncParamsEx
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel m_panelTab;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage m_PickPage;
		private System.Windows.Forms.TabPage m_maskPage;
		private System.Windows.Forms.TabPage m_ttPage;
		private System.Windows.Forms.TabPage m_AlignInfoPage;
		private System.Windows.Forms.TabPage m_showPage;
		private System.Windows.Forms.TabPage m_AlCtrlPage;
		private System.Windows.Forms.TabPage m_ParamsPage;
		private System.Windows.Forms.TabPage m_BoundPage;

		/// <summary>
		/// Keys are "PARAMS", "SHOWHIDE", "ALIGNINFO", "BOUNDBOX", "MASKS" and "PICK".
		/// Hashtable.Add throws on a duplicate key, so each key may be added only once. The align
		/// control is not stored here and is reached through AlignControl instead.
		/// </summary>
		private System.Collections.Hashtable m_PPages = new System.Collections.Hashtable();
		private System.Windows.Forms.Splitter m_splitterHor;
		private System.Windows.Forms.Panel m_panelShowHide;
		public System.Collections.Hashtable Pages {get {return m_PPages;}}

		IMLVControl m_listView = null;
		AlignControl m_alctrl = null;

		public IMLVControl MLV {get {return m_listView;}}
		public IAlignControl AlignControl {get {return m_alctrl;}}

		public DxFormPropertyPages(DxForm form)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Mesh List View
			m_listView = new MeshLV();
			m_listView.Init(null);
			m_panelShowHide.Controls.AddRange(new Control[] {m_listView as Control});
			m_listView.SetColumnWidth("Name", 98);
			m_listView.SetColumnWidth("##", 26);
			m_listView.SetColumnWidth("Visible", 42);
			m_listView.SetColumnWidth("Status", 42);
			((Control)m_listView).Dock = DockStyle.Fill;
			((Control)m_listView).Name = "m_listView";
			((Control)m_listView).Size = new System.Drawing.Size(208, 92);
			((Control)m_listView).TabIndex = 0;

			m_alctrl = new AlignControl();
			m_alctrl.Dock = System.Windows.Forms.DockStyle.Fill;
			// The align control receives both the owning form and the list view, so it can work
			// with the meshes listed there.
			m_alctrl.SetEnv(form, m_listView);
			m_AlCtrlPage.Controls.Add(m_alctrl);


			ParametersPPage pPage = new ParametersPPage();
			pPage.Dock = DockStyle.Fill;
			pPage.HostedControl = form;
			pPage.MeshView = form;
			m_PPages.Add("PARAMS", pPage);

			ShowHidePPage shPage = new ShowHidePPage();
			shPage.Dock = DockStyle.Fill;
			shPage.HostedControl = form;
			shPage.MeshView = form;
			m_PPages.Add("SHOWHIDE", shPage);

			AllignInfoPPage aPage = new AllignInfoPPage();
			aPage.Dock = DockStyle.Fill;
			aPage.HostedControl = form;
			aPage.MeshView = form;
			m_PPages.Add("ALIGNINFO", aPage);

			BoundBoxPPage bPage = new BoundBoxPPage();
			bPage.Dock = DockStyle.Fill;
			bPage.HostedControl = form;
			bPage.MeshView = form;
			m_PPages.Add("BOUNDBOX", bPage);

			MasksPPage mPage = new MasksPPage();
			mPage.Dock = DockStyle.Fill;
			// Unlike the other four pages, the masks and pick pages host form.m_dxCtrl rather than
			// the form itself.
			mPage.HostedControl = form.m_dxCtrl;
			mPage.MeshView = form;
			m_PPages.Add("MASKS", mPage);

			PickPPage tPage = new PickPPage();
			tPage.Dock = DockStyle.Fill;
			tPage.HostedControl = form.m_dxCtrl;
			tPage.MeshView = form;
			m_PPages.Add("PICK", tPage);

			// The Turn Table tab (m_ttPage) gets no content here.
			m_ParamsPage.Controls.Add(pPage);
			m_showPage.Controls.Add(shPage);
			m_AlignInfoPage.Controls.Add(aPage);
			m_BoundPage.Controls.Add(bPage);
			m_maskPage.Controls.Add(mPage);
			m_PickPage.Controls.Add(tPage);
		}

		/// <summary>
		/// Only the list view is synchronised; the property pages and align control are not passed
		/// the parameters here.
		/// </summary>
		public virtual void SyncUp(IVParams pars) { m_listView.SyncUp(pars); }
		public virtual void SyncDown(IVParams pars) { m_listView.SyncDown(pars); }

		public DXPAGES PagesToShow {
			// This setter only removes tabs and never re-adds them, so a later value with more
			// flags cannot restore a tab that was already removed. For example, DXPAGE_PARAMETERS
			// | DXPAGE_PICK keeps Parameters and Pick, removes the other six flagged tabs, and
			// leaves Turn Table because it has no flag check.
			set {
				if((value & DXPAGES.DXPAGE_BOUNDBOX) != DXPAGES.DXPAGE_BOUNDBOX) tabControl1.TabPages.Remove(m_BoundPage);
				if((value & DXPAGES.DXPAGE_MASKS) != DXPAGES.DXPAGE_MASKS) tabControl1.TabPages.Remove(m_maskPage);
				if((value & DXPAGES.DXPAGE_PICK) != DXPAGES.DXPAGE_PICK) tabControl1.TabPages.Remove(m_PickPage);
				if((value & DXPAGES.DXPAGE_ALIGN_INFO) != DXPAGES.DXPAGE_ALIGN_INFO) tabControl1.TabPages.Remove(m_AlignInfoPage);;
				if((value & DXPAGES.DXPAGE_SHOW_HIDE) != DXPAGES.DXPAGE_SHOW_HIDE) tabControl1.TabPages.Remove(m_showPage);;
				if((value & DXPAGES.DXPAGE_PARAMETERS) != DXPAGES.DXPAGE_PARAMETERS) tabControl1.TabPages.Remove(m_ParamsPage);;
				if((value & DXPAGES.DXPAGE_ALIGN_CONTROL) != DXPAGES.DXPAGE_ALIGN_CONTROL) tabControl1.TabPages.Remove(m_AlCtrlPage);;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();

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
		#endregion
	}
}
