/*
 * Shows a modal dialog with a caption, a label and a textbox, and returns the typed text on OK or
 * null on Cancel. PromptDialog builds a form, clears the static result and shows it modally;
 * OK_Click copies the textbox text into that static result before the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

// The Prompt class provides a static method that can be used
// to display a simple dialog containing a label, a textbox and
// Cancel/OK buttons.
namespace melvania.lib.Winc
{
public class Prompt : System.Windows.Forms.Form
{

  private System.ComponentModel.Container components = null;
  private System.Windows.Forms.Button Cancel;
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.TextBox textBox1;
  private System.Windows.Forms.Button OK;
  /// <summary>
  /// Static so the text outlives the form, which disposes itself when closed.
  /// </summary>
  private static string resultText;

  private Prompt(string caption, string label, string initext)
  {
    InitializeComponent();
    Text = caption;
    label1.Text = label;
    textBox1.Text = initext;
  }

  protected override void Dispose(bool bdisp)
  {
    if (bdisp && (components != null)) components.Dispose();
    base.Dispose(bdisp);
  }

  private void InitializeComponent()
  {
    Cancel  = new System.Windows.Forms.Button();
    textBox1 = new System.Windows.Forms.TextBox();
    label1  = new System.Windows.Forms.Label();
    OK     = new System.Windows.Forms.Button();
    SuspendLayout();
    Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    Cancel.Location  = new System.Drawing.Point(147, 80);
    Cancel.Name    = "Cancel";
    Cancel.TabIndex = 3;
    Cancel.Text    = "Cancel";
    textBox1.Location  = new System.Drawing.Point(14, 48);
    textBox1.Name    = "textBox1";
    textBox1.Size    = new System.Drawing.Size(208, 20);
    textBox1.TabIndex  = 0;
    textBox1.Text = "";
    label1.Location  = new System.Drawing.Point(14, 16);
    label1.Name    = "label1";
    label1.Size    = new System.Drawing.Size(208, 24);
    label1.TabIndex  = 2;
    OK.DialogResult = System.Windows.Forms.DialogResult.OK;
    OK.Location    = new System.Drawing.Point(14, 80);
    OK.Name      = "OK";
    OK.TabIndex   = 1;
    OK.Text      = "OK";
    OK.Click     += new System.EventHandler(OK_Click);
    AcceptButton  = OK;
    AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    CancelButton  = Cancel;
    ClientSize    = new System.Drawing.Size(236, 113);
    Controls.AddRange(new System.Windows.Forms.Control[] {Cancel,label1,textBox1,OK});
    FormBorderStyle   = FormBorderStyle.Fixed3D;
    MaximizeBox   = false;
    MinimizeBox   = false;
    Name       = "Prompt";
    ShowInTaskbar   = false;
    ResumeLayout(false);
  }

  protected override void OnClosed(EventArgs e)
  { // we're done & can release now
    // Modal forms are not disposed on close by default, so the form releases itself here.
    Dispose();
  }

  private void OK_Click(object sender, EventArgs e)
  {
    // Read here, before closing disposes the textbox.
    resultText = textBox1.Text;
    DialogResult = System.Windows.Forms.DialogResult.OK;
  }

  public static string PromptDialog(System.Windows.Forms.Form parent, string capt, string label) {
   return PromptDialog(parent,capt,label,"");
  }
  
  public static string PromptDialog(System.Windows.Forms.Form parent, string capt, string label, string initext)
  {
    Prompt pr  = new Prompt(capt, label, initext);
    // Cleared so a previous call's text never carries over.
    resultText  = null;
    if (pr.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
      return resultText;
    else
      return null;
  }

}

}
