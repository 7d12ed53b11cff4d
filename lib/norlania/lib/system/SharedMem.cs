/*
 * Passes strings between processes through a named memory-mapped region as a sequence of
 * length-prefixed records. An instance is either a writer, which creates or opens the region, or a
 * reader, which opens an existing one. Each instance advances its own m_ptr from zero, so a reader
 * sees records in the order the writer appended them.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace norlania.lib.system
{
    public class SharedMem
    {
        private const int SharedMemSz = 1024 * 100;

        MemoryMappedFile m_sharedMemory;
        MemoryMappedViewAccessor m_writer;
        MemoryMappedViewAccessor m_reader;

        int m_ptr;
        public SharedMem(String name, bool read, int sz = 1024*100, bool existing=false)
        {
            name=name.Replace('\\','/');
            if (read)
            {
                m_sharedMemory = MemoryMappedFile.OpenExisting(name);
                // The reader's view always spans the fixed 100 KB SharedMemSz, whatever sz was
                // given.
                m_reader = m_sharedMemory.CreateViewAccessor(0, SharedMemSz, MemoryMappedFileAccess.Read);
            }
            else
            {
                if (existing)
                {
                    m_sharedMemory = MemoryMappedFile.OpenExisting(name, MemoryMappedFileRights.ReadWrite);
                }
                else
                {
                    m_sharedMemory = MemoryMappedFile.CreateOrOpen(name, sz);
                }
                m_writer=m_sharedMemory.CreateViewAccessor(0, existing ? SharedMemSz : sz);
            }

        }

        public void Write(string s)
        {
            char[] cb = s.ToCharArray();
            int ln = cb.Length;
            // Each record is a 4-byte length followed by two bytes per UTF-16 char, so "abc" takes
            // 4 + 6 = 10 bytes and moves m_ptr from 0 to 10.
            m_writer.Write(m_ptr, ln);
            m_ptr += 4;
            m_writer.WriteArray(m_ptr, cb, 0, cb.Length);
            m_ptr += cb.Length * 2;
        }
        public string Read()
        {
            int ln = m_reader.ReadInt32(m_ptr);
            // A zero length returns null and leaves m_ptr in place, so the next call reads the
            // same slot again; an empty string from Write also reads back as null.
            if (ln == 0)
            {
                return null;
            }
            m_ptr += 4;
            char[] cb = new char[ln];
            m_reader.ReadArray(m_ptr, cb, 0, ln);
            m_ptr += ln * 2;
            return new string(cb);
        }


    }
}
