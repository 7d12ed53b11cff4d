/*
 * Stamps a version number across a source tree. The constructor fills the numeric fields from the
 * running executable's file version and picks a default source folder. An Idle handler keeps
 * Change enabled only while that folder exists. Change dispatches on the Target radio buttons:
 * Assembly rewrites the version attributes in each AssemblyInfo.cs found recursively,
 * Project(Framework) edits target-framework elements in each .csproj, and AssRef relinks each
 * .csproj's AssemblyInfo.cs item to a shared file. All three walk their file list with the same
 * progress-bar, status-bar and summary-box pattern.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Collections;

namespace melvania.lib.Winc {
	public class SetVersion : System.Windows.Forms.Form {
		private System.EventHandler m_evtIdle;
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
			InitializeComponent();
			
		    // Version parts come from the running executable's file version. For example,
		    // "1.20.15" gives major 1, minor 0.2 (the part divided by 100, shown with two decimal
		    // places), build 15 and revision 0, since there are fewer than four parts.
		    string pn = Application.ExecutablePath;	
		    FileVersionInfo exeVer = FileVersionInfo.GetVersionInfo(pn);

		    string fv = exeVer.FileVersion;
			string []ss = fv.Split('.');
			m_udMajor.Value = int.Parse(ss[0]);
			m_udMinor.Value = (decimal)(((double)int.Parse(ss[1]))/100);
			// Maximum is raised to the parsed value before Value is assigned, because
			// NumericUpDown throws when Value lies outside Minimum..Maximum; the revision below is
			// handled the same way.
			m_udBuild.Maximum = Math.Max(m_udBuild.Maximum, int.Parse(ss[2]));
			m_udBuild.Value = int.Parse(ss[2]);
			m_udRevision.Maximum = Math.Max(m_udRevision.Maximum, ss.Length > 3 ? int.Parse(ss[3]) : 0);
			m_udRevision.Value = ss.Length > 3 ? int.Parse(ss[3]) : 0;

			// The default source folder is the executable path cut just before the last "libdll",
			// compared case-insensitively. It falls back to the executable's directory when there
			// is no match or the match sits at position 0.
			int ndx = pn.ToLower().LastIndexOf("libdll");
			if( ndx > 0 ) pn = pn.Remove(ndx,pn.Length - ndx); else pn = Path.GetDirectoryName(pn);

			m_textSrc.Text = pn;

			// The delegate is kept in a field so that Dispose can unsubscribe the same instance;
			// Application.Idle is static and would otherwise keep this form referenced.
			m_evtIdle = new EventHandler(IdleHandler);
			Application.Idle += m_evtIdle;
		}

		/// <summary>
		/// Runs each time the message queue empties, so the Change button follows edits to the
		/// folder box.
		/// </summary>
		private void IdleHandler(object sender, System.EventArgs e) {
			string sFolder = m_textSrc.Text;
			if( System.IO.Directory.Exists(sFolder) ) {
				m_btnChange.Enabled = true;
				return;
			}
			m_btnChange.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				Application.Idle -= m_evtIdle;
				if(components != null) 	components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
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

        private string ChooseFolder(string title) {
            return Shell.ChooseDirectory("", null);
        }
		private void m_btnBrowse_Click(object sender, System.EventArgs e) {
			string sFolder = ChooseFolder("Choose source directory");
			// A null result from the chooser leaves the current folder text unchanged.
			if( sFolder != null ) {
				m_textSrc.Text = sFolder;
			}
		}

		/// <summary>
		/// Depth-first: a directory's own AssemblyInfo.cs comes before those of its subdirectories,
		/// which follow in Directory.GetDirectories order. An unreadable directory throws out of
		/// the whole walk.
		/// </summary>
		private ArrayList GetAllAssemblyFiles(string sDir) {
			ArrayList dirs = new ArrayList();

			string fn = Path.Combine(sDir,"AssemblyInfo.cs");
			if( File.Exists(fn) ) dirs.Add(fn);

			string []subDir = Directory.GetDirectories(sDir);
			foreach(string s in subDir) {
				ArrayList lst = GetAllAssemblyFiles(s);
				if( lst.Count != 0 ) 
					dirs.AddRange(lst);
			}
			
			return dirs;
		}

		/// <summary>
		/// Minor is multiplied by 100 to undo the constructor's division, giving
		/// major.minor.build.revision for the AssemblyVersion and AssemblyFileVersion attributes.
		/// </summary>
		private string NewVersion() {
			double n = ((double)m_udMinor.Value)*100;
			return String.Concat(((int)m_udMajor.Value).ToString() ,"." ,n.ToString() ,"." ,((int)m_udBuild.Value).ToString() ,"." ,((int)m_udRevision.Value).ToString());
		}

		/// <summary>
		/// Builds a two-part major.minor string with minor multiplied by 10. ChangeFrameworkVersion
		/// prefixes it with "v" for TargetFrameworkVersion and writes it bare into
		/// RequiredTargetFramework.
		/// </summary>
		private string NewVersionF() {
			double n = ((double)m_udMinor.Value)*10;
			return String.Concat(((int)m_udMajor.Value).ToString() ,"." ,n.ToString());
		}
		
		private void ChangeAssembly() {
			ArrayList lstAssFiles = GetAllAssemblyFiles(m_textSrc.Text);

			string sNewVer = NewVersion();

			int nChanged = 0;

			// The progress bar counts files, so Value reaches Maximum on the last one; the status
			// bar shows the name of the folder holding the current file.
			m_progressBar.Maximum = lstAssFiles.Count;
			for( int idx=0; idx<lstAssFiles.Count; idx++) {
				string sFn = lstAssFiles[idx] as string;
				
				m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(sFn));

				if( ChangeVersion(sFn,sNewVer)) nChanged++;

				m_progressBar.Value = idx+1;
			}

			string sMsg = String.Format("Found {0} files, {1} changed",lstAssFiles.Count,nChanged);
			MessageBox.Show(sMsg);

			m_progressBar.Value = 0;
			m_statusBar.Text = "";
		}   

		private string[] GetAllProjectFiles(string sDir) {
			return Directory.GetFiles(sDir, "*.csproj",SearchOption.AllDirectories);
		}

		private void ChangeFramework() {
            string []lstAss = GetAllProjectFiles(m_textSrc.Text);
            string fnAss = NewVersionF();
            m_progressBar.Maximum = lstAss.Length;
            int nChanged = 0;
            for( int idx = 0; idx < lstAss.Length; idx++) {
                string fn = (string)lstAss.GetValue(idx);

                m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(fn));

                if( ChangeFrameworkVersion(fn, fnAss) ) nChanged++;
    
                m_progressBar.Value = idx+1;
            }
            string sMsg = String.Format("Found {0} files, {1} changed",lstAss.Length,nChanged);
            MessageBox.Show(sMsg);

            m_progressBar.Value = 0;
            m_statusBar.Text = "";
		}   


        private void Change2Ref() {
            string []lstAss = GetAllProjectFiles(m_textSrc.Text);
            // The root is the last segment of the source path, trimmed of trailing separators so
            // that "C:\src\" still yields "src". The static ChangeAssembly counts folders up to
            // it.
            string fnAss = Path.GetFileName(m_textSrc.Text.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            m_progressBar.Maximum = lstAss.Length;
            int nChanged = 0;
            for( int idx = 0; idx < lstAss.Length; idx++) {
                string fn = (string)lstAss.GetValue(idx);

                m_statusBar.Text = Path.GetFileName(Path.GetDirectoryName(fn));

                if( ChangeAssembly(fn, fnAss) ) nChanged++;
    
                m_progressBar.Value = idx+1;
            }
            string sMsg = String.Format("Found {0} files, {1} changed",lstAss.Length,nChanged);
            MessageBox.Show(sMsg);

            m_progressBar.Value = 0;
            m_statusBar.Text = "";

        }

		/// <summary>
		/// The radio buttons are checked in order; when neither Assembly nor Project(Framework) is
		/// checked, the AssRef path runs.
		/// </summary>
		private void m_btnChange_Click(object sender, System.EventArgs e) {
			if( m_rBA.Checked ) {
				ChangeAssembly();
				return;
			}
			if( m_rbFr.Checked ) {
				ChangeFramework();
				return;
			}
			Change2Ref();
		}

		/// <summary>
		/// Both patterns are always tried, because both calls run before their results are
		/// combined. Each call reads and rewrites the file on its own, so the second sees the first
		/// one's edit. Returns true if either attribute was found.
		/// </summary>
		private bool ChangeVersion(string sFn,string sVer) {

			bool b1 = ChangeVersion(sFn, sVer, "AssemblyVersion(\""); 
			bool b2 = ChangeVersion(sFn, sVer, "AssemblyFileVersion(\"");

			if( b1 == false ) return b2;
			return true;
		}

		private bool ChangeVersion(string sFn,string sVer, string sPat) {

			StreamReader sr = new StreamReader(sFn);
			string sBuff = sr.ReadToEnd();
			StringBuilder sb = new StringBuilder(sBuff);
			sr.Close();
			int ndx = sBuff.LastIndexOf(sPat);
			if( ndx < 0 ) return false;

			int n2=ndx + sPat.Length;
			int n3 = sBuff.IndexOf("\"",n2);
			sb.Remove(n2,n3-n2);	
			sb.Insert(n2,sVer);
			sBuff = sb.ToString();
			
			StreamWriter sw = new StreamWriter(sFn,false);
			sw.Write(sBuff);
			sw.Close();
			return true;

		}

        private bool ChangeFrameworkVersion(string sFn,string sVer) {
            try {
                string rtf = "RequiredTargetFramework";
                string tfv = "TargetFrameworkVersion";
                XmlDocument xD = new XmlDocument();
                xD.Load(sFn);
                XmlElement xE = xD.DocumentElement;
                string ns = xE.NamespaceURI;
                // The root's first child is taken as the group that holds TargetFrameworkVersion.
                // An existing element there is overwritten; otherwise one is appended in the
                // navigator's namespace.
                XmlElement pE = xE.FirstChild as XmlElement;
                XPathNavigator nvg = pE.CreateNavigator();

                if( nvg.MoveToChild(tfv,ns) ) nvg.SetValue("v"+sVer);
                else nvg.AppendChildElement(nvg.Prefix, tfv, nvg.LookupNamespace(nvg.Prefix), "v"+sVer);

                nvg = xE.CreateNavigator();
                // Every RequiredTargetFramework element anywhere in the project gets the bare
                // version.
                XPathNodeIterator z = nvg.SelectDescendants(rtf, ns, false);
                bool found = false;
                while( z.MoveNext() ) { found=true; z.Current.SetValue(sVer); }

                // If none exist, the first ItemGroup after the root's first child receives a
                // System.Core Reference carrying RequiredTargetFramework. An empty Reference is
                // inserted after the group's first child and then replaced through OuterXml, so it
                // becomes the group's second child.
                if( found == false ) {
                    nvg = xE.CreateNavigator();
                    nvg.MoveToFirstChild();
                    while( nvg.MoveToNext() ) {
                        if( nvg.Name != "ItemGroup" ) continue;
                        nvg.MoveToFirstChild();
                        nvg.InsertElementAfter("","Reference",ns,"");
                        nvg.MoveToNext();
                        nvg.OuterXml = "<Reference Include=\"System.Core\"><"+rtf+">"+sVer+"</"+rtf+"></Reference>";
                        break;
                    }
                }
                xD.Save(sFn);
            } catch( Exception e ) {
                MessageBox.Show(e.Message, "Failed to change "+sFn);
                return false;
            }
            return true;  
        }

        /// <summary>
        /// Replaces the first ItemGroup item whose XML contains "AssemblyInfo.cs" with a Compile
        /// item linking Version\AssemblyInfo.cs, reached by one "..\" per folder between the
        /// project and root. Only ItemGroups that follow a PropertyGroup sibling are searched,
        /// moving through each group's Compile siblings. Returns true after saving the first
        /// replacement, and false when nothing matched or an error was shown.
        /// </summary>
        public static bool ChangeAssembly(string sFn,string root) {
            try {
                string xAss = "<Compile Include=\"{0}Version\\AssemblyInfo.cs\"><Link>AssemblyInfo.cs</Link></Compile>";
                XmlDocument xD = new XmlDocument();
                xD.Load(sFn);
                XmlElement xE = xD.DocumentElement;
                string ns = xE.NamespaceURI;
                XmlElement pE = xE.FirstChild as XmlElement;
                XPathNavigator nvg = pE.CreateNavigator();

                nvg = xE.CreateNavigator();
                string abbFn;
                string deltaRoot;
                string outerRoot;

                if( nvg.MoveToChild("PropertyGroup", ns) == false ) return false;
                char[] sep = { '\\' };
                do {
                    XPathNavigator nvg1 = nvg.CreateNavigator();
                    while( nvg1.MoveToNext("ItemGroup", ns) ) {
                        XPathNavigator nvg2 = nvg1.CreateNavigator();
                        nvg2.MoveToFirstChild();
                        do {
                            string xml = nvg2.OuterXml;
                            if( xml.IndexOf("AssemblyInfo.cs") > 0 ) {
                                abbFn = Path.GetDirectoryName(sFn);
                                string[] pr = abbFn.Split(sep);
                                deltaRoot="";
                                // Walks the project directory's segments from the innermost
                                // outward, adding "..\" until a segment equals root, ignoring
                                // case. For C:\src\lib\Gen\x.csproj with root "src", it passes Gen
                                // and lib and stops at src, giving ..\..\Version\AssemblyInfo.cs.
                                // The first segment is never compared.
                                for(int idx=pr.Length-1; idx>0; idx--) {
                                    if( string.Equals(pr[idx], root, StringComparison.OrdinalIgnoreCase) ) break;
                                    deltaRoot = "..\\"+deltaRoot;                                    
                                }
                                outerRoot = String.Format(xAss,deltaRoot);
                                nvg2.OuterXml = outerRoot;
                                xD.Save(sFn);
                                return true;
                            }
                        } while( nvg2.MoveToNext("Compile", ns) );
                    }
                } while( nvg.MoveToNext("PropertyGroup", ns) );
            } catch( Exception e ) {
                MessageBox.Show(e.Message, "Failed to change "+sFn);
                return false;
            }
            return false;  
        }


	}
}
