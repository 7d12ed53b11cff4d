/*
 * Lists the layers described in a parameter tree and lets the user edit them. SyncUp adds one item
 * per sub-section of "Layers", choosing the item class by layer type. Double-clicking a selected
 * item opens it in an LProperty dialog. For a composite layer, that dialog's context menu leads to
 * EditComposite, which edits the layer list with ucEdtComposite. The Update button only raises
 * UpdateHandler.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.RSParm;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.lib.Layers
{
	/// <summary>
	/// Summary description for ucLayers.
	/// </summary>
	public class ucLayers : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListView m_listView;
		private System.Windows.Forms.ColumnHeader m_colHName;
		private System.Windows.Forms.ColumnHeader m_colHVis;
		private System.Windows.Forms.ColumnHeader m_colHPar;
		private System.Windows.Forms.ColumnHeader m_colHAttr;
		private System.Windows.Forms.ColumnHeader m_colHCol;
		private System.Windows.Forms.Button m_UpdateBtn;
		/// <summary>
		/// event handler to be called by DialogClose event button: Update
		/// </summary>
		private System.ComponentModel.Container components ;
		private System.EventHandler	UpdateHandler;
		/// <summary>
		/// Dialog and composite layer of the current double-click, kept in fields because
		/// EditComposite runs from the dialog's menu and needs the dialog as owner and the layer as
		/// content.
		/// </summary>
		private	LProperty		m_prdlg;
		private LayerItemX		m_layer;

		public ucLayers()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			m_listView = new System.Windows.Forms.ListView();
			m_colHName = new System.Windows.Forms.ColumnHeader();
			m_colHVis = new System.Windows.Forms.ColumnHeader();
			m_colHPar = new System.Windows.Forms.ColumnHeader();
			m_colHAttr = new System.Windows.Forms.ColumnHeader();
			m_colHCol = new System.Windows.Forms.ColumnHeader();
			m_UpdateBtn = new System.Windows.Forms.Button();
			SuspendLayout();
			m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					 m_colHName,
																					 m_colHVis,
																					 m_colHPar,
																					 m_colHAttr,
																					 m_colHCol});
			m_listView.Dock = System.Windows.Forms.DockStyle.Top;
			m_listView.GridLines = true;
			m_listView.Location = new System.Drawing.Point(0, 0);
			m_listView.Name = "m_listView";
			m_listView.Size = new System.Drawing.Size(312, 216);
			m_listView.TabIndex = 0;
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.DoubleClick += new System.EventHandler(m_listView_DoubleClick);
			m_colHName.Text = "Name";
			m_colHName.Width = 92;
			m_colHVis.Text = "Visibility";
			m_colHVis.Width = 50;
			m_colHPar.Text = "Parameter";
			m_colHAttr.Text = "Attributes";
			m_colHAttr.Width = 56;
			m_colHCol.Text = "Color";
			m_colHCol.Width = 47;
			m_UpdateBtn.Location = new System.Drawing.Point(119, 232);
			m_UpdateBtn.Name = "m_UpdateBtn";
			m_UpdateBtn.TabIndex = 1;
			m_UpdateBtn.Text = "Update";
			m_UpdateBtn.Click += new System.EventHandler(m_UpdateBtn_Click);
			this.Controls.Add(m_UpdateBtn);
			this.Controls.Add(m_listView);
			this.Name = "ucLayers";
			this.Size = new System.Drawing.Size(312, 264);
			ResumeLayout(false);
		}
		/// <summary>
		/// Expects a form shown with an owner, and opens it to the right of that owner.
		/// </summary>
		protected void OnLoadEditForm(object ob, EventArgs ev)
		{
			Form		fm = (Form)ob;
			Form 		fmp = fm.Owner;
			fm.Location = new Point(fmp.Location.X + fmp.Width, fmp.Location.Y);
		}
		public void SyncUp(VParams vp)
		{
			m_listView.Items.Clear();
			VParams		vpLay = vp.GetSection("Layers") as VParams;
			if (vpLay == null)
				return;
			foreach(VParams vpl in vpLay.SubSections)
			{
				string 		name = vpl.Name;
				string		type = vpl.GetString("ME_LayerType");
				bool		vis = vpl.GetBool("ME_Visible");
				LayerItem	li = null;
				Color		col;
				double		p;
				// "M" gives a parameter layer when ME_Param is present and an E layer otherwise;
				// "X" gives a composite built from ME_LayersAndOperations; any other type value
				// gives a B layer configured from its MEDTParams section.
				switch(type)
				{
					case "M":
						col = Color.FromArgb(vpl.GetInt("ME_Color"));
						if (vpl.Has("ME_Param"))
						{
							p = vpl.GetDouble("ME_Param");
							li = new LayerItemP(name, vis, p, LayerTypeR.M, col);
						}
						else
							li = new LayerItemE(name, vis, LayerTypeE.E, col);
						break;
					case "X":
						Color		col2 = Color.FromArgb(vpl.GetInt("ME_Color"));
						string[]	ssLO = (string[])vpl.GetVector("ME_LayersAndOperations");
						li = new LayerItemX(name, vis, ssLO, LayerTypeX.X, col2);
						break;
					default:
						MEDTParams	dtm = new MEDTParams();
						VParams		vpDTM = vpl.GetSection("MEDTParams") as VParams;
						dtm.SyncUp(vpDTM);
						li = new LayerItemB(name, vis, LayerTypeB.BN, dtm);
						break;
				}
				m_listView.Items.Add(li);
			}
		}

		private void m_UpdateBtn_Click(object sender, System.EventArgs e)
		{
			if (UpdateHandler != null)
				UpdateHandler(this, null);
		}

		private void m_listView_DoubleClick(object sender, System.EventArgs ea)
		{
			if (sender != m_listView)
				return;
			// A double-click carries no position, so the item is hit-tested at the mouse position
			// converted to list coordinates; only a selected LayerItem proceeds.
			Point		p = m_listView.PointToClient(Control.MousePosition);
			ListViewItem	lvi = m_listView.GetItemAt(p.X, p.Y);
			LayerItem	li = lvi as LayerItem;
			if (li == null)
				return;
			if (!li.Selected)
				return;

			using (m_prdlg = new LProperty())
			{

				m_prdlg.EdtObject = li;
				m_layer = li as LayerItemX;
				if (m_layer != null)
				{
					ContextMenu	cm = new ContextMenu();
					MenuItem	edt = new MenuItem("Edit...", new EventHandler(EditComposite));
					cm.MenuItems.Add(edt);
					m_prdlg.AddContextMenu(cm);
				}
				DialogResult	dr = m_prdlg.ShowDialog(this);
				// After OK on a B layer, its colour is reset to its colour model's MaxColor.
				if (dr == DialogResult.OK && li is LayerItemB)
					li.LayerColor = ((LayerItemB)li).ColorModel.MaxColor;
			}
		}
		protected void EditComposite(object ob, EventArgs args)
		{
			using (Form fm = new Form())
			{
				fm.Text = "Edit CompositeLayer";
				ucEdtComposite	uc = new ucEdtComposite();
				uc.Dock = DockStyle.Fill;
				ArrayList		alSrcLayers = new ArrayList();
				ArrayList		alCL = m_layer.Layers;
				LayerItemX		li=null;
				// Candidates are the non-B layers except the edited one and names its Layers
				// already contain; the loop also picks up the list's own item for the edited
				// layer, which receives the result.
				foreach(LayerItem lli in m_listView.Items)
				{
					if (lli is LayerItemB) continue;
					if (lli.Name == m_layer.Name)
					{
						li = (LayerItemX)lli;
						continue;
					}
					if (!alCL.Contains(lli.Name))
						alSrcLayers.Add(lli.Name);
				}
				uc.SetContent(m_layer.LayerAndOperations, alSrcLayers);
				fm.Controls.Add(uc);
				fm.Size = new Size(255, 550);
				MenuItem	mi = (MenuItem)ob;
				fm.Load += new EventHandler(OnLoadEditForm);
				// With the property dialog as owner, OnLoadEditForm places this form beside it;
				// anything but OK leaves the layer unchanged.
				if (fm.ShowDialog(m_prdlg) != DialogResult.OK)
					return;
				li.Update(uc.Result);
			}
		}
	}
}
