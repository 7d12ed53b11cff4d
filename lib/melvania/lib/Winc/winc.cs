/*
 * Stores per-user settings in a folder under the user's application data, and wraps common
 * WinForms dialogs and cross-thread calls. Preferences builds that folder path from the company
 * name, the executable's name and a shortened file version, creating each level on demand. It
 * loads default parameters from embedded resources and merges in the user's saved XML file when
 * one exists. Prompt is a modal single-line text input dialog. InvHelper runs delegates on a
 * control's UI thread, and Shell returns chosen paths from folder and file dialogs, or null when
 * the user cancels.
 */
using System;
using System.Windows.Forms;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using System.IO;
namespace melvania.lib.Winc
{
    public class Preferences
    {
        /// <summary>
        /// Reads the process-level environment variable and falls back to "Torsara" when it is
        /// unset or empty, so the value is re-read on every access.
        /// </summary>
        static public string CompanyName
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("CompanyName", EnvironmentVariableTarget.Process);
                if (s != null && s != "")
                    return s;
                else
                    return "Torsara";
            }
        }
        protected string m_PrefFilename = "ProcessingPrefs.xml";
        protected Preferences()
        {

        }
        /// <summary>
        /// Registers parameter descriptions from an assembly resource, then loads defaults from the
        /// embedded XML resource FixedName. The user's saved file is merged in only if it exists.
        /// Failures while reading the user file are logged and the defaults are kept, but failures
        /// in resource loading reach the caller.
        /// </summary>
        public Preferences(Type AssType, string DescrName, string FixedName)
        {
            PDescr.RegisterFromResource(AssType.Assembly, DescrName);
            var doc = new System.Xml.XmlDocument();
            var st = GRes.Inst(AssType).ResourceStream(FixedName);
            doc.Load(st);
            m_spars = new RootVParams();
            m_spars.FromXml(doc.DocumentElement);
            try
            {
                if (File.Exists(PreferencesFilePath))
                {
                    VParams pars = new RootVParams();
                    pars.Load(PreferencesFilePath);
                    m_spars.Add((IParams)pars);
                }

            }
            catch (Exception xc)
            {
                LogWin.Default.Log.WriteLine("Error :" + xc.Message);
            }
        }
        /// <summary>
        /// Registers descriptions but leaves m_spars as an empty root, so a derived class must fill
        /// it.
        /// </summary>
        protected Preferences(Type AssType, string DescrName)
        {
            PDescr.RegisterFromResource(AssType.Assembly, DescrName);
            m_spars = new RootVParams();
        }
        /// <summary>
        /// Static and separate from the per-instance m_spars; nothing in this class assigns it, so
        /// it holds whatever a caller set.
        /// </summary>
        static private RootVParams m_Spars;
        static public RootVParams Prefs
        {
            set { m_Spars = value; }
            get { return m_Spars; }
        }
        protected RootVParams m_spars;
        /// <summary>
        /// Resolves PreferencesFilePath at call time, which may create the company and application
        /// folders before writing.
        /// </summary>
        public void Save()
        {
            m_spars.Save(PreferencesFilePath);
        }

        static string m_Files = "C3DFiles";
        /// <summary>
        /// Every read checks the file system and creates the folder if absent, so callers can write
        /// into the returned path at once.
        /// </summary>
        static public string CompanyDirectory
        {

            get
            {
                string ad = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string dir = Path.Combine(ad, CompanyName);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;

            }
        }
        static public string FilesDirectory
        {
            get
            {
                string dir = Path.Combine(CompanyDirectory, m_Files);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static public string ApplicationDirectory
        {

            get
            {
                // The version is joined with a space, e.g. AppName "Viewer" and Version "3.05"
                // give "<company dir>\Viewer 3.05", so each version keeps separate settings.
                string dir = Path.Combine(CompanyDirectory, AppName);

                dir = dir + " " + Version;

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;

            }
        }

        static public string AppName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            }
        }
        static public string Version
        {
            get
            {

                string path = Application.ExecutablePath;

                //Создается объект и получается информация о версии файла.
                var myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                //получение версии файла
                string myFileVersion = myFileVersionInfo.FileVersion;
                var p = myFileVersion.Split('.');
                myFileVersion = p[0] + "." + (int.Parse(p[1]) / 100.0).ToString("f2").Substring(2);

                return myFileVersion;
            }
        }
        /// <summary>
        /// Virtual so a derived class can relocate the file; the default combines the application
        /// folder with m_PrefFilename, which derived classes may also change.
        /// </summary>
        virtual public string PreferencesFilePath
        {
            get
            {
                string fn = Path.Combine(ApplicationDirectory, m_PrefFilename);

                return fn;
            }
        }
        public IVParams Pre { get { return m_spars; } }
    }

    public class Prompt : Form
    {
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button Cancel;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button OK;
        /// <summary>
        /// Static, so it is shared by all Prompt instances; PromptDialog clears it before each
        /// show.
        /// </summary>
        private static string resultText;

        /// <summary>
        /// Private; instances are created only through PromptDialog.
        /// </summary>
        private Prompt(string caption, string label, string initext)
        {
            InitializeComponent();
            Text = caption;
            label1.Text = label;
            textBox1.Text = initext;
        }
        protected override void Dispose(bool bdisp)
        {
            if (bdisp && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(bdisp);
        }
        private void InitializeComponent()
        {
            this.Cancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(147, 80);
            this.Cancel.Name = "Cancel";
            this.Cancel.TabIndex = 3;
            this.Cancel.Text = "Cancel";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(14, 48);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(208, 20);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(14, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 24);
            this.label1.TabIndex = 2;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Location = new System.Drawing.Point(14, 80);
            this.OK.Name = "OK";
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Prompt
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(236, 113);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.Cancel,
																		   this.label1,
																		   this.textBox1,
																		   this.OK});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Prompt";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Disposes the form once it closes, so the text box is no longer usable afterwards; this
        /// is why OK_Click copies the text out first.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.Dispose();
        }


        /// <summary>
        /// Copies the text into the static field before closing; setting DialogResult ends the
        /// modal loop.
        /// </summary>
        private void OK_Click(object sender, System.EventArgs e)
        {
            resultText = textBox1.Text;
            DialogResult = DialogResult.OK;
        }
        public static string PromptDialog(Form parent, string capt, string label)
        {
            return PromptDialog(parent, capt, label, "");
        }
        /// <summary>
        /// Returns null on Cancel, Escape or closing the window. Pressing OK with an empty box
        /// returns an empty string, not null.
        /// </summary>
        public static string PromptDialog(Form parent, string capt, string label, string initext)
        {
            Prompt pd = new Prompt(capt, label, initext);
            resultText = null;
            if (pd.ShowDialog(parent) == DialogResult.OK)
                return resultText;
            return null;
        }
    }
    /// <summary>
    /// Wraps the params array in an outer array so that Invoke passes the caller's whole argument
    /// array to the delegate as its single argument instead of spreading its elements.
    /// </summary>
    static public class InvHelper
    {
        /// <summary>
        /// Blocks until the delegate has run on the control's thread; any exception it throws is
        /// logged and not rethrown.
        /// </summary>
        static public void Call(Control c, Thread2ThreadCall fun, params object[] list)
        {
            object[][] p = new object[1][] { list };

            try
            {
                c.Invoke(fun, p);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }
        /// <summary>
        /// Queues the delegate and returns at once; only errors in posting are caught here, not
        /// exceptions thrown later inside the delegate.
        /// </summary>
        static public void CallB(Control c, Thread2ThreadCall fun, params object[] list)
        {
            object[][] p = new object[1][] { list };

            try
            {
                c.BeginInvoke(fun, p);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }
        /// <summary>
        /// Returns the delegate's result, or null if it failed, so a null result can mean either.
        /// </summary>
        static public object CallR(Control c, Thread2ThreadCallR fun, params object[] list)
        {
            object[][] p = new object[1][] { list};
            object r = null;
            try
            {
                r = c.Invoke(fun, p);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }

            return r;
        }
    }
    public class Shell { 
     /// <summary>
     /// Returns the selected folder below rootdir, or null if the dialog was not confirmed; newbtn
     /// controls whether the user may create folders.
     /// </summary>
     public static string ChooseDirectory(Form frm, string caption, System.Environment.SpecialFolder rootdir,bool newbtn)
		{
			FolderBrowserDialog f = new FolderBrowserDialog();

			f.RootFolder = rootdir;
			f.ShowNewFolderButton = newbtn;
			DialogResult rs = f.ShowDialog(frm);
			if (rs != DialogResult.OK)
				return null;

			return f.SelectedPath;
		}
        public static string ChooseFile(string caption, string filter, string fn)
        {

            using (OpenFileDialog opd = new OpenFileDialog())
            {

                opd.Title = caption;
                // The caller's filter must be in "description|pattern" pairs; All Files is
                // appended last and FilterIndex 1 (one-based) preselects the caller's first entry.
                opd.Filter = filter + "|All Files (*.*)|*.*";

                opd.CheckFileExists = true;
                opd.CheckPathExists = true;
                opd.FilterIndex = 1;
                // A non-empty fn is split so the dialog opens in its folder with its name
                // prefilled.
                if (fn != null && fn != "")
                {
                    opd.FileName = Path.GetFileName(fn);
                    opd.InitialDirectory = Path.GetDirectoryName(fn);

                }


                opd.RestoreDirectory = true;
                DialogResult dr = opd.ShowDialog();
                if (DialogResult.OK == dr)
                    return opd.FileName;
                else
                    return null;
            }

        }
        public static string ChooseFile(string caption, string filter)
        {
            return ChooseFile(caption, filter, "");

        }
        public static string[] ChooseFiles(string caption, string filter)
        {
            using (OpenFileDialog opd = new OpenFileDialog())
            {

                opd.Title = caption;
                opd.Filter = filter + "|All Files (*.*)|*.*";
                opd.FileName = "";
                opd.Multiselect = true;
                opd.CheckFileExists = true;
                opd.CheckPathExists = true;
                opd.FilterIndex = 1;
                opd.RestoreDirectory = true;
                DialogResult dr = opd.ShowDialog();
                if (DialogResult.OK == dr)
                    return opd.FileNames;
                else
                    return null;
            }

        }
        /// <summary>
        /// idx receives the one-based filter chosen, e.g. with "Text|*.txt|CSV|*.csv" it is 1 or 2,
        /// or 3 for All Files; it stays -1 on cancel.
        /// </summary>
        public static string ChooseFileForSave(string caption, string filter, string fn, out int idx)
        {
            idx = -1;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {

                bool fnst = fn != null && fn != "";

                sfd.AddExtension = true;
                sfd.Title = caption;
                sfd.Filter = filter + "|All Files (*.*)|*.*";
                sfd.FileName = fnst ? Path.GetFileName(fn) : "";
                sfd.CheckPathExists = true;
                sfd.OverwritePrompt = true;
                sfd.FilterIndex = 1;
                sfd.RestoreDirectory = true;
                if (fnst)
                {

                    string dir = Path.GetDirectoryName(fn);
                    // The initial folder is set only if it exists; otherwise the dialog picks its
                    // own default.
                    if (Directory.Exists(dir))
                        sfd.InitialDirectory = dir;

                }
                DialogResult dr = sfd.ShowDialog();
                if (DialogResult.OK == dr)
                {
                    idx = sfd.FilterIndex;
                    return sfd.FileName;
                }
                else
                    return null;
            }

        }
        /// <summary>
        /// Same dialog for callers that do not need the chosen filter index.
        /// </summary>
        public static string ChooseFileForSave(string caption, string filter, string fn)
        {
            int idx;
            return ChooseFileForSave(caption, filter, fn, out idx);

        }
    }
}
