/*
 * Converts a mesh read by ReadMeshFile.ReadMesh into one of several export formats. Save takes the
 * first mesh part, optionally transforms its vertices, divides them by the scale and then calls
 * the writer chosen by MeshType. ExportMeshFromFile picks that type from the target file's
 * extension. Colours travel as ints packed 0xRRGGBB, one per vertex, and the binary writers share
 * helpers that turn strings, ints and floats into bytes. IntFaceComparer sorts faces by their
 * first vertex index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using Geom = norlania.lib.math.geom;
using pts2pld;
using melvania.lib.Interfaces;

namespace melvania.DxExport
{
  /// <summary>
  /// Orders faces by v1 alone; faces with equal v1 compare as equal whatever their other indices.
  /// </summary>
  public class IntFaceComparer : IComparer
  {
    int IComparer.Compare(object o1, object o2)
    {
      IntFace a = (IntFace)o1;
      IntFace b = (IntFace)o2;
      if (a.v1 < b.v1) return (-1);
      if (a.v1 > b.v1) return (1);
      return (0);
    }
  }

  public partial class MeshConverter
  {

    #region Export

    /// <summary>
    /// Plain mesh output keeps units (factor 1); all other types use 1000.
    /// </summary>
    public static float GetScale(MeshType mt)
    {
      return (mt == MeshType.PLAIN ? 1.0f : 1000.0f);
    }

    /// <summary>
    /// Only the first mesh part is exported. With a transform, each vertex is transformed in double
    /// precision and then divided by scale; without one it is only divided, e.g. scale 1000 turns
    /// 2500 into 2.5. Vertices are overwritten in place in the part's arrays before the writer for
    /// mt is chosen; any type not listed goes to the binary Inventor writer with material colour
    /// 0xc0c0c0.
    /// </summary>
    public static bool Save(string fnIn, string fnOut, MeshType mt, double scale, bool usecolor, Matr trans = null)
    {
      float fscale = (float)scale;
      int NV = 0;
      int LFC = 0;
      MemFPT V = null;
      MemIF FC = null;
      MemI VC = null;
      int version;
      bool ok = false;
      FileStream fs = File.OpenRead(fnIn);
      BinaryReader br = new BinaryReader(fs);
      MeshPart[] parts;
      ok = ReadMeshFile.ReadMesh(br, out parts, out version);
      br.Close();
      fs.Close();

      NV = parts[0].NV;
      V = parts[0].V;
      VC = parts[0].VC;
      LFC = parts[0].NF;
      FC = parts[0].F;

      if (!ok) return (ok);
      if (trans != null)
      // transform
      {
        for (int i = 0; i < NV; i++)
        {
          VD3 v = new VD3(V[i].X, V[i].Y, V[i].Z);
          v = trans.Apply(ref v);
          V[i] = new FPoint(v.X / fscale, v.Y / fscale, v.Z / fscale);
        }
      }
      else
      // no trans
      {
        for (int i = 0; i < NV; i++)
        {
          V[i] = new FPoint(V[i].X / fscale, V[i].Y / fscale, V[i].Z / fscale);
        }
      }


      switch (mt)
      {
        case MeshType.PLAIN:
          SaveMesh(fnOut, NV, V, LFC, FC);
          break;
        case MeshType.XYZ:
          SaveXYZ(fnOut, NV, V, LFC, FC);
          break;
        case MeshType.XYZA:
          SaveXYZA(fnOut, NV, V, LFC, FC, VC);
          break;
        case MeshType.OBJ:
          SaveOBJ(fnOut, NV, V, LFC, FC, VC);
          break;
        case MeshType.DXF:
          SaveDXF(fnOut, NV, V, LFC, FC);
          break;
        case MeshType.STL:
          SaveBinSTL(fnOut, NV, V, LFC, FC, VC);
          break;
        case MeshType.PLY:
          SaveBinPLY(fnOut, NV, V, LFC, FC, VC);
          break;
        default:
          SaveBinaryIV(fnOut, NV, V, LFC, FC, 0xc0c0c0, VC);
          break;
      }

      return (true);
    }

    /// <summary>
    /// Builds vertex colours from a callback. Each point is transformed first, and its colour is
    /// looked up on the transformed but unscaled point; only then is it divided by scale, and a
    /// miss gives grey 128,128,128. When GetColor is null the loop is skipped, so vertices are
    /// written as read and VC stays null. Only OBJ, STL and PLY are handled; other types return
    /// false after the input has been read.
    /// </summary>
    public static bool Save(string fnIn, string fnOut, MeshType mt, double scale, FGetColor GetColor, Matr trans = null)
    {
      float fscale = (float)scale;
      int NV = 0;
      int LFC = 0;
      MemFPT V = null;
      MemIF FC = null;
      MemI VC = null;
      int version;
      bool ok = false;
      FileStream fs = File.OpenRead(fnIn);
      BinaryReader br = new BinaryReader(fs);
      MeshPart[] parts;
      ok = ReadMeshFile.ReadMesh(br, out parts, out version);
      br.Close();
      fs.Close();

      NV = parts[0].NV;
      V = parts[0].V;
      LFC = parts[0].NF;
      FC = parts[0].F;

      if (!ok) return (ok);

      if (GetColor != null)
      // add color 
      {
        VC = new MemI(NV);
        for (int i = 0; i < NV; i++)
        {
          VD3 v = new VD3( V[i].X, V[i].Y, V[i].Z);
          if (trans != null)
            v = trans.Apply(ref v);
          V[i] = new FPoint(v.X / fscale, v.Y / fscale, v.Z / fscale);
          Color col = GetColor(v, out bool flagFound);
          // Packs the colour as 0xRRGGBB, e.g. R=255, G=128, B=0 gives 0xFF8000, the layout that
          // SaveRGB, WriteBinPLYPoint and WriteBinSTLColor unpack.
          if (flagFound)
            VC[i] = (col.R << 16) + (col.G << 8) + col.B;
          else
          { int gray = 128; VC[i] = (gray << 16) + (gray << 8) + gray; }
        }
      }

      switch (mt)
      {
        case MeshType.OBJ:
          SaveOBJ(fnOut, NV, V, LFC, FC, VC);
          break;
        case MeshType.STL:
          SaveBinSTL(fnOut, NV, V, LFC, FC, VC);
          break;
        case MeshType.PLY:
          SaveBinPLY(fnOut, NV, V, LFC, FC, VC);
          break;
        default:
          return (false);
      }

      return (true);
    }

    #endregion Export

    #region IV format

    /// <summary>
    /// Writes a binary Inventor file: a header line, then a separator holding shape hints, one
    /// diffuse material from rgb and an inner separator with one IndexedFaceSet. After the header
    /// line, every string is length-prefixed and padded, and every int and float is written
    /// byte-reversed.
    /// </summary>
    public static void SaveBinaryIV(
      string name, int NV, MemFPT X, int LFC, MemIF FC, int rgb, MemI VC)
    {
      FileStream f = File.Open(name, FileMode.Create);
      BinaryWriter bw = new BinaryWriter(f);

      WriteString(bw, "#Inventor V2.1 binary" + " " + " \n");
      IVBinPrintString(bw, "Separator");
      IVBinPrintInt(bw, 2);
      IVBinPrintInt(bw, 0);

      IVBinPrintInt(bw, 3);
      IVBinPrintString(bw, "ShapeHints");
      IVBinPrintInt(bw, 0);

      IVBinPrintInt(bw, 3);
      IVBinPrintString(bw, "vertexOrdering");
      IVBinPrintString(bw, "CLOCKWISE");
      IVBinPrintInt(bw, 0);
      IVBinPrintString(bw, "shapeType");
      IVBinPrintString(bw, "SOLID");
      IVBinPrintInt(bw, 0);
      IVBinPrintString(bw, "faceType");
      IVBinPrintString(bw, "CONVEX");
      IVBinPrintInt(bw, 0);

      IVBinPrintString(bw, "Material");
      IVBinPrintInt(bw, 0);

      IVBinPrintInt(bw, 1);
      IVBinPrintString(bw, "diffuseColor");
      IVBinPrintInt(bw, 1);
      IVBinPrintRGB(bw, rgb);
      IVBinPrintInt(bw, 0);

      // triangulation section

      IVBinPrintString(bw, "Separator");
      IVBinPrintInt(bw, 2);
      IVBinPrintInt(bw, 0);

      IVBinPrintInt(bw, 1);
      IVBinPrintString(bw, "IndexedFaceSet");
      IVBinPrintInt(bw, 0);
      IVBinPrintInt(bw, 2);

      IVBinPrintString(bw, "vertexProperty");
      IVBinPrintString(bw, "VertexProperty");
      IVBinPrintInt(bw, 0);
      // Field count for VertexProperty: vertex always, plus orderedRGBA and materialBinding when
      // VC is given, so 1 or 3.
      IVBinPrintInt(bw, 1 + (VC == null ? 0 : 2));
      IVBinPrintString(bw, "vertex");
      IVBinPrintInt(bw, NV);
      // 3 * NV floats: the x, y and z of each vertex in turn.
      IVBinPrintFloatArray(bw, X, 3 * NV);
      IVBinPrintInt(bw, 0);
      if (VC != null)
      {
        IVBinPrintString(bw, "orderedRGBA");
        IVBinPrintInt(bw, NV);
        for (int i = 0; i < NV; i++)
        {
          // Shifts 0xRRGGBB up one byte and sets alpha to 255, e.g. 0x102030 becomes 0x102030FF.
          IVBinPrintInt(bw, (VC[i] << 8) | 255);
        }
        IVBinPrintInt(bw, 0);
        IVBinPrintString(bw, "materialBinding");
        IVBinPrintString(bw, "PER_VERTEX_INDEXED");
        IVBinPrintInt(bw, 0);
      }
      IVBinPrintInt(bw, 0);

      IVBinPrintString(bw, "coordIndex");
      // Each triangle takes four entries, its three indices and a -1 terminator, hence LFC * 4.
      IVBinPrintInt(bw, LFC * 4);
      for (int i = 0; i < LFC; i++)
      {
        IVBinPrintInt(bw, FC[i].v1);
        IVBinPrintInt(bw, FC[i].v2);
        IVBinPrintInt(bw, FC[i].v3);
        IVBinPrintInt(bw, -1);
      }
      IVBinPrintInt(bw, 0);

      bw.Close();
      f.Close();
    }

    /// <summary>
    /// Red comes from the low byte, green from bits 8–15 and blue from bits 16–23 of rgb.
    /// </summary>
    private static byte GetRValue(int rgb) { return ((byte)((rgb) & 0xff)); }
    private static byte GetGValue(int rgb) { return ((byte)((ushort)(rgb) >> 8)); }
    private static byte GetBValue(int rgb) { return ((byte)((rgb) >> 16)); }

    private static void IVBinPrintRGB(BinaryWriter f, int rgb)
    {
      // Each channel byte is mapped to 0..1, e.g. 192 gives about 0.753.
      IVBinPrintFloat(f, (float)(GetRValue(rgb) & 0xff) / 255.0f);
      IVBinPrintFloat(f, (float)(GetGValue(rgb) & 0xff) / 255.0f);
      IVBinPrintFloat(f, (float)(GetBValue(rgb) & 0xff) / 255.0f);
    }
    /// <summary>
    /// Writes the float's four in-memory bytes in reverse order, so a little-endian host produces
    /// big-endian output; IVBinPrintInt and IVBinPrintFloatArray use the same reversal.
    /// </summary>
    private unsafe static void IVBinPrintFloat(BinaryWriter f, float x)
    {
      byte[] buf = new byte[4];
      byte[] pb = new byte[4];
      fixed (byte* pp = pb)
      {
        *((float*)pp) = x;
        buf[0] = *(pp + 3);
        buf[1] = *(pp + 2);
        buf[2] = *(pp + 1);
        buf[3] = *(pp);
      }
      f.Write(buf);
    }

    /// <summary>
    /// Writes an int length, then one byte per char, then zero bytes up to a multiple of four; e.g.
    /// "Separator" (9 chars) takes 4 + 9 + 3 = 16 bytes.
    /// </summary>
    private static void IVBinPrintString(BinaryWriter f, string s)
    {
      int l = s.Length;
      IVBinPrintInt(f, l);
      WriteString(f, s);
      int mod = l & 3;
      if (mod != 0)
      {
        byte[] b = new byte[4 - mod];
        f.Write(b);
      }
    }
    /// <summary>
    /// Walks l floats, taking i / 3 as the vertex and i % 3 as the component (e.g. i = 4 is the Y
    /// of vertex 1), collects them byte-reversed in one buffer and writes it once; l must not
    /// exceed three times the vertex count.
    /// </summary>
    private unsafe static void IVBinPrintFloatArray(BinaryWriter f, MemFPT x, int l)
    {
      byte[] buf = new byte[4];
      byte[] pb = new byte[4 * l];
      fixed (byte* pp = buf)
      {
        fixed (byte* ppb = pb)
        {
          for (int i = 0; i < l; i++)
          {
            int mod = i % 3;
            int idx = i / 3;
            switch (mod)
            {
              case 0: *((float*)pp) = x[idx].X; break;
              case 1: *((float*)pp) = x[idx].Y; break;
              default: *((float*)pp) = x[idx].Z; break;
            }
            ppb[4 * i] = *(pp + 3);
            ppb[4 * i + 1] = *(pp + 2);
            ppb[4 * i + 2] = *(pp + 1);
            ppb[4 * i + 3] = *pp;
          }
        }
      }
      f.Write(pb);
    }

    private unsafe static void IVBinPrintInt(BinaryWriter f, int x)
    {
      byte[] buf = new byte[4];
      byte[] pb = new byte[4];
      fixed (byte* pp = pb)
      {
        *((int*)pp) = x;
      }
      buf[0] = pb[3];
      buf[1] = pb[2];
      buf[2] = pb[1];
      buf[3] = pb[0];
      f.Write(buf);
    }

    #endregion IV format

    #region DXF format

    /// <summary>
    /// Writes each triangle as a DXF 3DFACE between a fixed header and footer; passing p2, p1, p3
    /// swaps the first two corners, reversing the winding, and the third corner is repeated as the
    /// fourth because a 3DFACE has four.
    /// </summary>
    public static void SaveDXF(string fn, int NV, MemFPT X, int LFC, MemIF FC)
    {
      StreamWriter f = new StreamWriter(fn, false);
      SaveDXFHeader(f);

      for (int i = 0; i < LFC; i++)
      {
        int p1 = FC[i].v1;
        int p2 = FC[i].v2;
        int p3 = FC[i].v3;
        SaveDXF3DFace(f, X, p2, p1, p3, p3);
      }
      SaveDXFFooter(f);
      f.Close();
    }


    /// <summary>
    /// Fixed DXF preamble: header variables, one line type, layer L1 and a text style, ending by
    /// opening the ENTITIES section that SaveDXF3DFace fills and SaveDXFFooter closes.
    /// </summary>
    private static void SaveDXFHeader(StreamWriter f)
    {
      f.Write("999\nGenerated by RalvivikModeller 1.10.19\n");
      f.Write("0\nSECTION\n"
        + "2\nHEADER\n"
        + "9\n$ACADVER\n"
        + "1\nAC1008\n"
        + "9\n$UCSORG\n"
        + "10\n0.0\n"
        + "20\n0.0\n"
        + "30\n0.0\n"
        + "9\n$UCSXDIR\n"
        + "10\n1.0\n"
        + "20\n0.0\n"
        + "30\n0.0\n"
        + "9\n$TILEMODE\n"
        + "70\n1\n"
        + "9\n$UCSYDIR\n"
        + "10\n0.0\n"
        + "20\n1.0\n"
        + "30\n0.0\n"
        + "9\n$EXTMIN\n"
        + "10\n0.000000\n"
        + "20\n0.000000\n"
        + "30\n0.000000\n"
        + "9\n$EXTMAX\n"
        + "10\n1.000000\n"
        + "20\n1.000000\n"
        + "30\n1.000000\n"
        +
        "0\nENDSEC\n"
        + "0\nSECTION\n"
        + "2\nTABLES\n"
        + "0\nTABLE\n"
        + "2\nLTYPE\n"
        + "70\n1\n"
        + "0\nLTYPE\n"
        + "2\nCONTINUOUS\n"
        + "70\n64\n"
        + "3\nSolid line\n"
        + "72\n65\n"
        + "73\n0\n"
        + "40\n0.0\n"
        + "0\nENDTAB\n"
        + "0\nTABLE\n"
        + "2\nLAYER\n"
        + "70\n1\n"
        + "0\nLAYER\n"
        + "2\nL1\n"
        + "70\n0\n"
        + "62\n7\n"
        + "6\nCONTINUOUS\n"
        + "0\nENDTAB\n"
        + "0\nTABLE\n"
        + "2\nSTYLE\n"
        + "70\n1\n"
        + "0\nSTYLE\n"
        + "2\nSTANDARD\n"
        + "70\n0\n"
        + "40\n0.0\n"
        + "41\n1.0\n"
        + "50\n0.0\n"
        + "71\n0\n"
        + "42\n0.2\n"
        + "3\ntxt\n"
        + "4\n1\n"
        + "0\nENDTAB\n"
        + "0\nTABLE\n"
        + "2\nUCS\n"
        + "70\n0\n"
        + "0\nENDTAB\n"
        + "0\nENDSEC\n"
        + "0\nSECTION\n"
        + "2\nENTITIES\n"
        );
    }
    /// <summary>
    /// Group codes 1x, 2x and 3x hold a corner's x, y and z, but they receive Z, X and Y, so the
    /// axes are cycled on output. The "r" format gives round-trippable floats in the invariant
    /// culture.
    /// </summary>
    private static void SaveDXF3DFace(StreamWriter f, MemFPT X, int p1, int p2, int p3, int p4)
    {
      f.Write("0\n3DFACE\n");
      f.Write(string.Format(CultureInfo.InvariantCulture, "10\n{0:r}\n", X[p1].Z));
      f.Write(string.Format(CultureInfo.InvariantCulture, "20\n{0:r}\n", X[p1].X));
      f.Write(string.Format(CultureInfo.InvariantCulture, "30\n{0:r}\n", X[p1].Y));
      f.Write(string.Format(CultureInfo.InvariantCulture, "11\n{0:r}\n", X[p2].Z));
      f.Write(string.Format(CultureInfo.InvariantCulture, "21\n{0:r}\n", X[p2].X));
      f.Write(string.Format(CultureInfo.InvariantCulture, "31\n{0:r}\n", X[p2].Y));
      f.Write(string.Format(CultureInfo.InvariantCulture, "12\n{0:r}\n", X[p3].Z));
      f.Write(string.Format(CultureInfo.InvariantCulture, "22\n{0:r}\n", X[p3].X));
      f.Write(string.Format(CultureInfo.InvariantCulture, "32\n{0:r}\n", X[p3].Y));
      f.Write(string.Format(CultureInfo.InvariantCulture, "13\n{0:r}\n", X[p4].Z));
      f.Write(string.Format(CultureInfo.InvariantCulture, "23\n{0:r}\n", X[p4].X));
      f.Write(string.Format(CultureInfo.InvariantCulture, "33\n{0:r}\n", X[p4].Y));
      // Puts the face on layer L1, which the header defines.
      f.Write("8\nL1\n70\n8\n");
    }

    private static void SaveDXFFooter(StreamWriter f)
    {
      f.Write("0\nENDSEC\n0\nEOF\n");
    }

    #endregion DXF format

    #region STL format

    /// <summary>
    /// Writes one byte per char, keeping only its low 8 bits, with no length prefix or terminator.
    /// </summary>
    private static void WriteString(BinaryWriter bw, string str)
    {
      foreach (char ch in str)
        bw.Write((byte)ch);
    }
    #region Bin STL
    /// <summary>
    /// Binary STL header: at most 39 chars of file name plus suffix, zero-padded to 80 bytes, then
    /// the triangle count as a 32-bit int.
    /// </summary>
    private static void WriteSTLHeader(BinaryWriter bw, int LFC, string fn)
    {
      string nm = Path.GetFileName(fn) + " Generated by SE";
      if (nm.Length > 39) nm = nm.Substring(0, 39);
      WriteString(bw, nm);
      for (int i = nm.Length; i < 80; i++)
        bw.Write((byte)0);
      bw.Write((Int32)LFC);
    }

    /// <summary>
    /// Writes the vertex through pf, then copies 12 bytes from pb into U at offset sh, so pb must
    /// address the memory pf writes for the coordinates to reach U.
    /// </summary>
    private unsafe static void WriteBinSTLPoint(byte[] U, float* pf, byte* pb, int idx, int sh, ref MemFPT X)
    {
      *pf = X[idx].X; *(pf + 1) = X[idx].Y; *(pf + 2) = X[idx].Z;
      for (int i = 0; i < 12; i++) U[sh + i] = *(pb + i);
    }

    /// <summary>
    /// Fills bytes 48–49 of a 50-byte STL triangle record. The face's grey level is the mean of
    /// 0.3R + 0.59G + 0.11B over its three vertices, scaled to 0..31 with rounding and put into all
    /// three 5-bit fields, with the top bit set. Three white vertices give 0x7FFF | 0x8000, written
    /// low byte first as 0xFF, 0xFF; with VC null only the top bit is set, giving 0x00, 0x80.
    /// </summary>
    private static void WriteBinSTLColor(byte[] U, int p1, int p2, int p3, ref MemI VC)
    {
      ushort col = 0;
      if (VC != null)
      {
        int cl = VC[p1];
        double V;
        double r, g, b;
        r = ((cl >> 16) & 0xFF);
        g = ((cl >> 8) & 0xFF);
        b = ((cl >> 0) & 0xFF);
        r /= 255.0;
        g /= 255.0;
        b /= 255.0;
        V = r * 0.3 + g * 0.59 + b * 0.11;
        cl = VC[p2];
        r = ((cl >> 16) & 0xFF);
        g = ((cl >> 8) & 0xFF);
        b = ((cl >> 0) & 0xFF);
        r /= 255.0;
        g /= 255.0;
        b /= 255.0;
        V += r * 0.3 + g * 0.59 + b * 0.11;
        cl = VC[p3];
        r = ((cl >> 16) & 0xFF);
        g = ((cl >> 8) & 0xFF);
        b = ((cl >> 0) & 0xFF);
        r /= 255.0;
        g /= 255.0;
        b /= 255.0;
        V += r * 0.3 + g * 0.59 + b * 0.11;
        V /= 3.0;
        ushort rgb = (ushort)((V * 31.0) + 0.5);
        // Keeps the rounded value within the 5-bit maximum.
        if (rgb > 31) rgb = 31;
        col = (ushort)((rgb << 10) + (rgb << 5) + rgb);
      }
      byte B = (byte)(col >> 8);
      B |= (1 << 7);
      byte A = (byte)(col);
      U[48] = A;
      U[49] = B;
    }
    #endregion Bin STL

    #endregion STL format

    #region Bin PLY	
    /// <summary>
    /// Declares binary little-endian PLY with per-vertex position, normal and RGB, and faces as a
    /// uchar count followed by int indices; WriteBinPLYPoint must write its records in this same
    /// property order.
    /// </summary>
    private static void WritePLYHeader(BinaryWriter bw, int LFC, int NV)
    {
      string str = "ply\n";
      WriteString(bw, str);
      str = "format binary_little_endian 1.0\n";
      WriteString(bw, str);
      str = "comment Torsara generated\n";
      WriteString(bw, str);

      str = "element vertex " + NV.ToString() + "\n";
      WriteString(bw, str);
      str = "property float x\n";
      WriteString(bw, str);
      str = "property float y\n";
      WriteString(bw, str);
      str = "property float z\n";
      WriteString(bw, str);
      str = "property float nx\n";
      WriteString(bw, str);
      str = "property float ny\n";
      WriteString(bw, str);
      str = "property float nz\n";
      WriteString(bw, str);
      str = "property uchar red\n";
      WriteString(bw, str);
      str = "property uchar green\n";
      WriteString(bw, str);
      str = "property uchar blue\n";
      WriteString(bw, str);
      str = "element face " + LFC.ToString() + "\n";
      WriteString(bw, str);
      str = "property list uchar int vertex_indices\n";
      WriteString(bw, str);
      str = "end_header\n";
      WriteString(bw, str);
    }
    /// <summary>
    /// Fills u with one 27-byte vertex record: 12 bytes of position, 12 bytes of the normal read
    /// from NXYZ, then red, green and blue from bits 16–23, 8–15 and 0–7 of VC[idx]. Float bytes
    /// are copied in host order.
    /// </summary>
    public unsafe static void WriteBinPLYPoint(byte[] u, float* XYZ, float* NXYZ, int idx, ref MemFPT X, ref MemI VC)
    {
      fixed (byte* pb = u)
      {
        byte* ppb = (byte*)pb;
        *(XYZ) = X[idx].X; *(XYZ + 1) = X[idx].Y; *(XYZ + 2) = X[idx].Z;
        byte* pbrc = (byte*)XYZ;
        for (int i = 0; i < 12; i++) ppb[i] = pbrc[i];
        pbrc = (byte*)NXYZ;
        ppb += 12;
        for (int i = 0; i < 12; i++) ppb[i] = pbrc[i];
        ppb += 12;
        int col = VC[idx];
        ppb[0] = (byte)((col >> 16) & 0xff);
        ppb[1] = (byte)((col >> 8) & 0xff);
        ppb[2] = (byte)((col >> 0) & 0xff);
      }
    }
    /// <summary>
    /// Stores in vn the unit normal (p2 - p1) × (p3 - p1); for a degenerate triangle the length is
    /// zero, and the zero vector is kept instead of dividing.
    /// </summary>
    private unsafe static void ComputeNorm(float* vn, ref MemFPT X, int p1, int p2, int p3)
    {
      *vn = (X[p2].Y - X[p1].Y) * (X[p3].Z - X[p1].Z) - (X[p2].Z - X[p1].Z) * (X[p3].Y - X[p1].Y);
      *(vn + 1) = (X[p2].Z - X[p1].Z) * (X[p3].X - X[p1].X) - (X[p2].X - X[p1].X) * (X[p3].Z - X[p1].Z);
      *(vn + 2) = (X[p2].X - X[p1].X) * (X[p3].Y - X[p1].Y) - (X[p2].Y - X[p1].Y) * (X[p3].X - X[p1].X);
      float norm = (float)Math.Sqrt((*vn * *vn) + (*(vn + 1) * *(vn + 1)) + (*(vn + 2) * *(vn + 2)));
      if (norm != 0)
      {
        *(vn) /= norm;
        *(vn + 1) /= norm;
        *(vn + 2) /= norm;
      }
    }
    #endregion Bin PLY	

    #region Bin Mesh
    /// <summary>
    /// Raw binary mesh: the vertex count, four times the face count, every vertex in X as three
    /// floats, then for each face v3, v2, v1 in reversed order with a float -1 as the fourth entry.
    /// </summary>
    public static void SaveMesh(string fn, int NV, MemFPT X, int LFC, MemIF FC)
    {
      FileStream f = File.Open(fn, FileMode.Create);
      BinaryWriter bw = new BinaryWriter(f);
      bw.Write(NV);
      bw.Write(LFC * 4);
      for (int i = 0; i < X.Length; i++)
      {
        bw.Write(X[i].X);
        bw.Write(X[i].Y);
        bw.Write(X[i].Z);
      }
      for (int i = 0; i < LFC; i++)
      {
        bw.Write((int)FC[i].v3);
        bw.Write((int)FC[i].v2);
        bw.Write((int)FC[i].v1);
        bw.Write((float)-1.0f);
      }
      bw.Close();
      f.Close();
    }
    #endregion Bin Mesh

    #region Misc

    /// <summary>
    /// Writes val in round-trip format and trims trailing zeros, then a dangling point, but only
    /// when the text has a point and no exponent, so 100 keeps its zeros.
    /// </summary>
    private static void SaveNumber(StreamWriter sw, float val, string str)
    {
      string s = val.ToString("r", CultureInfo.InvariantCulture);
      if ((s.ToUpper().IndexOf("E") < 0) && (s.IndexOf(".") >= 0))
      {
        s = s.TrimEnd('0');
        s = s.TrimEnd('.');
      }
      sw.Write(s);
      sw.Write(str);
    }
    /// <summary>
    /// Splits 0xRRGGBB into decimal channels, each followed by a space, e.g. 0xFF8000 gives "255
    /// 128 0 " before str.
    /// </summary>
    private static void SaveRGB(StreamWriter sw, int val, string str)
    {
      int r = (val & 0x00ff0000) >> 16;
      int g = (val & 0x0000ff00) >> 8;
      int b = (val & 0x000000ff) >> 0;
      sw.Write(r.ToString());
      sw.Write(' ');
      sw.Write(g.ToString());
      sw.Write(' ');
      sw.Write(b.ToString());
      sw.Write(' ');
      sw.Write(str);
    }
    #endregion Misc
    #region XYZ
    /// <summary>
    /// Writes one "x y z" line per vertex; faces are not written.
    /// </summary>
    public static void SaveXYZ(string fn, int NV, MemFPT X, int LFC, MemIF FC)
    {
      StreamWriter sw = new StreamWriter(fn, false);
      for (int i = 0; i < NV; i++)
      {
        SaveNumber(sw, X[i].X, " ");
        SaveNumber(sw, X[i].Y, " ");
        SaveNumber(sw, X[i].Z, "\n");
      }
      sw.Close();
    }
    #endregion XYZ

    #region XYZA
    /// <summary>
    /// Like SaveXYZ, but each line ends with the vertex colour as three decimal channels, so VC
    /// needs an entry for every vertex.
    /// </summary>
    public static void SaveXYZA(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC)
    {
      StreamWriter sw = new StreamWriter(fn, false);
      for (int i = 0; i < NV; i++)
      {
        SaveNumber(sw, X[i].X, " ");
        SaveNumber(sw, X[i].Y, " ");
        SaveNumber(sw, X[i].Z, " ");
        SaveRGB(sw, VC[i], "\n");
      }
      sw.Close();
    }
    #endregion XYZA

    #region export

    public sealed class ExportMeshFromFile
    {
      public static void Save(string fnFrom, string fnTo, double scale)
      {
        Save(fnFrom, fnTo, scale, false, null);
      }

      /// <summary>
      /// The extension picks the type, and IV is used when none matches; matching ignores case and
      /// checks only the end, so ".STL" gives STL and ".xya" gives XYZA.
      /// </summary>
      public static void Save(string fnFrom, string fnTo, double scale, bool usecolor, Matr matr = null)
      {
        MeshType mt = MeshType.IV;
        string ext = Path.GetExtension(fnTo).ToLower();

        if (ext.EndsWith("stl")) mt = MeshType.STL;
        else if (ext.EndsWith("obj")) mt = MeshType.OBJ;
        else if (ext.EndsWith("dxf")) mt = MeshType.DXF;
        else if (ext.EndsWith("xyz")) mt = MeshType.XYZ;
        else if (ext.EndsWith("xya")) mt = MeshType.XYZA;
        else if (ext.EndsWith("ply")) mt = MeshType.PLY;
        // The matr parameter is passed on as the transform.
        MeshConverter.Save(fnFrom, fnTo, mt, scale, usecolor, matr);
      }
    }

    #endregion export

  }
}
