/*
 * A Windows Forms panel that edits the bit mask held by a MaskView. SetContent links the view with
 * an IMaskViewContent, fills the mask list and, given parameters, runs SyncUp. Picking a list
 * entry shows that layer in the property grid, and Set Active makes it the edited mask (View.Edt),
 * first offering to save the previous one. Operation buttons go through DoOperation, which acts on
 * View.Edt, repaints and records an undo step with the top-level form. SyncUp and SyncDown move
 * the active layer name between the panel and MaskViewParams, and m_inSyncUp keeps the list's
 * change handler out of SyncUp.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using melvania.lib.Layers;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.lib.RSParm;

namespace melvania.lib.MaskView
{
	public class ucMasks : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// View whose Edt mask every operation acts on; Clear keeps it.
		/// </summary>
		private MaskView m_MaskView;
		/// <summary>
		/// Source of layers, colours and mask names; null before SetContent and after Clear, which
		/// the idle handler, SyncUp and SyncDown check.
		/// </summary>
		private IMaskViewContent m_msk;



		/// <summary>
		/// When attached, replaces the in-place fill for the All true button.
		/// </summary>
		public SetAllHandler OnSetAll;
		/// <summary>
		/// Receives the edited mask and the two spinner bounds; with no handler, Clear outside only
		/// repaints and records an undo step.
		/// </summary>
		public ClearByBackgroundHandler OnClearByBackground;

		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button m_AplyMaskButton;
		private System.Windows.Forms.ComboBox m_maskCLB;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button btnSetActive;
		private System.Windows.Forms.Label m_labelActLayer;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button m_btnDil;
		private System.Windows.Forms.Button m_btnEro;
		private System.Windows.Forms.Button m_btnSal;
		private System.Windows.Forms.Button m_btnClo;
		private System.Windows.Forms.Button m_btnBor;
		private System.Windows.Forms.Button m_btnOpe;
		private System.Windows.Forms.Button m_btnClear;
		/// <summary>
		/// Upper bound passed to OnClearByBackground; SyncUp resets it to 600.
		/// </summary>
		public System.Windows.Forms.NumericUpDown m_ClearValUDMax;
		public System.Windows.Forms.NumericUpDown m_ClearValUDMin;
		private System.Windows.Forms.Button m_btnAllF;
		private System.Windows.Forms.Button m_btnAllT;
		private System.Windows.Forms.Button m_btnNot;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Assigned only at the end of SetContent, so selection changes raised while the list fills
		/// do not call SyncDown.
		/// </summary>
		private MaskViewParams m_Params;

		/// <summary>
		/// Called with View.Edt when Apply Mask is clicked.
		/// </summary>
		public BitMaskHandler OnAplyMaskButton;


	public ucMasks()
	{
		InitializeComponent();
		// The idle subscription is removed in Dispose.
		Application.Idle += new EventHandler(OnIdle);
		btnSetActive.Enabled = false;
	}

	/// <summary>
	/// Runs whenever the message queue empties; Set Active is enabled only for an editable layer,
	/// and any lookup failure disables it.
	/// </summary>
	protected void OnIdle(object obj, EventArgs args) 
	{
		string sel = m_maskCLB.Text;

		if(sel == "" || m_msk == null || View == null)
		{
			btnSetActive.Enabled = false;
			return;
		}



		try	
		{
			ILayer layer = m_msk.GetILayer(sel);

			// A null layer throws here and lands in the catch, which disables the button.
			btnSetActive.Enabled = layer.IsEditable() && !Readonly;
		}
		catch(Exception ee) 
		{ 
			LogWin.TraceError(ee);  btnSetActive.Enabled = false;  
		}
	}

	public bool Readonly 
	{ 
		get 
		{ 
			// Reflects only the operations group, not the Set Active button.
			return !groupBox3.Enabled; 
		} 
		set 
		{ 
			// Set Active also stays disabled afterwards, because OnIdle tests !Readonly.
			groupBox3.Enabled = !value; 
			btnSetActive.Enabled = ! value; 
		} 
	}

	public MaskView View 
	{ 
		get 
		{ 
			return m_MaskView; 
		} 
	}

	public bool Inited 
	{ 
		get 
		{
			return ((m_MaskView != null) && (m_msk != null));
		} 
	}


	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			// A new delegate for the same target and method still unsubscribes, since delegates
			// compare by target and method.
			Application.Idle -= new EventHandler(OnIdle);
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
		this.label5 = new System.Windows.Forms.Label();
		this.groupBox3 = new System.Windows.Forms.GroupBox();
		this.m_btnAllF = new System.Windows.Forms.Button();
		this.m_btnAllT = new System.Windows.Forms.Button();
		this.m_btnSal = new System.Windows.Forms.Button();
		this.m_btnClo = new System.Windows.Forms.Button();
		this.m_btnEro = new System.Windows.Forms.Button();
		this.m_btnBor = new System.Windows.Forms.Button();
		this.m_btnOpe = new System.Windows.Forms.Button();
		this.m_btnDil = new System.Windows.Forms.Button();
		this.groupBox4 = new System.Windows.Forms.GroupBox();
		this.m_btnClear = new System.Windows.Forms.Button();
		this.label2 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.m_ClearValUDMax = new System.Windows.Forms.NumericUpDown();
		this.m_ClearValUDMin = new System.Windows.Forms.NumericUpDown();
		this.m_maskCLB = new System.Windows.Forms.ComboBox();
		this.propertyGrid = new System.Windows.Forms.PropertyGrid();
		this.btnSetActive = new System.Windows.Forms.Button();
		this.m_labelActLayer = new System.Windows.Forms.Label();
		this.m_AplyMaskButton = new System.Windows.Forms.Button();
		this.m_btnNot = new System.Windows.Forms.Button();
		this.groupBox3.SuspendLayout();
		this.groupBox4.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.m_ClearValUDMax)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.m_ClearValUDMin)).BeginInit();
		this.SuspendLayout();
		// 
		// label5
		// 
		this.label5.Location = new System.Drawing.Point(8, 256);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(88, 16);
		this.label5.TabIndex = 13;
		this.label5.Text = "Active Layer:";
		// 
		// groupBox3
		// 
		this.groupBox3.Controls.Add(this.m_btnAllF);
		this.groupBox3.Controls.Add(this.m_btnAllT);
		this.groupBox3.Controls.Add(this.m_btnSal);
		this.groupBox3.Controls.Add(this.m_btnClo);
		this.groupBox3.Controls.Add(this.m_btnEro);
		this.groupBox3.Controls.Add(this.m_btnBor);
		this.groupBox3.Controls.Add(this.m_btnOpe);
		this.groupBox3.Controls.Add(this.m_btnDil);
		this.groupBox3.Controls.Add(this.groupBox4);
		this.groupBox3.Controls.Add(this.m_btnNot);
		this.groupBox3.Location = new System.Drawing.Point(2, 8);
		this.groupBox3.Name = "groupBox3";
		this.groupBox3.Size = new System.Drawing.Size(180, 240);
		this.groupBox3.TabIndex = 12;
		this.groupBox3.TabStop = false;
		this.groupBox3.Text = "Operations";
		// 
		// m_btnAllF
		// 
		this.m_btnAllF.Location = new System.Drawing.Point(94, 100);
		this.m_btnAllF.Name = "m_btnAllF";
		this.m_btnAllF.Size = new System.Drawing.Size(78, 20);
		this.m_btnAllF.TabIndex = 13;
		this.m_btnAllF.Text = "All false";
		this.m_btnAllF.Click += new System.EventHandler(this.m_btnAllF_Click);
		// 
		// m_btnAllT
		// 
		this.m_btnAllT.Location = new System.Drawing.Point(8, 100);
		this.m_btnAllT.Name = "m_btnAllT";
		this.m_btnAllT.Size = new System.Drawing.Size(78, 20);
		this.m_btnAllT.TabIndex = 12;
		this.m_btnAllT.Text = "All true";
		this.m_btnAllT.Click += new System.EventHandler(this.m_btnAllT_Click);
		// 
		// m_btnSal
		// 
		this.m_btnSal.Location = new System.Drawing.Point(94, 72);
		this.m_btnSal.Name = "m_btnSal";
		this.m_btnSal.Size = new System.Drawing.Size(78, 20);
		this.m_btnSal.TabIndex = 11;
		this.m_btnSal.Text = "Salt/Peper";
		this.m_btnSal.Click += new System.EventHandler(this.m_btnSal_Click);
		// 
		// m_btnClo
		// 
		this.m_btnClo.Location = new System.Drawing.Point(94, 44);
		this.m_btnClo.Name = "m_btnClo";
		this.m_btnClo.Size = new System.Drawing.Size(78, 20);
		this.m_btnClo.TabIndex = 10;
		this.m_btnClo.Text = "Closing";
		this.m_btnClo.Click += new System.EventHandler(this.m_btnClo_Click);
		// 
		// m_btnEro
		// 
		this.m_btnEro.Location = new System.Drawing.Point(94, 15);
		this.m_btnEro.Name = "m_btnEro";
		this.m_btnEro.Size = new System.Drawing.Size(78, 20);
		this.m_btnEro.TabIndex = 9;
		this.m_btnEro.Text = "Erosion";
		this.m_btnEro.Click += new System.EventHandler(this.m_btnEro_Click);
		// 
		// m_btnBor
		// 
		this.m_btnBor.Location = new System.Drawing.Point(8, 72);
		this.m_btnBor.Name = "m_btnBor";
		this.m_btnBor.Size = new System.Drawing.Size(78, 20);
		this.m_btnBor.TabIndex = 8;
		this.m_btnBor.Text = "Border";
		this.m_btnBor.Click += new System.EventHandler(this.m_btnBor_Click);
		// 
		// m_btnOpe
		// 
		this.m_btnOpe.Location = new System.Drawing.Point(8, 44);
		this.m_btnOpe.Name = "m_btnOpe";
		this.m_btnOpe.Size = new System.Drawing.Size(78, 20);
		this.m_btnOpe.TabIndex = 7;
		this.m_btnOpe.Text = "Opening";
		this.m_btnOpe.Click += new System.EventHandler(this.m_btnOpe_Click);
		// 
		// m_btnDil
		// 
		this.m_btnDil.Location = new System.Drawing.Point(8, 16);
		this.m_btnDil.Name = "m_btnDil";
		this.m_btnDil.Size = new System.Drawing.Size(78, 20);
		this.m_btnDil.TabIndex = 6;
		this.m_btnDil.Text = "Dilation";
		this.m_btnDil.Click += new System.EventHandler(this.m_btnDil_Click);
		// 
		// groupBox4
		// 
		this.groupBox4.Controls.Add(this.m_btnClear);
		this.groupBox4.Controls.Add(this.label2);
		this.groupBox4.Controls.Add(this.label1);
		this.groupBox4.Controls.Add(this.m_ClearValUDMax);
		this.groupBox4.Controls.Add(this.m_ClearValUDMin);
		this.groupBox4.Location = new System.Drawing.Point(8, 152);
		this.groupBox4.Name = "groupBox4";
		this.groupBox4.Size = new System.Drawing.Size(164, 89);
		this.groupBox4.TabIndex = 5;
		this.groupBox4.TabStop = false;
		this.groupBox4.Text = "By Background Value";
		// 
		// m_btnClear
		// 
		this.m_btnClear.Location = new System.Drawing.Point(24, 64);
		this.m_btnClear.Name = "m_btnClear";
		this.m_btnClear.Size = new System.Drawing.Size(120, 20);
		this.m_btnClear.TabIndex = 11;
		this.m_btnClear.Text = "Clear outside";
		this.m_btnClear.Click += new System.EventHandler(this.m_btnClear_Click);
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(104, 40);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(32, 20);
		this.label2.TabIndex = 8;
		this.label2.Text = "Max";
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(104, 16);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(32, 23);
		this.label1.TabIndex = 7;
		this.label1.Text = "Min";
		// 
		// m_ClearValUDMax
		// 
		this.m_ClearValUDMax.Increment = new System.Decimal(new int[] {
																		  10,
																		  0,
																		  0,
																		  0});
		this.m_ClearValUDMax.Location = new System.Drawing.Point(8, 40);
		this.m_ClearValUDMax.Maximum = new System.Decimal(new int[] {
																		10000000,
																		0,
																		0,
																		0});
		this.m_ClearValUDMax.Minimum = new System.Decimal(new int[] {
																		10000000,
																		0,
																		0,
																		-2147483648});
		this.m_ClearValUDMax.Name = "m_ClearValUDMax";
		this.m_ClearValUDMax.Size = new System.Drawing.Size(88, 20);
		this.m_ClearValUDMax.TabIndex = 6;
		this.m_ClearValUDMax.Tag = "";
		this.m_ClearValUDMax.Value = new System.Decimal(new int[] {
																	  600,
																	  0,
																	  0,
																	  0});
		// 
		// m_ClearValUDMin
		// 
		this.m_ClearValUDMin.Increment = new System.Decimal(new int[] {
																		  10,
																		  0,
																		  0,
																		  0});
		this.m_ClearValUDMin.Location = new System.Drawing.Point(8, 16);
		this.m_ClearValUDMin.Maximum = new System.Decimal(new int[] {
																		10000000,
																		0,
																		0,
																		0});
		this.m_ClearValUDMin.Minimum = new System.Decimal(new int[] {
																		10000000,
																		0,
																		0,
																		-2147483648});
		this.m_ClearValUDMin.Name = "m_ClearValUDMin";
		this.m_ClearValUDMin.Size = new System.Drawing.Size(88, 20);
		this.m_ClearValUDMin.TabIndex = 5;
		this.m_ClearValUDMin.Tag = "";
		// 
		// m_maskCLB
		// 
		this.m_maskCLB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.m_maskCLB.Location = new System.Drawing.Point(10, 296);
		this.m_maskCLB.Name = "m_maskCLB";
		this.m_maskCLB.Size = new System.Drawing.Size(168, 21);
		this.m_maskCLB.TabIndex = 11;
		this.m_maskCLB.SelectedIndexChanged += new System.EventHandler(this.m_maskCLB_SelectedIndexChanged);
		// 
		// propertyGrid
		// 
		this.propertyGrid.CommandsVisibleIfAvailable = true;
		this.propertyGrid.HelpVisible = false;
		this.propertyGrid.LargeButtons = false;
		this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
		this.propertyGrid.Location = new System.Drawing.Point(10, 320);
		this.propertyGrid.Name = "propertyGrid";
		this.propertyGrid.Size = new System.Drawing.Size(166, 114);
		this.propertyGrid.TabIndex = 10;
		this.propertyGrid.Text = "propertyGrid";
		this.propertyGrid.ToolbarVisible = false;
		this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
		this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
		// 
		// btnSetActive
		// 
		this.btnSetActive.Location = new System.Drawing.Point(32, 440);
		this.btnSetActive.Name = "btnSetActive";
		this.btnSetActive.Size = new System.Drawing.Size(112, 24);
		this.btnSetActive.TabIndex = 9;
		this.btnSetActive.Text = "Set Active";
		this.btnSetActive.Click += new System.EventHandler(this.btnSetActive_Click);
		// 
		// m_labelActLayer
		// 
		this.m_labelActLayer.ForeColor = System.Drawing.Color.Blue;
		this.m_labelActLayer.Location = new System.Drawing.Point(104, 256);
		this.m_labelActLayer.Name = "m_labelActLayer";
		this.m_labelActLayer.Size = new System.Drawing.Size(98, 16);
		this.m_labelActLayer.TabIndex = 14;
		// 
		// m_AplyMaskButton
		// 
		this.m_AplyMaskButton.Location = new System.Drawing.Point(16, 272);
		this.m_AplyMaskButton.Name = "m_AplyMaskButton";
		this.m_AplyMaskButton.Size = new System.Drawing.Size(152, 23);
		this.m_AplyMaskButton.TabIndex = 15;
		this.m_AplyMaskButton.Text = "Apply Mask";
		this.m_AplyMaskButton.Click += new System.EventHandler(this.m_AplyMaskButton_Click);
		// 
		// m_btnNot
		// 
		this.m_btnNot.Location = new System.Drawing.Point(8, 128);
		this.m_btnNot.Name = "m_btnNot";
		this.m_btnNot.Size = new System.Drawing.Size(78, 20);
		this.m_btnNot.TabIndex = 12;
		this.m_btnNot.Text = "Inverse";
		this.m_btnNot.Click += new System.EventHandler(this.m_btnNot_Click);
		// 
		// ucMasks
		// 
		this.Controls.Add(this.m_AplyMaskButton);
		this.Controls.Add(this.m_labelActLayer);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.groupBox3);
		this.Controls.Add(this.m_maskCLB);
		this.Controls.Add(this.propertyGrid);
		this.Controls.Add(this.btnSetActive);
		this.Name = "ucMasks";
		this.Size = new System.Drawing.Size(208, 472);
		this.groupBox3.ResumeLayout(false);
		this.groupBox4.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.m_ClearValUDMax)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.m_ClearValUDMin)).EndInit();
		this.ResumeLayout(false);

	}
	#endregion

	private void btnSetActive_Click(object sender, System.EventArgs e)
	{
		string sel = m_maskCLB.Text;

		if(sel == null || View == null) return;

		// The view is asked for undo support first, then the form hosting the sender.
		IUndo undo = View as IUndo;

		if(undo == null && sender != null)
		{
			// The sender must be a Control, or this cast throws.
			Control c = ((Control) sender).TopLevelControl;

			undo = c as IUndo;

			if(undo == null) 
			{
				IGetIUndo get = c as IGetIUndo;

				if(get != null) 
					undo = get.GetIUndo();
			}
		}

		bool HaveInfo = undo != null && undo.HasInfo();

		if(View.Edt != null)
		{
			// With pending undo steps, Cancel leaves everything unchanged. OK writes the current
			// edits back to the previous layer before Edt is replaced below; reversing the order
			// would drop those edits.
			if(HaveInfo)
			{
				DialogResult dr = MessageBox.Show("Undo/redo information will be lost\nand changes saved to mask.\nOK?","Message", MessageBoxButtons.OKCancel);
				if(dr == DialogResult.Cancel) return;

				m_msk.SetMask(View.Edt, View.ActiveLayer);
			}
		}

		// The new layer's name is recorded in both the content and the view, and its own BitMask
		// becomes the edited object. The active colour is the layer's colour for value 1, and the
		// layer is marked not visible.
		m_msk.ActiveMaskName = sel;
		View.ActiveLayer = sel;
		View.Edt = m_msk.GetILayer(sel).BitMask;
		View.ActiveColor = m_msk.GetColor(sel).Val2Col(1);
		m_msk.SetVisible(sel, false);
		m_labelActLayer.Text = sel;

		if(m_Params != null)
		{
			// SyncDown writes the new name from the label into the parameters, and SyncUp then
			// reads it back to refresh the list, spinners and grid.
			SyncDown(m_Params);
			SyncUp(m_Params);
		}
		// Undo history is reset only for a real click, not when called with a null sender.
		if(undo != null && sender != null)
		{
			undo.Init();
		}
		View.Invalidate();
	}

	/// <summary>
	/// True only while SyncUp runs.
	/// </summary>
	bool m_inSyncUp = false;


	private void m_maskCLB_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		// Setting the combo text during SyncUp would otherwise re-enter here and write the
		// parameters back while they are being read.
		if(m_inSyncUp) return;

		if(m_Params != null)
		{
			SyncDown(m_Params);
		}
		// Throws if the selected layer is not a LayerBool; nothing here catches it.
		m_mp = (LayerBool) m_msk.GetILayer(m_maskCLB.Text);
		propertyGrid.SelectedObject = new MasksProperty(View, m_msk, m_maskCLB.Text);
	}

	public void SetContent(MaskView view, IMaskViewContent msk, MaskViewParams Params)
	{
		// Cleared first so the selection changes below do not write into the old or new
		// parameters.
		m_Params = null;
		m_MaskView = view;
		m_msk = msk;

		// Content is stored before the list is filled, because setting SelectedIndex raises the
		// change handler, which uses m_msk.
		View.ActiveLayer = msk.ActiveMaskName;
		View.Edt = msk.ActiveMask;
		View.ActiveColor = msk.ActiveMaskColor;

		int ia = -1;

		// Items are appended, not replaced; Clear empties the list.
		foreach(string s in msk.Masks)
		{
			int id = m_maskCLB.Items.Add(s);
			if(s == msk.ActiveMaskName)
				ia = id;
		}

		// If the active name is not in the list, ia stays -1 and nothing is selected.
		m_maskCLB.SelectedIndex = ia;
		// With a DropDownList, setting Text selects a matching item if one exists.
		m_maskCLB.Text = msk.ActiveMaskName;
		m_Params = Params;

		if(Params != null)
		{
			SyncUp(Params);
		}
	}



	/// <summary>
	/// Appends the name as given, with no check for duplicates.
	/// </summary>
	public void OnMaskAdded(string snam)
	{
		m_maskCLB.Items.Add(snam);
	}

	private void m_AplyMaskButton_Click(object sender, System.EventArgs e)
	{
		// Without a view there is no mask to pass on.
		if(m_MaskView == null) return;

		if(OnAplyMaskButton != null) 
			OnAplyMaskButton(View.Edt);
	}

	public void Clear()
	{
		// The view is kept, so Inited becomes false until SetContent is called again.
		m_msk = null;
		m_labelActLayer.Text = "";
		m_maskCLB.Text = "";	
		m_maskCLB.Items.Clear();
		m_mp = null;
		propertyGrid.SelectedObject = null;
	}

	string[] m_masksToshow = null;
	/// <summary>
	/// Collects each mask entry's BedName in the order the parameters list them.
	/// </summary>
	string[] MasksToShow(MaskViewParams spars)
	{
		ArrayList ar = new ArrayList();

		foreach(MaskViewParamsMasksMask m in spars.Masks.Mask)
		{
			ar.Add(m.BedName);
		}
		return (string[]) ar.ToArray(typeof(string));
	}

	/// <summary>
	/// Returns the first entry whose BedName equals the name, or null.
	/// </summary>
	MaskViewParamsMasksMask Info(MaskViewParams spars, string name)
	{
		foreach(MaskViewParamsMasksMask m in spars.Masks.Mask)
		{
			if(m.BedName == name) return m;
		}
		return null;
	}

	/// <summary>
	/// Layer last looked up by name, set in the change handler and in SyncUp.
	/// </summary>
	LayerBool m_mp;
	public virtual void SyncUp(MaskViewParams spars)
	{
		try
		{
			m_masksToshow = MasksToShow(spars);
			m_inSyncUp = true;

			// The finally block still clears the flag on this return, and m_masksToshow has
			// already been updated.
			if(m_msk == null) return;

			string s = spars.Masks.ActiveMaskLayer;
			// This can raise SelectedIndexChanged, which returns at once while the flag is set.
			m_maskCLB.Text = s;
			m_labelActLayer.Text = s;
			MaskViewParamsMasksMask m = Info(spars, s);

			// The clear range is reset to 0..600 on every sync.
			m_ClearValUDMin.Value = 0 ;
			m_ClearValUDMax.Value = 600 ;

			// The cast throws if the layer is not a LayerBool; the catch below logs it.
			m_mp = (LayerBool) m_msk.GetILayer(s);

			// A layer name from the parameters that is unknown falls back to the content's active
			// mask.
			if(m_mp == null)
			{
				s = m_msk.ActiveMaskName;
				m_mp = (LayerBool) m_msk.GetILayer(s);
			}

			 // A property grid entry is built only when a name was found.
			 if( s != null)
				propertyGrid.SelectedObject = new MasksProperty(View, m_msk, s);
		}
		catch(Exception e) 
		{ 
			LogWin.TraceError(e);
		}
		finally
		{
			// Always cleared, including on the early return and on exceptions.
			m_inSyncUp = false;
		}
	}

	/// <summary>
	/// Stores the label text, which is the name last made active, not the list selection.
	/// </summary>
	public virtual void SyncDown(MaskViewParams spars)
	{
		if(m_msk == null) return;

		spars.Masks.ActiveMaskLayer = m_labelActLayer.Text;
	}

	/// <summary>
	/// Each button passes a name that must match a case in DoOperation exactly; any other name does
	/// nothing.
	/// </summary>
	private void m_btnDil_Click(object sender, System.EventArgs e)
	{
		DoOperation("Dilation");
	}

	private void m_btnEro_Click(object sender, System.EventArgs e)
	{
		DoOperation("Erosion");
	}

	private void m_btnOpe_Click(object sender, System.EventArgs e)
	{
		DoOperation("Opening");
	}

	private void m_btnClo_Click(object sender, System.EventArgs e)
	{
		DoOperation("Closing");
	}

	private void m_btnBor_Click(object sender, System.EventArgs e)
	{
		DoOperation("Border");
	}

	private void m_btnSal_Click(object sender, System.EventArgs e)
	{
		DoOperation("Salt&Peper");
	}

	private void m_btnClear_Click(object sender, System.EventArgs e)
	{
		DoOperation("Clear by Val");
	}


	/// <summary>
	/// Morphological operations return a new mask that is copied back into the edited one, so
	/// View.Edt keeps the same object; the other cases change the mask in place and leave mres
	/// null. An unrecognised name returns early and registers no undo step.
	/// </summary>
	void DoOperation(string sOper)
	{
		if(m_MaskView == null) return;

		BitMask mask = m_MaskView.Edt;
		if(mask == null) return;


		BitMask mres = null;

		// The wait cursor is restored on both the default path and the normal path.
		Cursor.Current = Cursors.WaitCursor;
		int c;
		switch(sOper) 
		{
			case "Dilation"	: mres = mask.Dilation(norlania.lib.math.geom.BitMask.K38, out c);	break;
			case "Erosion"	: mres = mask.Erosion(norlania.lib.math.geom.BitMask.K38, out c);	break;
			case "Border"	: mres = mask.MaskBorder();	break;
			case "Salt&Peper" :	mask.RemoveSP(); break;
			case "Opening"	: mres = mask.Opening(norlania.lib.math.geom.BitMask.K38, out c);	break;
			case "Closing"	: mres = mask.Closing(norlania.lib.math.geom.BitMask.K38, out c);	break;
			// A SetAll handler, when attached, replaces the in-place fill.
			case "AllT"		: if(OnSetAll != null) {OnSetAll(mask); } else 	mask.AllSame(true);	break;
			case "AllF"		: mask.AllSame(false);	break;
			case "Not"		: mask.AllNot();	break;
			case "Clear by Val" : if(OnClearByBackground == null) break;
				// The decimal values are truncated toward zero; the spinner range of plus or minus
				// 10000000 fits in an int.
				int vmin = (int) m_ClearValUDMin.Value ;
				int vmax = (int) m_ClearValUDMax.Value ;
				OnClearByBackground(mask, vmin, vmax);
				break;

			default :
				Cursor.Current = Cursors.Default;
				return;
		}

		// Copies the result into the edited mask, so the view's reference and any holders of it
		// see the change.
		if(mres != null)
		{
			mask.AllSame(mres);
		}
		m_MaskView.Invalidate();
		Cursor.Current = Cursors.Default;

		//		undo		undo		undo		undo		undo		undo		undo		undo		undo		undo

		Bitmap i = null;
		// The undo command names two FMaskView commands and carries the view and a null bitmap;
		// Start is set before it is registered.
		XUndoI c1 = new XUndoI(typeof(FMaskView), "EdCmdSetBmp", "EdCmdInvBmp", new object[]{m_MaskView, i});
		c1.Start = true;

		Control c2 = this.TopLevelControl;

		IUndo undo = c2 as IUndo;

		// The undo host is the top-level form itself, or one it hands out through IGetIUndo.
		if(undo == null) 
		{
			IGetIUndo get = c2 as IGetIUndo;

			if(get != null) 
				undo = get.GetIUndo();
		}
		// With no undo host the operation still stands, and only the undo step is skipped.
		if(undo != null) 
			undo.addUndo(c1);

		//		undo		undo		undo		undo		undo		undo		undo		undo		undo		undo
	}

	private void m_btnAllT_Click(object sender, System.EventArgs e)
	{
		DoOperation("AllT");
	}

	private void m_btnAllF_Click(object sender, System.EventArgs e)
	{
		DoOperation("AllF");
	}

	private void m_btnNot_Click(object sender, System.EventArgs e)
	{
		DoOperation("Not");
	}

	/// <summary>
	/// Hides only the Apply Mask button; its handler stays attached.
	/// </summary>
	public void HideApplyMaskButton(bool bHid)
	{
		m_AplyMaskButton.Visible = ! bHid;
	}

	/// <summary>
	/// Hides mask selection, properties and Set Active, while the operations group stays visible.
	/// </summary>
	public void HideMasks(bool bHid)
	{
		m_maskCLB.Visible = ! bHid;
		propertyGrid.Visible = ! bHid;
		btnSetActive.Visible = ! bHid;
	}
}

}
