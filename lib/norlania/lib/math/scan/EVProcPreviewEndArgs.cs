/*
 * Event arguments that carry a preview Bitmap together with its ScanRect converter.
 */
using System.Drawing;

namespace norlania.lib.math.scan
{
    using geom;

    public class EVProcPreviewEndArgs : System.EventArgs
    {
        public Bitmap Image;
        public ScanRect Converter;

        public EVProcPreviewEndArgs(Bitmap _bmp,ScanRect _conv)
        {
            Image = _bmp;
            Converter = _conv;
        }
    }
}
