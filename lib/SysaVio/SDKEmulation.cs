using System.Text;

namespace SysaVio
{
    /// <summary>
    /// Emulation settings are read once, when the class is first touched, from application config;
    /// the defaults apply when a key is absent, so config edits need a restart.
    /// </summary>
    public static class SDKEmulation
    {
        public static bool EmulationMode = norlania.lib.system.AppConfig.GetBool("SDK.EmulationMode", false);        // эмулировать устройство или нет
        public static int EmulationScannerID = norlania.lib.system.AppConfig.GetInt("SDK.EmulationScannerID", 0x1392);   // ID эмулируемого устройства, возвращаемый функцией ScannerID
        public static string EmulationC3DFile = norlania.lib.system.AppConfig.GetString("SDK.EmulationC3DFile", "C:\\SDKTest\\scan.c3d");      // путь к сцене, которая должна возвращаться в режиме эмуляции
    }
}
