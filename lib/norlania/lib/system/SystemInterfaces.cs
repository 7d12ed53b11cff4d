namespace norlania.lib.system {

    using System;

    /// <summary>
    /// The product IDs are consecutive, from 0x2064 to 0x206A. FindTheHid takes one of them
    /// together with a vendor ID.
    /// </summary>
    public enum HID_PIDS {
        PID_BB = 0x2064,
        PID_BC = 0x2065,
        PID_BT = 0x2066,
        PID_BY = 0x2067,
        PID_BE = 0x2068,
        PID_BG = 0x2069,
        PID_BH = 0x206A,
        // The maintenance client's names: no board found yet, the BE manager board, and the BE
        // board in its PFC and ARM flashing modes. The flashing modes' ids stand in no file of the
        // tree; they take the next free numbers.
        UNKNOWN = 0,
        BE_MANAGER_PID = PID_BE,
        BE_FLASH_PFC_PID = 0x206B,
        BE_FLASH_ARM_PID = 0x206C,
    }

    /// <summary>
    /// USB vendor ids of the boards (PRODUCTID.VID).
    /// </summary>
    public enum HID_IDS {
        NORLANIA_VID = PRODUCTID.VID,
    }

    public enum HID_SIGNALS {
        F_SYSPWR   = 17,
        F_USBM     = 19,
        F_CPUGO    = 21,
        F_CPUON    = 24,
        F_ESW0     = 26,
        F_ESW1     = 27,
        F_ESW2     = 28,
        F_LINKOK   = 31,
        F_MBOOT    = 34,
        F_SW0      = 36,
        F_BT1      = 37,
        F_BT2      = 38,
        F_CAM0     = 40,
        F_CAM1     = 41,
        F_LinkRDY  = 42,
        F_UENB     = 50,
        F_URXRDY   = 51,
        F_UTXRDY   = 52,
        F_URXD     = 53,
        F_UTXD     = 54,
        F_UOVF     = 55,
        F_USBCAB   = 60,
        // Boot-drive choice, switch into the system and shutdown of the BE board, set by the
        // maintenance client; their numbers stand in no file of the tree and follow F_USBCAB.
        HIBOOT     = 61,
        PUT_IN_SYS = 62,
        BE_SHUTDOWN = 63
    }

    public interface IEnvironmentDescription {
        string CompanyName { get; }
        string Version { get; }
        string CompanyDirectory { get; }
        string ApplicationDirectory { get; set; }
        string AppName { get; }
        string RegistryFolderPath { get; }
        string RegistryFilePath { get; }
        string RegistryFileName { get; }
        string Caption { get; set; }
        string FullVersion { get; }
        bool Embedded { get; set; }
        string TemporaryFolderPath { get; }
    }

    public interface IHID {
        bool FindTheHid(Int16 VID, HID_PIDS PID);
        bool WriteOutputReport(Byte[] outputReportBuffer);
        bool Report(ref byte vout);
        bool Ready();
    }

    public interface IWatchDogControl {
        void Stop();
        void Start();
        void MarkActive();
    }

    public interface IXmlConfig {
        void SetFileName(string fn);
        string GetFileName();
        bool Save();
        void OnLoaded();
    }
}
