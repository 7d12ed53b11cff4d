/*
 * A tool-window form that shows one object in a PropertyGrid and opens beside its owner's right
 * edge, top-aligned with it. A context menu handed in through AddContextMenu is attached to the
 * grid only while the selected grid row is labelled "LayersAndOperations". Selecting any other row
 * detaches it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.lib.Layers
{
	/// <summary>
	/// Summary description for LProperty.
	/// </summary>
	public class LProperty : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid m_propertyGrid;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ContextMenu m_cm;

		public LProperty()
		{
			InitializeComponent();
			// Updating the menu on each selection change keeps it tied to that one row rather than
			// to the whole grid.
			m_propertyGrid.SelectedGridItemChanged += new SelectedGridItemChangedEventHandler(
				SelectedGridItemChanged );
			Load += new EventHandler( OnLoad );
		}

		/// <summary>
		/// Location is set in Load rather than the constructor because Owner is normally assigned
		/// after construction. Without an owner the form keeps its default position.
		/// </summary>
		protected void OnLoad( object ob, EventArgs ev )
		{
			Form owner = Owner;
			if( owner != null )
				Location = new Point( owner.Location.X + owner.Width, owner.Location.Y );
		}

		public void AddContextMenu( ContextMenu cm )
		{
			// The menu is only stored here. It reaches the grid on the next selection change, so a
			// row that is already selected does not get it.
			m_cm = cm;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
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
			this.m_propertyGrid.Size = new System.Drawing.Size(240, 100);
			this.m_propertyGrid.TabIndex = 0;
			this.m_propertyGrid.Text = "PropertyGrid";
			this.m_propertyGrid.ToolbarVisible = false;
			this.m_propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point((this.m_propertyGrid.Width-button1.Width)/2, 107);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			// 
			// LProperty
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 140);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.button1,
				this.m_propertyGrid});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "LProperty";
			this.Text = "Edit Layer";
			this.ResumeLayout(false);
		}
		#endregion
		public object EdtObject
		{
			get { return m_propertyGrid.SelectedObject; }
			set { m_propertyGrid.SelectedObject = value; }
		}

		protected void SelectedGridItemChanged( object ob, SelectedGridItemChangedEventArgs ev )
		{
			if( ev.NewSelection.Label == "LayersAndOperations" )
			{
				m_propertyGrid.ContextMenu = m_cm;
			}
			else
				m_propertyGrid.ContextMenu = null;
		}

	}
}
