/*
 * Scans a binary file made of sections, each an 8-byte header holding an int type and an int body
 * length, followed by the body. Three named values are collected from comment sections (type 0),
 * whose bodies are "name=value" text. PrvName and ScannerId are decoded as UTF-8 and PrvFile is
 * kept as raw bytes; other sections and names are skipped. Process returns false on any exception
 * or on a length that would not advance, and true once it reaches the end.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace melvania.lib.RelPRV
{
    public class ZendenixFromC3dHelper
    {
        public string PrvName = "";
        public byte[] PrvFile;
        public string ScannerId = "";
        private byte[] m_cmtsect;

        #region Process File
        public bool Process(string file_name)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                long fsz = fs.Length;
                long fpos = 0;
                byte[] hdr = new byte[8];
                // Stops once 8 bytes or fewer remain, so a trailing partial header is ignored.
                while (fpos < fsz - 8) // there are something more than section header
                {
                    fs.Seek(fpos, SeekOrigin.Begin);
                    fs.Read(hdr, 0, 8);

                    int SType, SLen;
                    unsafe
                    {
                        fixed (byte* p = hdr)
                        {
                            // The two ints are read through a pointer in the machine's byte order,
                            // which needs the assembly built with unsafe code enabled.
                            SType = *(int*)p;
                            SLen = *(int*)(p + 4);
                        }
                    }
                    // A length that runs past the end of the file is cut down to the bytes that
                    // remain.
                    SLen = (int)Math.Min(SLen, fsz - fpos - 8);
                    if (SLen + 8 <= 0) return false;
                    switch (SType)
                    {
                        case 0:
                            {
                                ProcessComment(fs, SLen);
                                break;
                            }
                    }
                    // The next header follows the body; a length of -8 or lower gives false above.
                    fpos += SLen + 8; // block length + header length
                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
        private void ProcessComment(FileStream fs, int len_sec)
        {
            int cmtlen;
            string name = ReadCommentName(fs, len_sec, out cmtlen);
            int n = name.Length;
            // With '=' at index n the value has len_sec - n - 1 bytes, so this skips empty values
            // and bodies with no '='. Example: "PrvName=Test" (12 bytes) gives n = 7, cmtlen = 8
            // and the value "Test".
            if (n >= len_sec - 1) return;
            switch (name)
            {
                case "PrvName":
                    {
                        this.PrvName = ReadCommentRest(fs, len_sec, cmtlen);
                        break;
                    }
                case "PrvFile":
                    {
                        this.PrvFile = ReadCommentRestBytes(fs, len_sec, cmtlen);
                        break;
                    }
                case "ScannerId":
                    {
                        this.ScannerId = ReadCommentRest(fs, len_sec, cmtlen);
                        break;
                    }
                default: break;
            }
        }
        private void ReadCommentSect(FileStream fs, int len_sec)
        {
            m_cmtsect = new byte[len_sec];
            fs.Read(m_cmtsect, 0, len_sec);
        }
        /// <summary>
        /// Reads the whole body into m_cmtsect, which the ReadCommentRest methods then slice. Each
        /// byte becomes one char, so names are read as single-byte text, and cmtlen ends one past
        /// the '='.
        /// </summary>
        private string ReadCommentName(FileStream fs, int len_sec, out int cmtlen)
        {
            cmtlen = 0;
            ReadCommentSect(fs, len_sec);
            string xnm = "";
            int i = 0;
            while (i < len_sec)
            {
                char c = (char)m_cmtsect[i++];
                if (c == '=') break;
                xnm += c;
            }
            cmtlen = i;
            return xnm;
        }
        private string ReadCommentRest(FileStream fs, int len_sec, int cmtlen)
        {
            byte[] byts = new byte[len_sec - cmtlen];
            int m = 0;
            for (int i = 0; i < len_sec - cmtlen; i++) byts[m++] = m_cmtsect[cmtlen + i];
            string stst = Encoding.UTF8.GetString(byts);
            return stst;
        }
        private byte[] ReadCommentRestBytes(FileStream fs, int len_sec, int cmtlen)
        {
            byte[] byts = new byte[len_sec - cmtlen];
            int m = 0;
            for (int i = 0; i < len_sec - cmtlen; i++) byts[m++] = m_cmtsect[cmtlen + i];
            return byts;
        }
        #endregion
    }
}
