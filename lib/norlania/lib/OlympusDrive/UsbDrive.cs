using System;
using System.IO;
using System.Text.RegularExpressions;
using linux;

namespace norlania.lib.OlympusDrive
{
    /// <summary>
    /// Finds the mounted drive of the Olympus camera's USB storage: the block device whose USB
    /// device carries the Olympus vendor id, at its mount point (Linux: /sys/block, /proc/mounts).
    /// </summary>
    public static class UsbDrive
    {
        const string OlympusVID = "07b4";

        public static DriveInfo FindOlympusDriveByPID()
        {
            string output = "";
            if (Environment.OSVersion.Platform != PlatformID.Unix || LinuxCmdHelper.StartCommand("ls", "-l /sys/block", ref output) != 0)
                return null;
            // "sdb -> ../devices/pci0000:00/.../usb1/1-2/1-2:1.0/host6/.../block/sdb": the USB
            // device is the last folder before the first interface folder ("1-2:1.0").
            Regex link = new Regex(@"(\S+) -> (\.\./devices/.*/usb\d+(?:/[^/:]+)+)/[^/]+:");
            foreach (string line in output.Split('\n'))
            {
                Match m = link.Match(line);
                if (!m.Success)
                    continue;
                string usb = Path.Combine("/sys/block", m.Groups[2].Value);
                string vid = File.Exists(Path.Combine(usb, "idVendor")) ? File.ReadAllText(Path.Combine(usb, "idVendor")).Trim() : "";
                if (vid != OlympusVID)
                    continue;
                foreach (string mount in File.ReadAllLines("/proc/mounts"))
                {
                    string[] f = mount.Split(' ');
                    if (f.Length > 1 && f[0].StartsWith("/dev/" + m.Groups[1].Value))
                        return new DriveInfo(f[1].Replace("\\040", " "));
                }
            }
            return null;
        }
    }
}
