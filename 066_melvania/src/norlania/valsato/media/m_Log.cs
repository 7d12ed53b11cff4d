/*
 * Implements a write-only log stream that writes to a file on removable media when that media is
 * ready, and otherwise keeps the bytes in a memory buffer. It moves that buffer into the file once
 * the media becomes ready. trySwitchToFileLog opens or creates the file and empties the buffer
 * into it; Write, Flush, GetLogName and GetLogData call it on demand. GetLogData lets a reader
 * pull text from a byte position, served from the file or from the buffer. MemStreamPosition maps
 * buffer offsets onto file offsets so a reader's cursor stays valid across the switch, and lastPos
 * remembers how far the file reached when it was closed.
 */
using System;
using System.IO;
using System.Text;

using norlania.lib.log;
using norlania.valsato.ispc;

namespace norlania.valsato.media {
  public class m_Log: Stream, IGetLogData {
    public string LogName = ".log";
    public string DateTemplate;
    public Encoding LogEncoding = Encoding.ASCII;
    public ISPCMedia media;
    public bool CopyIntoConsole;
    private Stream fileWriter;

    public bool Encrypted;
    public m_Log ForwardStream;
    public int portIndex;
    /// <summary>
    /// Static, so opening and closing the file is serialized across every log instance, not just
    /// this one.
    /// </summary>
    public static object _LogSyncObject=new object();
    private long lastPos;
    private FileStream fileReader;
    private int MemStreamSize=32768;
    private MemoryStream memStream;
    /// <summary>
    /// File offset at which the memory buffer begins; it is set to the writer's position after each
    /// file write so that buffered bytes follow on from the file's content.
    /// </summary>
    private long MemStreamPosition;
    private string logPath;
    private bool fileReady;
    private string logdir;
    private DateTime m_LastWrite;
    public m_Log() {
      m_LastWrite=DateTime.Now;
    }
    public FileStream GetLogReader() {
      return fileReader;
    }
    /// <summary>
    /// Returns true once a file is open and any buffered bytes are written into it, and false while
    /// logging stays in memory; a nonzero portIndex of 2 adds "p2" before LogName in the file name.
    /// </summary>
    public bool trySwitchToFileLog() {
      string s = "";
      if(portIndex != 0)
        s = "p" + portIndex;

      var mediaReady = false;

      try {
        // If IsMediaReady throws, including when media is null, the empty catch leaves mediaReady
        // false, so the locked block below falls back to the memory buffer.
        mediaReady = media.IsMediaReady();
        if(!mediaReady) {
          if(this.fileReader != null || this.fileWriter != null) Close();

          return false;
        }
      }
      catch { }

      try {
        lock(_LogSyncObject) {

          if(media == null || !mediaReady || media.IsMediaWriteProtected()) {
            fileReady=false;
            if(this.memStream == null)
              memStream = new MemoryStream(MemStreamSize);
            return false;
          }

          logdir=media.GetLogFolder();

          if(logdir == null) return false;

              // A plain file can occupy the folder name, so names are probed as logdir, logdir1,
              // logdir2 and so on until no file has that name; if "Logs" is a file and "Logs1" is
              // free, the folder becomes "Logs1" and logNumber ends at 2.
              if (!Directory.Exists(logdir))
              {
                  var uniqueName = logdir;
                  int logNumber = 1;
                  for (;;)
                  {
                      var logFile = new FileInfo(uniqueName);
                      if (!logFile.Exists)
                          break;

                      uniqueName = logdir + logNumber;
                      ++logNumber;
                  }

                  logdir = uniqueName;
                  if(!Directory.Exists(logdir))
                      Directory.CreateDirectory(logdir);

                  // Only a renamed folder needs a new path here, because the old logPath points
                  // into the original folder.
                  if (logNumber != 1)
                  {
                      logPath = Path.Combine(logdir, (this.DateTemplate != null ? DateTime.Now.ToString(this.DateTemplate) : "") + s + this.LogName);
                  }
              }

          // An existing file from an earlier open is reopened in append mode so the log continues;
          // a failure clears logPath, so the next block creates a fresh file.
          if(logPath != null && File.Exists(logPath)) {
            try {
              if(Encrypted) {
                fileWriter = new EncryptedStream(logPath, false);
                fileReader = null;
              } else {
                fileWriter = File.Open(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                fileReader=File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
              }
              fileReady=true;
              Console.WriteLine("trySwitchToFileLog OpenLogFile {0}", logPath);
            }
            catch(Exception) {
              logPath=null;
            }
          }

          // A new name is built from the optional DateTemplate timestamp, the port suffix and
          // LogName, so a date template normally gives a new file per open.
          if(logPath == null || !File.Exists(logPath)) {
            logPath = Path.Combine(logdir, (this.DateTemplate != null ? DateTime.Now.ToString(this.DateTemplate) : "") + s + this.LogName);
            try {
              if(Encrypted) {
                fileWriter = new EncryptedStream(logPath, true);
                fileReader = null;
              }
              else {
                fileWriter = File.Open(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                fileReader = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
              }
              fileReady = true;
              Console.WriteLine("trySwitchToFileLog OpenLogFile {0}" , logPath);
            } catch(Exception e) {
              Console.WriteLine(" Exception1 in trytoswitchToFileLog {0}" , e.Message);
              fileWriter = null;
              fileReady=false;
              fileReader=null;
              media.SetMediaConnectionState(false);
              return true;
            }

          }

          try {
            // The buffered bytes are written ahead of any later writes, and MemStreamPosition is
            // moved to the end of the file; the buffer is then dropped, so further writes go
            // straight to the file.
            if(memStream != null && fileWriter != null && fileReady) {
              var array = memStream.ToArray();
              fileWriter.Write(array, 0, array.Length);
              fileWriter.Flush();
              MemStreamPosition=fileWriter.Position;
            }
            memStream = null;
            return true;
          } catch {
            fileReady=false;
            media.SetMediaConnectionState(false);
            return false;
          }
        }
      }
      catch(Exception e) {
        Console.WriteLine(" Exception2 in trytoswitchToFileLog {0}", e.Message);
        fileReady=false;
        media.SetMediaConnectionState(false);
        return false;
      }
    }

    public string GetLogName() {
      if(logPath == null)
        trySwitchToFileLog();
      return logPath;
    }
    /// <summary>
    /// Returns the text from pos to the current end and sets newPos to the end, so a caller can
    /// pass newPos back to read only what is new. When no file is open, a pos below lastPos
    /// triggers a reopen; otherwise the caller gets nothing and newPos is lastPos.
    /// </summary>
    public string GetLogData(long pos, out long newPos) {
      try {
        if(!fileReady) {
          if(pos < lastPos) {
            trySwitchToFileLog();
          } else {
            newPos = this.lastPos;
            return string.Empty;
          }
        }
        if(fileReady) {
          if(Encrypted) {
            newPos=fileWriter.Position;
            return "";
          }
          var rs = GetLogDataFromStream(fileReader, pos, out newPos);
          return rs;
        } else if(memStream != null) {
          lock(this) {
            string rs="";
            // With MemStreamPosition 100 and 50 buffered bytes, pos 80 returns all 50 bytes, pos
            // 120 returns bytes 20 to 49, and both set newPos to 150; pos 160 returns nothing and
            // keeps newPos at 160.
            if(pos <= this.MemStreamPosition) {
              rs=GetLogDataFromStream(memStream, 0, out newPos);
              newPos+=this.MemStreamPosition;
            } else if(pos < this.MemStreamPosition+memStream.Length) {
              rs=GetLogDataFromStream(memStream, pos-this.MemStreamPosition, out newPos);
              newPos+=this.MemStreamPosition;
            } else {
              newPos=pos;
            }
            return rs;
          }
        }
      }
      catch {
        Close();
      }
      newPos=MemStreamPosition;
      return string.Empty;
    }
    public void CloseLogFile() {
      // The fields are cleared under the shared lock before the streams are closed, so other paths
      // see no open file. lastPos records how far the writer got, which GetLogData uses to decide
      // on reopening.
      lock(_LogSyncObject) {
        this.fileReady=false;
        var fw = this.fileWriter;
        var fr = this.fileReader;
        this.fileReader=null;
        this.fileWriter = null;
        try {
          if(fw != null) {
            if(this.media.IsMediaPresent()) {
              fw.Flush();
            }
            this.lastPos=fw.Position;
            fw.Close();
            fw.Dispose();
          }
          if(fr != null) {
            fr.Close();
            fr.Dispose();
            fr = null;
          }
        } catch(Exception e) {
          if(!(e is System.ObjectDisposedException))
            this.media.SetMediaConnectionState(false);
        }

        try {
          // fr is set to null only after a successful close, so this block closes the reader only
          // when the first block threw before reaching it.
          if(fr != null) {
            fr.Close();
            fr.Dispose();
          }
        }catch ( Exception e)
        {
          if (!(e is System.ObjectDisposedException))
            this.media.SetMediaConnectionState(false);
        }

      }
    }
    public override void Close() {
      CloseLogFile();
    }
    private string GetLogDataFromStream(Stream stream, long pos, out long newPos) {
      try {
        if(stream != null) {
          long len = stream.Length;
          // A pos beyond the end is clamped to the length, which gives an empty result with newPos
          // equal to the length rather than a negative array size.
          if(len < pos)
            pos = len;
          byte[] arr = new byte[len-pos];
          stream.Position = pos;
          stream.Read(arr, 0, arr.Length);
          var rs = this.LogEncoding.GetString(arr, 0, arr.Length);
          newPos=len;
          return rs;
        }
        newPos=0;
        return string.Empty;
      }
      catch {
        // Any read failure is treated as lost media: the connection is marked down and the file is
        // closed.
        this.media.SetMediaConnectionState(false);
        Close();
        newPos=0;
        return string.Empty;
      }
    }

    public override void Flush() {
      lock(this) {
        try {
          // The media is checked again, so a flush after the media has gone marks the file as not
          // ready and tries a switch instead.
          fileReady  = fileReady && media.IsMediaReady();
          if(fileReady && fileWriter != null) {
            fileWriter.Flush();
          } else {
            trySwitchToFileLog();
          }
          if(this.ForwardStream != null)
            ForwardStream.Flush();
        }
        catch {
          fileReady=false;
        }
      }
    }
    public override long Seek(long offset, SeekOrigin origin) {
      throw new NotSupportedException();
    }
    public override void SetLength(long value) {
      throw new NotSupportedException();
    }
    public override int Read(byte[] buffer, int offset, int count) {
      throw new NotSupportedException();
    }
    /// <summary>
    /// Returns false while a reader is open but the file isn't ready. Otherwise it returns true
    /// once more than _time milliseconds have passed since the last Write, or since construction if
    /// nothing was written: for _time 5000, a last write 6 seconds ago gives true.
    /// </summary>
    public bool TimeToClose(int _time)
    {
      if (this.fileReader != null && !fileReady)
        return false;
      DateTime now = DateTime.Now;
      TimeSpan diff = now.Subtract(m_LastWrite);
      var compare = diff.CompareTo(TimeSpan.FromMilliseconds(_time));
      var done = compare > 0;
      if (done)
      {
        return true;
      }
      return false;
    }
    public bool IsLogOpen() {
      return fileReady;
    }
    #region Writing
    public override void Write(byte[] buffer, int offset, int count) {
      lock(this) {
        try {
          m_LastWrite=DateTime.Now;
          // A failed write triggers one switch attempt and one retry; the forwarded stream gets
          // the same bytes whether or not the retry worked.
          if(!tryWrite(buffer, offset, count)) {
            trySwitchToFileLog();
            tryWrite(buffer, offset, count);
          }
          if(ForwardStream != null)
            ForwardStream.Write(buffer, offset, count);
        }
        catch {
          media.SetMediaConnectionState(false);
          fileReady=false;
          Close();
        }
      }
    }
    /// <summary>
    /// Console copies use Encoding.Default rather than LogEncoding. Each file write is flushed
    /// straight away, and when the file can't be used the bytes go to the memory buffer, which
    /// starts at 32768 bytes and grows as needed.
    /// </summary>
    private bool tryWrite(byte[] buffer, int offset, int count) {
      var rs = true;
      try {
        if(CopyIntoConsole) {
          Console.Out.Write(System.Text.Encoding.Default.GetString(buffer, offset, count));
        }
        if(this.fileReady
          && fileWriter != null
          && media.IsMediaReady()
          && fileWriter.CanWrite) {
          fileWriter.Write(buffer, offset, count);
          fileWriter.Flush();
          MemStreamPosition=fileWriter.Position;
        } else {
          if(memStream == null) {
            memStream=new MemoryStream(MemStreamSize);
          }
          memStream.Write(buffer, offset, count);
          memStream.Flush();
        }
      }
      catch {
        fileReady=false;
        rs = false;
      }
      return rs;

    }
    #endregion
    #region Properties
    /// <summary>
    /// Reading is done through GetLogData, not through the Stream interface, so seeking, length and
    /// position are all unsupported.
    /// </summary>
    public override bool CanRead {
      get {
        return false;
      }
    }
    public override bool CanSeek {
      get {
        return false;
      }
    }
    public override bool CanWrite {
      get {
        return true;
      }
    }
    public override long Length {
      get {
        throw new NotSupportedException();
      }
    }
    public override long Position {
      get {
        throw new NotSupportedException();
      }
      set {
        throw new NotSupportedException();
      }
    }
    #endregion
  }
}
