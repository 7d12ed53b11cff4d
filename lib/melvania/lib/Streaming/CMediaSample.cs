/*
 * Carries named values in a hashtable and stays linked to the allocator that produced it. Dispose
 * hands the sample back to that allocator for reuse, and Clone draws a fresh sample from the same
 * allocator and copies the values over.
 */
using System;
using System.Collections;

namespace melvania.lib.Streaming
{
    public class CMediaSample : ICloneable
    {
        protected Hashtable m_Members = new Hashtable();
        public bool IsInUse;

        protected IMemoryAllocator m_Owner;

        /// <summary>
        /// Both checks read the DeclareSampleMember attributes on the runtime type; the type check
        /// needs an exact type match and accepts null.
        /// </summary>
        private bool CheckParamName(string name)
        {
            Type thistype = GetType();
            foreach (Attribute attr in thistype.GetCustomAttributes(true))
            {
                DeclareSampleMember member = attr as DeclareSampleMember;
                if ((member != null) && (member.Name == name))
                    return true;
            }
                       
            return false;
        }

        private bool CheckParamType(object obj)
        {
            if (obj == null)
                return true;
            Type thistype = GetType();
            foreach (Attribute attr in thistype.GetCustomAttributes(true))
            {
                DeclareSampleMember member = attr as DeclareSampleMember;
                if ((member != null) && (member.Type == obj.GetType()))
                    return true;
            }

            return false;
        }

        public IMemoryAllocator Owner
        {
            set { m_Owner = value; }
        }

        protected object this[string name]
        {
            get { return m_Members[name]; }
            set { m_Members[name] = value; }
        }

        public virtual void Dispose()
        {
            // An owned sample goes back through NotifyFree, which may return it to the pool or
            // drop it; an unowned one is only marked free.
            if (m_Owner != null)
                m_Owner.NotifyFree(this);
            else
            {
                m_Owner = null;
                IsInUse = false;
            }
        }

        public virtual void Destroy()
        {
            m_Owner = null;
        }

        #region ICloneable Members

        public object Clone()
        {
            // Requires an owner. Entries are copied as references, so both samples share any
            // reference-type values.
            CMediaSample smp = m_Owner.GetBuffer();
            foreach (DictionaryEntry de in m_Members)
            {
                smp[(string)de.Key] = de.Value;
            }
            return smp;
        }

        #endregion
        
    }
}
