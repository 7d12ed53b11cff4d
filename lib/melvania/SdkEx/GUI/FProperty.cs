/*
 * Shows one object in a property grid on a fixed dialog whose OK and Cancel buttons set the form's
 * DialogResult. Callers set EdtObject to the object to show and may call Enlarge to make room for
 * more rows.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.SdkEx.GUI
{
	public class FProperty : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid m_propertyGrid;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.ComponentModel.Container components = null;

		public FProperty()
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
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_propertyGrid
			// 
			this.m_propertyGrid.CommandsVisibleIfAvailable = true;
			this.m_propertyGrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_propertyGrid.HelpVisible = false;
			this.m_propertyGrid.LargeButtons = false;
			this.m_propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_propertyGrid.Name = "m_propertyGrid";
			this.m_propertyGrid.Size = new System.Drawing.Size(240, 88);
			this.m_propertyGrid.TabIndex = 0;
			this.m_propertyGrid.Text = "PropertyGrid";
			this.m_propertyGrid.ToolbarVisible = false;
			this.m_propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(16, 96);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(152, 96);
			this.button2.Name = "button2";
			this.button2.TabIndex = 2;
			this.button2.Text = "Cancel";
			// 
			// FProperty
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 128);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button2,
																		  this.button1,
																		  this.m_propertyGrid});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FProperty";
			this.Text = "Edit Filter";
			this.ResumeLayout(false);

		}
		#endregion

		public object EdtObject 
		{
			get
			{
				return m_propertyGrid.SelectedObject;
			}
			set
			{
				m_propertyGrid.SelectedObject = value;
				
			}
		}
		/// <summary>
		/// Grows the grid by dh and moves both buttons down by dh so they stay below it. The form
		/// grows by dh times 1.55, truncated, so dh = 40 adds 62.
		/// </summary>
		public void Enlarge( int dh )
		{
			Height += (int) (dh*1.55);
			m_propertyGrid.Height += dh;
			button1.Top += dh;
			button2.Top += dh;
		}
	}
}
