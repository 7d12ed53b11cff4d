/*
 * Tracks objects that can drop their payload and rebuild it later, ordered from least to most
 * recently used, and frees payloads a portion at a time. GetObject moves an entry to the end of
 * the list and rebuilds it if needed. Clean walks from a cursor toward the end, clearing live
 * entries, so the oldest are freed first over successive calls.
 */
using System;
using System.Collections;

namespace melvania.lib.Gen {
    public interface ISelfCreator {
        bool IsAlive {get;}
        void Clear();
        object GetObject();
    }
    public class LRUList {
        public static LRUList Instance= new LRUList();
        private ArrayList m_objs = new ArrayList();
        private int m_num;
        private int m_cle; // the object index being cleaned next time
        public LRUList() {
        }
        public void PutObject(ISelfCreator sc) {
            m_objs.Add(sc);
            if(!sc.IsAlive)
                m_num++;
        }
        public void RemoveObject(ISelfCreator sc) {
            m_objs.Remove(sc);
            if(sc.IsAlive) {
                sc.Clear();
                m_num--;
            }
            // Removal shifts positions, so the cleaning cursor restarts at the front.
            m_cle = 0;
        }
        public object GetObject(ISelfCreator sc) {
            // An object not yet in the list gives -1 and is simply appended, so GetObject also
            // registers it.
            int idx = m_objs.IndexOf(sc);
            m_objs.Remove(sc);
            if(idx >= 0 && idx < m_cle)
                m_cle--; // entries after the removed one have shifted down by one
            m_objs.Add(sc);
            if(!sc.IsAlive) {
                m_num++;
            }
            return sc.GetObject();
        }
        public bool Clean() { // return true if still have objects to clean next time
            if(m_objs.Count == 0 || m_cle >= m_objs.Count)
                return false;
            // Each call clears about half of what remains, plus one. With 10 entries and the
            // cursor at 0, it clears 0..5, then 6..8, then 9, and returns false on the last call.
            int endIndex = m_cle +  (m_objs.Count-m_cle)/2 + 1; // don't clean the whole lot every time!
            for(int i=m_cle;i<endIndex;i++) {
                ISelfCreator sc = (ISelfCreator)(m_objs[i]);
                if(sc.IsAlive)
                    ((ISelfCreator)(m_objs[i])).Clear();
            }
            m_cle = endIndex;
            return m_cle < m_objs.Count;
        }
    }
    public class TSelfCreator : ISelfCreator {
        private norlania.lib.math.MemB m_mem;
        private int m_sz;
        public TSelfCreator(int sz) {
            m_mem = new norlania.lib.math.MemB(sz);
            m_sz = sz;
        }
        public virtual bool IsAlive {
            get { return m_mem != null; }
        }

        public virtual void Clear() {
            m_mem = null;
        }
        public virtual object GetObject() {
            if (IsAlive)
                return m_mem;
            // Rebuilds a buffer of the original size after Clear has dropped it.
            return m_mem = new norlania.lib.math.MemB(m_sz);
        }
    }
}
