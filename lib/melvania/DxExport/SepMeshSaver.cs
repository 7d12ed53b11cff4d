/*
 * Writes meshes and texture records to a binary file as tagged parts after an 8-int header. The
 * constructor writes the header with zero totals, each Add call appends one part and updates the
 * running totals, and Close seeks back to write the totals at byte 12. Without Close, the totals
 * stay zero.
 */
using System;
using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.DxExport
{
  public class SepMeshSaver
  {
    string FileName;

    private System.IO.BinaryWriter m_bw;
    private int NV,NF,NMesh,NText,NTextImg;

    public SepMeshSaver(string fn)
    {
      FileName=fn;
      m_bw=new System.IO.BinaryWriter(new System.IO.FileStream(fn,System.IO.FileMode.Create));

      int [] header=new int[8];
      header[0]=0x348534D;
      header[2]=20;
      for(int i=0;i<8;i++)
        m_bw.Write(header[i]);

      NV=NF=NMesh=NText=0;
      NTextImg=0;
    }

    /// <summary>
    /// The size field counts bytes for the id, tp, fn and the nH words. Texture ids start at 1, and
    /// NTextImg tracks the highest fn plus one.
    /// </summary>
    public int AddTexturePart(int tp, int fn, int [] H, int nH)
    {
      NText++;
      m_bw.Write(1); // type=1
      m_bw.Write((3+nH)*4);
      m_bw.Write(NText);
      m_bw.Write(tp);
      m_bw.Write(fn);
      for(int i=0;i<nH;i++)
        m_bw.Write(H[i]);
      NTextImg=Math.Max(NTextImg,fn+1);
      return NText;
    }

    public void AddMeshPart(int nv, MemFPT V, int nf, norlania.lib.math.geom.MemIF F, int TP, int nn, norlania.lib.math.MemI Norm)
    {
      // Size in words of everything after type and size: 6 words, then 3 per vertex and face, then
      // 2 per nn. For example, 4 vertices, 2 faces and nn 2 give 28 words, or 112 bytes.
      int sz=6 + 3*(nv + nf) + 2*nn;

      int [] mh=new int[8];
      mh[0]=2;	// type=2
      mh[1]=sz*4;
      mh[2]=NMesh;
      mh[3]=4;	// dim
      mh[4]=nv;
      mh[5]=nf;
      mh[6]=TP;	// mesh type
      mh[7]=nn;
      for(int i=0;i<8;i++)
        m_bw.Write(mh[i]);
      for(int i=0;i<nv;i++)
      {
        // Coordinates are truncated to ints.
        m_bw.Write((int)(V[i].X)); m_bw.Write((int)(V[i].Y)); m_bw.Write((int)(V[i].Z));
      }
      for(int i=0;i<nf;i++)
      {
        m_bw.Write(F[i].v1);
        m_bw.Write(F[i].v2);
        m_bw.Write(F[i].v3);
      }
      for(int i=0;i<2*nn;i++)
        m_bw.Write(Norm[i]);

      NMesh++;
      NV+=nv;
      NF+=nf;
    }

    public void Close()
    {
      m_bw.BaseStream.Seek(12, System.IO.SeekOrigin.Begin);
      m_bw.Write(NV); m_bw.Write(NF); m_bw.Write(NMesh);
      m_bw.Write(NTextImg);
      m_bw.Write(NText);
      
      m_bw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
      m_bw.Close();
      
    }

  }
}
