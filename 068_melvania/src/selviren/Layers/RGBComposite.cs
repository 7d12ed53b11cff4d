/*
 * Stacks named layers, each with a value-to-color converter and a rank, and renders them into
 * bitmaps or single colors. The list stays sorted by ascending rank because the class compares its
 * own entries, so rendering paints higher ranks last. Entries with rank below 1 are left out of
 * the full image and of pixel colors. Lookups by name return the first match in that order. Static
 * helpers read color parameters from preferences and render one Mem array on its own.
 */
namespace melvania.lib.Layers
{
	using melvania.lib.Gen;
	using norlania.lib.math;
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;

	public partial class RGBComposite : IRGB, System.Collections.IComparer
	{
		public static int DefaultMaxAmpl = 20000;

		private int m_nx;
		private int m_ny;

		public static MEDTParams GetMEDTPars(string name)
		{
			MEDTParams res = new MEDTParams();
			string section = "ME_" + name + "_Values";
			melvania.lib.RSParm.IParams p = null;
			// Exceptions from the preferences lookup are swallowed, leaving p null so the defaults
			// below apply.
			try {
				if (melvania.lib.Winc.Preferences.Prefs != null)
					p = melvania.lib.Winc.Preferences.Prefs.GetSection(section);
			}
			catch (System.Exception) {
			}
			if (p != null) {
				string id = "ME_";
				res.MaxValue = p.GetInt(id + "MaxValue");
				res.MinValue = p.GetInt(id + "MinValue");
				res.DistStep = p.GetDouble(id + "Step");
				res.saturate = p.GetBool(id + "Saturate");
				res.period = p.GetBool(id + "Periodic");
				res.MinColor = Color.FromArgb(p.GetInt(id + "MinColor"));
				res.MaxColor = Color.FromArgb(p.GetInt(id + "MaxColor"));

			}
			else {
				// Defaults: range 0 to DefaultMaxAmpl, black to white, not periodic.
				res.MaxValue = DefaultMaxAmpl;
				res.MinValue = 0;
				res.MaxColor = Color.White;
				res.MinColor = Color.Black;
				res.period = false;
			}
			return res;
		}

		/// <summary>
		/// Wraps the array in a numeric layer at rank 1, inside a composite of the same size, and
		/// renders just that layer.
		/// </summary>
		public static Bitmap MakeBitmap(Mem bed, string Name)
		{
			LayerA a = new LayerA(bed, Name);
			RGBComposite r = new RGBComposite(bed.NX, bed.NY);
			MEDTParams pars = GetMEDTPars(Name);
			r.AddILayer(a, pars.GetColorConvertor(), 1);
			Bitmap bmp = r.GetLayerBitmap(Name);
			return bmp;
		}

		public Bitmap GetLayerBitmap(string name)
		{
			Rectangle rec_dst = new Rectangle(0, 0, NX, NY);
			PixelFormat pf = PixelFormat.Format24bppRgb;
			Bitmap bmp = new Bitmap(rec_dst.Width, rec_dst.Height, pf);
			Graphics g = Graphics.FromImage(bmp);
			Brush br = new SolidBrush(SystemColors.ControlDark);
			g.FillRectangle(br, rec_dst);
			br.Dispose();
			g.Dispose();
			// Draws only the first layer with that name, whatever its rank, at zoom 1 over a
			// ControlDark background; an unknown name gives a plain background.
			foreach (LCV lcv in m_layers) {
				if (lcv.Layer.Name != name)
					continue;
				DrawInBitmap(bmp, lcv.Layer.Array, lcv.Layer.BitMask, lcv.Color, rec_dst, 1);
				break;
			}
			return bmp;
		}

		private class LCV
		{
			public ILayer Layer;
			public IVal2Color Color;
			public int Rank;
			public LCV(ILayer layer, IVal2Color color, int rank)
			{
				Layer = layer;
				Color = color;
				Rank = rank;
			}
		}

		private ArrayList m_layers = new ArrayList();

		public RGBComposite(int nx, int ny)
		{
			m_nx = nx;
			m_ny = ny;
		}

		public void AddILayer(melvania.lib.Layers.ILayer l, IVal2Color c, int r)
		{
			m_layers.Add(new LCV(l, c, r));
			// ArrayList.Sort is not stable, so entries of equal rank may change order on each add.
			m_layers.Sort(this);
		}

		public ILayer GetILayer(string name)
		{
			foreach (LCV l in m_layers)
				if (l.Layer.Name == name)
					return l.Layer;
			return null;
		}

