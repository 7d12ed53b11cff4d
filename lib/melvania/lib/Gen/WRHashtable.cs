/*
 * Hashtable that holds its values through WeakReference, so stored objects can be
 * garbage-collected while their keys stay until a lookup or CleanUp removes them. Add and the
 * indexer setter wrap values; the getter, ContainsKey, Keys, Values and the enumerator unwrap them
 * and skip or drop entries whose target is gone. Each instance records itself by sid in a static
 * root table, which is weak-valued too, so CleanUpAll can reach every live table. The root is
 * built with a fixed sid while ms_theWRHT is still null, so it does not record itself.
 */
using System;


namespace melvania.lib.Gen
{


    /// <summary>
    /// A wrapper around Hashtable that uses WeakReference values.
    /// </summary>
    public class WRHashtable : System.Collections.Hashtable
    {
        private string m_sid;  // to help with debugging

        public static WRHashtable Root
        {
            get { return ms_theWRHT; }
        }

        public WRHashtable()
            : this(null)
        {
        }

        public WRHashtable(string sid)
        {
            if (sid == null || sid.Length == 0)
            {
                // The counter is advanced atomically, so tables built concurrently receive
                // distinct sids. A duplicate sid makes Root.Add throw.
                sid = "WRHT" + (System.Threading.Interlocked.Increment(ref ms_uid) - 1);
            }
            m_sid = sid;

            // Null only while the root table itself is being built.
            if (ms_theWRHT != null)
            {
                lock (ms_theWRHT.SyncRoot)
                {
                    // The lookup drops an entry whose table has been collected.
                    ms_theWRHT.GetItem(m_sid);
                    ms_theWRHT.Add(m_sid, this);
                }
            }
        }

        public override string ToString()
        {
            // For example "#<WRHashtable WRHT0>".
            return String.Format("#<{0} {1}>", GetType().Name, m_sid);
        }

        public string Sid
        {
            get { return m_sid; }
        }

        /// <summary>
        /// ms_theWRHT is a container for a WRHash that identifies every WRHash
        /// that is created.  The CleanUpAll static routine may/should be called
        /// to release memory cached in a WRHash.
        /// </summary>
        private static WRHashtable ms_theWRHT = new WRHashtable("theWRHT");
        private static int ms_uid = 0;

        /// <summary>
        /// First removes tables that have been collected from the root, then purges the dead
        /// entries of each table that is still alive.
        /// </summary>
        public static void CleanUpAll()
        {
            ms_theWRHT.CleanUp();
            foreach (System.Collections.DictionaryEntry de in ms_theWRHT)
            {
                WRHashtable ht = (WRHashtable)de.Value;
                ht.CleanUp();
            }
        }

        /// <summary>
        /// Count includes dead entries, so the early return applies only to a truly empty table.
        /// </summary>
        public void CleanUp()
        {
            if (Count == 0)
                return;

            System.Collections.ArrayList keys =
                new System.Collections.ArrayList(Count);
            // The base enumerator is used because the overridden one hides dead entries; keys are
            // gathered first because removing entries while enumerating a Hashtable would break
            // the enumeration.
            System.Collections.IDictionaryEnumerator i = base.GetEnumerator();
            while (i.MoveNext())
            {
                WeakReference wk = (WeakReference)i.Value;

                if (wk.Target == null)
                {
                    keys.Add(i.Key);
                }
            }

            foreach (object obj in keys)
            {
                Remove(obj);
            }

        }

        /// <summary>
        /// Setting null stores a WeakReference with no target, which then reads back as null and is
        /// removed by the next get.
        /// </summary>
        public override object this[object key]
        {
            get
            {
                return GetItem(key);
            }
            set
            {
                base[key] = new WeakReference(value);
            }
        }

        /// <summary>
        /// Returns null for a null key, a missing key or a collected target; in the last case the
        /// entry is also removed.
        /// </summary>
        public object GetItem(object key)
        {
            if (key == null)
            {
                return null;
            }



