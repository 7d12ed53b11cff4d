/*
 * Provides a text writer that shows each WriteLine(string) call as a modal message box, and
 * VsaTest installs it as the script output. That is the only write overload it overrides.
 */
using System.IO;
using System.Windows.Forms;
using System.Text;
using Microsoft.JScript;
using Microsoft.Vsa;

namespace melvania.jsc.JSTools {
    public class MyPrinter : TextWriter {
        public MyPrinter() { }

        public override Encoding Encoding {
            get { return Encoding.ASCII; }
        }

        public override void WriteLine(string s) {
           MessageBox.Show( s, "VsaTest print" );
        }
    }
}
