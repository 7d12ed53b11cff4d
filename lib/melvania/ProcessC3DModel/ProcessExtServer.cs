/*
 * Builds a command line for the external ProcessScans.exe, starts it or holds it back, and tracks
 * the run under a generated id. Callers start each task with SetScanName, which resets the
 * argument line and the output list. They then call any of the Set methods, and each one appends a
 * quoted-if-needed option. MakeTasksAsync then packs the arguments and the output paths into one
 * array and resets the builder. Started processes go in m_processes and held-back tasks go in
 * m_delayed. Terminate, TerminateAll and Close remove entries from both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using norlania.lib.math;
using System.Reflection;

namespace melvania.ProcessC3DModel
{
    public class ProcessExtServer
    {
        private string m_AppName;

        /// <summary>
        /// Maps a task id to its process and its parameter array. Element 0 of the array is the
        /// argument line and the rest are the output paths.
        /// </summary>
        private Dictionary<string, Tuple<Process, string[]>> m_processes;
        private Dictionary<string, string[]> m_delayed;
        /// <summary>
        /// Starts at zero, so the first task id is "ID1".
        /// </summary>
        private int m_nid;
        private string m_argline;
        private string m_scanname;
        /// <summary>
        /// Full paths of the files the current task will write, added by the cloud, image and
        /// markers options.
        /// </summary>
        private List<string> m_outfiles;

        public ProcessExtServer()
        {
            string dllPath = Assembly.GetExecutingAssembly().Location;

            // The executable is expected in the same folder as this assembly.
            m_AppName = Path.Combine(Path.GetDirectoryName(dllPath), "ProcessScans.exe");

            m_processes = new Dictionary<string, Tuple<Process, string[]>>();
            m_delayed = new Dictionary<string, string[]>() ;
        }

        private void AddParam(string par)
        {
            // A value with a space is wrapped in quotes, so a path like C:\My Scans\a.c3d stays
            // one argument.
            if (par.Contains(' ')) par = "\"" + par + "\"";
            if (m_argline == "")
            {
                m_argline = par;
            }
            else
            {
                m_argline += " " + par;
            }
        }

        /// <summary>
        /// Must come before the other Set methods, because it clears the argument line and creates
        /// the output list that the export methods add to.
        /// </summary>
        public void SetScanName(string fname)
        {
            m_scanname = Path.GetFullPath(fname);
            m_argline = "";
            AddParam("-scan:" + m_scanname);
            m_outfiles = new List<string>();
        }

        public void SetScanName(string fname, string rprname)
        {
            m_scanname = Path.GetFullPath(fname);
            rprname = Path.GetFullPath(rprname);
            m_argline = "";
            // Gives the scan path and the second path as one value, separated by "::".
            AddParam("-scan:" + m_scanname + "::"+ rprname);
            m_outfiles = new List<string>();
        }

        public void SetAreas(string _areas)
        {
            AddParam("-areas:" + _areas);
        }

        public void SetGeoData(string fbase, string units, bool expandbase)
        {
            fbase = Path.GetFullPath(fbase);
            // For example, with units "m" and expandbase true, the option reads -base:<full
            // path>::m:E.
            AddParam("-base:" + fbase + "::" + units + (expandbase?":E":""));
        }

        public void SetCameraInfo(string cameratype, string camdata, string folder, bool improvepos, bool savediffpics)
        {
            camdata = Path.GetFullPath(camdata);
            folder = Path.GetFullPath(folder);
            string spar = "-camera:" + camdata + "::" + folder + "::" + cameratype;
            // The flag letters come after one colon, so improvepos alone gives "...::cameratype:I"
            // and both flags give ":ID".
            if (improvepos || savediffpics )
            {
                spar += ":";
                if (improvepos)spar+="I";
                if (savediffpics)spar+="D";
            }
            AddParam(spar);
        }

        public void SetFilters(string filters)
        {
            AddParam("-filters:" + filters);
        }

        /// <summary>
        /// For example, ZUp false, UseTilt true, AbsPan false and Trans null give -transform:YT.
        /// When every flag is at its default, no option is added.
        /// </summary>
        public void SetExportCoordinates( bool ZUp, bool AbsPan, bool UseTilt, string Trans)
        {
            string sflag = "";
            if (!ZUp) sflag += "Y";
            if (UseTilt) sflag += "T";
            if (AbsPan) sflag += "P";
            if (Trans != null)
            {
                sflag += "M:" + Path.GetFullPath(Trans);
            }
            if (sflag != "")
            {
                AddParam("-transform:" + sflag);
            }
        }

        public void SetExportBrightness(bool aadj, double brightAdj)
        {
            AddParam("-brightness:"+ (aadj?"T:":"F:")+ InvDouble.toString(brightAdj, "F2"));
        }

        public void SetLFSmooth(int smooth)
        {
            AddParam("-lfsmooth:" + smooth);
        }

        public void SetAltitude(double altitude)
        {
            AddParam("-altitude:" + InvDouble.toString(altitude,"F2"));
        }

        public void SetDCorr(double dcorr)
        {
            AddParam("-dcorr:" + InvDouble.toString(dcorr,"F3"));
        }

        public void SetCloudExport(string outname, string format, string units, double percent, bool eqres, bool ongrid, int maxnpt)
        {
            outname = Path.GetFullPath(outname);
            m_outfiles.Add(outname);
            string spar = "";
            if (eqres || ongrid)
            {
                // For example, eqres and ongrid both true add ":EG" after maxnpt, and both false
                // add nothing.
                spar = ":" +(eqres?"E":"") + (ongrid?"G":"");
            }
            AddParam("-cloud:" + outname + "::" + format + ":" + units + ":" + InvDouble.toString(percent, "F4") + ":" + maxnpt + spar);
        }

        public void SetPictureExport(string outname, double ppd, bool spherical, int maxnpt)
        {
            outname = Path.GetFullPath(outname);
            m_outfiles.Add(outname);
            AddParam("-image:" + outname + "::" + InvDouble.toString(ppd,"F2")+":"+maxnpt+ (spherical?":S":""));
        }

        public void SetMarkersSearch(string outname, string units)
        {
            outname = Path.GetFullPath(outname);
            m_outfiles.Add(outname);
            AddParam("-markers:" + outname + "::" + units);
        }

        public void SetMarkersMode(int _maxnmrk, bool _rect, bool _sph, double rmin, double rmax)
        {
            // At least one mode is always sent, because spherical off forces rectangular on. So
            // (5, false, false, ...) gives -mrkmode:5:R, and spherical alone gives
            // -mrkmode:5:S:rmin:rmax.
            _rect=_rect||!_sph;
            string spar = "-mrkmode:" + _maxnmrk+":";
            if(_rect)
            {
                spar+="R";
            }
            if (_sph)
            {
                spar += "S:"+ InvDouble.toString(rmin,"F3") +":"+ InvDouble.toString(rmax, "F3");
            }
            AddParam(spar);
        }

        public void SetWaitUser()
        {
            AddParam("-wait");
        }


        /// <summary>
        /// Puts the argument line in front of the output paths, then empties the builder state. The
        /// next task then starts from an empty argument line.
        /// </summary>
        private string[] MakeTaskParameters()
        {
            m_outfiles.Insert(0,m_argline);
            string[] pars = m_outfiles.ToArray();
            m_outfiles.Clear();
            m_argline = "";
            return pars;
        }

        /// <summary>
        /// A delayed task is only stored under its id, and no process is started for it. Either
        /// way, the id is returned for later Terminate calls.
        /// </summary>
        public string MakeTasksAsync(bool _delayed)
        {
            string[] pars=MakeTaskParameters();
            string xid = "ID"+(++m_nid);

            if (_delayed)
            {
                m_delayed.Add(xid, pars);
            }
            else RunProcess(xid, pars);
            return xid;
        }

        private void RunProcess(string id, string[] pars)
        {
            string folder = null;
            try
            {
                // The folder comes from the last scan name set, so the command file is written
                // beside the scan.
                folder = Path.GetDirectoryName(m_scanname);
                ProcessStartInfo scanInfo = new ProcessStartInfo();
                scanInfo.FileName = m_AppName;
                scanInfo.Arguments = pars[0];
                // Overwrites the command file on each start, leaving the most recent command line
                // there.
                StreamWriter sw = new StreamWriter(Path.Combine(folder, "$$processc3d.cmd"));
                sw.WriteLine(scanInfo.FileName + " " + scanInfo.Arguments);
                sw.Close();
                var proc = Process.Start(scanInfo);
                // Only a process that started is recorded. After a failure the id is returned but
                // does not count in GetNProcesses.
                m_processes.Add(id, new Tuple<Process, string[]>(proc, pars));
            }
            catch(Exception ex)
            {
                // If the failure happened before the scan folder was known, the error log goes to
                // the current folder. It records the id, every parameter, the message and the
                // stack trace.
                if (folder == null) folder = ".";
                string err = Path.Combine(folder, "$$ProcessExtServer.elog");
                StreamWriter sw = new StreamWriter(err);
                sw.WriteLine(id);
                foreach(string s in pars)
                {
                    sw.WriteLine(s);
                }
                sw.WriteLine("-----------");
                sw.WriteLine(ex.Message);
                sw.Write(ex.StackTrace);
                sw.Close();
            }
            
        }

        public void Terminate(string id, bool force)
        {
            // A delayed id is just dropped. A running process is killed and forgotten only when
            // force is set, and otherwise it stays recorded.
            if (m_delayed.ContainsKey(id))
            {
                m_delayed.Remove(id);
            }
            else if (force && m_processes.ContainsKey(id))
            {
                var p = m_processes[id];
                p.Item1.Kill();
                m_processes.Remove(id);
            }
        }

        /// <summary>
        /// Delayed tasks are always discarded. Running processes are killed and the list cleared
        /// only when force is set, and only processes that have not exited are killed.
        /// </summary>
        public void TerminateAll(bool force)
        {
            m_delayed.Clear();
            if (force)
            {
                foreach (var p in m_processes)
                {
                    try
                    {
                        if (!p.Value.Item1.HasExited) p.Value.Item1.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // The process ended between the check and the kill.
                    }
                }
                m_processes.Clear();
            }
        }

        public int GetNProcesses()
        {
            return m_processes.Count;
        }

        /// <summary>
        /// Kills every running process and discards all delayed tasks.
        /// </summary>
        public void Close()
        {
            TerminateAll(true);
        }
    }
}
