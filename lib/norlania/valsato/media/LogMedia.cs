/*
 * Implements a write-only log stream that sends bytes to a file on a media object when that media
 * is ready, and to an in-memory buffer when it is not. Once the file can be opened,
 * trySwitchToFileLog replays the buffer into it. Readers poll GetLogData with a byte position and
 * get the text written since then, read from the file or from the buffer using the same position
 * numbering. Each instance has its own lock, and a static lock is shared across instances for
 * opening and closing files. CheckDiskStatic runs ChkDsk on a drive and reports failures to a
 * static TextWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using norlania.lib.log;
using norlania.valsato.ispc;

namespace norlania.valsato.media
{
    /// <summary>
    /// A Stream that only accepts writes: Read, Seek, SetLength, Length and Position all throw.
    /// Each Write may be echoed to the console, goes to the file or the memory buffer, and is then
    /// passed to ForwardStream.
    /// </summary>
    public class m_Log : Stream, IGetLogData
    {
        /// <summary>
        /// Shared by every instance. trySwitchToFileLog takes the instance lock and then this one,
        /// while CloseLogFile takes only this one.
        /// </summary>
        public static Object _LogSyncObject = new Object();
        /// <summary>
        /// Last part of the file name, after the optional date prefix and port prefix. For example,
        /// with DateTemplate null and portIndex 2 the file is named "p2.log".
        /// </summary>
        public string LogName = ".log";

        /// <summary>
        /// Format string passed to DateTime.Now.ToString for the name prefix. Null means no date
        /// part. The name is rebuilt each time a new file is created.
        /// </summary>
        public string DateTemplate = null;

        public ISPCMedia media = null;
        public Encoding LogEncoding = Encoding.ASCII;

        public bool CopyIntoConsole = false;

        /// <summary>
        /// When set, the writer is an EncryptedStream and no reader is opened, so GetLogData
        /// returns only positions and no text.
        /// </summary>
        public bool Encrypted = false;

        /// <summary>
        /// Receives every Write and Flush after this instance has handled it.
        /// </summary>
        public m_Log ForwardStream = null;

        /// <summary>
        /// A nonzero value adds "p" plus the index to the file name.
        /// </summary>
        public int portIndex = 0;	//0 is default

        private Stream fileWriter = null;

        /// <summary>
        /// Writer position saved by CloseLogFile. GetLogData reopens the file only when a caller
        /// asks for a position before this.
        /// </summary>
        private long lastPos;

        private FileStream fileReader = null;

        private MemoryStream memStream = null;

        /// <summary>
        /// File offset at which the memory buffer's content begins. It is updated after each file
        /// write and after a replay. GetLogData adds it to buffer offsets so callers see one
        /// continuous position range.
        /// </summary>
        private long MemStreamPosition;

        private string logPath;

        /// <summary>
        /// True only after a writer was opened successfully, and cleared by any write, flush or
        /// read error.
        /// </summary>
        private bool fileReady;

        private string logdir;

        public m_Log()
        {
        }

        /// <summary>
        /// Initial capacity of the memory buffer, which grows as writes arrive.
        /// </summary>
        private int MemStreamSize = 32768;

        public FileStream GetLogReader(){
            return fileReader;
        }

        /// <summary>
        /// Tries to open or create the log file and move buffered bytes into it. It returns false
        /// while the media is missing, not ready or write-protected, leaving writes buffered in
        /// memory.
        /// </summary>
        public bool trySwitchToFileLog()
        {
            object sync = null;
            string pref = "";
            if (portIndex != 0) pref = "p" + portIndex;
            bool readyM = false;
            try
            {
                // Readiness is checked before taking the locks. An exception here is swallowed and
                // leaves readyM false, which leads to the buffering branch below.
                readyM = media.IsMediaReady();
                if (!readyM)
                {
                    if ((fileReader != null) || (fileWriter != null))
                        Close();
                    return (false);
                }
            }
            catch { }
            // Instance lock first, then the shared lock, the same order Write and Flush follow
            // when they call this method.
            lock (this) lock ((sync = _LogSyncObject))
            {
                try
                {
                    if ((media == null) || !readyM || media.IsMediaWriteProtected())
                    {
                        fileReady = false;
                        // The buffer is only created here, never cleared, so bytes already
                        // buffered are kept until a replay succeeds.
                        if (memStream == null)
                            memStream = new MemoryStream(MemStreamSize);
                        return (false);
                    }
                    logdir = media.GetLogFolder();
                    if (logdir == null)
                    {
                        return (false);
                    }
                    // A file may already occupy the folder name, so this probes logdir, logdir1,
                    // logdir2 and so on. FileInfo.Exists is false for directories, so the loop
                    // stops at the first name that is not a file. For example, a file named "logs"
                    // yields the folder "logs1".
                    if (!Directory.Exists(logdir))
                    {
                        string sf = logdir;
                        int i = 1;
                        do
                        {
                            FileInfo di = new FileInfo(sf);
                            if (!di.Exists) break;
                            sf = logdir + i; i++;
                        } while (true);
                        logdir = sf;
                        if (!Directory.Exists(logdir))
                            Directory.CreateDirectory(logdir);
                        // An alternate folder was chosen, so the path is built inside it.
                        if (i != 1)
                        {
                            logPath = Path.Combine(logdir, (DateTemplate != null ? DateTime.Now.ToString(DateTemplate) : "") + pref + LogName);
                        }
                    }
                    // An existing file from a previous open is reused. The writer appends and the
                    // reader shares access, so both can be open on the same file.
                    if ((logPath != null) && File.Exists(logPath))
                    {
                        try
                        {
                            if (Encrypted)
                            {
                                fileWriter = new EncryptedStream(logPath, false);
                                fileReader = null;
                            }
                            else
                            {
                                fileWriter = File.Open(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                                fileReader = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            }
                            fileReady = true;
                            Console.WriteLine("trySwitchToFileLog OpenLogFile {0}", logPath);
                        }
                        catch (Exception)
                        {
                            // Clearing the path sends control to the block below, which builds a
                            // fresh name.
                            logPath = null;
                        }
                    }
                    if(logPath==null ||!File.Exists(logPath))
                    {
                        // The date is taken again here, so with a DateTemplate a new day can
                        // produce a new file name.
                        logPath = Path.Combine(logdir, (DateTemplate!=null?DateTime.Now.ToString(DateTemplate):"") + pref + LogName);
                        try
                        {
                            if (Encrypted)
                            {
                                fileWriter = new EncryptedStream(logPath, true);
                                fileReader = null;
                            }
                            else
                            {
                                fileWriter = File.Open(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                                fileReader = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            }
                            fileReady = true;
                            Console.WriteLine("trySwitchToFileLog OpenLogFile {0}", logPath);
                        }
                        catch (Exception e)
                        {
                            // Opening failed: the media is marked disconnected and the method
                            // returns without touching the memory buffer.
                            Console.WriteLine(" Exception1 in trytoswitchToFileLog {0}", e.Message);
                            fileWriter = null;
                            fileReady = false;
                            fileReader = null;
                            media.SetMediaConnectionState(false);
                            return (true);
                        }
                    }
                    try
                    {
                        // Replays everything buffered while the file was unavailable.
                        // MemStreamPosition then becomes the file length, so later buffering
                        // continues the same position range.
                        if ((memStream != null) && (fileWriter != null) && fileReady)
                        {
                            byte[] bz = memStream.ToArray();
                            fileWriter.Write(bz, 0, bz.Length);
                            fileWriter.Flush();
                            MemStreamPosition = fileWriter.Position;
                        }
                        memStream = null;
                        return (true);
                    }
                    catch
                    {
                        // An exception here skips clearing memStream, so the buffered bytes
                        // survive for a later attempt.
                        fileReady = false;
                        media.SetMediaConnectionState(false);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(" Exception2 in trytoswitchToFileLog {0}", e.Message);
                    fileReady = false;
                    media.SetMediaConnectionState(false);
                }
            }

            return (false);
        }

        private DateTime m_LastWrite = DateTime.Now;

        /// <summary>
        /// Opens the log on demand if no path has been chosen yet, and may still return null.
        /// </summary>
        public string GetLogName()
        {
            if (logPath == null)
                trySwitchToFileLog();
            return logPath;
        }

        //pos =0 mean full log
        public string GetLogData(long pos, out long newPos)
        {
            // Returns the text from byte offset pos to the end and sets newPos for the next call.
            // For example, with MemStreamPosition 1000 and 200 buffered bytes, pos 1050 yields
            // buffer offsets 50 to 200 and newPos 1200. Pos 900 yields the whole buffer and newPos
            // 1200. Pos 1300 yields empty text and newPos 1300.
            try
            {
                if (!fileReady)
                {
                    // Asking for an offset before where the closed file ended triggers a reopen so
                    // that older data can be served.
                    if (pos < lastPos) trySwitchToFileLog();
                    else if (memStream == null)
                    {
                        newPos = lastPos;
                        return "";
                    }
                }
                if (fileReady)
                {
                    if (Encrypted)
                    {
                        // Encrypted logs have no reader, so only the writer's position is
                        // reported.
                        newPos = fileWriter.Position;
                        return "";
                    }
                    return GetLogDataFromStream(fileReader, pos, out newPos);
                }
                if (memStream != null)
                {
                    lock (this)
                    {
                        string ret = "";
                        if (pos <= MemStreamPosition)
                        {
                            ret = GetLogDataFromStream(memStream, 0, out newPos);
                            newPos += MemStreamPosition;
                        }
                        else if (pos < MemStreamPosition + memStream.Length)
                        {
                            ret = GetLogDataFromStream(memStream, pos - MemStreamPosition, out newPos);
                            newPos += MemStreamPosition;
                        }
                        else
                            newPos = pos;
                        return ret;
                    }
                }
            }
            catch
            {
                // Any failure closes the file, and the caller then gets MemStreamPosition with
                // empty text.
                Close();
            }
            newPos = MemStreamPosition;
            return "";
        }
        public void CloseLogFile()
        {
            // Closes the writer and reader under the shared lock only. The memory buffer and
            // logPath are left as they are, so a later trySwitchToFileLog reopens the same file.
            Stream fw;
            FileStream fr;
            bool onLock = false;
            object sync = null;
            try
            {
                Monitor.Enter(sync = _LogSyncObject, ref onLock);
                fileReady = false;
                // The fields are cleared before closing, so code that checks them afterwards finds
                // no open file.
                fw = fileWriter;
                fr = fileReader;
                fileReader = null;
                fileWriter = null;
                try
                {
                    if (fw != null)
                    {
                        // Flushing is skipped when the media is gone, because it would fail on a
                        // missing device.
                        if (media.IsMediaPresent())
                            fw.Flush();
                        lastPos = fw.Position;
                        fw.Close();
                        fw.Dispose();
                    }
                    if (fr != null)
                    {
                        fr.Close();
                        fr.Dispose();
                        // fr is cleared after a successful close, so the retry below runs only if
                        // the first block threw before the reader was closed.
                        fr = null;
                    }
                }
                catch (Exception e)
                {
                    if (!(e is ObjectDisposedException))
                        media.SetMediaConnectionState(false);
                }
                try
                {
                    if (fr != null)
                    {
                        fr.Close();
                        fr.Dispose();
                    }
                }
                catch (Exception e)
                {
                    if (!(e is ObjectDisposedException))
                        media.SetMediaConnectionState(false);
                }
            }
            finally
            {
                if (onLock)
                    Monitor.Exit(sync);
            }
        }
        public override void Close()
        {
            // Closing the stream only closes the file, and buffered memory data is kept.
            CloseLogFile();
        }

        private string GetLogDataFromStream(Stream stream, long pos, out long newPos)
        {
            // Reads from pos to the end in a single Read and decodes the bytes with LogEncoding.
            // Pos is clamped to the length, so len 500 with pos 700 gives empty text and newPos
            // 500. It moves the stream's Position, which for the memory buffer is also where the
            // next write lands.
            try
            {
                if (stream != null)
                {
                    long len = stream.Length;
                    if (len < pos)
                        pos = len;
                    byte[] bz = new byte[len - pos];
                    stream.Position = pos;
                    stream.Read(bz, 0, bz.Length);
                    String zpath = LogEncoding.GetString(bz, 0, bz.Length);
                    newPos = len;
                    return zpath;
                }
                else
                {
                    newPos = 0;
                    return "";
                }
            }
            catch
            {
                // A read failure is treated as lost media and closes the file.
                media.SetMediaConnectionState(false);
                Close();

            }
            newPos = 0;
            return "";

        }
        public override void Flush()
        {
            bool onLock = false;
            try
            {
                Monitor.Enter(this, ref onLock);
                // The file stays in use only if the media still reports ready. Otherwise a switch
                // is attempted, which may also replay the buffer.
                fileReady = fileReady && media.IsMediaReady();
                if (fileReady && fileWriter != null)
                    fileWriter.Flush();
                else
                    trySwitchToFileLog();
                if (ForwardStream != null)
                {
                    ForwardStream.Flush();
                }
            }
            catch
            {
                fileReady = false;
            }
            finally
            {
                if (onLock)
                {
                    Monitor.Exit(this);
                }
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public bool TimeToClose(int _time)
        {
            // A reader that is open while the file is not ready blocks closing.
            if ((fileReader != null) && !fileReady)
                return false;
            DateTime dtNow = DateTime.Now;
            TimeSpan tSpan = dtNow.Subtract(m_LastWrite);
            // CompareTo returns a positive value only when the idle time exceeds _time
            // milliseconds. For example, _time 5000 and a last write 6 seconds ago gives true.
            int nSeconds = tSpan.CompareTo(TimeSpan.FromMilliseconds(_time));
            bool bClose = nSeconds > 0;
            if (bClose)
                return true;
            return false;
        }

        public bool IsLogOpen()
        {
            return fileReady;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            bool onLock = false;
            try
            {
                Monitor.Enter(this, ref onLock);
                m_LastWrite = DateTime.Now;
                // On failure the file is reopened and the write retried once. The retry result is
                // ignored, and the retry buffers in memory if the file still cannot be written.
                if (!tryWrite(buffer, offset, count))
                {
                    trySwitchToFileLog();
                    tryWrite(buffer, offset, count);
                }
                if (ForwardStream != null)
                {
                    ForwardStream.Write(buffer, offset, count);
                }
            }
            catch
            {
                // Any exception, including one from ForwardStream, marks the media disconnected
                // and closes the file.
                media.SetMediaConnectionState(false);
                fileReady = false;
                Close();
            }
            finally
            {
                if (onLock)
                {
                    Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Returns false only when an exception occurred. Writing to the buffer instead of the file
        /// still counts as success.
        /// </summary>
        private bool tryWrite(byte[] buffer, int offset, int count)
        {
            bool ret = true;
            try
            {

                if (CopyIntoConsole)
                {
                    // The console echo decodes with Encoding.Default rather than LogEncoding.
                    System.Console.Out.Write(Encoding.Default.GetString(buffer, offset, count));
                }
                if (fileReady && (fileWriter != null) && media.IsMediaReady() && fileWriter.CanWrite)
                {
                    fileWriter.Write(buffer, offset, count);
                    // Flushing after every write keeps the file readable by GetLogData's reader
                    // right away and makes MemStreamPosition exact.
                    fileWriter.Flush();
                    MemStreamPosition = fileWriter.Position;
                }
                else
                {
                    if (memStream == null)
                        memStream = new MemoryStream(MemStreamSize);
                    memStream.Write(buffer, offset, count);
                    memStream.Flush();
                }
            }
            catch
            {
                fileReady = false;
                ret = false;
            }
            return (ret);
        }
        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

    }

    class CheckDiskStatic
    {
        /// <summary>
        /// Static, so each constructor call replaces the writer used by every ChkDsk call.
        /// </summary>
        static private TextWriter m_Log=null;

        public CheckDiskStatic(TextWriter tw)
        {
            m_Log = tw;
        }
        /// <summary>
        /// Runs ChkDsk.exe with "/f" on the given drive and waits for it to exit, collecting its
        /// output and error lines. Exceptions, such as a failure to start the process, are written
        /// to m_Log when one has been set.
        /// </summary>
        static public void ChkDsk(string dsk)
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                p.StartInfo.FileName = "ChkDsk.exe";
                p.StartInfo.Arguments = dsk + " /f";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                System.Collections.Generic.List<string> Result = new System.Collections.Generic.List<string>();
                // Standard error is read in the background while standard output is read to its
                // end, so neither pipe can fill up and block the child.
                p.ErrorDataReceived += (s, ev) => { if (ev.Data != null) lock (Result) Result.Add(ev.Data); };
                p.BeginErrorReadLine();
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    lock (Result) Result.Add(line);
                }
                p.WaitForExit();
            }
            catch (Exception e)
            {
                if(m_Log != null)
                    m_Log.WriteLine("Error {0}",e.Message);
            }

        }
    }

}
