// Plain stand-in for the maintenance service of the scanner's internal PC, the server of the
// maintenance client (058 MaintClient, contract IMaintOperations of 059 MaintLib), which is not in
// the tree. It serves the operations the client calls over WCF (BasicHttpBinding) on this machine:
//   MaintServer [port] [datafolder]      (defaults: 8080 and MaintServer in the temp folder)
// Files live under the data folder: the internal PC's own paths (/home/bs/...) under
// DATA/home/bs, paths relative to its media (Img, Log, ...) under DATA/media. Transferred files go
// to /home/bs/tmp and are checked against the RIPEMD160 hash the client sends; a backup writes a
// small image file into Img, a restore needs one there; a registered parameter file is copied to
// /home/bs/Registry. The clock, zone, WiFi mode, channel, switch and MAC address it is given are
// kept in memory and reported back. Every operation is written to its log
// (DATA/home/bs/Log/MaintServer.log and the console); GetLog hands the lines written since the
// last call to the client. Operations the client never calls throw NotSupportedException.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using MaintLib;

namespace MaintServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MaintService : IMaintOperations
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        const string Home = "/home/bs";
        readonly string m_root;
        readonly StringBuilder m_log = new StringBuilder();

        TimeSpan m_clock = TimeSpan.Zero;
        string m_zone = "UTC";
        TimeSpan m_gmt = TimeSpan.Zero;
        string m_mode = "g", m_mac = "02:00:00:00:00:01";
        int m_channel = 6;
        bool m_wifiOn = true;

        string m_transferred;
        FileStream m_upload;
        FileStream m_download;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "MaintServer");
            ServiceHost host = Open(port, root);
            Console.WriteLine("Maintenance server stand-in at {0}, data in {1}", host.BaseAddresses[0], Path.GetFullPath(root));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts the service at http://127.0.0.1:port/ with its data under root.
        /// </summary>
        public static ServiceHost Open(int port, string root)
        {
            var host = new ServiceHost(new MaintService(root), new Uri("http://127.0.0.1:" + port + "/"));
            var b = new BasicHttpBinding();
            b.MaxReceivedMessageSize = 16 * 1024 * 1024;
            b.ReaderQuotas.MaxArrayLength = int.MaxValue;
            b.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            b.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            host.AddServiceEndpoint(typeof(IMaintOperations), b, "");
            host.Open();
            return host;
        }

        public MaintService(string root)
        {
            m_root = Path.GetFullPath(root);
            Directory.CreateDirectory(Map(Home + "/Log"));
            Directory.CreateDirectory(Map("Img"));
            Directory.CreateDirectory(Map("Log"));
        }

        /// <summary>
        /// Path of the internal PC (absolute, or relative to its media) in the data folder.
        /// </summary>
        string Map(string path)
        {
            path = path.Replace('\\', '/');
            string full = path.StartsWith("/") ? Path.Combine(m_root, path.TrimStart('/'))
                                               : Path.Combine(m_root, "media", path);
            full = Path.GetFullPath(full);
            if (!full.StartsWith(m_root))
                throw new UnauthorizedAccessException("outside the data folder: " + path);
            return full;
        }

        bool Log(bool ok, string format, params object[] args)
        {
            string line = string.Format(format, args) + (ok ? "" : ": failed");
            Console.WriteLine(line);
            lock (m_log)
                m_log.AppendLine(line);
            File.AppendAllText(Map(Home + "/Log/MaintServer.log"), DateTime.Now.ToString(TimeFormat) + " " + line + "\n");
            return ok;
        }

        static byte[] Hash(string fn)
        {
            using (var fs = File.OpenRead(fn))
                return RIPEMD160.Create().ComputeHash(fs);
        }

        public string GetLog()
        {
            lock (m_log)
            {
                string s = m_log.ToString().TrimEnd();
                m_log.Clear();
                return s;
            }
        }

        public int InterfaceVersion() { return MaintInterfaceVersionStatic.InterfaceVersion; }
        public bool SystemInstalled() { return true; }
        public bool Ping() { return true; }
        public string GetVersion() { return "MaintServer stand-in, interface " + MaintInterfaceVersionStatic.InterfaceVersion; }
        public bool Test(string value) { return Log(File.Exists(Map(value)), "Test {0}", value); }

        public string GetTime() { return (DateTime.Now + m_clock).ToString(TimeFormat, CultureInfo.InvariantCulture); }

        public bool SetTime(string time)
        {
            DateTime t;
            bool ok = DateTime.TryParseExact(time, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out t);
            if (ok)
                m_clock = t - DateTime.Now;
            return Log(ok, "Time set to {0}", time);
        }

        public ZoneInfo GetZone() { return new ZoneInfo(m_zone, m_gmt); }

        public bool SetZone(string zpath)
        {
            try
            {
                m_gmt = TimeZoneInfo.FindSystemTimeZoneById(zpath).BaseUtcOffset;
                m_zone = zpath;
                return Log(true, "Time zone set to {0} (GMT{1})", zpath, m_gmt);
            }
            catch (Exception)
            {
                return Log(false, "Time zone set to {0}", zpath);
            }
        }

        public bool Transfer(byte[] data, int len, int status)
        {
            try
            {
                if (status == 0)
                {
                    if (m_upload != null)
                        m_upload.Close();
                    m_transferred = Home + "/tmp/" + Path.GetFileName(Encoding.ASCII.GetString(data, 0, len));
                    Directory.CreateDirectory(Map(Home + "/tmp"));
                    m_upload = File.Create(Map(m_transferred));
                    return true;
                }
                if (status == 3)
                {
                    bool same = CRC32.ByteArray2String(Hash(Map(m_transferred))) == CRC32.ByteArray2String(data);
                    return Log(same, "Received {0}", m_transferred);
                }
                m_upload.Write(data, 0, len);
                if (status == 2)
                {
                    m_upload.Close();
                    m_upload = null;
                }
                return true;
            }
            catch (Exception e)
            {
                return Log(false, "Transfer: {0}", e.Message);
            }
        }

        public string TransferedFileName() { return m_transferred; }

        public int ReverseTransfer(string fn, out byte[] data)
        {
            data = new byte[0];
            try
            {
                if (fn != null)
                {
                    if (m_download != null)
                        m_download.Close();
                    Log(true, "Sending {0}", fn);
                    m_download = new FileStream(Map(fn), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    return 0;
                }
                var buf = new byte[64 * 1024];
                int n = m_download.Read(buf, 0, buf.Length);
                if (n > 0)
                {
                    Array.Resize(ref buf, n);
                    data = buf;
                    return 1;
                }
                string name = m_download.Name;
                m_download.Close();
                m_download = null;
                data = Hash(name);
                return 2;
            }
            catch (Exception e)
            {
                Log(false, "Sending {0}: {1}", fn, e.Message);
                return -1;
            }
        }

        public string GetFileList(string dir)
        {
            string d = Map(dir);
            if (!Directory.Exists(d))
                return "";
            string[] files = Directory.GetFiles(d);
            Array.Sort(files, StringComparer.Ordinal);
            for (int i = 0; i < files.Length; i++)
                files[i] = dir.TrimEnd('/') + "/" + Path.GetFileName(files[i]);
            return string.Join(",", files);
        }

        public bool Backup(string filename)
        {
            string fn = Map("Img/" + Path.GetFileName(filename));
            File.WriteAllText(fn, "system image of the maintenance server stand-in, " + GetTime() + "\n");
            return Log(true, "Backup written to Img/{0}", Path.GetFileName(filename));
        }

        public bool Restore(string filename)
        {
            return Log(File.Exists(Map("Img/" + Path.GetFileName(filename))), "System restored from Img/{0}", filename);
        }

        public bool NextBoot(string sfrSD)
        {
            return Log(true, "Next boot from drive {0}", sfrSD);
        }

        public bool NewSoft(string path)
        {
            string[] a = path.Split(' ');
            return Log(File.Exists(Map(a[0])), "Software {0} installed (maintenance service too: {1})", a[0], a.Length > 1 ? a[1] : "False");
        }

        public bool NewZendenix(string path)
        {
            string src = Map(path);
            if (!File.Exists(src))
                return Log(false, "Parameter file {0} registered", path);
            Directory.CreateDirectory(Map(Home + "/Registry"));
            File.Copy(src, Map(Home + "/Registry/" + Path.GetFileName(src)), true);
            return Log(true, "Parameter file {0} registered", Path.GetFileName(src));
        }

        public bool InstallPackage(string path) { return Log(File.Exists(Map(path)), "Package {0} installed", path); }

        public bool ShutDown(bool restart) { return Log(true, restart ? "Restart requested" : "Shutdown requested"); }
        public bool EnableExFat() { return Log(true, "ExFat enabled"); }
        public bool SetSSID(string ssid) { return Log(true, "SSID set to {0}", ssid); }
        public bool SetPass(string pass) { return Log(true, "WiFi passphrase set"); }
        public bool SetIp(string ip) { return Log(true, "Access point address set to {0}", ip); }
        public bool SetChannel(int ch) { m_channel = ch; return Log(true, "WiFi channel set to {0}", ch); }
        public int GetChannel() { return m_channel; }
        public string GetWiFiMode() { return m_mode; }
        public bool SetWiFiMode(string m) { m_mode = m; return Log(true, "WiFi mode set to {0}", m); }
        public string SupportedChannels(bool aMode) { return aMode ? "36;40;44;48" : "1;2;3;4;5;6;7;8;9;10;11"; }
        public bool GetWiFiOn() { return m_wifiOn; }
        public bool SetWiFiOn(bool on) { m_wifiOn = on; return Log(true, "WiFi switched {0}", on ? "on" : "off"); }
        public string GetMac() { return m_mac; }
        public bool SetMac(string mac) { m_mac = mac; return Log(true, "MAC address set to {0}", mac); }
        public bool UpdateWiFi(string mac) { return Log(true, "WiFi updated for {0}", mac); }

        public int BootDrive() { throw new NotSupportedException(); }
        public bool GetFile(out byte[] data, string fn) { throw new NotSupportedException(); }
        public string GetRemovableDrive() { throw new NotSupportedException(); }
        public bool DeleteFile(string _path) { throw new NotSupportedException(); }
        public bool MoveFile(string _pathFrom, string _pathTo) { throw new NotSupportedException(); }
        public bool CopyFile(string _pathFrom, string _pathTo) { throw new NotSupportedException(); }
        public string GetDirList(string dir) { throw new NotSupportedException(); }
        public bool DeleteDir(string _path) { throw new NotSupportedException(); }
        public bool MoveDir(string _pathFrom, string _pathTo) { throw new NotSupportedException(); }
        public bool CopyDir(string _pathFrom, string _pathTo) { throw new NotSupportedException(); }
    }
}
