using System;
using System.IO;

namespace melvania.lib.Gen
{
	public class ChartWriter
	{
		private BinaryWriter bw;
		public float quant;
		public string tunit;
		public int len;
		public int ns=0;
        /// <summary>
        /// FileMode.Create truncates an existing file.
        /// </summary>
        public ChartWriter(string path, string un, float qnt, int tlen)
		{
			// Create a file to write to.
			FileStream fs=new FileStream (path, FileMode.Create);
			// Closed only by Close, which the finalizer also calls: the stream's own finalizer
			// could otherwise close it first, before the section count is stored.
			GC.SuppressFinalize(fs);
			bw=new BinaryWriter(fs);
			tunit=un;
			quant=qnt;
			len=tlen;
			WriteHeader();
		}
		/// <summary>
		/// Defaults: unit "mcs", quant 1, length 0.
		/// </summary>
		public ChartWriter(string path):this(path,"mcs",1.0f,0)
		{
		}
        ~ChartWriter()
        {
            try { Close(); } catch { }
        }
        public void Close()
        {
            if (bw == null) return;
            StoreNs();
            bw.Close();
            bw = null;
        }

		//	write as an ASCIIZ n bytes.
		//!!! length doesn not count
		public void WriteStr(string s, int n)
		{
			// Writes exactly n bytes, at most n-1 characters, then zeros; each char keeps only its
			// low 8 bits. "volts" with n = 8 gives 5 bytes plus 3 zeros.
			int i=0;
			for(; i<n-1 && i<s.Length; i++)
				bw.Write((byte)s[i]);
			for(; i<n; i++)
				bw.Write((byte)0);
		}
        public void WriteHeader()
        {
            bw.Write(69207059);     //  интовый символьный заголовок
            //  cJDK-->4321, cJDS-->1234
            bw.Write(131072);       //  формат файла (версия)
            WriteStr(tunit,8);      //  пользовательская единица
            bw.Write(quant);        //  величина кванта в пользовательских единицах
            //  общее число пользовательских единиц
            bw.Write(len);
            bw.Write(0);            //  резерв
            bw.Write(0);            //  число секций (заполняется в StoreNs)
        }
        //  открыть секцию данных, lpt - ID структуры данных
        public void AddSection(int lpt, string name, string un)
        {
            // Each section header takes 4 + 24 + 8 = 36 bytes.
            ns++;
            bw.Write(lpt);
            WriteStr(name, 24);    //  дескриптор ID
            WriteStr(un, 8);       //  единица сигнала
        }
        public void Write(float v)
        {
            bw.Write(v);
        }
        public void StoreNs()
        {
            if (bw == null) return;
            // The position is not restored, so later writes land at offset 32.
            bw.BaseStream.Seek(28,SeekOrigin.Begin);
            bw.Write(ns);
        }
        public void SetLength(int n)
        {
            len = n;
            // The position is restored so that appended data continues where it left off.
            long pos = bw.BaseStream.Position;
            bw.BaseStream.Seek(20, SeekOrigin.Begin);
            bw.Write(len);
            bw.BaseStream.Seek(pos, SeekOrigin.Begin);
        }
        public void SetQuant(float q)
        {
            quant = q;
            long pos = bw.BaseStream.Position;
            bw.BaseStream.Seek(16, SeekOrigin.Begin);
            bw.Write(quant);
            bw.BaseStream.Seek(pos, SeekOrigin.Begin);
        }
	}
}
