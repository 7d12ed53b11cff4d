/*
 * Holds marker-search settings for display in a property grid. Category and Description label each
 * property, Browsable(false) hides the three search toggles, and the private fields below supply
 * the defaults. Values are in the units the descriptions give, and MFMarkersOptions converts them
 * into its own scaled form.
 */
using System.ComponentModel;

namespace norlania.lib.math.geom {
	public class LibMarkersOptions {
		[Category("Common parameters"), Description("Area size for marker search, deg")]
		public double	SSize {
			get {return m_SSize;}
			set {m_SSize = value;}
		}
		[Category("Common parameters"), Description("Minimal radius, mm")]
		public double	RMin {
			get {return m_RMin;}
			set {m_RMin	= value;}
		}
		[Category("Common parameters"), Description("Maximal radius, mm")]
		public double	RMax {
			get {return m_RMax;}
			set {m_RMax	= value;}
		}
		[Category("Common parameters"), Description("Quality Limit for rectangles")]
		public double	RectQLim {
			get {return m_RectQLim;}
			set {m_RectQLim	= value;}
		}
		[Category("Common parameters"), Description("Quality Limit for spheres")]
		public double	SphQLim {
			get {return m_SphQLim;}
			set {m_SphQLim	= value;}
		}
		[Category("Common parameters"), Description("Quality Limit for circles")]
		public double	CircQLim {
			get {return m_CircQLim;}
			set {m_CircQLim	= value;}
		}
		[Category("Common parameters"), Description("Automatic search of spheres"),
		Browsable(false)]
		public bool	SearchSph {
			get {return m_SearchSph;}
			set {m_SearchSph = value;}
		}
		[Category("Common parameters"), Description("Automatic search of rectangles"),
		Browsable(false)]
		public bool	SearchRect {
			get {return m_SearchRect;}
			set {m_SearchRect = value;}
		}
		[Category("Common parameters"), Description("Automatic search of circles"),
		Browsable(false)]
		public bool	SearchCircle {
			get {return m_SearchCircle;}
			set {m_SearchCircle = value;}
		}
		[Category("Common parameters"), Description("Maximal search distance"), Browsable(true)]
		public int MarkersMaxDist {
			get {return m_MarkersMaxDist;}
			set {m_MarkersMaxDist = value;}
		}
		[Category("Common parameters"), Description("Minimal search distance"), Browsable(true)]
		public int MarkersMinDist {
			get {return m_MarkersMinDist;}
			set {m_MarkersMinDist = value;}
		}
		[Category("Common parameters"), Description("Circular marker amplitude threshold")]
		public int	Threshold {
			get {return m_Threshold;}
			set {m_Threshold = value;}
		}

		/// <summary>
		/// Radii are in millimetres here; MFMarkersOptions multiplies them by 1000, so 15 becomes
		/// 15000.
		/// </summary>
		private double	m_RMin = 15;
		private double	m_RMax = 250;
		private double	m_RectQLim = 0.66;
		private double	m_SphQLim = 0.05;
		private double	m_CircQLim = 0.05;
		/// <summary>
		/// SSize is multiplied by the factor that DisplayString divides spherical X and Y by, then
		/// truncated, so 1.0 becomes 745654 in MFMarkersOptions.
		/// </summary>
		private double	m_SSize = 1.0;	// Degrees
		/// <summary>
		/// All three search flags start false, so a fresh instance converts to an MFMarkersOptions
		/// whose NeedSearch is false.
		/// </summary>
		private bool	m_SearchRect;
		private bool	m_SearchSph;
		private bool	m_SearchCircle;
		/// <summary>
		/// These defaults span the whole non-negative int range and pass unchanged into
		/// MFMarkersOptions.
		/// </summary>
		private int		m_MarkersMaxDist = int.MaxValue;
		private int		m_MarkersMinDist = 0;
		private int		m_Threshold = 1000;
	}

}
