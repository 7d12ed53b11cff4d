using System;
using System.Drawing;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.Layers;
using melvania.lib.MaskView;
using melvania.processing.mflib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.RSPShow
{
	/// <summary>
	/// A scan picture (RSPadCS) in the mask editor: the value beds named by the mask view settings
	/// are its backgrounds, coloured by their ranges, and the bit beds its masks (a mask bed the
	/// picture lacks is added empty); a layer is drawn while its rank is 1 or more. Points map to
	/// the picture through the grid's coordinates and the deflector given as ProjPoint.
	/// </summary>
	public class UVRSPShow : IMaskViewContent
	{
		RSPadCS m_rsc;
		MaskViewParams m_pars;
		RGBComposite m_rgb;
		string m_bg, m_bg2, m_mask;
		double m_uvScale;
		public IProjPoint ProjPoint;

		public UVRSPShow(RSPadCS rsc, MaskViewParams pars)
		{
			m_rsc = rsc;
			m_pars = pars;
			RSPadM rsp = rsc.RSP;
			m_rgb = new RGBComposite(rsp.Grid.NX, rsp.Grid.NY);
			foreach (MaskViewParamsBackgroundsBackground bg in pars.Backgrounds.Background)
			{
				Mem bed = rsp.GetBedArray(bg.BedName);
				if (bed != null)
					m_rgb.AddILayer(new LayerA(bed, bg.BedName), GetMEDTPars(bg).GetColorConvertor(), 0);
			}
			foreach (MaskViewParamsMasksMask m in pars.Masks.Mask)
			{
				if (rsp.GetBedBitMask(m.BedName) == null)
					rsp.AddBedB(m.BedName);
				m_rgb.AddILayer(new LayerBoolEditable(rsp.GetBedBitMask(m.BedName), m.BedName), new Val2ColorConst(Color.FromArgb(m.Color)), 0);
			}
			m_bg = pars.Backgrounds.BgLayer;
			m_bg2 = pars.Backgrounds.BgLayer2;
			m_mask = pars.Masks.ActiveMaskLayer;
			UpdateColors();
		}

		/// <summary>
		/// The colour range of a background as the view's colour model.
		/// </summary>
		public static MEDTParams GetMEDTPars(MaskViewParamsBackgroundsBackground bg)
		{
			MEDTParams p = new MEDTParams();
			p.MaxValue = bg.MaxValue;
			p.MinValue = bg.MinValue;
			p.DistStep = bg.Step;
			p.MinColor = Color.FromArgb(bg.MinColor);
			p.MaxColor = Color.FromArgb(bg.MaxColor);
			p.saturate = bg.Saturate;
			p.period = bg.Periodic;
			return p;
		}

		/// <summary>
		/// One value bed drawn alone with the colour range of a background.
		/// </summary>
		public static Bitmap MakeBitmap(Mem bed, string name, MaskViewParamsBackgroundsBackground bg)
		{
			RGBComposite rgb = new RGBComposite(bed.NX, bed.NY);
			rgb.AddILayer(new LayerA(bed, name), GetMEDTPars(bg).GetColorConvertor(), 1);
			return rgb.GetLayerBitmap(name);
		}

		public MaskViewParamsBackgroundsBackground GetBackground(string name)
		{
			foreach (MaskViewParamsBackgroundsBackground bg in m_pars.Backgrounds.Background)
				if (bg.BedName == name)
					return bg;
			return null;
		}

		/// <summary>
		/// Takes the colours and ranks of the settings again: the active background (and the
		/// second one when shown) and the masks by their visibility rank.
		/// </summary>
		public void UpdateColors()
		{
			foreach (MaskViewParamsBackgroundsBackground bg in m_pars.Backgrounds.Background)
			{
				m_rgb.SetColorConvertor(bg.BedName, GetMEDTPars(bg).GetColorConvertor());
				bool vis = bg.BedName == m_bg || (m_pars.Backgrounds.BgLayer2Show && bg.BedName == m_bg2);
				m_rgb.SetRank(bg.BedName, vis ? Math.Max(1, (int)bg.VisRank) : 0);
			}
			foreach (MaskViewParamsMasksMask m in m_pars.Masks.Mask)
			{
				m_rgb.SetColorConvertor(m.BedName, new Val2ColorConst(Color.FromArgb(m.Color)));
				m_rgb.SetRank(m.BedName, m.VisRank);
			}
		}

		#region IMaskViewContent
		public IRGB BackGround { get { return m_rgb; } }
		public BitMask ActiveMask { get { return m_rsc.RSP.GetBedBitMask(m_mask); } }
		public string ActiveMaskName { get { return m_mask; } set { m_mask = value; } }
		public double uvScale { get { return m_uvScale; } set { m_uvScale = value; } }

		public Color ActiveMaskColor
		{
			get { IVal2Color c = m_rgb.GetColorConvertor(m_mask); return c == null ? Color.Empty : c.Val2Col(1); }
			set { m_rgb.SetColorConvertor(m_mask, new Val2ColorConst(value)); }
		}

		public string ActiveBackGround { get { return m_bg; } set { m_bg = value; } }
		public string SecondBackGround { get { return m_bg2; } set { m_bg2 = value; } }
		public string[] Masks { get { return m_rgb.Masks; } }
		public string[] BackGrounds { get { return m_rgb.BackGrounds; } }
		public bool UseNegative { get; set; }

		public string OnMoveInfo(object obj, Point bmpPt, string vnam)
		{
			int x = bmpPt.X, y = m_rgb.NY - 1 - bmpPt.Y;
			if (x < 0 || y < 0 || x >= m_rgb.NX || y >= m_rgb.NY || GetILayer(vnam) == null)
				return null;
			return string.Format("{0}={1}", vnam, GetValue(x, y, vnam));
		}

		public void SetColor(string name, IVal2Color ivc) { m_rgb.SetColorConvertor(name, ivc); }
		public IVal2Color GetColor(string name) { return m_rgb.GetColorConvertor(name); }

		public void SetVisible(string name, bool vis)
		{
			m_rgb.SetRank(name, vis ? Math.Max(1, m_rgb.GetRank(name)) : 0);
		}

		public bool GetVisible(string name) { return m_rgb.GetRank(name) >= 1; }
		public ILayer GetILayer(string name) { return m_rgb.GetILayer(name); }

		public void SetMask(BitMask msk, string name)
		{
			((LayerBoolEditable)GetILayer(name)).SetMask(msk);
		}

		public double GetValue(int x, int y, string layer) { return GetILayer(layer).Array.GetDouble(x, y); }
		public void AddILayer(ILayer il, IVal2Color ivc) { m_rgb.AddILayer(il, ivc, 1); }

		public double[] MinMax(string name)
		{
			Mem a = GetILayer(name).Array;
			double[] mm = { double.MaxValue, double.MinValue };
			for (int x = 0; x < a.NX; x++)
				for (int y = 0; y < a.NY; y++)
				{
					double v = a.GetDouble(x, y);
					mm[0] = Math.Min(mm[0], v);
					mm[1] = Math.Max(mm[1], v);
				}
			return mm;
		}

		/// <summary>
		/// Picture coordinates are the grid's cells.
		/// </summary>
		public double GetX(int x) { return x; }
		public double GetY(int y) { return y; }
		public int GetIX(double x) { return (int)Math.Round(x); }
		public int GetIY(double y) { return (int)Math.Round(y); }

		public bool ToProj(ref VD3 pt, out VD3 res)
		{
			res = pt;
			if (ProjPoint == null) return false;
			ProjPoint.ToProj(ref pt, out res);
			return true;
		}

		public bool FromProj(ref VD3 prj, out VD3 pt)
		{
			pt = prj;
			if (ProjPoint == null) return false;
			ProjPoint.FromProj(ref prj, out pt);
			return true;
		}

		public bool GetPoint(int ix, int iy, double d, out VD3 pt)
		{
			pt = m_rsc.GetPoint(ix, iy, d);
			return true;
		}

		/// <summary>
		/// The cell as the scanner's angle units and the distance.
		/// </summary>
		public bool GetPointSph(int ix, int iy, double d, out VD3 pt)
		{
			int u, v;
			ScanRect.GetUVUnit(m_rsc.CS.ScanRectData, ix, iy, out u, out v);
			pt = new VD3(u, v, d);
			return true;
		}

		public bool From3DTo2dF(ref VD3 pt3d, out VD2 pt2d)
		{
			double x = 0, y = 0;
			IRayDeflector rd = ProjPoint as IRayDeflector;
			bool ok = rd != null && new LScene(m_rsc, rd).FindPoint(ref pt3d, out x, out y);
			pt2d = new VD2(x, y);
			return ok;
		}

		public bool FromSphTo2dF(ref VD3 pt3d, out VD2 pt2d)
		{
			double x, y;
			bool ok = ScanRect.GetXYFUnit(m_rsc.CS.ScanRectData, (int)pt3d.X, (int)pt3d.Y, out x, out y);
			pt2d = new VD2(x, y);
			return ok;
		}
		#endregion
	}
}
