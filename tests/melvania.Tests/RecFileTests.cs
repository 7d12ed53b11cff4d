/*
 * Writes files through RecFile and checks what comes back, either by reading them with C3DSource
 * or by parsing the raw bytes. A record is expected to be a 32-bit type, a 32-bit payload length,
 * then the payload. CommentSink collects the comment payloads C3DSource passes on, and it ends the
 * read when the data starts. AddPinned pins a managed array so that RecFile.Add can take its
 * address. Other tests cover RawSaveFilter cutting a stream into sections, the Closed state, a
 * failing constructor whose finalizer must still run cleanly, and ChartWriter's finalizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using norlania.lib.math.scan;
using Xunit;

namespace melvania.Tests
{
    public class RecFileTests
    {
        // Takes the comment records C3DSource hands out; stops the read where the data starts.
        class CommentSink : IC3DProcComments
        {
            /// <summary>
            /// One entry is added for each ProcComments call, in the order the calls arrive.
            /// </summary>
            public readonly List<byte[]> Comments = new List<byte[]>();
            public int DataStarts;
            public void ProcComments(byte[] buf, int offset, int len)
            {
                // Copies the len bytes from offset into a new array, so the stored comment does
                // not depend on what later happens to buf.
                Comments.Add(buf.Skip(offset).Take(len).ToArray());
            }
            /// <summary>
            /// Counts how often the data start is reported; the test expects ProcessNext to return
            /// false once this returns false.
            /// </summary>
            public bool StartData() { DataStarts++; return false; }
            public void SetAngleInfo(IC7ProcBuffers proc) { }
        }

        /// <summary>
        /// Add takes a raw address, so the array is pinned to keep the GC from moving it while Add
        /// reads. The handle is freed in finally even if Add throws.
        /// </summary>
        static void AddPinned(RecFile rf, RecType ty, byte[] data)
        {
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { rf.Add(ty, h.AddrOfPinnedObject(), data.Length); }
            finally { h.Free(); }
        }

        [Fact]
        public void CommentsAndRecordsWrittenAreReadBackByC3DSource()
        {
            string fn = Path.GetTempFileName();
            try
            {
                var rf = new RecFile(fn);
                rf.AddComment("ScanTime=2024-01-02 10:11:12");
                rf.AddComment("PrvName=Zähler.zendenix"); // UTF-8 length differs from char count
                rf.AddComment("PrvFile=", new byte[] { 1, 2, 3, 0xFF });
                AddPinned(rf, RecType.R_Work, new byte[80]);
                rf.Close();

                var sink = new CommentSink();
                var src = new C3DSource(fn) { ProcComments = sink };
                // Reads until CommentSink.StartData stops the read, so every comment has been
                // delivered before the asserts.
                Assert.False(src.ProcessNext(1));

                Assert.Equal(new[] { "ScanTime=2024-01-02 10:11:12", "PrvName=Zähler.zendenix" },
                    sink.Comments.Take(2).Select(b => Encoding.UTF8.GetString(b)));
                Assert.Equal(Encoding.ASCII.GetBytes("PrvFile=").Concat(new byte[] { 1, 2, 3, 0xFF }),
                    sink.Comments[2]);
                Assert.Equal(1, sink.DataStarts);
                // Four records with an 8-byte header each make 32 bytes. The payloads are 28 bytes
                // for "ScanTime=2024-01-02 10:11:12", 24 for the PrvName comment (23 chars, with ä
                // taking 2 UTF-8 bytes), 8+4=12 for PrvFile, and 80 for the work record.
                Assert.Equal(4 * 8 + 28 + 24 + 12 + 80, new FileInfo(fn).Length);
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void LargeRecordIsCopiedWholeAcrossChunks()
        {
            string fn = Path.GetTempFileName();
            try
            {
                // Five bytes more than RecFile.chunk, so the copy has to run past one chunk
                // boundary.
                byte[] data = new byte[RecFile.chunk + 5];
                new Random(7).NextBytes(data);
                var rf = new RecFile(fn);
                AddPinned(rf, RecType.R_WorkMFC5, data);
                rf.Close();

                byte[] all = File.ReadAllBytes(fn);
                // Header layout: the type as Int32 at byte 0, then the payload length as Int32 at
                // byte 4.
                Assert.Equal((int)RecType.R_WorkMFC5, BitConverter.ToInt32(all, 0));
                Assert.Equal(data.Length, BitConverter.ToInt32(all, 4));
                // The payload follows the header unchanged, and nothing is written after it.
                Assert.Equal(data, all.Skip(8));
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void RecordingChainSavesTheStreamInSectionsWithTheRestAtEndOfStream()
        {
            string src = Path.GetTempFileName(), fn = Path.GetTempFileName();
            try
            {
                using (var fs = File.Create(src))
                {
                    new SequentialTestStreamDescriptorBY().Serialize(fs);
                    // Each payload byte equals its offset in the stream, so the first byte of a
                    // section shows where that section starts.
                    for (int i = 0; i < 252; i++) fs.WriteByte((byte)i);
                }
                var chain = new FilterChain();
                var reader = new FormattedFileReadFilter(chain, new FileStream(src, FileMode.Open), 0);
                reader.ReadDescriptor();
                var rf = new RecFile(fn);
                // The filter is not kept in a variable; the test relies on the constructor adding
                // it to the chain. With SectionSize 100, the 252 bytes should split into 100, 100
                // and 52.
                new RawSaveFilter(chain) { RecFile = rf, RecType = RecType.R_Work, SectionSize = 100 };
                Assert.Equal(1, chain.AddConnection("FileReader.OUT=SAVE.IN;"));
                chain.RunSync();
                rf.Close();

                var records = new List<int[]>(); // type, length, first payload byte
                using (var br = new BinaryReader(File.OpenRead(fn)))
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        int ty = br.ReadInt32(), len = br.ReadInt32();
                        records.Add(new[] { ty, len, br.ReadBytes(len)[0] });
                    }
                // Each entry is the record type, the length and the first payload byte, e.g. the
                // third section starts at offset 200 and holds 252-200=52 bytes.
                Assert.Equal(new[] { "4 100 0", "4 100 100", "4 52 200" },
                    records.Select(r => string.Join(" ", r)));
            }
            finally { File.Delete(src); File.Delete(fn); }
        }

        [Fact]
        public void ClosedIsFalseWhileOpenAndTrueAfterClose()
        {
            string fn = Path.GetTempFileName();
            try
            {
                var rf = new RecFile(fn);
                Assert.False(rf.Closed());
                rf.Close();
                Assert.True(rf.Closed());
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void FileInMissingFolderThrowsAndItsFinalizerDoesNotFault()
        {
            string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.c3d");
            // A fresh GUID names a folder that does not exist, so opening the file must fail.
            Assert.Throws<DirectoryNotFoundException>(() => new RecFile(fn));
            // Forces the finalizer of the partly built RecFile to run now; an exception thrown
            // there would take down the test process.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void AChartWriterDroppedWithoutCloseStillStoresItsSectionCount()
        {
            string fn = Path.GetTempFileName();
            try
            {
                // made on a thread of its own, so that nothing left on this stack keeps it alive
                var t = new System.Threading.Thread(() => { var w = new melvania.lib.Gen.ChartWriter(fn); w.AddSection(1, "U", "V"); w.Write(1f); });
                t.Start();
                t.Join();
                // The thread has ended, so the writer is unreachable and this collection runs its
                // finalizer.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                byte[] b = File.ReadAllBytes(fn);
                // The test expects 32 bytes of header, 36 for the one section and 4 for the single
                // float, with the section count stored as Int32 at byte 28.
                Assert.Equal(32 + 36 + 4, b.Length);
                Assert.Equal(1, BitConverter.ToInt32(b, 28));
            }
            finally { File.Delete(fn); }
        }
    }
}
