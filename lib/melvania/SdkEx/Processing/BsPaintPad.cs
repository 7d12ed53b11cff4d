/*
 * Turns a 3D point into a display colour. APaintRSPad projects the point through an LScene built
 * from the scan and ray deflector, rounds the result to a grid pixel, and checks it against the
 * grid size. It then reads either the background composite image or the "A" amplitude layer, which
 * ConvertColor maps through a piecewise-linear intensity ramp. Each failed step gives gray (with
 * ok false) in the colour paths, or 0 in the ARGB and amplitude paths.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Layers;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.Interfaces;
using melvania.lib.RSPShow;
using melvania.lib.MaskView;
using melvania.rs.DxMesh;
using melvania.processing.mflib;
using melvania.processing.mflib.helper;

namespace melvania.SdkEx.Processing
{
    class APaintRSPad : IRPoint2Color, IPoint2ARGB
    {
        /// <summary>
        /// Stays null when no UVRSPShow is passed to the constructor, and GetColor then falls back
        /// to the amplitude path.
        /// </summary>
        IRGB m_rgb;
        RSPadM m_rs;
        MemS m_A;
        IRayDeflector m_rays;
        ConvertColor m_cc;
        /// <summary>
        /// Grid size taken once at construction; every pixel read is bounds-checked against it,
        /// because the projection can land outside the grid.
        /// </summary>
        int NX, NY;
        MaskViewParamsMasksMask m_ivp;
        ScanRect m_cvt;
        LScene m_lsc;

        public APaintRSPad(RSPadCS _rs, ConvertColor _cc, IRayDeflector _rays, UVRSPShow uvs, MaskViewParamsMasksMask ivp)
        {
            m_ivp = ivp;
            m_rays = _rays;
            if (uvs != null)
                m_rgb = ((IMaskViewContent)uvs).BackGround;
            m_lsc = new LScene(_rs, _rays);
            m_rs = _rs.RSP;
            m_cvt = _rs.CS;
            m_cc = _cc;
            // Amplitude layer, indexed [x, y] in the same pixel space that From3DTo2d produces.
            m_A = (MemS)m_rs.GetBedArray("A");
            NX = m_rs.Grid.NX;
            NY = m_rs.Grid.NY;
        }

        #region IRPoint2Color Members
        public virtual System.Drawing.Color GetColor(VD3 point, out bool ok)
        {
            Color cl;
            if (m_rgb != null)
                ok = GetIRGBColor(ref point, out cl);
            else
            {
                int a = GetAmplitude(ref point);
                // Amplitude 0 counts as no data, so it is drawn gray and reported as not ok rather
                // than passed through the ramp.
                if (a == 0)
                {
                    cl = Color.Gray;
                    ok = false;
                }
                else
                {
                    cl = m_cc.Convert(a);
                    ok = true;
                }
            }
            return cl;
        }

        public virtual Color GetColor(VD3 point)
        {
            bool ok;
            return GetColor(point, out ok);
        }

        public bool GetIRGBColor(ref VD3 L, out Color res)
        {
            VD3 P = new VD3(L.X, L.Y, L.Z);
            if (!m_rays.GoodPoint(ref P))
            {
                res = Color.Gray;
                return false;
            }
            Point pt;
            if(!From3DTo2d(ref P, out pt))
            {
                res = Color.Gray;
                return false;
            }
            int x = pt.X;
            int y = pt.Y;
            if (x < 0 || x >= NX || y < 0 || y >= NY)
            {
                res = Color.Gray;
                return false;
            }

            // The shared composite's "UserMask" rank is set to the mask's VisRank for this one
            // read and then put back, so other users of the composite see its rank unchanged.
            int ur = m_ivp.VisRank;
            int ros = ((RGBComposite)m_rgb).GetRank("UserMask");
            ((RGBComposite)m_rgb).SetRank("UserMask", ur);

            res = m_rgb.GetColor(x, y);

            ((RGBComposite)m_rgb).SetRank("UserMask", ros);


            return true;
        }

        public virtual int GetARGB(ref VD3 L)
        {
            VD3 P = new VD3(L.X, L.Y, L.Z);
            if (!m_rays.GoodPoint(ref P))
                return 0;
            Point pt;
            if (!From3DTo2d(ref P, out pt))
                return 0;
            
            // Any rejected point gives 0, which as ARGB is fully transparent black.
            return GetARGB(pt.X, pt.Y);
        }
        public virtual int GetARGB(int x1, int y1)
        {
            if (x1 < 0 || x1 >= NX || y1 < 0 || y1 >= NY)
                return 0;
            int ur = m_ivp.VisRank;
            int ros = ((RGBComposite)m_rgb).GetRank("bUserMask");
            ((RGBComposite)m_rgb).SetRank("bUserMask", ur);
            Color clr = m_rgb.GetColor(x1, y1);
            ((RGBComposite)m_rgb).SetRank("bUserMask", ros);

            return clr.ToArgb();
        }
        public int GetAmplitude(ref VD3 L)
        {
            VD3 P = new VD3(L.X, L.Y, L.Z);
            if (!m_rays.GoodPoint(ref P))
                return 0;
            Point pt;
            if (!From3DTo2d(ref P, out pt))
                return 0;

            // Like the colour paths, a point past the grid edge gives 0 instead of an index.
            if (pt.X < 0 || pt.X >= NX || pt.Y < 0 || pt.Y >= NY)
                return 0;
            return m_A[pt.X, pt.Y];
        }
        #endregion

        #region internal
        bool From3DTo2d(ref VD3 pt3d, out Point pt2d)
        {
            double dx, dy;
            if (!m_lsc.FindPoint(ref pt3d, out dx, out dy))
            {
                pt2d = Point.Empty;
                return false;
            }
            // dx and dy are rounded to the nearest pixel, for example (3.6, 7.2) becomes (4, 7).
            pt2d = new Point(MyMath.Round(dx), MyMath.Round(dy));
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Maps an amplitude to a gray level v from 0 to 255 in three linear segments, 0..InpAmp1 to
    /// 0..OutAmp1, InpAmp1..InpAmp2 to OutAmp1..OutAmp2, and InpAmp2..MaxAmp to OutAmp2..255, and
    /// then tints it with IV_rgb.
    /// </summary>
    class ConvertColor
    {
        int IV_InpAmp1 = 1200;
        int IV_InpAmp2 = 10000;
        int IV_MaxAmp = 12000;
        int IV_OutAmp1 = 25;
        int IV_OutAmp2 = 212;
        int IV_rgb = 0xffffff;

        public ConvertColor(IParams parms)
        {
            // With no parameters, the defaults set on the fields above are kept.
            if (parms == null) return;

            IV_MaxAmp = parms.GetInt("IV_MaxAmp", 12000);
            IV_InpAmp1 = parms.GetInt("IV_InpAmp1", 1200);
            IV_InpAmp2 = parms.GetInt("IV_InpAmp2", 10000);
            IV_OutAmp1 = parms.GetInt("IV_OutAmp1", 25);
            IV_OutAmp2 = parms.GetInt("IV_OutAmp2", 212);
            IV_rgb = parms.GetInt("IV_rgb", 0xffffff);
        }

        public Color Convert(int amp)
        {
            double v = 0;
            if (amp >= 0)
            {
                // With the defaults, amp 600 gives 600*25/1200 = 12.5, amp 5600 gives
                // 4400*187/8800+25 = 118.5, amp 11000 gives 1000*43/2000+212 = 233.5, and amp
                // 12000 or more gives 255. A negative amp leaves v at 0, which is black.
                if (amp < IV_InpAmp1)
                    v = ((double)amp) * IV_OutAmp1 / IV_InpAmp1;
                else if (amp < IV_InpAmp2)
                    v = ((double)amp - IV_InpAmp1) * (IV_OutAmp2 - IV_OutAmp1) / (IV_InpAmp2 - IV_InpAmp1) + IV_OutAmp1;
                else if (amp >= IV_MaxAmp)
                    v = 255;
                else 
                    v = ((double)amp - IV_InpAmp2) * (255 - IV_OutAmp2) / (IV_MaxAmp - IV_InpAmp2) + IV_OutAmp2;
            }
            // Each channel is v times the matching IV_rgb byte over 255, so the default white
            // gives gray (v, v, v), and v = 255 with tint 0xff8000 gives (255, 128, 0).
            return Color.FromArgb(MyMath.Round(v * ((IV_rgb >> 16) & 0xff) / 255) & 0xff,
                MyMath.Round(v * ((IV_rgb >> 8) & 0xff) / 255) & 0xff,
                MyMath.Round(v * (IV_rgb & 0xff) / 255) & 0xff);
        }
    }

}
