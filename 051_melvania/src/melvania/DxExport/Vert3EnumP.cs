/*
 * Thins another vertex enumerator, passing on only every m_p-th vertex and delegating segment,
 * colour and alpha queries to it unchanged. Percent becomes that integer step, and Reset rewinds
 * the wrapped enumerator and local counter together.
 */
using System.Collections;

using melvania;

namespace melvania.DxExport
{
    public class Vert3EnumP
     : IVertexEnumerator
    {
        private IVertexEnumerator m_iv;
        private int m_cnt;
        private int m_p = 100;

        public Vert3EnumP(IVertexEnumerator _iv, double _p)
        {
            // Percent runs before m_iv is assigned, so its Reset relies on the null check there.
            Percent=_p;
            m_iv=_iv;
        }// ctor

        public double Percent
        {
            get
            {
                return 100.0/m_p;
            }
            set
            {
                // The step truncates: 25 gives 4, but 30 gives 3, so Percent reads back 33.33.
                m_p=(int)(100.0/value);
                Reset();
            }// set
        }// Percent

        public int Count
        {
            get
            {
                // Integer division: 10 vertices at step 4 give 2, as many as MoveNext returns
                // true.
                return m_iv.Count/m_p;
            }// get
        }// Count

        public int Segments
        {
            get {return m_iv.Segments;}
        }// Segments

        public bool IsFirst
        {
            get {return m_iv.IsFirst;}
        }// IsFirst

        public virtual bool HasA {get{return m_iv.HasA;}}

        public virtual bool HasRGB {get{return m_iv.HasRGB;}}

        // IVertexEnumerator Members
        public int GetCount(int s)
        {
            return m_iv.GetCount(s);
        }// GetCount

        public void Free()
        {
            m_iv.Free();
        }// Free
        // !IVertexEnumerator Members

        // IEnumerator Members
        public object Current
        {
            get
            {
                return m_iv.Current;
            }
        }// Current

        public void Reset()
        {
            if(m_iv!=null) m_iv.Reset();
            m_cnt=0;
        }// Reset

        public bool MoveNext()
        {
            // At step 4 this stops on the 4th, 8th and so on; a trailing partial group returns
            // false.
            do
            {
                bool moveNext=m_iv.MoveNext();
                if(!moveNext) return false;
                m_cnt++;
            }
            while(m_cnt%m_p!=0);
            return true;
        }// MoveNext
        // !IEnumerator Members
    }// class Vert3EnumP
}// namespace melvania.DxExport
