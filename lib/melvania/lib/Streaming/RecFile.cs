/*
 * Writes a record file through a BinaryWriter. Each record is a header of two little-endian ints,
 * the type and then the payload length, followed by the payload. When NeedAlign is set, a filler
 * record pads each record out to 4096-byte alignment. Raw data is written in pieces of at most
 * chunk bytes, and comments are type-0 records holding UTF-8 text. AddCommentToStream writes the
 * same comment layout to any stream.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace melvania.lib.Streaming {

public class RecFile : IRecFile {

    public bool IOError { get; set; }

    /// <summary>
    /// The largest piece written at once. For example, 3 MiB of raw data goes out as 0x120000,
    /// 0x120000 and 0xC0000 bytes.
    /// </summary>
    public const uint chunk = 0x00120000;

    /// <summary>
    /// When set, each record added ends on a 4096-byte boundary, padded by a type-0 filler record
    /// (a gap of 8 bytes or less gets 4096 more, as in RecFileBuffered).
    /// </summary>
    public bool NeedAlign;

    private BinaryWriter fs;
    private FileStream file;
    private string _fname;

    public RecFile(string path) {
        // BufSize (1 MiB) is used as the FileStream's buffer size.
        file = File.Create(path, BufSize, FileOptions.None);
        fs = new BinaryWriter(file);
        _fname = path;
    }
    /// <summary>
    /// Closing the BinaryWriter also closes the underlying file stream.
    /// </summary>
    ~RecFile() {
        if (fs == null)
            return;
        fs.Close();
        fs.Dispose();
    }
    public string FileName { get { return _fname; } }

    public int BufSize { get { return 0x00100000; } }
    public bool Closed() {
        return !file.CanWrite;
    }
    public void Close() {
        fs.Close();
    }
    public void PrintStatistics(TextWriter _tw) {
    }

    private void WriteInt(int v) {
        fs.Write(v);
    }
    private void WriteHeader(RecType ty, int len) {
        WriteInt((int)ty);
        WriteInt(len);
    }
    public void Add(RecType ty, IntPtr data, int len) {
        WriteHeader(ty, len);
        AddRaw(data, len);
        FillAlign();
    }
    /// <summary>
    /// For example, at position 5000 the gap is 4096 - 904 = 3192, so the filler payload is 3184
    /// bytes. At position 4090 the gap of 6 cannot hold the 8-byte header, so it becomes 4102 and
    /// the filler holds 4094 zero bytes.
    /// </summary>
    private void FillAlign() {
        int i = (int)(file.Position % 4096);
        if (!NeedAlign || i == 0)
            return;
        i = 4096 - i;
        if (i <= 8)
            i += 4096;
        WriteHeader(RecType.R_Comment, i - 8);
        fs.Write(new byte[i - 8]);
    }
    unsafe private IntPtr AddToPtr(IntPtr buf, uint offset) {
        return (IntPtr)((byte*)buf+offset);
    }
    /// <summary>
    /// Copies each piece from unmanaged memory into a new managed array before writing it.
    /// </summary>
    public void AddRaw(IntPtr data, int len) {
        uint cnt = (uint)len;
        uint pos = 0;
        while ( pos < cnt ) {
            uint num = cnt - pos;
            if ( num > chunk ) 
                num = chunk;

            byte[] buf = new byte[num];
            Marshal.Copy(AddToPtr(data, pos), buf, 0, (int)num);
            fs.Write(buf);
            pos += num;
        }
    }
    public virtual void AddRaw(byte[] data, int len) {
        uint cnt = (uint)len;
        uint pos = 0;
        while ( pos < cnt ) {
            uint num = cnt - pos;
            if ( num > chunk ) 
                num = chunk;

            fs.Write(data, (int)pos, (int)num);
            pos += num;
        }
    }
    /// <summary>
    /// The length is the UTF-8 byte count, not the character count, so it matches exactly what
    /// WriteString writes.
    /// </summary>
    public void AddComment(string s) {
        WriteHeader(RecType.R_Comment, System.Text.Encoding.UTF8.GetByteCount(s));
        WriteString(s);
    }
    /// <summary>
    /// The payload is the UTF-8 name followed directly by the bytes of c, with no separator or
    /// length between them.
    /// </summary>
    public void AddComment(string name, byte[] c) {
        WriteHeader(RecType.R_Comment, System.Text.Encoding.UTF8.GetByteCount(name)+c.Length);
        WriteString(name);
        fs.Write(c);
    }

    /// <summary>
    /// Appends a comment record to an open scan file.
    /// </summary>
    public static void AddCommentToStream(Stream stream, string s) {
        // The BinaryWriter is flushed but not disposed, so the caller's stream stays open.
        byte[] substr = System.Text.Encoding.UTF8.GetBytes(s);
        var w = new BinaryWriter(stream);
        w.Write((int)RecType.R_Comment);
        w.Write(substr.Length);
        w.Write(substr);
        w.Flush();
    }

    private void WriteString(string s) {
        byte[] substr = System.Text.Encoding.UTF8.GetBytes(s);
        fs.Write(substr);
    }
}}
