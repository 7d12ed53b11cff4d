/*
 * Declares the shared vocabulary of the hardware layer: code enums, packed structures for USB
 * control and transfer calls, and the interfaces through which modules, transports and register
 * helpers are reached. None of these types carries behaviour, since classes elsewhere implement
 * the contracts. IRegisterTransport extends ITransport, whose TranasportType tags a transport as
 * register, command or stream access. IMCBspModule extends ICommunicationModule with MCBSP
 * register access, LVDS calibration and statistics. IRegisterHigh and IRegisterLow are the two
 * halves that Register24 joins into one 24-bit value, and AccessMode is the mode passed to
 * register fields when they are built.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    //--------------------------------------------------------------------------
    public enum PIPE : int
    {
        DATA = 0x82
    }
    //--------------------------------------------------------------------------
    public enum EMB : int
    {
        /// <summary>
        /// Members without an initializer take the previous value plus one, so the hex and decimal
        /// anchors interleave: E1394 is 0, isoBLN to isoGO run 1 to 6, and IEEE1394 is 7. FS0W0 and
        /// FS0W1 are 11 and 12, DSPCMD is 41, DSPLOADER 44 and DSPANSWER 45, and SERNUM through
        /// XMEMD follow as 46 to 59.
        /// </summary>
        E1394=0x0,
        isoBLN,isoPKL,isoCHN,isoSPD,isoTST,
        isoGO,
        IEEE1394,
        FS0W0=11,
        FS0W1,
        /// <summary>
        /// AMX is 0x41 (65), so AMY, ANGX and ANGY are 66, 67 and 68; they sit above the decimal
        /// run that DSPCMD starts, and no two members share a value.
        /// </summary>
        AMX=0x41,AMY,ANGX,ANGY,
        DSPCMD=41,
        DSPLOADER=44,
        DSPANSWER=45,
        SERNUM,
        VERNUM,
        FLASHWRITE,FLASHADDR,CBUSXMT,CBUSRCV,CBUSTST,
        CBUSTIM, 
        CBUSTIMT,
        PGMVER,
        XILVER,
        DSPVER,
        XMEMA,XMEMD,
        /// <summary>
        /// MODNUM at 0x45 (69) follows ANGY directly, MCBSPCSR and MCBSPDATA are 70 and 71, and
        /// SSERNUM becomes 72.
        /// </summary>
        MODNUM=0x45,
        MCBSPCSR=0x46,
        MCBSPDATA=0x47,
        SSERNUM,
        /// <summary>
        /// DBG01 jumps to 76, leaving 73 to 75 unnamed; USBERR, RSEQ and TOTAL become 77, 78 and
        /// 79, so TOTAL is one past RSEQ rather than a count of members.
        /// </summary>
        DBG01=76,
        USBERR,
        RSEQ,
        TOTAL
    }
    //--------------------------------------------------------------------------
    public enum AccessMode : int
    {
        /// <summary>
        /// The register classes pass RW, RO and WO to the CSRField constructor to mark each field;
        /// NONE is zero and is therefore the enum's default value.
        /// </summary>
        NONE = 0,
        RW = 1,
        RO = 2,
        WO = 3,
        IGNORE = 4
    }
    //--------------------------------------------------------------------------
    public enum MCBspCommandType : int
    {
        Read = 0,
        /// <summary>
        /// WriteCell sets bit 24 alone (0x01000000), while Read is zero.
        /// </summary>
        WriteCell = 0x01000000
    }
    //--------------------------------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SETUP_PACKET
    {
        /// <summary>
        /// With sequential layout and Pack = 1 these fields take 12 bytes without padding: the
        /// first five are the 8-byte USB setup packet (request type, request, value, index, length)
        /// and the last is a 4-byte timeout.
        /// </summary>
        public byte bmRequest;
        public byte bRequest;
        public UInt16 wValue;
        public UInt16 wIndex;
        public UInt16 wLength;
        public UInt32 ulTimeOut;
    }
    //--------------------------------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SINGLE_TRANSFER
    {
        /// <summary>
        /// Packed, the structure is 38 bytes: the 12-byte SETUP_PACKET, two single bytes, then six
        /// 4-byte words.
        /// </summary>
        public SETUP_PACKET SetupPacket;
        public byte WaitForever;        // 1 - wait for timeout specified in SETUP_PACKET, 0 - wait forever
        public byte ucEndpointAddress;  // Endpoint address
        public UInt32 NtStatus;           // NT status value
        public UInt32 UsbdStatus;         // USBD status value
        public UInt32 IsoPacketOffset;    // Offset to array of packet offsets/sizes (must be ULONG-aligned)
        public UInt32 IsoPacketLength;    // Length of array of packet offsets/sizes
        public UInt32 BufferOffset;       // Offset to data buffer (must be ULONG-aligned)
        public UInt32 BufferLength;       // bytes to transfer
    }
    //--------------------------------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SET_TRANSFER_SIZE_INFO
    {
        /// <summary>
        /// Pack = 1 keeps this at 5 bytes; with default packing the UInt32 would be aligned and the
        /// struct would grow to 8.
        /// </summary>
        public byte EndpointAddress;    // Endpoint address
        public UInt32 TransferSize;
    }
    //--------------------------------------------------------------------------
    public enum CBUSStatus : int
    {
        /// <summary>
        /// Success is 0, so an uninitialised CBUSStatus reads as Success; Busy, Error and TimeOut
        /// follow as 1, 2 and 3.
        /// </summary>
        Success = 0,
        Busy,
        Error,
        TimeOut
    }
    //--------------------------------------------------------------------------
    public interface IModuleBase
    {
        bool CheckHardwarePresense();
        bool InitializeHardware();

        melvania.lib.HWEnv.TimeStamp PrepareForScan();

        bool EmulationMode { get; set; }
        string ToString();
        string Name { get; }
        string FullName { get; }
    }
    //--------------------------------------------------------------------------
    public interface IRegisterHigh
    {
        /// <summary>
        /// Among the register classes shown, _High8 returns ROT.SValue for RegisterAROTH but
        /// CNT.HValue for RegisterACNTH, while _High8H reads the HValue of a read-only field; the
        /// getter-only _High8H is what Register24.HValue24 uses.
        /// </summary>
        Byte _High8 { get; set; }
        Byte _High8H { get; }
    }
    //--------------------------------------------------------------------------
    public interface IRegisterLow
    {
        /// <summary>
        /// Low-word counterpart of IRegisterHigh, implemented by RegisterAROTL and RegisterACNTL;
        /// Register24 reads _Low16 for Value24 and _Low16H for HValue24.
        /// </summary>
        UInt16 _Low16 { get; set; }
        UInt16 _Low16H { get; }
    }
    //--------------------------------------------------------------------------
    public interface IRegisterTransport : ITransport
    {
        /// <summary>
        /// RegRead and RegWriteWithCheck return a success flag and pass the word through ref, while
        /// the indexer offers the same access with no status result; ok and errorMessage expose the
        /// transport's state.
        /// </summary>
        uint registerSize { get; }
        uint registerMask { get; }

        bool RegRead(uint addr, ref uint data);
        bool RegWrite(uint addr, uint data);
        uint this[uint addr] { get; set; }

        bool RegWriteWithCheck(uint addr, ref uint data);
        bool RegWritePkt(uint addr, Byte[] p, uint l);
        bool RegWritePktSwap(uint addr, Byte[] p, uint l);

        bool ok { get; }
        string errorMessage { get; }

        uint maxReg { get; }
        uint minReg { get; }


        bool IsAccessible(uint addr);

        bool traced { get; set; }

        string GetAddressName(uint addr);
        void SetAddressName(UInt32 addr, String name);

         
    }
    //--------------------------------------------------------------------------
    public delegate bool AngleCallback(int ctr, int time);
    //--------------------------------------------------------------------------
    public interface INotifiable
    {
        bool Ready { get; }          // may distinguish between open and active..
        bool OnDisconnect(string devid);
        bool OnConnect(Guid classguid,string devid);
        void OnNotificationStart();
        void OnNotificationStop();
        String Name { get; }
    }
    //--------------------------------------------------------------------------
    public enum TranasportType : int
    {
        /// <summary>
        /// No member has value 0, so default(TranasportType) matches none of the three kinds.
        /// </summary>
        REGISTER = 1,           // transports intended for register access
        COMMAND = 2,            // transports intended for command access
        STREAM = 3              // transports intended for stream data
    }
    
    //--------------------------------------------------------------------------
    public interface ITransport
    {
        String name { get;}
        TranasportType type { get; }
    }
    //--------------------------------------------------------------------------
    public interface ITransports
    {
        IEnumerator<ITransport> getTransports();
        ITransport GetByName(String name);
    }
    //--------------------------------------------------------------------------
    public interface ICommunicationModule
    {
        /// <summary>
        /// The default EnableAdc = true is bound at the call site from the type the call goes
        /// through, so a call through this interface with no argument passes true whatever default
        /// an implementing class declares.
        /// </summary>
        void StartDataStream(bool EnableAdc = true);
        void StopDataStream();

        void InitSignals();
        bool IsoInProgress { get; }
        IsoType IsoMode { get; set; }

        bool EmulationMode { get; }

        int ScannerVersionN { get; }
        int FirmwireVersionN { get; }
        int ControllerVersionN { get; }
        int ScannerIdN { get; }
        int ScannerRevNumN { get; }

        IEMB Emb { get; }

        bool bFIFOCTR_Present { get; }
        bool bFIFOCTR_Supported { get; set; }

        int CBUSWait { get; }
        int CBUSTimeOut { get; }

        string Name { get; }

        uint RSize { get; set; }

        bool InitializeHardware();

        uint DebugRate { get; set; }

        TimeStamp PrepareForScan();
        bool DownloadADCMicrocode(byte[] XilCode, melvania.sc.HWCore.LVDSModule ba83);

        bool SupportsDspMotor { get; }
    }

    //--------------------------------------------------------------------------

    public interface IUSB0
    {

        /// <summary>
        /// Both ControlTransfer overloads take len by ref; the second also takes a separate
        /// datalength alongside the buffer.
        /// </summary>
        bool ControlRead(int req, int val, int index, uint len, byte[] data);

        bool ControlWrite(int req, int val, int index, uint len, byte[] data);

        bool ControlWriteX(int req, int val, int index, uint l, byte[] p);

        bool ControlTransfer(int type, int req, int value, int index,
                ref uint len, byte[] data);
        bool ControlTransfer(int type, int req, int value, int index,
                ref uint len, byte[] data, uint datalength);
    }

    //--------------------------------------------------------------------------
    public interface IUsbBuf : IDisposable
    {
        /// <summary>
        /// StartRead takes a raw IntPtr, so the buffer lies outside the garbage collector's
        /// tracking and the caller keeps it alive; GetWaitHandle gives a handle to wait on and
        /// GetReadResult an int result.
        /// </summary>
        void StartRead(IntPtr mem);
        int GetReadResult();
        void Abort();
        void Free();
        WaitHandle GetWaitHandle();
        int Id { get; }
    }

    public interface IMCBSPHelper
    {
        /// <summary>
        /// The three single-word writes differ in what they report: SpiWrite returns a flag,
        /// SpiWriteNoCheck nothing, and SpiWriteReadBack a flag plus the read-back word through
        /// ref. The group writes take a byte buffer and a length, with a Swap variant.
        /// </summary>
        UInt16 SpiRead(UInt32 addr);
        bool SpiWrite(UInt32 addr, UInt16 data);
        void SpiWriteNoCheck(UInt32 addr, UInt16 data);
        bool SpiWriteReadBack(UInt32 addr, UInt16 data, ref UInt16 _readback);
        bool SpiGroupWrite(UInt32 addr, Byte[] p, UInt32 l);
        bool SpiGroupWriteSwap(UInt32 addr, Byte[] p, UInt32 l);

        void DumpReg();

        IEMB Emb
        {
            get;
            set;
        }
    }


    public interface IMCBspModule : ICommunicationModule
    {
        /// <summary>
        /// Exposes the register set both as the MCBspRegistersBase object and as a raw
        /// IRegisterTransport, and offers the embedded-register interface twice: as Emb inherited
        /// from ICommunicationModule and as the getter m_emb.
        /// </summary>
        bool CalibrateLVDS();

        bool ReloadMicrocode();

        void Zero_LVDSstatisticsWork();
        int[] GetFIFODEPTHStatistics();
        void ZeroFIFODEPTHStatistics();

        void Zero_LVDSstatisticsTest();
        int[] Get_LVDSstatistics();
        IEMB m_emb { get;}
        MCBspRegistersBase Registers { get; }
        IMCBSPHelper MCBsp { get; }
        IMCBSPHelper InitRegistersTransport();

        IRegisterTransport MCBSPTransport { get; }
        LVDSModule LVDS { get; set; }

        UInt64[] GetAngDiag(int num);
        void ClrAngDiag(int num);


        bool XilinxLoaded();
    }

    //--------------------------------------------------------------------------
    public interface IADC
    {
        int GetRefDivider();
        void SetRefDivider(int n);
        void DisableRefA();
    }
    //--------------------------------------------------------------------------
    public interface IADC_BR
    {
        int GetLowDivider();
        void SetLowDivider(int n);
        void DisableLowFreq();
    }
    //--------------------------------------------------------------------------
    public interface IADC_BRA : IADC, IADC_BR
    {
        /// <summary>
        /// Joins the reference-divider and low-divider contracts and adds SetLowBitSeq, which takes
        /// an index and a byte sequence.
        /// </summary>
        void SetLowBitSeq(int n, byte[] seq);
    }
    //--------------------------------------------------------------------------
    public interface IBA87Download
    {
        void EnableBA87Download();
    }
    //--------------------------------------------------------------------------
    public interface I_ADS_TI
    {
        /// <summary>
        /// WriteReg reports success as a bool, while ReadReg returns the register value as an int.
        /// </summary>
        bool Init();
        bool WriteReg(uint a, uint d);
        int ReadReg(uint a);
        bool ADCphasePrep1();
        bool ADCworkPrep1();
        bool ADCchkReg();
    }

    public delegate void OnIsoStart();

    //--------------------------------------------------------------------------
    public delegate void LengthDoneCallback(Int64 done, Int64 len);

    /// <summary>
    /// Work is 0, so a default IsoType is Work.
    /// </summary>
    public enum IsoType
    {
        Work = 0,
        SequentialTest=1
    }
}
