/*
 * Holds user-editable marker search settings in plain units. Category and Description attributes
 * let a property grid show them. MFMarkersOptions converts them into the scaled values it stores.
 */
using System.ComponentModel;
using System.Drawing.Text;

namespace norlania.lib.math.geom
{
	public class LibMarkersOptions
	{
		/// <summary>
		/// MFMarkersOptions multiplies RMin and RMax by 1000 when converting.
		/// </summary>
		double m_RMin = 15.0;
		[Category("Common parameters"), Description("Minimal radius, mm")]
		public double RMin
		{get { return m_RMin; } set { m_RMin = value; }}

		double m_RMax = 250.0;
		[Category("Common parameters"), Description("Maximal radius, mm")]
		public double RMax
		{get { return m_RMax; } set { m_RMax = value; }}

		double m_RectQLim = 0.66;
		[Category("Common parameters"), Description("Quality Limit for rectangles")]
		public double RectQLim
		{get { return m_RectQLim; } set { m_RectQLim = value; }}

		double m_SphQLim = 0.05;
		[Category("Common parameters"), Description("Quality Limit for spheres")]
		public double SphQLim
		{get { return m_SphQLim; } set { m_SphQLim = value; }}

		double m_CircQLim = 0.05;
		[Category("Common parameters"), Description("Quality Limit for circles")]
		public double CircQLim
		{get { return m_CircQLim; } set { m_CircQLim = value; }}

		/// <summary>
		/// Multiplied by 745654.0444444445 and truncated to int on conversion, so the default 1.0
		/// becomes 745654.
		/// </summary>
		double m_SSize = 1.0;
		[Category("Common parameters"), Description("Area size for marker search, deg")]
		public double SSize
		{get { return m_SSize; } set { m_SSize = value; }}

		/// <summary>
		/// Browsable(false) hides the three search flags from a property grid, so only code can set
		/// them. All three default to false, unlike the SearchRect default in MFMarkersOptions.
		/// </summary>
		bool m_SearchRect = false;
		[Category("Common parameters"), Description("Automatic search of rectangles"), Browsable(false)]
		public bool SearchRect
		{get { return m_SearchRect; } set { m_SearchRect = value; }}

		bool m_SearchSph = false;
		[Category("Common parameters"), Description("Automatic search of spheres"), Browsable(false)]
		public bool SearchSph
		{get { return m_SearchSph; } set { m_SearchSph = value; }}

		bool m_SearchCircle = false;
		[Category("Common parameters"), Description("Automatic search of circles"), Browsable(false)]
		public bool SearchCircle
		{get { return m_SearchCircle; } set { m_SearchCircle = value; }}

		/// <summary>
		/// The defaults cover the whole non-negative int range. Both distances are copied unchanged
		/// into MFMarkersOptions.
		/// </summary>
		int m_MarkersMaxDist = int.MaxValue;
		[Category("Common parameters"), Description("Maximal search distance"), Browsable(true)]
		public int MarkersMaxDist
		{get { return m_MarkersMaxDist; } set { m_MarkersMaxDist = value; }}

		int m_MarkersMinDist = 0;
		[Category("Common parameters"), Description("Minimal search distance"), Browsable(true)]
		public int MarkersMinDist
		{get { return m_MarkersMinDist; } set { m_MarkersMinDist = value; }}    

		int m_Threshold = 1000;
		[Category("Common parameters"), Description("Circular marker amplitude threshold")]
		public int Threshold
		{get { return m_Threshold; } set { m_Threshold = value; }}
	}
}
