/*
 * Reads board temperatures over a HID-attached bus and writes them to a text log. The one-argument
 * constructor probes for a BB or BY device through Init and records the matching bus address,
 * while the three-argument constructor takes a bus and address from the caller. Check reads a low
 * and a high byte for each sensor, converts them with Value and, on Unix, also logs output of the
 * sensors tool and a CPU frequency read through StartCommand. When the probe fails the bus stays
 * null and Check does nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using norlania.hwlib.bus;
using norlania.hwlib.busoverhid;
using norlania.lib.system;

namespace norlania.hwlib.busoverhid
{
    public class HidTemp
    {
        /// <summary>
        /// Null when no device was found or Init threw; Check tests this before sending any bus
        /// command.
        /// </summary>
        private UBusOverHid uBus;

        private TextWriter m_tw;
        public TextWriter Log
        {
            get { return m_tw; }
            set { m_tw = value; }
        }

        /// <summary>
        /// Stays UNKNOWN unless Init maps a found PID or the caller passes an address; Check reads
        /// sensors only for BY and BB.
        /// </summary>
        private UBUS_A hid_addr = UBUS_A.UNKNOWN;

        public HidTemp(TextWriter tw)
        {
            uBus = null;
            m_tw = tw;
            // Init's result is ignored; a failed probe shows up only as a null uBus and a log
            // line.
            Init();
        }

        public HidTemp(TextWriter tw, UBusOverHid _uBus, UBUS_A _addr)
        {
            uBus = _uBus;
            hid_addr = _addr;
            m_tw = tw;
        }

        /// <summary>
        /// Tries PID_BB first, so a BB device wins when both kinds answer. Returns true whenever
        /// nothing throws, even when neither device was found, so callers must look at uBus rather
        /// than the return value.
        /// </summary>
        private bool Init()
        {
            try
            {
                uBus = new UBusOverHid();
                if (uBus.Init(8893, HID_PIDS.PID_BB))
                {
                    // PidToAddress leaves hid_addr unchanged for PIDs it does not map; both PIDs
                    // tried here are mapped.
                    PRODUCTID.PidToAddress(HID_PIDS.PID_BB, ref hid_addr);
                }
                else if (uBus.Init(8893, HID_PIDS.PID_BY))
                {
                    PRODUCTID.PidToAddress(HID_PIDS.PID_BY, ref hid_addr);
                }
                else
                {
                    uBus = null;
                    m_tw.WriteLine("HidTemp: PIDs not found");
                }

                // Logged in every case that does not throw, so a missing device prints UNKNOWN
                // here.
                m_tw.WriteLine("HidTemp: PID = " + hid_addr.ToString());

                return true;
            }
            catch (Exception ex)
            {
                m_tw.WriteLine(ex.Message);
                uBus = null;
            }
            return false;
        }

        /// <summary>
        /// Joins two bytes into a 16-bit value and divides by 128, so the low seven bits are the
        /// fraction. Example: l = 0x80 and h = 0x0C give v = 0x0C80 = 3200, which returns 25.0.
        /// When bit 15 is set it is removed before dividing, so 0x8C80 also returns 25.0.
        /// </summary>
        private double Value(int l, int h)
        {
            // Masking with 0xff keeps only the low byte of each command result.
            int v = (l & 0xff) | ((h & 0xff) << 8);
            double r;
            if (v < 0x8000)
            {
                r = v / 128.0;
            }
            else
            {
                r = (v - 0x8000) / 128.0;
            }
            return r;
        }

        /// <summary>
        /// Runs an external program with the entry assembly's folder as working directory and
        /// returns its exit code, or 1 if starting, waiting or reading throws. Standard output is
        /// read only after the process has exited, and a null output turns redirection off.
        /// </summary>
        public static int StartCommand(string cmd, string arguments, ref string output)
        {
            try
            {
                string PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var p = new ProcessStartInfo(cmd)
                {
                    RedirectStandardOutput = (output != null),
                    Arguments = arguments,
                    WorkingDirectory = PATH,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                };

                Process run = Process.Start(p);
                StreamReader stdout = run.StandardOutput;
                run.WaitForExit();
                output = stdout.ReadToEnd();
                return run.ExitCode;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Each sensor takes two commands: the third argument, 0 or 1, picks the low or high byte,
        /// and on BB the fourth argument, 0 or 1, picks the BB25 or BC11 sensor.
        /// </summary>
        public void Check()
        {
            if (uBus == null) return;
            try
            {
                int l, h;
                double v;
                if (hid_addr == UBUS_A.BY)
                {
                    l = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 0, 0);
                    h = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 1, 0);
                    v = Value(l, h);
                    m_tw.WriteLine("BY76 temperature = {0:F2}", v);
                }
                else
                {
                    if (hid_addr == UBUS_A.BB)
                    {
                        l = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 0, 0);
                        h = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 1, 0);
                        v = Value(l, h);
                        m_tw.WriteLine("BB25 temperature = {0:F2}", v);

                        l = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 0, 1);
                        h = uBus.Cmd(hid_addr, ABUS_CMD.TMPD, 1, 1);
                        v = Value(l, h);
                        m_tw.WriteLine("BC11 temperature = {0:F2}", v);
                    }

                    else
                    {
                        m_tw.WriteLine("Unknown addr: " + hid_addr.ToString());
                    }
                }


                // The Unix extras share this try block, so a failure there is logged after the
                // temperature lines have already been written.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    string result = String.Empty;
                    StartCommand("sensors", "", ref result);
                    // Only the text from the first "temp" onward is logged; output without that
                    // word is dropped.
                    int idx = result.IndexOf("temp");
                    if (idx >= 0)
                        m_tw.WriteLine(result.Substring(idx));
                    result = "";

                    // runasroot.sh is a relative path, found through the working directory
                    // StartCommand sets.
                    StartCommand("/bin/bash", "runasroot.sh cat /sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_cur_freq", ref result);
                    result = "";
                    StartCommand("/bin/bash", "runasroot.sh cat /sys/devices/system/cpu/cpu1/cpufreq/cpuinfo_cur_freq", ref result);
                    m_tw.WriteLine("cpu1 freq = " + result);
                }
            }
            catch (Exception ex)
            {
                // Any bus or process exception ends this check with its message logged; the next
                // call starts over.
                m_tw.WriteLine(ex.Message);
            }
        }

    }
}
