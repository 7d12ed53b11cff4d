/*
 * An int view over a Mem block, four bytes per element, used either as a flat array of sz values
 * or as an x-by-y matrix. The matrix constructor also allocates a table of x row pointers. The
 * two-index indexer and _GetMBuf rely on that table, and the finalizer frees it. The one-index
 * indexer addresses elements directly in either form.
 */
using System;

namespace melvania.lib.Streaming {
public class MemI : Mem {
    unsafe private int* m_imem;
    unsafe private int** m_pmem;

    override protected bool CanBeSplited() {
        return true;
    }
    override protected int GetElementSize() {
        return 4;
    }
    override protected void Set(object ob, int idx) {
        this[idx] = (int)ob;
    }
    override public object GetValue(int i, int j) {
        return this[i, j];
    }
    override public double GetDouble(int i, int j) {
        return (double)this[i, j];
    }
    override public void SetValue(object ob, int i, int j) {
        this[i, j] = (int)ob;
    }
    override public Type Tp {
        get {return typeof(int);}
    }

    override public int Length { get {return m_sz/4;} }

    unsafe public MemI(int sz) : base(sz*4) {
        m_imem = (int*)m_mem;
        m_pmem = null;
        m_nx = sz;
        m_ny = 0;
    }
    /// <summary>
    /// Row i begins at element i*y, so with x=3 and y=4 row 2 starts at element 8.
    /// </summary>
    unsafe public MemI(int x, int y) : base(x*y*4, false, y*4) {
        m_nx = x;
        m_ny = y;

        m_imem = (int*)m_mem;
        m_pmem = (int**)Alloc(sizeof(IntPtr)*x);
        for ( int i=0; i<x; i++ )
            m_pmem[i] = (int*)_GetPtr(i*m_ny);
    }
    unsafe ~MemI() {
        if ( m_pmem != null ) {
            Mem.Free(m_pmem);
        }
    }

    unsafe public int** _GetMBuf() {
        return m_pmem;
    }
    /// <summary>
    /// Requires the matrix constructor; the flat constructor leaves the row table null.
    /// </summary>
    unsafe public int this[int i, int j] {
        get {return ((int*)m_pmem[i])[j];}
        set {((int*)m_pmem[i])[j] = value;}
    }
    unsafe public int this[int i] {
        get {
            return *(int*)_GetPtr(i);
        }
        set {
            *(int*)_GetPtr(i) = value;
        }
    }
}}
