/*
 * Splits large point files into pieces named fo_000, fo_001 and so on, each holding at most nlim
 * records. SplitPts handles a text format of sections, each a count line followed by that many
 * lines, and SplitPtb a binary format of a seven-integer header followed by 12-byte records. Each
 * method reads its input once, front to back, and rewrites the count or header for every piece.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using norlania.lib.math;

namespace melvania.SdkEx.Processing {
    ///<summary>Utility class to split model files into pieces (for GPU)</summary>
    public class Split {
        ///<summary>Split pts text file. Split by section boundary</summary>
        public static void SplitPts(string fi, string fo, int nlim) {
            StreamReader sr = new StreamReader(fi);
            StreamWriter sw = null;
            int sc = 0;
            int lim = 0;
            while(true) {
                string _s = sr.ReadLine();
                if(_s == null)
                    break;
                List<int> vals = InvDouble.StringToIntList(_s, new char[]{' ', '\n'});
                // Each section must begin with a line holding exactly one integer; anything else
                // aborts the split.
                if(vals.Count != 1)
                    throw new Exception("Wrong pts format: missing section length");
                int sz = vals[0];
                while(true) {
                    if(sw == null) {
                        sw = new StreamWriter(string.Format("{0}_{1:D3}.pts", fo, sc++));
                        lim = 0;
                    }
                    // A section that does not fit is cut across files: with nlim 100, sections of
                    // 60 and 70 give file 000 with sections 60 and 40 and file 001 with 30. When
                    // the current file is full nl is 0, nothing is written and the file is closed.
                    int nl = Math.Min(sz, nlim-lim);
                    if(nl != 0) {
                        sw.WriteLine("{0}", nl);
                        for(int i = 0; i < nl; i++)
                            sw.WriteLine(sr.ReadLine());
                        sz -= nl;
                        lim += nl;
                    }
                    if(sz == 0)
                        break;
                    sw.Close();
                    sw = null;
                }
            }
            if(sw != null)
                sw.Close();
        }

        ///<summary>Split ptb binary file. Split by Triangle boundary</summary>
        public static void SplitPtb(string fi, string fo, int nlim) {
            FileStream fs = new FileStream(fi, FileMode.Open);
            BinaryReader rs = new BinaryReader(fs);
            int sc = 0;
            int[] hdr = new int[7];
            for(int i = 0; i < 7; i++) 
                hdr[i] = rs.ReadInt32();
            int _m1 = hdr[0] & 0xFFFFFF;
            // The low 24 bits of the first integer and fields 1, 2 and 5 must hold fixed values;
            // hdr[3] is the record count.
            if(_m1 != 0x425450 || hdr[1] != 0 || hdr[2] != 8 || hdr[5] != 1)
                throw new Exception("PTB header corrupted");
            int tt = hdr[3];
            byte[] data = new byte[nlim*12];
            for(int cc = 0; cc < tt; ) {
                int _c = Math.Min(nlim, tt-cc);
                // Every piece reuses the input header with the record count and byte length
                // (count*12) replaced.
                hdr[3] = _c;
                hdr[6] = _c*12;
                FileStream fo1 = new FileStream(string.Format("{0}_{1:D3}.ptb", fo, sc++), FileMode.Create);
                BinaryWriter wo = new BinaryWriter(fo1);
                for(int j = 0; j < 7; j++) 
                    wo.Write(hdr[j]);
                rs.Read(data, 0, 12*_c);
                wo.Write(data, 0, 12*_c);
                wo.Close();
                cc += _c;
            }
        }
    }
}
