using System.Drawing;
using System.Drawing.Imaging;

namespace melvania.lib.Winc {
    /// <summary>
    /// Per-paint double buffer: the caller draws into Graphics, and Flush copies only the clip area
    /// to the original target.
    /// </summary>
    public class Canvas {
		// Set this to false if double buffering doesn't work properly
        public static bool Enable = true;

		// The underlying Graphics object
        public Graphics Graphics;
		// True if nothing is to be painted
        public bool Empty;

		// Old graphics context
        private Graphics Target;

		// The double buffering bitmap
        private Bitmap Bitmap;

		// The clip rectangle
        private Rectangle ClipRectangle = new Rectangle(0, 0, 0, 0);

		// Create new Canvas. Must be disposed after use
        public Canvas(Graphics gr, Rectangle clip) {
			// Store parameters
            Graphics = gr;
            // The clip rectangle sets both the bitmap size and where it is placed on the target
            // when flushed.
            ClipRectangle = clip;

			// Create double buffering bitmap and graphics context
            Target = Graphics;
            // When disabled, Graphics stays the caller's own context and drawing goes straight to
            // it.
            if (!Enable) return;
            // A zero-sized clip cannot back a Bitmap, so drawing stays on the target and Flush
            // does nothing.
            if (ClipRectangle.Width == 0 || ClipRectangle.Height == 0) {
                Empty = true;
                return;
            }
            Bitmap = new Bitmap(ClipRectangle.Width, ClipRectangle.Height, Target);
            Graphics = Graphics.FromImage(Bitmap);

			// Move rect to 0/0 and set clipping rectangle
            Graphics.TranslateTransform( -ClipRectangle.X, -ClipRectangle.Y);
            Graphics.SetClip(ClipRectangle);
        }

		// Flush everything to the screen
        public void Flush() {
            // Flush also releases the bitmap and its Graphics; without a Flush on that path they
            // are never disposed.
            if (!Enable || Empty || Target == null || Bitmap == null) return;
            Graphics.Dispose();

            // Copy bitmap to screen
			Target.DrawImageUnscaled(Bitmap, ClipRectangle.X, ClipRectangle.Y);
            Bitmap.Dispose();
        }
    }
}
