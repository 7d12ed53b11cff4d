/*
 * A mask-editing dialog that hosts a uc2DView in a scrolling panel and surrounds it with a
 * drawing-tool toolbar, undo and redo, and OK, Cancel and Scan buttons. Each constructor first
 * builds the designer controls, then creates the view with the top tool strip panel, docks it and
 * sets the tools window width from the static ToolWinWidth. SetContent must follow construction:
 * it passes the content to the view and creates the undo queue that the undo and redo buttons and
 * the IUndo members use. Window geometry is read from MaskViewParams on load and written back on
 * close, together with the tools window width.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.Interfaces;
using melvania.lib.GUIInterfaces;

namespace melvania.lib.MaskView
{
	public class FMaskView : System.Windows.Forms.Form , melvania.lib.GUIInterfaces.IUndo, IReDrawBackground
	{
		/// <summary>
		/// Static, so the width stored when one window closes becomes the starting width of the
		/// next one opened in the same process.
		/// </summary>
		public static int ToolWinWidth = 200;

		private IMaskViewContent m_msk = null;

		public BgProperty m_expr;

		string m_layer = null;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ToolBar toolBar1;
		public StatusBar Status{get{return statusBar1;}}

		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton toolBarButtonPen;
		private System.Windows.Forms.ToolBarButton toolBarButtonUndo;
		private System.Windows.Forms.ToolBarButton toolBarButtonRedo;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolBarButton toolBarButtonBox;
		private System.Windows.Forms.ToolBarButton toolBarButtonErase;
		private System.Windows.Forms.ToolBarButton toolBarButtonFill;
		/// <summary>
		/// Null until SetContent runs; undo, redo, SetEdtBmp and the IUndo members call it without
		/// a null check.
		/// </summary>
		private EdtCmdQ my_undo; 
		private System.Windows.Forms.Panel m_panelForBtns;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.ToolStripPanel m_ToolStripPanel;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;

		public void SetEdtBmp()
		{
			my_undo.SetBmp();
		}

		public void addEdtCmd(XUndoI u)
		{
			my_undo.addCmd(u);
		}
 
		/// <summary>
		/// Forwards to the hosted view; m_uc2D is assigned in every constructor, so this is usable
		/// right after construction.
		/// </summary>
		public MaskView View
		{
			get{return m_uc2D.View;}
		}

		public ucMarkers2d MarkersControl
		{
			get{return m_uc2D.MarkersControl;}
		}
		/// <summary>
		/// The width is set between two FlipState calls, which leaves the tools window in its
		/// starting state afterwards.
		/// </summary>
		private void InitWidth()
		{
			m_uc2D.ToolsWindow.FlipState();
			m_uc2D.ToolsWindow.Width = ToolWinWidth; 
			m_uc2D.ToolsWindow.FlipState();
		}
		private MEDTParams m_pars = new MEDTParams();
		public FMaskView()
		{
			InitializeComponent();

			// The view needs m_ToolStripPanel, which only exists after InitializeComponent has
			// run.
			m_uc2D = new uc2DView(m_ToolStripPanel, true, true, true); 
			m_uc2D.Dock = DockStyle.Fill; 
			panel2.AutoScroll = true;
			panel2.Controls.Add(m_uc2D);
			m_uc2D.Readonly = false;
			m_uc2D.HideApplyMaskButton(false);
			InitWidth();
		}
		
		/// <summary>
		/// Chains to the sized constructor with a size of 16.
		/// </summary>
		public FMaskView(MaskViewParams pars, bool bShowScan):
			this(pars, bShowScan, 16)
		{
		}

		/// <summary>
		/// Scan button visibility is set after the chained constructor has built the controls.
		/// </summary>
		public FMaskView(MaskViewParams pars, bool bShowScan, int sz):
			this(pars, sz)
		{
			button3.Visible = bShowScan;
		}

		public FMaskView(MaskViewParams pars):
			this(pars, 16)
		{
		}

		public FMaskView(MaskViewParams pars, int sz)
		{
			InitializeComponent();

			// Controls must exist before uc2DView is built, because it is handed m_ToolStripPanel.
			m_uc2D = new uc2DView(m_ToolStripPanel, pars, sz); 
			// BackControl can be null, so the background group box and grid are only hidden or
			// shown when it exists.
			if(m_uc2D.BackControl != null)
			{
				m_uc2D.BackControl.groupBox2.Visible =
					m_uc2D.BackControl.m_prGrid.Visible = pars.Backgrounds.ShowChangeBG;
			}
			m_uc2D.Dock = DockStyle.Fill; 
			panel2.AutoScroll = true;
			panel2.Controls.Add(m_uc2D);
			m_uc2D.Readonly = false;
			m_uc2D.HideApplyMaskButton(false);
			InitWidth();
		}
		
		/// <summary>
		/// Matches the parameterless constructor except that the third flag passed to uc2DView
		/// comes from noBG instead of being true.
		/// </summary>
		public FMaskView(bool noBG)
		{
			InitializeComponent();

			m_uc2D = new uc2DView(m_ToolStripPanel, true, true, noBG); 
			m_uc2D.Dock = DockStyle.Fill; 
			panel2.AutoScroll = true;
			panel2.Controls.Add(m_uc2D);
			m_uc2D.Readonly = false;
			m_uc2D.HideApplyMaskButton(false);
			InitWidth();
		}

		/// <summary>
		/// Empty body; calling it has no effect.
		/// </summary>
		public void SetRange(string name)
		{
		}


		public void SetGripHandler(string name, EventHandler h)
		{
			m_uc2D.SetGripHandler(name, h);
		}
		
		/// <summary>
		/// my_undo is created here, so undo, redo and the IUndo members need SetContent to have run
		/// first.
		/// </summary>
		public void SetContent(IMaskViewContent msk)
		{
			m_msk = msk;
			// The view is synced from its own current Params before it receives the new content.
			m_uc2D.SyncUp(m_uc2D.Params);
			m_uc2D.SetContent(msk);
			// The queue is handed the view and both toolbar buttons; a second SetContent call
			// replaces it with a new, empty queue.
			my_undo = new EdtCmdQ(m_uc2D.View,
				toolBarButtonUndo, toolBarButtonRedo);
						my_undo.SetBmp();
			// Coordinate text reported by the view is routed to the status bar through
			// CoordinatesValues.
			m_uc2D.CoordinatesValues = new CoordinatesValuesHandler(CoordinatesValues);
		}
		
		public IMaskViewContent Content
		{
			get{return m_msk;}
		}

		public string GetActiveLayer()
		{
			return m_layer;
		}
		/// <summary>
		/// Returns the assigned name, so a caller can set and use it in one expression.
		/// </summary>
		public string SetActiveLayer(string sl)
		{
			return m_layer = sl;
		}
		/// <summary>
		/// Needs Content set first; m_msk is read without a null check.
		/// </summary>
		public bool HasLayer(string sl)
		{
			foreach(string s in m_msk.BackGrounds)
			{
				if(s == sl) return true;
			}
			return false;
		}

		/// <summary>
		/// Adds bmp2 into bmp per channel, clamping each sum at 255; 200+100 becomes 255. Alpha is
		/// dropped to opaque. Both bitmaps must be at least bmp's size.
		/// </summary>
		void Combine2Bmp(Bitmap bmp, Bitmap bmp2)
		{
			int DbmX = bmp.Width;
			int DbmY = bmp.Height;
			// Columns are the outer loop and rows the inner one; the extent comes from bmp alone,
			// so a smaller bmp2 makes GetPixel throw.
			for(int xp = 0; xp < DbmX; xp ++)
			{
				for(int yp = 0; yp < DbmY ; yp ++)
				{
					Color bk = bmp.GetPixel(xp, yp);
					Color c  = bmp2.GetPixel(xp, yp);
					int iR = bk.R + c.R;
					if(iR > 255)iR = 255;
					int iG = bk.G + c.G;
					if(iG > 255)iG = 255;
					int iB = bk.B + c.B;
					if(iB > 255)iB = 255;
					bmp.SetPixel(xp, yp,Color.FromArgb(iR, iG, iB));
				}
			}
		}
		/// <summary>
		/// Empty here; ColorsApplyBtn_Click calls it after storing new colors, so a subclass
		/// override is what actually redraws.
		/// </summary>
		public virtual void ReDrawBackground()
		{
		}

		/// <summary>
		/// Returns the first background whose BedName matches, or null if none does.
		/// </summary>
		public virtual MaskViewParamsBackgroundsBackground GetBg(string name)
		{
			foreach(MaskViewParamsBackgroundsBackground melvania in m_uc2D.Params.Backgrounds.Background)
			{
				if(name == melvania.BedName)
					return melvania;
			}
			return null;
		}
		/// <summary>
		/// Works like GetBg but searches the masks; with duplicate names the first match wins, and
		/// null is returned when nothing matches.
		/// </summary>
		public virtual MaskViewParamsMasksMask GetMsk(string name)
		{
			foreach(MaskViewParamsMasksMask melvania in m_uc2D.Params.Masks.Mask)
			{
				if(name == melvania.BedName)
					return melvania;
			}
			return null;
		}

		/// <summary>
		/// This is separate from m_uc2D.Params; ColorsApplyBtn_Click writes its colors and saves it
		/// under the active layer.
		/// </summary>
		public virtual MEDTParams Params
		{
			get{return m_pars;}
			set{m_pars = value;}
		}
		/// <summary>
		/// Empty body; adding a mask triggers nothing here.
		/// </summary>
		public void OnMaskAdded(string snam)
		{
		}

		#region overrides
		/// <summary>
		/// Errors while saving state are logged and never rethrown, so closing always proceeds.
		/// </summary>
		protected override void OnClosed(EventArgs ea)
		{
			try{
				// State is written back before the width is read; if SyncDown throws, ToolWinWidth
				// keeps its old value.
				SyncDown(m_uc2D.Params);

				// For example, restoreSize 220 and Width 30 store 220, and restoreSize 150 and
				// Width 260 store 260.
				int rsw =  m_uc2D.ToolsWindow.restoreSize;
				int tw = m_uc2D.ToolsWindow.Width;
				// Keeps the larger of the restore size and the current width, so a collapsed panel
				// does not store a small width.
				ToolWinWidth = rsw > tw? rsw : tw ; 
			}catch(Exception e) { LogWin.TraceError(e);}
			base.OnClosed(ea);
		}


		#region " Windows Form Desighner generated code "

		/// <summary>
		/// References are cleared only on the disposing path; the finalizer path goes straight to
		/// the base class.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				m_expr = null;
				m_layer = null;
				m_msk = null;
				m_pars = null;
			}
			 
			// Always call base class Dispose.

			base.Dispose( disposing );
		}

		#endregion
		#endregion

		#region " Windows Form Designer generated code "

		/// <summary>
		/// m_ToolStripPanel is not a separate control but the container's top tool strip panel,
		/// which the constructors pass to uc2DView.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FMaskView));
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButtonUndo = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonRedo = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonPen = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonBox = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonErase = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonFill = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonLasso = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel2 = new System.Windows.Forms.Panel();
			this.m_panelForBtns = new System.Windows.Forms.Panel();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.m_ToolStripPanel = this.toolStripContainer1.TopToolStripPanel;
			this.m_panelForBtns.SuspendLayout();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.panel2);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.m_panelForBtns);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.statusBar1);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(292, 188);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(292, 262);
			this.toolStripContainer1.TabIndex = 0;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// FMaskView
			// 
			this.Controls.Add(this.toolStripContainer1);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 539);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(794, 22);
			this.statusBar1.TabIndex = 0;
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonUndo,
																						this.toolBarButtonRedo,
																						this.toolBarButtonSep1,
																						this.toolBarButtonPen,
																						this.toolBarButtonBox,
																						this.toolBarButtonErase,
																						this.toolBarButtonFill,
																						this.toolBarButtonLasso});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(794, 42);
			this.toolBar1.TabIndex = 1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonUndo
			// 
			this.toolBarButtonUndo.ImageIndex = 3;
			this.toolBarButtonUndo.ToolTipText = "Undo";
			// 
			// toolBarButtonRedo
			// 
			this.toolBarButtonRedo.ImageIndex = 4;
			this.toolBarButtonRedo.ToolTipText = "Redo";
			// 
			// toolBarButtonSep1
			// 
			this.toolBarButtonSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonPen
			// 
			this.toolBarButtonPen.ImageIndex = 0;
			this.toolBarButtonPen.ToolTipText = "Pen";
			// 
			// toolBarButtonBox
			// 
			this.toolBarButtonBox.ImageIndex = 1;
			// 
			// toolBarButtonErase
			// 
			this.toolBarButtonErase.ImageIndex = 6;
			this.toolBarButtonErase.ToolTipText = "Erase";
			// 
			// toolBarButtonFill
			// 
			this.toolBarButtonFill.ImageIndex = 2;
			this.toolBarButtonFill.ToolTipText = "Fill";
			// 
			// toolBarButtonLasso
			// 
			this.toolBarButtonLasso.ImageIndex = 7;
			this.toolBarButtonLasso.ToolTipText = "Lasso";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel2
			// 
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 26);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(794, 457);
			this.panel2.TabIndex = 6;
			// 
			// m_panelForBtns
			// 
			this.m_panelForBtns.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelForBtns.Controls.Add(this.button3);
			this.m_panelForBtns.Controls.Add(this.button2);
			this.m_panelForBtns.Controls.Add(this.button1);
			this.m_panelForBtns.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panelForBtns.Location = new System.Drawing.Point(0, 483);
			this.m_panelForBtns.Name = "m_panelForBtns";
			this.m_panelForBtns.Size = new System.Drawing.Size(794, 56);
			this.m_panelForBtns.TabIndex = 3;
			// 
			// button3
			// 
			this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button3.Location = new System.Drawing.Point(545, 16);
			this.button3.Name = "button3";
			this.button3.TabIndex = 1;
			this.button3.Text = "Scan";
			this.button3.Visible = false;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(420, 16);
			this.button2.Name = "button2";
			this.button2.TabIndex = 1;
			this.button2.Text = "Cancel";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(295, 16);
			this.button1.Name = "button1";
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// m_ToolStripPanel
			// 
			this.m_ToolStripPanel.Location = new System.Drawing.Point(0, 0);
			this.m_ToolStripPanel.Name = "m_ToolStripPanel";
			this.m_ToolStripPanel.Size = new System.Drawing.Size(794, 26);
			this.m_ToolStripPanel.TabIndex = 7;
			this.m_ToolStripPanel.TabStop = false;
			this.m_ToolStripPanel.Text = "m_ToolStripPanel";
			// 
			// FMaskView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(794, 561);
			this.Name = "FMaskView";
			this.Text = "Mask Edit";
			this.Load += new System.EventHandler(this.FMaskView_Load);
			this.m_panelForBtns.ResumeLayout(false);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Assigned in every constructor immediately after InitializeComponent and used by nearly
		/// every member afterwards.
		/// </summary>
		uc2DView m_uc2D;
		private System.Windows.Forms.ToolBarButton toolBarButtonLasso;

		/// <summary>
		/// Pressing an unpushed button clears all tool buttons and then pushes it; pressing a
		/// pushed one only releases it, leaving no tool active.
		/// </summary>
		void SetActiveButton(ToolBarButton b) 
		{
			// The old state is saved first because clearing all tool buttons would also clear b
			// and lose it.
			bool bv = b.Pushed;
			if(bv == false)
			{
				toolBarButtonPen.Pushed = false;
				toolBarButtonBox.Pushed = false;
				toolBarButtonErase.Pushed = false;
				toolBarButtonFill.Pushed = false;
				toolBarButtonLasso.Pushed = false;
			}
			b.Pushed = ! bv;
		  
		}
		

		/// <summary>
		/// Pushed is read before SetActiveButton toggles it: unpushed selects the tool, pushed sets
		/// the tool to null.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// For example, clicking an unpushed Pen sets the tool to "pen" and leaves only Pen
			// pushed; clicking it again sets the tool to null and releases it.
			if(e.Button == toolBarButtonPen)
			{
				if(!e.Button.Pushed)
				{
					View.SetActiveTool("pen");
					SetActiveButton(e.Button); 
				}
				else
				{
					View.SetActiveTool(null);
					SetActiveButton(e.Button); 
				}
				return;
			}
			if(e.Button == toolBarButtonUndo)
			{
				// Throws if SetContent has not run, since my_undo is still null.
				my_undo.doUndo(); 
				return;
			}
			if(e.Button == toolBarButtonRedo)
			{
				my_undo.doRedo();
				return;
			}
			if(e.Button == toolBarButtonBox)
			{
				if(!e.Button.Pushed)
				{
					View.SetActiveTool("box");
					SetActiveButton(e.Button); 
				}
				else
				{
					View.SetActiveTool(null);
					SetActiveButton(e.Button); 
				}
				return;
			}
			if(e.Button == toolBarButtonErase)
			{
				if(!e.Button.Pushed)
				{
					View.SetActiveTool("erase");
					SetActiveButton(e.Button); 
				}
				else
				{
					View.SetActiveTool(null);
					SetActiveButton(e.Button); 
				}
				return;
			}
			if(e.Button == toolBarButtonFill)
			{
				if(!e.Button.Pushed)
				{
					View.SetActiveTool("fill");
					SetActiveButton(e.Button); 
				}
				else
				{
					View.SetActiveTool(null);
					SetActiveButton(e.Button); 
				}
				return;
			}
			if(e.Button == toolBarButtonLasso)
			{
				if(!e.Button.Pushed)
				{
					View.SetActiveTool("lasso");
					SetActiveButton(e.Button); 
				}
				else
				{
					View.SetActiveTool(null);
					SetActiveButton(e.Button); 
				}
				return;
			}
		}

		private void FMaskView_Load(object sender, System.EventArgs e)
		{
			// With no Params, the window keeps its designer size of 794 by 561.
			if(m_uc2D.Params != null)
			{
				SyncUp(m_uc2D.Params);
			}
		}

		private void ColorsApplyBtn_Click(object sender, System.EventArgs e)
		{
			// m_expr is a public field that must be set before this handler runs, or this line
			// throws.
			m_pars.MaxColor = m_expr.MaxColor;
			m_pars.MinColor = m_expr.MinColor;
			// The colors are saved under the current m_layer, which is null until SetActiveLayer
			// is called.
			MaskParams.Params.SetParams(m_layer, m_pars);
			ReDrawBackground();
		}
		/// <summary>
		/// Null or empty text shows "Empty" in the status bar.
		/// </summary>
		protected void CoordinatesValues(string s)
		{
			if(s=="" || s == null)
			{
				statusBar1.Text = "Empty";
				return;
			}
			statusBar1.Text = s;
		}

		#region "Sync"

		/// <summary>
		/// Saved geometry is applied only when width and height are within 150..29999 and top and
		/// left are at least -100; otherwise the designer size is kept.
		/// </summary>
		public virtual void SyncUp(MaskViewParams ip)
		{
			int ww = ip.FMaskView.WindowWidth;
			int wh = ip.FMaskView.WindowHeight;
			int wt = ip.FMaskView.WindowTop;
			int wl = ip.FMaskView.WindowLeft;
			// For example, 800 by 600 at -20, 10 is applied, but a width of 100 or a top of -150
			// rejects all four values together.
			if(ww >= 150 && ww < 30000 &&
				wh >= 150 && wh < 30000 &&
				wt >= -100 && wl >= -100) 
			{
				this.Width = ww;
				this.Height = wh;
				this.Top = wt;
				this.Left = wl;
			}
			// The view is synced even when the window geometry was rejected.
			m_uc2D.SyncUp(ip);
		}

		public virtual void SyncDown(MaskViewParams ip)
		{
			// Values are stored without range checks; SyncUp filters them when reading.
			ip.FMaskView.WindowWidth = this.Width;
			ip.FMaskView.WindowHeight = this.Height;
			ip.FMaskView.WindowTop = this.Top;
			ip.FMaskView.WindowLeft = this.Left;
			m_uc2D.SyncDown(ip);
		}

		#endregion

		#region "IUndo Members"
		/// <summary>
		/// Bracketed undo entries are ignored, as are every redo and clear call below.
		/// </summary>
		void IUndo.addUndo(UBracket br)
		{
		}

		/// <summary>
		/// Only XUndoI entries are queued; other XUndo kinds are ignored.
		/// </summary>
		void IUndo.addUndo(XUndo u)
		{
			if(u is XUndoI)
				my_undo.addCmd(u as XUndoI);
		}

		void IUndo.addRedo(UBracket br)
		{
		}

		void IUndo.addRedo(XUndo u)
		{
		}

		void IUndo.clearRedo()
		{
		}

		void IUndo.clearUndo()
		{
		}

		void IUndo.Init()
		{
			// Makes the same call as SetEdtBmp.
			my_undo.SetBmp();
		}

		bool IUndo.HasInfo()
		{
			return my_undo.HasInfo();
		}
		#endregion

		#region - Handler
		/// <summary>
		/// When non-null, both OK and Scan invoke it before the dialog closes.
		/// </summary>
		melvania.lib.Interfaces.GeneralHandler m_setmask_handler;
		#endregion

		/// <summary>
		/// OK's DialogResult is OK, so a modal dialog closes after this handler returns.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			if(m_setmask_handler != null)
			{
				m_setmask_handler();
			}
		}

		// Scan handler
		private void button3_Click(object sender, EventArgs e)
		{
			// Runs the set-mask handler first, then closes with Retry so the caller can tell Scan
			// apart from OK and Cancel.
			if(m_setmask_handler != null)
			{
				m_setmask_handler();
			}
			// Replaces the Cancel result that the Scan button's own DialogResult sets on the form,
			// so the caller sees Retry.
			this.DialogResult = DialogResult.Retry;
			this.Close();
		}

		/// <summary>
		/// Shared by OK and Cancel once AddClosingByButton wires it, which matters when the form is
		/// not shown modally.
		/// </summary>
		private void closeByButton(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Call once; each call adds another close handler to OK and Cancel.
		/// </summary>
		public void AddClosingByButton()
		{
			// OK then runs both button1_Click and this handler, in the order they were subscribed.
			button1.Click += new System.EventHandler(closeByButton);
			button2.Click += new System.EventHandler(closeByButton);
		}
	}
}
