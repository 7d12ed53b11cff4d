/*
 * Converts point clouds between file formats and provides the open and save dialogs that pick a
 * format. The format comes from the file extension. ExportScaled checks both files and builds an
 * enumerator with Ver3AEnum, then hands it to ExportTransformed. That method opens a writer for
 * the target format and writes any header. For each point it scales the point, normalizes its
 * intensity, can recolor it through a callback, applies the matrix and writes one record through a
 * static per-format helper, and finally writes any trailer. Progress on the default log window
 * runs on a 0-100 scale during the loop and is restored afterwards.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib;
using System.Collections.Generic;

namespace melvania.DxExport
{
	public class PtbExporter
	{		
		protected const float MK2MM = 0.001f;
		/// <summary>
		/// MK2M is MK2MM divided by a further 1000.
		/// </summary>
		protected const float MK2M = 1e-06f;

		#region Filters strings
		private static string m_smns = ".mns";
		private static string m_sptb = ".ptb";
		private static string m_sspt = ".spt";
		private static string m_sxyz = ".xyz";
		private static string m_sxyzt= ".xyzt";
		private static string m_sdxf = ".dxf";
		private static string m_spts = ".pts";
		private static string m_spld = ".pld";
		private static string m_sptx = ".ptx";
		private static string m_sbtx = ".btx";
		private static string m_sbtxv2 = ".btxV2";
		private static string m_spif = ".piff";
		private static string m_sxyzrgb = ".xya";
		private static string m_sgpd = ".gpd";
		private static string m_svx = ".vx";

		/// <summary>
		/// Appended after the export list only when w_btx is set, so these two entries take the
		/// filter positions after the eleven export entries.
		/// </summary>
		private static string m_exportPTSEx =
			"Cyra text files(*.ptx)|*.ptx" +
			"|Binary PTX files(*.btx)|*.btx";

		/// <summary>
		/// The order of entries matters: the dialogs map enum values to filter positions by index.
		/// </summary>
		private static string m_exportPTS =		
			"Torsara LOD binary files(*.pld)|*.pld" +
			"|Torsara binary files(*.ptb)|*.ptb" +
			"|XYZ text files(*.xyz)|*.xyz" +
			"|XYZ RGB text files(*.xya)|*.xya" +
			"|Treemetrics text files(*.xyzt)|*.xyzt" +
			"|Geomagic text files(*.vx)|*.vx" +
			"|Geomagic Point Data binary files(*.gpd)|*.gpd" +
			"|Mensi text 3D files(*.mns)|*.mns" +
			"|Cyra text files(*.pts)|*.pts" +
			"|Spherical binary files(*.spt)|*.spt" +
			"|AutoCAD Points(*.dxf)|*.dxf";

		/// <summary>
		/// Lists more formats than the export list and in a different order, so the same enum value
		/// can select a different entry here than in the save dialog.
		/// </summary>
		private static string m_importPTS =		
			"Torsara LOD binary files(*.pld)|*.pld" +
			"|Torsara binary files(*.ptb)|*.ptb" +
			"|XYZ text files(*.xyz)|*.xyz" +
			"|XYZ RGB text files(*.xya)|*.xya" +
			"|Geomagic text files(*.vx)|*.vx" +
			"|Geomagic Point Data binary files(*.gpd)|*.gpd" +
			"|Mensi text 3D files(*.mns)|*.mns" +
			"|Cyra text files(*.pts)|*.pts" +
			"|Cyra text files(*.ptx)|*.ptx" +
			"|Binary PTX files(*.btx)|*.btx" +
			"|AutoCAD Points(*.dxf)|*.dxf" +
			"|AutoCAD Lines(*.dxf)|*.dxf" +
			"|Scene Files(*.sc)|*.sc" +

			"|Treemetrics text files(*.xyzt)|*.xyzt" +
			"|Spherical binary files(*.spt)|*.spt" +
			"|Polyworks image files(*.piff)|*.piff"
			;
		#endregion

		#region Suppport by PtsExportFormat enum
		public static string ExportFilterString()
		{
			return m_exportPTS;
		}
		public static string ImportFilterString()
		{
			return m_importPTS;
		}
		#endregion
		
		// asks user for ouput filename
		public static string ChooseOutputFile(string fwe, ref PtsExportFormat _default)
		{
			// Calls the overload below without the extra PTX and BTX filters.
			return ChooseOutputFile(fwe, false, ref _default);
		}
		public static string ChooseOutputFile(string fwe, bool w_btx, ref PtsExportFormat _default)
		{
			using (SaveFileDialog SFD = new SaveFileDialog())
			{
				SFD.AddExtension = true;
				SFD.Title = "Choose file to export in";
				SFD.Filter = m_exportPTS;
				if (w_btx) SFD.Filter += "|" + m_exportPTSEx;

				// Falls back to the default name Cloud when no file name is given.
				if (fwe != null)
					SFD.FileName = fwe;
				else
					SFD.FileName = "Cloud";

				SFD.CheckPathExists = true;
				SFD.OverwritePrompt = true;

				// FilterIndex is 1-based while the enum is used from 0, so an enum value of 1
				// selects the second filter entry; this holds only while the enum order follows
				// the filter list.
				SFD.FilterIndex = (int)_default+1;
				SFD.RestoreDirectory = true;

				SFD.AddExtension = true;
				// A cancelled dialog returns null and leaves _default unchanged.
				if (SFD.ShowDialog() != DialogResult.OK) return null;

				_default= (PtsExportFormat)(SFD.FilterIndex-1);
			
				string s = SFD.FileName;
				return s;
			}
		}

		public static string ChooseInputFile(string fwe, ref PtsExportFormat _default)
		{
			OpenFileDialog OFD = new OpenFileDialog();
			OFD.Filter = ImportFilterString();
			
			OFD.RestoreDirectory = true;
			OFD.FilterIndex = (int)_default+1;
			if (fwe != null) OFD.FileName = fwe;
			OFD.AddExtension = true;
			if (OFD.ShowDialog() != DialogResult.OK) return null;

			_default= (PtsExportFormat)(OFD.FilterIndex-1);
			return OFD.FileName;
		}
		
		#region Export to 
		/// <summary>
		/// Writes one point as three six-decimal invariant-culture numbers ended by a bare newline;
		/// XYZTVertex differs only in ending with CR LF.
		/// </summary>
		public static void XYZVertex(StreamWriter tw, ref FPoint p)
		{			
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write('\n');
		}
		
		public static void XYZTVertex(StreamWriter tw, ref FPoint p)
		{			
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write("\r\n");
		}
		
		public static void XYZAVertex(StreamWriter tw, ref FPointA pA)
		{
			FPoint p = pA.Point;
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
			// Maps intensity into the range -2048..2047: A is divided by 5 and lowered by 2048,
			// then clamped. A plain point's default A of 10000 gives 2000 - 2048 = -48; A = 20000
			// gives 1952.
			Int16 l = (Int16)((Int16)(pA.A/5) - 2048);
			if (l >  2047) l =  2047;
			else 
			if (l < -2048) l = -2048;   
			tw.Write(l.ToString());
			tw.Write("\r\n");
		}
		
		public static void MNSVertex(StreamWriter tw, ref FPointA pA)
		{
			FPoint p = pA.Point;
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
			// Intensity becomes a byte so that A of 20000 or more gives 255; the default 10000
			// gives 127.5, which the byte cast truncates to 127.
			Byte i = (Byte)(255.0*Math.Min(1.0, pA.A/20000.0));
			string s = i.ToString();
			tw.Write(s);
			tw.Write("\r\n");
		}
	
		public static void XYZRGBVertex(StreamWriter tw, ref FPointA pA)
		{
			FPoint p = pA.Point;
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
			// Real colors are written as three 0-255 integers; without them the intensity byte,
			// computed as in MNSVertex, is repeated three times as a gray.
			if (pA.HasRGB) 
			{
				tw.Write((int)pA.R);
				tw.Write(' ');
				tw.Write((int)pA.G);
				tw.Write(' ');
				tw.Write((int)pA.B);	
			}
			else 
			{
				Byte i = (Byte)(255.0*Math.Min(1.0, (double)pA.A/20000.0));
				string s = i.ToString();
				tw.Write(s);
				tw.Write(' ');
				tw.Write(s);
				tw.Write(' ');
				tw.Write(s);
			}
            tw.Write("\r\n");
		}
		
		public static void VXVertex(StreamWriter tw, ref FPointA pA)
		{
			// VX format is X Y Z R G B
			FPoint p = pA.Point;
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
			// Colors here are fractions in 0..1, not bytes: A of 10000 writes 0.5 three times.
			float i = Math.Min(1f, pA.A/20000f);
			// This uses the invariant culture, like the coordinates, so the decimal separator is
			// the same on every machine.
			string s = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			tw.Write(s);
			tw.Write(' ');
			tw.Write(s);
			tw.Write(' ');
            tw.Write(s);
            tw.Write("\r\n");
		}
		
		public static void plineStart(StreamWriter tw)
		{
			// Uses DXF group codes: 0 entity type, 8 layer, 10/20/30 coordinates, 66 = 1 says
			// vertices follow and 70 = 8 marks a 3D polyline. Write vertices with plineVertex
			// after this, then close with plineEnd.
			tw.Write("0\nPOLYLINE\n");
			tw.Write("8\n0\n");
            tw.Write("66\n1\n");
			tw.Write("10\n0.0\n");
			tw.Write("20\n0.0\n");
			tw.Write("30\n0.0\n");
			tw.Write("70\n8\n");
		}
		
		public static void plineEnd(StreamWriter tw)
		{
			tw.Write("0\nSEQEND\n");
            tw.Write("8\n0\n");
		}
		
		public static void pointsEnd(StreamWriter tw)
		{
			// Closes a sequence without writing a layer code, unlike plineEnd.
			tw.Write("0\nSEQEND\n");
		}
		
		public static void plineVertex(StreamWriter tw, ref FPoint pt)
		{
			tw.Write("0\nVERTEX\n");
			tw.Write("8\n0\n");
			tw.Write("10\n{0}\n", InvDouble.toString(pt.X, "F6"));
			tw.Write("20\n{0}\n", InvDouble.toString(pt.Y, "F6"));
			tw.Write("30\n{0}\n", InvDouble.toString(pt.Z, "F6"));
			// Flag 32 marks the vertex as belonging to a 3D polyline.
			tw.Write("70\n32\n");		
		}
		
		public static void pointVertex(StreamWriter tw, ref FPoint pt)
		{
			tw.Write("0\nPOINT\n");
			// Points go on layer 1, while the polyline entities use layer 0.
			tw.Write("8\n1\n");
			tw.Write("10\n{0}\n", InvDouble.toString(pt.X, "F6"));
			tw.Write("20\n{0}\n", InvDouble.toString(pt.Y, "F6"));
			tw.Write("30\n{0}\n", InvDouble.toString(pt.Z, "F6"));
		}
		
		public static void GPDVertex(BinaryWriter bw, ref FPointA pA)
		{
			bw.Write(pA.X); // X Y Z
			bw.Write(pA.Y); // X Y Z
			bw.Write(pA.Z); // X Y Z
			float r, g, b;
			// Uses the same 0..1 intensity fraction as VXVertex, stored as three identical floats
			// after the coordinates.
			r = g = b = (float)Math.Min((double)pA.A/20000, 1.0);
			bw.Write(r); bw.Write(g); bw.Write(b);
		}


		#endregion
	
		
		#region Export to other formats
		public static int NumPts(string sPTB)
		{
			// A missing file counts as zero points rather than an error.
			if (!File.Exists(sPTB)) 
				return 0;
			
			FileStream fs_ptb = new FileStream(sPTB, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader _in  = new BinaryReader(fs_ptb);
			int[] pq = new int[7];
			
			// Reads the first seven 32-bit header words. The low 24 bits of word 0 must match the
			// signature, and words 1, 2 and 5 must hold 0, 8 and 1, or it throws. The point count
			// is word 3.
			for(int i=0; i<7; i++)
				pq[i] = _in.ReadInt32();

			pq[0] &= 0xffffff;
			if (pq[0] !=0x425450 || pq[1] != 0 || pq[2] != 8 || pq[5] != 1) 
				throw new Exception("PTB header corrupted");
			
			int cnt = pq[3];

			_in.Close();
			fs_ptb.Close();
			return cnt;
		}
		
		public static PtsExportFormat FormatFromFileName(string fileName)
		{
			// The extension is lowercased before matching, so Cloud.PTB maps to PTB. An unmatched
			// extension is logged and yields UNKNOWN.
			string ext = Path.GetExtension(fileName).ToLower();
			
			PtsExportFormat pfe = PtsExportFormat.UNKNOWN;
			
			if (ext == m_sptb) pfe = PtsExportFormat.PTB;
			else
			if (ext == m_sxyz) pfe = PtsExportFormat.XYZ;
			else
			if (ext == m_sxyzt) pfe = PtsExportFormat.XYZT;
			else
			if (ext == m_smns) pfe = PtsExportFormat.MNS;
			else
			if (ext == m_sxyzrgb) pfe = PtsExportFormat.XYZRGB;
			else
			if (ext == m_svx) pfe = PtsExportFormat.VX;
			else
			if (ext == m_sdxf) pfe = PtsExportFormat.DXF;
			else
			if (ext == m_spts) pfe = PtsExportFormat.PTS;
			else
			if (ext == m_spld) pfe = PtsExportFormat.PLD;
			else
			if (ext == m_sptx) pfe = PtsExportFormat.PTX;
			else
			if (ext == m_sbtx) pfe = PtsExportFormat.BTX;
			else
			if (ext == m_sbtxv2) pfe = PtsExportFormat.BTXV2;
			else
				if (ext == m_spif) pfe = PtsExportFormat.PIF;
			else
			if (ext == m_sspt) pfe = PtsExportFormat.SPT;
			else
			if (ext == m_sgpd) pfe = PtsExportFormat.GPD;
			else
				Gen.LogWin.Default.Log.WriteLine("Bad export format: "+ext);

			return pfe;
		}
		
		public static bool Export(string sPTB, string sExp)
		{
			return ExportScaled(sPTB, sExp, 1.0);
		}

		public static bool ExportScaled(string sPTB, string sExp, double scale)
		{
            Gen.ILogWin l = Gen.LogWin.Default;
            if (!File.Exists(sPTB))
            {
                l.Log.WriteLine("Wrong input file: " + sPTB);
                return false;
            }
			
			PtsExportFormat dfe = FormatFromFileName(sExp);
			if (dfe == PtsExportFormat.UNKNOWN)
			{
				l.Log.WriteLine("Unknown ouput file: " + sExp);
				return false;
			}
			PtsExportFormat sfe = FormatFromFileName(sPTB);
			if (sfe == PtsExportFormat.UNKNOWN)
			{
				l.Log.WriteLine("Unknown input file: " + sPTB);
				return false;
			}

			
			// Both files are PTB, so the file is copied as is, overwriting sExp, and the method
			// returns without enumerating points.
			if (sfe == PtsExportFormat.PTB && dfe == PtsExportFormat.PTB)
			{
				// no conversion required becaus of identical source and destination formats
				File.Copy(sPTB, sExp, true);
				return true;
			}
			
			IVertexEnumerator ive = null;
			ive = Ver3AEnum.CreateInstance(sPTB, dfe, 1, 0);
			
			// Null means no reader exists for the source file.
			if (ive == null) 
			{
				l.Log.WriteLine("Input file reader not implemented: "+sPTB);
				return false;
			}
			// The null array selects the double[,] overload, which wraps it in a Matr.
			return Export(ive, sExp, (double[,])null, scale);
		}

		public static bool Export(	IVertexEnumerator	ive, 
									string				sExp)
		{
			return Export(ive, sExp, (double[,])null, 1.0);
		}
		
		public static bool Export(	IVertexEnumerator	ive,		// point enumerator for different point formats
									string				sExp,		// export full file name
									norlania.lib.math.geom.Matr		mtr,		// 4x3 matrix for scaling and translation of the point cloud
									double 				scl,		// scale 
									melvania.lib.Interfaces.FGetColor _bmp, // callback
									bool _bUseG)						// scan into buffer or send to the output
		{
			return ExportTransformed(ive, sExp, mtr, scl, _bmp, _bUseG);
		}


		public static bool Export(	IVertexEnumerator	ive,		// point enumerator for different point formats
									string				sExp,		// export full file name
									double[,]			_matr,		// [4x3] 
									double				scl)		// scale 
		{
			// Passes no color callback, so points keep their own color or intensity.
			return ExportTransformed(ive, sExp, new norlania.lib.math.geom.Matr(_matr), scl, null, false);
		}
		#endregion
		
		public static void SetColor(ref FPointA _pta, melvania.lib.Interfaces.FGetColor _bmp, bool _useA)
		{
			VD3 v = new VD3(_pta.X, _pta.Y, _pta.Z);
			bool u; // u as _utility
			Color c = _bmp(v, out u);
			// Converts intensity to 0..255 using integer math: A of 10000 gives 10000 * 255 /
			// 20000 = 127.
			int a = Math.Max(0, Math.Min((_pta.A*255)/20000, 255));
			// When the callback reports no color through u, a gray built from the intensity is
			// used instead.
			if (!u) c = Color.FromArgb(a,a,a); // grayscale
			// With _useA the red channel comes from the callback, green holds the intensity and
			// blue is zero.
			if (_useA) _pta.SetRGB(c.R, (byte)a, 0);
			else _pta.SetRGB(c.R, c.G, c.B);
		}

		public static bool ExportTransformed(	IVertexEnumerator	ive, 
												string				sExp, 
												norlania.lib.math.geom.Matr		mtr, 
												double				scale, 
												melvania.lib.Interfaces.FGetColor _bmp, 
												bool _bUseG)
		{
			// True when mtr is not the identity, so the per-point transform below runs only then.
			bool no_matrix = !mtr.IsIdentity();
            Gen.ILogWin l = Gen.LogWin.Default;

			
			PtsExportFormat pfe = FormatFromFileName(sExp);
			// BTX, BTXV2 and PIF are read but not written here.
			if (pfe == PtsExportFormat.UNKNOWN || pfe == PtsExportFormat.BTX || pfe == PtsExportFormat.BTXV2 || pfe == PtsExportFormat.PIF) return false;

			if (pfe == PtsExportFormat.PTX) return true; // export is not implemented

			if (pfe == PtsExportFormat.PLD) // only export is implemented
			{
				// The PLD branch gives the whole enumerator to PointsFragI, which reads and saves
				// on its own. Type 15 is used with color and 12 without. Scale and matrix are not
				// passed to it.
				double maxError = 2;
				double maxPointsInNode = 1000000;

				int fragType = ive.HasRGB ? 15 : 12;

				pts2pld.PointsFragI pld = new pts2pld.PointsFragI(ive, fragType, 0);
				pld.ConvertAndSave(sExp, maxError, maxPointsInNode);
				return true;
			}

			StreamWriter tw = null;
			BinaryWriter bw = null;
			bool bSucc = true;
			
			// Saves the log window's progress maximum. It is restored after the catch, so a failed
			// export restores it too.
			int lastProgMax = l.ProgressMax;
			int progMax = ive.Count;
			l.ProgressMax = 100;
			l.SetProgress(0);
			norlania.lib.math.io.PTBFileSave ptb = null;

			// Color is stored in PTB output when the source has RGB or when the callback supplies
			// it.
			bool wrgb = (ive.HasRGB || _bmp != null);
			try
			{
				// A text writer is opened for every format except PTB and SPT, which go through
				// PTBFileSave; opening it creates or truncates the output file.
				switch(pfe)
				{
					case PtsExportFormat.PTB:	// fall through
					case PtsExportFormat.SPT:	// fall through
						break;
					default:
						tw = new StreamWriter(sExp, false);
						break;
				}

				// open output thing
				switch (pfe)
				{
					case PtsExportFormat.PTB: 
						ptb = new norlania.lib.math.io.PTBFileSave(sExp, 100, wrgb);
						break;
					case PtsExportFormat.SPT: 
						ptb = new norlania.lib.math.io.PTBFileSave(sExp, true);
						break;
					case PtsExportFormat.MNS:
					case PtsExportFormat.PTS:
						// MNS and PTS start with the point count from ive.Count, taken before
						// enumeration, so the count must equal the number of points the loop
						// writes.
						tw.Write(progMax.ToString()); 
						tw.Write("\r\n"); 
						break;
					case PtsExportFormat.XYZT:
						// NewLine affects only WriteLine calls; XYZTVertex writes CR LF itself.
						tw.NewLine = "\r\n";
						break;
					case PtsExportFormat.DXF:
						tw.Write("999\nCreated by " + Path.GetFileNameWithoutExtension(Application.ExecutablePath)+"\n");
						tw.Write("0\nSECTION\n"); 
						tw.Write("2\nENTITIES\n");
						break;
					case PtsExportFormat.VX:
						tw.WriteLine("# Geomagic Studio format");
						tw.WriteLine("# New Model");
						break;
					case PtsExportFormat.GPD:
						// GPD needs a binary stream, so the text writer just opened is closed and
						// the file is recreated.
						tw.Close(); tw = null;
						bw = new BinaryWriter(new FileStream(sExp, FileMode.Create));
						bw.Write(0x00445047);	// "GPD"
						bw.Write((short)1);	// version 1
						bw.Write(progMax);		// number of records
						bw.Write((byte)1);		// X, Y, Z 
						bw.Write((byte)0);		// no normals
						bw.Write((byte)0);		// no sensors
						// The header so far is 4+2+4+1+1+1 = 13 bytes; this loop adds 19 zero
						// bytes to reach 32.
						for(int i = 13; i < 32; i++)
							bw.Write((byte)0);	// whatever
						break;
				}

				FPointA pA;
				int cnt = 0;
				
				ive.Reset();
				object o;
				// Reset first, so an enumerator already used, for example for Count, starts again
				// from the first point.
				while(ive.MoveNext())
				{
					cnt++;
					o = ive.Current;
					if (o is FPointA)
					{
						pA = (FPointA)o;
						// Points with intensity or color are scaled in place. A plain FPoint gets
						// a default value of 10000 * 65536, which becomes 10000 after the shift
						// below.
						pA.X *= (float)scale; 
						pA.Y *= (float)scale; 
						pA.Z *= (float)scale; 
					}
					else
					{
						FPoint p = (FPoint)o;
						pA = new FPointA(p.X*scale, p.Y*scale, p.Z*scale, 10000*65536);
					}

					// normalize alpha 
					if (_bmp != null || (pfe != PtsExportFormat.PTB && !ive.HasRGB)) pA.A = pA.A >> 16;
					// end of normalization

					if (_bmp != null) SetColor(ref pA, _bmp, _bUseG);

					// The matrix is applied after scaling, so its translation is in scaled units.
					if (no_matrix)
					{
						VD3 v = new VD3(pA.X, pA.Y, pA.Z);
						v = mtr.Apply(ref v);
						pA.X = (float)v.X; pA.Y = (float)v.Y; pA.Z = (float)v.Z;
					}

					// write output
					switch (pfe)
					{
						case PtsExportFormat.PTB :
						case PtsExportFormat.SPT: 
							// Stores the packed RGB when wrgb is set, otherwise the intensity.
							ptb.AddPoint(pA.X/1, pA.Y/1, pA.Z/1, wrgb ? pA.RGB : pA.A);
							break;
						case PtsExportFormat.MNS: 
						{
							MNSVertex(tw, ref pA);
							break;
						}
						case PtsExportFormat.XYZRGB: 
							XYZRGBVertex(tw, ref pA);
							break;
						case PtsExportFormat.VX: 
							VXVertex(tw, ref pA);
							break;
						case PtsExportFormat.PTS: 
							XYZAVertex(tw, ref pA);
							break;
						case PtsExportFormat.XYZ: 
							XYZVertex(tw, ref pA.Point);
							break;
						case PtsExportFormat.XYZT: 
							XYZTVertex(tw, ref pA.Point);
							break;
						case PtsExportFormat.DXF:
							pointVertex(tw, ref pA.Point);
							break;
						case PtsExportFormat.GPD:
							GPDVertex(bw, ref pA);
							break;
					}

					// Progress is refreshed once every 1000 points, not on each point.
					if (cnt % 1000 == 0) 
						Gen.LogWin.SetProgressAndStatus(cnt, progMax, "Converting PTB");
				}
				// Trailers: PTB and SPT need Close to finish their file, while DXF closes the
				// ENTITIES section and ends the file.
				switch (pfe)
				{
					case PtsExportFormat.PTB:	// fall through
					case PtsExportFormat.SPT:
						ptb.Close();
						break;
					case PtsExportFormat.DXF:
						tw.Write("0\nENDSEC\n");
						tw.Write("0\nEOF\n"); 
						break;
				}
			}
			catch(Exception ex) 
			{
				// Any failure is logged and reported as false. The progress reset and the writer
				// closing below still run.
				bSucc = false;
				Gen.LogWin.TraceErrorEx(ex);
			}
			
			l.SetProgress(0);
			l.SetText("Ready");
			l.ProgressMax = lastProgMax;


			// The writers are flushed and closed here, after the try block, whether or not the
			// export succeeded.
			if (tw != null) 
			{
				tw.Flush();
				tw.Close();
			}
			if (bw != null) 
			{
				bw.Flush();
				bw.Close();
			}
			
			return bSucc;
		}

		#region Obsolete/Unused

		/// <summary>
		/// Always writes a colored PTB file. Each point's ARGB comes from i2 for that point's
		/// position. No scale, matrix or intensity normalization is applied.
		/// </summary>
		public static bool ExportWithRGB(	IVertexEnumerator	ive, 
				string				sExp, 
				Gen.IPoint2ARGB i2)
		{
			bool bSucc = true;

            Gen.ILogWin l = Gen.LogWin.Default;

			int lastProgMax = l.ProgressMax;
			int progMax = ive.Count;
			l.ProgressMax = 100;
			l.SetProgress(0);
			norlania.lib.math.io.PTBFileSave ptb = null;
			try
			{
				ptb = new norlania.lib.math.io.PTBFileSave(sExp, 100, true);

				int cnt = 0;
				FPointA pA;
				VD3 d;

				ive.Reset();
				// One VD3 is reused for every point and refilled before each GetARGB call.
				d = new VD3();
				while(ive.MoveNext())
				{
					cnt++;
					object o = ive.Current;
					if (o is FPointA)
					{
						pA = (FPointA)o;
						d.X = pA.X;	d.Y = pA.Y;	d.Z = pA.Z;
						int argb = i2.GetARGB(ref d);
						pA = new FPointA(pA.X, pA.Y, pA.Z, argb);
					}
					else
					{
						FPoint p = (FPoint)o;
						d.X = p.X;	d.Y = p.Y;	d.Z = p.Z;
						int argb = i2.GetARGB(ref d);
						pA = new FPointA(p.X, p.Y, p.Z, argb);
					}
					ptb.AddPoint(pA.X, pA.Y, pA.Z, pA.RGB);

					if (cnt % 1000 == 0) 
						Gen.LogWin.SetProgressAndStatus(cnt, progMax, "Converting PTB");
				}
			}
			catch(Exception ex)	
			{
				bSucc = false;
				Gen.LogWin.TraceErrorEx(ex);
			}
			
			l.SetProgress(0);
			l.SetText("Ready");
			l.ProgressMax = lastProgMax;

			// PTBFileSave is closed only after the loop and the catch, so a partly written file is
			// still finished.
			if (ptb != null) ptb.Close();

			return bSucc;
		}
		#endregion
	}

	public class IntFaceComparer : IComparer   
	{
		#region IComparer Members

		/// <summary>
		/// Compares only v1; faces with equal v1 return 0, so no other field orders them.
		/// </summary>
		int IComparer.Compare(Object o1, Object o2) 
		{
			IntFace t1 = (IntFace)o1;
			IntFace t2 = (IntFace)o2;

			if(t1.v1 < t2.v1) return -1;
			if(t1.v1 > t2.v1) return +1;
			return 0;
		}

		#endregion
	}
}