		public IVal2Color GetColorConvertor(string name)
		{
			foreach (LCV l in m_layers)
				if (l.Layer.Name == name)
					return l.Color;
			return null;
		}

		public int GetRank(string name)
		{
			foreach (LCV l in m_layers)
				if (l.Layer.Name == name)
					return l.Rank;
			return -1;
		}

		public void SetColorConvertor(string name, IVal2Color v)
		{
			foreach (LCV l in m_layers)
				if (l.Layer.Name == name) {
					// LayerImg layers keep their converter, and the call still stops at the first
					// name match.
					if (! (l.Layer is LayerImg))
						l.Color = v;
					return;
				}
		}

		public void SetRank(string name, int v)
		{
			foreach (LCV l in m_layers)
				if (l.Layer.Name == name) {
					l.Rank = v;
					m_layers.Sort(this);
					return;
				}
		}

		public string[] Masks
		{
			get {
				ArrayList res = new ArrayList();
				// LayerComposite and the other LayerBool subclasses count as masks too.
				foreach (LCV l in m_layers)
					if (l.Layer is LayerBool)
						res.Add(l.Layer.Name);
				return (String[])res.ToArray(typeof(String));

			}
		}


		public string[] BackGrounds
		{
			get {
				ArrayList res = new ArrayList();
				foreach (LCV l in m_layers)
					if (l.Layer is LayerA)
						res.Add(l.Layer.Name);
				return (String[])res.ToArray(typeof(String));

			}
		}

		public int NX { get { return m_nx; } }
		public int NY { get { return m_ny; } }

		Bitmap IRGB.GetImage()
		{
			Rectangle rec_dst = new Rectangle(0, 0, NX, NY);
			return ((IRGB)this).GetImage(rec_dst,1.0);
		}

		// compute the RGB value for a given data coordinate
		Color IRGB.GetColor(int x, int y)
		{
			byte R = 0;
			byte G = 0;
			byte B = 0;
			foreach (LCV lcv in m_layers) {
				// Only numeric layers of rank 1 or more contribute. Mask-only layers and zero
				// values are skipped and leave the color unchanged.
				if (lcv.Rank < 1)
					continue;
				Mem m = lcv.Layer.Array;
				if (m == null)
					continue;
				IVal2Color c = lcv.Color;
				double val = m.GetDouble(x, y);

				// Get the color
				if (val != 0.0) {
					Color color = c.Val2Col(val);
					double fa = color.A;
					// Blends over the result so far by the color's alpha: channel 200 at alpha 128
					// adds 100, and an earlier 100 keeps 100 * 127 / 255, which truncates to 149.
					double fd = (255.0 - fa) / 255.0;
					byte r1 = (byte)((double)color.R * fa / 255.0);
					byte g1 = (byte)((double)color.G * fa / 255.0);
					byte b1 = (byte)((double)color.B * fa / 255.0);
					B = (byte)((double)b1 + B * fd);
					G = (byte)((double)g1 + G * fd);
					R = (byte)((double)r1 + R * fd);
				}
			}
			return Color.FromArgb(R, G, B);
		}

		Bitmap IRGB.GetImage(Rectangle rec_dst, double zoom)
		{
			// Draws every layer of rank 1 or more in rank order over a ControlDark fill. The loop
			// runs over a copy of the list, so an AddILayer or SetRank made while drawing doesn't
			// invalidate it.
			PixelFormat pf = PixelFormat.Format32bppArgb;
			Bitmap bmp = new Bitmap(rec_dst.Width, rec_dst.Height, pf);
			Graphics g = Graphics.FromImage(bmp);
			Brush br = new SolidBrush(SystemColors.ControlDark);
			Rectangle recActual = new Rectangle(0, 0, rec_dst.Width, rec_dst.Height);
			g.FillRectangle(br, recActual);
			br.Dispose();
			g.Dispose();
			// draw the layers into the bitmap
			foreach (LCV lcv in m_layers.Clone() as ArrayList)
				if (lcv.Rank >= 1)
					DrawInBitmap(bmp, lcv.Layer.Array, lcv.Layer.BitMask, lcv.Color, rec_dst, zoom);
			return bmp;
		}

		int IComparer.Compare(object o1, object o2)
		{
			LCV l1 = (LCV)o1;
			LCV l2 = (LCV)o2;
			// Ascending rank order, so lower ranks come first and are painted under higher ones.
			if (l1.Rank > l2.Rank)
				return 1;
			else if (l1.Rank < l2.Rank)
				return -1;
			return 0;
		}
	}
}
