/*
 * A base form for dialogs that validate text fields, giving them a status bar for messages and a
 * tooltip for marking labels. A subclass calls CheckInput on a text box, which trims the text,
 * writes any failure reason to the status bar and focuses the box. RenderValue colours a label
 * with one of the shared static colours. ILLEGAL_CHARS is a ready-made character set that can be
 * passed to CheckInput.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace QuabeVel
{
	/// <summary>
	/// Summary description for GenericRalvivikDialog.
	/// </summary>
	public class GenericRalvivikDialog : System.Windows.Forms.Form
	{
		public const string ILLEGAL_CHARS = "<>\\/;[]*?|\"':";
		/// <summary>
		/// Both colours are public static and not readonly, so changing one affects RenderValue in
		/// every dialog.
		/// </summary>
		public static Color ccolorGood = Color.FromKnownColor(KnownColor.Highlight);
		public static Color ccolorBad = Color.Red;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusBar statusBar1;
	
		protected System.Windows.Forms.ToolTip toolTip1;
		public GenericRalvivikDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 251);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(292, 22);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 0;
			// 
			// GenericRalvivikDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.statusBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "GenericRalvivikDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "GenericRalvivikDialog";
			this.ResumeLayout(false);

		}
		#endregion


		//checkvalue 
		protected bool CheckInput( TextBox inBox, string fieldName, out string sName, string illegalChars )
		{
			// Only trailing whitespace is trimmed, so "  ab  " becomes "  ab", while
			// whitespace-only text becomes empty and fails. sName holds the trimmed text even when
			// the check fails.
			sName = inBox.Text == null ? "" : inBox.Text.TrimEnd();
			if ( sName.Equals("") ) { // check for empties
				StatusText = string.Format("Empty {0} entered", fieldName );
				inBox.Focus();
				return false;
			}
			// A null set skips the character check, so only emptiness is tested.
			if ( illegalChars != null ) {
				char[] illegalChs = illegalChars.ToCharArray();
				if ( sName.IndexOfAny(illegalChs) >= 0 ) {//illegal chars check
					StatusText = string.Format("Illegal characters in {0}", fieldName );
					inBox.Focus();
					return false;
				}
			}
			return true;
		}

		public string StatusText
		{
			get {
				return statusBar1.Text;
			}
			set {
				statusBar1.Text = value;
			}
		}

		/// <summary>
		/// This is write-only and shares the same status bar as StatusText, with no separate error
		/// styling.
		/// </summary>
		public string ErrorStatusText
		{
			set {
				statusBar1.Text = value;
			}
		}

		/// <summary>
		/// Render the value as error or good state
		/// </summary>
		protected void RenderValue( Label l, bool isGood, string errStatus, string errTip )
		{
			// A good value also clears any earlier error tooltip from the label.
			if ( isGood ) {
				l.ForeColor = GenericRalvivikDialog.ccolorGood;
				toolTip1.SetToolTip(l, null );
			} else {
				l.ForeColor = GenericRalvivikDialog.ccolorBad;
				toolTip1.SetToolTip(l, errTip );
			}
		}
	}
}
