/*
 * Saves raw packet payloads to a file as they arrive. Also provides two scan helpers: one sets the
 * LVDS digital module to dump mode, the other puts the digital part into sequential test mode, and
 * each supplies its matching stream descriptor. The save filter needs FileName set before data
 * arrives. It writes each non-empty payload through the file's handle with kernel32 WriteFile and
 * closes the file at end of stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using melvania.lib.Streaming;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class DumpSaveFilter : BasePacketFilter
    {
        /// <summary>
        /// Setting the size also sets the input pin's packet size; a later connection replaces the
        /// stored size with the upstream pin's.
        /// </summary>
        public int BufSize
        {
            set
            {
                m_BufSize = value;
                PacketInputPin _inpin = InPins["IN"] as PacketInputPin;
                _inpin.PacketSize = value;
            }
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            int size = (int)smp.PayLoadCountBytes;
            // Packets with an empty payload write nothing.
            if (size > 0)
            {
                // bw receives the number of bytes that WriteFile actually wrote.
                uint bw = 0;
                FileUtils.WriteFile(m_File.SafeFileHandle.DangerousGetHandle(), smp.GetIntPtrBuf(), (uint)size, ref bw, IntPtr.Zero);
                // A failed or short write is thrown, so Run logs it and stops the filter.
                if (bw != (uint)size)
                    throw new IOException("Dump file write failed");
            }
            return true;
        }
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_InputFormat = _in.Format;
            m_BufSize = _in.PacketSize;
        }
        int m_BufSize;
        FileStream m_File;
        public string FileName
        {
            set
            {
                // FileMode.Create truncates any existing file of that name.
                m_File = new FileStream(value, FileMode.Create, FileAccess.Write);
            }
        }
        protected override bool ProcessEndOfStream(string name)
        {
            // The null check lets end of stream complete when no file was ever set.
            if (m_File != null) m_File.Close();
            return base.ProcessEndOfStream(name);
        }
        public DumpSaveFilter(IFilterChain _ch)
            : base("DumpSAVE", _ch) { }
    }

    public class DumpHelperBA83 : StreamScanHelper
    {
        public short m_id = 0xC0;
        public bool SetRefDividerC = true;
        /// <summary>
        /// The id passed in replaces the 0xC0 default, and dump mode is turned on here as well as
        /// again in PrepareForScan.
        /// </summary>
        public DumpHelperBA83(IMCBspModule _m, melvania.lib.StreamFormats.RecordSourceCode _id) : base(_m)
        {
            m_id = (short)_id;
            LVDSModule lvds = this.Digital.LVDS;
            lvds.SetDumpMode(true);
        }

        public override melvania.lib.StreamFormats.StreamFormatDescriptor CreateStreamDescriptor()
        {
            melvania.lib.StreamFormats.RecordStreamDescriptorV2 stm = null;
            // The descriptor carries the same id that PrepareForScan writes to the dump ID
            // register.
            stm = new melvania.lib.StreamFormats.DumpStreamDescriptorBA83(m_id);
            return stm;
        }

        public override bool PrepareForScan()
        {
            LVDSModule lvds = this.Digital.LVDS;
            // Dump mode is set before the LVDS module is prepared; then the id and decimator go
            // into the dump control register, and the isolation mode is switched to Work last.
            lvds.SetDumpMode(true);

            lvds.PrepareForScan();
            uint decF = 0x5F;
            lvds.Dump.DUMPCSR.ID.SValue = (uint)m_id;
            lvds.Dump.DUMPCSR.DECIMATOR.SValue = decF;

            Digital.IsoMode = IsoType.Work;
            return false;
        }
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ScanDumpHelper : Records id: {0}", m_id);
        }
    }

    public class SequentialTestHelper : StreamScanHelper
    {
        public SequentialTestHelper(IMCBspModule _m) : base(_m) { }

        public override melvania.lib.StreamFormats.StreamFormatDescriptor CreateStreamDescriptor()
        {
            // Supplies the sequential test stream descriptor for this mode.
            return new melvania.lib.StreamFormats.SequentialTestStreamDescriptorBY();
        }

        /// <summary>
        /// Only sets the sequential test stream mode; returns false, as the dump helper also does.
        /// </summary>
        public override bool PrepareForScan()
        {
            this.Digital.IsoMode = IsoType.SequentialTest;
            return false;
        }
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("SequentialTestHelper : ");
        }
    }

    /// <summary>
    /// Native file write of DumpSaveFilter (Windows).
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call returned false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);
    }
}
