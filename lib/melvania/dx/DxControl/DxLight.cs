/*
 * Live editor for the scene's lighting: three 0–255 track bars, each paired with a numeric box,
 * set the ambient, diffuse and specular values of every light in the scene at once. Each change is
 * written to the lights straight away, and then m_dxCtrl.SetSceneChanged is called. A numeric box
 * change moves its track bar and then calls that bar's scroll handler with a null sender. The
 * constructor keeps the first light's values so that Cancel can restore them, and OK only closes
 * the form because the edits are already applied.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.dx.DxControl
{
  /// <summary>
  /// Dialog for adjusting the scene lights.
  /// </summary>
  public class DxLight : System.Windows.Forms.Form
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components;
    private System.Windows.Forms.TrackBar trackAmbient;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TrackBar trackDiffuse;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TrackBar trackSpecular;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// The control whose Scene.Lights every handler reads and writes; it is set once in the
    /// constructor and never replaced.
    /// </summary>
    DXControl m_dxCtrl;
    /// <summary>
    /// m_Ambient, m_Diffuse and m_Specular hold the first light's values from when the dialog
    /// opened, and btnCancel_Click restores them; they stay 0 when the scene has no lights.
    /// </summary>
    int	     m_Ambient;
    int			 m_Diffuse;
    private System.Windows.Forms.NumericUpDown numAmbient;
    private System.Windows.Forms.NumericUpDown numDiffuse;
    private System.Windows.Forms.NumericUpDown numSpecular;
    int			m_Specular;

    public DxLight(DXControl dx)
    {
       InitializeComponent();
       m_dxCtrl = dx;

       // With no lights there is nothing to read, so the track bars keep their designer value of
       // 0.
       if (m_dxCtrl.Scene.Lights.Count > 0)
	      {
         Light li   = m_dxCtrl.Scene.Lights[0] as Light;
	        m_Ambient  = li.Ambient;
	        m_Diffuse  = li.Diffuse;
	        m_Specular = li.Specular;
	        trackAmbient.Value  = m_Ambient;
	        trackDiffuse.Value  = m_Diffuse;
	        trackSpecular.Value = m_Specular;
	      }
	    		
	    		
          // Each Maximum is set before its Value, because the default maximum of 100 would reject
          // values such as 200. Any change to Value raises ValueChanged, which pushes that value
          // to every light, so all lights take the first light's values on open.
          numAmbient.Minimum =  trackAmbient.Minimum;
          numAmbient.Maximum =  trackAmbient.Maximum;
          numAmbient.Value   =  trackAmbient.Value;

          numDiffuse.Minimum =  trackDiffuse.Minimum;
          numDiffuse.Maximum =  trackDiffuse.Maximum;
          numDiffuse.Value   =  trackDiffuse.Value;

          numSpecular.Minimum =  trackSpecular.Minimum;
          numSpecular.Maximum =  trackSpecular.Maximum;
          numSpecular.Value   =  trackSpecular.Value;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if(disposing)
      {
        if(components != null)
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
            this.trackAmbient = new System.Windows.Forms.TrackBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.trackSpecular = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.trackDiffuse = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.numAmbient = new System.Windows.Forms.NumericUpDown();
            this.numDiffuse = new System.Windows.Forms.NumericUpDown();
            this.numSpecular = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.trackAmbient)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackSpecular)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDiffuse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAmbient)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDiffuse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSpecular)).BeginInit();
            this.SuspendLayout();
            // 
            // trackAmbient
            // 
            this.trackAmbient.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackAmbient.Location = new System.Drawing.Point(16, 48);
            this.trackAmbient.Maximum = 255;
            this.trackAmbient.Name = "trackAmbient";
            this.trackAmbient.Size = new System.Drawing.Size(328, 42);
            this.trackAmbient.TabIndex = 0;
            this.trackAmbient.TickFrequency = 5;
            this.trackAmbient.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackAmbient.Scroll += new System.EventHandler(this.trackAmbient_Scroll);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.numSpecular);
            this.panel1.Controls.Add(this.numDiffuse);
            this.panel1.Controls.Add(this.numAmbient);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.trackSpecular);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.trackDiffuse);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.trackAmbient);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 319);
            this.panel1.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(264, 280);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(176, 280);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 192);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Specular:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // trackSpecular
            // 
            this.trackSpecular.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackSpecular.Location = new System.Drawing.Point(16, 224);
            this.trackSpecular.Maximum = 255;
            this.trackSpecular.Name = "trackSpecular";
            this.trackSpecular.Size = new System.Drawing.Size(328, 42);
            this.trackSpecular.TabIndex = 4;
            this.trackSpecular.TickFrequency = 5;
            this.trackSpecular.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackSpecular.Scroll += new System.EventHandler(this.trackSpecular_Scroll);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Diffuse:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // trackDiffuse
            // 
            this.trackDiffuse.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackDiffuse.Location = new System.Drawing.Point(16, 136);
            this.trackDiffuse.Maximum = 255;
            this.trackDiffuse.Name = "trackDiffuse";
            this.trackDiffuse.Size = new System.Drawing.Size(328, 42);
            this.trackDiffuse.TabIndex = 2;
            this.trackDiffuse.TickFrequency = 5;
            this.trackDiffuse.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackDiffuse.Scroll += new System.EventHandler(this.trackDiffuse_Scroll);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Ambient:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numAmbient
            // 
            this.numAmbient.Location = new System.Drawing.Point(96, 16);
            this.numAmbient.Name = "numAmbient";
            this.numAmbient.Size = new System.Drawing.Size(56, 20);
            this.numAmbient.TabIndex = 8;
            this.numAmbient.ValueChanged += new System.EventHandler(this.numAmbient_ValueChanged);
            // 
            // numDiffuse
            // 
            this.numDiffuse.Location = new System.Drawing.Point(96, 104);
            this.numDiffuse.Name = "numDiffuse";
            this.numDiffuse.Size = new System.Drawing.Size(56, 20);
            this.numDiffuse.TabIndex = 9;
            this.numDiffuse.ValueChanged += new System.EventHandler(this.numDiffuse_ValueChanged);
            // 
            // numSpecular
            // 
            this.numSpecular.Location = new System.Drawing.Point(96, 192);
            this.numSpecular.Name = "numSpecular";
            this.numSpecular.Size = new System.Drawing.Size(56, 20);
            this.numSpecular.TabIndex = 10;
            this.numSpecular.ValueChanged += new System.EventHandler(this.numSpecular_ValueChanged);
            // 
            // DxLight
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 319);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DxLight";
            this.Text = "Light";
            ((System.ComponentModel.ISupportInitialize)(this.trackAmbient)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackSpecular)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDiffuse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAmbient)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDiffuse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSpecular)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void trackAmbient_Scroll(object sender, System.EventArgs e)
        {
        foreach(Light li in m_dxCtrl.Scene.Lights)
        {
          li.Ambient = trackAmbient.Value;
        }

        // A null sender means numAmbient_ValueChanged made the call, so the box already holds this
        // value and is not set again.
        if (sender != null)
          numAmbient.Value = trackAmbient.Value;

        m_dxCtrl.SetSceneChanged();
    }

    private void trackDiffuse_Scroll(object sender, System.EventArgs e)
    {
        foreach(Light li in m_dxCtrl.Scene.Lights)
        {
          li.Diffuse = trackDiffuse.Value;
        }

        if (sender != null)
          numDiffuse.Value = trackDiffuse.Value;

        m_dxCtrl.SetSceneChanged();
    }

    private void trackSpecular_Scroll(object sender, System.EventArgs e)
    {
        foreach(Light li in m_dxCtrl.Scene.Lights)
        {
          li.Specular = trackSpecular.Value;
        }

        if (sender != null)
          numSpecular.Value = trackSpecular.Value;

        m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// Writes the opening values back to every light, including lights that started with other
    /// values.
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
        foreach(Light li in m_dxCtrl.Scene.Lights)
	       {
          li.Ambient  = m_Ambient;
	         li.Diffuse  = m_Diffuse;
	         li.Specular = m_Specular;
	  }
       m_dxCtrl.SetSceneChanged();
    }

    private void numAmbient_ValueChanged(object sender, System.EventArgs e)
    {
	 // The box range copies the bar's 0–255 range and the box shows whole numbers, so the cast
	 // gives a valid bar value, for example 128m becomes 128.
	 trackAmbient.Value = (int) numAmbient.Value;
	 this.trackAmbient_Scroll(null, e);
    }

    private void numDiffuse_ValueChanged(object sender, System.EventArgs e)
    {
	 trackDiffuse.Value = (int) numDiffuse.Value;
	 this.trackDiffuse_Scroll(null, e);
    }

    private void numSpecular_ValueChanged(object sender, System.EventArgs e)
    {
	 trackSpecular.Value = (int) numSpecular.Value;
	 this.trackSpecular_Scroll(null, e);
    }

  }
}
