/*
 * Lets the user view and edit a DXControl's navigation mode and scene settings. OnStateChanged
 * copies the control's mode, culling, projection and z-clipping values into the widgets. User
 * input flows back through the handlers, which write one Scene field or the Mode and then call
 * SetSceneChanged. The dynamic checkbox decides which z-clipping inputs are enabled. The Set
 * button parses the combo text and hands the percent to the PToSow delegate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.dx.DxControl {
	public class DXCSettingsPage : UserControl, IDXControlPropertyPage {
		private Container components;

		private GroupBox groupBox1;

		private GroupBox groupBox2;

		private CheckBox checkDynamic;

		private NumericUpDown numZFarRatio;

		private CheckBox m_cbOrtho;

		private CheckBox m_cbCull;

		private RadioButton radioWalk;

		private RadioButton radioExamine;

		private Label labelZFarRatio;

		private Label labelZnear;

		private Label labelZfar;

		private NumericUpDown numZnear;

		private NumericUpDown numZfar;

		private GroupBox groupBox3;

		private Button m_buttonSet;

		public ComboBox comboBoxPercent;

		/// <summary>
		/// Control whose Mode and Scene this page reads and writes; when null, OnStateChanged and
		/// every scene handler do nothing.
		/// </summary>
		private DXControl m_dxctrl;

		/// <summary>
		/// Receives the percent parsed from the combo box when Set is clicked; while null, the
		/// button does nothing.
		/// </summary>
		public PercentToShow PToSow;

		public DXCSettingsPage(DXControl ctrl) {
			InitializeComponent();
			m_dxctrl = ctrl;
		}

		private void checkDynamic_change() {
			// The ratio input is usable only in dynamic mode, and the fixed znear and zfar inputs
			// only otherwise.
			numZFarRatio.Enabled = (labelZFarRatio.Enabled = checkDynamic.Checked);
			numZfar.Enabled = (numZnear.Enabled = (labelZfar.Enabled = (labelZnear.Enabled = !checkDynamic.Checked)));
		}

		public void OnStateChanged() {
			if (m_dxctrl != null) {
				radioWalk.Checked = m_dxctrl.Mode == EMode.ModeWalk;
				radioExamine.Checked = m_dxctrl.Mode == EMode.ModeExamine;
				// If the mode is neither walk nor examine, both radio buttons are disabled.
				radioWalk.Enabled = (radioExamine.Enabled = (radioWalk.Checked || radioExamine.Checked));
				m_cbCull.Checked = m_dxctrl.Scene.BackFaceCullMode == BFCullMode.CCW;
				m_cbOrtho.Checked = m_dxctrl.Scene.ProjectionType == ProjectionType.Orthogonal;
				// The checkbox handlers are attached to Click, so these programmatic Checked
				// assignments do not write back to the scene.
				checkDynamic.Checked = m_dxctrl.Scene.dynamic_znear;
				// Setting Value raises ValueChanged when it differs, which writes the value back
				// and calls SetSceneChanged; a value outside Minimum..Maximum throws
				// ArgumentOutOfRangeException.
				numZFarRatio.Value = (decimal)m_dxctrl.Scene.zfar_ratio;
				// Needed because setting Checked in code does not raise Click.
				checkDynamic_change();
				numZnear.Value = (decimal)m_dxctrl.Scene.znear;
				numZfar.Value = (decimal)m_dxctrl.Scene.zfar;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			groupBox1 = new GroupBox();
			radioExamine = new RadioButton();
			radioWalk = new RadioButton();
			groupBox2 = new GroupBox();
			numZfar = new NumericUpDown();
			numZnear = new NumericUpDown();
			labelZfar = new Label();
			labelZnear = new Label();
			labelZFarRatio = new Label();
			numZFarRatio = new NumericUpDown();
			checkDynamic = new CheckBox();
			m_cbOrtho = new CheckBox();
			m_cbCull = new CheckBox();
			groupBox3 = new GroupBox();
			comboBoxPercent = new ComboBox();
			m_buttonSet = new Button();
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			numZfar.BeginInit();
			numZnear.BeginInit();
			numZFarRatio.BeginInit();
			groupBox3.SuspendLayout();
			SuspendLayout();
			groupBox1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			groupBox1.Controls.Add(radioExamine);
			groupBox1.Controls.Add(radioWalk);
			groupBox1.Location = new Point(8, 8);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(136, 72);
			groupBox1.TabIndex = 4;
			groupBox1.TabStop = false;
			groupBox1.Text = "Mode";
			radioExamine.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			radioExamine.Location = new Point(16, 40);
			radioExamine.Name = "radioExamine";
			radioExamine.Size = new System.Drawing.Size(112, 24);
			radioExamine.TabIndex = 1;
			radioExamine.Text = "Examine";
			radioExamine.Click += radioExamine_CheckedChanged;
			radioWalk.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			radioWalk.Location = new Point(16, 16);
			radioWalk.Name = "radioWalk";
			radioWalk.Size = new System.Drawing.Size(112, 24);
			radioWalk.TabIndex = 0;
			radioWalk.Text = "Walk through";
			radioWalk.Click += radioWalk_CheckedChanged;
			groupBox2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			groupBox2.Controls.Add(numZfar);
			groupBox2.Controls.Add(numZnear);
			groupBox2.Controls.Add(labelZfar);
			groupBox2.Controls.Add(labelZnear);
			groupBox2.Controls.Add(labelZFarRatio);
			groupBox2.Controls.Add(numZFarRatio);
			groupBox2.Controls.Add(checkDynamic);
			groupBox2.Location = new Point(8, 88);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new System.Drawing.Size(136, 216);
			groupBox2.TabIndex = 5;
			groupBox2.TabStop = false;
			groupBox2.Text = "Zfar/Znear";
			numZfar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			numZfar.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			numZfar.Location = new System.Drawing.Point(8, 180);
			numZfar.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
			numZfar.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numZfar.Name = "numZfar";
			numZfar.Size = new System.Drawing.Size(120, 20);
			numZfar.TabIndex = 31;
			numZfar.Value = new decimal(new int[] { 1, 0, 0, 0 });
			numZfar.ValueChanged += numZfar_ValueChanged;
			numZnear.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			numZnear.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			numZnear.Location = new System.Drawing.Point(8, 128);
			numZnear.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
			numZnear.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numZnear.Name = "numZnear";
			numZnear.Size = new System.Drawing.Size(120, 20);
			numZnear.TabIndex = 30;
			numZnear.Value = new decimal(new int[] { 1, 0, 0, 0 });
			numZnear.ValueChanged += numZnear_ValueChanged;
			labelZfar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			labelZfar.Location = new Point(8, 156);
			labelZfar.Name = "labelZfar";
			labelZfar.Size = new System.Drawing.Size(120, 16);
			labelZfar.TabIndex = 29;
			labelZfar.Text = "Zfar (mm)";
			labelZfar.TextAlign = ContentAlignment.MiddleLeft;
			labelZnear.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			labelZnear.Location = new Point(8, 104);
			labelZnear.Name = "labelZnear";
			labelZnear.Size = new System.Drawing.Size(120, 16);
			labelZnear.TabIndex = 28;
			labelZnear.Text = "Znear (mm)";
			labelZnear.TextAlign = ContentAlignment.MiddleLeft;
			labelZFarRatio.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			labelZFarRatio.Location = new Point(8, 48);
			labelZFarRatio.Name = "labelZFarRatio";
			labelZFarRatio.Size = new System.Drawing.Size(120, 20);
			labelZFarRatio.TabIndex = 27;
			labelZFarRatio.Text = "Ratio";
			labelZFarRatio.TextAlign = ContentAlignment.MiddleLeft;
			numZFarRatio.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			numZFarRatio.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			numZFarRatio.Location = new System.Drawing.Point(8, 76);
			numZFarRatio.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
			numZFarRatio.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numZFarRatio.Name = "numZFarRatio";
			numZFarRatio.Size = new System.Drawing.Size(120, 20);
			numZFarRatio.TabIndex = 26;
			numZFarRatio.Value = new decimal(new int[] { 10000, 0, 0, 0 });
			numZFarRatio.ValueChanged += numZFarRatio_ValueChanged;
			checkDynamic.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			checkDynamic.Location = new Point(8, 24);
			checkDynamic.Name = "checkDynamic";
			checkDynamic.Size = new System.Drawing.Size(120, 16);
			checkDynamic.TabIndex = 0;
			checkDynamic.Text = "Dynamic";
			checkDynamic.Click += checkDynamic_Click;
			m_cbOrtho.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			m_cbOrtho.Location = new Point(8, 344);
			m_cbOrtho.Name = "m_cbOrtho";
			m_cbOrtho.Size = new System.Drawing.Size(138, 24);
			m_cbOrtho.TabIndex = 28;
			m_cbOrtho.Text = "Orthogonal Projection";
			m_cbOrtho.Click += m_cbOrtho_CheckedChanged;
			m_cbCull.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			m_cbCull.Location = new Point(8, 320);
			m_cbCull.Name = "m_cbCull";
			m_cbCull.Size = new System.Drawing.Size(138, 24);
			m_cbCull.TabIndex = 27;
			m_cbCull.Text = "Cull back faces";
			m_cbCull.Click += m_cbCull_CheckedChanged;
			groupBox3.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			groupBox3.Controls.Add(m_buttonSet);
			groupBox3.Controls.Add(comboBoxPercent);
			groupBox3.Location = new Point(8, 379);
			groupBox3.Name = "groupBox3";
			groupBox3.Size = new System.Drawing.Size(136, 81);
			groupBox3.TabIndex = 29;
			groupBox3.TabStop = false;
			groupBox3.Text = "Percent of points";
			comboBoxPercent.FormattingEnabled = true;
			comboBoxPercent.Items.AddRange(new object[] {
				"100.0",
				"50.0",
				"25.0",
				"10.0",
				"1.00",
				"0.1"
			});
			comboBoxPercent.Location = new Point(6, 19);
			comboBoxPercent.Name = "comboBoxPercent";
			comboBoxPercent.Size = new System.Drawing.Size(121, 21);
			comboBoxPercent.TabIndex = 0;
			comboBoxPercent.Text = "100.0";
			m_buttonSet.Location = new Point(28, 46);
			m_buttonSet.Name = "m_buttonSet";
			m_buttonSet.Size = new System.Drawing.Size(75, 23);
			m_buttonSet.TabIndex = 1;
			m_buttonSet.Text = "Set";
			m_buttonSet.UseVisualStyleBackColor = true;
			m_buttonSet.Click += m_buttonSet_Click;
			base.Controls.Add(groupBox3);
			base.Controls.Add(m_cbOrtho);
			base.Controls.Add(m_cbCull);
			base.Controls.Add(groupBox2);
			base.Controls.Add(groupBox1);
			base.Name = "DXCSettingsPage";
			base.Size = new System.Drawing.Size(152, 474);
			groupBox1.ResumeLayout(false);
			groupBox2.ResumeLayout(false);
			numZfar.EndInit();
			numZnear.EndInit();
			numZFarRatio.EndInit();
			groupBox3.ResumeLayout(false);
			ResumeLayout(false);
		}

		private void m_trackPercent_ValueChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				foreach (IDXObject current in m_dxctrl.DXObjects) {
				}
			}
		}

		private void radioWalk_CheckedChanged(object sender, EventArgs e) {
			if (m_dxctrl != null && radioWalk.Checked) {
				m_dxctrl.Mode = EMode.ModeWalk;
			}
		}

		private void radioExamine_CheckedChanged(object sender, EventArgs e) {
			if (m_dxctrl != null && radioExamine.Checked) {
				m_dxctrl.Mode = EMode.ModeExamine;
			}
		}

		private void m_cbCull_CheckedChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				// Unchecked selects CW culling, not no culling.
				m_dxctrl.Scene.BackFaceCullMode = (m_cbCull.Checked ? BFCullMode.CCW : BFCullMode.CW);
				m_dxctrl.SetSceneChanged();
			}
		}

		private void m_cbOrtho_CheckedChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				m_dxctrl.Scene.ProjectionType = (m_cbOrtho.Checked ? ProjectionType.Orthogonal : ProjectionType.Perspective);
				m_dxctrl.SetSceneChanged();
				// The toolbar toggles are mirrored only when ts_pos exists.
				if (m_dxctrl.ts_pos != null) {
					if (m_cbOrtho.Checked) {
						m_dxctrl.tsb_persp.Checked = false;
						m_dxctrl.tsb_ortho.Checked = true;
					} else {
						m_dxctrl.tsb_persp.Checked = true;
						m_dxctrl.tsb_ortho.Checked = false;
					}
				}
			}
		}

		private void numZFarRatio_ValueChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				m_dxctrl.Scene.zfar_ratio = (float)numZFarRatio.Value;
				m_dxctrl.SetSceneChanged();
			}
		}

		private void checkDynamic_Click(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				m_dxctrl.Scene.dynamic_znear = checkDynamic.Checked;
				m_dxctrl.SetSceneChanged();
				checkDynamic_change();
			}
		}

		private void numZnear_ValueChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				m_dxctrl.Scene.znear = (float)numZnear.Value;
				m_dxctrl.SetSceneChanged();
			}
		}

		private void numZfar_ValueChanged(object sender, EventArgs e) {
			if (m_dxctrl != null) {
				m_dxctrl.Scene.zfar = (float)numZfar.Value;
				m_dxctrl.SetSceneChanged();
			}
		}

		private void m_buttonSet_Click(object sender, EventArgs e) {
			if (PToSow != null) {
				Cursor current = Cursor;
				Cursor = Cursors.WaitCursor;
				try {
					try {
						// Parse or delegate failures are swallowed, so invalid text does nothing,
						// and the finally restores the cursor either way.
						PToSow(norlania.lib.math.InvDouble.Parse(comboBoxPercent.Text));
					} catch {
					}
				} finally {
					Cursor = current;
				}
			}
		}
	}
}
