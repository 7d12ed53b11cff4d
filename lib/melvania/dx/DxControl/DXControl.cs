/*
 * Hosts a Direct3D scene, held in an S3DirectX object, inside a WinForms user control, and adds
 * optional tool strips and docked property pages for moving the camera and changing how the scene
 * is drawn. The constructor wires the idle handler, the render timer, the context menu, the
 * cursors and the tool pages. OnLoad then calls ForceInit, which creates the device, starts the
 * keyboard polling thread and sets m_DDeviceXInited; rendering, mouse handling and SetSceneChanged
 * do nothing until that flag is set. Toolbar handlers act on the scene camera and then mark the
 * scene changed, and the idle handler renders when that mark is set. A background thread re-clicks
 * a held metric or brightness button on the UI thread. Settings are read and written under the
 * "DxControl" section by SyncUp and SyncDown, and Dispose stops both threads before it releases
 * the objects and the device.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Threading;
using melvania.lib.RSParm;

using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.lib.Winc;

namespace melvania.dx.DxControl
{
	/// <summary>
	/// Summary description for DXControl.
	/// </summary>
	public class DXControl : System.Windows.Forms.UserControl , IDXControl , ISyncParamsEx
	{
		/// <summary>
		/// Signature of the OnLostCapture field, which LostCapture invokes when the window wrapper
		/// reports that mouse capture was lost.
		/// </summary>
		public delegate void CaptureLost();
		#region consts
		/// <summary>
		/// Brightness change per click; only the contrast-minus handler clamps its value, and
		/// brightness is not clamped here.
		/// </summary>
		private const float			m_BrightnessStep	= 0.05f;
		/// <summary>
		/// Contrast change per click; decreasing stops at this same value, so 0.15 goes to max(0.1,
		/// 0.05) = 0.1.
		/// </summary>
		private const float			m_ContrastStep		= 0.1f;
		public  const int			KeyboardRate        = 250;
		#endregion consts
		#region toolbar
		private System.Windows.Forms.ImageList imageCubes;
		private System.Windows.Forms.ImageList imageNav;
		private System.Windows.Forms.ImageList imageShow;
		private System.Windows.Forms.ImageList imageBrightContrast;
		private System.Windows.Forms.ImageList imageAxis;
		private System.Windows.Forms.ImageList imageCentral;
		/// <summary>
		/// Subclasses this control's window handle in OnLoad and forwards capture-loss
		/// notifications to LostCapture.
		/// </summary>
		private WCaptureLoss			m_win;
		private System.ComponentModel.IContainer components;
		#endregion

		#region members
		/// <summary>
		/// Created and started by ForceInit to run KeyProc; Dispose stops it through
		/// m_KeyBoardThreadStop.
		/// </summary>
		System.Threading.Thread			m_KeyBoardThread;
		/// <summary>
		/// Kept in a field so that the same delegate can be removed from the static
		/// Application.Idle event and invoked from the auto-repeat thread.
		/// </summary>
		System.EventHandler				m_hidl;
		/// <summary>
		/// Host for the property pages; the constructor creates its own when the caller passes
		/// none.
		/// </summary>
		ToolsWindow						m_dm						= null;
		ManualResetEvent				m_KeyBoardThreadStop 		= new ManualResetEvent(false);
		/// <summary>
		/// A System.Timers timer, so Elapsed runs on a thread-pool thread rather than the UI
		/// thread; the interval is set to 200 ms in the constructor.
		/// </summary>
		System.Timers.Timer				m_timer						= new System.Timers.Timer();
		/// <summary>
		/// Right-click menu shown by MouseEvt; its items are rebuilt on each Popup.
		/// </summary>
		private ContextMenu				m_menu						= new ContextMenu();
		/// <summary>
		/// Undef disables every tool strip in resetToolbars, and the first change away from Undef
		/// sets the default axes in the Mode setter.
		/// </summary>
		private EMode					m_Mode						= EMode.Undef;
		// DirectX stuff
		S3DirectX						m_DDeviceX					= new S3DirectX();
		/// <summary>
		/// IDXObject instances drawn in the scene; Park uses them to frame the view, PickCenter
		/// searches them, and Dispose calls OnDelete on each one.
		/// </summary>
		ArrayList						m_DxObjects					= new ArrayList();
		private System.Windows.Forms.ToolStrip ts_show;
		private System.Windows.Forms.ToolStripButton tsb_solid;
		private System.Windows.Forms.ToolStripButton tsb_wireframe;
		private System.Windows.Forms.ToolStripButton tsb_points;
		public System.Windows.Forms.ToolStrip ts_pos;
		public System.Windows.Forms.ToolStripButton tsb_persp;
		public System.Windows.Forms.ToolStripButton tsb_ortho;
		/// <summary>
		/// Its Checked state follows the target provider through OnTargetChanged.
		/// </summary>
		public System.Windows.Forms.ToolStripButton tsb_PointnRotate = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStrip ts_centre;
		private System.Windows.Forms.ToolStripButton tsb_centre;
		private System.Windows.Forms.ToolStripButton tsb_PointCenter;
		private System.Windows.Forms.ToolStrip ts_metric;
		private System.Windows.Forms.ToolStripButton tsb_xplus;
		private System.Windows.Forms.ToolStripButton tsb_xminus;
		private System.Windows.Forms.ToolStripButton tsb_yplus;
		private System.Windows.Forms.ToolStripButton tsb_yminus;
		private System.Windows.Forms.ToolStripButton tsb_zplus;
		private System.Windows.Forms.ToolStripButton tsb_zminus;
		private System.Windows.Forms.ToolStrip ts_bright;
		private System.Windows.Forms.ToolStrip ts_axes;
		private System.Windows.Forms.ToolStripButton tsb_walk;
		private System.Windows.Forms.ToolStripButton tsb_usex;
		private System.Windows.Forms.ToolStripButton tsb_usey;
		private System.Windows.Forms.ToolStripButton tsb_usez;
		private Cursor m_cursorWalk;
		private Cursor m_cursorPoint;
		#endregion //members
		#region DX members
		/// <summary>
		/// Index in ts_metric.Items of the button currently held down, or -1; written by the UI
		/// thread with Interlocked and read by the auto-repeat thread.
		/// </summary>
		private int						m_NavigateSelectedItem		= -1;
		/// <summary>
		/// Same as the navigate index, but for ts_bright; the auto-repeat thread checks it only
		/// when no metric button is held.
		/// </summary>
		private int						m_BrightContrastSelectedItem= -1;
		/// <summary>
		/// Null until SyncUp loads both values; passed to CreateGraphicsSample and, with a default
		/// filled in if still null, to Cleanup3DEnvironment.
		/// </summary>
		DxPreferences					m_fullscreenPreferences		= null;
		DxPreferences					m_windowedPreferences		= null;
		/// <summary>
		/// Becomes true only after CreateGraphicsSample succeeds; it gates rendering, mouse
		/// handling, SetSceneChanged and device cleanup.
		/// </summary>
		bool							m_DDeviceXInited			= false;
		ITargetProvider					m_targetPrv					= null;
		/// <summary>
		/// Set by the focus overrides and read by the keyboard thread, which only processes keys
		/// while this is true.
		/// </summary>
		bool							m_bFocused					= false;
		#endregion DX members
		#region autorepeat
		/// <summary>
		/// Signalled by Dispose to end toolBar_ProcessAutoRepeat; it also serves as the thread's
		/// sleep.
		/// </summary>
		ManualResetEvent				m_NavigateThreadStop		= new ManualResetEvent(false);
		Thread							m_NavigateThread			= null;
		/// <summary>
		/// Repeats per second for a held button; the thread waits 1000 / rate ms between passes, 50
		/// ms for 20, so the value must be positive.
		/// </summary>
		public int						NavigateToolbarRate			= 20;
		/// <summary>
		/// Countdown set to 8 on mouse down; the thread burns one unit per 16 ms wait, about 128 ms
		/// before the first repeat.
		/// </summary>
		int								toolbardelay				= 0;
		/// <summary>
		/// The PickCenter handler attached to MouseDown, kept so the same instance can be detached.
		/// </summary>
		MouseEventHandler				m_evh = null;
		#endregion
		#region Constructors/Destructor
		public DXControl()
			: this(null, null, true)
		{
		}

		public DXControl(bool showcameras)
			: this(null, null, showcameras)
		{
		}

		public DXControl(ITargetProvider provider)
			: this(null, provider, true)
		{
		}

		public DXControl(ITargetProvider provider, bool showcameras)
			: this(null, provider, showcameras)
		{
		}

		public DXControl(ToolsWindow dm, bool showcameras)
			: this(dm, null, showcameras)
		{
		}

		public DXControl(ToolsWindow dm, ITargetProvider provider)
			: this(dm, provider, true)
		{
		}

		/// <summary>
		/// All other constructors chain here; InitializeComponent must run first because the
		/// toolbar builders use the image lists it creates.
		/// </summary>
		public DXControl(ToolsWindow dm, ITargetProvider provider, bool showcameras)
		{

			InitializeComponent();
			m_hidl = new EventHandler(IdleHandlerFun);
			Application.Idle += m_hidl;
			//
			m_timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
			m_timer.Interval = 200;
			//
			m_menu.Popup +=new EventHandler(OnMenuPopupEventHandler);
			//
			System.Reflection.Assembly a = this.GetType().Module.Assembly;
			// Both cursors come from resources embedded in this assembly under these names.
			m_cursorWalk = new Cursor(a.GetManifestResourceStream("melvania.dx.DxControl.Cur.Walk.cur"));
			m_cursorPoint= new Cursor(a.GetManifestResourceStream("melvania.dx.DxControl.Cur.Point.cur"));
			//
			SuspendLayout();
			if( dm == null )
				m_dm = new ToolsWindow();
			else
				m_dm = dm;
			//
			Control c					= new DXCSettingsPage(this);
			c.Text = c.Name			= "Settings";
			m_dm.AddToolWindow(c);
			c							= new DXCNavigationPage(this);
			c.Text = c.Name			= "Navigation";
			m_dm.AddToolWindow(c);
			c							= new DXCBrightnessPage(this);
			c.Text = c.Name			= "Picture";
			m_dm.AddToolWindow(c);
			// Without cameras the Cameras and Markers pages are never added, so MarkersPage
			// returns null.
			if( showcameras )	{
				c						= new DXCCamSettingsPage(this);
				c.Text = c.Name		= "Cameras";
				m_dm.AddToolWindow(c);
				c						= new ucMarkers3d(this);
				c.Text = c.Name		= "Markers";
				m_dm.AddToolWindow(c);
			}
							
			ResumeLayout();
			// Assigned through the property so that the provider's OnTargetChanged event is
			// subscribed.
			TargetProvider = provider;
		}

		#endregion Constructors/Destructor

		#region ToolBar
		/// <summary>
		/// Solid starts checked, which matches whichever fill mode SetActiveMode finds later; the
		/// image indices refer to imageShow.
		/// </summary>
		public void AddShowToolbar(System.Windows.Forms.ToolStripPanel bar, bool wa)
		{
			// Modes
			ts_show										= new System.Windows.Forms.ToolStrip();
			ts_show.ImageList							= imageShow;
			ts_show.Location							= new System.Drawing.Point(0, 0);
			ts_show.Name								= "Show";
			ts_show.TabIndex							= 0;
			ts_show.TabStop								= false;
			bar.Controls.Add(ts_show);
			tsb_solid								= new System.Windows.Forms.ToolStripButton();
			tsb_solid.ImageIndex						= 0;
			tsb_solid.ToolTipText						= "Solid";
			tsb_solid.Checked							= true;
			tsb_solid.Click								+= new EventHandler(toolBar_SolidButtonClick);
			ts_show.Items.Add(tsb_solid);
			tsb_wireframe								= new System.Windows.Forms.ToolStripButton();
			tsb_wireframe.ToolTipText					= "Wireframe";
			tsb_wireframe.ImageIndex					= 1;
			tsb_wireframe.Click							+= new EventHandler(toolBar_WireframeButtonClick);
			ts_show.Items.Add(tsb_wireframe);
			tsb_points								= new System.Windows.Forms.ToolStripButton();
			tsb_points.ImageIndex						= 2;
			tsb_points.Click							+= new EventHandler(toolBar_PointsButtonClick);
			tsb_points.ToolTipText						= "Points";
			ts_show.Items.Add(tsb_points);
		}

		/// <summary>
		/// Keys for the Hashtable passed to AddToHostToolbar; only ESolid, EWireframe and EPoints
		/// are looked up there.
		/// </summary>
		public enum EToolbarButton
		{
			EPoints,
			EWireframe,
			ESolid,
			EAutoRotate,
			EHome,
			EHomeSpherical,
		}

		/// <summary>
		/// Each present key's value must be a boxed int image index into the host strip's
		/// ImageList; a missing key leaves that button field null, which SetActiveMode tolerates.
		/// </summary>
		public void AddToHostToolbar(System.Windows.Forms.ToolStrip bar, Hashtable buttons)
		{
			//
			if (buttons.Contains(EToolbarButton.ESolid))
			{
				tsb_solid								= new System.Windows.Forms.ToolStripButton();
				tsb_solid.ImageIndex						= (int)buttons[EToolbarButton.ESolid];
				tsb_solid.ToolTipText						= "Solid";
				tsb_solid.Checked							= true;
				tsb_solid.Click								+= new EventHandler(toolBar_SolidButtonClick);
				bar.Items.Add(tsb_solid);
			}
			//
			if (buttons.Contains(EToolbarButton.EWireframe))
			{
				tsb_wireframe							= new System.Windows.Forms.ToolStripButton();
				tsb_wireframe.ToolTipText				= "Wireframe";
				tsb_wireframe.ImageIndex				= (int)buttons[EToolbarButton.EWireframe];
				tsb_wireframe.Click						+= new EventHandler(toolBar_WireframeButtonClick);
				bar.Items.Add(tsb_wireframe);
			}
			//
			if (buttons.Contains(EToolbarButton.EPoints))
			{
				tsb_points								= new System.Windows.Forms.ToolStripButton();
				tsb_points.ImageIndex					= (int)buttons[EToolbarButton.EPoints];
				tsb_points.Click						+= new EventHandler(toolBar_PointsButtonClick);
				tsb_points.ToolTipText					= "Points";
				bar.Items.Add(tsb_points);
			}
		}

		/// <summary>
		/// The perspective and orthogonal buttons must stay at items 0 and 1, because
		/// toolBar_OnProjectionClick addresses them by index.
		/// </summary>
		public void AddPositionsToolbar(System.Windows.Forms.ToolStripPanel bar)
		{
			// Controls
			ts_pos									= new System.Windows.Forms.ToolStrip();
			ts_pos.Dock								= DockStyle.Top;
			ts_pos.ImageList						= imageCubes;
			ts_pos.Location							= new System.Drawing.Point(0, 0);
			ts_pos.Name								= "Camera positions";
			ts_pos.TabIndex							= 0;
			ts_pos.TabStop							= false;
			bar.Controls.Add(ts_pos);

			tsb_persp								= new System.Windows.Forms.ToolStripButton();
			tsb_persp.ImageIndex					= 7;
			tsb_persp.ToolTipText					= "Perspective projection";
			// The initial check states reflect the scene projection at the time the strip is
			// built.
			tsb_persp.Checked						= Scene.ProjectionType == ProjectionType.Perspective;
			tsb_persp.Click							+= new EventHandler(toolBar_OnProjectionClick);
			ts_pos.Items.Add(tsb_persp);
			tsb_ortho								= new System.Windows.Forms.ToolStripButton();
			tsb_ortho.ImageIndex					= 8;
			tsb_ortho.ToolTipText					= "Orthogonal projection";
			tsb_ortho.Checked						= Scene.ProjectionType == ProjectionType.Orthogonal;
			tsb_ortho.Click							+= new EventHandler(toolBar_OnProjectionClick);
			ts_pos.Items.Add(tsb_ortho);
			ts_pos.Items.Add(new ToolStripSeparator());

			ToolStripButton tsb						= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Front";
			tsb.ImageIndex							= 0;
			tsb.Click								+= new EventHandler(toolBar_OnFrontClick);
			ts_pos.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Back";
			tsb.ImageIndex							= 1;
			tsb.Click								+= new EventHandler(toolBar_OnBackClick);
			ts_pos.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Left";
			tsb.ImageIndex							= 2;
			tsb.Click								+= new EventHandler(toolBar_OnLeftClick);
			ts_pos.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Right";
			tsb.ImageIndex							= 3;
			tsb.Click								+= new EventHandler(toolBar_OnRightClick);
			ts_pos.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Top";
			tsb.ImageIndex							= 4;
			tsb.Click								+= new EventHandler(toolBar_OnTopClick);
			ts_pos.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ToolTipText							= "Bottom";
			tsb.ImageIndex							= 5;
			tsb.Click								+= new EventHandler(toolBar_OnBottomClick);
			ts_pos.Items.Add(tsb);
		}

		/// <summary>
		/// The pick-center and show-center buttons are kept in fields; updateCentralBar and
		/// PickCenter refer to them later.
		/// </summary>
		public void AddCentralToolbar(System.Windows.Forms.ToolStripPanel bar)
		{
			ts_centre								= new System.Windows.Forms.ToolStrip();
			ts_centre.Dock							= DockStyle.Top;
			ts_centre.ImageList						= imageCentral;
			ts_centre.Location						= new System.Drawing.Point(0, 0);
			ts_centre.Name							= "Central point";
			ts_centre.TabIndex						= 0;
			ts_centre.TabStop						= false;
			bar.Controls.Add(ts_centre);
			ToolStripButton tsb						= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex							= 0;
			tsb.ToolTipText							= "In Bounding Box";
			tsb.Click								+= new EventHandler(toolBar_OnBBoxCentralClick);
			ts_centre.Items.Add(tsb);
			tsb										= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex							= 1;
			tsb.ToolTipText							= "In Zero Point";
			tsb.Click								+= new EventHandler(toolBar_OnZeroCentralClick);
			ts_centre.Items.Add(tsb);
			tsb_PointCenter							= new System.Windows.Forms.ToolStripButton();
			tsb_PointCenter.ImageIndex				= 3;
			tsb_PointCenter.ToolTipText				= "Pick center";
			tsb_PointCenter.Checked					= false;
			tsb_PointCenter.Click					+= new EventHandler(toolBar_OnPointCenter);
			ts_centre.Items.Add(tsb_PointCenter);
			ts_centre.Items.Add(new ToolStripSeparator());
			//
			tsb_centre								= new System.Windows.Forms.ToolStripButton();
			tsb_centre.ImageIndex					= 2;
			tsb_centre.ToolTipText					= "Show/Hide center";
			tsb_centre.Checked						= false;
			tsb_centre.Click						+= new EventHandler(toolBar_OnCentralShow);
			ts_centre.Items.Add(tsb_centre);
		}

		/// <summary>
		/// Buttons passed to set_ctl_mouse repeat while they are held; the three zoom buttons do
		/// not. Item indices include separators, and the auto-repeat thread uses them to find the
		/// held button.
		/// </summary>
		public void AddMetricToolbar(System.Windows.Forms.ToolStripPanel bar)
		{
			ts_metric							= new System.Windows.Forms.ToolStrip();
			ts_metric.Dock						= DockStyle.Top;
			ts_metric.Location					= new System.Drawing.Point(0, 0);
			ts_metric.Name						= "Metric";
			ts_metric.ImageList					= imageNav;
			ts_metric.TabIndex					= 0;
			ts_metric.TabStop					= false;
			bar.Controls.Add(ts_metric);
			//
			tsb_zplus						= new System.Windows.Forms.ToolStripButton();
			tsb_zplus.ImageIndex				= 10;
			tsb_zplus.ToolTipText				= "Shift Z+";
			tsb_zplus.Click						+= new EventHandler(toolBar_OnShiftZPlusClick);
			ts_metric.Items.Add(tsb_zplus);
			set_ctl_mouse(tsb_zplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			//
			tsb_zminus						= new System.Windows.Forms.ToolStripButton();
			tsb_zminus.ImageIndex				= 11;
			tsb_zminus.ToolTipText				= "Shift Z-";
			tsb_zminus.Click					+= new EventHandler(toolBar_OnShiftZMinusClick);
			ts_metric.Items.Add(tsb_zminus);
			set_ctl_mouse(tsb_zminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			ts_metric.Items.Add(new ToolStripSeparator());
			//
			tsb_xminus						= new System.Windows.Forms.ToolStripButton();
			tsb_xminus.ImageIndex				= 8;
			tsb_xminus.ToolTipText				= "Shift X-";
			tsb_xminus.Click					+= new EventHandler(toolBar_OnShiftXMinusClick);
			ts_metric.Items.Add(tsb_xminus);
			set_ctl_mouse(tsb_xminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			tsb_xplus						= new System.Windows.Forms.ToolStripButton();
			tsb_xplus.ImageIndex				= 9;
			tsb_xplus.Click						+= new EventHandler(toolBar_OnShiftXPlusClick);
			tsb_xplus.ToolTipText				= "Shift X+";
			ts_metric.Items.Add(tsb_xplus);
			ts_metric.Items.Add(new ToolStripSeparator());
			set_ctl_mouse(tsb_xplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			//
			tsb_yplus						= new System.Windows.Forms.ToolStripButton();
			tsb_yplus.ImageIndex				= 6;
			tsb_yplus.ToolTipText				= "Shift Y+";
			tsb_yplus.Click						+= new EventHandler(toolBar_OnShiftYPlusClick);
			ts_metric.Items.Add(tsb_yplus);
			set_ctl_mouse(tsb_yplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			tsb_yminus						= new System.Windows.Forms.ToolStripButton();
			tsb_yminus.ImageIndex				= 7;
			tsb_yminus.ToolTipText				= "Shift Y-";
			tsb_yminus.Click					+= new EventHandler(toolBar_OnShiftYMinusClick);
			ts_metric.Items.Add(tsb_yminus);
			set_ctl_mouse(tsb_yminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			ts_metric.Items.Add(new ToolStripSeparator());
			//
			ToolStripButton tsmp				= new System.Windows.Forms.ToolStripButton();
			tsmp.ImageIndex						= 12;
			tsmp.ToolTipText					= "Zoom in";
			tsmp.Click							+= new EventHandler(toolBar_OnZoomPlusClick);
			ts_metric.Items.Add(tsmp);
			ToolStripButton tsmm				= new System.Windows.Forms.ToolStripButton();
			tsmm.ImageIndex						= 13;
			tsmm.ToolTipText					= "Zoom out";
			tsmm.Click							+= new EventHandler(toolBar_OnZoomMinusClick);
			ts_metric.Items.Add(tsmm);
			ToolStripButton tsmz				= new System.Windows.Forms.ToolStripButton();
			tsmz.ImageIndex						= 14;
			tsmz.ToolTipText					= "Reset Zoom";
			tsmz.Click							+= new EventHandler(toolBar_OnZoomZeroClick);
			ts_metric.Items.Add(tsmz);
			ts_metric.Items.Add(new ToolStripSeparator());
			//
			ToolStripButton tsb					= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 1;
			tsb.ToolTipText						= "Clockwise (X)"
				;
			tsb.Click							+= new EventHandler(toolBar_OnRotateXCWClick);
			ts_metric.Items.Add(tsb);
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			tsb									= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 0;
			tsb.ToolTipText						= "Counterclockwise (X)";
			tsb.Click							+= new EventHandler(toolBar_OnRotateXCCWClick);
			ts_metric.Items.Add(tsb);
			ts_metric.Items.Add(new ToolStripSeparator());
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			//
			tsb									= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 2;
			tsb.ToolTipText						= "Clockwise (Y)";
			tsb.Click							+= new EventHandler(toolBar_OnRotateYCWClick);
			ts_metric.Items.Add(tsb);
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			tsb									= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 3;
			tsb.ToolTipText						= "Counterclockwise (Y)";
			tsb.Click							+= new EventHandler(toolBar_OnRotateYCCWClick);
			ts_metric.Items.Add(tsb);
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			ts_metric.Items.Add(new ToolStripSeparator());
			//
			tsb									= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 5;
			tsb.ToolTipText						= "Clockwise (Z)";
			tsb.Click							+= new EventHandler(toolBar_OnRotateZCWClick);
			ts_metric.Items.Add(tsb);
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			tsb									= new System.Windows.Forms.ToolStripButton();
			tsb.ImageIndex						= 4;
			tsb.ToolTipText						= "Counterclockwise (Z)";
			tsb.Click							+= new EventHandler(toolBar_OnRotateZCCWClick);
			set_ctl_mouse(tsb, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			ts_metric.Items.Add(tsb);
			ts_metric.Items.Add(new ToolStripSeparator());
			// Starts the shared auto-repeat thread if neither this toolbar nor the brightness
			// toolbar has started it yet.
			set_autorepeat();
		}

		/// <summary>
		/// All four buttons repeat while held, through m_BrightContrastSelectedItem.
		/// </summary>
		public void AddBrightContrastToolbar(System.Windows.Forms.ToolStripPanel bar)
		{
			// Controls
			ts_bright								= new System.Windows.Forms.ToolStrip();
			ts_bright.Dock							= DockStyle.Top;
			ts_bright.Location						= new System.Drawing.Point(0, 0);
			ts_bright.TabIndex						= 0;
			ts_bright.Name							= "Brightness";
			ts_bright.ImageList						= imageBrightContrast;
			ts_bright.TabStop						= false;
			bar.Controls.Add(ts_bright);
			//
			ToolStripButton tsc_m					= new System.Windows.Forms.ToolStripButton();
			tsc_m.ImageIndex						= 0;
			tsc_m.ToolTipText						= "Contrast -";
			tsc_m.Click								+= new EventHandler(toolBar_OnContrastMinusClick);
			ts_bright.Items.Add(tsc_m);
			set_ctl_mouse(tsc_m, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));
			//
			ToolStripButton tsc_p					= new System.Windows.Forms.ToolStripButton();
			tsc_p.ImageIndex						= 1;
			tsc_p.ToolTipText						= "Contrast +";
			tsc_p.Click								+= new EventHandler(toolBar_OnContrastPlusClick);
			ts_bright.Items.Add(tsc_p);
			ts_bright.Items.Add(new ToolStripSeparator());
			set_ctl_mouse(tsc_p, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));
			//
			ToolStripButton tsb_m					= new System.Windows.Forms.ToolStripButton();
			tsb_m.ImageIndex						= 2;
			tsb_m.ToolTipText						= "Brightness -";
			tsb_m.Click								+= new EventHandler(toolBar_OnBrightMinusClick);
			ts_bright.Items.Add(tsb_m);
			set_ctl_mouse(tsb_m, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));
			//
			ToolStripButton tsb_p					= new System.Windows.Forms.ToolStripButton();
			tsb_p.ImageIndex						= 3;
			tsb_p.ToolTipText						= "Brightness +";
			tsb_p.Click								+= new EventHandler(toolBar_OnBrightPlusClick);
			ts_bright.Items.Add(tsb_p);
			set_ctl_mouse(tsb_p, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));
			ts_bright.Items.Add(new ToolStripSeparator());
			//
			set_autorepeat();
		}

		/// <summary>
		/// tsb_walk must be item 0, because the walk and examine menu handlers reach it as
		/// ts_axes.Items[0].
		/// </summary>
		public void AddAxisToolbar(System.Windows.Forms.ToolStripPanel bar)
		{
			// Controls
			ts_axes									= new System.Windows.Forms.ToolStrip();
			ts_axes.Dock							= DockStyle.Top;
			ts_axes.Location						= new System.Drawing.Point(0, 0);
			ts_axes.Name							= "Axis";
			ts_axes.ImageList						= imageAxis;
			ts_axes.TabIndex						= 0;
			ts_axes.TabStop							= false;
			bar.Controls.Add(ts_axes);
			//
			tsb_walk						= new System.Windows.Forms.ToolStripButton();
			tsb_walk.Click						+= new EventHandler(toolBar_OnUseWalkClick);
			tsb_walk.ToolTipText					= "Walkthrough/examine";
			tsb_walk.ImageIndex					= 3;
			ts_axes.Items.Add(tsb_walk);

			//
			tsb_usex						= new System.Windows.Forms.ToolStripButton();
			tsb_usex.Checked					= m_DDeviceX.UseXAxis;
			tsb_usex.Click						+= new EventHandler(toolBar_OnUseXClick);
			tsb_usex.ToolTipText					= "Use X axis";
			tsb_usex.ImageIndex					= 0;
			ts_axes.Items.Add(tsb_usex);
			//
			tsb_usey						= new System.Windows.Forms.ToolStripButton();
			tsb_usey.Checked					= m_DDeviceX.UseYAxis;
			tsb_usey.Click						+= new EventHandler(toolBar_OnUseYClick);
			tsb_usey.ToolTipText					= "Use Y axis";
			tsb_usey.ImageIndex					= 1;
			ts_axes.Items.Add(tsb_usey);
			//
			tsb_usez						= new System.Windows.Forms.ToolStripButton();
			tsb_usez.Checked					= m_DDeviceX.UseZAxis;
			tsb_usez.Click						+= new EventHandler(toolBar_OnUseZClick);
			tsb_usez.ToolTipText					= "Use Z axis";
			tsb_usez.ImageIndex					= 2;
			ts_axes.Items.Add(tsb_usez);
		}
		
		/// <summary>
		/// Guards against a second thread when both repeatable toolbars are added. The thread is
		/// not marked as a background thread, so it runs until Dispose signals the stop event.
		/// </summary>
		private void set_autorepeat()
		{
			if (m_NavigateThread == null)
			{
				m_NavigateThread					= new Thread(new ThreadStart(toolBar_ProcessAutoRepeat));
				m_NavigateThread.Start();
			}
		}

		/// <summary>
		/// Hooks the mouse handlers that record which button is held; the Click handler still fires
		/// once for a normal click.
		/// </summary>
		private void set_ctl_mouse(ToolStripButton tsb, MouseEventHandler eh_down, MouseEventHandler eh_up)
		{
			tsb.MouseDown						+= new MouseEventHandler(eh_down.Invoke);
			tsb.MouseUp							+= new MouseEventHandler(eh_up.Invoke);
		}

		/// <summary>
		/// Separators are disabled too, since every item is visited.
		/// </summary>
		void enable(ToolStrip ts, bool e)
		{
			if (ts != null)
			{
				int a = ts.Items.Count;
				for (int i = 0; i < a; i++)
					ts.Items[i].Enabled = e;
			}
		}

		public void updateCentralBar()
		{
			// tsb_centre is created together with ts_centre, so checking the strip is enough.
			if (ts_centre != null)
				tsb_centre.Checked = m_DDeviceX.Camera.ShowCenter;
		}

		/// <summary>
		/// b means a mode has been chosen, and sph means a mode has been chosen that is not
		/// spherical. In spherical mode the other strips are enabled, but the central strip, the
		/// projection buttons, the six shift buttons and the walk button are disabled.
		/// </summary>
		public void resetToolbars()
		{
			bool b = (m_Mode != EMode.Undef);
			bool sph = (b && (m_Mode != EMode.ModeSpherical));
			enable(ts_show, b);
			enable(ts_pos, b);
			enable(ts_metric, b);
			enable(ts_axes, b);
			enable(ts_bright, b);
			enable(ts_centre, sph);
			if (ts_pos != null)
				tsb_persp.Enabled = tsb_ortho.Enabled = sph;
			//
			if (ts_metric != null)
				tsb_xplus.Enabled = tsb_xminus.Enabled = tsb_yplus.Enabled = tsb_yminus.Enabled = tsb_zplus.Enabled = tsb_zminus.Enabled  = sph;
			//
			if (ts_axes != null)
			{
				tsb_walk.Checked			= (m_Mode == EMode.ModeWalk );
				tsb_walk.Enabled			= sph;
				tsb_usex.Checked			= m_DDeviceX.UseXAxis;
				tsb_usey.Checked			= m_DDeviceX.UseYAxis;
				tsb_usez.Checked			= m_DDeviceX.UseZAxis;
			}
			updateCentralBar();
		}

		/// <summary>
		/// Must run before RenderFillMode is changed, because the current fill mode identifies the
		/// button to uncheck; clicking the already active button leaves it checked.
		/// </summary>
		private void SetActiveMode(ToolStripButton btn)
		{
			ToolStripButton tb			= null;
			switch (m_DDeviceX.RenderFillMode )
			{
				case FillMode.SOLID:
					tb						= tsb_solid;
					break;
				case FillMode.POINT:
					tb						= tsb_points;
					break;
				case FillMode.WIREFRAME:
					tb						= tsb_wireframe;
					break;
			}

			if (tb != btn)
			{
				if (tb != null)
				{
					tb.Checked			= false;
				}
				btn.Checked				= true;
			}
		}

		private void toolBar_SolidButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode	= FillMode.SOLID;
		}
		
		private void toolBar_WireframeButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode	= FillMode.WIREFRAME;
		}
		
		private void toolBar_PointsButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode	= FillMode.POINT;
		}

		/// <summary>
		/// True in walk or spherical mode; passed to Park as its final argument.
		/// </summary>
		bool _center()
		{
			return m_Mode == EMode.ModeWalk || m_Mode == EMode.ModeSpherical;
		}

		private void toolBar_OnFrontClick(object sender, EventArgs e)
		{
			// Repositions the camera relative to the scene objects; the other five handlers differ
			// only in the position value.
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionNear, _center());
			SetSceneChanged();
		}
		
		private void toolBar_OnBackClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionFar, _center());
			SetSceneChanged();
		}
		
		private void toolBar_OnLeftClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionLeft, _center());
			SetSceneChanged();
		}
		
		private void toolBar_OnRightClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionRight, _center());
			SetSceneChanged();
		}
		
		private void toolBar_OnTopClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionUp, _center());
			SetSceneChanged();
		}
		
		private void toolBar_OnBottomClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.Park(m_DxObjects, ECameraPosition.PositionDown, _center());
			SetSceneChanged();
		}
		
		/// <summary>
		/// Sign mapping for the shift buttons: Z+ passes +step, while X+ and Y+ pass -step, and
		/// each minus button passes the opposite sign.
		/// </summary>
		private void toolBar_OnShiftZPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZMove, m_Mode, Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftZMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZMove, m_Mode, -Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftXPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXMove, m_Mode, -Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftXMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXMove, m_Mode, Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftYPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYMove, m_Mode, -Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftYMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYMove, m_Mode, Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnZoomPlusClick(object sender, EventArgs e)
		{
			// Zoom in passes the reciprocal of the zoom step, so with a step of 1.5 the factor is
			// about 0.667; zoom out passes 1.5 itself.
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZoom, m_Mode, (float)Math.Pow(Scene.KeyboardZoomStep, -1));
			SetSceneChanged();
		}
		
		private void toolBar_OnZoomMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZoom, m_Mode, Scene.KeyboardZoomStep);
			SetSceneChanged();
		}

		private void toolBar_OnZoomZeroClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.ResetZoom();
			SetSceneChanged();
		}

		private void toolBar_OnRotateXCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXRotate, m_Mode, Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnRotateXCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXRotate, m_Mode, -Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnRotateYCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYRotate, m_Mode, Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnRotateYCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYRotate, m_Mode, -Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		/// <summary>
		/// For Z the clockwise button passes -step, while for X and Y the clockwise buttons pass
		/// +step.
		/// </summary>
		private void toolBar_OnRotateZCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZRotate, m_Mode, -Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnRotateZCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZRotate, m_Mode, Scene.KeyboardRotateStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnContrastMinusClick(object sender, EventArgs e)
		{
			// Decreasing never goes below m_ContrastStep, while increasing has no upper limit
			// here.
			m_DDeviceX.Contrast		= Math.Max(m_ContrastStep, m_DDeviceX.Contrast - m_ContrastStep);
		}
		
		private void toolBar_OnContrastPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Contrast		+= m_ContrastStep;
		}

		private void toolBar_OnBrightMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Brightness	-= m_BrightnessStep;
		}
		
		private void toolBar_OnBrightPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Brightness	+= m_BrightnessStep;
		}
		
		/// <summary>
		/// Ignored in spherical mode. The other button takes the clicked button's old state and the
		/// clicked button is toggled, so clicking either button switches the projection. For
		/// example, with perspective checked, clicking perspective unchecks it, checks orthogonal
		/// and sets Orthogonal.
		/// </summary>
		private void toolBar_OnProjectionClick(object sender, EventArgs e)
		{
			if (m_Mode != EMode.ModeSpherical)
			{
				ToolStripButton bts		= sender as ToolStripButton;
				if (sender == ts_pos.Items[0])
					((ToolStripButton)ts_pos.Items[1]).Checked	= bts.Checked;
				else
					((ToolStripButton)ts_pos.Items[0]).Checked	= bts.Checked;
				bts.Checked				= !(bts.Checked);
				// The scene projection always follows item 0, the perspective button.
				Scene.ProjectionType	= ((ToolStripButton)ts_pos.Items[0]).Checked?ProjectionType.Perspective:ProjectionType.Orthogonal;
				UpdatePropertyPages();
			}
		}

		private void toolBar_OnUseXClick(object sender, EventArgs e)
		{
			ToolStripButton bts = sender as ToolStripButton;
			// The button state and the scene axis flag flip together.
			m_DDeviceX.UseXAxis = bts.Checked = !(bts.Checked);
		}

		private void toolBar_OnUseYClick(object sender, EventArgs e)
		{
			ToolStripButton bts = sender as ToolStripButton;
			m_DDeviceX.UseYAxis = bts.Checked = !(bts.Checked);
		}
		
		private void toolBar_OnUseZClick(object sender, EventArgs e)
		{
			ToolStripButton bts = sender as ToolStripButton;
			m_DDeviceX.UseZAxis = bts.Checked = !(bts.Checked);
		}
		
		/// <summary>
		/// The check always toggles, but the mode only changes when it is already walk or examine.
		/// </summary>
		private void toolBar_OnUseWalkClick(object sender, EventArgs e)
		{
			ToolStripButton bts		= sender as ToolStripButton;
			bts.Checked				= !(bts.Checked);
			if (Mode == EMode.ModeWalk || Mode == EMode.ModeExamine)
				Mode					= (bts.Checked ? EMode.ModeWalk : EMode.ModeExamine);
		}

		#endregion	ToolBar

		#region Overrides
		/// <summary>
		/// The device is created only once the control is loaded, after base.OnLoad; the capture
		/// wrapper needs this.Handle, which exists by then.
		/// </summary>
		protected override void OnLoad( System.EventArgs e )
		{
			base.OnLoad( e );
			ForceInit();
			m_win = new WCaptureLoss();
			m_win.AssignHandle( this.Handle );
			m_win.OnCaptureLoss += new CaptureLossHandler( LostCapture );
		}
		/// <summary>
		/// Keeps the walk toolbar button, item 0 of ts_axes, in step with a menu choice.
		/// </summary>
		protected void OnWalkClickEventHandler(object sender , EventArgs e)
		{
			Mode = EMode.ModeWalk;
			if (ts_axes != null)
				((ToolStripButton)ts_axes.Items[0]).Checked = true;
		}
		
		protected void OnExClickEventHandler(object sender , EventArgs e)
		{
			Mode = EMode.ModeExamine;
			if (ts_axes != null)
				((ToolStripButton)ts_axes.Items[0]).Checked = false;
		}
		
		protected void OnHelpClickEventHandler(object sender , EventArgs e)
		{
		}

		protected void OnDXSettingsHandler(object sender , EventArgs e)
			{ Scene.ProcessSelectNewDevice(); }

		/// <summary>
		/// Counts the visible pages before the toggle and adjusts the count by one. With two
		/// visible pages, unchecking one leaves n = 1 and the window stays shown; unchecking the
		/// last gives 0 and hides the whole tool window. The menu text is used as the page name.
		/// </summary>
		protected void OnPageClickEventHandler(object sender , EventArgs e)
		{
			if( m_dm != null )
			{
				int n = 0;
				MenuItem mi = (MenuItem) sender;
				string itemName = mi.Text;
				foreach( Control c in m_dm.ToolWindows )
				{
					if( c.Visible ) n++;
				}
				bool b = mi.Checked = !mi.Checked;
				if( b ) n++; else n--;
				m_dm.SetVisible( itemName , b );
				m_dm.Visible = ( n > 0 );
			}
		}

		/// <summary>
		/// Needs a ParentForm; the menu is rebuilt on every popup, so the check marks reflect the
		/// current mode and page visibility.
		/// </summary>
		protected void OnMenuPopupEventHandler(object sender , EventArgs e)
		{
			bool bIsMdiChild = false;
			if( this.ParentForm.IsMdiContainer ) bIsMdiChild = true;
			else if( this.ParentForm.IsMdiChild ) bIsMdiChild = true;
			//let's remade the menu
			if( m_menu != null )
			{
				m_menu.MenuItems.Clear();
				MenuItem mi;
				// Walkthrough and Examine are offered only in those two modes.
				if( m_Mode == EMode.ModeWalk || m_Mode == EMode.ModeExamine)
				{
					mi = new MenuItem( "Walkthrough" , new EventHandler( OnWalkClickEventHandler ) );
					if( m_Mode == EMode.ModeWalk ) mi.Checked = true;
					m_menu.MenuItems.Add( mi );
					mi = new MenuItem( "Examine" , new EventHandler( OnExClickEventHandler ) );
					if( m_Mode == EMode.ModeExamine ) mi.Checked = true;
					m_menu.MenuItems.Add( mi );		
				}
				mi = new MenuItem( "DX Settings" , new EventHandler( OnDXSettingsHandler ) );
				m_menu.MenuItems.Add( mi );
				if( !bIsMdiChild )
				{
					m_menu.MenuItems.Add( mi );
					if( m_dm != null )
					{
						mi = new MenuItem( "-" );
						m_menu.MenuItems.Add( mi );
						mi = new MenuItem( "Pages" );
						m_menu.MenuItems.Add( mi );
						foreach( Control c in m_dm.ToolWindows )
						{
							MenuItem submi = new MenuItem( c.Text , new EventHandler( OnPageClickEventHandler ) );
							// In spherical mode the Cameras page is left out of the Pages submenu,
							// matching the Mode setter, which hides it.
							if( !( Mode == EMode.ModeSpherical && c.Text == "Cameras" ) )
							{
								submi.Checked = c.Visible;
								mi.MenuItems.Add( submi );
							}
						}
					}
				}
			}
		}
		#endregion Overrides

		#region Resources
		/// <summary>
		/// Stops both worker threads first, waiting up to one second each, so they stop touching
		/// the scene before the objects and the device are released. The device is cleaned up only
		/// if ForceInit succeeded, and default preferences are supplied when none were loaded.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( m_NavigateThread != null)
				{
				    m_NavigateThreadStop.Set();
					m_NavigateThread.Join(1000);
				}
				if ( m_KeyBoardThread != null)
				{
					m_KeyBoardThreadStop.Set();
					m_KeyBoardThread.Join(1000);
				}
				if (components != null) 
				{
					components.Dispose();
				}
				foreach (IDXObject dxo in m_DxObjects)
					dxo.OnDelete();
				m_DxObjects.Clear();
				if (m_DDeviceX != null && m_DDeviceXInited)
				{
					if (m_fullscreenPreferences == null)
						m_fullscreenPreferences = new DxPreferences();
					if (m_windowedPreferences == null)
						m_windowedPreferences = new DxPreferences();
					m_DDeviceX.Cleanup3DEnvironment(m_windowedPreferences, m_fullscreenPreferences);
					m_DDeviceXInited		= false;
				};
			}
			base.Dispose( disposing );
		}
		#endregion Resources
		#region ImageLists
		/// <summary>
		/// Loads an image list from this class's resources with 16x16 images; b24 selects 24-bit
		/// colour depth.
		/// </summary>
		public static ImageList GetImageList(string _name, Color _transp, bool b24)
		{
			System.Resources.ResourceManager resources	= new System.Resources.ResourceManager(typeof(DXControl));
			ImageList il								= new ImageList();
			il.ImageStream								= (System.Windows.Forms.ImageListStreamer)(resources.GetObject(_name));
			if(b24)
				il.ColorDepth							= ColorDepth.Depth24Bit;
			il.ImageSize								= new Size(16, 16);
			il.TransparentColor							= _transp;
			return il;
		}

		/// <summary>
		/// These static helpers let host code build its own strips with the same icons and
		/// transparent colours as the control's lists.
		/// </summary>
		public static ImageList ImageMetric()
		{
			return GetImageList("imageNav.ImageStream", Color.Silver, true);
		}
		public static ImageList ImageBrightContrast()
		{
			return GetImageList("imageBrightContrast.ImageStream", Color.Silver, true);
		}
		public static ImageList ImageCentral()
		{
			return GetImageList("imageCentral.ImageStream", Color.Silver, true);
		}
		public static ImageList ImageCubes()
		{
			return GetImageList("imageCubes.ImageStream", Color.Transparent, false);
		}
		public static ImageList ImageShow()
		{
			return GetImageList("imageShow.ImageStream", Color.Transparent, true);
		}
		public static ImageList ImageAxis()
		{
			return GetImageList("imageAxis.ImageStream", Color.Silver, true);
		}
		#endregion
		/// <summary>
		/// The image lists are added to components, so Dispose releases them through
		/// components.Dispose.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DXControl));
			this.imageCubes = new System.Windows.Forms.ImageList(this.components);
			this.imageNav = new System.Windows.Forms.ImageList(this.components);
			this.imageShow = new System.Windows.Forms.ImageList(this.components);
			this.imageBrightContrast = new System.Windows.Forms.ImageList(this.components);
			this.imageAxis = new System.Windows.Forms.ImageList(this.components);
			this.imageCentral = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageCubes
			// 
			this.imageCubes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageCubes.ImageStream")));
			this.imageCubes.TransparentColor = System.Drawing.Color.Transparent;
			this.imageCubes.Images.SetKeyName(0, "");
			this.imageCubes.Images.SetKeyName(1, "");
			this.imageCubes.Images.SetKeyName(2, "");
			this.imageCubes.Images.SetKeyName(3, "");
			this.imageCubes.Images.SetKeyName(4, "");
			this.imageCubes.Images.SetKeyName(5, "");
			this.imageCubes.Images.SetKeyName(6, "");
			this.imageCubes.Images.SetKeyName(7, "");
			this.imageCubes.Images.SetKeyName(8, "");
			this.imageCubes.Images.SetKeyName(9, "");
			// 
			// imageNav
			// 
			this.imageNav.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageNav.ImageStream")));
			this.imageNav.TransparentColor = System.Drawing.Color.Silver;
			this.imageNav.Images.SetKeyName(0, "");
			this.imageNav.Images.SetKeyName(1, "");
			this.imageNav.Images.SetKeyName(2, "");
			this.imageNav.Images.SetKeyName(3, "");
			this.imageNav.Images.SetKeyName(4, "");
			this.imageNav.Images.SetKeyName(5, "");
			this.imageNav.Images.SetKeyName(6, "");
			this.imageNav.Images.SetKeyName(7, "");
			this.imageNav.Images.SetKeyName(8, "");
			this.imageNav.Images.SetKeyName(9, "");
			this.imageNav.Images.SetKeyName(10, "");
			this.imageNav.Images.SetKeyName(11, "");
			this.imageNav.Images.SetKeyName(12, "zoomin.bmp");
			this.imageNav.Images.SetKeyName(13, "zoomout.bmp");
			this.imageNav.Images.SetKeyName(14, "zoomzero.bmp");
			// 
			// imageShow
			// 
			this.imageShow.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageShow.ImageStream")));
			this.imageShow.TransparentColor = System.Drawing.Color.Transparent;
			this.imageShow.Images.SetKeyName(0, "");
			this.imageShow.Images.SetKeyName(1, "");
			this.imageShow.Images.SetKeyName(2, "");
			this.imageShow.Images.SetKeyName(3, "");
			// 
			// imageBrightContrast
			// 
			this.imageBrightContrast.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBrightContrast.ImageStream")));
			this.imageBrightContrast.TransparentColor = System.Drawing.Color.Silver;
			this.imageBrightContrast.Images.SetKeyName(0, "");
			this.imageBrightContrast.Images.SetKeyName(1, "");
			this.imageBrightContrast.Images.SetKeyName(2, "");
			this.imageBrightContrast.Images.SetKeyName(3, "");
			// 
			// imageAxis
			// 
			this.imageAxis.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageAxis.ImageStream")));
			this.imageAxis.TransparentColor = System.Drawing.Color.Silver;
			this.imageAxis.Images.SetKeyName(0, "");
			this.imageAxis.Images.SetKeyName(1, "");
			this.imageAxis.Images.SetKeyName(2, "");
			this.imageAxis.Images.SetKeyName(3, "");
			this.imageAxis.Images.SetKeyName(4, "Walk.png");
			// 
			// imageCentral
			// 
			this.imageCentral.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageCentral.ImageStream")));
			this.imageCentral.TransparentColor = System.Drawing.Color.Silver;
			this.imageCentral.Images.SetKeyName(0, "");
			this.imageCentral.Images.SetKeyName(1, "");
			this.imageCentral.Images.SetKeyName(2, "");
			this.imageCentral.Images.SetKeyName(3, "pointer.ico");
			// 
			// DXControl
			// 
			this.Name = "DXControl";
			this.Size = new System.Drawing.Size(150, 112);
			this.ResumeLayout(false);

		}


		#region Message Handlers

		/// <summary>
		/// The base call, and with it the SizeChanged event, is skipped while the client area is
		/// empty or has a zero side; otherwise the new size is stored in the scene and a redraw is
		/// requested.
		/// </summary>
		protected override void OnSizeChanged( EventArgs e )
		{
			Scene.ProcessResize();
			//
			if( Size.Empty != this.ClientSize )
			{
				if (this.ClientSize.Height <= 0 || this.ClientSize.Width <= 0)
					return;  //Don't allow a height or width of less than one .
				Scene.height		= this.ClientSize.Height;
				Scene.width			= this.ClientSize.Width;
				Scene.SceneChanged	= true;
				base.OnSizeChanged( e );
			}
		}

		/// <summary>
		/// Before a render target exists only the base behaviour runs; after that it follows the
		/// same steps as OnSizeChanged.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (Scene.ourRenderTarget == null)
			{
				base.OnResize(e);
				return;
			}
			Scene.ProcessResize();
			//
			if( Size.Empty != this.ClientSize )
			{
				if (this.ClientSize.Height <= 0 || this.ClientSize.Width <= 0)
					return;  //Don't allow a height or width of less than one .
				Scene.height		= this.ClientSize.Height;
				Scene.width			= this.ClientSize.Width;
				Scene.SceneChanged	= true;
				base.OnResize( e );
			}
		}
		/// <summary>
		/// base.OnPaint is not called, so Paint subscribers are not raised; drawing happens in
		/// UpdateHandler when the request is picked up on idle.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
			{ SetSceneChanged(); }

		#endregion Message Handlers
		#region Methods

		/// <summary>
		/// Entry point for mouse input forwarded by the host: a right click shows m_menu at the
		/// pointer and the event goes to the scene, together with the target provider.
		/// </summary>
		public void MouseEvt( System.Windows.Forms.MouseEventArgs e )
		{
			if( m_DDeviceXInited )
			{
				if( e.Button == MouseButtons.Right && m_menu != null && Visible )
					m_menu.Show( this , new Point( e.X , e.Y ) );
				Scene.ProcessMouseMove(e, m_targetPrv);
			}
		}

		/// <summary>
		/// Same as the other overload but also passes a key-state provider; it calls m_DDeviceX
		/// directly rather than through the virtual Scene property.
		/// </summary>
		public void MouseEvt( System.Windows.Forms.MouseEventArgs e , IKeysProvider keys )
		{
			if( m_DDeviceXInited )
			{
				if( e.Button == MouseButtons.Right && m_menu != null && Visible )
					m_menu.Show( this , new Point( e.X , e.Y ) );
				m_DDeviceX.ProcessMouseMove(e, keys, m_targetPrv);
			}
		}

		/// <summary>
		/// The scene-changed flag is cleared before FullRender, so a change requested during the
		/// render causes another render on a later pass; lock(this) serialises rendering with other
		/// code that locks on the control.
		/// </summary>
		private bool UpdateHandler()
		{
			bool bRes = false;
			
			if (m_DDeviceXInited)
			{
				lock (this)
				{
					if (Scene.SceneChanged && Scene.IsReady && Scene.Renderer != null)
					{
						Scene.SceneChanged	= false;
						Scene.FullRender();
					}
				}
			};

			return bRes;
		}

		public bool ForceUpdate()
		{
			SetSceneChanged();
			return UpdateHandler();
		}

		/// <summary>
		/// Runs on every Application.Idle, from Mode and, by Invoke, from the auto-repeat thread (with
		/// null arguments, which are not used). It picks the cursor: the point cursor while the
		/// target provider is in point-and-rotate, otherwise the walk cursor in walk mode and the
		/// default cursor in examine mode.
		/// </summary>
		private void IdleHandlerFun( object source , EventArgs e )
		{
			if (m_targetPrv == null || m_cursorPoint == null || m_targetPrv.ThisTarget != ETarget.TargetPointNRotate)
			{
				// Only the three known cursors are replaced: the walk cursor in examine mode, the
				// default cursor in walk mode, or the point cursor in any mode. Any other cursor
				// set by a host stays.
				if (m_Mode == EMode.ModeExamine && Cursor == m_cursorWalk
						|| (m_Mode == EMode.ModeWalk && Cursor == Cursors.Default
						|| Cursor == m_cursorPoint))
					Cursor = (m_Mode == EMode.ModeExamine)?Cursors.Default:m_cursorWalk;
			}
			else
				if (Cursor != m_cursorPoint)
				Cursor = m_cursorPoint;

			// A render check runs on every idle pass while the timer is stopped, and the timer
			// restarts only when UpdateHandler reports true.
			if (!m_timer.Enabled)
				if (UpdateHandler())
					m_timer.Start();
		}
		
		/// <summary>
		/// Application.Idle is static, so the handler must be removed or it would keep calling this
		/// control after its window is gone.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.Idle -= m_hidl;
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Runs on a pool thread: it stops the timer, pumps messages, runs a render check and
		/// restarts the timer when UpdateHandler reports true.
		/// </summary>
		private void TimerEventProcessor( object myObject , System.Timers.ElapsedEventArgs myEventArgs )
		{
			if( m_timer.Enabled )
			{
				( (System.Timers.Timer)myObject).Stop();
				Application.DoEvents();
				if( UpdateHandler() )
					m_timer.Start();
			}
		}

		/// <summary>
		/// Does nothing once it has succeeded, and on failure it leaves the flag false so a later
		/// call retries. RenderTarget must be set before CreateGraphicsSample. The preferences
		/// loaded by SyncUp take effect only if SyncUp ran before this call. The keyboard thread
		/// starts here so that it only runs once a device exists.
		/// </summary>
		public bool ForceInit()
		{
			if (!m_DDeviceXInited)
			{
				Scene.RenderTarget					= this;

				if (Scene.CreateGraphicsSample(m_windowedPreferences, m_fullscreenPreferences) == true)
				{
					Scene.ClearDisplay();
					// Replaces the standard ContextMenu property with an empty menu; the menu
					// actually shown is m_menu, through MouseEvt.
					ContextMenu						= new ContextMenu();
					//
					Scene.ProcessResize();
					ThreadStart ts					= new ThreadStart(KeyProc);
					m_KeyBoardThread				= new Thread(ts);
					m_KeyBoardThread.Start();
					//
					UpdatePropertyPages();
					m_DDeviceXInited				= true;
				};
			}
			return m_DDeviceXInited;
		}

		/// <summary>
		/// Only pages that implement IDXControlPropertyPage are notified. This runs on the caller's
		/// thread; the auto-repeat thread uses cpp_state_change instead.
		/// </summary>
		public void UpdatePropertyPages()
		{
			if( m_dm != null )
			{
				foreach( object o in m_dm.ToolWindows )
				{
					IDXControlPropertyPage cpp = o as IDXControlPropertyPage;
					if( cpp != null ) cpp.OnStateChanged();
				}
			}
		}

		/// <summary>
		/// Polls the scene keyboard handler about every 4 ms on this worker thread until Dispose
		/// signals the stop event; keys are processed only while the control has focus.
		/// </summary>
		private void KeyProc()
		{
			do
			{
                if( m_bFocused ) m_DDeviceX.ProcessKeyboardEvt();
			}
			while( !m_KeyBoardThreadStop.WaitOne(4 , false ) );
		}
		#endregion Methods
		#region Properties
		/// <summary>
		/// Does nothing before ForceInit succeeds, so early paints and resizes do not reach the
		/// scene flag.
		/// </summary>
		public virtual void SetSceneChanged() 
		{ 
			if (m_DDeviceXInited)
				m_DDeviceX.SceneChanged = true;
		}
		
		/// <summary>
		/// Virtual, so a derived control can supply the scene; most members here go through this
		/// property, but some use m_DDeviceX directly.
		/// </summary>
		public virtual S3DirectX Scene
		{
			get { return m_DDeviceX; }
		}
		
		public EMode Mode
		{
			get
			{
				return m_Mode;
			}
			set
			{
				// Setting the same mode again does nothing. The first change away from Undef sets
				// the defaults: X on unless the mode is spherical, Y on, Z off, and the zoom
				// reset. For spherical mode that gives X off, Y on, Z off.
				if (m_Mode != value)
				{
					if (m_Mode == EMode.Undef)
					{
						m_DDeviceX.UseXAxis 	= !(value == EMode.ModeSpherical);
						m_DDeviceX.UseYAxis 	= true;
						m_DDeviceX.UseZAxis 	= false;
						m_DDeviceX.Camera.ResetZoom();
					}
					m_Mode = value;
					// Updates the cursor right away for the new mode instead of waiting for the
					// next idle pass.
					IdleHandlerFun(null, null);
					if (m_dm != null)
						m_dm.SetVisible("Cameras", !(m_Mode == EMode.ModeSpherical));

					UpdatePropertyPages();
					resetToolbars();
				}
			}
		}

		public ITargetProvider TargetProvider
		{
			get
			{
				return m_targetPrv;
			}
			// Each non-null assignment subscribes OnTargetChanged to the new provider's event.
			set
			{
				m_targetPrv = value;
				if (m_targetPrv != null)
					m_targetPrv.OnTargetChanged += new OnTargetChangedEvent(OnTargetChanged);
			}
		}

		private void OnTargetChanged(ETarget newtrg)
		{
			tsb_PointnRotate.Checked = newtrg == ETarget.TargetPointNRotate;
		}
		
		/// <summary>
		/// Returns the live list, so callers add and remove scene objects directly; Dispose calls
		/// OnDelete on whatever it holds at that time.
		/// </summary>
		public ArrayList DXObjects
		{
			get
			{
				return m_DxObjects;
			}
		}
		#endregion Properties

		#region Serialization
		#region ISyncParamsEx
		/// <summary>
		/// The Picture page reads its own values first. Each preference pair is replaced only when
		/// both keys exist and both values are non-negative; with only one key present, the old
		/// preferences stay. The three light values are required together and are applied to every
		/// light. Each keyboard value is optional on its own.
		/// </summary>
		public virtual void SyncUp( IVParams pars )
		{
			IParams prm						= pars.GetSection( "DxControl" );
			if (m_dm != null)
			{
				DXCBrightnessPage dbp		= m_dm.GetToolWindow("Picture") as DXCBrightnessPage;
				if (dbp != null)
					dbp.SyncUp(pars);
			}
			if( prm.Has( "VertexProcessingWin" ) && prm.Has( "BackBufferFormatWin" ) )
			{
				int vprval					= prm.GetInt( "VertexProcessingWin" , -1 );
				int bbfval					= prm.GetInt( "BackBufferFormatWin" , -1 );
				if( vprval >= 0 && bbfval >= 0 )
				{
					m_windowedPreferences   = new DxPreferences();
					m_windowedPreferences.BackBufferFormat = (Format) bbfval;
					m_windowedPreferences.VertexProcessing = (VertexProcessingType)vprval;
				}
			}
			if( prm.Has( "VertexProcessingFull" ) && prm.Has( "BackBufferFormatFull" ) )
			{
				int vprval					= prm.GetInt( "VertexProcessingFull" , -1 );
				int bbfval					= prm.GetInt( "BackBufferFormatFull" , -1 );
				if( vprval >= 0 && bbfval >= 0 )
				{
					m_fullscreenPreferences = new DxPreferences();
					m_fullscreenPreferences.BackBufferFormat = (Format) bbfval;
					m_fullscreenPreferences.VertexProcessing = (VertexProcessingType)vprval;
				}
			}
			if( prm.Has( "LightDiffuse" ) && prm.Has( "LightAmbient" ) && prm.Has( "LightSpecular" ) )
			{
				int diffval					= prm.GetInt( "LightDiffuse" , 230 );
				int ambival					= prm.GetInt( "LightAmbient" , 0 );
				int specval					= prm.GetInt( "LightSpecular" , 0 );
				foreach( Light l in Scene.Lights )
				{
					l.Diffuse				= diffval;
					l.Ambient				= ambival;
					l.Specular				= specval;
				}
			}
			if( prm.Has( "KeyboardShiftStep" ) ) Scene.KeyboardShiftStep = (float)prm.GetDouble( "KeyboardShiftStep" , 100000.0 );
			if( prm.Has( "KeyboardShiftRate" ) ) Scene.KeyboardShiftRate = prm.GetInt( "KeyboardShiftRate" , 4 );
			if( prm.Has( "KeyboardRotateStep" ) ) Scene.KeyboardRotateStep = (float)prm.GetDouble( "KeyboardRotateStep" , 1.0 );
			if( prm.Has( "KeyboardZoomStep" ) ) Scene.KeyboardZoomStep = (float)prm.GetDouble( "KeyboardZoomStep" , 1.5 );
			if( prm.Has( "KeyboardZoomRate" ) ) Scene.KeyboardZoomRate = prm.GetInt( "KeyboardZoomRate" , 1 );
			if( prm.Has( "NavigateToolbarRate" ) ) NavigateToolbarRate = prm.GetInt( "NavigateToolbarRate" , 20 );
		}
		
		/// <summary>
		/// Mirror of SyncUp. The preferences are written only when they have been loaded, the light
		/// values come from the first light only, and the keyboard and toolbar rates are always
		/// written.
		/// </summary>
		public virtual void SyncDown( IVParams pars )
		{
			IParams prm						= pars.GetSection( "DxControl" );
			if (m_dm != null)
			{
				DXCBrightnessPage dbp		= m_dm.GetToolWindow("Picture") as DXCBrightnessPage;
				if (dbp != null)
					dbp.SyncDown(pars);
			}
			if( m_windowedPreferences != null )
			{
				prm.Set( "VertexProcessingWin"   , (int) m_windowedPreferences.VertexProcessing );
				prm.Set( "BackBufferFormatWin"   , (int) m_windowedPreferences.BackBufferFormat );
			}
			if( m_fullscreenPreferences != null )
			{
				prm.Set( "VertexProcessingFull"   , (int) m_fullscreenPreferences.VertexProcessing );
				prm.Set( "BackBufferFormatFull"   , (int) m_fullscreenPreferences.BackBufferFormat );
			}

			if( Scene.Lights.Count > 0 )
			{
				 Light l                        = Scene.Lights[0] as Light;
				prm.Set( "LightDiffuse" , l.Diffuse);
				prm.Set( "LightAmbient" , l.Ambient );
				prm.Set( "LightSpecular" , l.Specular );
			}
			prm.Set( "KeyboardShiftStep" , (double) Scene.KeyboardShiftStep );
			prm.Set( "KeyboardShiftRate" , Scene.KeyboardShiftRate );
			prm.Set( "KeyboardRotateStep" , (double) Scene.KeyboardRotateStep );
			prm.Set( "KeyboardZoomStep" , (double) Scene.KeyboardZoomStep );
			prm.Set( "KeyboardZoomRate" , Scene.KeyboardZoomRate );
			prm.Set( "NavigateToolbarRate" , NavigateToolbarRate );
		}
		#endregion ISyncParamsEx
		#endregion/Serialization
		#region Auto repeat
		/// <summary>
		/// Finds the held button's index among all the items, separators included. toolbardelay is
		/// set before the index, so the thread waits out the delay before it repeats.
		/// </summary>
		private void toolBar_Navigate_MouseDown(object sender, MouseEventArgs e)
		{
			if (ts_metric != null)
			{
				ToolStripButton btn = sender as ToolStripButton;
				for (int i = 0; i < ts_metric.Items.Count; i++)
				{
					if ((Object)ts_metric.Items[i] == (Object)btn)
					{
						toolbardelay = 8;
						Interlocked.Exchange(ref m_NavigateSelectedItem, i);
						break;
					}
				}
			}
		}
		/// <summary>
		/// Clears both the delay and the held index; the thread sees -1 and stops repeating.
		/// </summary>
		private void toolBar_Navigate_MouseUp(object sender , MouseEventArgs e)
		{
			toolbardelay = 0;
			Interlocked.Exchange(ref m_NavigateSelectedItem, -1);
		}

		private void toolBar_BrightContrast_MouseDown(object sender, MouseEventArgs e)
		{
			if (ts_bright != null)
			{
				ToolStripButton btn = sender as ToolStripButton;
				for (int i = 0; i < ts_bright.Items.Count; i++)
				{
					if ((Object)ts_bright.Items[i] == (Object)btn)
					{
						toolbardelay = 8;
						Interlocked.Exchange(ref m_BrightContrastSelectedItem, i);
						break;
					}
				}
			}
		}

		private void toolBar_BrightContrast_MouseUp(object sender, MouseEventArgs e)
		{
			toolbardelay = 0;
			Interlocked.Exchange(ref m_BrightContrastSelectedItem, -1);
		}

		/// <summary>
		/// Each pass waits out any start delay, then clicks the held metric button, or the held
		/// brightness button if no metric button is held, and notifies the pages. Holding Z+ at the
		/// default rate gives the normal click, then after about 128 ms a repeat every 50 ms until
		/// mouse up.
		/// </summary>
		private void toolBar_ProcessAutoRepeat()
		{
			do
			{
				while (toolbardelay > 0)
				{
					m_NavigateThreadStop.WaitOne(16, false);
					toolbardelay--;
				}
				bool hasevent = false;
				int i = m_NavigateSelectedItem;
				if ( i >= 0)
				{
					do_click((ToolStripButton)ts_metric.Items[i]);
					hasevent = true;
				}
				else
				{
					i = m_BrightContrastSelectedItem;
					if ( i >= 0)
					{
						do_click((ToolStripButton)ts_bright.Items[i]);
						hasevent = true;
					}
				}
				//
				if (hasevent)
				{
					if (m_dm != null)
					{
						foreach (Control cc in m_dm.ToolWindows)
						{
							IDXControlPropertyPage cpp = cc as IDXControlPropertyPage;
							if (cpp != null)
								cpp_state_change(cpp);
						}
					}
					// Marshalled to the UI thread so the cursor and render check run right after
					// a repeated click instead of waiting for the next Application.Idle.
					this.Invoke(m_hidl, new object[] { null, null });
				}
			}
			while (!m_NavigateThreadStop.WaitOne(1000 / NavigateToolbarRate, false));
		}
		//thread safe things
		
		private delegate void ClickCallback(ToolStripButton tsb);
		/// <summary>
		/// Called from the auto-repeat thread; when the strip needs marshalling it re-enters itself
		/// through Invoke, which blocks the worker until the click has run on the UI thread.
		/// </summary>
		private void do_click(ToolStripButton tsb)
		{
			if (tsb.Owner.InvokeRequired)
			{
				ClickCallback cb = new ClickCallback(do_click);
				this.Invoke(cb, new object[] { tsb });
				return;
			}
			tsb.PerformClick();
		}

		private delegate void StateCallback(IDXControlPropertyPage cpp);

		/// <summary>
		/// Same marshalling pattern as do_click, keyed on the page's parent control.
		/// </summary>
		private void cpp_state_change(IDXControlPropertyPage cpp)
		{
			if (((Control)cpp).Parent.InvokeRequired)
			{
				StateCallback cb = new StateCallback(cpp_state_change);
				this.Invoke(cb, new object[] { cpp });
				return;
			}
			cpp.OnStateChanged();
		}
		#endregion
		#region Navigate

		/// <summary>
		/// Toggles the button and switches the target provider between point-and-rotate and none;
		/// the provider then raises OnTargetChanged.
		/// </summary>
		private void toolBar_OnPointNRotate(object sender , EventArgs e)
		{
			ToolStripButton bts		= (ToolStripButton)sender;
			bts.Checked				= !(bts.Checked);
			if (TargetProvider != null)
				TargetProvider.ThisTarget = (bts.Checked)?ETarget.TargetPointNRotate:ETarget.TargetNone;
		}

		/// <summary>
		/// Recentres on the bounding box, and redraws only when the centre marker is visible.
		/// </summary>
		private void toolBar_OnBBoxCentralClick(object sender, EventArgs e)
		{
			Scene.Camera.ParkCenter(false);
			if (Scene.Camera.ShowCenter)
				SetSceneChanged();
		}

		/// <summary>
		/// Handles only left clicks. Among the objects that report a pick point, it keeps the one
		/// nearest to b, the second vector from DirAndOrig. Hits at distances 5 and 3 keep the one
		/// at 3.
		/// </summary>
		private void PickCenter(object sender, MouseEventArgs ea)
		{
			if (ea.Button != MouseButtons.Left)
				return;
			S3DirectX scene = Scene;
			if (scene == null)
				return;
			DXControl _this = this;
			bool found = false;
			float dd = float.MaxValue;
			Vector3 a, b;
			_this.Scene.DirAndOrig(out a, out b, ea.X, ea.Y);
			Vector3 c, c_ = new Vector3();
			foreach (IDXObject obj in _this.DXObjects)
				if (obj.PickPoint(_this.Scene, ea.X, ea.Y, Matrix.Identity, out c))
				{
					Vector3 _d = c - b;
					float d = _d.Length();
					if (d < dd)
					{
						c_ = c;
						float t = obj.PickRad;
						dd = d;
					}
					found = true;
				}
			// On success it first leaves pick mode through toolBar_OnPointCenter, which unhooks
			// this handler and unchecks the button, then moves the camera centre. If nothing is
			// hit, pick mode stays on.
			if (found)
			{
				toolBar_OnPointCenter(tsb_PointCenter, null);
				scene.Camera.Center = c_;
				SetSceneChanged();
			}
			else
				MessageBox.Show(ParentForm, "Point Not Found");
		}

		/// <summary>
		/// Does nothing, not even toggling the button, without a scene or a target provider.
		/// Checking the button attaches PickCenter to MouseDown and unchecking it detaches the
		/// stored handler. It is public so a host can drive it from its own button, which is
		/// adopted when no central toolbar exists.
		/// </summary>
		public void toolBar_OnPointCenter(object sender, EventArgs e)
		{
			S3DirectX scene = Scene;
			if (scene == null)
				return;
			if (TargetProvider == null)
				return;
			ToolStripButton bts = (ToolStripButton)sender;
			if (tsb_PointCenter == null && bts != null)
				tsb_PointCenter = bts;
			bts.Checked = !(bts.Checked);
			if (bts.Checked)
			{
				m_evh = new MouseEventHandler(PickCenter);
				MouseDown += m_evh;
			}
			else
			{
				MouseDown -= m_evh;
			}
		}

		/// <summary>
		/// Recentres on the origin and always requests a redraw.
		/// </summary>
		private void toolBar_OnZeroCentralClick(object sender, EventArgs e)
		{
			Scene.Camera.ParkCenter(true);
			SetSceneChanged();
		}
		
		private void toolBar_OnCentralShow(object sender, EventArgs e)
		{
			ToolStripButton bts = (ToolStripButton)sender;
			// The marker flag and the button flip together, and the pages are refreshed so their
			// controls match.
			Scene.Camera.ShowCenter = bts.Checked = !(bts.Checked);
			UpdatePropertyPages();
			SetSceneChanged();
		}

		#endregion
		#region Key/Mouse overrides
		protected override void OnMove(EventArgs e)
		{
			Scene.ProcessMove();
			SetSceneChanged();
			base.OnMove (e);
		}

		/// <summary>
		/// Turns on keyboard processing in KeyProc and informs the scene; OnLostFocus turns it off.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			m_bFocused = true;
			Scene.ProcessGotFocus();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			m_bFocused = false;
			base.OnLostFocus(e);
		}
		#endregion	
		#region Access to tologs/settings 
		/// <summary>
		/// Returns the first ucMarkers3d among the tool windows, or null when the cameras pages
		/// were not created.
		/// </summary>
		public ucMarkers3d MarkersPage
		{
			get
			{
				foreach (object o in DockingManager.ToolWindows)
					if (o is ucMarkers3d)
						return o as ucMarkers3d;
				return null;
			}
		}

		public ToolsWindow DockingManager { get { return m_dm; } }
		#endregion Access to tologs/settings
		#region Props
		/// <summary>
		/// Setting null stops MouseEvt from showing a menu. The Popup rebuild is subscribed only on
		/// the menu created in the field initialiser, so a replacement menu is not rebuilt by this
		/// class.
		/// </summary>
		public ContextMenu Menu
		{
			get { return m_menu; }
			set { m_menu = value; }
		}
		#endregion
		#region DirectX_devX_helpers
		/// <summary>
		/// File path of the assembly that defines D3DX.
		/// </summary>
		public static string DxLocation
		{
			get
			{ 
				return typeof(Microsoft.DirectX.Direct3D.D3DX).Assembly.Location; 
			}
		}
		#endregion
		#region CaptureLoss Handler
		/// <summary>
		/// Called by the capture wrapper; it forwards to OnLostCapture only when a handler has been
		/// assigned.
		/// </summary>
		public void LostCapture()
		{
			if (OnLostCapture != null) OnLostCapture();
		}
		/// <summary>
		/// Public delegate field that hosts assign to receive capture-loss notifications.
		/// </summary>
		public CaptureLost OnLostCapture;
		#endregion
	}
}
