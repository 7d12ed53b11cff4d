using System;
using System.Windows.Forms;
using melvania.lib.Gen;

namespace melvania.lib.Resources
{
	/// <summary>
	/// Working with resources as if from resource-dll
	/// </summary>
	public class GResW
	{
		/// <summary>
		/// This is created once, when the type is first used.
		/// </summary>
		static GRes m_gr = GRes.Inst (typeof(GResW));

		/// <summary>
		/// Get bitmap from stream loaded by stream name
		/// </summary>
		public static System.Drawing.Bitmap GetBitmap(GRes gr, string nam)
		{
			System.IO.Stream ios = gr.ResourceStream(nam);
			// A missing resource gives null instead of throwing. A GDI+ bitmap needs its source
			// stream open for as long as the bitmap lives.
			if (ios != null)
				return new System.Drawing.Bitmap(ios);
			return null;
		}

		/// <summary>
		/// Get icon from stream loaded by stream name
		/// </summary>
		public static System.Drawing.Icon GetIcon(GRes gr, string nam)
		{
			System.IO.Stream ios = gr.ResourceStream(nam);
			if (ios != null)
				return new System.Drawing.Icon(ios);
			return null;
		}

		/// <summary>
		/// Get cursor from stream loaded by stream name
		/// </summary>
		public static Cursor GetCursor(GRes gr, string nam)
		{
			System.IO.Stream ios = gr.ResourceStream(nam);
			if (ios != null)
				return new Cursor(ios);
			return null;
		}

		/// <summary>
		/// Get Image List from set of streams
		/// </summary>
		public static ImageList GetImageList(GRes gr, params string[] names)
		{
			// The caller owns the returned list and its images.
			ImageList m_ils = new ImageList();
			FillImageList(gr, m_ils, names);
			return m_ils;
		}

		/// <summary>
		/// fill Image List from set of bitmap names
		/// </summary>
		public static void FillImageList(GRes gr, ImageList res, params string[] names)
		{
			for (int i = 0; i < names.Length; i++)
			{
				System.Drawing.Bitmap bmp = GetBitmap(gr, names[i]);
				// The first missing name throws. Images added before it stay in the list.
				if (bmp == null)
					throw new ArgumentException("no Bitmap resource: " + names[i]);
				res.Images.Add(bmp);
			}
		}
	}
}
