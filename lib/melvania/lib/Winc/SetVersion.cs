/*
 * Writes the version number chosen in the up-down controls into every project under a source
 * directory. The constructor fills the controls from the running executable's file version and
 * picks a starting directory. An idle handler keeps Change enabled only while that directory
 * exists. Change then runs one of three recursive passes, chosen by the Target radio buttons:
 * rewrite the version attributes in each AssemblyInfo.cs, set the target framework in each
 * .csproj, or replace a project's AssemblyInfo.cs compile item with a link to a shared file. Each
 * pass drives the progress and status bars and ends with a count message.
 */
using melvania.lib.Gen;

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace melvania.lib.Winc
{
    public class SetVersion : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kept so Dispose can remove this same delegate from the static Application.Idle event;
        /// otherwise the closed form would stay referenced and its handler would keep running.
        /// </summary>
        EventHandler m_evtIdle;
        private System.Windows.Forms.Label m_labelMajor;
        private System.Windows.Forms.Label m_labelMinor;
        private System.Windows.Forms.Label m_labelBuild;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.Button m_btnChange;
        private System.Windows.Forms.Label m_labelSrc;
        private System.Windows.Forms.NumericUpDown m_udMajor;
        private System.Windows.Forms.NumericUpDown m_udMinor;
        private System.Windows.Forms.NumericUpDown m_udBuild;
        private System.Windows.Forms.TextBox m_textSrc;
        private System.Windows.Forms.StatusBar m_statusBar;
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Panel m_panel;
        private System.Windows.Forms.Label m_labelRevision;
        private System.Windows.Forms.NumericUpDown m_udRevision;
        private System.Windows.Forms.RadioButton m_rBA;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton m_rbFr;
        private System.Windows.Forms.RadioButton m_rbAssRef;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SetVersion() {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            string filepath = Application.ExecutablePath;
            System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath);
            string sVer = fileInfo.FileVersion;
            // FileVersion must have at least three numeric parts or the parses below throw; the
            // revision defaults to 0 when absent. For example, "2.45.310" gives Major 2, Minor
            // 0.45, Build 310 and Revision 0.
            string[] parts = sVer.Split('.');
            this.m_udMajor.Value = int.Parse(parts[0]);
            // Minor is shown as hundredths, so file version minor 45 becomes 0.45. The control
            // allows at most 0.99, so a larger minor throws here. Build and revision raise their
            // controls' maximum of 5000 to the running file's version where it is larger.
            this.m_udMinor.Value = (int.Parse(parts[1])) / 100.0M;
            // The maximum is raised before Value is assigned, because setting a NumericUpDown
            // value above its maximum throws.
            this.m_udBuild.Maximum = Math.Max(this.m_udBuild.Maximum, int.Parse(parts[2]));
            this.m_udBuild.Value = int.Parse(parts[2]);
            this.m_udRevision.Maximum = Math.Max(this.m_udRevision.Maximum, (parts.Length > 3) ? int.Parse(parts[3]) : 0);
            this.m_udRevision.Value = (parts.Length > 3) ? int.Parse(parts[3]) : 0;

            // The match is case-insensitive because of ToLower, and a match at index 0 is ignored.
            // For C:\src\LibDll\app.exe the path is cut at the last occurrence, giving "C:\src\";
            // otherwise the executable's own directory is used.
            int ind = filepath.ToLower().LastIndexOf("libdll");
            if (ind > 0) {
                filepath = filepath.Remove(ind, filepath.Length - ind);
            }
            else {
                filepath = System.IO.Path.GetDirectoryName(filepath);
            }

            this.m_textSrc.Text = filepath;
            m_evtIdle = new EventHandler(this.IdleHandler);
            Application.Idle += m_evtIdle;
        }

        /// <summary>
        /// Runs each time the message queue empties, so the Change button follows whatever is typed
        /// into the path box.
        /// </summary>
        private void IdleHandler(object sender, EventArgs e) {
            if (Directory.Exists(this.m_textSrc.Text)) {
                this.m_btnChange.Enabled = true;
            }
            else {
                this.m_btnChange.Enabled = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                Application.Idle -= m_evtIdle;
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.m_udMajor = new System.Windows.Forms.NumericUpDown();
            this.m_udMinor = new System.Windows.Forms.NumericUpDown();
            this.m_udBuild = new System.Windows.Forms.NumericUpDown();
            this.m_labelMajor = new System.Windows.Forms.Label();
            this.m_labelMinor = new System.Windows.Forms.Label();
            this.m_labelBuild = new System.Windows.Forms.Label();
            this.m_textSrc = new System.Windows.Forms.TextBox();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_btnChange = new System.Windows.Forms.Button();
            this.m_labelSrc = new System.Windows.Forms.Label();
            this.m_statusBar = new System.Windows.Forms.StatusBar();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_panel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_rbFr = new System.Windows.Forms.RadioButton();
            this.m_rBA = new System.Windows.Forms.RadioButton();
            this.m_labelRevision = new System.Windows.Forms.Label();
            this.m_udRevision = new System.Windows.Forms.NumericUpDown();
            this.m_rbAssRef = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.m_udMajor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_udMinor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_udBuild)).BeginInit();
            this.m_panel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udRevision)).BeginInit();
            this.SuspendLayout();
            // 
            // m_udMajor
            // 
            this.m_udMajor.Location = new System.Drawing.Point(128, 16);
            this.m_udMajor.Name = "m_udMajor";
            this.m_udMajor.Size = new System.Drawing.Size(120, 20);
            this.m_udMajor.TabIndex = 0;
            this.m_udMajor.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_udMinor
            // 
            this.m_udMinor.DecimalPlaces = 2;
            this.m_udMinor.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.m_udMinor.Location = new System.Drawing.Point(128, 56);
            this.m_udMinor.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            131072});
            this.m_udMinor.Name = "m_udMinor";
            this.m_udMinor.Size = new System.Drawing.Size(120, 20);
            this.m_udMinor.TabIndex = 1;
            this.m_udMinor.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // m_udBuild
            // 
            this.m_udBuild.Location = new System.Drawing.Point(128, 96);
            this.m_udBuild.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.m_udBuild.Name = "m_udBuild";
            this.m_udBuild.Size = new System.Drawing.Size(120, 20);
            this.m_udBuild.TabIndex = 2;
            // 
            // m_labelMajor
            // 
            this.m_labelMajor.Location = new System.Drawing.Point(8, 16);
            this.m_labelMajor.Name = "m_labelMajor";
            this.m_labelMajor.Size = new System.Drawing.Size(120, 23);
            this.m_labelMajor.TabIndex = 3;
            this.m_labelMajor.Text = "Major Number";
            this.m_labelMajor.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_labelMinor
            // 
            this.m_labelMinor.Location = new System.Drawing.Point(8, 56);
            this.m_labelMinor.Name = "m_labelMinor";
            this.m_labelMinor.Size = new System.Drawing.Size(120, 23);
            this.m_labelMinor.TabIndex = 4;
            this.m_labelMinor.Text = "Minor Number";
            this.m_labelMinor.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_labelBuild
            // 
            this.m_labelBuild.Location = new System.Drawing.Point(8, 96);
            this.m_labelBuild.Name = "m_labelBuild";
            this.m_labelBuild.Size = new System.Drawing.Size(120, 23);
            this.m_labelBuild.TabIndex = 5;
            this.m_labelBuild.Text = "Build Number";
            this.m_labelBuild.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_textSrc
            // 
            this.m_textSrc.Location = new System.Drawing.Point(16, 208);
            this.m_textSrc.Name = "m_textSrc";
            this.m_textSrc.Size = new System.Drawing.Size(200, 20);
            this.m_textSrc.TabIndex = 6;
            // 
            // m_btnBrowse
            // 
            this.m_btnBrowse.Location = new System.Drawing.Point(216, 208);
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.Size = new System.Drawing.Size(64, 23);
            this.m_btnBrowse.TabIndex = 7;
            this.m_btnBrowse.Text = "Browse...";
            this.m_btnBrowse.Click += new System.EventHandler(this.m_btnBrowse_Click);
            // 
            // m_btnChange
            // 
            this.m_btnChange.Location = new System.Drawing.Point(88, 240);
            this.m_btnChange.Name = "m_btnChange";
            this.m_btnChange.Size = new System.Drawing.Size(104, 32);
            this.m_btnChange.TabIndex = 8;
            this.m_btnChange.Text = "Change";
            this.m_btnChange.Click += new System.EventHandler(this.m_btnChange_Click);
            // 
            // m_labelSrc
            // 
            this.m_labelSrc.Location = new System.Drawing.Point(24, 184);
            this.m_labelSrc.Name = "m_labelSrc";
            this.m_labelSrc.Size = new System.Drawing.Size(100, 23);
            this.m_labelSrc.TabIndex = 9;
            this.m_labelSrc.Text = "Source Directory";
            // 
            // m_statusBar
            // 
            this.m_statusBar.Location = new System.Drawing.Point(0, 327);
            this.m_statusBar.Name = "m_statusBar";
            this.m_statusBar.Size = new System.Drawing.Size(292, 24);
            this.m_statusBar.TabIndex = 10;
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(104, 327);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(176, 23);
            this.m_progressBar.TabIndex = 11;
            // 
            // m_panel
            // 
            this.m_panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_panel.Controls.Add(this.groupBox1);
            this.m_panel.Controls.Add(this.m_labelRevision);
            this.m_panel.Controls.Add(this.m_udRevision);
            this.m_panel.Controls.Add(this.m_labelMinor);
            this.m_panel.Controls.Add(this.m_labelSrc);
            this.m_panel.Controls.Add(this.m_labelBuild);
            this.m_panel.Controls.Add(this.m_udMinor);
            this.m_panel.Controls.Add(this.m_udMajor);
            this.m_panel.Controls.Add(this.m_textSrc);
            this.m_panel.Controls.Add(this.m_udBuild);
            this.m_panel.Controls.Add(this.m_btnChange);
            this.m_panel.Controls.Add(this.m_btnBrowse);
            this.m_panel.Controls.Add(this.m_labelMajor);
            this.m_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel.Location = new System.Drawing.Point(0, 0);
            this.m_panel.Name = "m_panel";
            this.m_panel.Size = new System.Drawing.Size(292, 327);
            this.m_panel.TabIndex = 12;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_rbAssRef);
            this.groupBox1.Controls.Add(this.m_rbFr);
            this.groupBox1.Controls.Add(this.m_rBA);
            this.groupBox1.Location = new System.Drawing.Point(3, 282);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(282, 38);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Target";
            // 
            // m_rbFr
            // 
            this.m_rbFr.AutoSize = true;
            this.m_rbFr.Location = new System.Drawing.Point(85, 15);
            this.m_rbFr.Name = "m_rbFr";
            this.m_rbFr.Size = new System.Drawing.Size(116, 17);
            this.m_rbFr.TabIndex = 13;
            this.m_rbFr.Text = "Project(Framework)";
            this.m_rbFr.UseVisualStyleBackColor = true;
            // 
            // m_rBA
            // 
            this.m_rBA.AutoSize = true;
            this.m_rBA.Checked = true;
            this.m_rBA.Location = new System.Drawing.Point(6, 15);
            this.m_rBA.Name = "m_rBA";
            this.m_rBA.Size = new System.Drawing.Size(69, 17);
            this.m_rBA.TabIndex = 12;
            this.m_rBA.Text = "Assembly";
            this.m_rBA.UseVisualStyleBackColor = true;
            // 
            // m_labelRevision
            // 
            this.m_labelRevision.Location = new System.Drawing.Point(8, 136);
            this.m_labelRevision.Name = "m_labelRevision";
            this.m_labelRevision.Size = new System.Drawing.Size(120, 23);
            this.m_labelRevision.TabIndex = 11;
            this.m_labelRevision.Text = "Revision Number";
            this.m_labelRevision.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_udRevision
            // 
            this.m_udRevision.Location = new System.Drawing.Point(128, 136);
            this.m_udRevision.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.m_udRevision.Name = "m_udRevision";
            this.m_udRevision.Size = new System.Drawing.Size(120, 20);
            this.m_udRevision.TabIndex = 10;
            // 
            // m_rbAssRef
            // 
            this.m_rbAssRef.AutoSize = true;
            this.m_rbAssRef.Location = new System.Drawing.Point(206, 15);
            this.m_rbAssRef.Name = "m_rbAssRef";
            this.m_rbAssRef.Size = new System.Drawing.Size(59, 17);
            this.m_rbAssRef.TabIndex = 14;
            this.m_rbAssRef.Text = "AssRef";
            this.m_rbAssRef.UseVisualStyleBackColor = true;
            // 
            // SetVersion
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 351);
            this.Controls.Add(this.m_panel);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetVersion";
            this.Text = "SetVersion";
            ((System.ComponentModel.ISupportInitialize)(this.m_udMajor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_udMinor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_udBuild)).EndInit();
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udRevision)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns null when the dialog closes with anything but OK, so callers keep the old path
        /// on cancel.
        /// </summary>
        private string ChooseFolder(string title) {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            DialogResult dlgRes = dlg.ShowDialog();
            if (dlgRes != DialogResult.OK)
                return null;
            string sPath = dlg.SelectedPath;
            return sPath;
        }

        private void m_btnBrowse_Click(object sender, System.EventArgs e) {
            string path = ChooseFolder("Choose source directory");
            if (path != null)
                this.m_textSrc.Text = path;
        }

        /// <summary>
        /// Collects depth-first: the AssemblyInfo.cs of sDir comes first, then the results of each
        /// subdirectory in GetDirectories order. Directory access errors are not caught.
        /// </summary>
        private ArrayList GetAllAssemblyFiles(string sDir) {
            ArrayList files = new ArrayList();
            string fn = Path.Combine(sDir, "AssemblyInfo.cs");
            if (File.Exists(fn))
                files.Add(fn);

            string[] subDirs = Directory.GetDirectories(sDir);
            foreach (string sudDir in subDirs) {
                ArrayList subFiles = GetAllAssemblyFiles(sudDir);
                if (subFiles.Count > 0)
                    files.AddRange(subFiles);
            }
            return files;
        }

        private string NewVersion() {
            double mn = (double)m_udMinor.Value * 100;
            return ((int)this.m_udMajor.Value).ToString() + '.' +
                mn.ToString() + '.' + ((int)m_udBuild.Value).ToString() +
                '.' + ((int)m_udRevision.Value).ToString();

        }

        /// <summary>
        /// Scales the minor value by ten and formats it with the invariant culture. For example,
        /// Major 3 and Minor 0.50 give "3.5", which later becomes "v3.5" in TargetFrameworkVersion.
        /// </summary>
        private string NewVersionF() {
            double mn = (double)m_udMinor.Value * 10;
            return ((int)this.m_udMajor.Value).ToString() + '.' +
                mn.ToString(System.Globalization.CultureInfo.InvariantCulture);

        }

        private void ChangeAssembly() {
            ArrayList files = this.GetAllAssemblyFiles(m_textSrc.Text);
            string newVer = NewVersion();

            int nChanged = 0;
            // The maximum is set to the file count before the loop, so Value = i + 1 stays within
            // range and reaches it on the last file.
            this.m_progressBar.Maximum = files.Count;
            for (int i = 0; i < files.Count; i++) {
                string fn = files[i] as string;
                // Shows the name of the folder that holds the file; for
                // ...\Core\Properties\AssemblyInfo.cs that is "Properties".
                this.m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(fn));
                bool bChanged = ChangeVersion(fn, newVer);
                if (bChanged)
                    ++nChanged;
                this.m_progressBar.Value = i + 1;
            }
            string sMsg = string.Format("Found {0} files, {1} changed", files.Count, nChanged);
            MessageBox.Show(sMsg);
            this.m_progressBar.Value = 0;
            this.m_statusBar.Text = "";
        }

        private string[] GetAllProjectFiles(string sDir) {
            // Searches the whole subtree; an inaccessible subdirectory makes this call throw.
            return Directory.GetFiles(sDir, "*.csproj", SearchOption.AllDirectories);

        }

        private void ChangeFramework() {
            string[] files = this.GetAllProjectFiles(m_textSrc.Text);
            string newVer = NewVersionF();

            int nChanged = 0;
            this.m_progressBar.Maximum = files.Length;
            for (int i = 0; i < files.Length; i++) {
                string fn = files[i];
                this.m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(fn));
                bool bChanged = ChangeFrameworkVersion(fn, newVer);
                if (bChanged)
                    ++nChanged;
                this.m_progressBar.Value = i + 1;
            }
            string sMsg = string.Format("Found {0} files, {1} changed", files.Length, nChanged);
            MessageBox.Show(sMsg);
            this.m_progressBar.Value = 0;
            this.m_statusBar.Text = "";
        }

        private void Change2Ref() {
            string[] files = this.GetAllProjectFiles(m_textSrc.Text);
            // Takes the last segment of the source directory, with trailing separators trimmed, so
            // "C:\src\" gives "src". The static ChangeAssembly climbs to this name.
            string path = Path.GetFileName(m_textSrc.Text.TrimEnd('\\', '/'));
            int nChanged = 0;
            this.m_progressBar.Maximum = files.Length;
            for (int i = 0; i < files.Length; i++) {
                string fn = files[i];
                this.m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(fn));
                bool bChanged = ChangeAssembly(fn, path);
                if (bChanged)
                    ++nChanged;
                this.m_progressBar.Value = i + 1;
            }
            string sMsg = string.Format("Found {0} files, {1} changed", files.Length, nChanged);
            MessageBox.Show(sMsg);
            this.m_progressBar.Value = 0;
            this.m_statusBar.Text = "";

        }

        /// <summary>
        /// The radio buttons share one group box, so the final branch covers AssRef.
        /// </summary>
        private void m_btnChange_Click(object sender, System.EventArgs e) {
            if (m_rBA.Checked)
                this.ChangeAssembly();
            else if (m_rbFr.Checked)
                this.ChangeFramework();
            else
                this.Change2Ref();
        }

        /// <summary>
        /// Both calls run before the result is tested, so AssemblyFileVersion is updated even when
        /// AssemblyVersion was. Each call rereads the file, so the second sees the first one's
        /// write.
        /// </summary>
        private bool ChangeVersion(string sFn, string sVer) {
            bool a = this.ChangeVersion(sFn, sVer, "AssemblyVersion(\"");
            bool b = this.ChangeVersion(sFn, sVer, "AssemblyFileVersion(\"");
            if (a)
                return true;
            return b;

        }

        private bool ChangeVersion(string sFn, string sVer, string sPat) {
            StreamReader sr = new StreamReader(sFn);
            string sFile = sr.ReadToEnd();
            StringBuilder sb = new StringBuilder(sFile);
            sr.Close();
            int pos = sFile.LastIndexOf(sPat);
            if (pos < 0) {
                return false;
            }
            pos += sPat.Length;
            int pos2 = sFile.IndexOf("\"", pos);
            sb.Remove(pos, pos2 - pos);
            sb.Insert(pos, sVer);
            sFile = sb.ToString();

            StreamWriter sw = new StreamWriter(sFn, false);
            sw.Write(sFile);
            sw.Close();
            return true;
        }

        /// <summary>
        /// Sets TargetFrameworkVersion to "v" + sVer in the chosen PropertyGroup, adding the
        /// element if absent. It then sets every RequiredTargetFramework descendant to sVer. If
        /// there are none, it adds a System.Core reference that carries the version. It returns
        /// true whenever the file loads and saves, so the caller's count includes files whose text
        /// did not change.
        /// </summary>
        private bool ChangeFrameworkVersion(string sFn, string sVer) {
            try {
                string sTag = "TargetFrameworkVersion";
                string sTagRef = "RequiredTargetFramework";
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities.
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(sFn);
                XmlElement root = xmlDoc.DocumentElement;
                string ns = root.NamespaceURI;
                // The first PropertyGroup is used; without one, the root's first child must be an
                // element. Anything else throws InvalidCastException, which the catch reports as a failure
                // for this file.
                XmlElement nd = root["PropertyGroup", ns] ?? (XmlElement)(root.FirstChild);
                XPathNavigator nav = nd.CreateNavigator();
                if (nav.MoveToChild(sTag, ns)) {
                    nav.SetValue("v" + sVer);
                }
                else {
                    // The navigator sits on the PropertyGroup, so the new element takes that
                    // group's prefix and namespace.
                    nav.AppendChildElement(nav.Prefix, sTag, nav.LookupNamespace(nav.Prefix), "v" + sVer);
                }

                nav = root.CreateNavigator();
                XPathNodeIterator iter = nav.SelectDescendants(sTagRef, ns, false);
                bool bChanged = false;
                while (iter.MoveNext()) {
                    iter.Current.SetValue(sVer);
                    bChanged = true;
                }
                if (!bChanged) {
                    nav = root.CreateNavigator();
                    nav.MoveToFirstChild();
                    // MoveToNext starts from the root's first child, so the siblings after it are
                    // checked and the loop stops at the first ItemGroup.
                    while (nav.MoveToNext()) {
                        if (nav.Name != "ItemGroup")
                            continue;
                        nav.MoveToFirstChild();
                        // An empty Reference placeholder is inserted after the group's first
                        // child, and the navigator moves onto it; setting OuterXml then replaces
                        // the placeholder with the full System.Core reference.
                        nav.InsertElementAfter("", "Reference", ns, "");
                        nav.MoveToNext();
                        nav.OuterXml = "<Reference Include=\"System.Core\"><" + sTagRef + ">" + sVer + "</" + sTagRef + "></Reference>";

                        break;
                    }

                }
                xmlDoc.Save(sFn);
            }
            catch (Exception err) {
                MessageBox.Show(err.Message, "Failed to change " + sFn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the first Compile item whose markup mentions AssemblyInfo.cs, found in an
        /// ItemGroup after a PropertyGroup, with a linked include of root's
        /// Version\AssemblyInfo.cs. It saves and returns true only when such an item is replaced.
        /// </summary>
        public static bool ChangeAssembly(string sFn, string root) {
            try {
                string sPat = "<Compile Include=\"{0}Version\\AssemblyInfo.cs\"><Link>AssemblyInfo.cs</Link></Compile>";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(sFn);
                XmlElement rootElem = xmlDoc.DocumentElement;
                string ns = rootElem.NamespaceURI;
                XmlElement nd = (XmlElement)(rootElem.FirstChild);
                XPathNavigator nav = nd.CreateNavigator();
                nav = rootElem.CreateNavigator();

                if (!nav.MoveToChild("PropertyGroup", ns))
                    return false;

                char[] a = new char[] { '\\' };
                do {
                    XPathNavigator nav1 = nav.CreateNavigator();
                    // Scans every ItemGroup sibling after the current PropertyGroup, so later
                    // PropertyGroups revisit the same groups; the first match returns.
                    while (nav1.MoveToNext("ItemGroup", ns)) {
                        XPathNavigator nav2 = nav1.CreateNavigator();
                        nav2.MoveToFirstChild();
                        // The group's first child is examined whatever its name; after that, only
                        // following Compile siblings are.
                        do {
                            string node = nav2.OuterXml;
                            if (node.IndexOf("AssemblyInfo.cs") > 0) {
                                string sDir = Path.GetDirectoryName(sFn);
                                string[] chunks = sDir.Split(a);
                                string sPath = "";
                                // Adds one "..\" per folder between the project and the folder
                                // named root. For C:\src\lib\Core\Core.csproj with root "src":
                                // Core and lib each add one, and src stops the loop, giving
                                // ..\..\Version\AssemblyInfo.cs. Index 0 is never compared.
                                for (int i = chunks.Length - 1; i > 0; --i) {
                                    if (string.Equals(chunks[i], root, StringComparison.OrdinalIgnoreCase)) {
                                        break;
                                    }
                                    else {
                                        sPath = "..\\" + sPath;
                                    }
                                }
                                sPath = string.Format(sPat, sPath);
                                nav2.OuterXml = sPath;
                                xmlDoc.Save(sFn);
                                return true;
                            }
                        } while (nav2.MoveToNext("Compile", ns));
                    }
                } while (nav.MoveToNext("PropertyGroup", ns));
            }
            catch (Exception err) {
                MessageBox.Show(err.Message, "Failed to change " + sFn);
                return false;
            }
            // Reached when no PropertyGroup is followed by an ItemGroup item mentioning
            // AssemblyInfo.cs; the file is not saved.
            return false;
        }


    }

}
