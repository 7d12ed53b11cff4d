/*
 * Builds a numbered scan output file name from scanner ID, optional suffix, date, shortened
 * configuration, optional scan type and density, then picks the next free sequence number by
 * scanning the work folder for existing ".c3d" files with the same prefix. The dialog fills its
 * boxes from the scan data, and Update, OK and the constructor all route through GenFreeName. The
 * static ScanFileName carries the latest result out to callers. GenName offers the same naming
 * without any dialog, using today's date and no suffix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using melvania.SdkEx.GUI;
using norlania.lib.math.scan;
using System.IO;

namespace RalvivikExpressLite
{
    public class ScanNameDialog : Form
    {
        /// <summary>
        /// Supplies the folder that Update searches and combines into the result.
        /// </summary>
        private OutFilenameManager m_outFileMgr;
        /// <summary>
        /// Static, so the scan type chosen in one dialog becomes the default for the next one. It
        /// is updated only when the dialog closes with OK.
        /// </summary>
        private static string m_ScanType = "";
        /// <summary>
        /// Full path of the most recently generated name. Every Update overwrites it, even if the
        /// dialog is later cancelled.
        /// </summary>
        public static string ScanFileName = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox m_tbSN;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_tbSuf;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_tbDate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_tbCfg;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox m_tbScanType;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox m_tbDens;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox m_tbRN;
        private System.Windows.Forms.TextBox m_tbResult;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox m_cbType;
        private System.Windows.Forms.Button m_btnUpdate;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;

        public ScanNameDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The parameterless constructor fills no fields and leaves m_outFileMgr unset, so only
        /// this one prepares the dialog for name generation.
        /// </summary>
        public ScanNameDialog(OutFilenameManager _outFileMgr, SphericalScanData _dat)
        {
            m_outFileMgr = _outFileMgr;
            InitializeComponent();
            m_tbSN.Text = SphericalScanData.ScannerData.ScannerId;
            m_tbSuf.Text = "";
            m_tbDate.Text = GetShortDate();
            m_tbCfg.Text = GetShortCfg(_dat.Configuration);
            m_cbType.Text = m_ScanType;
            m_tbScanType.Text = m_cbType.Text;
            m_tbDens.Text = GetShortDens(_dat.HDens, _dat.VDens);
            m_tbRN.Text = "000";
            // Must run after all fields are filled, so the result and sequence number are shown
            // when the dialog opens.
            m_btnUpdate_Click(null, null);
            this.FormClosing += new FormClosingEventHandler(ScanNameDialog_FormClosing);
        }

        /// <summary>
        /// Cancel leaves the remembered scan type unchanged, so the next dialog still opens with
        /// the last type confirmed by OK.
        /// </summary>
        private void ScanNameDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(this.DialogResult == DialogResult.OK)
            {
                m_ScanType = m_cbType.Text;
            }
        }

        /// <summary>
        /// Also wired to the combo box's TextChanged, so a typed type is mirrored as well as a
        /// picked one.
        /// </summary>
        private void m_cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_tbScanType.Text = m_cbType.Text;
        }
        /// <summary>
        /// Returns one more than the highest number found after the prefix in matching files, but
        /// never less than initNum. Gaps are not reused: with "_000" and "_004" present it returns
        /// 5; with no matching files it returns initNum.
        /// </summary>
        public static int BrowseForFreeNumber(string dir, string prefix, int initNum, string Ext)
        {
            string[] allFileNames = Directory.GetFiles(dir, prefix + "*" + Ext);
            int fnqty = -1;
            // Each name still has the prefix. For prefix "A1_D_C_90x45_", the file
            // "A1_D_C_90x45_007.c3d" leaves tail "007", which parses to 7.
            foreach (string _fn in allFileNames)
            {
                //get filenames without path and extension
                string _fn1 = Path.GetFileNameWithoutExtension(_fn);
                //get number substring
                int len = _fn1.Length - prefix.Length;
                // A file named exactly the prefix has an empty tail and is skipped.
                if (len < 1)
                    continue;
                int curnum = -1;
                // Names whose tail after the prefix is not an integer are skipped and do not
                // affect the result.
                try { curnum = int.Parse(_fn1.Substring(prefix.Length, len)); }
                catch { continue; }
                fnqty = Math.Max(fnqty, curnum);
            }
            // Starting fnqty at -1 makes an empty folder give max(0, initNum).
            return Math.Max(fnqty + 1, initNum);
        }

        /// <summary>
        /// Reads the text boxes as they stand, so edits to suffix, configuration or type take
        /// effect only when this runs.
        /// </summary>
        private void m_btnUpdate_Click(object sender, EventArgs e)
        {
            string numstr;
            ScanFileName = GenFreeName(m_outFileMgr.WorkDirectory, m_tbSN.Text, m_tbSuf.Text, m_tbDate.Text, m_tbCfg.Text, m_tbScanType.Text,
                m_tbDens.Text, out numstr);
            m_tbRN.Text = numstr;
            m_tbResult.Text = ScanFileName;
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            // Regenerates the name on OK so the number reflects the current fields and the folder
            // contents at closing time.
            m_btnUpdate_Click(null, null);
        }

        /// <summary>
        /// Upper-cases the name and keeps only the part after the last '_', or the whole name if
        /// there is none. Any part starting with "2P" becomes "2p"; for example, "abc_def" gives
        /// "DEF".
        /// </summary>
        private static string GetShortCfg(string _confname)
        {
            _confname = _confname.ToUpper();
            if (_confname.StartsWith("2P"))
                return "2p";
            _confname = _confname.Substring(_confname.LastIndexOf('_') + 1);
            if (_confname.StartsWith("2P"))
                return "2p";
            return _confname;
        }
        /// <summary>
        /// F0 rounds each density to a whole number, so 12.6 and 4 give "13x4".
        /// </summary>
        private static string GetShortDens(double _hd, double _vd)
        {
            return string.Format("{0:F0}x{1:F0}", _hd, _vd);
        }
        private static string GetShortDate()
        { 
            DateTime dt = DateTime.Now;
            // Two-digit year, then month and day, giving six digits for years 2000 to 2099.
            return string.Format("{0:D2}{1:D2}{2:D2}", dt.Year - 2000, dt.Month, dt.Day);
        }
        /// <summary>
        /// Unlike Update, this leaves ScanFileName untouched and discards the chosen number.
        /// </summary>
        public static string GenName(string _path, string _sn, string _confname, double _hd, double _vd, string _type)
        {
            string shortcfg = GetShortCfg(_confname);
            string shortdens = GetShortDens(_hd, _vd);
            string shortdate = GetShortDate();
            string numstr;
            return GenFreeName(_path, _sn, "", shortdate, shortcfg, _type, shortdens, out numstr);
        }
        private static string GenFreeName(string _path, string _sn, string _suff, string _date, string _cfg, string _type,
            string _dens, out string _num)
        {
            
            string _S_ = "_";

            // Each part ends with '_'. For example, "A1", empty suffix, date "D", cfg "C", type
            // "AMP" and density "90x45" give the prefix "A1_D_C_AMP_90x45_".
            string fn = _sn + _S_;
            // Empty suffix and type are left out, so the name never contains "__".
            if(_suff != "")
                fn += _suff + _S_;
            fn += _date + _S_ + _cfg + _S_;
            if (_type != "")
                fn += _type + _S_;
            fn += _dens + _S_;

            // The search uses the whole prefix including the trailing '_', so names that differ in
            // any part never share a sequence.
            int n = BrowseForFreeNumber(_path, fn, 0, ".c3d");
            // At least three digits; 1000 and above print in full.
            _num = n.ToString("000");

            // With no matching files this yields "A1_D_C_AMP_90x45_000.c3d" inside _path.
            return Path.Combine(_path, fn + _num + ".c3d");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The empty last entry in the type list lets the user choose no type, which GenFreeName
        /// then leaves out of the name. The OK button carries DialogResult.OK, so the form closes
        /// after its Click handler has regenerated the name, and FormClosing then sees OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_tbSN = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_tbSuf = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_tbDate = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_tbCfg = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_tbScanType = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.m_tbDens = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.m_tbRN = new System.Windows.Forms.TextBox();
            this.m_tbResult = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.m_cbType = new System.Windows.Forms.ComboBox();
            this.m_btnUpdate = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_tbSN
            // 
            this.m_tbSN.Location = new System.Drawing.Point(17, 21);
            this.m_tbSN.Name = "m_tbSN";
            this.m_tbSN.ReadOnly = true;
            this.m_tbSN.Size = new System.Drawing.Size(152, 20);
            this.m_tbSN.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(194, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Scanner S/N";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(194, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "ScannerSuffix";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbSuf
            // 
            this.m_tbSuf.Location = new System.Drawing.Point(17, 59);
            this.m_tbSuf.Name = "m_tbSuf";
            this.m_tbSuf.Size = new System.Drawing.Size(152, 20);
            this.m_tbSuf.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(194, 100);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 17);
            this.label3.TabIndex = 5;
            this.label3.Text = "Date";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbDate
            // 
            this.m_tbDate.Location = new System.Drawing.Point(17, 97);
            this.m_tbDate.Name = "m_tbDate";
            this.m_tbDate.ReadOnly = true;
            this.m_tbDate.Size = new System.Drawing.Size(152, 20);
            this.m_tbDate.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(194, 138);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(129, 17);
            this.label4.TabIndex = 7;
            this.label4.Text = "Configuration";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbCfg
            // 
            this.m_tbCfg.Location = new System.Drawing.Point(17, 135);
            this.m_tbCfg.Name = "m_tbCfg";
            this.m_tbCfg.ReadOnly = false;
            this.m_tbCfg.Size = new System.Drawing.Size(152, 20);
            this.m_tbCfg.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(194, 176);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(94, 17);
            this.label5.TabIndex = 9;
            this.label5.Text = "Scan Type";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbScanType
            // 
            this.m_tbScanType.Location = new System.Drawing.Point(17, 173);
            this.m_tbScanType.Name = "m_tbScanType";
            this.m_tbScanType.ReadOnly = true;
            this.m_tbScanType.Size = new System.Drawing.Size(152, 20);
            this.m_tbScanType.TabIndex = 8;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(194, 214);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(110, 17);
            this.label6.TabIndex = 11;
            this.label6.Text = "Density";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbDens
            // 
            this.m_tbDens.Location = new System.Drawing.Point(17, 211);
            this.m_tbDens.Name = "m_tbDens";
            this.m_tbDens.ReadOnly = true;
            this.m_tbDens.Size = new System.Drawing.Size(152, 20);
            this.m_tbDens.TabIndex = 10;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(194, 252);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(110, 17);
            this.label7.TabIndex = 13;
            this.label7.Text = "Scan Sequence Number";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbRN
            // 
            this.m_tbRN.Location = new System.Drawing.Point(17, 249);
            this.m_tbRN.Name = "m_tbRN";
            this.m_tbRN.ReadOnly = true;
            this.m_tbRN.Size = new System.Drawing.Size(152, 20);
            this.m_tbRN.TabIndex = 12;
            // 
            // m_tbResult
            // 
            this.m_tbResult.Location = new System.Drawing.Point(17, 298);
            this.m_tbResult.Name = "m_tbResult";
            this.m_tbResult.ReadOnly = true;
            this.m_tbResult.Size = new System.Drawing.Size(237, 20);
            this.m_tbResult.TabIndex = 14;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(260, 298);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(110, 17);
            this.label8.TabIndex = 15;
            this.label8.Text = "Result";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_cbType
            // 
            this.m_cbType.FormattingEnabled = true;
            this.m_cbType.Items.AddRange(new object[] {
            "357",
            "AMP",
            "SLAMP",
            "PH",
            "TILT",
            "DIST",
            "BAR",
            ""});
            this.m_cbType.Location = new System.Drawing.Point(294, 172);
            this.m_cbType.Name = "m_cbType";
            this.m_cbType.Size = new System.Drawing.Size(76, 21);
            this.m_cbType.TabIndex = 16;
            this.m_cbType.SelectedIndexChanged += new System.EventHandler(this.m_cbType_SelectedIndexChanged);
            this.m_cbType.TextChanged += new System.EventHandler(this.m_cbType_SelectedIndexChanged);
            // 
            // m_btnUpdate
            // 
            this.m_btnUpdate.Location = new System.Drawing.Point(28, 343);
            this.m_btnUpdate.Name = "m_btnUpdate";
            this.m_btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.m_btnUpdate.TabIndex = 17;
            this.m_btnUpdate.Text = "Update";
            this.m_btnUpdate.UseVisualStyleBackColor = true;
            this.m_btnUpdate.Click += new System.EventHandler(this.m_btnUpdate_Click);
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(151, 343);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 18;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(274, 343);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 19;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // ScanNameDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(381, 378);
            this.ControlBox = false;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnUpdate);
            this.Controls.Add(this.m_cbType);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.m_tbResult);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.m_tbRN);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_tbDens);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_tbScanType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_tbCfg);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_tbDate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_tbSuf);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_tbSN);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ScanNameDialog";
            this.Text = "ScanNameDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
