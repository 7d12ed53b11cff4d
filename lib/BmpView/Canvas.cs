/*
 * Double-buffers drawing for one clip rectangle: callers draw through Graphics onto an off-screen
 * bitmap, and Flush then copies it onto the original Graphics at the clip position.
 */
namespace BmpView
{
	using System.Drawing;

	public class Canvas
	{
		public Graphics Graphics;
		public bool Empty;

		private Graphics Target;
		private Bitmap Bitmap;
		private Rectangle ClipRectangle = new Rectangle(0,0,0,0);
		public Canvas(Graphics gr, Rectangle clip)
		{
			Graphics =gr;
			ClipRectangle = clip;
			Target = Graphics;
			// With Enable false or a zero-size clip, Graphics stays the target itself and Flush
			// does nothing.
			if (!Enable) return;
			if (ClipRectangle.Width==0 || ClipRectangle.Height==0)
			{
				Empty = true;
				return;
			}
			Bitmap = new Bitmap(ClipRectangle.Width, ClipRectangle.Height, Target);
			Graphics = Graphics.FromImage(Bitmap);
			Graphics.TranslateTransform(-ClipRectangle.X, -ClipRectangle.Y);
			Graphics.SetClip(ClipRectangle);
		}
		public void Flush()
		{
			if(!Enable || Empty || Target == null || Bitmap == null) return;
			Graphics.Dispose();
			Target.DrawImageUnscaled(Bitmap, ClipRectangle.X, ClipRectangle.Y);
			Bitmap.Dispose();
			Graphics = null;
			Bitmap = null;
		}
		public static bool Enable = true;
	}
}
