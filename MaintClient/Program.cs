using System;
using System.Windows.Forms;

namespace MaintClient {
  static class Program {
    [STAThread]
    static void Main() {
      // Mono: a service call made on the window's thread could wait forever for the continuation
      // of its web request, posted back to that same thread; the calls need no such context.
      WindowsFormsSynchronizationContext.AutoInstall = false;
      Application.Run( new MainForm() );
    }
  }
}
