/*
 * Wraps another vertex enumerator and hides vertices that fail a bounding-box test, keeping one
 * visibility bit per vertex in blocks of at most LIMIT_SZ bits. Init sizes the blocks from Count
 * with every bit set, RefreshVisibility walks the inner enumerator once to rewrite the bits, and
 * MoveNext skips vertices whose bit is clear. RefreshVisibility moves the inner enumerator without
 * resetting m_ord, so Reset is needed before enumerating again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.DirectX;
using melvania.DxExport;

using melvania.dx.DxMeshProvider;


namespace melvania.rs.DxMesh
{
  public class Ver3AEnumBBoxFiltered : IVertexEnumerator, IEnumerator
  {
    const int LIMIT_SZ = 64000;

    IVertexEnumerator m_ienum;
    public IVertexEnumerator Iterator { get { return m_ienum; } }
    private BitArray[] m_Visible;
    private int[]      m_VisibleCnt;


    public void Init()
    {
      m_ord = -1;

      int n = Count;
      // Ceiling division: for example, 130000 vertices give 3 blocks of 64000, 64000 and 2000
      // bits.
      int q = (n+LIMIT_SZ-1)/LIMIT_SZ;
      m_Visible   = new BitArray[q];
      m_VisibleCnt = new int[q];
      q = 0;
      while(n>0)
      {
        if(n>LIMIT_SZ)
        {
          m_VisibleCnt[q] = LIMIT_SZ;
          m_Visible  [q] = new BitArray(LIMIT_SZ, true);
          n-=LIMIT_SZ;
          q++;
        }
        else
        {
          m_VisibleCnt[q] = n;
          m_Visible  [q] = new BitArray(n, true);
          n = 0;
        }
      }
    }

    public void RefreshVisibility(melvania.dx.DxMeshProvider.MeshBndBox bbox, Matrix wm, EBBoxSelectionMode mode)
    {
      if(bbox==null) return;
      int i = 0, n = m_VisibleCnt.Length;
      for(;i<n;i++)
      {          
        // None mode makes every vertex visible again, with each block's count equal to its size.
        if(mode==EBBoxSelectionMode.None) 
        {
          m_VisibleCnt[i] = m_Visible[i].Count;
          m_Visible[i].SetAll(true);          
        }
        else
        {
          m_VisibleCnt[i] = 0;
        }
      }
      if(mode==EBBoxSelectionMode.None) return;

      int q;
      // Width is compared against X, depth against Y and height against Z in the test below.
      double w = bbox.GetWidth(), h = bbox.GetDepth(), d = bbox.GetHeight();
      Vector3 xyz = new Vector3();

      bool isA = m_ienum.HasA;
      Vector3 mp = new Vector3((float)bbox.MinPoint.X, (float)bbox.MinPoint.Y, (float)bbox.MinPoint.Z);
      (m_ienum as IEnumerator).Reset();  i = -1;
      while((m_ienum as IEnumerator).MoveNext())
      {
        i++;
        FPoint pnt = (isA ? ((melvania.DxExport.FPointA)((IEnumerator)m_ienum).Current).Point : 
          ((melvania.DxExport.FPoint)((IEnumerator)m_ienum).Current));
        // Subtracting the min corner lets the test run from 0 to the box size on each axis.
        xyz = Vector3.TransformCoordinate(new Vector3(pnt.X, pnt.Y, pnt.Z), wm) - mp;
        bool inbox = xyz.X>=0 && xyz.X<=w && 
                     xyz.Y>=0 && xyz.Y<=h &&
                     xyz.Z>=0 && xyz.Z<=d;                   
        // For example, vertex 70000 maps to block 1, bit 6000.
        n = Math.DivRem(i, LIMIT_SZ, out q);
        // Addition mode inverts the test, keeping vertices outside the box.
        if(mode==EBBoxSelectionMode.Addition) inbox=!inbox;
        m_Visible[n][q] = inbox;
        if(inbox) m_VisibleCnt[n]++;        
      }
    }
    public int Count { get { return m_ienum.Count; } }
    public int Segments { get { return m_ienum.Segments; } }
    public bool IsFirst { get { return m_ord == 0; } }
    public bool HasA { get { return m_ienum.HasA; } }
    public bool HasRGB { get { return m_ienum.HasRGB; } }
    public int GetCount(int s) { return m_VisibleCnt[s]; }


    private int m_ord = -1;


    public Ver3AEnumBBoxFiltered(IVertexEnumerator intern)
    {
      m_ienum = intern;
      Init();
    }

    public void Free() 
    {
      m_ienum.Free(); 
    }
    public void Reset()
    {
      m_ord = -1;
      (m_ienum as IEnumerator).Reset();
    }

    public object Current { get { return (m_ienum as IEnumerator).Current; } }

    /// <summary>
    /// Advances the inner enumerator and m_ord together until a visible bit is found, and returns
    /// false once the inner enumerator is exhausted.
    /// </summary>
    public bool MoveNext()
    {
      int n, q;
      do
      { 
        m_ord++;
        if(!(m_ienum as IEnumerator).MoveNext()) return false;
        n = Math.DivRem(m_ord, LIMIT_SZ, out q);
      } while(!m_Visible[n][q]);
      return true;
    }
  }
}
