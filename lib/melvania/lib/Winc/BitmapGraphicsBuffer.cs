/*
 * A managed alternative to the DIB buffer, backed by a System.Drawing Bitmap instead of GDI
 * handles. RequestBuffer reuses the bitmap while the size is unchanged and otherwise creates a new
 * one filled black; PaintBuffer draws it with DrawImage, so RequestBuffer must have run first.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace melvania.lib.Winc {
    public class BitmapGraphicsBuffer : GraphicsBuffer {
        private int bufferWidth, bufferHeight;
        private Bitmap surface;
        private Graphics buffer;
	
        private void CleanNative() {
            if(buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
            if(surface != null) {
                surface.Dispose();
                surface = null;
            }
        }

        public override Graphics RequestBuffer(Graphics dest, int width, int height) {
            // A same-size request returns the existing Graphics with its current contents, not
            // cleared.
            if(width == bufferWidth && height == bufferHeight && buffer != null) {
                return buffer;
            }

            // clean up existing resources
            CleanNative();

            // create new double buffering bitmap
            surface = new Bitmap(width, height);
            buffer = Graphics.FromImage((Image)surface);
            // fill black
            buffer.FillRectangle(new SolidBrush(Color.Black), 0, 0, width, height);

            bufferWidth = width;
            bufferHeight = height;
            return buffer;
        }

        /// <summary>
        /// Draws the whole bitmap with its top-left corner at x, y on dest.
        /// </summary>
        public override void PaintBuffer(Graphics dest, int x, int y) {
            dest.DrawImage(surface, x, y);
        }

        public override void Dispose() {
            CleanNative();
        }
    }
}
