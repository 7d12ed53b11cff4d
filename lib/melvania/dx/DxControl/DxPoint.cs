using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.dx.DxControl {
   /// <summary>
   /// Dialog that edits the point render state of the given control's scene live; Cancel puts back
   /// the values read on opening.
   /// </summary>
   public class DxPoint : System.Windows.Forms.Form {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;
      private System.Windows.Forms.GroupBox groupBox1;
      private System.Windows.Forms.CheckBox checkPtScale;
      private System.Windows.Forms.Label labelScaleA;
      private System.Windows.Forms.TextBox textScaleA;
      private System.Windows.Forms.TextBox textScaleB;
      private System.Windows.Forms.Label labelScaleB;
      private System.Windows.Forms.TextBox textScaleC;
      private System.Windows.Forms.Label labelScaleC;
      private System.Windows.Forms.TextBox textPtSize;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Button btnOK;
      private System.Windows.Forms.Button btnCancel;
      /// <summary>
      /// The control whose scene every handler reads and writes. The dialog keeps a reference to it
      /// but never disposes it.
      /// </summary>
      DXControl m_dxCtrl;
      /// <summary>
      /// Values captured on opening, read only by btnCancel_Click.
      /// </summary>
      float m_ScaleA, m_ScaleB, m_ScaleC, m_PtSize;
      /// <summary>
      /// This belongs to the opening snapshot as well and is restored by btnCancel_Click.
      /// </summary>
      bool m_UseShaders;
      private System.Windows.Forms.CheckBox m_cbVShaders;
      /// <summary>
      /// This holds the PointScaleEnable value read on opening, kept alongside the m_ fields and
      /// restored on Cancel.
      /// </summary>
      bool ScaleEnable;

      /// <summary>
      /// The snapshot must come before UpdateScaleEnable, because filling the text boxes raises
      /// TextChanged, which writes the parsed text back into the render state.
      /// </summary>
      public DxPoint( DXControl dx ) {
         // The controls must exist before anything below touches them, because every control field
         // is null until this call.
         InitializeComponent();
         // This must be set before UpdateScaleEnable, which reaches the render state through it.
         m_dxCtrl = dx;

         m_ScaleA = m_dxCtrl.Scene.Renderer.RenderState.PointScaleA;
         m_ScaleB = m_dxCtrl.Scene.Renderer.RenderState.PointScaleB;
         m_ScaleC = m_dxCtrl.Scene.Renderer.RenderState.PointScaleC;
         m_PtSize = m_dxCtrl.Scene.Renderer.RenderState.PointSize;
         ScaleEnable = m_dxCtrl.Scene.Renderer.RenderState.PointScaleEnable;
         m_UseShaders = m_dxCtrl.Scene.UseShaders;

         // Setting Checked from code raises no Click, so the render state is not written here.
         checkPtScale.Checked = m_dxCtrl.Scene.Renderer.RenderState.PointScaleEnable;
         // The boxes start empty, so each text assigned here differs and raises TextChanged. That
         // handler parses the text, writes it back to the render state and marks the scene
         // changed.
         UpdateScaleEnable();
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing ) {
         // components is never assigned by InitializeComponent, so it stays null and the check
         // keeps Dispose from failing.
         if ( disposing ) {
            if (components != null) {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

		#region Windows Form Designer generated code
      //**********************************************************
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         this.groupBox1 = new System.Windows.Forms.GroupBox();
         this.textScaleC = new System.Windows.Forms.TextBox();
         this.labelScaleC = new System.Windows.Forms.Label();
         this.textScaleB = new System.Windows.Forms.TextBox();
         this.labelScaleB = new System.Windows.Forms.Label();
         this.textScaleA = new System.Windows.Forms.TextBox();
         this.labelScaleA = new System.Windows.Forms.Label();
         this.checkPtScale = new System.Windows.Forms.CheckBox();
         this.textPtSize = new System.Windows.Forms.TextBox();
         this.label1 = new System.Windows.Forms.Label();
         this.btnOK = new System.Windows.Forms.Button();
         this.btnCancel = new System.Windows.Forms.Button();
         this.m_cbVShaders = new System.Windows.Forms.CheckBox();
         this.groupBox1.SuspendLayout();
         this.SuspendLayout();
         // 
         // groupBox1
         // 
         this.groupBox1.Controls.Add(this.textScaleC);
         this.groupBox1.Controls.Add(this.labelScaleC);
         this.groupBox1.Controls.Add(this.textScaleB);
         this.groupBox1.Controls.Add(this.labelScaleB);
         this.groupBox1.Controls.Add(this.textScaleA);
         this.groupBox1.Controls.Add(this.labelScaleA);
         this.groupBox1.Controls.Add(this.checkPtScale);
         this.groupBox1.Location = new System.Drawing.Point(8, 8);
         this.groupBox1.Name = "groupBox1";
         this.groupBox1.Size = new System.Drawing.Size(240, 160);
         this.groupBox1.TabIndex = 0;
         this.groupBox1.TabStop = false;
         this.groupBox1.Text = "Point Scale";
         // 
         // textScaleC
         // 
         this.textScaleC.Location = new System.Drawing.Point(128, 120);
         this.textScaleC.Name = "textScaleC";
         this.textScaleC.Size = new System.Drawing.Size(96, 20);
         this.textScaleC.TabIndex = 7;
         this.textScaleC.Text = "";
         this.textScaleC.TextChanged += new System.EventHandler(this.textScaleC_TextChanged);
         // 
         // labelScaleC
         // 
         this.labelScaleC.Location = new System.Drawing.Point(24, 120);
         this.labelScaleC.Name = "labelScaleC";
         this.labelScaleC.Size = new System.Drawing.Size(88, 20);
         this.labelScaleC.TabIndex = 6;
         this.labelScaleC.Text = "ScaleC";
         this.labelScaleC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // textScaleB
         // 
         this.textScaleB.Location = new System.Drawing.Point(128, 88);
         this.textScaleB.Name = "textScaleB";
         this.textScaleB.Size = new System.Drawing.Size(96, 20);
         this.textScaleB.TabIndex = 5;
         this.textScaleB.Text = "";
         this.textScaleB.TextChanged += new System.EventHandler(this.textScaleB_TextChanged);
         // 
         // labelScaleB
         // 
         this.labelScaleB.Location = new System.Drawing.Point(24, 88);
         this.labelScaleB.Name = "labelScaleB";
         this.labelScaleB.Size = new System.Drawing.Size(88, 20);
         this.labelScaleB.TabIndex = 4;
         this.labelScaleB.Text = "ScaleB";
         this.labelScaleB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // textScaleA
         // 
         this.textScaleA.Location = new System.Drawing.Point(128, 56);
         this.textScaleA.Name = "textScaleA";
         this.textScaleA.Size = new System.Drawing.Size(96, 20);
         this.textScaleA.TabIndex = 3;
         this.textScaleA.Text = "";
         this.textScaleA.TextChanged += new System.EventHandler(this.textScaleA_TextChanged);
         // 
         // labelScaleA
         // 
         this.labelScaleA.Location = new System.Drawing.Point(24, 56);
         this.labelScaleA.Name = "labelScaleA";
         this.labelScaleA.Size = new System.Drawing.Size(88, 20);
         this.labelScaleA.TabIndex = 2;
         this.labelScaleA.Text = "ScaleA";
         this.labelScaleA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // checkPtScale
         // 
         this.checkPtScale.Location = new System.Drawing.Point(24, 24);
         this.checkPtScale.Name = "checkPtScale";
         this.checkPtScale.Size = new System.Drawing.Size(88, 24);
         this.checkPtScale.TabIndex = 0;
         this.checkPtScale.Text = "Enable";
         this.checkPtScale.Click += new System.EventHandler(this.checkPtScale_Click);
         // 
         // textPtSize
         // 
         this.textPtSize.Location = new System.Drawing.Point(136, 184);
         this.textPtSize.Name = "textPtSize";
         this.textPtSize.Size = new System.Drawing.Size(96, 20);
         this.textPtSize.TabIndex = 9;
         this.textPtSize.Text = "";
         this.textPtSize.TextChanged += new System.EventHandler(this.textPtSize_TextChanged);
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(32, 184);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(88, 20);
         this.label1.TabIndex = 8;
         this.label1.Text = "Point size";
         this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // btnOK
         // 
         this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.btnOK.Location = new System.Drawing.Point(64, 256);
         this.btnOK.Name = "btnOK";
         this.btnOK.TabIndex = 10;
         this.btnOK.Text = "OK";
         // 
         // btnCancel
         // 
         this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.btnCancel.Location = new System.Drawing.Point(160, 256);
         this.btnCancel.Name = "btnCancel";
         this.btnCancel.TabIndex = 11;
         this.btnCancel.Text = "Cancel";
         this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
         // 
         // m_cbVShaders
         // 
         this.m_cbVShaders.Location = new System.Drawing.Point(16, 224);
         this.m_cbVShaders.Name = "m_cbVShaders";
         this.m_cbVShaders.Size = new System.Drawing.Size(232, 24);
         this.m_cbVShaders.TabIndex = 12;
         this.m_cbVShaders.Text = "Enable Vertex Shaders";
         this.m_cbVShaders.CheckedChanged += new System.EventHandler(this.m_cbVShaders_CheckedChanged);
         // 
         // DxPoint
         // 
         this.AcceptButton = this.btnOK;
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.CancelButton = this.btnCancel;
         this.ClientSize = new System.Drawing.Size(258, 290);
         this.ControlBox = false;
         this.Controls.Add(this.m_cbVShaders);
         this.Controls.Add(this.btnCancel);
         this.Controls.Add(this.btnOK);
         this.Controls.Add(this.textPtSize);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.groupBox1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.Name = "DxPoint";
         this.Text = "Point";
         this.groupBox1.ResumeLayout(false);
         this.ResumeLayout(false);

      }
		#endregion

      /// <summary>
      /// The factor boxes are enabled only while scaling is on, then every box is reloaded from the
      /// render state.
      /// </summary>
      private void UpdateScaleEnable() {
         textScaleA.Enabled = checkPtScale.Checked;
         textScaleB.Enabled = checkPtScale.Checked;
         textScaleC.Enabled = checkPtScale.Checked;
         labelScaleA.Enabled = checkPtScale.Checked;
         labelScaleB.Enabled = checkPtScale.Checked;
         labelScaleC.Enabled = checkPtScale.Checked;
         // A TextBox raises TextChanged only when the new text differs from the old. After the
         // first fill, reloading usually writes nothing back.
         textPtSize.Text = m_dxCtrl.Scene.Renderer.RenderState.PointSize.ToString();
         textScaleA.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleA.ToString();
         textScaleB.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleB.ToString();
         textScaleC.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleC.ToString();
         // CheckedChanged fires only if this changes the box. For example, when UseShaders is true
         // and the box still holds its default false, the handler writes true back and marks the
         // scene changed.
         m_cbVShaders.Checked = m_dxCtrl.Scene.UseShaders;
      }

      private void checkPtScale_Click(object sender, System.EventArgs e) {
         // With the default AutoCheck, the box has already toggled before Click is raised, so
         // Checked holds the new state.
         m_dxCtrl.Scene.Renderer.RenderState.PointScaleEnable = checkPtScale.Checked;
         // This enables or disables the three factor boxes to match the new state.
         UpdateScaleEnable();
      }

      /// <summary>
      /// Each keystroke is applied at once. Text that does not parse, such as an empty box or a
      /// lone "-", is replaced by the current value. That assignment raises TextChanged again, and
      /// the new text then parses. Parsing follows the current culture.
      /// </summary>
      private void textScaleA_TextChanged(object sender, System.EventArgs e) {
         try {
            m_dxCtrl.Scene.Renderer.RenderState.PointScaleA = float.Parse( textScaleA.Text );
            // The scene is marked changed only after a successful parse. For example, if the box
            // holds "1" and is cleared to "", Parse throws, the text is reset to "1", and that
            // second TextChanged parses 1.
            m_dxCtrl.SetSceneChanged();
         } catch ( System.Exception ) {
            textScaleA.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleA.ToString();
         }
      }

      private void textScaleB_TextChanged(object sender, System.EventArgs e) {
         try {
            // This follows the same parse-or-restore steps as textScaleA_TextChanged, applied to
            // PointScaleB.
            m_dxCtrl.Scene.Renderer.RenderState.PointScaleB = float.Parse( textScaleB.Text );
            m_dxCtrl.SetSceneChanged();
         } catch ( System.Exception ) {
            textScaleB.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleB.ToString();
         }
      }

      private void textScaleC_TextChanged(object sender, System.EventArgs e) {
         try {
            // This follows the same parse-or-restore steps as textScaleA_TextChanged, applied to
            // PointScaleC.
            m_dxCtrl.Scene.Renderer.RenderState.PointScaleC = float.Parse( textScaleC.Text );
            m_dxCtrl.SetSceneChanged();
         } catch ( System.Exception ) {
            textScaleC.Text = m_dxCtrl.Scene.Renderer.RenderState.PointScaleC.ToString();
         }
      }

      private void textPtSize_TextChanged(object sender, System.EventArgs e) {
         try {
            // Point size sits outside the group box and is not touched by UpdateScaleEnable, so it
            // stays editable while scaling is off.
            m_dxCtrl.Scene.Renderer.RenderState.PointSize = float.Parse( textPtSize.Text );
            m_dxCtrl.SetSceneChanged();
         } catch ( System.Exception ) {
            textPtSize.Text = m_dxCtrl.Scene.Renderer.RenderState.PointSize.ToString();
         }
      }

      /// <summary>
      /// Puts back the values read when the dialog opened. Escape also ends here, since this button
      /// is the CancelButton.
      /// </summary>
      private void btnCancel_Click(object sender, System.EventArgs e) {
         // These are written straight into the render state and the form then closes with
         // DialogResult.Cancel. The boxes are not refreshed because the dialog is going away.
         m_dxCtrl.Scene.Renderer.RenderState.PointScaleA = m_ScaleA;
         m_dxCtrl.Scene.Renderer.RenderState.PointScaleB = m_ScaleB;
         m_dxCtrl.Scene.Renderer.RenderState.PointScaleC = m_ScaleC;
         m_dxCtrl.Scene.Renderer.RenderState.PointSize = m_PtSize;
         m_dxCtrl.Scene.Renderer.RenderState.PointScaleEnable = ScaleEnable;
         // This assignment is outside any try, so an exception from the UseShaders setter leaves
         // this handler, unlike in m_cbVShaders_CheckedChanged.
         m_dxCtrl.Scene.UseShaders = m_UseShaders;
      }

      /// <summary>
      /// A failure is only logged, and the check box keeps its new state.
      /// </summary>
      private void m_cbVShaders_CheckedChanged(object sender, System.EventArgs e) {
         try {
            m_dxCtrl.Scene.UseShaders = m_cbVShaders.Checked;
            // This runs only if the setter returned without throwing.
            m_dxCtrl.SetSceneChanged();
         } catch ( System.Exception e2 ) {
            lib.Gen.LogWin.TraceError( e2 );
         }
      }
   }
}
