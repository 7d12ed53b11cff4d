/*
 * Converts point clouds into one of several output formats, chosen by the output file's extension,
 * and provides file dialogs for picking input and output paths. ExportScaled checks both paths,
 * copies PTB to PTB directly, and otherwise opens a reader for the input and passes it on to
 * ExportTransformed. ExportTransformed writes a header for the chosen format and then streams each
 * point through an amplitude shift, optional colouring, an optional matrix and a scale before a
 * per-format vertex writer emits it. After the loop it writes any trailer and restores the
 * progress display. PLD output is handed to a separate converter, and ExportWithRGB is a separate
 * path that writes PTB with a colour for each point. The dialog helpers depend on the order of the
 * filter strings matching PtsExportFormat.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.DxExport
{
    /// <summary>
    /// All members are static, so the class is used without an instance, and it shares no per-call
    /// state between exports.
    /// </summary>
    public class PtbExporter
    {
        protected const float MK2MM = 1E-3f;
		protected const float MK2M = 1E-6f;

		/// <summary>
		/// FormatFromFileName compares these extensions against a lower-cased extension, so each
		/// must be stored in lower case to ever match.
		/// </summary>
		static string m_smns = ".mns";
        static string m_sptb = ".ptb";
		static string m_sspt = ".spt";
		static string m_sxyz = ".xyz";
        static string m_sxyzt = ".xyzt";
        static string m_sdxf = ".dxf";
        static string m_spts = ".pts";
        static string m_spld = ".pld";
        static string m_sptx = ".ptx";
        static string m_sbtx = ".btx";
        /// <summary>
        /// This is the only extension with an upper-case letter, which is why FormatFromFileName
        /// lowers it before comparing.
        /// </summary>
        static string m_sbtxv2 = ".btxV2";
        /// <summary>
        /// Maps to PIF, which can be recognised and read, but ExportTransformed refuses to write
        /// it.
        /// </summary>
        static string m_spif = ".piff";
		static string m_sxyzrgb = ".xya";
        static string m_sgpd = ".gpd";
        static string m_svx = ".vx";
        /// <summary>
        /// Offered only when the btx option is set. Because it is appended after m_exportPTS, its
        /// filter indices run after the standard ones.
        /// </summary>
        static string m_exportPTSEx = "Cyra text files(*.ptx)|*.ptx|Binary PTX files(*.btx)|*.btx";
        /// <summary>
        /// The order of the entries must match PtsExportFormat, because FilterIndex-1 is cast
        /// straight to that enum.
        /// </summary>
        static string m_exportPTS = "Torsara LOD binary files(*.pld)|*.pld|Torsara binary files(*.ptb)|*.ptb|XYZ text files(*.xyz)|*.xyz|XYZ RGB text files(*.xya)|*.xya|Treemetrics text files(*.xyzt)|*.xyzt|Geomagic text files(*.vx)|*.vx|Geomagic Point Data binary files(*.gpd)|*.gpd|Mensi text 3D files(*.mns)|*.mns|Cyra text files(*.pts)|*.pts|Spherical binary files(*.spt)|*.spt|AutoCAD Points(*.dxf)|*.dxf";				
		/// <summary>
		/// This list has 16 entries in a different order from the export list, and two of them
		/// share the *.dxf pattern: points and lines.
		/// </summary>
		static string m_importPTS = "Torsara LOD binary files(*.pld)|*.pld|Torsara binary files(*.ptb)|*.ptb|XYZ text files(*.xyz)|*.xyz|XYZ RGB text files(*.xya)|*.xya|Geomagic text files(*.vx)|*.vx|Geomagic Point Data binary files(*.gpd)|*.gpd|Mensi text 3D files(*.mns)|*.mns|Cyra text files(*.pts)|*.pts|Cyra text files(*.ptx)|*.ptx|Binary PTX files(*.btx)|*.btx|AutoCAD Points(*.dxf)|*.dxf|AutoCAD Lines(*.dxf)|*.dxf|Scene Files(*.sc)|*.sc|Treemetrics text files(*.xyzt)|*.xyzt|Spherical binary files(*.spt)|*.spt|Polyworks image files(*.piff)|*.piff";

        /// <summary>
        /// Exposes the same string that ChooseOutputFile puts in its dialog, so other dialogs built
        /// from it keep the order that maps to PtsExportFormat.
        /// </summary>
        public static string ExportFilterString()
        {
            return m_exportPTS;
        }
        public static string ImportFilterString()
        {
            return m_importPTS;
        }

        /// <summary>
        /// Passes w_btx as false, so only the standard export entries are offered.
        /// </summary>
        public static string ChooseOutputFile(string fwe, ref PtsExportFormat _default)
        {
            return ChooseOutputFile (fwe, false, ref _default);
        }
        /// <summary>
        /// Returns the chosen path, or null when the user cancels. On OK, _default is set from the
        /// chosen filter so a later call can preselect it. With w_btx the two extra entries get
        /// filter indices 12 and 13, so FilterIndex-1 then gives 11 or 12, which are cast to
        /// PtsExportFormat like the others.
        /// </summary>
        public static string ChooseOutputFile (string fwe, bool w_btx, ref PtsExportFormat _default)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.AddExtension = true;
                sfd.Title = "Choose file to export in";
                sfd.Filter = m_exportPTS;
                if (w_btx)
                {
                    sfd.Filter += "|" + m_exportPTSEx;
                }
                // With no suggested name, the dialog starts at "Cloud". AddExtension then appends
                // the selected filter's extension if the user types none.
                if (fwe != null)
                {
                    sfd.FileName = fwe;
                }
                else
                {
                    sfd.FileName = "Cloud";
                }
                sfd.CheckPathExists = true;
                sfd.OverwritePrompt = true;
                // FilterIndex is 1-based, while the enum is 0-based.
                sfd.FilterIndex = (int)_default + 1;
                sfd.RestoreDirectory = true;
                sfd.AddExtension = true;
                if (sfd.ShowDialog() != DialogResult.OK)
                    return null;
                // Reached only on OK, so a cancelled dialog leaves _default as it was.
                _default = (PtsExportFormat)(sfd.FilterIndex - 1);
                string ss = sfd.FileName;
                return ss;
            }
        }
        public static string ChooseInputFile(string fwe, ref PtsExportFormat _default)
        {
            // This dialog is not disposed, unlike the one in ChooseOutputFile. The import list has
            // a different order from the export list, so FilterIndex maps to PtsExportFormat
            // differently here.
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.Filter = ImportFilterString();
            sfd.RestoreDirectory = true;
            sfd.FilterIndex = (int)_default + 1;
            // With a null fwe no name is preset, unlike ChooseOutputFile, which falls back to
            // "Cloud".
            if (fwe != null)
            {
                sfd.FileName = fwe;
            }
            sfd.AddExtension = true;
            if (sfd.ShowDialog() != DialogResult.OK)
                return null;
            // The import index is cast as it stands. For example, picking the fifth entry, *.vx,
            // gives the value 4.
            _default = (PtsExportFormat)(sfd.FilterIndex - 1);
            string ss = sfd.FileName;
            return ss;
        }
        
        /// <summary>
        /// Used for XYZ output. It writes the three coordinates with six decimals, separated by
        /// single spaces, with one point per LF-terminated line.
        /// </summary>
        public static void XYZVertex(System.IO.StreamWriter tw, ref FPoint p)
        {
            tw.Write(InvDouble.toString(p.X, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Y, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Z, "F6"));
            tw.Write('\n');
        }
        /// <summary>
        /// Same as XYZVertex, but lines end with CRLF instead of LF.
        /// </summary>
        public static void XYZTVertex (System.IO.StreamWriter tw, ref FPoint p)
        {
            tw.Write(InvDouble.toString(p.X, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Y, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Z, "F6"));
            tw.Write("\r\n");
        }
        /// <summary>
        /// Used for PTS output. After the coordinates it writes a single signed amplitude field and
        /// ends the line with CRLF.
        /// </summary>
        public static void XYZAVertex(System.IO.StreamWriter tw, ref FPointA pA)
        {
            FPoint p = pA.Point;
            tw.Write(InvDouble.toString(p.X, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Y, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Z, "F6"));
            tw.Write(' ');
            // The amplitude is divided by 5 and shifted to be signed, then clamped to a 12-bit
            // range. For example, A 20000 gives 4000-2048 = 1952.
            short ss = (short)(pA.A / 5 - 2048);
            if (ss > 2047)
            {
                ss = 2047;
            }
            else if (ss < -2048)
            {
                ss = -2048;
            }
            tw.Write(ss.ToString());
            tw.Write("\r\n");
        }
		/// <summary>
		/// Used for MNS output, with the amplitude already shifted down in ExportTransformed. The
		/// grey is truncated, not rounded: for example, A 10000 gives 255*0.5 = 127.5, which is
		/// written as 127.
		/// </summary>
		public static void MNSVertex(System.IO.StreamWriter tw, ref FPointA pA)
		{
			FPoint p = pA.Point;
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
            // An amplitude of 20000 or more saturates to a 255 grey.
            byte ub = (byte)(255.0 * Math.Min(1.0, pA.A / 20000.0));
			string scl = ub.ToString ();
			tw.Write(scl);
			tw.Write("\r\n");
		}

        /// <summary>
        /// Every line gets six fields. Points that carry colour write their R, G and B as integers,
        /// and the rest repeat the amplitude grey three times. For example, A 5000 gives 255*0.25 =
        /// 63.75, written as 63 63 63.
        /// </summary>
        public static void XYZRGBVertex(System.IO.StreamWriter tw, ref FPointA pA)
        {
            FPoint p = pA.Point;
            tw.Write(InvDouble.toString(p.X,"F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Y, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Z, "F6"));
            tw.Write(' ');
			if (pA.HasRGB)
			{
				tw.Write ((int)pA.R);
				tw.Write (' ');
				tw.Write ((int)pA.G);
				tw.Write (' ');
				tw.Write ((int)pA.B);
			}
			else
			{
                byte ub = (byte)(255.0 * Math.Min(1.0, pA.A / 20000.0));
                string scl = ub.ToString();
				tw.Write(scl);
				tw.Write(' ');
				tw.Write(scl);
				tw.Write(' ');
				tw.Write(scl);
			}
			tw.Write("\r\n");
        }
        /// <summary>
        /// Used for VX output. The grey is a 0..1 float written with invariant culture, three times
        /// as R, G and B. For example, A 5000 gives 0.25.
        /// </summary>
        public static void VXVertex(System.IO.StreamWriter tw, ref FPointA pA)
        {
            FPoint p = pA.Point;
            tw.Write(InvDouble.toString(p.X, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Y, "F6"));
            tw.Write(' ');
            tw.Write(InvDouble.toString(p.Z, "F6"));
            tw.Write(' ');
			float scl = (float)(Math.Min (pA.A / 20000.0, 1.0));
			string sc = scl.ToString (System.Globalization.CultureInfo.InvariantCulture);
			tw.Write(sc);
			tw.Write(' ');
			tw.Write(sc);
			tw.Write(' ');
			tw.Write (sc);
            tw.Write("\r\n");
        }


        /// <summary>
        /// These are DXF group-code pairs: code 8 is the layer, 10/20/30 are X/Y/Z, and flag 70=8
        /// marks a 3D polyline.
        /// </summary>
        public static void plineStart(System.IO.StreamWriter tw)
        {
            // Group 66 with value 1 signals that VERTEX entities follow, up to the SEQEND written
            // by plineEnd.
            tw.Write("0\nPOLYLINE\n");
            tw.Write("8\n0\n");
            tw.Write("66\n1\n");
            tw.Write("10\n0.0\n");
            tw.Write("20\n0.0\n");
            tw.Write("30\n0.0\n");
            tw.Write("70\n8\n");
        }
        /// <summary>
        /// Ends the polyline sequence that plineStart opened, on layer 0.
        /// </summary>
        public static void plineEnd(System.IO.StreamWriter tw)
        {
            tw.Write("0\nSEQEND\n");
            tw.Write("8\n0\n");
        }
        /// <summary>
        /// Writes SEQEND with no layer group, unlike plineEnd.
        /// </summary>
        public static void pointsEnd(System.IO.StreamWriter tw)
        {
            tw.Write("0\nSEQEND\n");
        }

        /// <summary>
        /// Writes one polyline vertex on layer 0. Its flag 70=32 marks it as a vertex of a 3D
        /// polyline, matching the 70=8 in plineStart.
        /// </summary>
        public static void plineVertex(System.IO.StreamWriter tw, ref FPoint pt)
        {
            tw.Write("0\nVERTEX\n");
            tw.Write("8\n0\n");
            tw.Write("10\n{0}\n", InvDouble.toString(pt.X, "F6"));
            tw.Write("20\n{0}\n", InvDouble.toString(pt.Y, "F6"));
            tw.Write("30\n{0}\n", InvDouble.toString(pt.Z, "F6"));
            tw.Write("70\n32\n");
        }
        /// <summary>
        /// Writes a stand-alone POINT entity on layer 1. For DXF output, ExportTransformed places
        /// these inside the ENTITIES section it opens before the loop and closes after it.
        /// </summary>
        public static void pointVertex(System.IO.StreamWriter tw, ref FPoint pt)
        {
            tw.Write("0\nPOINT\n");
            tw.Write("8\n1\n");
            tw.Write("10\n{0}\n", InvDouble.toString(pt.X, "F6"));
            tw.Write("20\n{0}\n", InvDouble.toString(pt.Y, "F6"));
            tw.Write("30\n{0}\n", InvDouble.toString(pt.Z, "F6"));
        }
        /// <summary>
        /// Writes the three coordinates and then the amplitude grey, as a 0..1 float, three times
        /// in place of R, G and B. For example, A 20000 or more gives 1.0.
        /// </summary>
        public static void GPDVertex(System.IO.BinaryWriter bw, ref FPointA pA)
        {
            bw.Write(pA.X);
            bw.Write(pA.Y);
            bw.Write(pA.Z);
            float a = (float)Math.Min (pA.A / 20000.0, 1.0);
            bw.Write (a);
            bw.Write (a);
            bw.Write (a);
        }

        /// <summary>
        /// Reads only the 7-int header and returns the point count stored in the fourth int. A
        /// missing file gives 0 and a bad signature throws.
        /// </summary>
        public static int NumPts(string sPTB)
        {        
            if (!File.Exists(sPTB))
            {
                return 0;
            }
            FileStream fs = new FileStream(sPTB, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader br = new BinaryReader(fs);
            const int Nh = 7;
            int[] amlh = new int[Nh];
            int k;
            for (k = 0; k < Nh; k++)
            {
                amlh[k] = br.ReadInt32();
            }
            int n0 = amlh[0];
            // Only the low three bytes hold the signature, so the top byte is masked off before
            // the compare.
            n0 &= 0xFFFFFF;
            if (n0 != 0x425450 || amlh[1] != 0 || amlh[2] != 0x08 || amlh[5] != 1)
            {
                throw new Exception("PTB header corrupted");
            }
            // The count is taken from the fourth int only after the signature and the other three
            // fields (0, 8 and 1) have matched.
            int n = amlh[3];
            br.Close();
            fs.Close();
            return n;
        }

        /// <summary>
        /// Returns UNKNOWN for any extension not listed, including an empty one.
        /// </summary>
        public static PtsExportFormat FormatFromFileName(string fileName)
        {
            // Matching is case-insensitive, and only on the final extension.
            string extn = Path.GetExtension(fileName).ToLower();
            PtsExportFormat expn = PtsExportFormat.UNKNOWN;

			if (extn == m_sptb)
			{
				expn = PtsExportFormat.PTB;
			}
			else if (extn == m_sxyz)
			{
				expn = PtsExportFormat.XYZ;
			}
            else if (extn == m_sxyzt)
            {
                expn = PtsExportFormat.XYZT;
            }
			else if (extn == m_smns)
			{
				expn = PtsExportFormat.MNS;
			}
			else if (extn == m_sxyzrgb)
			{
				expn = PtsExportFormat.XYZRGB;
			}
            else if (extn == m_svx)
            {
                expn = PtsExportFormat.VX;
            }
            else if (extn == m_sdxf)
            {
                expn = PtsExportFormat.DXF;
            }
            else if (extn == m_spts)
            { 
                expn = PtsExportFormat.PTS;
            }
            else if (extn == m_spld)
            {
                expn = PtsExportFormat.PLD;
            }
            else if (extn == m_sptx)
            {
                expn = PtsExportFormat.PTX;
            }
            else if (extn == m_sbtx)
            {
                expn = PtsExportFormat.BTX;
            }
            else if (extn == m_sbtxv2.ToLower())
            {
                expn = PtsExportFormat.BTXV2;
            }
            else if (extn == m_spif)
            {
                expn = PtsExportFormat.PIF;
            }
			else if (extn == m_sspt)
			{
				expn = PtsExportFormat.SPT;
			}
            else if (extn == m_sgpd)
            {
                expn = PtsExportFormat.GPD;
            }
            else
            {
				// The mismatch is only logged, not thrown, so every caller has to test the result
				// for UNKNOWN itself.
				LogWin.Default.Log.WriteLine ("Bad export format: " + extn);
            }
            return expn;
        }

        /// <summary>
        /// Exports with a scale of 1.0, so coordinates keep the input's units.
        /// </summary>
        public static bool Export(string sPTB, string sExp)
        {
            return ExportScaled (sPTB, sExp, 1.0);
        }
		/// <summary>
		/// Returns false, with a log line, for a missing input, an unknown output or input
		/// extension, or a format with no reader. Otherwise it returns what the export itself
		/// reports.
		/// </summary>
		public static bool ExportScaled (string sPTB, string sExp, double scale)
        {
            ILogWin iLw = LogWin.Default;
            if (!File.Exists(sPTB))
            {
                iLw.Log.WriteLine("Wrong input file: " + sPTB);
                return false;
            }
            PtsExportFormat format = FormatFromFileName(sExp);
            if (format == PtsExportFormat.UNKNOWN)
            {
                iLw.Log.WriteLine("Unknown ouput file: " + sExp);
                return false;
            }
            // The input's format must be recognised too, because it chooses which reader Ver3AEnum
            // creates.
            PtsExportFormat format1 = FormatFromFileName(sPTB);
            if (format1 == PtsExportFormat.UNKNOWN)
            {
				iLw.Log.WriteLine ("Unknown input file: " + sPTB);
                return false;
            }

            // PTB to PTB is a straight copy, so the scale is not applied in that case.
            if (format1 == PtsExportFormat.PTB && format == PtsExportFormat.PTB)
            {
                File.Copy(sPTB, sExp, true);
                return true;
			}
            IVertexEnumerator ive = null;
			// Ver3AEnum returns null when it has no reader for the given format, and that case is
			// handled just below.
			ive = Ver3AEnum.CreateInstance (sPTB, format1, 1.0, 0.0);
            if (ive == null)
            {
				iLw.Log.WriteLine ("Input file reader not implemented: " + sPTB);
				return false;
			}
            // The scale is passed on, but the reader itself was created with 1.0.
            return Export(ive, sExp, null, scale);
        }
        /// <summary>
        /// Uses a scale of 1.0 and passes a null matrix array.
        /// </summary>
        public static bool Export(IVertexEnumerator ive, string sExp)
        {
			return Export(ive, sExp, null , 1.0);
		}

        /// <summary>
        /// Forwards every argument unchanged. _bmp supplies a colour for each point, and _bUseG is
        /// handed to SetColor as its _useA flag.
        /// </summary>
        public static bool Export(IVertexEnumerator ive, string sExp, Matr mtr, double scl,
            melvania.lib.Interfaces.FGetColor _bmp, bool _bUseG)
        {
            return ExportTransformed(ive, sExp, mtr, scl, _bmp, _bUseG);
        }

        /// <summary>
        /// Passes no colour source, so amplitude and RGB come from the input only.
        /// </summary>
        public static bool Export(IVertexEnumerator ive, string sExp, double[,] _matr, double scl)
        {
            return ExportTransformed(ive, sExp, new norlania.lib.math.geom.Matr (_matr), scl, null,  false);
        }
        /// <summary>
        /// Sets _pta's colour from _bmp at the point's own coordinates. The amplitude is expected
        /// to be shifted down already, so for example A 10000 gives 10000*255/20000 = 127 in
        /// integer arithmetic. If the lookup returns red 200 and _useA is set, the point becomes
        /// RGB(200, 127, 0).
        /// </summary>
        public static void SetColor(ref FPointA _pta, melvania.lib.Interfaces.FGetColor _bmp, bool _useA)
        {
            VD3 p = new VD3 (_pta.X, _pta.Y, _pta.Z);
            bool isOk;
            Color c = _bmp.Invoke(p, out isOk);
            // Amplitude is scaled to 0..255, with 20000 as full scale. When the lookup fails, a
            // grey of that level is used.
            int amp = Math.Max (0, Math.Min (_pta.A * 255 / 20000, 0xFF));
            if (!isOk)
            {
                c = Color.FromArgb(amp, amp, amp);
            }
            if (_useA)
            {
                // With _useA, the amplitude goes in the G channel and B is 0.
                _pta.SetRGB(c.R, (byte)amp, 0);
            }
            else
                _pta.SetRGB(c.R, c.G, c.B);
        }
        
        /// <summary>
        /// Returns true when the export finishes, and for PTX, which writes nothing. It returns
        /// false for formats it won't write, or when an exception is caught during writing.
        /// </summary>
        public static bool ExportTransformed(IVertexEnumerator ive, string sExp, Matr mtr, double scale,
            melvania.lib.Interfaces.FGetColor _bmp, bool _bUseG)
        {
            // mtr must be non-null, because IsIdentity is called on it without a check.
            bool bTransformed = !mtr.IsIdentity ();
            string sext = Path.GetExtension(sExp).ToLower();
            ILogWin iLw = LogWin.Default;
            PtsExportFormat expn = FormatFromFileName(sExp);
            // BTX, BTXV2 and PIF are read but not written here.
            if (expn == PtsExportFormat.UNKNOWN || expn == PtsExportFormat.BTX || expn == PtsExportFormat.BTXV2 || expn == PtsExportFormat.PIF)
            {
                return false;
            }
            // PTX output writes nothing but still reports success.
            if (expn == PtsExportFormat.PTX)
			{
                return true;
            }
            if (expn == PtsExportFormat.PLD)
            {
                {
                    double hres = 2;
                    double hom = 1E6;    // 1 Mkm
                    // The second argument is 15 with RGB and 12 without; it depends only on
                    // whether the input has RGB.
                    pts2pld.PointsFragI pfri = new pts2pld.PointsFragI(ive, ive.HasRGB ? 15 : 12, 0 );
                    // PLD returns before the progress display is touched, since PointsFragI reads
                    // the whole enumerator and writes the file on its own.
                    pfri.ConvertAndSave(sExp, hres, hom);
                    return true;
                }

            }
            StreamWriter tw = null;
            BinaryWriter bw = null;
            bool bok = true;
            // The caller's progress maximum is saved here and restored after the loop, whether the
            // export succeeds or fails.
            int pmOld = iLw.ProgressMax;
            int nPointsTotal = ive.Count;
            iLw.ProgressMax = 100;
            iLw.SetProgress (0);
            norlania.lib.math.io.PTBFileSave ptb = null;
            // Colour comes either from the input or from _bmp. This flag chooses a colour PTB file
            // and makes PTB and SPT store RGB rather than amplitude.
            bool bRgb = ive.HasRGB || _bmp != null;
            try
            {
                switch (expn)
                {
                    // Text formats open a writer here, so the header cases below can rely on tw.
                    // GPD closes it again and opens a binary writer on the same path.
                    default:
                        // The writer is opened with append set to false, so any existing file at
                        // sExp is overwritten.
                        tw = new System.IO.StreamWriter(sExp, false);
                        break;
                    case PtsExportFormat.PTB:
                    case PtsExportFormat.SPT:
                        break;
                }
                switch (expn)
                {
                    case PtsExportFormat.PTB:
                        ptb = new norlania.lib.math.io.PTBFileSave(sExp, 100, bRgb);
                        break;
                    case PtsExportFormat.SPT:
                        ptb = new norlania.lib.math.io.PTBFileSave(sExp, true);
                        break;
                    case PtsExportFormat.MNS:
                    case PtsExportFormat.PTS:
                        // MNS and PTS start with the total from ive.Count, written before any
                        // point. The number of points the enumerator yields must therefore match
                        // it.
                        tw.Write(nPointsTotal.ToString());
                        tw.Write("\r\n");
                        break;
                    case PtsExportFormat.XYZT:
                        tw.NewLine = "\r\n";
                        break;
                    case PtsExportFormat.DXF:
                        // Group 999 is a DXF comment line. The ENTITIES section opened next is
                        // closed after the loop with ENDSEC and EOF.
                        tw.Write("999\nCreated by " + 
                            Path.GetFileNameWithoutExtension(Application.ExecutablePath) +
                            "\n");
                        tw.Write("0\nSECTION\n");
                        tw.Write("2\nENTITIES\n");
                        break;
                    case PtsExportFormat.VX:
                        tw.WriteLine("# Geomagic Studio format");
                        tw.WriteLine("# New Model");
                        break;
                    case PtsExportFormat.GPD:
                        tw.Close();
                        tw = null;
                        bw = new BinaryWriter(new System.IO.FileStream(sExp, System.IO.FileMode.Create));
                        bw.Write (0x445047);    // magic number "GPD"
                        bw.Write ((short)1);    // lens number
                        bw.Write (nPointsTotal);   // points number
                        bw.Write ((byte)1);    // xyz is volume
                        bw.Write ((byte)0);
                        bw.Write ((byte)0);
                        // Pads the GPD header out to 32 bytes; 13 bytes are written above.
                        for (int n = 13; n < 32; n++)
                        {
                            bw.Write ((byte)0);
                        }
                        break;
                }
                int ns = 0;
                FPointA pa;
                FPoint p;
                // Reset restarts the enumerator, so every point is written even if the caller has
                // already walked through it.
                ive.Reset ();
                while (ive.MoveNext ())
                {
                    ns++;
                    object o = ive.Current;
                    if (o is FPointA)
                    {
                        pa = (FPointA)o;
                    }
                    else
                    {
                        p = (FPoint)o;
                        // Plain points get a fixed amplitude of 10000, stored in the high 16 bits
                        // to match enumerated FPointA values.
                        pa = new FPointA (p.X, p.Y, p.Z, 65536 * 10000);
                    }
                    // Amplitude is brought down to its low range before colouring and for text
                    // outputs; PTB with RGB input keeps the raw packed value.
                    if (_bmp != null || (expn != PtsExportFormat.PTB && !ive.HasRGB))
                    {
                        pa.A >>= 16;
                    }
                    // Colouring is done on the input's own coordinates; the matrix (in the input's
                    // units) and then the scale are applied after this.
                    if (_bmp != null)
                    {
                        SetColor(ref pa, _bmp, _bUseG);
                    }
                    // The matrix is applied only when it is not the identity, which skips the VD3
                    // round trip for plain exports.
                    if (bTransformed)
                    {
                        VD3 vd = new VD3(pa.X, pa.Y, pa.Z);
                        vd = mtr.Apply(ref vd);
                        pa.X = (float)vd.X;
                        pa.Y = (float)vd.Y;
                        pa.Z = (float)vd.Z;
                    }
                    // The scale is applied after the matrix, so any translation in the matrix is
                    // scaled too. For example, a shift of 5 with a scale of 0.001 ends up as
                    // 0.005.
                    pa.X *= (float)scale;
                    pa.Y *= (float)scale;
                    pa.Z *= (float)scale;
                    switch (expn)
                    {
                        case PtsExportFormat.MNS:
                            MNSVertex(tw, ref pa);
                            break;
                        case PtsExportFormat.XYZRGB:
                            XYZRGBVertex(tw, ref pa);
                            break;
                        case PtsExportFormat.VX:
                            VXVertex(tw, ref pa);
                            break;
                        case PtsExportFormat.PTS:
                            XYZAVertex(tw, ref pa);
                            break;
                        case PtsExportFormat.XYZ:
                            XYZVertex(tw, ref pa.Point);
                            break;
                        case PtsExportFormat.XYZT:
                            XYZTVertex(tw, ref pa.Point);
                            break;
                        case PtsExportFormat.PTB:
						case PtsExportFormat.SPT :
							// Without a colour source, PTB output gets the unshifted amplitude.
							// SPT from input without RGB gets the shifted value, because only PTB
							// is exempt from the shift.
							ptb.AddPoint (pa.X, pa.Y, pa.Z, bRgb ? pa.RGB :  pa.A);
                            break;
                        case PtsExportFormat.DXF:
                            pointVertex(tw, ref pa.Point);
                            break;
                        case PtsExportFormat.GPD:
                            GPDVertex(bw, ref pa);
                            break;
                    }
                    // Progress is updated every 1000 points.
                    if (ns % 1000 == 0)
                    {
                        // Progress is reported as ns out of the total from ive.Count, on the
                        // 0..100 scale set before the loop.
                        LogWin.SetProgressAndStatus(ns, nPointsTotal, "Converting PTB");
                    }
                }
                if (expn == PtsExportFormat.PTB || expn == PtsExportFormat.SPT)
                {
                    ptb.Close();
                }
                if (expn == PtsExportFormat.DXF)
                {
                    // These close the ENTITIES section and end the DXF file. They are written only
                    // if the loop finished without an exception.
                    tw.Write("0\nENDSEC\n");
                    tw.Write("0\nEOF\n");
                }

            }
            catch (Exception ee)
            {
                bok = false;
                LogWin.TraceErrorEx(ee);
            }
            // Writers are closed even after a failure, so a partial file remains on disk.
            iLw.SetProgress(0);
            iLw.SetText("Ready");
            iLw.ProgressMax = pmOld;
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
            return bok;
        }
        /// <summary>
        /// Always writes PTB with RGB, whatever the extension of sExp, and takes each point's
        /// colour from i2.
        /// </summary>
        public static bool ExportWithRGB(IVertexEnumerator ive, string sExp, IPoint2ARGB i2)
        {
            ILogWin iLw = LogWin.Default;
            bool bok = true;
            int pmOld = iLw.ProgressMax;
            int nPointsTotal = ive.Count;
            iLw.ProgressMax = 100;
            iLw.SetProgress(0);
            norlania.lib.math.io.PTBFileSave ptb = null;
            try
            {
				ptb = new norlania.lib.math.io.PTBFileSave(sExp, 100, true);
                int ns = 0;
                ive.Reset();
                VD3 q;
                // One VD3 is reused for every lookup, and its coordinates are overwritten before
                // each GetARGB call.
                q = default(VD3);
                while (ive.MoveNext())
                {
                    ns++;
                    object o = ive.Current;
                    FPointA pA;
                    if (o is FPointA)
                    {
                        pA = (FPointA)o;
                        q.X = pA.X; q.Y = pA.Y; q.Z = pA.Z;
                        // The colour lookup uses the input coordinates as they are, with no matrix
                        // or scale, because this path applies neither.
                        int argb = i2.GetARGB(ref q);
                        // The original amplitude is dropped and the ARGB value takes its place.
                        pA = new FPointA (pA.X, pA.Y, pA.Z, argb);
                    }
                    else
                    {
                        FPoint p1 = (FPoint)o;
                        q.X = p1.X; q.Y = p1.Y; q.Z = p1.Z;
                        int argb = i2.GetARGB(ref q);
                        pA = new FPointA (p1.X, p1.Y, p1.Z, argb);
                    }
					// The point's RGB, taken from the ARGB value it was built with, is stored
					// instead of an amplitude.
					ptb.AddPoint (pA.X, pA.Y, pA.Z, pA.RGB);
                    if (ns % 1000 == 0)
                    {
                        LogWin.SetProgressAndStatus(ns, nPointsTotal, "Converting PTB");
                    }
                }

            }
            catch (Exception ee)
            {
                bok = false;
                LogWin.TraceErrorEx(ee);
            }
            iLw.SetProgress(0);
            iLw.SetText("Ready");
            iLw.ProgressMax = pmOld;
			// The PTB file is closed after the try, so it is finished even when a point fails
			// partway through.
			if (ptb != null)
			{
				ptb.Close ();
			}
			return bok;
		}
    }
}
