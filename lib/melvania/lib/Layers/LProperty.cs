/*
 * Tool window that edits one object in a PropertyGrid, opens beside its owner, and shows a context
 * menu supplied by the caller only while the grid item labelled "LayersAndOperations" is selected.
 */
using System;
using melvania.lib.Gen;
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
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by AddContextMenu, but only attached by SelectedGridItemChanged, so it must be
		/// supplied before the selection changes.
		/// </summary>
		private ContextMenu			m_cm;
		public LProperty()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			m_propertyGrid.SelectedGridItemChanged += new SelectedGridItemChangedEventHandler(SelectedGridItemChanged);
			Load += new EventHandler(OnLoad);
		}
		/// <summary>
		/// Puts the left edge at the owner's right edge, top-aligned; with no owner the default
		/// location stays.
		/// </summary>
		protected void OnLoad(object ob, EventArgs ev)
		{
			Form		fmp = Owner;
			if (fmp != null)
			{
				Location = new Point(fmp.Location.X + fmp.Width, fmp.Location.Y);
			}
		}
		public		void	AddContextMenu(ContextMenu cm)
		{
			m_cm = cm;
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
			this.button1.Location = new System.Drawing.Point((m_propertyGrid.Width - button1.Width)/2, 107);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 140);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.m_propertyGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "LProperty";
			this.Text = "Edit Layer";
			this.ResumeLayout(false);

		}
		public	object		EdtObject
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
		protected void SelectedGridItemChanged(object ob, SelectedGridItemChangedEventArgs ev)
		{
			if (ev.NewSelection.Label == "LayersAndOperations")
			{
				m_propertyGrid.ContextMenu = m_cm;
			}
			else
			{
				m_propertyGrid.ContextMenu = null;
			}
		}
	}
}
