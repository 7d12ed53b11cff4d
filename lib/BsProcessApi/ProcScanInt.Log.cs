/*
 * Builds time-stamped work-folder names and log-file names, opens the log and routes the global
 * LogWin through it, and writes a scan's header block to a writer. OpenLog keeps the open writer
 * in m_log and its resolved name in m_lastlogname. A repeated call that resolves to the same name
 * reuses the open writer, while every call installs a new LogWin.Default.
 */
using System;
using System.Collections.Generic;

using System.IO;

using melvania.lib.Gen;

using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.common;
using melvania.processing.markers.io;
using melvania.processing.markers;

using melvania.processing.mflib.work;
using norlania.lib.log;

namespace BsProcessApi
{
    public partial class ProcScanInt 
    {
        static string GenTempName(string fn)
        {
            // The sortable "s" time format is used, and its ':' and any '/' become '_' so the
            // result can serve as a folder name next to the scan file.
            return IO.GetFullNameWithoutExtension(fn) + "_" + DateTime.Now.ToString("s").Replace(':', '_').Replace('/', '_');
        }

        void OpenLog(string fn, string ext, bool append)
		{
			fn=IO.GetFullNameWithoutExtension(fn);
			// A trailing "_ex" is dropped before ext is added, so "scan_ex" with ext "_a" and
			// "scan" with ext "_a" both give "scan_a.log" and share one log.
			if (fn.EndsWith("_ex"))
				fn=fn.Substring(0, fn.Length-3);
			fn=fn+ext+".log";
			// The writer is only replaced when the resolved name changes, and the old one is
			// closed first so two writers never stay open at once.
			if (fn!=m_lastlogname)
			{
				if (m_log!=null)
					m_log.Close();
                m_log = new PrefixedWriter(new StreamWriter(new EncryptedStream(fn, !append)));
                m_lastlogname = fn;
			}
			// This runs on every call, even when the writer was kept, so LogWin.Default always
			// points at the current m_log.
			LogEx le=new LogEx(m_log, Console.Out);
			LogWin.Default = new LogWin(m_log, le);
		}

		void ClearParameters()
		{
			m_outfiles = new List<string>();
		}


        /// <summary>
        /// Every cast to ScanParams throws if the header is not a ScanParams; SetScanName calls
        /// this inside a try so such a header only logs an exception.
        /// </summary>
        private void PrintToLog(C3DHeader _Head, TextWriter _tw, string _rprname)
        {
            _tw.WriteLine("========");
            _tw.WriteLine("Scan Name: " + _Head.Name);
            _tw.WriteLine("Scanner ID: " + ((ScanParams)_Head).ScannerId);
            _tw.WriteLine("Scan Date and Time: " + ((ScanParams)_Head).ScanTime);
            _tw.WriteLine("Scanned with ZENDENIX: " + Path.GetFileName(_Head.PrvName));
            _tw.WriteLine("Configuration: " + ((ScanParams)_Head).ConfigName);
            _tw.WriteLine("Density: {0} LPD x {1} PPD",
                ((ScanParams)_Head).HDens, ((ScanParams)_Head).VDens);
            _tw.WriteLine("Processing with zendenix: " + Path.GetFileName(_rprname));
            _tw.WriteLine("========");
        }
    }
}
