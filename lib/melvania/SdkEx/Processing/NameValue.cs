/*
 * Named parameter values of four types, plus fixed-size collections over each type. NameValue
 * holds a name and an untyped value, and each typed subclass casts that value on read, so a value
 * of another type stored through the base Set makes Value throw InvalidCastException. Each
 * collection copies an ArrayList of one parameter type into an array at construction and exposes
 * count, indexed access and enumeration over that array through ICollection.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace melvania.SdkEx.Processing
{
	public class NameValue
	{
		private string m_name;
		protected object m_val;

		/// <summary>
		/// Leaves name and value null; the typed subclasses always go through the two-argument
		/// constructor instead.
		/// </summary>
		public NameValue()
		{}

        public NameValue(string name,object val)
		{
			Set(name,val);
		}

		public void Set(string name,object val)
		{
		  m_name = name;
		  m_val  = val;
		}

		/// <summary>
		/// Hidden from property grids, so a grid shows only the subclass's typed Value.
		/// </summary>
		[Browsable(false)]
		public string Name{get{ return m_name; }}
	}

	public class BoolParam : NameValue
	{
		public BoolParam(string name, bool val) : base(name,val)
		{}

		/// <summary>
		/// Unboxes the stored object, so this throws if anything but a bool was stored through Set.
		/// </summary>
		public bool Value { get { return (bool)m_val; } set { m_val = value; } }
		
	}

	public class DoubleParam : NameValue
	{
		public DoubleParam(string name, double val) : base(name,val)
		{}

		public double Value { get { return (double)m_val; } set { m_val = value; } }
	}
	
		
	public class IntParam : NameValue
	{
		public IntParam(string name, int val) : base(name,val)
		{}

		public int Value { get { return (int)m_val; } set { m_val = value; } }
	}

	public class StringParam : NameValue
	{
		public StringParam(string name, string val) : base(name,val)
		{}

		/// <summary>
		/// A null string reads back as null here, whereas unboxing null in the value-type
		/// subclasses would throw.
		/// </summary>
		public string Value { get { return (string)m_val; } set { m_val = value; } }
	}

    /// <summary>
    /// ToArray throws InvalidCastException if any list element is not an IntParam, and later
    /// changes to the list do not reach this copy.
    /// </summary>
    public class IntParmCollection : ICollection
    {
        IntParam[] items;

        public IntParmCollection(ArrayList items)
        {
            this.items = (IntParam[])items.ToArray(typeof(IntParam));
        }

        #region Properties

        /// <summary>
        /// Fixed at construction, because the indexer only replaces elements and nothing adds or
        /// removes them.
        /// </summary>
        public int Count { get { return items.Length; } }

        /// <summary>
        /// Reports writable because the indexer can replace elements, although the size cannot
        /// change.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        public bool IsSynchronized { get { return false; } }

        /// <summary>
        /// A lock on SyncRoot locks this collection object; nothing in the class takes such a lock
        /// itself.
        /// </summary>
        public object SyncRoot { get { return this; } }

        public IntParam this[int index]
        {
            get { return items[index]; }
            set { items[index] = (IntParam)value; }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies in array order from index on; if the target runs out of room, SetValue throws
        /// partway, leaving earlier elements already written.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = GetEnumerator();

            while (enumerator.MoveNext())
                array.SetValue(enumerator.Current, index++);
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    } // IntParmCollection

    /// <summary>
    /// Same layout and behaviour as IntParmCollection, holding BoolParam items.
    /// </summary>
    public class BoolParmCollection : ICollection
    {
        BoolParam[] items;

        public BoolParmCollection(ArrayList items)
        {
            this.items = (BoolParam[])items.ToArray(typeof(BoolParam));
        }

        #region Properties

        public int Count { get { return items.Length; } }

        public bool IsReadOnly { get { return false; } }

        public bool IsSynchronized { get { return false; } }

        public object SyncRoot { get { return this; } }

        public BoolParam this[int index]
        {
            get { return items[index]; }
            set { items[index] = (BoolParam)value; }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = GetEnumerator();

            while (enumerator.MoveNext())
                array.SetValue(enumerator.Current, index++);
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    } // BoolParmCollection

    /// <summary>
    /// Same layout and behaviour as IntParmCollection, holding DoubleParam items.
    /// </summary>
    public class DoubleParmCollection : ICollection
    {
        DoubleParam[] items;

        public DoubleParmCollection(ArrayList items)
        {
            this.items = (DoubleParam[])items.ToArray(typeof(DoubleParam));
        }

        #region Properties

        public int Count { get { return items.Length; } }

        public bool IsReadOnly { get { return false; } }

        public bool IsSynchronized { get { return false; } }

        public object SyncRoot { get { return this; } }

        public DoubleParam this[int index]
        {
            get { return items[index]; }
            set { items[index] = (DoubleParam)value; }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = GetEnumerator();

            while (enumerator.MoveNext())
                array.SetValue(enumerator.Current, index++);
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    } // DoubleParmCollection

	/// <summary>
	/// Same layout and behaviour as IntParmCollection, holding StringParam items.
	/// </summary>
	public class StringParmCollection : ICollection
	{
        StringParam[] items;

		public StringParmCollection(ArrayList items)
		{
			this.items = (StringParam[])items.ToArray(typeof(StringParam));
		}

		#region Properties

		public int Count { get { return items.Length; } }

		public bool IsReadOnly { get{ return false; } }

		public bool IsSynchronized { get { return false; } }

		public object SyncRoot { get { return this; } }

        public StringParam this[int index]
		{
            get { return items[index];  }
            set { items[index] = (StringParam)value; }
		}

		#endregion

		#region ICollection Members

		public void CopyTo( Array array, int index )
		{
			IEnumerator enumerator = GetEnumerator();

			while( enumerator.MoveNext())
				array.SetValue( enumerator.Current, index++ );
		}

		#endregion

		#region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
		{
            return items.GetEnumerator();
		}

		#endregion
	} // StringParmColleciton
} // NameSpace
