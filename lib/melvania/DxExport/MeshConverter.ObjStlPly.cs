using System;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.DxExport
{
  /// <summary>
  /// The OBJ, binary STL and binary PLY writers of MeshConverter. Faces are held clockwise (see
  /// SaveBinaryIV), so like SaveDXF these write each triangle as v2, v1, v3.
  /// </summary>
  public partial class MeshConverter
  {
    #region OBJ format
    /// <summary>
    /// "v x y z" per vertex, followed by its colour as r g b in 0..1 when VC is given, then "f"
    /// per triangle with 1-based indices.
    /// </summary>
    public static void SaveOBJ(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC)
    {
      StreamWriter sw = new StreamWriter(fn, false);
      for (int i = 0; i < NV; i++)
      {
        sw.Write("v ");
        SaveNumber(sw, X[i].X, " ");
        SaveNumber(sw, X[i].Y, " ");
        if (VC == null)
        {
          SaveNumber(sw, X[i].Z, "\n");
          continue;
        }
        SaveNumber(sw, X[i].Z, " ");
        SaveNumber(sw, ((VC[i] >> 16) & 0xFF) / 255.0f, " ");
        SaveNumber(sw, ((VC[i] >> 8) & 0xFF) / 255.0f, " ");
        SaveNumber(sw, (VC[i] & 0xFF) / 255.0f, "\n");
      }
      for (int i = 0; i < LFC; i++)
        sw.Write("f {0} {1} {2}\n", FC[i].v2 + 1, FC[i].v1 + 1, FC[i].v3 + 1);
      sw.Close();
    }
    #endregion OBJ format

    #region Bin STL
    /// <summary>
    /// 50-byte records: the face normal, the three corners, then the grey of WriteBinSTLColor.
    /// </summary>
    public unsafe static void SaveBinSTL(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC)
    {
      BinaryWriter bw = new BinaryWriter(File.Open(fn, FileMode.Create));
      WriteSTLHeader(bw, LFC, fn);
      byte[] U = new byte[50];
      float[] fb = new float[3];
      fixed (float* pf = fb)
      {
        byte* pb = (byte*)pf;
        for (int i = 0; i < LFC; i++)
        {
          int p1 = FC[i].v2, p2 = FC[i].v1, p3 = FC[i].v3;
          ComputeNorm(pf, ref X, p1, p2, p3);
          for (int k = 0; k < 12; k++) U[k] = pb[k];
          WriteBinSTLPoint(U, pf, pb, p1, 12, ref X);
          WriteBinSTLPoint(U, pf, pb, p2, 24, ref X);
          WriteBinSTLPoint(U, pf, pb, p3, 36, ref X);
          WriteBinSTLColor(U, p1, p2, p3, ref VC);
          bw.Write(U);
        }
      }
      bw.Close();
    }
    #endregion Bin STL

    #region Bin PLY
    /// <summary>
    /// Vertices carry the mean normal of their faces and their colour (the grey 0xc0c0c0 of
    /// SaveBinaryIV when VC is not given); faces are lists of three indices.
    /// </summary>
    public unsafe static void SaveBinPLY(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC)
    {
      if (VC == null)
      {
        VC = new MemI(NV);
        for (int i = 0; i < NV; i++) VC[i] = 0xc0c0c0;
      }
      float[] norms = new float[3 * NV];
      float[] fn3 = new float[3];
      fixed (float* pn = fn3)
      {
        for (int i = 0; i < LFC; i++)
        {
          ComputeNorm(pn, ref X, FC[i].v2, FC[i].v1, FC[i].v3);
          foreach (int v in new int[] { FC[i].v1, FC[i].v2, FC[i].v3 })
            for (int k = 0; k < 3; k++) norms[3 * v + k] += pn[k];
        }
      }
      BinaryWriter bw = new BinaryWriter(File.Open(fn, FileMode.Create));
      WritePLYHeader(bw, LFC, NV);
      byte[] u = new byte[27];
      float[] xyz = new float[3];
      fixed (float* pxyz = xyz)
      fixed (float* pnorm = norms)
      {
        for (int i = 0; i < NV; i++)
        {
          float* nv = pnorm + 3 * i;
          float len = (float)Math.Sqrt(nv[0] * nv[0] + nv[1] * nv[1] + nv[2] * nv[2]);
          if (len != 0)
            for (int k = 0; k < 3; k++) nv[k] /= len;
          WriteBinPLYPoint(u, pxyz, nv, i, ref X, ref VC);
          bw.Write(u);
        }
      }
      for (int i = 0; i < LFC; i++)
      {
        bw.Write((byte)3);
        bw.Write(FC[i].v2);
        bw.Write(FC[i].v1);
        bw.Write(FC[i].v3);
      }
      bw.Close();
    }
    #endregion Bin PLY
  }
}
