/*
 * A source filter that reads a stream format descriptor from the current file position and then
 * streams the rest of the file through its single output pin. Run waits up to 10 seconds for
 * Start, or for the chain's stop event, before doing anything. It then sends the file once, or
 * pass after pass in continuous mode, and finally delivers end of stream. ReadDescriptor has to
 * run before Start, because it sets the output format and the offset where each pass begins. Stop
 * and the reading loop share m_IoLock around every access to the stream.
 */
using System;
using System.IO;
using System.Threading;
using melvania.lib.StreamFormats;
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming {
[DeclareBaseOutPin("OUT")]
public class FormattedFileReadFilter : BasePacketFilter {
    /// <summary>
    /// Milliseconds to pause between packets. Without a stop event the sleep is one longer when the
    /// value is positive, so 1 gives a 2 ms sleep and 0 gives Sleep(0).
    /// </summary>
    public static int SampleDelay = 1;
    protected FileStream	m_FileStream;
    protected long          m_StartPosition;
    protected string        m_FileName;
    protected BaseOutputPin m_OutPin;
    protected bool          m_ContinuousMode;
    protected ManualResetEventSlim m_Start;
    private readonly object m_IoLock = new object();

    public bool ContinuousMode {
        get { return m_ContinuousMode; }
        set { m_ContinuousMode = value; }
    }
    override public StreamFormatDescriptor OutputFormat {
        set {
            base.OutputFormat = value;
            m_OutPin.Format = value;
        }
    }
    public FormattedFileReadFilter(
        string _name, FilterChain _chain, FileStream _file, long _pos) :
            base( _name, _chain) {
        m_OutPin = OutPins["OUT"] as BaseOutputPin;
        // 1 MiB. BaseOutputPin passes a nonzero packet size on to a packet input peer while
        // connecting.
        m_OutPin.PacketSize = 0x00100000;
        m_FileStream = _file;
        m_Start = new ManualResetEventSlim(false);
    }
    public FormattedFileReadFilter(FilterChain _chain, FileStream _file, long _pos) : 
        this("FileReader", _chain, _file, _pos) {}

    public override void OnInPinAfterReceiveConnection(IPin _in) {
    }
    /// <summary>
    /// Parses the descriptor at the stream's current position, which also sets the output pin's
    /// format through OutputFormat. It then records the following position, so every pass of
    /// sendfile starts after the descriptor.
    /// </summary>
    public StreamFormatDescriptor ReadDescriptor() {
        OutputFormat = StreamFormatDescriptorV1.FromStreamStatic(m_FileStream);
        m_StartPosition = m_FileStream.Position;
        return m_OutputFormat;
    }

    /// <summary>
    /// Releases the Run thread, which is blocked waiting on m_Start.
    /// </summary>
    public override void Start() {
        base.Start();
        m_Start.Set();
    }

    override public bool Run() {
        if ( StopEvent == null ) {
            if ( !m_Start.WaitHandle.WaitOne(10000, false)) {
                WriteToLog("FormattedFileReadFilter: 10 s start timeout");
                return false;
            } 
        } else {
            // Index 0 is the stop event, so r == 0 means a stop was requested before Start.
            // WaitAny reports the lowest index when both handles are set.
            WaitHandle[] waitHandles = new [] { StopEvent.WaitHandle, m_Start.WaitHandle};
            int r = WaitHandle.WaitAny(waitHandles, 10000, false);
            if ( r == 0 ) {
                WriteToLog("FormattedFileReadFilter: cancel on start");
                return false;
            } 
            if ( r == WaitHandle.WaitTimeout) {
                WriteToLog("FormattedFileReadFilter: 10 s start timeout");
                return false;
            }
        }
        // Continuous mode repeats whole passes until one returns false, meaning it was stopped,
        // the stream was closed or no stream was given.
        if ( !m_ContinuousMode )
            sendfile();
        else do { } while ( sendfile() == true );
        // End of stream is delivered even after a pass that was cancelled or cut short.
        m_OutPin.DeliverEndOfStream();
        return false;
    }

    /// <summary>
    /// Reads up to size bytes from the stream into a temporary array, then copies size bytes into
    /// the unmanaged buffer at data. done receives the count the stream actually returned, which
    /// can be smaller near the end of the file. The method always returns 0.
    /// </summary>
    unsafe public static int ReadFile(FileStream dev, IntPtr data, 
            uint size, ref uint done, IntPtr over) {
        using ( UnmanagedMemoryStream ums =
                new UnmanagedMemoryStream((byte*)data.ToPointer(), size, size, FileAccess.Write) ) {
            byte[] buf = new byte[size];
            done = (uint)dev.Read(buf, 0, (int)size);
            ums.Write(buf, 0, (int)size);
        }
        return 0;
    }
    /// <summary>
    /// Sending all file
    /// </summary>
    virtual protected bool sendfile() {
        // Returns true only when the loop reaches the file length starting from m_StartPosition.
        // It returns false if there is no stream, the stream is unreadable or closed during the
        // pass, or the stop event fires between packets.
        bool res = true;
        uint dw = 0;
        if ( m_FileStream == null ) // not CanOpen()
            return false;

        long m_Size;
        // Position and length are read under the lock, so Stop cannot close the stream between the
        // CanRead check and its use.
        lock ( m_IoLock ) {
            if ( !m_FileStream.CanRead )
                return false;
            m_FileStream.Position = m_StartPosition;
            m_Size = m_FileStream.Length;
        }
        PacketSample outsmp = null;
        long cnt = 0;

        cnt = m_StartPosition;
        while ( cnt < m_Size ) {
            if ( outsmp == null )
                outsmp = (PacketSample)m_OutPin.GetDeliveryBuffer();
            // Each packet carries the smaller of what remains and the sample's capacity. For
            // example, with 2.5 MiB left and 1 MiB samples, three iterations send 1, 1 and 0.5
            // MiB.
            uint bytes = (uint)Math.Min(m_Size - cnt, outsmp.SizeBytes);
            IntPtr buf = outsmp.GetIntPtrBuf();
            lock ( m_IoLock ) {
                if ( !m_FileStream.CanRead ) {
                    res = false;
                    break;
                }
                ReadFile(m_FileStream, buf, bytes, ref dw, IntPtr.Zero);
            }
            // A short read shrinks the payload to the bytes actually read, and cnt then advances
            // by that same count.
            if ( dw != bytes ) {
                outsmp.PayLoadCountBytes = dw;
            } else {
                outsmp.PayLoadCountBytes = bytes;
            }
            // Deliver takes ownership of the sample, either passing it on or disposing it, so the
            // reference is dropped right away.
            m_OutPin.Deliver(outsmp);
            outsmp = null;
            cnt += dw;

            // Without a stop event the loop only sleeps; with one, the timed wait also serves as
            // the cancel check.
            if ( StopEvent == null ) 
                Thread.Sleep(SampleDelay > 0 ? SampleDelay + 1 : SampleDelay);
            else if ( StopEvent.WaitHandle.WaitOne(SampleDelay, false) == true) {
                res = false;
                break;
            }
        }
        // This is non-null only when the loop broke after taking a buffer it never delivered; that
        // buffer is disposed here.
        if ( outsmp != null ) 
            outsmp.Dispose();
        return res;
    }

    public override void Stop() {
        // Closing the stream first makes a pass still running end at its next read.
        if ( m_FileStream != null )
            lock ( m_IoLock )
                m_FileStream.Close();
        base.Stop();
    }

    /// <summary>
    /// Sealed to return false, because this filter's data comes from the file rather than from an
    /// input pin.
    /// </summary>
    sealed override protected bool ProcessSample(PacketSample smp) { return false; }
}

}
