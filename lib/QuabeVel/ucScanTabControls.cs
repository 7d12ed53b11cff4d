/*
 * Implements a user control that stacks a scanner-status group box above a scan-modes control in a
 * table layout. Init or Update stores the scan parameters and hands the same object to the
 * scan-modes control. SyncUp can be called from any thread: it moves the call to the UI thread,
 * where _SyncUp asks the scan-modes control to sync its parameters, but only once parameters have
 * been stored. Properties expose the group box, the scan-modes control and the status control, and
 * a setter pushes status text into that status control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.Gen;
using QuabeVel;
using melvania.lib.RSParm;
using norlania.valsato.ispc; // SPCInterface

namespace QuabeVel 
{ 
	public class ucScanTabControls : System.Windows.Forms.UserControl 
	{
        private bool                   m_first = true;
        private RSParmEventHandler     h_scanFileNameChanged;
        public ucScanModes m_ucScanModes;

        private ucScannerStatus        m_ucScanTabScannerInfo; // ブルースキャナーの情報 
        private System.Windows.Forms.GroupBox m_gbScanInfo;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFull;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelLeft;

		private SPCViews.GUIScanParameters m_scanData;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary> 

		private System.ComponentModel.Container components = null; 

		public ucScanTabControls() 
		{ 
			InitializeComponent(); 
            this.SuspendLayout();
            this.ResumeLayout(false);
            SetToolTipFun();
            // This must follow InitializeComponent, which creates m_ucScanModes; before that call
            // the field is still null.
            h_scanFileNameChanged = m_ucScanModes.ScanFileName_Changed;
		} 
 
        private void SetToolTipFun()
        {
            ToolTip ts = new ToolTip();
        }

        private void m_Sync(object sender, System.EventArgs e)
        {

        }


		// Dispose はフレームワークで生成されたリソースの解放を行ってください。
		protected override void Dispose(bool disposing) 
		{ 
			if (disposing && components != null) 
			{ 
				components.Dispose(); 
        	} 
			base.Dispose( disposing ); 
        }

        #region Designer Generated Code

		/// <summary>
		/// The left table has five rows. Rows 0 and 1 size to the group box and to the scan modes,
		/// and rows 2 to 4 are fixed at 117, 26 and 8 pixels, with no controls placed in them here.
		/// </summary>
		private void InitializeComponent() 
		{
            this.tableLayoutPanelFull = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelLeft = new System.Windows.Forms.TableLayoutPanel();
            this.m_gbScanInfo = new System.Windows.Forms.GroupBox();
            this.m_ucScanTabScannerInfo = new QuabeVel.ucScannerStatus();

            this.m_ucScanModes = new QuabeVel.ucScanModes();

            this.tableLayoutPanelFull.SuspendLayout();
            this.tableLayoutPanelLeft.SuspendLayout();
            this.m_gbScanInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelFull
            // 
            this.tableLayoutPanelFull.ColumnCount = 1;
            this.tableLayoutPanelFull.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelFull.Controls.Add(this.tableLayoutPanelLeft, 0, 0);
            this.tableLayoutPanelFull.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelFull.Location = new System.Drawing.Point(4, 8);
            this.tableLayoutPanelFull.Name = "tableLayoutPanelFull";
            this.tableLayoutPanelFull.RowCount = 3;
            this.tableLayoutPanelFull.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelFull.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelFull.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelFull.Size = new System.Drawing.Size(1214, 797);
            this.tableLayoutPanelFull.TabIndex = 25;
            // 
            // tableLayoutPanelLeft
            // 
            this.tableLayoutPanelLeft.ColumnCount = 1;
            this.tableLayoutPanelLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelLeft.Controls.Add(this.m_gbScanInfo, 0, 0);
            this.tableLayoutPanelLeft.Controls.Add(this.m_ucScanModes, 0, 1);
            this.tableLayoutPanelLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelLeft.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelLeft.Name = "tableLayoutPanelLeft";
            this.tableLayoutPanelLeft.RowCount = 5;
            this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 117F));
            this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanelLeft.Size = new System.Drawing.Size(1208, 791);
            this.tableLayoutPanelLeft.TabIndex = 26;
            // 
            // m_gbScanInfo
            // 
            this.m_gbScanInfo.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_gbScanInfo.Controls.Add(this.m_ucScanTabScannerInfo);
            this.m_gbScanInfo.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_gbScanInfo.Location = new System.Drawing.Point(3, 3);
            this.m_gbScanInfo.Name = "m_gbScanInfo";
            this.m_gbScanInfo.Size = new System.Drawing.Size(595, 37);
            this.m_gbScanInfo.TabIndex = 23;
            this.m_gbScanInfo.TabStop = false;
            // 
            // m_ucScanTabScannerInfo
            // 
            this.m_ucScanTabScannerInfo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_ucScanTabScannerInfo.Location = new System.Drawing.Point(9, 0);
            this.m_ucScanTabScannerInfo.Name = "m_ucScanTabScannerInfo";
            this.m_ucScanTabScannerInfo.Size = new System.Drawing.Size(464, 37);
            this.m_ucScanTabScannerInfo.TabIndex = 19;
            // 
            // m_ucScanModes
            // 
            this.m_ucScanModes.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_ucScanModes.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_ucScanModes.Location = new System.Drawing.Point(3, 46);
            this.m_ucScanModes.Name = "m_ucScanModes";
            this.m_ucScanModes.Size = new System.Drawing.Size(595, 579);
            this.m_ucScanModes.TabIndex = 9;
            // 
            // ucScanTabControls
            // 
            this.Controls.Add(this.tableLayoutPanelFull);
            this.Name = "ucScanTabControls";
            this.Padding = new System.Windows.Forms.Padding(4, 8, 4, 8);
            this.Size = new System.Drawing.Size(1222, 813);
            this.tableLayoutPanelFull.ResumeLayout(false);
            this.tableLayoutPanelLeft.ResumeLayout(false);
            this.m_gbScanInfo.ResumeLayout(false);
            this.ResumeLayout(false);

		} 
		#endregion  
 
		public void Init(SPCViews.GUIScanParameters _gparams)
		{
            // Init behaves the same as Update, so calling either one again replaces the stored
            // parameters and re-initialises the scan modes.
            Update(_gparams);
		}
        //////////////////////////////////////////////////
        // Update
        // 任意のタイミングで GUI を更新
        //////////////////////////////////////////////////
        public void Update(SPCViews.GUIScanParameters _gparams)
        {
            // Kept so that _SyncUp can tell whether parameters have arrived; a null here turns
            // later syncs into no-ops.
            m_scanData = _gparams;

            m_ucScanModes.Init(m_scanData);
        }

        /// <summary>
        /// Callable from any thread. Invoke blocks the caller until _SyncUp has run on the UI
        /// thread.
        /// </summary>
        public void SyncUp()
        {
            // スレッド操作なので InvokeRequired で対応します
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(_SyncUp));
                return;
            }
            _SyncUp();
        }
        public void _SyncUp()
        {
            // Until Init or Update has supplied parameters there is nothing to sync, so the call
            // does nothing.
            if (m_scanData == null)
            {
                return;
            }
			if (m_first)
			{ 
				m_first = false;
		   }
            // When reached through SyncUp, this runs on the UI thread, so the scan-modes control
            // can touch its child controls directly.
            m_ucScanModes.SyncUpParameters();
		}
        // 外部へ公開するメソッド 

        public Control ScanControlGB
        { get {
                return m_gbScanInfo;
        } }
        /// <summary>
        /// Despite its name, this property returns the whole scan-modes control.
        /// </summary>
        public Control ScanResolution
        { get {
                return m_ucScanModes;
        } }
        public string ScannerStatus
        {
            // Write-only; the text goes straight to the status control inside the group box.
            set
            {
                m_ucScanTabScannerInfo.ScannerStatus = value;
            }
        }
        public ucScannerStatus ScannerTabScannerInfo
        { get {
                return m_ucScanTabScannerInfo;
        } }
    }  // End of Class 
}    // End of Namespace
