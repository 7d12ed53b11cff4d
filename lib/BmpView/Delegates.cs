/*
 * Declares the callback signatures used by the view controls for scrolling, zoom, brightness,
 * background erasing, size-move, capture loss, context menus and coordinate info, plus an internal
 * enum of Win32 message codes.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BmpView
{
	public delegate void ScrollHandler(Control ob, Point pt);
	public delegate void ZoomSizeChangedHandler(Control ob);
	public delegate bool EraseBackGroundHandler();
	public delegate bool SizeMoveHandler(bool enter);
	/// <summary>
	/// Each value is the standard Win32 identifier of the message with the same name.
	/// </summary>
	internal enum WndMsg
	{
		WM_CAPTURECHANGED = 0x0215,
		WM_ERASEBKGND = 0x0014,
		WM_ENTERSIZEMOVE = 0x0231,
		WM_EXITSIZEMOVE = 0x0232,
		WM_HSCROLL = 0x0114,
		WM_VSCROLL = 0x0115
	};

	public delegate void MoveFrameToolHandler(FrameTool fr);
	public delegate MenuItem ViewContextMenuHandler (Point pt);
	public delegate void CoordinatesValuesHandler(string info);
	public delegate void BitmapZoomHandler (double v);
	public delegate void BrightnessChangedHandler(bool pls);
	public delegate void CaptureLossH();



	public delegate string MoveInfoHandler(object mvo, Point bmpPt, string act);

}
