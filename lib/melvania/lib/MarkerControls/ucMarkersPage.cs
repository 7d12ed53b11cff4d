/*
 * Shows a page that keeps a checked, name-sorted list in step with a Markers collection and
 * reports geometry for the checked markers. Setting Markers registers the page as a viewer of the
 * collection. Names enter the list only through OnMarkerAdded, and leave it through
 * OnMarkerRemoved or a clear. An Application.Idle handler works out which buttons are enabled from
 * the current name, the selection and the Add, Move and Pick toggles. Points Info writes one, two
 * or three-plus checked markers to the log writer and to the read-only text box. Placing, moving,
 * sizing and colouring are passed to virtual hooks that this class leaves empty.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using norlania.lib;
using melvania.lib.Gen;
using System.IO;

namespace melvania.lib.MarkerControls
{
	/// <summary>
	/// Page for placing, listing and inspecting markers.
	/// </summary>
	public class ucMarkersPage : System.Windows.Forms.UserControl, melvania.processing.markers.IMarkerViewer
	{
		/// <summary>
		/// Owns the tooltip created in InitializeComponent and is disposed with it in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#region form items
		protected System.Windows.Forms.Button btnRemove;
		protected System.Windows.Forms.Button btnSave;
		protected System.Windows.Forms.TextBox textCurrentMarker;
		protected System.Windows.Forms.CheckedListBox checklistMarkers;
		protected System.Windows.Forms.ToolTip toolTipCoord;
		protected System.Windows.Forms.CheckBox checkBoxAdd;
		protected System.Windows.Forms.CheckBox checkBoxMove;
		protected System.Windows.Forms.Button btnLoad;
		protected System.Windows.Forms.Button btnMoveUp;
		protected System.Windows.Forms.Button btnMoveDown;
		protected System.Windows.Forms.Button btnMoveLeft;
		protected System.Windows.Forms.Button btnMoveRight;
		protected System.Windows.Forms.CheckBox checkBoxPick;
		protected System.Windows.Forms.Button m_btnPointsInfo;
		protected System.Windows.Forms.TrackBar m_trackBarSize;
		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox textBox1;
		protected System.Windows.Forms.CheckBox checkBox_name;
		protected System.Windows.Forms.CheckBox checkBox_line;
		protected System.Windows.Forms.Button button_markercolor;
		protected System.Windows.Forms.Button button_linecolor;
		#endregion
        /// <summary>
        /// Built in the constructor rather than in InitializeComponent. It is placed at (8, 284),
        /// between the show-name and line boxes and the two colour buttons.
        /// </summary>
        protected ucColor m_ucColor;
		private System.Windows.Forms.Label labelMT;
		private System.Windows.Forms.ComboBox comboBoxMType;
		/// <summary>
		/// The collection this page views; replace it only through the Markers setter so the page
		/// is registered as its viewer.
		/// </summary>
		protected melvania.processing.markers.Markers m_Markers;
        #region props
        /// <summary>
        /// Parses the combo text case-sensitively; typed text that is no MarkerType name throws
        /// ArgumentException.
        /// </summary>
        public norlania.lib.math.geom.MarkerType MType { get { return (norlania.lib.math.geom.MarkerType)(Enum.Parse(typeof(norlania.lib.math.geom.MarkerType), comboBoxMType.Text)); } }
		/// <summary>
		/// The setter registers this page on the new collection, so that collection's notifications
		/// reach OnMarkerAdded, OnMarkerChanged and OnMarkerRemoved. Assigning null throws at
		/// AddViewer.
		/// </summary>
		public melvania.processing.markers.Markers Markers 
		{
			get { return m_Markers; }
			set 
			{
				m_Markers = value;
    			m_Markers.AddViewer(this);
			}
		}
		#endregion

		/// <summary>
		/// InitializeComponent has to run first, because every later step uses the controls it
		/// creates.
		/// </summary>
		public ucMarkersPage()
		{
			InitializeComponent();
            Markers = new melvania.processing.markers.Markers();
			// Item indices follow name order, not insertion order.
			checklistMarkers.Sorted = true;

			// Application.Idle is a static event, so this subscription would outlive the page if
			// Dispose did not remove it.
			Application.Idle += new EventHandler(OnIdle);

			//marker color

            m_ucColor = new ucColor();
			// 
			// m_ucColor
			// 
			m_ucColor.Color = System.Drawing.Color.White;
			m_ucColor.Location = new System.Drawing.Point(8, 284);
			m_ucColor.Name = "m_ucColor";
			m_ucColor.Size = new System.Drawing.Size(214, 56);
			m_ucColor.TabIndex = 14;
        	Controls.Add(m_ucColor);

			string[] MTypes = Enum.GetNames(typeof (norlania.lib.math.geom.MarkerType));
			comboBoxMType.Items.AddRange(MTypes);
			// Needs at least three names; GetNames orders them by underlying value.
			comboBoxMType.SelectedItem = MTypes[2];
		}

		#region control part

		#region events

		/// <summary>
		/// Counter for generated names "m0", "m1", ...; it is shared across calls and never reset.
		/// </summary>
		private int m_cnt = -1;

		/// <summary>
		/// Runs each time the application's message queue empties. Enabled states therefore catch
		/// up with a change on the next idle pass, not at once.
		/// </summary>
		public virtual void OnIdle(System.Object obj, System.EventArgs args)
		{
			// Keeps the list empty when the collection has emptied without removing each name.
			if (Markers.Count <= 0 && checklistMarkers.Items.Count > 0)
				checklistMarkers.Items.Clear();

			bool bState = true;
			bool bSelected = checklistMarkers.SelectedIndex >= 0 && bState;
			bool bMoveAllowed = checkBoxMove.Checked && bSelected;

			// Add needs a non-empty name not yet in the collection, and excludes Move and Pick.
			checkBoxAdd.Enabled =
				bState && textCurrentMarker.Text != "" &&
				!checkBoxMove.Checked && !checkBoxPick.Checked && !HasSameName(textCurrentMarker.Text);

			// Move needs a selected item and is blocked while Add or Pick is checked, so at most
			// one of the three modes can be started at a time.
			checkBoxMove.Enabled = bState && bSelected != false && !checkBoxAdd.Checked && !checkBoxPick.Checked;
			// Pick stays enabled while checked so it can always be switched off.
			checkBoxPick.Enabled =
				(bState &&
				 (textCurrentMarker.Text != "") &&
				 !checkBoxMove.Checked &&
				 !HasSameName(textCurrentMarker.Text))
				|| checkBoxPick.Checked;

			textCurrentMarker.Enabled = !checkBoxAdd.Checked && !checkBoxMove.Checked;
			// The four arrow buttons are usable only while Move is checked and an item is
			// selected.
			btnMoveRight.Enabled = btnMoveLeft.Enabled = btnMoveDown.Enabled = btnMoveUp.Enabled = bMoveAllowed;

			// Loading is allowed only while the name box is, that is while neither Add nor Move is
			// active.
			btnLoad.Enabled = textCurrentMarker.Enabled;

			button_markercolor.Enabled = bSelected;
			btnRemove.Enabled = bSelected;
			// Points Info is enabled for one or two checked markers.
			int count = checklistMarkers.CheckedItems.Count;
			m_btnPointsInfo.Enabled = bState && count > 0 && count < 3;

			// Save follows the collection's count, not the list's.
			btnSave.Enabled = Markers.Count > 0;
		}

		/// <summary>
		/// Asks the collection, not the list; HasMarker is the list-side check.
		/// </summary>
		private bool HasSameName(string sName)
		{
			return Markers.ContainsKey(sName);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The new delegate equals the one added in the constructor, because it has the same
			// target and method. This lets the -= remove the subscription. Without it, the static
			// event would keep calling OnIdle on disposed controls.
			if (disposing)
				Application.Idle -= new EventHandler(OnIdle);
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.textCurrentMarker = new System.Windows.Forms.TextBox();
            this.checklistMarkers = new System.Windows.Forms.CheckedListBox();
            this.checkBoxAdd = new System.Windows.Forms.CheckBox();
            this.checkBoxMove = new System.Windows.Forms.CheckBox();
            this.toolTipCoord = new System.Windows.Forms.ToolTip(this.components);
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnMoveUp = new System.Windows.Forms.Button();
            this.btnMoveDown = new System.Windows.Forms.Button();
            this.btnMoveLeft = new System.Windows.Forms.Button();
            this.btnMoveRight = new System.Windows.Forms.Button();
            this.button_markercolor = new System.Windows.Forms.Button();
            this.checkBoxPick = new System.Windows.Forms.CheckBox();
            this.m_btnPointsInfo = new System.Windows.Forms.Button();
            this.m_trackBarSize = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.checkBox_name = new System.Windows.Forms.CheckBox();
            this.checkBox_line = new System.Windows.Forms.CheckBox();
            this.button_linecolor = new System.Windows.Forms.Button();
            this.labelMT = new System.Windows.Forms.Label();
            this.comboBoxMType = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSize)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(128, 164);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(88, 22);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "Delete";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(24, 136);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(88, 22);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "Save...";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // textCurrentMarker
            // 
            this.textCurrentMarker.Location = new System.Drawing.Point(8, 8);
            this.textCurrentMarker.Name = "textCurrentMarker";
            this.textCurrentMarker.Size = new System.Drawing.Size(216, 20);
            this.textCurrentMarker.TabIndex = 5;
            this.textCurrentMarker.Text = "1";
            // 
            // checklistMarkers
            // 
            this.checklistMarkers.Location = new System.Drawing.Point(11, 81);
            this.checklistMarkers.Name = "checklistMarkers";
            this.checklistMarkers.Size = new System.Drawing.Size(216, 49);
            this.checklistMarkers.TabIndex = 6;
            this.checklistMarkers.SelectedIndexChanged += new System.EventHandler(this.checklistMarkers_SelectedIndexChanged);
            this.checklistMarkers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checklistMarkers_CheckChanged);
            this.checklistMarkers.DoubleClick += new System.EventHandler(this.checklistMarkers_DoubleClick);
            this.checklistMarkers.MouseMove += new System.Windows.Forms.MouseEventHandler(this.checklistMarkers_MouseMove);
            // 
            // checkBoxAdd
            // 
            this.checkBoxAdd.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxAdd.Location = new System.Drawing.Point(136, 30);
            this.checkBoxAdd.Name = "checkBoxAdd";
            this.checkBoxAdd.Size = new System.Drawing.Size(80, 20);
            this.checkBoxAdd.TabIndex = 8;
            this.checkBoxAdd.Text = "Add";
            this.checkBoxAdd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxAdd.Click += new System.EventHandler(this.checkBoxAdd_Click);
            // 
            // checkBoxMove
            // 
            this.checkBoxMove.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxMove.Location = new System.Drawing.Point(24, 164);
            this.checkBoxMove.Name = "checkBoxMove";
            this.checkBoxMove.Size = new System.Drawing.Size(88, 22);
            this.checkBoxMove.TabIndex = 9;
            this.checkBoxMove.Text = "Move";
            this.checkBoxMove.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new System.Drawing.Point(128, 136);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(88, 22);
            this.btnLoad.TabIndex = 4;
            this.btnLoad.Text = "Load...";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Location = new System.Drawing.Point(108, 192);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(24, 26);
            this.btnMoveUp.TabIndex = 4;
            this.btnMoveUp.Text = "^";
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Location = new System.Drawing.Point(108, 216);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(24, 26);
            this.btnMoveDown.TabIndex = 4;
            this.btnMoveDown.Text = "v";
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // btnMoveLeft
            // 
            this.btnMoveLeft.Location = new System.Drawing.Point(84, 200);
            this.btnMoveLeft.Name = "btnMoveLeft";
            this.btnMoveLeft.Size = new System.Drawing.Size(24, 26);
            this.btnMoveLeft.TabIndex = 4;
            this.btnMoveLeft.Text = "<";
            this.btnMoveLeft.Click += new System.EventHandler(this.btnMoveLeft_Click);
            // 
            // btnMoveRight
            // 
            this.btnMoveRight.Location = new System.Drawing.Point(132, 200);
            this.btnMoveRight.Name = "btnMoveRight";
            this.btnMoveRight.Size = new System.Drawing.Size(24, 26);
            this.btnMoveRight.TabIndex = 4;
            this.btnMoveRight.Text = ">";
            this.btnMoveRight.Click += new System.EventHandler(this.btnMoveRight_Click);
            // 
            // button_markercolor
            // 
            this.button_markercolor.Location = new System.Drawing.Point(8, 348);
            this.button_markercolor.Name = "button_markercolor";
            this.button_markercolor.Size = new System.Drawing.Size(97, 22);
            this.button_markercolor.TabIndex = 15;
            this.button_markercolor.Text = "Set marker color";
            this.button_markercolor.Click += new System.EventHandler(this.button_markercolor_Click);
            // 
            // checkBoxPick
            // 
            this.checkBoxPick.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxPick.Location = new System.Drawing.Point(17, 30);
            this.checkBoxPick.Name = "checkBoxPick";
            this.checkBoxPick.Size = new System.Drawing.Size(88, 20);
            this.checkBoxPick.TabIndex = 16;
            this.checkBoxPick.Text = "Pick";
            this.checkBoxPick.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxPick.Click += new System.EventHandler(this.checkBoxPick_Click);
            // 
            // m_btnPointsInfo
            // 
            this.m_btnPointsInfo.Location = new System.Drawing.Point(37, 427);
            this.m_btnPointsInfo.Name = "m_btnPointsInfo";
            this.m_btnPointsInfo.Size = new System.Drawing.Size(152, 22);
            this.m_btnPointsInfo.TabIndex = 18;
            this.m_btnPointsInfo.Text = "Points Info";
            this.m_btnPointsInfo.Click += new System.EventHandler(this.m_btnPointsInfo_Click);
            // 
            // m_trackBarSize
            // 
            this.m_trackBarSize.LargeChange = 1;
            this.m_trackBarSize.Location = new System.Drawing.Point(48, 376);
            this.m_trackBarSize.Maximum = 24;
            this.m_trackBarSize.Minimum = 4;
            this.m_trackBarSize.Name = "m_trackBarSize";
            this.m_trackBarSize.Size = new System.Drawing.Size(176, 45);
            this.m_trackBarSize.TabIndex = 19;
            this.m_trackBarSize.Value = 14;
            this.m_trackBarSize.Scroll += new System.EventHandler(this.m_trackBarSize_Scroll);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 376);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 18);
            this.label1.TabIndex = 20;
            this.label1.Text = "Size";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(8, 465);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(217, 104);
            this.textBox1.TabIndex = 23;
            this.textBox1.TabStop = false;
            // 
            // checkBox_name
            // 
            this.checkBox_name.Location = new System.Drawing.Point(16, 246);
            this.checkBox_name.Name = "checkBox_name";
            this.checkBox_name.Size = new System.Drawing.Size(104, 26);
            this.checkBox_name.TabIndex = 24;
            this.checkBox_name.Text = "Show names";
            this.checkBox_name.Checked = true;
            this.checkBox_name.CheckedChanged += new System.EventHandler(this.checkBox_name_CheckedChanged);
            // 
            // checkBox_line
            // 
            this.checkBox_line.Location = new System.Drawing.Point(136, 244);
            this.checkBox_line.Name = "checkBox_line";
            this.checkBox_line.Size = new System.Drawing.Size(88, 26);
            this.checkBox_line.TabIndex = 25;
            this.checkBox_line.Text = "Show line";
            this.checkBox_line.CheckedChanged += new System.EventHandler(this.checkBox_line_CheckedChanged);
            // 
            // button_linecolor
            // 
            this.button_linecolor.Location = new System.Drawing.Point(128, 348);
            this.button_linecolor.Name = "button_linecolor";
            this.button_linecolor.Size = new System.Drawing.Size(97, 22);
            this.button_linecolor.TabIndex = 26;
            this.button_linecolor.Text = "Set line color";
            this.button_linecolor.Click += new System.EventHandler(this.button_linecolor_Click);
            // 
            // labelMT
            // 
            this.labelMT.AutoSize = true;
            this.labelMT.Location = new System.Drawing.Point(138, 59);
            this.labelMT.Name = "labelMT";
            this.labelMT.Size = new System.Drawing.Size(67, 13);
            this.labelMT.TabIndex = 28;
            this.labelMT.Text = "Marker Type";
            // 
            // comboBoxMType
            // 
            this.comboBoxMType.FormattingEnabled = true;
            this.comboBoxMType.Location = new System.Drawing.Point(11, 56);
            this.comboBoxMType.Name = "comboBoxMType";
            this.comboBoxMType.Size = new System.Drawing.Size(121, 21);
            this.comboBoxMType.TabIndex = 27;
            // 
            // ucMarkersPage
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.labelMT);
            this.Controls.Add(this.comboBoxMType);
            this.Controls.Add(this.button_linecolor);
            this.Controls.Add(this.checkBox_line);
            this.Controls.Add(this.checkBox_name);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.textCurrentMarker);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_trackBarSize);
            this.Controls.Add(this.m_btnPointsInfo);
            this.Controls.Add(this.checkBoxPick);
            this.Controls.Add(this.button_markercolor);
            this.Controls.Add(this.checkBoxMove);
            this.Controls.Add(this.checkBoxAdd);
            this.Controls.Add(this.checklistMarkers);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.btnMoveUp);
            this.Controls.Add(this.btnMoveDown);
            this.Controls.Add(this.btnMoveLeft);
            this.Controls.Add(this.btnMoveRight);
            this.MinimumSize = new System.Drawing.Size(0, 550);
            this.Name = "ucMarkersPage";
            this.Size = new System.Drawing.Size(243, 572);
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
        #endregion
		private void checklistMarkers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The copied name now exists, so Add and Pick stay disabled until it is changed.
			if (checklistMarkers.SelectedIndex >= 0)
				textCurrentMarker.Text = checklistMarkers.Text;
		}

		/// <summary>
		/// Worked example: with three items and index 2 selected, last is 2, so selection moves to
		/// 1. With index 0 selected, it stays 0 and now shows the former second name. With one
		/// item, it becomes -1.
		/// </summary>
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			int index = checklistMarkers.SelectedIndex;
			if (index >= 0)
			{
				string sName = checklistMarkers.SelectedItem.ToString();
				int last = checklistMarkers.Items.Count-1;
				// The list item itself is removed in OnMarkerRemoved when the collection reports
				// the removal; this handler only fixes the selection.
				Markers.RemoveMarker(sName);
				// last is read before removal; the selection stays on the same index, or moves to
				// the new last item, and becomes -1 when the list empties.
				checklistMarkers.SelectedIndex = index >= last ? last-1 : index;
			}
		}

		/// <summary>
		/// Maps each checked name to its Marker from the collection.
		/// </summary>
		private Hashtable CheckedMarkers()
		{
			Hashtable list = new Hashtable();

			object [] items = new object[checklistMarkers.CheckedItems.Count];
			checklistMarkers.CheckedItems.CopyTo(items, 0);
			// Keys are marker names; the array copy keeps iteration off the live checked
			// collection. Hashtable.Add would throw on a repeated name, which OnMarkerAdded keeps
			// out of the list.
			foreach(string key in items)
				list.Add(key, Markers[key] );
			return list;
		}

		/// <summary>
		/// Fits the plane z = a*x + b*y + c to the points by least squares through SQMatr. The
		/// points are scaled by 0.001 again before the fit. That scaling leaves the slopes a and b
		/// unchanged but scales c, which the residual loop undoes.
		/// </summary>
		private void PlainInfo(TextWriter tw, ArrayList ls)
		{
			norlania.lib.math.SQMatr matr = new norlania.lib.math.SQMatr(3);
			double[] res = new double[4];
			norlania.lib.math.geom.VD3 ptLast = new norlania.lib.math.geom.VD3(0, 0, 0);

			foreach (norlania.lib.math.geom.VD3 pt in ls)
			{
				ptLast = pt;
				ptLast *= 0.001;	// m

				// Row is x, y, 1 with z last; after GetBest the first three entries are read as a,
				// b, c of z = a*x + b*y + c.
				res[0] = ptLast.X;
				res[1] = ptLast.Y;
				res[3] = ptLast.Z;
				res[2] = 1;
				matr.AddLine(res, 1);
			}

			// When GetBest reports failure, "No Line" goes to both outputs and no statistics are
			// printed.
			if (!matr.GetBest(res))	
			{
				tw.WriteLine("No Line");
				textBox1.Text += "No Line\r\n";
				return;
			}

			tw.WriteLine("z={0:G6}*x+{1:G6}*y+{2:F3}", res[0], res[1], res[2]);
			// Tilt of the fitted plane against the XY plane, taken from its two slopes a and b.
			tw.WriteLine("Angle={0:F4}", Math.Atan(norlania.lib.math.MyMath.pyth(res[0], res[1])) * 180 / Math.PI);
			textBox1.Text += 
				String.Format("z={0:G6}*x+{1:G6}*y+{2:F3}\r\n", res[0], res[1], res[2]);
			textBox1.Text += 
				String.Format("Angle={0:F4}\r\n", Math.Atan(norlania.lib.math.MyMath.pyth(res[0], res[1])) * 180 / Math.PI);
			// Start at the opposite extremes, so the first residual sets both the minimum and the
			// maximum.
			double dMin = double.MaxValue;
			double dMax = double.MinValue;
			double dSumm = 0;
			int dCnt = 0;
			foreach (norlania.lib.math.geom.VD3 v in ls)
			{
				// Vertical residual of each point; the deviation printed below is their root mean
				// square, the distance range their minimum and maximum.
				double d = v.Z - (res[0] * v.X + res[1] * v.Y + res[2] / 0.001);
				dSumm += d * d;
				dMax = Math.Max(dMax, d);
				dMin = Math.Min(dMin, d);
				dCnt++;
			}
			tw.WriteLine("Deviation={0:F3}mm, Distance={1:F3}..{2:F3}mm",
				Math.Sqrt(dSumm / dCnt), dMin, dMax);
			tw.Flush();

			textBox1.Text += string.Format("Deviation={0:F3}mm, Distance={1:F3}..{2:F3}mm\r\n",
				Math.Sqrt(dSumm / dCnt), dMin, dMax);
		}

		/// <summary>
		/// Branches on the number of checked markers. One gives coordinates, range and elevation.
		/// Two give both points, their distance and the segment's elevation. Three or more go to
		/// the plane fit in PlainInfo. Each result goes to the log writer and is appended to
		/// textBox1.
		/// </summary>
		private void PointsInfo()
		{
			TextWriter tw = LogWin.Default.LogEx;

			int count = checklistMarkers.CheckedItems.Count;
			if (count < 1)
				return;

			if (count == 1)
			{
				// Coordinates are divided by 1000 before printing, and range is divided the same
				// way.
				melvania.processing.markers.Marker pt = Markers[(string)checklistMarkers.CheckedItems[0]];
                string s = String.Format("<{0}> X {1:F3} Y {2:F3} Z {3:F3} mm", pt.Name, pt.Pt3D.X / 1000, pt.Pt3D.Y / 1000, pt.Pt3D.Z / 1000);
				tw.WriteLine(s);
				textBox1.Text += s + "\r\n";
				double rng = norlania.lib.math.MyMath.pyth(pt.Pt3D.X, pt.Pt3D.Y, pt.Pt3D.Z);
				// Elevation of the point seen from the origin; a marker at the origin gives 0/0,
				// so the angle prints as NaN.
				double ang = Math.Asin(pt.Pt3D.Y / rng) * 180 / Math.PI;
				s = String.Format("Range = {0:F3}mm, angle = {1:F4}deg", rng / 1000, ang);
				tw.WriteLine(s);
				textBox1.Text += s + "\r\n";
            
			}
			else if (count == 2)
			{
				// Which checked item is first follows list order, which is name order because the
				// list is sorted.
				string name = (string)checklistMarkers.CheckedItems[0];
				melvania.processing.markers.Marker pt1 = Markers[name];
                norlania.lib.math.geom.VD3 v1 = new norlania.lib.math.geom.VD3(pt1.Pt3D.X / 1000, pt1.Pt3D.Y / 1000, pt1.Pt3D.Z / 1000);
				string name2 = (string)checklistMarkers.CheckedItems[1];
				pt1 = Markers[name2];
                norlania.lib.math.geom.VD3 v2 = new norlania.lib.math.geom.VD3(pt1.Pt3D.X / 1000, pt1.Pt3D.Y / 1000, pt1.Pt3D.Z / 1000);
				double dist = v1.Dist(v2);
				double dx = v1.X - v2.X;
				double dy = v1.Y - v2.Y;
				double dz = v1.Z - v2.Z;
				// If anything in the angle block throws, the error is traced and only the name
				// pair and distance are printed.
				try
				{
					double dxy = norlania.lib.math.MyMath.pyth(dx, dy);
					// Elevation of the segment over the XY plane, always 0..90 degrees because dz
					// is taken absolute; a difference of (3, 4, 12) gives distance 13 and angle
					// about 67.38.
					double angle = Math.Atan2(Math.Abs(dz), dxy) * 180.0 / Math.PI;
					string s = String.Format("X={0:F3} Y={1:F3} Z={2:F3}mm", v1.X, v1.Y, v1.Z);
					tw.WriteLine(s);textBox1.Text += s + "\r\n";
					s = String.Format("X={0:F3} Y={1:F3} Z={2:F3}mm\r\n", v2.X, v2.Y, v2.Z);
					tw.WriteLine(s);textBox1.Text += s + "\r\n";
					s = String.Format("{0} distance = {1:F3}mm angle = {2:F4}deg\r\n", name + "-" + name2, dist, angle);
					tw.WriteLine(s);textBox1.Text += s + "\r\n";
				}
				catch (Exception e)
				{
					LogWin.TraceError(e);

					string s = String.Format("{0} distance = {1:F3}mm",  name + "-" + name2, dist);
					tw.WriteLine(s);textBox1.Text += s + "\r\n";
				}
			}
			else
			{
				// The list is built in checked-item order and passed to the plane fit.
				ArrayList ls = new ArrayList();
				foreach (string key in checklistMarkers.CheckedItems)
				{
					melvania.processing.markers.Marker p = Markers[key];
                    norlania.lib.math.geom.VD3 v = new norlania.lib.math.geom.VD3(p.Pt3D.X / 1000, p.Pt3D.Y / 1000, p.Pt3D.Z / 1000);
					ls.Add(v);
				}
                
				PlainInfo(tw, ls);
			}

			// The text box takes focus briefly so that ScrollToCaret brings the appended text into
			// view; focus then returns to the button.
			tw.Flush();

			textBox1.Focus();
			textBox1.ScrollToCaret();
			m_btnPointsInfo.Focus();
		}

        /// <summary>
        /// Hands the whole collection to MarkersIO; derived pages may override this.
        /// </summary>
        virtual protected void btnSave_Click(object sender, System.EventArgs e)
        {
            MarkersIO.Save(Markers, 1, null);
        }

		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			// Cleared first so the list holds only the names the load reports through
			// OnMarkerAdded.
			checklistMarkers.Items.Clear(); 
			// The list was cleared first, but the collection is passed as it is. Whether old
			// markers stay in it is up to MarkersIO.
			MarkersIO.Load(Markers, 1, null);
		}

        #region internal processing
		/// <summary>
		/// Base does nothing; derived pages override this and the hooks below. Up passes y = +1,
		/// right passes x = +1.
		/// </summary>
		virtual public void _moveMarker(int _dx, int _dy)
		{
		}

		/// <summary>
		/// The four arrow handlers map to unit steps: up (0, 1), down (0, -1), left (-1, 0), right
		/// (1, 0).
		/// </summary>
		private void btnMoveUp_Click(object sender, System.EventArgs e)
		{
			_moveMarker(0, 1);
		}

		private void btnMoveDown_Click(object sender, System.EventArgs e)
		{
			_moveMarker(0, -1);
		}

		private void btnMoveLeft_Click(object sender, System.EventArgs e)
		{
			_moveMarker(-1, 0);
		}

		private void btnMoveRight_Click(object sender, System.EventArgs e)
		{
			_moveMarker(1, 0);
		}

        /// <summary>
        /// Empty hooks called from the checkbox, trackbar and button handlers below; derived pages
        /// supply the behaviour.
        /// </summary>
        virtual public void AddClicked()
        {
        }

        virtual public void PickClicked()
        {
        }

        virtual public void SizeScrolled()
        {
        }

        virtual public void ShowNameChanged()
        {
        }

        virtual public void LineChanged()
        {
        }

        virtual public void MarkerColorChanged()
        {
        }

        virtual public void LineColorChanged()
        {
        }

		private void checkBoxAdd_Click(object sender, System.EventArgs e)
		{
			// Only the switch to checked starts adding; unchecking does nothing here.
			if (checkBoxAdd.Checked)
				AddClicked();
		}
		/// <summary>
		/// Unlike Add, Pick calls its hook on every click, whether the box was checked or
		/// unchecked.
		/// </summary>
		protected void checkBoxPick_Click(object sender, System.EventArgs e)
		{
			PickClicked();
		}

		/// <summary>
		/// Linear scan over item rectangles; the point must be in list-client coordinates, as the
		/// double-click handler supplies.
		/// </summary>
		int CheckItemIdx(Point pt)
		{
			for (int i = 0; i < checklistMarkers.Items.Count; i++)
				if (checklistMarkers.GetItemRectangle(i).Contains(pt))
					return i;
			// -1 when the point lies over no item.
			return -1;
		}

		/// <summary>
		/// relative item index enumeration
		/// </summary>
		int DeltaIdx(string name)
		{
			// Index of the first item equal to name, or Items.Count when none matches.
			int idx = 0;
			foreach (object o in checklistMarkers.Items)
				if (o.ToString() == name)
					break;
				else
					idx++;
			return idx;
		}
		#endregion

		/// <summary>
		/// Index of the last item in the first run of items equal to name, -1 if absent; for a, b,
		/// b, c and "b" it returns 2.
		/// </summary>
		int LastIdx(string name)
		{
			// Stops at the end of the first run of matches. Because the list is sorted, equal
			// names are next to each other, so that run holds all of them.
			int i = 0;
			int last = -1;
			foreach (object o in checklistMarkers.Items)
			{
				if (o.ToString() == name)
					last = i;
				else if (last != -1)
					return last;
				i++;
			}

			return last;
		}

		private void checklistMarkers_DoubleClick(object sender, System.EventArgs e)
		{
			Point pt = checklistMarkers.PointToClient(Cursor.Position);
			int idx = CheckItemIdx(pt);
		}
		private void checklistMarkers_CheckChanged(object sender, ItemCheckEventArgs e)
		{
		}
		private void checklistMarkers_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Looks the name up in the collection, not the list.
		/// </summary>
		private melvania.processing.markers.Marker GetMarker(string name)
		{
			return Markers[name];
		}

		private string SelectedMarker
		{
			// Throws NullReferenceException when nothing is selected.
			get { return checklistMarkers.SelectedItem.ToString(); }
		}
		private void m_btnNewMarker_Click(object sender, System.EventArgs e)
		{
			// m_cnt starts at -1 and is pre-incremented, so the first name is "m0".
			textCurrentMarker.Text = "m" + ++m_cnt;
			// Setting Checked raises no Click, so the handler is called by hand; either way Add
			// ends checked and AddClicked runs exactly once.
			checkBoxAdd.Checked = !checkBoxAdd.Checked;
			checkBoxAdd_Click(null, null);
			if (!checkBoxAdd.Checked)
			{
				checkBoxAdd.Checked = true;
				checkBoxAdd_Click(null, null);
			}
		}

		private void m_btnPointsInfo_Click(object sender, System.EventArgs e)
		{
            PointsInfo();
		}
        #region internal processing

        private void SetText(Control c, string ext)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            // ext "pts" gives the filter "Files (*.pts)|*.pts"; a cancelled dialog leaves the text
            // unchanged.
            ofd.Filter = "Files (*." + ext + ")|*." + ext;
            ofd.RestoreDirectory = true;
            // An existing path in the control becomes the dialog's starting file name.
            if (c.Text != "")
                ofd.FileName = c.Text;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                c.Text = ofd.FileName;
            }
        }

        #endregion

		private void m_trackBarSize_Scroll(object sender, EventArgs e)
		{
			SizeScrolled();
		}

		private void checkBox_name_CheckedChanged(object sender, EventArgs e)
		{
			ShowNameChanged();
		}

		private void checkBox_line_CheckedChanged(object sender, EventArgs e)
		{
			LineChanged();
		}

		private void button_markercolor_Click(object sender, EventArgs e)
		{
			MarkerColorChanged();
		}

		private void button_linecolor_Click(object sender, EventArgs e)
		{
			LineColorChanged();
		}
        #endregion

		

		#region IMarkerControl Member

        public void OnStateChanged()
        {
        }
        #endregion

        #region IMarkerViewer Members

        public virtual float GripSize
        {
            get
            {
                int trackbarValue = m_trackBarSize.Value;
                // Grows faster than linearly: value v gives v^(ln(v+1)/2), so 4 gives about 3.0,
                // the default 14 about 35.6 and the maximum 24 about 166.
                return (float)Math.Pow(trackbarValue, Math.Log(trackbarValue + 1) * 0.5);
            }
        }

        /// <summary>
        /// Compares by text against the list items, one by one. HasSameName asks the collection
        /// instead.
        /// </summary>
        public bool HasMarker(string name)
        {
            foreach (object o in checklistMarkers.Items)
                if (o.ToString() == name)
                    return true;
            return false;
        }
        /// <summary>
        /// Refusing a name already listed keeps the list free of duplicates, which CheckedMarkers
        /// relies on when it adds names as Hashtable keys.
        /// </summary>
        public virtual bool OnMarkerAdded(melvania.processing.markers.Marker m)
        {
            if (HasMarker(m.Name))
                return false;

            checklistMarkers.Items.Add(m.Name);

            return true;
        }
        public virtual bool OnMarkerChanged(melvania.processing.markers.Marker m)
        {
            if (!HasMarker(m.Name))
                return false;

            // The list shows names only, so a change needs no update; the result only tells
            // whether the name is listed.
            return true;
        }
        /// <summary>
        /// Items.Remove drops the first item equal to the name; the false result tells the caller
        /// the name was not listed.
        /// </summary>
        public virtual bool OnMarkerRemoved(melvania.processing.markers.Marker m)
        {
            if (!HasMarker(m.Name))
                return false;

            checklistMarkers.Items.Remove(m.Name);
            return true;
        }
        #endregion

        private void label1_Click(object sender, EventArgs e)
        {

        }

        #region src_duplicate

        /// <summary>
        /// гарантированно делает новый номер
        /// </summary>
        /// <param name="a">старое имя</param>
        /// <returns>новое имя</returns>
        protected static string NextNumber(string a)
        {
            // Examples: "ab" gives "ab_000", "a5" gives "a6", "a19" gives "a20", "a_009" gives
            // "a_010", "a9" gives "a10" and "99" gives "100". An empty name throws
            // IndexOutOfRangeException.
            int len = a.Length;
            // A name that does not end in a digit gets a fresh three-digit suffix instead of an
            // increment.
            if (a[len - 1] < '0' || a[len - 1] > '9')
                return a + "_000";
            // inc counts the trailing nines as a power of ten, and pos ends just before them.
            int inc = 1;
            int pos = len;
            // Each trailing '9' is dropped and multiplies inc by ten, so the incremented digit
            // carries its zeros back and the width of the number is kept.
            for (; pos > 0 && a[pos - 1] == '9'; inc *= 10) pos--;
            // Trace "a_009": one trailing '9' gives pos 4 and inc 10. a[3] is '0', so i = 10 * (0
            // + 1) = 10, and the result is "a_0" + "10" = "a_010".
            if (pos > 0 && a[pos - 1] >= '0' && a[pos - 1] <= '9')
            {
                int i = inc * ((a[pos - 1] - '0') + 1);
                // The digit before the nines and the nines themselves are replaced by i, so "a19"
                // becomes "a" + 20.
                return a.Substring(0, pos - 1) + i;
            }
            else
                return a.Substring(0, pos) + inc;
        }
        #endregion
    }
}
