/*
 * Wraps a uint array as word memory, either around a caller's array, whose reference is kept so
 * writes reach it, or around a new zeroed array of a given length; SizeBytes counts four bytes per
 * word.
 */
using System;

namespace melvania.lib.StreamFormats
{
    public class IWordArray : IWordMemRW, IWordMem
    {
        uint[] m_Array;
        public IWordArray(uint[] _arr)
        {
            m_Array = _arr;
        }
        public IWordArray(uint _len)
        {
            m_Array = new uint[_len];
        }

        public uint[] GetUintBuffer() { return m_Array;}
        public uint Count {get{return (uint)m_Array.Length;}}
        public Int32 Length {get{return m_Array.Length;}}
        public uint this [uint n] 
        { 
            get 
            { 
                return m_Array[n]; 
            }
            set 
            {
                m_Array[n] = value;
            }
        }
        public Int32 SizeBytes {get{return m_Array.Length * 4;}}
        /// <summary>
        /// The IWordMem indexer takes an Int32 index and is read-only.
        /// </summary>
        uint IWordMem.this [Int32 i] { get { return m_Array[i];} }
    }
}
