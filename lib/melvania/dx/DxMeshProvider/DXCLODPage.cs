/*
 * Shows the areas of a PointCloudPLD in a checked list, lets the user switch each area's bounding
 * box on or off, and edits the cloud's static and dynamic point limits. The constructor fills the
 * list from cloud.m_Cash and loads both counts into the up-down boxes. Check changes go through
 * listAreas_ItemCheck into PLDAreaCash.ShowBounding, and each bounding-box change calls
 * m_dxctrl.SetSceneChanged so the view redraws. The count boxes write straight into the cloud when
 * their value changes or when they lose focus.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.dx.DxControl;
using melvania.dx.DxInterfaces;
using melvania.lib.Gen;
using melvania.lib.GUIInterfaces;
using melvania.lib.Winc;
using melvania.dx.DxProvider;
using melvania.DxExport;
using melvania.lib.RSParm;

namespace melvania.dx.DxMeshProvider
{
	/// <summary>
	/// Summary description for DXCLODPage.
	/// </summary>
	public class DXCLODPage : System.Windows.Forms.UserControl, IDXControlPropertyPage
	{

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.NumericUpDown numStaticPts;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numDynamicPts;
	    private System.Windows.Forms.CheckedListBox listAreas;
		private System.Windows.Forms.Button btnShow;
		private System.Windows.Forms.Button btnHide;
		/// <summary>
		/// Receives SetSceneChanged after bounding-box changes; nothing else is called on it here.
		/// </summary>
		private DXControl m_dxctrl;
		private System.Windows.Forms.Button btnRefresh;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// List items are the cloud's own m_Cash entries, so setting ShowBounding through the list
		/// changes the cloud's areas.
		/// </summary>
		PointCloudPLD m_cloud;

		public DXCLODPage(PointCloudPLD cloud,DXControl dxctrl)
		{
			// Must run before the loop below, which fills listAreas. The designer defaults of
			// 5000000 and 2000000 are assigned before ValueChanged is hooked, so they never reach
			// m_cloud.
			InitializeComponent();
			m_dxctrl = dxctrl;
			m_cloud = cloud;
				
			// Every area starts unchecked, whatever its current ShowBounding is.
			for(int i = 0; i < cloud.m_Cash.Length; i ++)
				listAreas.Items.Add(cloud.m_Cash[i],false);
			// m_cloud must already be set here: assigning Value raises ValueChanged, which writes
			// the count back to the cloud. A count outside 1..100000000 makes NumericUpDown throw.
			numDynamicPts.Value = cloud.MaxDynamicPoints;
			numStaticPts.Value = cloud.MaxStaticPoints;
			

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region IDXControlPropertyPage Members

		/// <summary>
		/// The list and the counts are not reloaded here, so they keep what the constructor read.
		/// </summary>
		public void OnStateChanged()
		{
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listAreas = new System.Windows.Forms.CheckedListBox();
			this.btnShow = new System.Windows.Forms.Button();
			this.btnHide = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.numStaticPts = new System.Windows.Forms.NumericUpDown();
			this.numDynamicPts = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numStaticPts)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numDynamicPts)).BeginInit();
			this.SuspendLayout();
			// 
			// listAreas
			// 
			this.listAreas.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.listAreas.Location = new System.Drawing.Point(8, 8);
			this.listAreas.Name = "listAreas";
			this.listAreas.Size = new System.Drawing.Size(136, 169);
			this.listAreas.TabIndex = 2;
			this.listAreas.SelectedIndexChanged += new System.EventHandler(this.listAreas_SelectedIndexChanged);
			this.listAreas.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listAreas_ItemCheck);
			// 
			// btnShow
			// 
			this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.btnShow.Location = new System.Drawing.Point(8, 248);
			this.btnShow.Name = "btnShow";
			this.btnShow.Size = new System.Drawing.Size(136, 23);
			this.btnShow.TabIndex = 3;
			this.btnShow.Text = "Show BBox for all";
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// btnHide
			// 
			this.btnHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.btnHide.Location = new System.Drawing.Point(8, 280);
			this.btnHide.Name = "btnHide";
			this.btnHide.Size = new System.Drawing.Size(136, 23);
			this.btnHide.TabIndex = 4;
			this.btnHide.Text = "Hide BBox for all";
			this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.button1.Location = new System.Drawing.Point(8, 184);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(136, 23);
			this.button1.TabIndex = 6;
			this.button1.Text = "Show BBox for visible ";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.button2.Location = new System.Drawing.Point(8, 216);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(136, 23);
			this.button2.TabIndex = 7;
			this.button2.Text = "Hide  BBox for visible";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// numStaticPts
			// 
			this.numStaticPts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.numStaticPts.Increment = new System.Decimal(new int[] {
																		   1000,
																		   0,
																		   0,
																		   0});
			this.numStaticPts.Location = new System.Drawing.Point(8, 368);
			this.numStaticPts.Maximum = new System.Decimal(new int[] {
																		 100000000,
																		 0,
																		 0,
																		 0});
			this.numStaticPts.Minimum = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 0});
			this.numStaticPts.Name = "numStaticPts";
			this.numStaticPts.Size = new System.Drawing.Size(136, 20);
			this.numStaticPts.TabIndex = 8;
			this.numStaticPts.Value = new System.Decimal(new int[] {
																	   5000000,
																	   0,
																	   0,
																	   0});
			this.numStaticPts.ValueChanged += new System.EventHandler(this.numStaticPts_ValueChanged);
			this.numStaticPts.Leave += new System.EventHandler(this.numStaticPts_ValueChanged);
			// 
			// numDynamicPts
			// 
			this.numDynamicPts.Increment = new System.Decimal(new int[] {
																			1000,
																			0,
																			0,
																			0});
			this.numDynamicPts.Location = new System.Drawing.Point(8, 424);
			this.numDynamicPts.Maximum = new System.Decimal(new int[] {
																		  100000000,
																		  0,
																		  0,
																		  0});
			this.numDynamicPts.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.numDynamicPts.Name = "numDynamicPts";
			this.numDynamicPts.Size = new System.Drawing.Size(136, 20);
			this.numDynamicPts.TabIndex = 9;
			this.numDynamicPts.Value = new System.Decimal(new int[] {
																		2000000,
																		0,
																		0,
																		0});
			this.numDynamicPts.ValueChanged += new System.EventHandler(this.numDynamicPts_ValueChanged);
			this.numDynamicPts.Leave += new System.EventHandler(this.numDynamicPts_ValueChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 344);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "Static pts. count:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 400);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 16);
			this.label2.TabIndex = 11;
			this.label2.Text = "Dynamic pts count:";
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(8, 312);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(136, 23);
			this.btnRefresh.TabIndex = 12;
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// DXCLODPage
			// 
			this.ClientSize = new System.Drawing.Size(152, 480);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.numDynamicPts);
			this.Controls.Add(this.numStaticPts);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnHide);
			this.Controls.Add(this.btnShow);
			this.Controls.Add(this.listAreas);
			this.Name = "DXCLODPage";
			this.Text = "DXCLODPage";
			((System.ComponentModel.ISupportInitialize)(this.numStaticPts)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numDynamicPts)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void btnShow_Click(object sender, System.EventArgs e)
		{
			// ShowBounding is set directly because SetItemChecked raises ItemCheck only when the
			// state actually changes. Items already checked would otherwise be skipped.
			foreach(PLDAreaCash c in listAreas.Items)
			    c.ShowBounding = true;
			for(int i = 0; i < listAreas.Items.Count; i++)
			   	listAreas.SetItemChecked(i,true);
			// This call still marks the scene changed when every item was already checked and no
			// ItemCheck fired.
			m_dxctrl.SetSceneChanged();
		}

		private void btnHide_Click(object sender, System.EventArgs e)
		{
			foreach(PLDAreaCash c in listAreas.Items)
				  c.ShowBounding = false;
			// Unchecking raises ItemCheck only for items that were checked, which again sets
			// ShowBounding false and calls SetSceneChanged for each.
			for(int i = 0; i < listAreas.Items.Count; i++)
				listAreas.SetItemChecked(i,false);
			m_dxctrl.SetSceneChanged();
		}

		/// <summary>
		/// ItemCheck fires before the check state changes, so NewValue, not GetItemChecked, holds
		/// the state to apply.
		/// </summary>
		private void listAreas_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
 			 ((PLDAreaCash) listAreas.Items[e.Index]).ShowBounding = e.NewValue == CheckState.Checked ? true : false;
			 // Each single toggle triggers its own redraw request.
			 m_dxctrl.SetSceneChanged();
		}

		private void listAreas_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < listAreas.Items.Count; i++)
			{
				// Every item is a PLDAreaCash added in the constructor, so this cast yields a
				// non-null value.
				PLDAreaCash cash = listAreas.Items[i] as PLDAreaCash;
				// Areas with EHidden priority keep both their ShowBounding and their check state.
				if(cash.Priority == EPriority.EHidden)
					continue;
				cash.ShowBounding = true;
				// Checking raises ItemCheck, which sets ShowBounding true again and marks the
				// scene changed.
				listAreas.SetItemChecked(i,true);
			}

			m_dxctrl.SetSceneChanged();

		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < listAreas.Items.Count; i++)
			{
				PLDAreaCash cash = listAreas.Items[i] as PLDAreaCash;
				// Same skip as button1_Click: EHidden areas keep their current state.
				if(cash.Priority == EPriority.EHidden)
					continue;
				cash.ShowBounding = false;
				listAreas.SetItemChecked(i,false);
			}
			m_dxctrl.SetSceneChanged();
		}

		/// <summary>
		/// Also wired to Leave, so a typed value is applied when focus leaves the box. The cast
		/// cannot overflow because Maximum is 100000000, below int.MaxValue.
		/// </summary>
		private void numDynamicPts_ValueChanged(object sender, System.EventArgs e)
		{
			// For example, one up-arrow step from 2000000 adds the Increment of 1000, so
			// MaxDynamicPoints becomes 2001000.
			m_cloud.MaxDynamicPoints =(int) this.numDynamicPts.Value;

		}

		private void numStaticPts_ValueChanged(object sender, System.EventArgs e)
		{
			// This is the static counterpart of the handler above, with the same 1..100000000
			// range and the same Leave wiring.
			m_cloud.MaxStaticPoints = (int)this.numStaticPts.Value;
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			// Only repaints the list; check states and point counts are not reloaded from the
			// cloud.
			this.listAreas.Invalidate();

		}

	}
}
