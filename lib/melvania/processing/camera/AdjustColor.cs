/*
 * Adjusts pixel colours for contrast and saturation, and can wrap an FGetColor source so that
 * every colour it yields is adjusted. The constructor fills a lookup table indexed by R+G+B.
 * Adjust adds that table value to each channel scaled by saturation. SetSource stores the source
 * that ConvertColor reads, so it must be called before the returned delegate is used.
 */
using norlania.lib.math;
using norlania.lib.math.geom;
using System;
using System.Linq;

using System.Drawing;
using melvania.lib.Interfaces;

namespace melvania.processing.camera
{
    public class AdjustColor
    {
        double m_saturation;
        double[] m_cvcontrast;
        FGetColor m_src;

        public AdjustColor(double _contrast, double _saturation)
        {
            this.m_saturation = _saturation;
            // 768 entries cover every channel sum from 0 to 765.
            this.m_cvcontrast = new double[768];
            _contrast /= 3;
            for (int i = 0; i < 768; i++) {
                // Maps the sum onto roughly -1..1, so a sum of 384 gives 0.
                double v = (double)i / 384.0 - 1.0;
                // v = ±1 stays ±1, so only mid-range values are bent by the contrast curve.
                v *= (1.0 - v * v * _contrast) / (1.0 - _contrast);
                // For a grey pixel with R=G=B=x, this term cancels the x·saturation added in
                // Adjust, leaving (v+1)·128; saturation only scales each channel's distance from
                // the mean.
                m_cvcontrast[i] = (v + 1.0) * 128.0 - (double)i * this.m_saturation / 3.0;
            }
        }

        /// <summary>  Собственно, корректировка цвета пикселя  </summary>
        public Color Adjust(Color c)
        {
            int bl = c.B;
            int rd = c.R;
            int gr = c.G;
            int all = rd + gr + bl;
            double llc = m_cvcontrast[all];
            bl = MyMath.Round(llc + (int)bl * this.m_saturation);
            gr = MyMath.Round(llc + (int)gr * this.m_saturation);
            rd = MyMath.Round(llc + (int)rd * this.m_saturation);
            // Clamping keeps each channel in 0..255.
            return Color.FromArgb(Math.Max(0, Math.Min(255, rd)), Math.Max(0, Math.Min(255, gr)), Math.Max(0, Math.Min(255, bl)));
        }

        /// <summary>Установить источник данных</summary>
        public FGetColor SetSource(FGetColor src)
        {
            this.m_src = src;
            return new FGetColor(this.ConvertColor);
        }

        /*  метод понятен, но это не замедление ли?  */
        private Color ConvertColor(VD3 pt, out bool ok)
        {
            Color asrc = this.m_src(pt, out ok);
            if (ok) {
                // A colour is adjusted only when the source reported success.
                asrc = Adjust(asrc);
            }
            return asrc;
        }
    }
}
