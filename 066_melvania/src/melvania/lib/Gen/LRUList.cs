using System;
using System.Collections;

namespace melvania.lib.Gen
{
    /// <summary>
    /// Cache of self-recreating objects ordered from least to most recently used, with index 0 the
    /// oldest. num counts created objects, and cle marks how far Clean has already freed.
    /// </summary>
    public class LRUList
    {
        int num;    //the number of objects physically created
        int cle;    //the former cleanup position

        public LRUList()
        {
        }

        private ArrayList m_objs = new ArrayList();

        /// <summary>
        /// Appends as most recently used. num grows only when the object is not yet alive.
        /// </summary>
        public void PutObject(ISelfCreator sc)
        {
            m_objs.Add(sc);
            if (!sc.IsAlive)
                num++;
        }

        public void RemoveObject(ISelfCreator sc)
        {
            m_objs.Remove(sc);
            if (sc.IsAlive)
            {
                sc.Clear();
                num--;
            }
            // Resetting cle makes the next Clean start again from the oldest entry.
            cle = 0;    //to remove a particular image cleanup would go from the cleanPostion
        }

        /// <summary>
        /// Moves sc to the most recent end and recreates its object if it was cleared.
        /// </summary>
        public object GetObject(ISelfCreator sc)
        {
            int idx = m_objs.IndexOf(sc);
            m_objs.Remove(sc);
            if (idx >= 0 && idx < cle)
                cle--;  //entries after the removed one have shifted down by one
            m_objs.Add(sc);
            if (!sc.IsAlive)
            {
                num++;
            }
            return sc.GetObject();
        }

        //call clean when you think there is too much memory used.
        //If cleanup does not free enough memory (because memory available has been decreased
        // by an external agent), it should be called again, and other objects in the cache
        // will be freed.
        public bool Clean()
        {
            if (m_objs.Count == 0 || cle >= m_objs.Count)
                return false;
            // Each call frees about half of what remains past cle, plus one. With 10 entries and
            // cle = 0, items 0..5 are cleared and cle becomes 6. The next calls clear 6..8, then
            // 9, and the last call returns false.
            int i = cle + (m_objs.Count - cle) / 2 + 1;
            for (int j = cle; j < i; j++)
            {
                ISelfCreator sc = (ISelfCreator)m_objs[j];
                if (sc.IsAlive)
                    ((ISelfCreator)m_objs[j]).Clear();
            }
            cle = i;
            return cle < m_objs.Count;
        }

        public static LRUList Instance = new LRUList();
    }

}
