/*
 * Hosts a Direct3D scene in a WinForms control, builds optional toolbars and a context menu that
 * drive the scene's camera, fill mode, picture and axes, and persists its settings through
 * SyncUp/SyncDown under a "DxControl" section. Nothing renders until ForceInit, called from
 * OnLoad, creates the device and sets m_DDeviceXInited. Drawing is lazy: handlers only set
 * SceneChanged, and UpdateHandler, reached from Application.Idle, the timer, ForceUpdate or the
 * auto-repeat thread, renders once per change. Two worker threads run beside the UI thread: one
 * polls the keyboard while focused, and one repeats held toolbar buttons by marshalling clicks
 * back with Invoke. Dispose signals both threads, deletes the pooled objects and cleans up the
 * device, in that order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Resources;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using melvania.lib.RSParm;
using melvania.lib.Winc;
using Point = System.Drawing.Point;

namespace melvania.dx.DxControl
{
	public class DXControl : System.Windows.Forms.UserControl, IDXControl, ISyncParamsEx
	{
		#region Implementation

		/// <summary>
		/// Brightness change per click of Brightness + or -; unlike contrast, no lower bound is
		/// applied here.
		/// </summary>
		private const float m_BrightnessStep = 0.05f;
		/// <summary>
		/// Contrast change per click; Contrast - also uses it as the floor, so the toolbar never
		/// takes contrast below 0.1.
		/// </summary>
		private const float m_ContrastStep = 0.1f;
		public const int KeyboardRate = 250;
		
		/// <summary>
		/// Set by Dispose; KeyProc's WaitOne(4) then returns true and the polling loop ends.
		/// </summary>
		private ManualResetEvent			m_KeyBoardThreadStop = new ManualResetEvent(false);
		/// <summary>
		/// A System.Timers timer fires Elapsed on a thread-pool thread, not the UI thread; the
		/// constructor sets a 200 ms interval but does not start it.
		/// </summary>
		private System.Timers.Timer m_timer = new System.Timers.Timer();
		
		/// <summary>
		/// The items are rebuilt on every popup by OnMenuPopupEventHandler, and MouseEvt shows the
		/// menu on right-click.
		/// </summary>
		private System.Windows.Forms.ContextMenu m_menu = new ContextMenu();
		#endregion
		#region Data members

		/// <summary>
		/// The constructor subscribes the popup rebuild only to the menu created with the field, so
		/// a menu assigned here is not filled by this class.
		/// </summary>
		public System.Windows.Forms.ContextMenu Menu 
		{
			get { return m_menu; }
			set { m_menu = value; }
		}

		/// <summary>
		/// Undef disables all toolbars in resetToolbars; the first change away from Undef also
		/// resets axis flags and zoom in the Mode setter.
		/// </summary>
		private EMode m_Mode = EMode.Undef;
		/// <summary>
		/// The scene object behind Scene; camera, lights, fill mode, picture settings and rendering
		/// all go through it.
		/// </summary>
		private S3DirectX				m_DDeviceX = new S3DirectX();
		/// <summary>
		/// The object pool: camera parking measures it, PickCenter hit-tests it, and Dispose calls
		/// OnDelete on each entry before clearing it.
		/// </summary>
		private System.Collections.ArrayList m_DxObjects = new System.Collections.ArrayList();

		#endregion
		#region Operation
		/// <summary>
		/// The image lists are created in InitializeComponent under this container, so disposing it
		/// in Dispose frees them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageCubes;
		private System.Windows.Forms.ImageList imageNav;
		private System.Windows.Forms.ImageList imageShow;
		private System.Windows.Forms.ImageList imageBrightContrast;
		private System.Windows.Forms.ImageList imageAxis;
		private System.Windows.Forms.ImageList imageCentral;
		#region dx

		/// <summary>
		/// Returns the file path of the assembly that defines D3DX.
		/// </summary>
		public static string DxLocation
		{
			get { return typeof(Microsoft.DirectX.Direct3D.D3DX).Assembly.Location; }
		}
		#endregion

		#region Class Construction/Destruction

		#endregion

		#region OnKeypress
		#endregion 

		#region OnWindowEvent

		#endregion

		#region Windowed

		#endregion 

		///////////////////////////////////////////////////////////
		public DXControl() : this(null, null, true) {}
		
		///////////////////////////////////////////////////////////
		public DXControl(bool showcameras) : this(null, null, showcameras) {}

		///////////////////////////////////////////////////////////
		public DXControl(ITargetProvider provider) : this(null, provider, true) {}

		///////////////////////////////////////////////////////////
		public DXControl(ITargetProvider provider, bool showcameras) : this(null, provider, showcameras) {}
		
		///////////////////////////////////////////////////////////
		public DXControl(ToolsWindow dm, bool showcameras) : this(dm, null, showcameras) {}
		#endregion
		#region toolbars
		/// <summary>
		/// Builds a separate strip with three fill-mode buttons, Solid checked first. The buttons
		/// are stored in the same fields AddToHostToolbar uses, and SetActiveMode reads those
		/// fields, so only the most recently added set is kept in step.
		/// </summary>
		public void AddShowToolbar(ToolStripPanel bar, bool wa)
		{
			ts_show = new ToolStrip();
			ts_show.ImageList = imageShow;
			ts_show.Location = new Point(0, 0);
			ts_show.Name = "Show";
			ts_show.TabIndex = 0;
			ts_show.TabStop = false;
			bar.Controls.Add(ts_show);

			tsb_solid = new ToolStripButton();
			tsb_solid.ImageIndex = 0;
			tsb_solid.ToolTipText = "Solid";
			tsb_solid.Checked = true;
			tsb_solid.Click += new System.EventHandler(toolBar_SolidButtonClick);
			ts_show.Items.Add(tsb_solid);

			tsb_wireframe = new ToolStripButton();
			tsb_wireframe.ToolTipText = "Wireframe";
			tsb_wireframe.ImageIndex = 1;
			tsb_wireframe.Click += new System.EventHandler(toolBar_WireframeButtonClick);
			ts_show.Items.Add(tsb_wireframe);

			tsb_points = new ToolStripButton();
			tsb_points.ImageIndex = 2;
			tsb_points.Click += new System.EventHandler(toolBar_PointsButtonClick);
			tsb_points.ToolTipText = "Points";
			ts_show.Items.Add(tsb_points);

		}

		/// <summary>
		/// Adds fill-mode buttons to a host strip, one for each key found in the table. The value
		/// under a key must be a boxed int and is used as the image index in the host strip's own
		/// image list. Absent keys leave the matching field null, and the other enum members are
		/// ignored here.
		/// </summary>
		public void AddToHostToolbar(ToolStrip bar, Hashtable buttons)
		{
			if (buttons.Contains(EToolbarButton.ESolid))
			{
				tsb_solid = new ToolStripButton();
				tsb_solid.ImageIndex = (int)buttons[EToolbarButton.ESolid] ;
				tsb_solid.ToolTipText = "Solid";
				tsb_solid.Checked = true;
				tsb_solid.Click += new System.EventHandler(toolBar_SolidButtonClick);
				bar.Items.Add(tsb_solid);
			}
			
			if (buttons.Contains(EToolbarButton.EWireframe))
			{
				tsb_wireframe = new ToolStripButton();
				tsb_wireframe.ToolTipText = "Wireframe";
				tsb_wireframe.ImageIndex = (int)buttons[EToolbarButton.EWireframe];
				tsb_wireframe.Click += new System.EventHandler(toolBar_WireframeButtonClick);
				bar.Items.Add(tsb_wireframe);
			}
			
			if (buttons.Contains(EToolbarButton.EPoints))
			{
				tsb_points = new ToolStripButton();
				tsb_points.ImageIndex = (int)buttons[EToolbarButton.EPoints];
				tsb_points.Click += new System.EventHandler(toolBar_PointsButtonClick);
				tsb_points.ToolTipText = "Points";
				bar.Items.Add(tsb_points);
			}
			
		}

		/// <summary>
		/// Items[0] and Items[1] must stay the perspective and orthogonal buttons, because
		/// toolBar_OnProjectionClick addresses them by index.
		/// </summary>
		public void AddPositionsToolbar(ToolStripPanel bar)
		{
			ts_pos = new ToolStrip();
			ts_pos.Dock = DockStyle.Top;
			ts_pos.ImageList = imageCubes;
			ts_pos.Location = new Point(0, 0);
			ts_pos.Name = "Camera positions";
			ts_pos.TabIndex = 0;
			ts_pos.TabStop = false;
			bar.Controls.Add(ts_pos);

			tsb_persp = new ToolStripButton();
			tsb_persp.ImageIndex = 7;
			tsb_persp.ToolTipText = "Perspective projection";
			// Check states are copied from the scene's projection at build time; after that only
			// the projection handler keeps them in step.
			tsb_persp.Checked = (this.Scene.ProjectionType == ProjectionType.Perspective);
			tsb_persp.Click += new System.EventHandler(toolBar_OnProjectionClick);
			ts_pos.Items.Add(tsb_persp);

			tsb_ortho = new ToolStripButton();
			tsb_ortho.ImageIndex = 8;
			tsb_ortho.ToolTipText = "Orthogonal projection";
			tsb_ortho.Checked = (this.Scene.ProjectionType == ProjectionType.Orthogonal);
			tsb_ortho.Click += new System.EventHandler(toolBar_OnProjectionClick);
			ts_pos.Items.Add(tsb_ortho);

			// The six camera-park buttons follow the separator. Each one calls Camera.Park with a
			// fixed position.
			ts_pos.Items.Add(new ToolStripSeparator());

			ToolStripButton st;

			st = new ToolStripButton();
			st.ToolTipText = "Front";
			st.ImageIndex = 0;
			st.Click += new System.EventHandler(toolBar_OnFrontClick);
			ts_pos.Items.Add(st);

			st = new ToolStripButton();
			st.ToolTipText = "Back";
			st.ImageIndex = 1;
			st.Click += new System.EventHandler(toolBar_OnBackClick);
			ts_pos.Items.Add(st);

			st = new ToolStripButton();
			st.ToolTipText = "Left";
			st.ImageIndex = 2;
			st.Click += new System.EventHandler(toolBar_OnLeftClick);
			ts_pos.Items.Add(st);

			st = new ToolStripButton();
			st.ToolTipText = "Right";
			st.ImageIndex = 3;
			st.Click += new System.EventHandler(toolBar_OnRightClick);
			ts_pos.Items.Add(st);

			st = new ToolStripButton();
			st.ToolTipText = "Top";
			st.ImageIndex = 4;
			st.Click += new System.EventHandler(toolBar_OnTopClick);
			ts_pos.Items.Add(st);

			st = new ToolStripButton();
			st.ToolTipText = "Bottom";
			st.ImageIndex = 5;
			st.Click += new System.EventHandler(toolBar_OnBottomClick);
			ts_pos.Items.Add(st);

		}

		/// <summary>
		/// tsb_PointCenter switches click-to-pick on and off, and tsb_centre mirrors
		/// Camera.ShowCenter through updateCentralBar.
		/// </summary>
		public void AddCentralToolbar(ToolStripPanel bar)
		{
			ts_centre = new ToolStrip();
			ts_centre.Dock = DockStyle.Top;
			ts_centre.ImageList = imageCentral;
			ts_centre.Location = new Point(0, 0);
			ts_centre.Name = "Central point";
			ts_centre.TabIndex = 0;
			ts_centre.TabStop = false;
			bar.Controls.Add(ts_centre);

			ToolStripButton ToolStripButton1 = new ToolStripButton();
			ToolStripButton1.ImageIndex = 0;
			ToolStripButton1.ToolTipText = "In Bounding Box";
			ToolStripButton1.Click += new System.EventHandler(toolBar_OnBBoxCentralClick);
			ts_centre.Items.Add(ToolStripButton1);

			ToolStripButton ToolStripButton2 = new ToolStripButton();
			ToolStripButton2.ImageIndex = 1;
			ToolStripButton2.ToolTipText = "In Zero Point";
			ToolStripButton2.Click += new System.EventHandler(toolBar_OnZeroCentralClick);
			ts_centre.Items.Add(ToolStripButton2);

			tsb_PointCenter = new ToolStripButton();
			tsb_PointCenter.ImageIndex = 3;
			tsb_PointCenter.ToolTipText = "Pick center";
			tsb_PointCenter.Checked = false;
			tsb_PointCenter.Click += new System.EventHandler(toolBar_OnPointCenter);
			ts_centre.Items.Add(tsb_PointCenter);
			
			ts_centre.Items.Add(new ToolStripSeparator());

			tsb_centre = new ToolStripButton();
			tsb_centre.ImageIndex = 2;
			tsb_centre.ToolTipText = "Show/Hide center";
			tsb_centre.Checked = false;
			tsb_centre.Click += new System.EventHandler(toolBar_OnCentralShow);
			ts_centre.Items.Add(tsb_centre);

		}

		/// <summary>
		/// The auto-repeat thread finds a held button by its index in ts_metric.Items, so buttons
		/// must not be inserted or reordered once a press can be in progress. The shift and rotate
		/// buttons get press/release handlers; the three zoom buttons only respond to ordinary
		/// clicks.
		/// </summary>
		public void AddMetricToolbar(ToolStripPanel bar)
		{
			ts_metric = new ToolStrip();
			ts_metric.Dock = DockStyle.Top;
			ts_metric.Location = new Point(0, 0);
			ts_metric.Name = "Metric";
			ts_metric.ImageList = imageNav;
			ts_metric.TabIndex = 0;
			ts_metric.TabStop = false;
			bar.Controls.Add(ts_metric);

			tsb_zplus = new ToolStripButton();
			tsb_zplus.ImageIndex = 10;
			tsb_zplus.ToolTipText = "Shift Z+";
			tsb_zplus.Click += new System.EventHandler(toolBar_OnShiftZPlusClick);
			ts_metric.Items.Add(tsb_zplus);
			set_ctl_mouse(tsb_zplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			
			tsb_zminus = new ToolStripButton();
			tsb_zminus.ImageIndex = 11;
			tsb_zminus.ToolTipText = "Shift Z-";
			tsb_zminus.Click += new System.EventHandler(toolBar_OnShiftZMinusClick);
			ts_metric.Items.Add(tsb_zminus);
			set_ctl_mouse(tsb_zminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			// next
			ts_metric.Items.Add(new ToolStripSeparator());

			tsb_xminus = new ToolStripButton();
			tsb_xminus.ImageIndex = 8;
			tsb_xminus.ToolTipText = "Shift X-";
			tsb_xminus.Click += new System.EventHandler(toolBar_OnShiftXMinusClick);
			ts_metric.Items.Add(tsb_xminus);
			set_ctl_mouse(tsb_xminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			tsb_xplus = new ToolStripButton();
			tsb_xplus.ImageIndex = 9;
			tsb_xplus.Click += new System.EventHandler(toolBar_OnShiftXPlusClick);
			tsb_xplus.ToolTipText = "Shift X+";
			ts_metric.Items.Add(tsb_xplus);

			ts_metric.Items.Add(new ToolStripSeparator());
			set_ctl_mouse(tsb_xplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			tsb_yplus = new ToolStripButton();
			tsb_yplus.ImageIndex = 6;
			tsb_yplus.ToolTipText = "Shift Y+";
			tsb_yplus.Click += new System.EventHandler(toolBar_OnShiftYPlusClick);
			ts_metric.Items.Add(tsb_yplus);
			set_ctl_mouse(tsb_yplus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			
			tsb_yminus = new ToolStripButton();
			tsb_yminus.ImageIndex = 7;
			tsb_yminus.ToolTipText = "Shift Y-";
			tsb_yminus.Click += new System.EventHandler(toolBar_OnShiftYMinusClick);
			ts_metric.Items.Add(tsb_yminus);
			set_ctl_mouse(tsb_yminus, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			ts_metric.Items.Add(new ToolStripSeparator());

			ToolStripButton ToolStripButton3 = new ToolStripButton();
			ToolStripButton3.ImageIndex = 12;
			ToolStripButton3.ToolTipText = "Zoom in";
			ToolStripButton3.Click += new System.EventHandler(toolBar_OnZoomPlusClick);
			ts_metric.Items.Add(ToolStripButton3);

			ToolStripButton ToolStripButton4 = new ToolStripButton();
			ToolStripButton4.ImageIndex = 13;
			ToolStripButton4.ToolTipText = "Zoom out";
			ToolStripButton4.Click += new System.EventHandler(toolBar_OnZoomMinusClick);
			ts_metric.Items.Add(ToolStripButton4);

			ToolStripButton ToolStripButton5 = new ToolStripButton();
			ToolStripButton5.ImageIndex = 14;
			ToolStripButton5.ToolTipText = "Reset Zoom";
			ToolStripButton5.Click += new System.EventHandler(toolBar_OnZoomZeroClick);
			ts_metric.Items.Add(ToolStripButton5);
			ts_metric.Items.Add(new ToolStripSeparator( ));
			
			ToolStripButton ToolStripButton6 = new ToolStripButton();
			ToolStripButton6.ImageIndex = 1;
			ToolStripButton6.ToolTipText = "Clockwise (X)";
			ToolStripButton6.Click += new System.EventHandler(toolBar_OnRotateXCWClick);
			ts_metric.Items.Add(ToolStripButton6);
			set_ctl_mouse(ToolStripButton6, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			ToolStripButton ToolStripButton7 = new ToolStripButton();
			ToolStripButton7.ImageIndex = 0;
			ToolStripButton7.ToolTipText = "Counterclockwise (X)";
			ToolStripButton7.Click += new System.EventHandler(toolBar_OnRotateXCCWClick);
			ts_metric.Items.Add(ToolStripButton7);

			ts_metric.Items.Add(new ToolStripSeparator( ));
			set_ctl_mouse(ToolStripButton7, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			
			ToolStripButton ToolStripButton8 = new ToolStripButton();
			ToolStripButton8.ImageIndex = 2;
			ToolStripButton8.ToolTipText = "Clockwise (Y)";
			ToolStripButton8.Click += new System.EventHandler(toolBar_OnRotateYCWClick);
			ts_metric.Items.Add(ToolStripButton8);
			set_ctl_mouse(ToolStripButton8, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			ToolStripButton ToolStripButton9 = new ToolStripButton();
			ToolStripButton9.ImageIndex = 3;
			ToolStripButton9.ToolTipText = "Counterclockwise (Y)";
			ToolStripButton9.Click += new System.EventHandler(toolBar_OnRotateYCCWClick);
			ts_metric.Items.Add(ToolStripButton9);
			set_ctl_mouse(ToolStripButton9, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			ts_metric.Items.Add(new ToolStripSeparator( ));
			
			ToolStripButton ToolStripButton10 = new ToolStripButton();
			ToolStripButton10.ImageIndex = 5;
			ToolStripButton10.ToolTipText = "Clockwise (Z)";
			ToolStripButton10.Click += new System.EventHandler(toolBar_OnRotateZCWClick);
			ts_metric.Items.Add(ToolStripButton10);
			set_ctl_mouse(ToolStripButton10, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));

			ToolStripButton ToolStripButton11 = new ToolStripButton();
			ToolStripButton11.ImageIndex = 4;
			ToolStripButton11.ToolTipText = "Counterclockwise (Z)";
			ToolStripButton11.Click += new System.EventHandler(toolBar_OnRotateZCCWClick);
			set_ctl_mouse(ToolStripButton11, new MouseEventHandler(toolBar_Navigate_MouseDown), new MouseEventHandler(toolBar_Navigate_MouseUp));
			ts_metric.Items.Add(ToolStripButton11);

			ts_metric.Items.Add(new ToolStripSeparator( ));
			
			// Both the metric and the brightness toolbars call this; the null check inside keeps
			// it to one shared repeat thread.
			set_autorepeat();

		}

		/// <summary>
		/// A held button here repeats through m_BrightContrastSelectedItem, an index into
		/// ts_bright.Items.
		/// </summary>
		public void AddBrightContrastToolbar(ToolStripPanel bar)
		{
			ts_bright = new ToolStrip();
			ts_bright.Dock = DockStyle.Top;
			ts_bright.Location = new Point(0, 0);
			ts_bright.TabIndex = 0;
			ts_bright.Name = "Brightness";
			ts_bright.ImageList = imageBrightContrast;
			ts_bright.TabStop = false;
			bar.Controls.Add(ts_bright);

			ToolStripButton ToolStripButton12 = new ToolStripButton();
			ToolStripButton12.ImageIndex = 0;
			ToolStripButton12.ToolTipText = "Contrast -";
			ToolStripButton12.Click += new System.EventHandler(toolBar_OnContrastMinusClick);
			ts_bright.Items.Add(ToolStripButton12);
			set_ctl_mouse(ToolStripButton12, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));

			ToolStripButton ToolStripButton13 = new ToolStripButton();
			ToolStripButton13.ImageIndex = 1;
			ToolStripButton13.ToolTipText = "Contrast +";
			ToolStripButton13.Click += new System.EventHandler(toolBar_OnContrastPlusClick);
			ts_bright.Items.Add(ToolStripButton13);

			ts_bright.Items.Add(new ToolStripSeparator( ));
			set_ctl_mouse(ToolStripButton13, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));

			ToolStripButton ToolStripButton14 = new ToolStripButton();
			ToolStripButton14.ImageIndex = 2;
			ToolStripButton14.ToolTipText = "Brightness -";
			ToolStripButton14.Click += new System.EventHandler(toolBar_OnBrightMinusClick);
			ts_bright.Items.Add(ToolStripButton14);
			set_ctl_mouse(ToolStripButton14, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));

			ToolStripButton ToolStripButton15 = new ToolStripButton();
			ToolStripButton15.ImageIndex = 3;
			ToolStripButton15.ToolTipText = "Brightness +";
			ToolStripButton15.Click += new System.EventHandler(toolBar_OnBrightPlusClick);
			ts_bright.Items.Add(ToolStripButton15);
			set_ctl_mouse(ToolStripButton15, new MouseEventHandler(toolBar_BrightContrast_MouseDown), new MouseEventHandler(toolBar_BrightContrast_MouseUp));

			ts_bright.Items.Add(new ToolStripSeparator( ));
			
			set_autorepeat();

		}

		/// <summary>
		/// Items[0] must stay the walk button: the Walk and Examine menu handlers set its check
		/// state by that index.
		/// </summary>
		public void AddAxisToolbar(ToolStripPanel bar)
		{
			ts_axes = new ToolStrip();
			ts_axes.Dock = DockStyle.Top;
			ts_axes.Location = new Point(0, 0);
			ts_axes.Name = "Axis";
			ts_axes.ImageList = imageAxis;
			ts_axes.TabIndex = 0;
			ts_axes.TabStop = false;
			bar.Controls.Add(ts_axes);

			tsb_walk = new ToolStripButton();
			tsb_walk.Click += new System.EventHandler(toolBar_OnUseWalkClick);
			tsb_walk.ToolTipText = "Walkthrough/examine";
			tsb_walk.ImageIndex = 3;
			ts_axes.Items.Add(tsb_walk);

			tsb_usex = new ToolStripButton();
			// Initial check states copy the device's axis flags; resetToolbars refreshes them on
			// every mode change.
			tsb_usex.Checked = m_DDeviceX.UseXAxis;
			tsb_usex.Click += new System.EventHandler(toolBar_OnUseXClick);
			tsb_usex.ToolTipText = "Use X axis";
			tsb_usex.ImageIndex = 0;
			ts_axes.Items.Add(tsb_usex);

			tsb_usey = new ToolStripButton();
			tsb_usey.Checked = m_DDeviceX.UseYAxis;
			tsb_usey.Click += new System.EventHandler(toolBar_OnUseYClick);
			tsb_usey.ToolTipText = "Use Y axis";
			tsb_usey.ImageIndex = 1;
			ts_axes.Items.Add(tsb_usey);

			tsb_usez = new ToolStripButton();
			tsb_usez.Checked = m_DDeviceX.UseZAxis;
			tsb_usez.Click += new System.EventHandler(toolBar_OnUseZClick);
			tsb_usez.ToolTipText = "Use Z axis";
			tsb_usez.ImageIndex = 2;
			ts_axes.Items.Add(tsb_usez);

		}
		#endregion

		#region navigation auto repeat
		/// <summary>
		/// Signalled by Dispose to end toolBar_ProcessAutoRepeat; the repeat loop checks it after
		/// each pass.
		/// </summary>
		private System.Threading.ManualResetEvent m_NavigateThreadStop = new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// A new Thread is a foreground thread by default, so once started it keeps the process
		/// alive until Dispose signals m_NavigateThreadStop.
		/// </summary>
		private void set_autorepeat()
		{
			if (m_NavigateThread == null)
			{
				m_NavigateThread = new System.Threading.Thread(new ThreadStart(toolBar_ProcessAutoRepeat));
				m_NavigateThread.Start();
			}
		}

		/// <summary>
		/// Wraps each handler's Invoke in a new delegate and attaches it to the button's press and
		/// release events.
		/// </summary>
		private void set_ctl_mouse(ToolStripButton tsb, MouseEventHandler eh_down, MouseEventHandler eh_up)
		{
			tsb.MouseDown += new MouseEventHandler(eh_down.Invoke);
			tsb.MouseUp += new MouseEventHandler(eh_up.Invoke);
		}

		/// <summary>
		/// Sets Enabled on every item of the strip; a strip that was never added is null and is
		/// skipped.
		/// </summary>
		private void enable(ToolStrip ts, bool e)
		{
			if (ts != null)
				for (int i = 0, n = ts.Items.Count; i < n; i++)
					ts.Items[i].Enabled = e;
		}

		/// <summary>
		/// Copies the camera's ShowCenter flag to the show/hide button, if the central toolbar
		/// exists.
		/// </summary>
		public void updateCentralBar()
		{
			if (ts_centre != null)
				this.tsb_centre.Checked = this.m_DDeviceX.Camera.ShowCenter;
		}

		/// <summary>
		/// camind is true whenever a mode is set; metricind is also false in spherical mode. For
		/// ModeSpherical the show, position, metric, axes and picture strips are enabled, while the
		/// central strip, both projection buttons, all six shift buttons and the walk button are
		/// disabled. Whole strips are enabled first so the button-level lines that follow can
		/// override them.
		/// </summary>
		public void resetToolbars()
		{
			bool camind = (EMode.Undef != m_Mode),
				metricind = camind && (EMode.ModeSpherical != m_Mode);
			enable(ts_show, camind);
			enable(ts_pos, camind);
			enable(ts_metric, camind);
			enable(ts_axes, camind);
			enable(ts_bright, camind);
			enable(ts_centre, metricind);
			// tsb_persp, tsb_ortho and the shift buttons are created together with their strips,
			// so the strip null check covers them.
			if (ts_pos != null)
				tsb_persp.Enabled = tsb_ortho.Enabled = metricind;
			if (ts_metric != null)
				tsb_xplus.Enabled = tsb_xminus.Enabled =
					tsb_yplus.Enabled = tsb_yminus.Enabled =
					tsb_zplus.Enabled = tsb_zminus.Enabled = metricind;
			if (ts_axes != null)
			{
				tsb_walk.Checked = (EMode.ModeWalk == m_Mode);
				tsb_walk.Enabled = metricind;
				tsb_usex.Checked = m_DDeviceX.UseXAxis;
				tsb_usey.Checked = m_DDeviceX.UseYAxis;
				tsb_usez.Checked = m_DDeviceX.UseZAxis;
			}
			updateCentralBar();
		}
		#endregion
		#region toolbar handlers
		/// <summary>
		/// Finds the button for the fill mode that is current before the change, so callers must
		/// run it before they assign RenderFillMode. It unchecks that button and checks the clicked
		/// one; clicking the active mode's button leaves it checked.
		/// </summary>
		private void SetActiveMode(ToolStripButton btn)
		{
			ToolStripButton old = null;
			switch (m_DDeviceX.RenderFillMode)
			{
				case FillMode.SOLID:
					old = tsb_solid; break;
				case FillMode.POINT:
					old = tsb_points; break;
				case FillMode.WIREFRAME:
					old = tsb_wireframe; break;
			}
			if (old != btn)
			{
				if (old != null)
					old.Checked = false;
				btn.Checked = true;
			}
		}

		/// <summary>
		/// The order matters: SetActiveMode reads the old fill mode, and setting it first would
		/// leave the previous button checked.
		/// </summary>
		private void toolBar_SolidButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode = FillMode.SOLID;
		}

		private void toolBar_WireframeButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode = FillMode.WIREFRAME;
		}

		private void toolBar_PointsButtonClick(object sender, EventArgs e)
		{
			SetActiveMode(sender as ToolStripButton);
			m_DDeviceX.RenderFillMode = FillMode.POINT;
		}

		/// <summary>
		/// True in walk or spherical mode; passed to Camera.Park with each parking request.
		/// </summary>
		bool _center()
		{
			return EMode.ModeWalk == m_Mode || EMode.ModeSpherical == m_Mode;
		}

		/// <summary>
		/// The park buttons place the camera relative to the pooled objects and then request a
		/// redraw.
		/// </summary>
		private void toolBar_OnFrontClick(object sender, EventArgs e)
		{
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
		/// The sign convention is not uniform: Z+ passes +KeyboardShiftStep, but X+ and Y+ pass the
		/// negated step.
		/// </summary>
		private void toolBar_OnShiftZPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZMove, m_Mode,  this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}

		private void toolBar_OnShiftZMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZMove, m_Mode, -this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}

		private void toolBar_OnShiftXPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXMove, m_Mode, -this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}

		private void toolBar_OnShiftXMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXMove, m_Mode,  this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}
		
		private void toolBar_OnShiftYPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYMove, m_Mode, -this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}

		private void toolBar_OnShiftYMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYMove, m_Mode,  this.Scene.KeyboardShiftStep);
			SetSceneChanged();
		}

		/// <summary>
		/// Zoom in passes the reciprocal of the step and zoom out the step itself: with
		/// KeyboardZoomStep 1.5, zoom in sends about 0.667 and zoom out sends 1.5.
		/// </summary>
		private void toolBar_OnZoomPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZoom, m_Mode, (float)Math.Pow(this.Scene.KeyboardZoomStep, -1));
			SetSceneChanged();
		}

		private void toolBar_OnZoomMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZoom,  m_Mode, this.Scene.KeyboardZoomStep);
			SetSceneChanged();
		}
		/// <summary>
		/// Resets zoom on the camera directly instead of sending a metric action.
		/// </summary>
		private void toolBar_OnZoomZeroClick(object sender, EventArgs e)
		{
			this.m_DDeviceX.Camera.ResetZoom();
			SetSceneChanged();
		}

		/// <summary>
		/// For X and Y, clockwise passes +KeyboardRotateStep; the Z handlers below use the opposite
		/// sign.
		/// </summary>
		private void toolBar_OnRotateXCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXRotate, m_Mode,  this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		private void toolBar_OnRotateXCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionXRotate, m_Mode, -this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		private void toolBar_OnRotateYCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYRotate, m_Mode,  this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		private void toolBar_OnRotateYCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionYRotate, m_Mode, -this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		private void toolBar_OnRotateZCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZRotate, m_Mode, -this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		private void toolBar_OnRotateZCCWClick(object sender, EventArgs e)
		{
			m_DDeviceX.Camera.OnMetricAction(m_DDeviceX, EAction.ActionZRotate, m_Mode, this.Scene.KeyboardRotateStep);
			SetSceneChanged();
		}

		/// <summary>
		/// Clamped at one step: from 0.15 the result is max(0.1, 0.05) = 0.1. The picture handlers
		/// do not call SetSceneChanged themselves.
		/// </summary>
		private void toolBar_OnContrastMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Contrast = Math.Max(m_ContrastStep, m_DDeviceX.Contrast - m_ContrastStep);
		}

		private void toolBar_OnContrastPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Contrast += m_ContrastStep;
		}

		/// <summary>
		/// No bound is applied, so repeated clicks can drive brightness below zero.
		/// </summary>
		private void toolBar_OnBrightMinusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Brightness -= m_BrightnessStep;
		}

		private void toolBar_OnBrightPlusClick(object sender, EventArgs e)
		{
			m_DDeviceX.Brightness += m_BrightnessStep;
		}

		/// <summary>
		/// Ignored in spherical mode. Before flipping the clicked button, the other button gets the
		/// clicked one's old state, so the pair stays exclusive. For example, with perspective
		/// checked, clicking orthogonal unchecks perspective and checks orthogonal; clicking the
		/// already checked perspective also switches to orthogonal. The projection is then read
		/// from Items[0].
		/// </summary>
		private void toolBar_OnProjectionClick(object sender, EventArgs e)
		{
			if (EMode.ModeSpherical != m_Mode)
			{
				ToolStripButton tsb = sender as ToolStripButton;
				if (sender == ts_pos.Items[0])
					(ts_pos.Items[1] as ToolStripButton).Checked = tsb.Checked;
				else
					(ts_pos.Items[0] as ToolStripButton).Checked = tsb.Checked;
				tsb.Checked = !tsb.Checked;
				this.Scene.ProjectionType = ((ts_pos.Items[0] as ToolStripButton).Checked) ? ProjectionType.Perspective : ProjectionType.Orthogonal;
				UpdatePropertyPages();
			}
		}

		/// <summary>
		/// The axis buttons flip their own check state and copy it to the matching device flag.
		/// </summary>
		private void toolBar_OnUseXClick(object sender, EventArgs e)
		{
			ToolStripButton tsb = sender as ToolStripButton;
			tsb.Checked = !tsb.Checked;
			this.m_DDeviceX.UseXAxis = tsb.Checked;
		}

		private void toolBar_OnUseYClick(object sender, EventArgs e)
		{
			ToolStripButton tsb = sender as ToolStripButton;
			tsb.Checked = !tsb.Checked;
			this.m_DDeviceX.UseYAxis = tsb.Checked;
		}
		
		private void toolBar_OnUseZClick(object sender, EventArgs e)
		{
			ToolStripButton tsb = sender as ToolStripButton;
			tsb.Checked = !tsb.Checked;
			this.m_DDeviceX.UseZAxis = tsb.Checked;
		}
		
		/// <summary>
		/// The button always flips, but the mode changes only between Walk and Examine. The Mode
		/// setter then runs resetToolbars, which sets tsb_walk.Checked back to match the actual
		/// mode.
		/// </summary>
		private void toolBar_OnUseWalkClick(object sender, EventArgs e)
		{
			ToolStripButton tsb = sender as ToolStripButton;
			tsb.Checked = !tsb.Checked;
			if (EMode.ModeWalk == this.Mode || EMode.ModeExamine == this.Mode)
				this.Mode = (tsb.Checked) ? EMode.ModeWalk : EMode.ModeExamine;
		}
		#endregion
		#region OnLoadProcess

		/// <summary>
		/// ForceInit needs a window handle because the control itself becomes the render target.
		/// The handle is then also given to WCaptureLoss, whose capture-loss event is forwarded
		/// through LostCapture.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.ForceInit();
			
			m_win = new WCaptureLoss();
			m_win.AssignHandle(this.Handle);
			m_win.OnCaptureLoss += new CaptureLossHandler(LostCapture);

		}
		#endregion
		#region MenuHandlers

		/// <summary>
		/// The menu handlers set Mode and then sync the walk button at Items[0] of the axes strip,
		/// if that strip exists.
		/// </summary>
		protected void OnWalkClickEventHandler(object sender, EventArgs e)
		{
			this.Mode = EMode.ModeWalk;
			if (ts_axes != null)
				(ts_axes.Items[0] as ToolStripButton).Checked = true;
		}
		
		protected void OnExClickEventHandler(object sender, EventArgs e)
		{
			this.Mode = EMode.ModeExamine;
			if (ts_axes != null)
				(ts_axes.Items[0] as ToolStripButton).Checked = false;
		}
		
		
		protected void OnHelpClickEventHandler(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Device reselection is handled entirely by the scene.
		/// </summary>
		protected void OnDXSettingsHandler(object sender, EventArgs e)
		{
			this.Scene.ProcessSelectNewDevice();
		}

		/// <summary>
		/// Counts the visible tool windows before the toggle, then adjusts the count for the
		/// toggled page and hides the whole ToolsWindow when none remain. For example, with one
		/// page visible, unchecking it gives 0 and hides the container. The menu text is used as
		/// the page name in SetVisible.
		/// </summary>
		protected void OnPageClickEventHandler(object sender, EventArgs e)
		{
			if (m_dm != null)
			{
				int visiblencount = 0;
				MenuItem mnu = (MenuItem) sender;
				foreach (Control win in m_dm.ToolWindows)
				{
					if (win.Visible)
						++visiblencount;
				}
				bool
					bvis = mnu.Checked = !mnu.Checked;
				if (bvis)
					++visiblencount;
				else
					--visiblencount;
				m_dm.SetVisible(mnu.Text, bvis);
				m_dm.Visible = visiblencount > 0;
			}
		}

		/// <summary>
		/// Reads ParentForm without a null check, so a popup before the control sits on a form
		/// throws. Walk and Examine entries appear only in those two modes, each checked when
		/// active. The Pages submenu is built only outside MDI layouts.
		/// </summary>
		protected void OnMenuPopupEventHandler(object sender, System.EventArgs e)
		{
			bool MDI = false;
			if (this.ParentForm.IsMdiContainer)
				MDI = true;
			else
				if (this.ParentForm.IsMdiChild)
					MDI = true;
			if (m_menu != null)
			{
				m_menu.MenuItems.Clear();
				MenuItem item;

				if (EMode.ModeWalk == m_Mode || EMode.ModeExamine == m_Mode)
				{
					item = new MenuItem("Walkthrough", new System.EventHandler(OnWalkClickEventHandler));
					if (EMode.ModeWalk == m_Mode)
						item.Checked = true;
					m_menu.MenuItems.Add(item);
					item = new MenuItem("Examine", new System.EventHandler(OnExClickEventHandler));
					if (EMode.ModeExamine == m_Mode)
						item.Checked = true;
					m_menu.MenuItems.Add(item);
				}
				item = new MenuItem("DX Settings", new System.EventHandler(OnDXSettingsHandler));
				m_menu.MenuItems.Add(item);
				if (!MDI)
				{
					m_menu.MenuItems.Add (item);

					if (m_dm != null)
					{
						item = new MenuItem("-");
						m_menu.MenuItems.Add(item);

						item = new MenuItem("Pages");
						m_menu.MenuItems.Add(item);

						foreach (Control win in m_dm.ToolWindows)
						{
							MenuItem ts2 = new MenuItem(win.Text, new System.EventHandler(OnPageClickEventHandler));
							// In spherical mode the Cameras page is left out of the menu, matching
							// the Mode setter, which hides it.
							if (EMode.ModeSpherical != this.Mode || win.Text != "Cameras")
							{
								ts2.Checked = win.Visible;
								item.MenuItems.Add(ts2);
							}
						}
					}
				}
			}
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Both worker threads are signalled and joined, up to one second each, before components,
		/// objects and the device are torn down, so they stop touching toolbars and the scene
		/// first. Cleanup3DEnvironment takes both preference sets, so empty ones are created when
		/// SyncUp never loaded any.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_NavigateThread != null)
				{
					this.m_NavigateThreadStop.Set();
					m_NavigateThread.Join(1000);
				}
				if (this.m_KeyBoardThread != null)
				{
					this.m_KeyBoardThreadStop.Set();
					this.m_KeyBoardThread.Join(1000);
				}
				if (components != null)
				{
					components.Dispose();
				}
				foreach (IDXObject obj in m_DxObjects)
					obj.OnDelete();
				m_DxObjects.Clear();
				if ((m_DDeviceX != null) && (m_DDeviceXInited))
				{
					if (m_fullscreenPreferences == null)
						m_fullscreenPreferences = new DxPreferences();
					if (m_windowedPreferences == null)
						m_windowedPreferences = new DxPreferences();
					m_DDeviceX.Cleanup3DEnvironment(m_windowedPreferences, m_fullscreenPreferences);
					m_DDeviceXInited = false;
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Loads a named ImageListStreamer from this control's resources into a new 16x16 list; b24
		/// selects 24-bit colour, otherwise the default depth is kept. The list is not added to any
		/// container, so the caller owns it.
		/// </summary>
		public static ImageList GetImageList(string _name, Color _transp, bool b24)
		{
			ResourceManager resources = new ResourceManager(typeof (DXControl));
			ImageList _ret = new ImageList();
			_ret.ImageStream = (ImageListStreamer) resources.GetObject(_name);
			if (b24)
				_ret.ColorDepth = ColorDepth.Depth24Bit;
			_ret.ImageSize = new Size(16, 16);
			_ret.TransparentColor = _transp;
			return _ret;
		}

		/// <summary>
		/// These helpers read the same resource streams as the designer lists, so their image
		/// indexes match those the toolbars use.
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

		/// <summary>
		/// Designer-built image lists; the names passed to GetObject are the resource keys the
		/// static helpers above reuse.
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
		#endregion

		#region OverridesProcessing
		/// <summary>
		/// ProcessResize runs on every change, but scene size, redraw and the base event follow
		/// only for a non-empty client area; a 0-height area, as when minimized, stops before
		/// base.OnSizeChanged.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			this.Scene.ProcessResize();
			if (Size.Empty != this.ClientSize && this.ClientSize.Height != 0 && this.ClientSize.Width != 0)
			{
				this.Scene.height = this.ClientSize.Height;
				this.Scene.width  = this.ClientSize.Width;
				this.Scene.SceneChanged = true;
				base.OnSizeChanged (e);
			}
		}

		/// <summary>
		/// Until ForceInit assigns the render target this behaves like a plain control; after that
		/// it follows the same rule as OnSizeChanged.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (this.Scene.ourRenderTarget == null)
			{
				base.OnResize(e);
				return;
			}

			this.Scene.ProcessResize();
			if (Size.Empty != this.ClientSize && this.ClientSize.Height != 0 && this.ClientSize.Width != 0)
			{
				this.Scene.height = this.ClientSize.Height;
				this.Scene.width  = this.ClientSize.Width;
				this.Scene.SceneChanged = true;
				base.OnResize(e);
			}
		}

		/// <summary>
		/// Skips base.OnPaint, so Paint subscribers are not called; drawing happens later in
		/// UpdateHandler once the scene is marked changed.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			SetSceneChanged();
		}

		#endregion
		#region MouseEvents
		/// <summary>
		/// Hosts forward mouse input here; nothing happens before ForceInit succeeds. A right
		/// button shows m_menu at the cursor, and the event still goes on to the scene with the
		/// target provider. The overload below routes through the device with a keys provider
		/// instead.
		/// </summary>
		public void MouseEvt(MouseEventArgs e)
		{
			if (this.m_DDeviceXInited)
			{
				if (e.Button == MouseButtons.Right && m_menu != null && this.Visible)
					m_menu.Show(this, new Point(e.X, e.Y));
				this.Scene.ProcessMouseMove(e, m_targetPrv);
			}
		}
		public void MouseEvt(MouseEventArgs e, IKeysProvider keys)
		{
			if (this.m_DDeviceXInited)
			{
				if (e.Button == MouseButtons.Right && m_menu != null && this.Visible)
					m_menu.Show(this, new Point(e.X, e.Y));
				this.m_DDeviceX.ProcessMouseMove(e, keys, m_targetPrv);
			}
		}
		#endregion
		#region handling messages
		/// <summary>
		/// May be entered from the UI thread, the timer's pool thread and the auto-repeat thread,
		/// so lock(this) makes renders run one at a time. The flag is cleared before FullRender, so
		/// a change raised during rendering causes one more render later.
		/// </summary>
		private bool UpdateHandler()
		{
			bool bRepeat = false;
			if (this.m_DDeviceXInited) 
				lock (this)
				{
					if (this.Scene.SceneChanged && this.Scene.IsReady &&
						this.Scene.Renderer != null)
					{
						this.Scene.SceneChanged = false;
						this.Scene.FullRender();
					}
				}
			return bRepeat;
		}

		/// <summary>
		/// Marks the scene changed and renders at once, if the device is initialized and the scene
		/// is ready.
		/// </summary>
		public bool ForceUpdate()
		{
			SetSceneChanged();
			return UpdateHandler();
		}
			
		
		/// <summary>
		/// Outside point-and-rotate targeting, the cursor follows the mode: Default in Examine, the
		/// walk cursor otherwise. It is replaced only when it is currently one of those managed
		/// cursors, so a cursor set by the host is left alone. It then renders any pending change.
		/// Mode and the auto-repeat thread also call it, with null arguments.
		/// </summary>
		private void IdleHandlerFun(System.Object source, System.EventArgs e)
		{
			if(this.m_targetPrv == null || m_cursorPoint == null || m_targetPrv.ThisTarget != ETarget.TargetPointNRotate)
			{
				if ((EMode.ModeExamine == m_Mode && this.Cursor == m_cursorWalk) ||
					(EMode.ModeWalk == m_Mode && this.Cursor == Cursors.Default) || this.Cursor == m_cursorPoint)
					this.Cursor = (m_Mode == EMode.ModeExamine) ? Cursors.Default : m_cursorWalk;
			}
			else
				if (this.Cursor != m_cursorPoint)
					this.Cursor = m_cursorPoint;
			if ((!m_timer.Enabled) && UpdateHandler())
				m_timer.Start();
		}

		/// <summary>
		/// Application.Idle is a static event, so the idle handler is removed here to stop it
		/// firing for a destroyed control.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			System.Windows.Forms.Application.Idle -= m_hidl;
			base.OnHandleDestroyed (e);
		}

		/// <summary>
		/// Runs on a thread-pool thread: it stops the timer, pumps pending messages with DoEvents,
		/// then renders.
		/// </summary>
		private void TimerEventProcessor(Object myObject, System.Timers.ElapsedEventArgs myEventArgs)
		{
			if (m_timer.Enabled)
			{
				((System.Timers.Timer) myObject).Stop();
				System.Windows.Forms.Application.DoEvents();
				if (UpdateHandler())
					m_timer.Start();
			}
		}


		#endregion
		#region ForceInit

		/// <summary>
		/// Does nothing once initialized; a failed CreateGraphicsSample leaves the flag false, so a
		/// later call retries. The scene gets the control as its render target and the stored
		/// preferences. The control's own ContextMenu is set to an empty menu, while the working
		/// menu is m_menu, shown from MouseEvt. The flag is set last, so SetSceneChanged and
		/// MouseEvt stay inert until everything, including the keyboard thread, is ready.
		/// </summary>
		public bool ForceInit()
		{
			if (!m_DDeviceXInited)
			{
				this.Scene.RenderTarget = this;
				if (this.Scene.CreateGraphicsSample(m_windowedPreferences, m_fullscreenPreferences))
				{
					this.Scene.ClearDisplay();
					this.ContextMenu = new ContextMenu();

					this.Scene.ProcessResize(); 

					ThreadStart kbStart = new ThreadStart(KeyProc);
					m_KeyBoardThread  = new Thread(kbStart);
					m_KeyBoardThread.Start();
					UpdatePropertyPages();
					m_DDeviceXInited = true;
				}
			}
			return m_DDeviceXInited;
		}


		#endregion

		/// <summary>
		/// Must run on the UI thread; the auto-repeat thread goes through cpp_state_change instead.
		/// </summary>
		public void UpdatePropertyPages()
		{
			if (m_dm != null)
				foreach (object win in m_dm.ToolWindows)
					if (win is IDXControlPropertyPage)
						(win as IDXControlPropertyPage).OnStateChanged();
		}

		// handle keyboard in thread
		private bool m_bFocused = false;

		/// <summary>
		/// Polls the device keyboard about every 4 ms while the control has focus. m_bFocused is
		/// written by the focus overrides on the UI thread and read here without a lock.
		/// </summary>
		private void KeyProc()
		{
			do
			{
				if (m_bFocused)
					this.m_DDeviceX.ProcessKeyboardEvt();
			}
			while (!this.m_KeyBoardThreadStop.WaitOne(4, false));
		}
		
		/// <summary>
		/// Only raises the flag; before ForceInit it does nothing, so early paints and moves are
		/// dropped.
		/// </summary>
		public virtual void SetSceneChanged()
		{
			if (this.m_DDeviceXInited)
				this.m_DDeviceX.SceneChanged = true;
		}

		#region Properties

		public virtual S3DirectX Scene { get { return m_DDeviceX; } }

		/// <summary>Set value to EMode.Undef not changed parameters! this
		/// must be State (Control,Window), becauseother 3d elements uses this</summary>
		public EMode Mode
		{ 
			get { return m_Mode; } 
			set 
			{ 
				// Setting the current value again does nothing.
				if (m_Mode != value) 
				{
					// Only the first change away from Undef resets the axes: X is on unless the
					// new mode is spherical, Y is on, Z is off, and zoom is reset.
					if (m_Mode == EMode.Undef)
					{
						m_DDeviceX.UseXAxis = (value != EMode.ModeSpherical);
						m_DDeviceX.UseYAxis = true;
						m_DDeviceX.UseZAxis = false;
						m_DDeviceX.Camera.ResetZoom();
					}
					m_Mode = value;
					// Refreshes the cursor for the new mode; this also renders any pending change.
					this.IdleHandlerFun(null, null);
					if (m_dm != null) 
						m_dm.SetVisible("Cameras", EMode.ModeSpherical != m_Mode);
					UpdatePropertyPages();
					this.resetToolbars();
				}
			} 
		}
		// Central object target provider

		// ETarget.TargetPointNRotate support
		private void toolBar_OnPointNRotate(object sender, EventArgs e)
		{
			// Toggles between point-and-rotate and plain point targeting on the provider, if one
			// is set.
			ToolStripButton tsb = (ToolStripButton) sender;
			tsb.Checked = !tsb.Checked;
			if (TargetProvider != null)
				TargetProvider.ThisTarget = tsb.Checked?ETarget.TargetPointNRotate:ETarget.TargetPoint;
		}


		private ITargetProvider m_targetPrv = null;

		/// <summary>
		/// Assigning a provider does not unsubscribe the previous one, and assigning the same
		/// provider twice subscribes OnTargetChanged twice.
		/// </summary>
		public ITargetProvider TargetProvider
		{
			get { return m_targetPrv; }
			set 
			{
				m_targetPrv = value; 
				if (m_targetPrv != null)
					m_targetPrv.OnTargetChanged += new OnTargetChangedEvent(OnTargetChanged);
			}
		}

		/// <summary>
		/// Keeps the point-and-rotate button's check state in step with target changes made by the
		/// provider.
		/// </summary>
		private void OnTargetChanged(ETarget newtrg)
		{
			this.tsb_PointnRotate.Checked = (newtrg == ETarget.TargetPointNRotate);
		}

	
	// Object pool
		public System.Collections.ArrayList DXObjects
		{
			// The live pool list is returned, so callers add and remove objects directly.
			get { return m_DxObjects; }
		}


		#endregion

		#region ISyncParams impl
		/// <summary>
		/// Loads settings from the "DxControl" section and passes the whole parameter set to the
		/// Picture page as well. Each device preference set is replaced only when both of its keys
		/// exist and both values are non-negative; otherwise the earlier value stays. One
		/// diffuse/ambient/specular triple is applied to every light. Each keyboard setting is read
		/// only when its key is present.
		/// </summary>
		public virtual void SyncUp(IVParams pars)
		{
			IParams iwc = pars.GetSection("DxControl");
			if (m_dm != null)
			{
				DXCBrightnessPage dxcbp = m_dm.GetToolWindow("Picture") as DXCBrightnessPage;
				if (dxcbp != null) 
					dxcbp.SyncUp(pars);
			}

			// For example, VertexProcessingWin 1 with BackBufferFormatWin -1 is ignored, and the
			// windowed preferences stay as they were.
			if (iwc.Has("VertexProcessingWin") && iwc.Has("BackBufferFormatWin"))
			{
				int vp = iwc.GetInt("VertexProcessingWin", -1), bfmt = iwc.GetInt("BackBufferFormatWin", -1);
				if (vp >= 0 && bfmt >= 0)
				{
					m_windowedPreferences = new DxPreferences();
					m_windowedPreferences.BackBufferFormat = (Format) bfmt;
					m_windowedPreferences.VertexProcessing = (VertexProcessingType) vp;
				}
			}
			if (iwc.Has("VertexProcessingFull") && iwc.Has("BackBufferFormatFull"))
			{
				int vp = iwc.GetInt("VertexProcessingFull", -1), bfmt = iwc.GetInt("BackBufferFormatFull", -1);
				if (vp >= 0 && bfmt >= 0)
				{
					m_fullscreenPreferences = new DxPreferences();
					m_fullscreenPreferences.BackBufferFormat = (Format) bfmt;
					m_fullscreenPreferences.VertexProcessing = (VertexProcessingType) vp;
				}
			}
			if (iwc.Has("LightDiffuse") && iwc.Has("LightAmbient") && iwc.Has("LightSpecular"))
			{
				int d = iwc.GetInt("LightDiffuse", 230), a = iwc.GetInt("LightAmbient", 0), s = iwc.GetInt("LightSpecular", 0);
				foreach (Light l in this.Scene.Lights)
				{
					l.Diffuse = d;
					l.Ambient = a;
					l.Specular = s;
				}
			}
			
			if (iwc.Has("KeyboardShiftStep"))
				this.Scene.KeyboardShiftStep = (float)iwc.GetDouble("KeyboardShiftStep", 100000);
			if (iwc.Has("KeyboardShiftRate"))
				this.Scene.KeyboardShiftRate = iwc.GetInt("KeyboardShiftRate", 4);

			if (iwc.Has("KeyboardRotateStep"))
				this.Scene.KeyboardRotateStep = (float)iwc.GetDouble("KeyboardRotateStep", 1);
			
			if (iwc.Has("KeyboardZoomStep"))
				this.Scene.KeyboardZoomStep = (float)iwc.GetDouble("KeyboardZoomStep", 1.5);
			if (iwc.Has("KeyboardZoomRate"))
				this.Scene.KeyboardZoomRate = iwc.GetInt("KeyboardZoomRate", 1);
			
			// Must be positive: the repeat loop waits 1000 / NavigateToolbarRate ms, so 20 gives
			// 50 ms and 0 would throw on the repeat thread.
			if (iwc.Has("NavigateToolbarRate"))
				this.NavigateToolbarRate = iwc.GetInt("NavigateToolbarRate", 20);
		}
		
		/// <summary>
		/// Writes the same keys SyncUp reads. Preferences are written only when they exist, and the
		/// light values come from the first light alone. That light must be a Light, or the cast
		/// yields null and reading it throws.
		/// </summary>
		public virtual void SyncDown(IVParams pars)
		{
			IParams iwc = pars.GetSection("DxControl");
			if (m_dm != null)
			{
				DXCBrightnessPage dxcbp = m_dm.GetToolWindow("Picture") as DXCBrightnessPage;
				if (dxcbp != null) 
					dxcbp.SyncDown(pars);
			}

			if (this.m_windowedPreferences != null)
			{
				iwc.Set("VertexProcessingWin", (int)this.m_windowedPreferences.VertexProcessing);
				iwc.Set("BackBufferFormatWin", (int)this.m_windowedPreferences.BackBufferFormat);
			}
			if (this.m_fullscreenPreferences != null)
			{
				iwc.Set("VertexProcessingFull", (int)this.m_fullscreenPreferences.VertexProcessing);
				iwc.Set("BackBufferFormatFull", (int)this.m_fullscreenPreferences.BackBufferFormat);
			}

			if (this.Scene.Lights.Count > 0)
			{
				melvania.dx.DxControl.Light l = this.Scene.Lights[0] as melvania.dx.DxControl.Light;
				iwc.Set("LightDiffuse", l.Diffuse);
				iwc.Set("LightAmbient", l.Ambient);
				iwc.Set("LightSpecular", l.Specular);
			}
			
			iwc.Set("KeyboardShiftStep", (double)this.Scene.KeyboardShiftStep);
			iwc.Set("KeyboardShiftRate", this.Scene.KeyboardShiftRate);

			iwc.Set("KeyboardRotateStep", (double)this.Scene.KeyboardRotateStep);
			
			iwc.Set("KeyboardZoomStep", (double)this.Scene.KeyboardZoomStep);
			iwc.Set("KeyboardZoomRate", this.Scene.KeyboardZoomRate);

			iwc.Set("NavigateToolbarRate", this.NavigateToolbarRate);
		}
		#endregion
		#region autorepeat processing
		/// <summary>
		/// Repeats per second for held toolbar buttons; the default of 20 gives one click every 50
		/// ms.
		/// </summary>
		public int NavigateToolbarRate = 20;

		/// <summary>
		/// Index of the held ts_metric button, or -1. The UI thread writes it with Interlocked and
		/// the repeat thread reads it.
		/// </summary>
		private int m_NavigateSelectedItem = -1;
		/// <summary>
		/// Sets a start delay of 8 ticks of 16 ms, about 128 ms, before repeating begins, then
		/// publishes the held button's index.
		/// </summary>
		private void toolBar_Navigate_MouseDown(object sender, MouseEventArgs e)
		{
			if (ts_metric != null)
			{
				ToolStripButton ts = sender as ToolStripButton;
				for (int i = 0; i < this.ts_metric.Items.Count; i++)
					if (ts_metric.Items[i] == ts)
					{
						this.toolbardelay = 8;
						Interlocked.Exchange(ref m_NavigateSelectedItem, i);
						break;
					}
			}
		}

		/// <summary>
		/// Clearing the delay cuts any remaining wait short, and -1 stops the repeats.
		/// </summary>
		private void toolBar_Navigate_MouseUp(object sender, MouseEventArgs e)
		{
			this.toolbardelay = 0;
			Interlocked.Exchange(ref m_NavigateSelectedItem, -1);
		}
		
		private int m_BrightContrastSelectedItem = -1;
		private void toolBar_BrightContrast_MouseDown(object sender, MouseEventArgs e)
		{
			if (ts_bright != null)
			{
				ToolStripButton ts = sender as ToolStripButton;
				for (int i = 0; i < this.ts_bright.Items.Count; i++)
					if (ts_bright.Items[i] == ts)
					{
						this.toolbardelay = 8;
						Interlocked.Exchange(ref m_BrightContrastSelectedItem, i);
						break;
					}
			}
		}

		/// <summary>
		/// Same release handling as navigation, for the picture strip.
		/// </summary>
		void  toolBar_BrightContrast_MouseUp(object sender, MouseEventArgs e)
		{
			this.toolbardelay = 0;
			Interlocked.Exchange(ref m_BrightContrastSelectedItem, -1);
		}

		/// <summary>
		/// Countdown in 16 ms ticks, decremented by the repeat thread and set by the press and
		/// release handlers.
		/// </summary>
		int toolbardelay = 0;
		/// <summary>
		/// Each pass waits out any start delay, then clicks the held metric button or, if none is
		/// held, the held picture button, so metric wins when both are held. After a click it
		/// refreshes the property pages and calls IdleHandlerFun, which renders. The stop event is
		/// the pause between passes; once set, WaitOne returns true and the loop ends.
		/// </summary>
		private void toolBar_ProcessAutoRepeat()
		{
			do
			{
				while (toolbardelay > 0)
				{
					// The stop signal is not checked during the delay, so shutdown waits for the
					// countdown and one pass to finish.
					m_NavigateThreadStop.WaitOne(16, false);
					toolbardelay --;
				}
				bool needToRefresh = false;
				// obtain index of selected
				int 
					i = m_NavigateSelectedItem;
				if (i >= 0)
				{
					this.do_click(ts_metric.Items[i] as ToolStripButton);
					needToRefresh = true;
				}
				else
				{
					i = m_BrightContrastSelectedItem;
					if (i >= 0)
					{
						this.do_click(ts_bright.Items[i] as ToolStripButton);
						needToRefresh = true;
					}
				}
				if (needToRefresh)
				{
					if (m_dm != null)
						foreach (Control win in m_dm.ToolWindows)
							if (win is IDXControlPropertyPage)
								cpp_state_change(win as IDXControlPropertyPage);
					this.IdleHandlerFun(source:null, e:null);
				}
			}
			while (!m_NavigateThreadStop.WaitOne(1000/NavigateToolbarRate, false));
		}


		private delegate void ClickCallback(ToolStripButton tsb);

		/// <summary>
		/// Uses Invoke, which is synchronous, so the repeat thread blocks until PerformClick has
		/// run the button's handler on the UI thread.
		/// </summary>
		private void do_click(ToolStripButton tsb)
		{
			if (tsb.Owner.InvokeRequired)
			{
				ClickCallback cb = new ClickCallback(this.do_click);
				this.Invoke(cb, new object[] {tsb});
			}
			else
				tsb.PerformClick(); 
		}
		private delegate void StateCallback(IDXControlPropertyPage cpp);
		/// <summary>
		/// Marshals OnStateChanged to the UI thread in the same way; the page must already have a
		/// parent, because InvokeRequired is read from it.
		/// </summary>
		private void cpp_state_change(IDXControlPropertyPage cpp)
		{
			Control c = cpp as Control;
			if (c.Parent.InvokeRequired)
			{
				StateCallback cb = new StateCallback(this.cpp_state_change);
				this.Invoke(cb, new object[] {cpp});
			}
			else
				cpp.OnStateChanged();
		}

		#endregion
		#region central toolbar
		/// <summary>
		/// Centres on the bounding box and asks for a redraw only when the centre marker is shown.
		/// </summary>
		private void toolBar_OnBBoxCentralClick(object sender, EventArgs e)
		{
			this.Scene.Camera.ParkCenter(false);
			if (this.Scene.Camera.ShowCenter)
				SetSceneChanged();
		}

		/// <summary>
		/// Left clicks only. Each pooled object that reports a hit contributes its picked point,
		/// and the point nearest v2 from DirAndOrig wins: hits at distances 5 and 3 choose the one
		/// at 3. On success, pick mode is toggled off, which removes this handler, and the camera
		/// centre moves. On failure a message box appears and pick mode stays on.
		/// </summary>
		private void PickCenter(object sender, MouseEventArgs ea)
		{
			// do pick!!!
			if (ea.Button != MouseButtons.Left)
				return;
			S3DirectX scene = this.Scene;
			if (scene == null)
				return;
			DXControl dxc = this;
			bool bFound = false;
			Vector3 p = Vector3.Empty, pc = p;
			float l = 0, ld = float.MaxValue;
			Vector3 v1, v2;
			dxc.Scene.DirAndOrig(out v1, out v2, ea.X, ea.Y);
			foreach (IDXObject obj in dxc.DXObjects)
			{
				if (obj.PickPoint(dxc.Scene, ea.X, ea.Y, Matrix.Identity, out p))
				{
					l = (p - v2).Length();
					if (l < ld)
					{
						pc = p;
						float r = obj.PickRad;
						ld = l;
					}
					bFound = true;
				}
			}
			if (bFound)
			{
				this.toolBar_OnPointCenter(this.tsb_PointCenter, null);
				scene.Camera.Center = pc;
				SetSceneChanged();
			}
			else
				MessageBox.Show(this.ParentForm, "Point Not Found");
		}

		
		/// <summary>
		/// Does nothing without a scene or a target provider. When the button becomes checked, a
		/// new PickCenter handler is stored in m_evh and attached to MouseDown; unchecking removes
		/// that stored instance, so check and uncheck must alternate for the handler to come off.
		/// </summary>
		public void toolBar_OnPointCenter(object sender, EventArgs e)
		{
			S3DirectX scene = this.Scene;
			if (scene == null)
				return;
			if (TargetProvider == null)
				return;
			ToolStripButton tsb = (ToolStripButton) sender;
			if (this.tsb_PointCenter == null && tsb != null)
				tsb_PointCenter = tsb;
			tsb.Checked = !tsb.Checked;
			if (tsb.Checked)
			{
				m_evh = new MouseEventHandler(this.PickCenter);
				this.MouseDown += m_evh;
			}
			else
				this.MouseDown -= m_evh;
		}

		MouseEventHandler m_evh;

		/// <summary>
		/// Centres on the zero point and always requests a redraw.
		/// </summary>
		private void toolBar_OnZeroCentralClick(object sender, EventArgs e)
		{
			this.Scene.Camera.ParkCenter(true);
			SetSceneChanged();
		}

		/// <summary>
		/// Flips marker visibility, then notifies the pages and redraws.
		/// </summary>
		private void toolBar_OnCentralShow(object sender, EventArgs e)
		{
			ToolStripButton tsb = (ToolStripButton) sender;
			tsb.Checked = !tsb.Checked;
			this.Scene.Camera.ShowCenter = tsb.Checked;
			UpdatePropertyPages();
			SetSceneChanged();
		}

		#endregion
		/// <summary>
		/// The scene handles the move before a redraw is requested.
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			this.Scene.ProcessMove();
			this.SetSceneChanged();
			base.OnMove (e);
		}

		/// <summary>
		/// m_bFocused turns KeyProc's keyboard polling on.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			this.m_bFocused = true;
			this.Scene.ProcessGotFocus();
			base.OnGotFocus (e);
		}

		/// <summary>
		/// Clearing the flag pauses keyboard polling without stopping the thread.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			this.m_bFocused = false;
			base.OnLostFocus (e);
		}

		/// <summary>
		/// Returns the first Markers page among the tool windows, or null when the control was
		/// built without camera pages.
		/// </summary>
		public ucMarkers3d MarkersPage
		{
			get
			{
				foreach (object win in DockingManager.ToolWindows)
					if (win is ucMarkers3d)
						return win as ucMarkers3d;
				return null;
			}
		}

		/// <summary>
		/// A public delegate field rather than an event, so assigning it replaces earlier
		/// subscribers; LostCapture calls it when WCaptureLoss reports capture loss.
		/// </summary>
		public delegate void CaptureLost();

		public CaptureLost OnLostCapture;

		public void LostCapture()
		{
			if (OnLostCapture != null)
				OnLostCapture();
		}

		/// <summary>
		/// Keys of the table passed to AddToHostToolbar; only EPoints, EWireframe and ESolid are
		/// read there.
		/// </summary>
		public enum EToolbarButton
		{
			EPoints,
			EWireframe,
			ESolid,
			EAutoRotate,
			EHome,
			EHomeSpherical
		}

		public ToolsWindow DockingManager
		{
			get { return this.m_dm; }
		}

		private WCaptureLoss m_win;
		private Thread m_KeyBoardThread;
#region message handlers
		private EventHandler m_hidl;
#endregion 

#region window handlers
		private ToolsWindow m_dm;
#endregion

#region cursors
		private System.Windows.Forms.Cursor m_cursorWalk;
		private System.Windows.Forms.Cursor m_cursorPoint;
#endregion 

		/// <summary>
		/// The strips stay null until the matching Add method runs, so code that can run without a
		/// toolbar checks for null first.
		/// </summary>
		private ToolStrip 
			ts_show, 
			ts_metric,
			ts_centre,
			ts_bright,
			ts_axes;

		public ToolStrip ts_pos;

		/// <summary>
		/// Reassigned by both AddShowToolbar and AddToHostToolbar; SetActiveMode works on whichever
		/// buttons were assigned last.
		/// </summary>
		private ToolStripButton // ts_show
			tsb_solid,
			tsb_wireframe,
			tsb_points;
		// ts_pos
		public ToolStripButton
			tsb_persp,
			tsb_ortho,
			tsb_PointnRotate;
		// ts_centre 
		private ToolStripButton
			tsb_centre, 
			tsb_PointCenter;
		// ts_metric 
		private ToolStripButton
			tsb_xplus,
			tsb_xminus,
			tsb_yplus,
			tsb_yminus;
		private ToolStripButton
			tsb_zplus,
			tsb_zminus;
		// ts_axes
		private ToolStripButton
			tsb_walk,
			tsb_usex,
			tsb_usey,
			tsb_usez;
		
		/// <summary>
		/// Null until SyncUp reads valid values; they are passed to CreateGraphicsSample, and
		/// Dispose replaces a null one with an empty set.
		/// </summary>
		DxPreferences m_fullscreenPreferences; 
		DxPreferences m_windowedPreferences;

#region object data
		/// <summary>
		/// Gate read by rendering, mouse input, SetSceneChanged and Dispose; ForceInit is the only
		/// place that sets it to true.
		/// </summary>
		private bool			m_DDeviceXInited = false;

#endregion

#region navigation toolbar
		private Thread m_NavigateThread;
#endregion 

		public DXControl(ToolsWindow dm, ITargetProvider provider) : this(dm, provider, true) {}
		
		///////////////////////////////////////////////////////////
		public DXControl(ToolsWindow dm, ITargetProvider provider, bool showcameras)
		{
			// The designer lists need the container, which InitializeComponent creates.
			this.components = null;
			InitializeComponent();

			// The delegate is kept so OnHandleDestroyed can remove the same instance from the
			// static Idle event.
			this.m_hidl = new System.EventHandler(this.IdleHandlerFun);
			System.Windows.Forms.Application.Idle += this.m_hidl;

			// The timer is only wired here; IdleHandlerFun and TimerEventProcessor start it.
			m_timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
			m_timer.Interval = 200;

			m_menu.Popup += new System.EventHandler(this.OnMenuPopupEventHandler);

			// The walk and point cursors are read from embedded resources, so these names must
			// match the manifest resource names.
			Assembly ass = this.GetType().Module.Assembly;
			m_cursorWalk = new Cursor(ass.GetManifestResourceStream("melvania.dx.DxControl.Cur.Walk.cur"));
			m_cursorPoint = new Cursor(ass.GetManifestResourceStream("melvania.dx.DxControl.Cur.Point.cur"));

			this.SuspendLayout();

			// With no manager passed in, the control creates its own; m_dm is assigned only here,
			// so it is never null after construction.
			if (dm == null)
				this.m_dm = new ToolsWindow();
			else
				this.m_dm = dm;

			System.Windows.Forms.Control page;

			// Page names also act as lookup keys: "Picture" in SyncUp/SyncDown and "Cameras" in
			// the Mode setter and the menu.
			page = new DXCSettingsPage(this);
			page.Text = page.Name = "Settings";
			this.m_dm.AddToolWindow(page);

			page= new DXCNavigationPage(this);
			page.Text = page.Name = "Navigation";
			this.m_dm.AddToolWindow(page);

			page = new DXCBrightnessPage(this);
			page.Text = page.Name = "Picture";
			this.m_dm.AddToolWindow(page);

			// Without camera pages, MarkersPage returns null and the menu lists no Cameras entry.
			if (showcameras)
			{
				page = new DXCCamSettingsPage(this);
				page.Text = page.Name = "Cameras";
				this.m_dm.AddToolWindow(page);

				page = new ucMarkers3d(this);
				page.Text = page.Name = "Markers";
				this.m_dm.AddToolWindow(page);
			}

			this.ResumeLayout();
			// Assigned through the property, last, so OnTargetChanged is subscribed to the
			// provider.
			this.TargetProvider = provider;
		}
	}
}
