/*
 * Import dialog that shows a file name and lets the user pick a length unit with radio buttons.
 * Each button's CheckedChanged handler stores its UNITS member, cast to int, in a single field.
 * The caller reads use_units after the dialog closes. "use default" (AUTO) is preselected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.dx.DxControl
{
  /// <summary>
  /// unit dialog
  /// </summary>
  public class UnitsDlg : System.Windows.Forms.Form
  {
    private System.ComponentModel.Container components;
    private System.Windows.Forms.Label filename;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radio_auto;
    private System.Windows.Forms.RadioButton radio_um;
    private System.Windows.Forms.RadioButton radio_mm;
    private System.Windows.Forms.RadioButton radio_m;
    private System.Windows.Forms.RadioButton radio_in;
    private System.Windows.Forms.RadioButton radio_ft;
    private System.Windows.Forms.Button button_close;

    /// <summary>
    /// Holds a UNITS member cast to int.
    /// </summary>
    private int unit;

    public UnitsDlg(string s)
    {
      InitializeComponent();
      filename.Text = "File: "+s;
      // radio_auto is checked in InitializeComponent before its handler is attached, so no event
      // sets this field and it must be set here.
      unit = (int) UNITS.AUTO;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.filename = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radio_auto = new System.Windows.Forms.RadioButton();
            this.radio_um = new System.Windows.Forms.RadioButton();
            this.radio_mm = new System.Windows.Forms.RadioButton();
            this.radio_m = new System.Windows.Forms.RadioButton();
            this.radio_in = new System.Windows.Forms.RadioButton();
            this.radio_ft = new System.Windows.Forms.RadioButton();
            this.button_close = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // filename
            // 
            this.filename.Location = new System.Drawing.Point(16, 8);
            this.filename.Name = "filename";
            this.filename.Size = new System.Drawing.Size(248, 40);
            this.filename.TabIndex = 1;
            this.filename.Text = "File: ";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radio_auto);
            this.groupBox1.Controls.Add(this.radio_um);
            this.groupBox1.Controls.Add(this.radio_mm);
            this.groupBox1.Controls.Add(this.radio_m);
            this.groupBox1.Controls.Add(this.radio_in);
            this.groupBox1.Controls.Add(this.radio_ft);
            this.groupBox1.Location = new System.Drawing.Point(9, 56);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(256, 112);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select  unit";
            // 
            // radio_auto
            // 
            this.radio_auto.Checked = true;
            this.radio_auto.Location = new System.Drawing.Point(8, 16);
            this.radio_auto.Name = "radio_auto";
            this.radio_auto.Size = new System.Drawing.Size(112, 24);
            this.radio_auto.TabIndex = 2;
            this.radio_auto.TabStop = true;
            this.radio_auto.Text = "use default";
            this.radio_auto.CheckedChanged += new System.EventHandler(this.radio_auto_CheckedChanged);
            // 
            // radio_um
            // 
            this.radio_um.Location = new System.Drawing.Point(8, 48);
            this.radio_um.Name = "radio_um";
            this.radio_um.Size = new System.Drawing.Size(112, 24);
            this.radio_um.TabIndex = 3;
            this.radio_um.Text = "micrometer (um)";
            this.radio_um.CheckedChanged += new System.EventHandler(this.radio_um_CheckedChanged);
            // 
            // radio_mm
            // 
            this.radio_mm.Location = new System.Drawing.Point(8, 80);
            this.radio_mm.Name = "radio_mm";
            this.radio_mm.Size = new System.Drawing.Size(112, 24);
            this.radio_mm.TabIndex = 4;
            this.radio_mm.Text = "millimeter (mm)";
            this.radio_mm.CheckedChanged += new System.EventHandler(this.radio_mm_CheckedChanged);
            // 
            // radio_m
            // 
            this.radio_m.Location = new System.Drawing.Point(168, 16);
            this.radio_m.Name = "radio_m";
            this.radio_m.Size = new System.Drawing.Size(80, 24);
            this.radio_m.TabIndex = 5;
            this.radio_m.Text = "meter (m)";
            this.radio_m.CheckedChanged += new System.EventHandler(this.radio_m_CheckedChanged);
            // 
            // radio_in
            // 
            this.radio_in.Location = new System.Drawing.Point(168, 48);
            this.radio_in.Name = "radio_in";
            this.radio_in.Size = new System.Drawing.Size(80, 24);
            this.radio_in.TabIndex = 6;
            this.radio_in.Text = "inch (in)";
            this.radio_in.CheckedChanged += new System.EventHandler(this.radio_in_CheckedChanged);
            // 
            // radio_ft
            // 
            this.radio_ft.Location = new System.Drawing.Point(168, 80);
            this.radio_ft.Name = "radio_ft";
            this.radio_ft.Size = new System.Drawing.Size(80, 24);
            this.radio_ft.TabIndex = 7;
            this.radio_ft.Text = "foot (ft)";
            this.radio_ft.CheckedChanged += new System.EventHandler(this.radio_ft_CheckedChanged);
            // 
            // button_close
            // 
            this.button_close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_close.Location = new System.Drawing.Point(101, 176);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(72, 24);
            this.button_close.TabIndex = 8;
            this.button_close.Text = "OK";
            // 
            // UnitsDlg
            // 
            this.AcceptButton = this.button_close;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(274, 207);
            this.ControlBox = false;
            this.Controls.Add(this.filename);
            this.Controls.Add(this.button_close);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnitsDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import settings";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    private void radio_auto_CheckedChanged(object sender, System.EventArgs e)
    {
      // CheckedChanged fires on the button losing the check as well as the one gaining it, so only
      // the button now checked writes the field.
      if (radio_auto.Checked)
      {
        unit = (int) UNITS.AUTO;
      }
    }

    private void radio_um_CheckedChanged(object sender, System.EventArgs e)
    {
      if (radio_um.Checked)
      {
        unit = (int) UNITS.UM;
      }
    }

    private void radio_mm_CheckedChanged(object sender, System.EventArgs e)
    {
      if (radio_mm.Checked)
      {
        unit = (int) UNITS.MM;
      }
    }

    private void radio_m_CheckedChanged(object sender, System.EventArgs e)
    {
      if (radio_m.Checked)
      {
        unit = (int) UNITS.M;
      }
    }

    private void radio_in_CheckedChanged(object sender, System.EventArgs e)
    {
      if (radio_in.Checked)
      {
        unit = (int) UNITS.IN;
      }
    }

    private void radio_ft_CheckedChanged(object sender, System.EventArgs e)
    {
      if (radio_ft.Checked)
      {
        unit = (int) UNITS.FT;
      }
    }
    /// <summary>
    /// Cast back to UNITS, this value can go to UNITSHelper.GetUnitValue: MM gives 1000 and IN
    /// gives 25400, while AUTO gives the caller's default.
    /// </summary>
    public int use_units
    {
      get { return unit; }
    }
  }
}
