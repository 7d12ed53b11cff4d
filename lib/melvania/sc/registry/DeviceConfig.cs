/*
 * Loads a scanner registry file into a ConfigRegistry and copies the scanner base configuration
 * files it names into another folder. LoadRegistry must succeed first: it stores both the parsed
 * registry and the registry file path. FileNames and MoveFiles then read those two values.
 * Failures are reported through the returned bool, with the text kept in ErrorMessage and, for
 * copies, also written to the given writer.
 */
using System;
using System.IO;
using System.Collections;

namespace melvania.sc.registry
{
	/// <summary>
	/// Loading, validating and handling scanner registry
	/// </summary>
	public class DeviceConfig
	{
		ConfigRegistry m_crConfiguration;

		public DeviceConfig()
		{
		}

		/// <summary>
		/// Lod and validate registry
		/// </summary>
		/// <param name="fname">Registry file name</param>
		/// <param name="bChkErr">Check validation errors flag</param>
		/// <returns>true if loads and checks are successful</returns>
		public bool LoadRegistry(string fname, bool bChkErr, TextWriter tw)
		{
			if(!File.Exists(fname)) return false;
            // The path is kept even if parsing then fails, because MoveFiles resolves scanner file
            // paths against this file's folder.
            m_fileName = fname;
			//load new config file
			try 
			{
                // The check is case-insensitive; files not ending in zendenix are read as a plain
                // stream with no validation or log writer.
                if (fname.ToLower().EndsWith("zendenix"))
                    m_crConfiguration = DeviceRegistryManager.ReadConfigRegistry(fname, bChkErr, tw);
                else 
                {
                    StreamReader sr = new StreamReader(fname);
                    m_crConfiguration = DeviceRegistryManager.ReadConfigRegistry(sr);
                }
			}
			catch(Exception e)
			{
                // Parse and read errors are not rethrown; the caller reads them from ErrorMessage.
                err = e.Message;
				return false;
			}
			if(m_crConfiguration!=null) return true;
			return false;
		}

		public ConfigRegistry Devices
		{
			get{return m_crConfiguration;}
		}
        public string ErrorMessage
        {
            get { return err; }
        }
        /// <summary>
        /// Requires a successful LoadRegistry, since it reads m_crConfiguration with no null check.
        /// If there are no scanners, the result is an empty array.
        /// </summary>
        public string[] FileNames
        {
            get
            {
                ArrayList sl = new ArrayList();

                if (m_crConfiguration.Scanners != null)
                {
                    foreach (ScannerType st in m_crConfiguration.Scanners)
                        sl.Add(st.ScannerBaseConfig.file);
                }

                string[] arrRet = new string[sl.Count];
                sl.CopyTo(arrRet, 0);
                return arrRet;
            }
        }

        /// <summary>
        /// The files are copied, not moved, and the sources are left in place. The loop stops at
        /// the first missing or uncopied file, so files copied before it stay in destDir.
        /// </summary>
        public bool MoveFiles(string destDir, TextWriter wr, bool bPrp)
        {
            FileInfo fi = new FileInfo(m_fileName);
            string fdir = fi.DirectoryName;
            foreach (string fx in this.FileNames)
            {
                string fn = Path.GetFileName(fx);
                // With bPrp false, files ending in .prp (any case) are skipped.
                if (!bPrp && fn.ToLower().EndsWith(".prp")) continue;
                // Example: for registry C:\cfg\r.zendenix and entry sub\a.bin, the source is
                // C:\cfg\sub\a.bin and the destination is destDir\a.bin, because only the file
                // name is kept.
                string srcFn = Path.Combine(fdir, fx);
                string dstFn = Path.Combine(destDir, fn);
                if (!File.Exists(srcFn))
                {
                    wr.WriteLine(cstrMoveErr1, srcFn);
                    err = String.Format(cstrMoveErr1, srcFn);
                    return false;
                }
                // File.Copy with overwrite fails on a read-only target, so that flag is cleared
                // first.
                if (File.Exists(dstFn) && (File.GetAttributes(dstFn) & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(dstFn, FileAttributes.Normal);
                File.Copy(srcFn, dstFn, true);
                if (!File.Exists(dstFn))
                {
                    wr.WriteLine(cstrMoveErr2, dstFn);
                    err = String.Format(cstrMoveErr2, dstFn);
                    return false;
                }
                // The copy can keep the source's read-only attribute, so it is cleared again for
                // later overwrites.
                if ((File.GetAttributes(dstFn) & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(dstFn, FileAttributes.Normal);
            }
            return true;
        }

        /// <summary>
        /// Copies one file using the same steps as MoveFiles, but reports failure only through the
        /// writer and never sets ErrorMessage.
        /// </summary>
        public static bool CopyFile(string destDir, string _srcFn, TextWriter wr, bool bPrp)
        {
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Copying zendenix from {0} to {1}", _srcFn, destDir);

            FileInfo fi = new FileInfo(_srcFn);
            string fdir = fi.DirectoryName;

            string fn = Path.GetFileName(_srcFn);
            // The source is taken from its own resolved folder and file name, so relative and
            // rooted paths both name the same file.
            string srcFn = Path.Combine(fdir, fn);
            string dstFn = Path.Combine(destDir, fn);
            if (!File.Exists(srcFn))
            {
                wr.WriteLine(cstrMoveErr1, srcFn);
                return false;
            }
            if (File.Exists(dstFn) && (File.GetAttributes(dstFn) & FileAttributes.ReadOnly) != 0)
                File.SetAttributes(dstFn, FileAttributes.Normal);
            File.Copy(srcFn, dstFn, true);
            if (!File.Exists(dstFn))
            {
                wr.WriteLine(cstrMoveErr2, dstFn);
                return false;
            }
            if ((File.GetAttributes(dstFn) & FileAttributes.ReadOnly) != 0)
                File.SetAttributes(dstFn, FileAttributes.Normal);
            return true;
        }

        private string m_fileName;
        private string err = "";
        private const string cstrMoveErr1 = "File not found {0}";
        private const string cstrMoveErr2 = "File not copied {0}";
    }
}
