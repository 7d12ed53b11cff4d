/*
 * The writer contract for a record file: typed records, comment records and raw bytes, plus close
 * state, an I/O error flag, a buffer size and statistics output.
 */
using System;
using System.IO;

namespace melvania.lib.Streaming {

public interface IRecFile {
    void Add(RecType ty, IntPtr data, int len);
    void AddComment(string name, byte[] c);
    void AddComment(string s);
    void AddRaw(IntPtr data, int len);
    void AddRaw(byte[] data, int len);

    string FileName { get; }
    void Close();
    bool Closed();
    bool IOError { get; set; }
    int BufSize { get; }
    void PrintStatistics(TextWriter _tw);
}}
