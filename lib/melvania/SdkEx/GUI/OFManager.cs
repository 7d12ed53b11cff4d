/*
 * Tracks where a scan is saved as a .c3d file and proposes file names that do not overwrite
 * earlier scans. OFManagerSource exposes a GUIScanParameters object's scan file name and date flag
 * through IOutFilenameManagerSource. OutFilenameManager reads and writes the path through that
 * source via WorkPath. Generated names are a prefix, then either an underscore or an
 * underscore-framed date when GenDate is set, then a three-digit number one past the highest
 * already in the target directory. The source sits in a static field, so Init, Update or the
 * public constructor must set it before any naming method runs, and every instance shares it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using melvania.lib.Winc;
using melvania.SdkEx.Processing;

namespace melvania.SdkEx.GUI
{

    /// <summary>
    /// Source for OutFilenameManager
    /// </summary>
    public class OFManagerSource : IOutFilenameManagerSource
    {
        GUIScanParameters m_pref;

        public OFManagerSource(GUIScanParameters _pref)
        {
            m_pref = _pref;
        }


        /// <summary>
        /// Maps to InsertDateInC3DName; when true, GetPrefix puts the current date into generated
        /// names.
        /// </summary>
        public bool GenDate
        {
            get
            {
                return m_pref.InsertDateInC3DName;
            }
        }

        /// <summary>
        /// Reads and writes ScanFileName directly, so setting WorkPath on the manager updates the
        /// parameters object.
        /// </summary>
        public string OutFileName
        {
            get
            {
                return m_pref.ScanFileName;
            }
            set
            {
                m_pref.ScanFileName = value;
            }
        }

    }



    /// <summary>
    /// Manager for output filenames
    /// </summary>
    public class OutFilenameManager
    {
        /// <summary>
        /// Static, so every OutFilenameManager shares one source; Init or Update on any instance
        /// redirects all of them, while m_wp stays per instance.
        /// </summary>
        static IOutFilenameManagerSource m_src;

        // External and internal storage for output filename
        string m_wp;

        /// <summary>
        /// ScanFileName externally stored
        /// </summary>
        public string pn_ScanFileName = "ScanFileName";


        /// <summary>
        /// Structured scanning prefix
        /// </summary>
        string CPref
        {
            get
            {
                // The prefix is taken from the current file name up to its first underscore, so
                // Scan_007.c3d yields Scan; with no WorkPath the fallback _CPref is used.
                string fname = WorkPath;
                if (string.IsNullOrEmpty(fname))
                    return _CPref;

                fname = Path.GetFileName(fname);
                return FindCPref(fname);
            }
        }

        string FindCPref(string _fn)
        {
            // A name with no underscore, or one starting with it (index 0), is returned whole,
            // extension included when called from CPref.
            int ind = _fn.IndexOf('_');
            if (ind > 0) return _fn.Substring(0, ind);
            else return _fn;
        }

        /// <summary>
        /// Constant extension for C3D files used in scanning
        /// </summary>
        string CExt = ".c3d";
        string _CPref = "Scan";


        public SaveFileDialog saveFileDialog1 = new SaveFileDialog();

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected OutFilenameManager()
        {
            // This constructor sets no source; naming methods then rely on one already placed in
            // the static field.
            InitDialogParams();
        }

        public OutFilenameManager(IOutFilenameManagerSource _src)
        {
            Init(_src);
            InitDialogParams();
        }

        /// <summary>
        /// Update from new source
        /// </summary>
        public void Update(IOutFilenameManagerSource _src)
        {
            // WorkPath is read before the swap so a path lazily loaded from the old source is
            // kept, then written back so the new source receives it.
            string wp = WorkPath;
            m_src = _src;
            WorkPath = wp;
        }

        public bool Inited
        {
            get
            {
                return m_src != null;
            }
        }

        /// <summary>
        /// Manage filename initialisation
        /// </summary>
        public void Init(IOutFilenameManagerSource _src)
        {
            m_src = _src;

            // With no stored path the default name in Preferences.FilesDirectory is used;
            // otherwise a fresh non-overwriting name in the same directory replaces the stored
            // one.
            string fname = WorkPath;
            if (fname == "" || fname == null)
                WorkPath = DefaultFilePath(CPref, CExt);
            else WorkPath = NewFilename();
        }

        /// <summary>
        /// Preset default file name
        /// </summary>
        protected string DefaultFilePath(string _pref, string _ext)
        {
            // With prefix Scan, GenDate off and extension .c3d this gives
            // FilesDirectory\Scan_001.c3d.
            return Path.Combine(
                Preferences.FilesDirectory,
                cstrScan001(_pref) + _ext
             );
        }

        /// <summary>
        /// Initialise parameters for the standard SaveFileDialog
        /// </summary>
        protected void InitDialogParams()
        {
            saveFileDialog1.Filter = "Save compressed scan file (*.c3d)|*.c3d";
        }

        public bool HasDirectory()
        {
            return Directory.Exists(Path.GetDirectoryName(WorkPath));
        }

        public bool HasFileName()
        {
            string fname = WorkPath;
            // True only when the path could be written without overwriting: the directory exists
            // and the file does not yet.
            return Directory.Exists(Path.GetDirectoryName(fname)) && !File.Exists(fname);
        }

        /// <summary>
        /// Overriding file naming
        /// </summary>
        public string NewFilename(string _pref, string _ext)
        {
            string fname = WorkPath;
            // Without a usable directory the default path is returned, so numbering restarts at
            // 001 in FilesDirectory.
            if (fname == "" || fname == null || !Directory.Exists(Path.GetDirectoryName(fname)))
                return DefaultFilePath(_pref, _ext);

            string dir = Path.GetDirectoryName(fname);
            string infile = Path.GetFileNameWithoutExtension(fname);
            // A current name not beginning with the requested prefix is replaced by the bare
            // prefix, so parsing then yields a start number of 0.
            if (!infile.StartsWith(_pref))
                infile = _pref;

            string prefix;
            // Example with GenDate off: dir\Scan_004.c3d gives prefix Scan_ and initNum 4; if dir
            // also holds Scan_009.c3d, the next number is 10 and the result is dir\Scan_010.c3d.
            int initNum = ParseSuffix(infile, out prefix); // Input file name parsing
            int Num = BrowseForFreeNumber(dir, prefix, initNum, _ext);

            return Path.Combine(dir, prefix + Num.ToString("000") + _ext);
        }

        /// <summary>
        /// Suggest new file name
        /// </summary>
        public string NewFilename()
        {
            return NewFilename(CPref, CExt);
        }

        /// <summary>
        /// Attempt to use (pre-asigned) file as output
        /// </summary>
        public bool GetFilename()
        {
            string fname = WorkPath;
            string dir = null;

            if (fname != null && fname.Length > 0)
                dir = Path.GetDirectoryName(fname);

            // Without a usable directory the user must pick a location; the suggested name has no
            // directory part, so InitialDirectory is empty. Cancelling returns false and leaves
            // WorkPath unchanged.
            if (dir == null || !Directory.Exists(dir))
            { // file does not exist or has no directory
                saveFileDialog1.FileName = cstrScan001(CPref);
                saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName);
                DialogResult result = saveFileDialog1.ShowDialog((IWin32Window)Form.ActiveForm);
                if (DialogResult.OK == result)
                {
                    WorkPath = saveFileDialog1.FileName;
                    return true;
                }
                else return false;
            }

            if (File.Exists(fname))
            { // do not overwrite the present scan (may be a default name)
                WorkPath = NewFilename();
                return true;
            }

            return true; // a sufficient choice was made elsewhere
        }

        /// <summary>
        /// Force user to define new file path. Return false on cancel.
        /// </summary>
        public bool SetFilename()
        {
            saveFileDialog1.FileName = NewFilename();
            saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName);
            DialogResult result = saveFileDialog1.ShowDialog((IWin32Window)Form.ActiveForm);
            if (DialogResult.OK == result)
            {
                // The user has confirmed the choice in the dialog, so an existing file is deleted
                // first; if deletion throws, false is returned and WorkPath is not changed.
                if (File.Exists(saveFileDialog1.FileName))
                {
                    try
                    {
                        File.Delete(saveFileDialog1.FileName);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
                WorkPath = saveFileDialog1.FileName;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Workhorse external property for filename storage
        /// </summary>
        public string WorkPath
        {
            get
            {
                // Caches the source's name on first read; while m_wp is non-null, later changes
                // made directly on the source are not seen here.
                if (m_wp == null && m_src != null)
                    m_wp = m_src.OutFileName;
                return m_wp;
            }
            set
            {
                // Writes through so the source always holds the latest path set on this manager.
                m_wp = value;
                if (m_src != null)
                    m_src.OutFileName = m_wp;
            }
        }


        ////////////////////////
        /// Auxiliary functions
        ////////////////////////

        /// <summary>
        /// Directory part of WorkPath
        /// </summary>
        public string WorkDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(WorkPath))
                    return null;
                else return Path.GetDirectoryName(WorkPath);
            }
        }


        /// <summary>
        /// Parse number as a suffix.
        /// </summary>
        private int ParseSuffix(string fname, out string prefix)
        {
            char[] chs = fname.ToCharArray();
            // i0 is walked back to the start of the trailing digit run, and idash finds the first
            // underscore, whose left part becomes the short prefix.
            int i0 = chs.Length; // first non-digit

            for (; i0 > 0; i0--)
            {
                if (!char.IsDigit(chs[i0 - 1]))
                    break;
            }
            int idash = 0;
            for (; idash < chs.Length; idash++)
            {
                if (chs[idash] == '_')
                    break;
            }

            string shortprefix = (idash < chs.Length) ? fname.Substring(0, idash) : fname;
            prefix = GetPrefix(shortprefix);

            // At least two trailing digits are needed: Scan_007 gives 7, but Scan_7 or Scan_ give
            // 0. A digit run too large for an int makes Int32.Parse throw OverflowException.
            if (i0 < chs.Length - 1)
            {
                string numstr = fname.Substring(i0);
                int num = Int32.Parse(numstr);
                return num;
            }
            else return 0; // Standard numbering format
        }

        /// <summary>
        /// Look for alternative non-overwriting output name.
        /// </summary>
        public int BrowseForFreeNumber(string dir, string prefix, int initNum, string Ext)
        {
            // The wildcard can match names with other text after the prefix, so each hit is parsed
            // again and counted only if its derived prefix equals prefix.
            string[] fnames = Directory.GetFiles(dir, prefix + "*" + Ext);
            int num = -1;

            foreach (string f in fnames)
            {
                string fn = Path.GetFileNameWithoutExtension(f);
                string pf;
                int x = ParseSuffix(fn, out pf);
                if (pf == prefix)
                {
                    num = Math.Max(num, x);
                }
            }

            // With no matches num stays -1 and the result is initNum; with Scan_001 and Scan_004
            // present and initNum 2, it is 5.
            return Math.Max(num + 1, initNum);
        }


        public string DateString
        {
            get
            {
                DateTime dt = DateTime.Now;
                // Month and day are not zero-padded, giving the form _year_month_day_.
                return "_" + dt.Year + "_" + dt.Month + "_" + dt.Day + "_";
            }
        }

        public string Prefix(string _pr)
        {
            return GetPrefix(_pr);
        }

        public string GetPrefix(string _start)
        {
            // Reads the static source, so calling this before a source is set throws
            // NullReferenceException.
            if (m_src.GenDate)
                return _start + DateString;
            else return _start + "_";
        }



        /// <summary>
        /// Initial filename for scan.
        /// </summary>
        private string cstrScan001(string pref)
        {
            // Gives the first name in a series, e.g. Scan_001 with GenDate off.
            return Prefix(pref) + "001";
        }

        public void UpdateScanId(int id)
        {
            if (WorkPath == null)
                return;

            string fname = Path.GetFileName(WorkPath);

            // Only a name that starts with digits followed by an underscore is renamed; a name
            // without an underscore, or with a non-digit before it, is left unchanged.
            int ind = fname.IndexOf('_');

            if (ind < 0)
                return;

            for (int i = 0; i < ind; i++)
            {
                if (!Char.IsDigit(fname[i]))
                    return;
            }

            // Example: 12_Scan.c3d with id 7 becomes 7_Scan.c3d in the same directory; a name
            // starting with an underscore gets the id put in front of it.
            fname = id.ToString() + fname.Substring(ind);
            WorkPath = Path.Combine(Path.GetDirectoryName(WorkPath), fname);

        }
    }



}
