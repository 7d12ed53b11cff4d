/*
 * Keeps values through weak references, so a value can be garbage-collected while its key stays,
 * and treats collected entries as absent. Every instance registers itself under its sid in a
 * static root table of the same type, so CleanUpAll can walk the root's live tables and purge
 * collected entries from each. Writes wrap values in WeakReference, and reads, ContainsKey, Keys,
 * Values and enumeration unwrap them and skip or drop entries whose targets are gone. The
 * inherited Count still includes collected entries until CleanUp or a lookup removes them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System;

namespace melvania.lib.Gen {
    public class WRHashtable : Hashtable {
        private string m_sid;
        /// <summary>
        /// This is built while the field itself is still null, so the root skips the registration
        /// block and never contains itself.
        /// </summary>
        private static WRHashtable ms_theWRHT = new WRHashtable("theWRHT");
        private static int ms_uid = 0;
        public static WRHashtable Root {get {return ms_theWRHT;}}
        // Delegate namespace uncleanUp (cleanUp) to the topmost namespace object (root) 
        // when create an object, register it to the topmost namespace if that's not the case

        public WRHashtable() : this(null) {
        }

        public WRHashtable(string sid) {
            // Automatic names count up from zero across all instances, for example WRHT0, then
            // WRHT1.
            if (sid == null || sid.Length == 0)
                sid = "WRHT" + ms_uid++;
            m_sid = sid;

            if (ms_theWRHT != null) {
                ms_theWRHT.ContainsKey(m_sid); // drops a collected entry registered under the same name
                // If a live table is already registered under the same sid, Hashtable.Add throws,
                // so named tables need distinct names.
                ms_theWRHT.Add(m_sid, this); // don't use indexer
            }
        }

        public override string ToString() {
            // For example, the root prints as #<WRHashtable theWRHT>.
            return string.Format("#<{0} {1}>", this.GetType().Name, m_sid);
        }

        public string Sid {
            get {return m_sid;}
        }
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]	// CleanUpAll should not be called from within constructors of derived classes
        public static void CleanUpAll() {
            // Purging the root first drops registrations of tables that were already collected, so
            // the loop below, whose enumerator yields unwrapped targets, reaches only live tables.
            ms_theWRHT.CleanUp();
            foreach (DictionaryEntry entry in ms_theWRHT) {
                WRHashtable ht = (WRHashtable)(entry.Value);
                ht.CleanUp();
            }
        }

        /// <summary>
        /// clean up zombies
        /// </summary>
        public void CleanUp()
        {
            if (Count == 0)
                return;
            // Keys are gathered first and removed afterwards, because removing from a Hashtable
            // while enumerating it invalidates the enumerator. base.GetEnumerator exposes the raw
            // WeakReference values rather than the unwrapped ones.
            ArrayList deadKeys = new ArrayList(Count);
            IDictionaryEnumerator e = base.GetEnumerator();
            while (e.MoveNext()) {
                if (((WeakReference)e.Value).Target == null)
                    deadKeys.Add(e.Key);
            }
            foreach (object deadKey in deadKeys)
                Remove(deadKey);
        }

        public override object this[object key] {
            get { return GetItem(key); }
            // Every stored value is a WeakReference; a null value gives a reference with no
            // target, which reads treat as missing.
            set { base[key] = new WeakReference(value); }
        }

        public object GetItem(object key) {
            if (key == null)
                return null;
            // The base indexer returns null for a missing key; a dead entry is removed on the
            // spot, so lookups also purge.
            WeakReference w = (WeakReference)(base[key]);
            if (w == null)
                return null;
            if (w.Target == null) {
                Remove(key);
                return null;
            }
            return w.Target;
        }

        public override IDictionaryEnumerator GetEnumerator() {
            // Wrapping the base enumerator makes foreach skip collected entries and yield the
            // targets rather than the WeakReference objects.
            return new WRDictionaryEnumerator(base.GetEnumerator());
        }

        public override void Add(object key, object val) {
            base.Add(key, new WeakReference(val));
        }

        public override bool ContainsKey(object key) {
            // This goes through GetItem, so a key whose value was collected reports false and is
            // removed as a side effect.
            return GetItem(key) != null;
        }

        public override bool ContainsValue(object val) {
            if (val == null)
                return false;
            // Values holds only live targets, so the comparison uses each target's own Equals.
            foreach (object x in Values)
                if (x.Equals(val))
                    return true;
            return false;
        }

        public override ICollection Keys {
            get {
                // Returns a snapshot list of the keys whose targets are alive at the time of the
                // call; later collections do not change it.
                ArrayList keys = new ArrayList(Count);
                IDictionaryEnumerator e = base.GetEnumerator();
                while (e.MoveNext()) {
                    WeakReference w = (WeakReference)(e.Value);
                    if(w.Target != null)
                        keys.Add(e.Key);
                }
                return keys;
            }
        }

        public override ICollection Values {
            get {
                ArrayList vals = new ArrayList(Count);
                foreach (WeakReference w in base.Values) {
                    if(w.Target != null)
                        vals.Add(w.Target);
                }
                return vals;
            }
        }

        public override void CopyTo(Array a, int i) {
            // Copies only the live values, not DictionaryEntry pairs as Hashtable.CopyTo would.
            Values.CopyTo(a, i);
        }

        class WRDictionaryEnumerator : IDictionaryEnumerator {
            private IDictionaryEnumerator m_en;

            public WRDictionaryEnumerator(IDictionaryEnumerator en) {
                m_en = en;
            }
            public virtual DictionaryEntry Entry {
                get { return new DictionaryEntry(Key, Value); }
            }
            public virtual object Key {
                get { return m_en.Key; }
            }
            public virtual object Value {
                get { 
                    WeakReference w = (WeakReference)(m_en.Value);
                    return w.Target;
                }
            }
            public virtual object Current {
                get { return Entry; }
            }
            public virtual bool MoveNext() // check if weakref object alive
            {
                // Advances past entries whose targets are already collected, so Key and Value
                // refer to an entry that was alive when it was reached.
                while (m_en.MoveNext()) {
                    if (((WeakReference)(m_en.Value)).Target != null)
                        return true;
                }
                return false;
            }
	
            public virtual void Reset() {
                m_en.Reset();
            }
        }
    }
}
