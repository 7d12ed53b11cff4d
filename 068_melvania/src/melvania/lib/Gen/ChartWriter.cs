/*
 * Writes a binary chart file made of a fixed 32-byte header, then section records from AddSection
 * and float values from Write. The quantum, length and section-count header fields are patched in
 * place by seeking back, so the section count is correct only after Close runs.
 */
using System.IO;

namespace melvania.lib.Gen {
    public class ChartWriter {
        BinaryWriter bw;
        public float quant;
        public string tunit;
        public int len;
        public int ns;
        public ChartWriter(string path, string un, float qnt, int tlen) {
            FileStream fs = new FileStream( path, FileMode.Create);
            bw = new BinaryWriter(fs);
            tunit = un;
            quant = qnt;
            len = tlen;
            WriteHeader();
        }
        public ChartWriter(string path) : this( path, "mcs", 1, 0 ) {}
        ~ChartWriter() {
            try { Close(); } catch { }
        }
        public void Close() {
            if (bw == null) return;
            StoreNs();
            bw.Close();
            bw = null;
        }
        /// <summary>
        /// Emits exactly n bytes: up to n-1 characters, each cast to byte, then zero padding. A
        /// string of n or more characters is cut to n-1 characters plus a terminating zero.
        /// </summary>
        public void WriteStr(string s, int n) {
            int i;
            for (i = 0; i < n-1 && i < s.Length; i++)
                bw.Write((byte)s[i]);
            for (; i < n; i++)
                bw.Write((byte)0);
        }
        public void WriteHeader() {
            bw.Write(0x4200413);
            bw.Write(0x20000);
            WriteStr(tunit, 8);
            bw.Write(quant);
            bw.Write(len);
            // Offset 24 stays zero, and offset 28 holds the section count, which StoreNs fills in.
            bw.Write(0);
            bw.Write(0);
        }

        public void AddSection(int lpt, string name, string un) {
            ns++;
            bw.Write(lpt);
            WriteStr(name, 24);
            WriteStr(un, 8);
        }
        public void Write(float v) => bw.Write(v);
        public void StoreNs() {
            if (bw == null) return;
            bw.BaseStream.Seek(28, SeekOrigin.Begin);
            bw.Write(ns);
        }
        public void SetLength(int n) {
            len = n;
            // Saves and restores the position so that later data writing continues where it left
            // off.
            var l = bw.BaseStream.Position;
            bw.BaseStream.Seek(20, SeekOrigin.Begin);
            bw.Write(len);
            bw.BaseStream.Seek(l, SeekOrigin.Begin);
        }
        public void SetQuant(float q) {
            quant = q;
            var l = bw.BaseStream.Position;
            bw.BaseStream.Seek(16, SeekOrigin.Begin);
            bw.Write(quant);
            bw.BaseStream.Seek(l, SeekOrigin.Begin);
        }
    }
}
