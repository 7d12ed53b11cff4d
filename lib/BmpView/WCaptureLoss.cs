using System;
using System.Windows.Forms;

namespace BmpView
{
	/// <summary>
	/// Listens to the messages of a view's window (AssignHandle): tells when the mouse capture is lost
	/// and lets the view take over the erasing of its background.
	/// </summary>
	public class WCaptureLoss : NativeWindow
	{
		public event CaptureLossH OnCaptureLoss;
		public event EraseBackGroundHandler OnEraseBackGround;

		protected override void WndProc(ref Message m)
		{
			switch ((WndMsg)m.Msg)
			{
				case WndMsg.WM_CAPTURECHANGED:
					if (OnCaptureLoss != null) OnCaptureLoss();
					break;
				case WndMsg.WM_ERASEBKGND:
					// the view paints its whole area itself: the erase is done
					if (OnEraseBackGround != null && OnEraseBackGround())
					{
						m.Result = (IntPtr)1;
						return;
					}
					break;
			}
			base.WndProc(ref m);
		}
	}
}
