/*
 * Provides two WinForms controls. XSelection is a drop-down that mirrors a provider's named
 * entries behind a none entry and an optional define-new entry, and turns user choices into
 * provider updates or a define-new dialog; InitializeFields must run before anything else touches
 * the provider. Xnumeric keeps a NumericUpDown and an attached TrackBar showing the same value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;

namespace melvania.sc.XSelection {
	/// <summary>comboBox with extended functionality of giving convenient options to add, remove, and define the named list of items.
	/// </summary>
	public class XSelection : ComboBox {
		public const string NONE_ITEM = "(none)";
		public const string DEFINE_ITEM = "define new ...";

		#region >.Fields
		#region Components / Fields
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container		components;

		private ISelectDefineRemove	m_provider = null;
		private string strNoneItem = NONE_ITEM;
		private string strDefineItem = DEFINE_ITEM;
		/// <summary>
		/// When false, SyncUp leaves out the define entry; the flag is read only when the list is
		/// rebuilt.
		/// </summary>
		public bool		hasDefine = true;
		#endregion
		#endregion

		#region >.Constructor/Destructor
		/// <summary> XSelection constructor. 
		/// </summary>
		public XSelection() {
			InitializeComponent();
		}
		protected override void Dispose( bool disposing) {
			if( disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing);
			}
		#endregion		// Constructor/Destructor


		#region >.Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent () {
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Font = new System.Drawing.Font( "Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.ForeColor = System.Drawing.SystemColors.Highlight;
			this.ItemHeight = 17;
			}
		#endregion		// Component Designer generated code

		public void InitializeFields ( ISelectDefineRemove dataList) {
			m_provider = dataList;
			// SelectionChangeCommitted fires only for user choices, so the programmatic selections
			// made in SyncUp do not re-enter the handler.
			this.SelectionChangeCommitted += new System.EventHandler(this.selectedValueOrAction);
			SyncUp();
		}
		public void InitializeFields ( ISelectDefineRemove dataList, string strNone, string strNew) {
			strNoneItem = strNone;
			strDefineItem = strNew;
			InitializeFields( dataList);
		}

		/// <summary>
		/// Rebuilds the list as the none entry, then the define entry when hasDefine is set, then
		/// the provider's names, and selects the provider's current Name, or the none entry when it
		/// is null.
		/// </summary>
		private void	SyncUp() {
			Items.Clear();
			Items.Add(strNoneItem);
			if ( hasDefine)
				Items.Add( strDefineItem);
			Items.AddRange( m_provider.Names);
			SelectedItem = (m_provider.Name != null) ? m_provider.Name : strNoneItem;
		}

		public void ProviderSyncUp() {
			m_provider.SyncUp();
			SyncUp();
		}
		private void selectedValueOrAction(object sender, System.EventArgs ea) {
			if ( SelectedItem.Equals( strNoneItem)){
				m_provider.Name = null;
				return;
			}
	
			if ( SelectedItem.Equals( strDefineItem)){
				Form parentForm = this.FindForm();
				DialogResult dr = m_provider.DefineNew( parentForm);
				if ( dr == DialogResult.OK) {
					SyncUp();
				}
				// Reselects the provider's current Name whether or not the dialog succeeded, so
				// the define entry does not stay selected.
				SelectedItem = m_provider.Name;
				return;
			}
			m_provider.Name = (string)SelectedItem;
		}

	}

	/// <summary>Subclass of NumericUpDown Control made to work nice with trackBar control.
	/// </summary>
	public class Xnumeric : NumericUpDown {
		private TrackBar m_bar;

		public Xnumeric() {
			// One handler serves both events, so the bar is also resynced when focus leaves the
			// box.
			var handler = new EventHandler(SyncBar);
			ValueChanged += handler;
			this.Leave += handler;
		}
		public TrackBar	Bar {
			get { return m_bar; }
			set {
				m_bar = value;
				// Scroll is raised by user movement of the bar, so bar-to-box updates follow the
				// user dragging the bar.
				m_bar.Scroll +=new EventHandler(this.SyncBox);
			}
		}

		void SyncBar(object sender, EventArgs ea) {
			if ( m_bar != null) {
				// The decimal value is truncated, so 4.8 moves the bar to 4; the result must lie
				// within the bar's Minimum and Maximum.
				m_bar.Value = (int)this.Value;
			}
		}

		void SyncBox(object sender, EventArgs ea) {
			if ( m_bar != null) {
				this.Value = m_bar.Value;
			}
		}
	}
}