            // Hashtable's indexer returns null for a missing key, so no exception is raised here.
            WeakReference wk = (WeakReference) base[key];
			if (wk == null)
			{
				return null;
			}
			else if (wk.Target == null)
			{
				Remove(key);
				return null;
			}
			return wk.Target;
		}


        public override System.Collections.IDictionaryEnumerator GetEnumerator()
        {
            return new WRDictionaryEnumerator(base.GetEnumerator());
        }


        /// <summary>
        /// Hashtable.Add throws on a duplicate key even when the existing entry's target is dead,
        /// which is why the constructor looks up the sid before adding.
        /// </summary>
        public override void Add(object key, object val)
        {
            base.Add(key, new WeakReference(val));
        }


        /// <summary>
        /// False for a dead entry, and that lookup removes the entry.
        /// </summary>
        public override bool ContainsKey(object key)
        {
            return (GetItem(key) != null);
        }


        /// <summary>
        /// Linear search using Equals over a snapshot of the live values.
        /// </summary>
        public override bool ContainsValue(object val)
        {
            if (val == null)
            {
                return false;
            }

            foreach (object obj in Values)
            {
                if (obj.Equals(val))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// A snapshot taken at the time of the call; later collections do not change it.
        /// </summary>
        public override System.Collections.ICollection Keys
        {
            get
            {
                // build the collection from scratch and return a
                // collection of non-null values

                System.Collections.ArrayList keys = new System.Collections.ArrayList(base.Count);

                System.Collections.IDictionaryEnumerator i = base.GetEnumerator();
                while (i.MoveNext())
                {
                    WeakReference wk = (WeakReference)i.Value;
                    if (wk.Target != null)
                    {
                        keys.Add(i.Key);
                    }
                }

                return keys;
            }
        }


        /// <summary>
        /// The returned list holds strong references, so its targets stay alive while the list is
        /// kept.
        /// </summary>
        public override System.Collections.ICollection Values
        {
            get
            {
                // build the collection from scratch and return a
                // collection of non-null values

                System.Collections.ArrayList values = new System.Collections.ArrayList(base.Count);

                foreach (WeakReference wk in base.Values)
                {
                    if (wk.Target != null)
                    {
                        values.Add(wk.Target);
                    }
                }

                return values;
            }
        }


        /// <summary>
        /// Copies only the live values, not DictionaryEntry items as the base Hashtable does.
        /// </summary>
        public override void CopyTo(System.Array a, int i)
        {
            Values.CopyTo(a, i);
        }



        /// <summary>
        /// WRDictionaryEnumerator  Support routine for WRHashTable
        /// </summary>

        private class WRDictionaryEnumerator : System.Collections.IDictionaryEnumerator
        {

            private System.Collections.IDictionaryEnumerator m_en = null;

            public WRDictionaryEnumerator(System.Collections.IDictionaryEnumerator en)
            {
                m_en = en;
            }

            public virtual System.Collections.DictionaryEntry Entry
            {
                get
                {
                    return new System.Collections.DictionaryEntry(Key, Value);
                }
            }


            public virtual object Key
            {
                get
                {
                    return m_en.Key;
                }
            }


            /// <summary>
            /// Reads Target again, so an entry collected after MoveNext gives null here.
            /// </summary>
            public virtual object Value
            {
                get
                {
                    WeakReference wk = (WeakReference)m_en.Value;
                    return wk.Target;
                }
            }

            public virtual object Current
            {
                get
                {
                    return Entry;
                }
            }


            /// <summary>
            /// Skips entries whose target has already been collected, so only entries that were
            /// alive when checked are visited.
            /// </summary>
            public virtual bool MoveNext()
            {
                while (m_en.MoveNext())
                {
                    WeakReference wk = (WeakReference)m_en.Value;
                    if (wk.Target != null)
                        return true;
                }

                return false;
            }


            public virtual void Reset()
            {
                m_en.Reset();
            }

        }   // class WRDictionaryEnumerator
    }   // class WRHashtable

}   // namespace melvania.lib.Gen
