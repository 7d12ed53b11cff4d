using System;
using System.Windows.Forms;

namespace MaintClient {
  static class Program {
    [STAThread]
    static void Main() {
      Application.Run( new MainForm() );
    }
  }
}
