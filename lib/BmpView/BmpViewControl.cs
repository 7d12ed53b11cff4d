/*
 * Scrollable panel that displays a bitmap at an adjustable zoom and paints only the invalidated
 * region. SetBackground records the bitmap's pixel size and its scaled size, and the scaled size
 * becomes the AutoScroll extent. The Zoom setter rescales that extent and keeps the viewport
 * centre fixed. Each paint converts the clip rectangle into scaled-image coordinates, builds that
 * piece by GDI+ scaling or pixel replication, fills the margins outside the image, then calls the
 * DrawTools and PaintSelections hooks that subclasses override. GetPoint maps client coordinates
 * back to bitmap pixels, and ZoomToInt and ZoomToDouble convert between zoom factors and integer
 * steps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using norlania.valsato.resources;

namespace BmpView
{
    public class BmpViewControl : Panel
    {
        /// <summary>
        /// Raised from OnPaint with the new AutoScrollPosition (negative offsets) when it differs
        /// from the one seen at the previous paint.
        /// </summary>
        public event ScrollHandler _OnScroll;

        public MoveInfoHandler OnInfo;
        public event ZoomSizeChangedHandler OnZoomSizeChanged;
        public BrightnessChangedHandler OnBrightness;
        protected WCaptureLoss m_win;
        protected Bitmap m_bmp = null;
        public Bitmap Background
        {
            get { return m_bmp; }
            set { m_bmp = value; }
        }

        public virtual void Clear()
        {
            Background = null;
        }

        /// <summary>
        /// Bitmap size in source pixels; it stays empty until SetBackground receives a bitmap.
        /// </summary>
        protected Size m_sz = Size.Empty;
        /// <summary>
        /// Bitmap size multiplied by m_zoom and rounded; it serves as the scroll extent and as the
        /// bound used by GetPoint and the margin fill.
        /// </summary>
        protected Size m_szzoom = Size.Empty;
        protected double m_zoom = 1.0;
        /// <summary>
        /// Scroll position seen at the last paint, used to detect scrolling.
        /// </summary>
        protected Point m_scpos;

        public int SzTools = 16;

        protected Hashtable m_tools = new Hashtable();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        public BmpViewControl()
        {
            InitializeComponent();

            m_zoom = 1.0;
            // Hooks this control's window handle so its erase-background and capture-loss
            // notifications reach OnEraseBackGround and OnLostCapture.
            m_win = new WCaptureLoss();
            m_win.AssignHandle(Handle);
            m_win.OnEraseBackGround += OnEraseBackGround;
            m_win.OnCaptureLoss += OnLostCapture;
            m_scpos = new Point(0, 0);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BmpView
            // 
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Handler for the hooked window's erase-background notification; it returns true in every
        /// case.
        /// </summary>
        public bool OnEraseBackGround()
        {
            return true;
        }

        public void SetBackground(Bitmap val)
        {
            Background = val;

            // A null bitmap clears Background but keeps the previous sizes. Sizes are recomputed
            // only when the dimensions change, so a replacement bitmap of the same size keeps the
            // scroll extent. Example: 640×480 at zoom 1.5 gives an extent of 960×720.
            if (val != null)
            {
                if (m_sz.IsEmpty ||
                    m_sz.Width != Background.Width || m_sz.Height != Background.Height)
                {

                    m_sz = new Size(Background.Width, Background.Height);

                    m_szzoom = new Size(
                        (int)(Math.Round(m_sz.Width * m_zoom)), (int)(Math.Round(m_sz.Height * m_zoom)));

                    AutoScroll = true;
                    AutoScrollMinSize = m_szzoom;

                }
            }


        }

        public Size BmpSize
        {
            get { return m_sz; }
        }

        public Size DrawSize
        {
            get{ return m_szzoom;}
        }

        public int IZoom
        {
            get
            {
                return ZoomToInt();
            }
        }

        public void UpdateBitmap()
        {
            if (m_sz.IsEmpty) return;
            AutoScroll = true;
            AutoScrollMinSize = m_szzoom;
            Invalidate(true);
        }

        /// <summary>
        /// Maps a client point to a bitmap pixel. AutoScrollPosition is negative when scrolled, so
        /// subtracting it adds the offset: with zoom 2 and a scroll of 100 pixels, client x=50
        /// becomes 150 and then pixel 75. Points in the margin, or left of or above the image,
        /// return false with Point.Empty.
        /// </summary>
        public bool GetPoint(int x, int y, out Point pt)
        {
            pt = Point.Empty;
            x -= AutoScrollPosition.X;
            y -= AutoScrollPosition.Y;
            if (x >= m_szzoom.Width || x < 0) return false;
            if (y >= m_szzoom.Height || y < 0) return false;

            x = (int)Math.Floor(x / m_zoom);
            if (x < 0 || x >= BmpSize.Width) return false;
            y = (int)Math.Floor(y / m_zoom);
            if (y < 0 || y >= BmpSize.Height) return false;
            pt = new Point(x, y);
            return true;
        }
        /// <summary>
        /// Raises OnZoomSizeChanged on resize as well as on zoom, so listeners learn of both kinds
        /// of change to the visible area.
        /// </summary>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            Invalidate(true);
            base.OnSizeChanged(e);
            if (OnZoomSizeChanged!=null)
                OnZoomSizeChanged(this);
        }

        /// <summary>
        /// Maps a zoom factor to an integer step, two steps per doubling, with 1.0 at step 5. Zoom
        /// 2 gives 7, zoom 0.5 gives 3, and zoom 1.5 gives round(6.17)=6.
        /// </summary>
        protected int ZoomToInt()
        {
            int a = (int)(Math.Round(Math.Log(m_zoom, 2) * 2 + 5));

            return a;
        }

        /// <summary>
        /// Inverse of ZoomToInt over its steps. Steps 4 and 6 are special-cased as 2/3 and 3/2;
        /// other steps round a power of the square root of two. So 8 gives round(2.83)=3, 9 gives
        /// 4, 2 gives 1/round(2.83)=1/3 and 1 gives 1/4, and each of these maps back to the same
        /// step.
        /// </summary>
        public static double ZoomToDouble(int v)
        {
            double a;
            if (v == 4) a = 2.0 / 3;
            else if (v == 6) a = 3.0 / 2;
            else if (v >= 5) a = Math.Round(Math.Pow(2, (v - 5) / 2.0));
            else a = 1.0 / Math.Round(Math.Pow(2, (5 - v) / 2.0));
            return a;

        }

        /// <summary>
        /// Builds a 24-bit bitmap from an [x, y] intensity array, passing each value through the
        /// brightness corrector. Array row height-1-y goes to bitmap row y, so the array's y axis
        /// runs upward in the image. With _newArray false, the existing m_Pixels is reused and must
        /// already hold at least stride×height bytes.
        /// </summary>
        public Bitmap BitmapFromIntensity(short[,] _Intensities, IBrightnessCorrector _brCorrector, bool _newArray = true)
        {
            int width = _Intensities.GetLength(0);
            int height = _Intensities.GetLength(1);

            PixelFormat pf = PixelFormat.Format24bppRgb;
            Bitmap bmp = new Bitmap(width, height, pf);

            int colourDepth = 3;
            if (pf == PixelFormat.Format24bppRgb) colourDepth = 3;
            else if (pf == PixelFormat.Format32bppArgb) colourDepth = 4;

            BitmapData bits = bmp.LockBits(new Rectangle(0, 0, width, height),
                                           ImageLockMode.ReadWrite, pf);
            int stride = bits.Stride;
            int rowSize = stride * bits.Height;
            if (_newArray)
                m_Pixels = new byte[rowSize];

            IntPtr bitsStart = bits.Scan0;
            // Copying the locked bits in first keeps the stride padding bytes intact when the
            // buffer is written back.
            Marshal.Copy(bitsStart, m_Pixels, 0, rowSize);

            int offset;

            for (int y = 0; y < height; y++)
            {
                offset = y * stride;
                for (int x = 0; x < width; x++)
                {
                    BrightnessCorrector.RGB pixel = _brCorrector.ConvertIntensityToPixel(_Intensities[x, height - 1 - y]);
                    // Format24bppRgb stores each pixel as blue, green, red in that byte order.
                    m_Pixels[offset + x * colourDepth] = pixel.Blue;
                    m_Pixels[offset + x * colourDepth + 1] = pixel.Green;
                    m_Pixels[offset + x * colourDepth + 2] = pixel.Red;
                }
            }

            Marshal.Copy(m_Pixels, 0, bitsStart, rowSize);
            bmp.UnlockBits(bits);
            return bmp;
        }


        /// <summary>
        /// Fills the area right of and below the scaled image with ControlDark, with the edges
        /// shifted by AutoScrollPosition. With no bitmap both edges are 0, so the whole client area
        /// is filled. The right strip spans the full height and the bottom strip the full width.
        /// </summary>
        protected void DrawBackground(Graphics g)
        {
            Rectangle clr = ClientRectangle;
            int cr = m_bmp == null ? 0 : m_szzoom.Width + AutoScrollPosition.X;
            int cb = m_bmp == null ? 0 : m_szzoom.Height + AutoScrollPosition.Y;

            Rectangle rec = Rectangle.Empty;
            Brush b = new SolidBrush(SystemColors.ControlDark);
            if (cr < ClientRectangle.Right)
            {
                rec.X = cr;
                rec.Y = 0;
                rec.Width = ClientRectangle.Width - cr;
                rec.Height = ClientRectangle.Height;
                g.FillRectangle(b, rec);
            }
            if (cb < ClientRectangle.Bottom)
            {
                rec.X = 0;
                rec.Y = cb;
                rec.Width = ClientRectangle.Width;
                rec.Height = ClientRectangle.Height - cb;
                g.FillRectangle(b, rec);
            }
            b.Dispose();

        }

        /// <summary>
        /// rec_dst is in scaled-image coordinates. Fractional zooms, and zooms under 1, let GDI+
        /// scale the source region (rec_dst divided by zoom) into a new 32-bit bitmap. Whole zooms
        /// of 1 or more use ZoomBmp's pixel replication, except that the entire bitmap at zoom 1 is
        /// returned as a plain copy. The caller disposes the result.
        /// </summary>
        protected Bitmap GetImage(Rectangle rec_dst, double zoom)
        {
            int times = (int)Math.Floor(zoom);

            if (zoom < 1.0 || (zoom != times))
            {
                Bitmap bmp_get = new Bitmap(rec_dst.Width, rec_dst.Height, PixelFormat.Format32bppArgb);
                Graphics g = Graphics.FromImage(bmp_get);

                g.DrawImage(m_bmp,
                            new Rectangle(0, 0, rec_dst.Width, rec_dst.Height),
                            (int)Math.Round(rec_dst.X / zoom), (int)System.Math.Round(rec_dst.Y / zoom),
                            (int)Math.Round(rec_dst.Width / zoom), (int)System.Math.Round(rec_dst.Height / zoom), GraphicsUnit.Pixel);
                g.Dispose();
                return bmp_get;
            }
            else
            {
                if ((zoom == 1) && (rec_dst.X == 0) && (rec_dst.Y == 0) && (rec_dst.Width == m_bmp.Width) && (rec_dst.Height == m_bmp.Height))
                    return new Bitmap(m_bmp);
                return ZoomBmp(times, rec_dst);
            }
        }

        public Bitmap BmpBackup = null;
        public byte[] m_Pixels;

        /// <summary>
        /// Nearest-neighbour enlargement by an integer factor: output pixel (j, i) copies source
        /// pixel ((j+X)/times, (i+Y)/times) using integer division. Example: with times 3 and X 7,
        /// output column 0 reads source column 2 and output column 2 reads column 3. Both bitmaps
        /// are locked as 32-bit ARGB, so each pixel is one int.
        /// </summary>
        unsafe private Bitmap ZoomBmp(int times, Rectangle rec_dst)
        {
            int x_st = rec_dst.X / times;
            int y_st = rec_dst.Y / times;
            int x_max = m_bmp.Width;
            int y_max = m_bmp.Height;
            int iw = rec_dst.Width;
            int ih = rec_dst.Height;

            PixelFormat pf = PixelFormat.Format32bppArgb;
            Bitmap bmpZoom = new Bitmap(iw, ih, pf);

            BitmapData bd1 = this.m_bmp.LockBits(
                new Rectangle(0, 0, x_max, y_max),
                ImageLockMode.ReadOnly, pf);

            BitmapData bd2 = bmpZoom.LockBits(
                new Rectangle(0, 0, iw, ih),
                ImageLockMode.WriteOnly,
                pf);

            int stride1 = bd1.Stride;

            int stride2 = bd2.Stride;

            byte* pointer1 = (byte*)((void*)bd1.Scan0);

            byte* pointer2 = (byte*)((void*)bd2.Scan0);

            for (int i = 0; i < ih; i++)
            {
                // skip a line instead of writing data to out-of-bounds memory

                int* p2 = (int*)((byte*)(pointer2) + i * stride2);
                int y = (i + rec_dst.Y) / times;
                // Rows outside the bitmap (Mono's paint clip can start left of or above the
                // client area) are left unwritten.
                if (y < 0 || y >= y_max)
                {
                    continue;
                }
                y = y * stride1;

                int* p1 = (int*)((byte*)(pointer1) + y);

                for (int j = 0; j < iw; j++)
                {
                    int x = (j + rec_dst.X) / times;

                    // Columns beyond the source width are skipped, leaving that output pixel
                    // unwritten while p2 still advances.
                    if (x >= 0 && x < x_max)
                    {
                        int* p12 = (int*)((byte*)p1 + x * 4);
                        *p2 = *p12;
                    }

                    p2++;
                }
            }


            this.m_bmp.UnlockBits(bd1);
            bmpZoom.UnlockBits(bd2);
            return bmpZoom;

        }

        /// <summary>
        /// Created on first use from Images.brush_24x24 and kept for later calls.
        /// </summary>
        private TextureBrush m_brush;
        protected TextureBrush Brush
        {
            get
            {
                if (m_brush == null)
                    this.m_brush = new TextureBrush(Images.brush_24x24);
                return m_brush;
            }
        }

        public double Zoom
        {
            get
            {
                return m_zoom;
            }
            set
            {
                // Non-positive values are ignored.
                if (value <= 0) return;
                Point scrollpos = AutoScrollPosition;

                scrollpos.X = -scrollpos.X;
                scrollpos.Y = -scrollpos.Y;

                Rectangle cr = ClientRectangle;

                // Viewport centre in bitmap pixels, computed with the old zoom.
                int x = (int)Math.Round((cr.Width / 2.0 + scrollpos.X) / m_zoom);
                cr = ClientRectangle;

                int y = (int)Math.Round((cr.Height / 2.0 + scrollpos.Y) / m_zoom);


                m_zoom = value;

                // Subclasses rescale their tools before the new extent is applied.
                PoolToolsOnZoom();

                m_szzoom = new Size((int)(Math.Round(m_sz.Width * m_zoom)), (int)(Math.Round(m_sz.Height * m_zoom)));

                AutoScroll = true;
                AutoScrollMinSize = m_szzoom;
                // Puts that same bitmap point back at the centre. Example: client width 400,
                // scrolled 200, zoom changed from 1 to 2: the centre is x=400 and the new scroll
                // is 800-200=600. The getter returns negated offsets but the setter takes positive
                // ones, hence the sign flips above.
                scrollpos.X = (int)(Math.Round((double)x * m_zoom - ClientRectangle.Width / 2.0));
                scrollpos.Y = (int)(Math.Round((double)y * m_zoom - ClientRectangle.Height / 2.0));

                AutoScrollPosition = scrollpos;
                // Invalidate is marshalled to the UI thread when the setter runs on another
                // thread.
                if (InvokeRequired)
                    Invoke(new _Invalidate(initInvalidate));
                else initInvalidate();

                if (OnZoomSizeChanged != null)
                    OnZoomSizeChanged(this);


            }
        }

        private void initInvalidate()
        {
            this.Invalidate(true);
        }
        private delegate void _Invalidate();

        protected virtual void PoolToolsOnZoom()
        {
        }


        /// <summary>
        /// Synchronous repaint, marshalled to the UI thread when called from another thread.
        /// </summary>
        internal void PRefresh()
        {
            if (InvokeRequired)
            {
                Invoke(new _Refresh(Refresh));
            }
            else
                Refresh();
        }

        private delegate void _Refresh();


        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_scpos != AutoScrollPosition)
            {
                m_scpos = AutoScrollPosition;
                if (_OnScroll != null) _OnScroll(this, m_scpos);
            }

            Draw(e.Graphics, e.ClipRectangle);
            base.OnPaint(e);
            // Selections are painted after the base handler, so they appear over the bitmap and
            // the tools.
            PaintSelections(e);
        }

        protected virtual void PaintSelections(System.Windows.Forms.PaintEventArgs e)
        {
        }

        public void Draw(Graphics gr, Rectangle cl_rec)
        {
            Canvas c = null;
            try
            {
                if (cl_rec.Height == 0 || cl_rec.Width == 0)
                {
                    return;
                }
                // Without a bitmap only the background fill is drawn, straight onto the paint
                // graphics.
                if (m_bmp == null)
                {
                    DrawBackground(gr);
                    return;
                }
                c = new Canvas(gr, cl_rec);
                Graphics g = c.Graphics;
                DrawBackground(g);

                // Shifts the clip rectangle into scaled-image coordinates so GetImage builds
                // exactly the visible piece.
                Rectangle rec_src = cl_rec;
                rec_src.X -= this.AutoScrollPosition.X;
                rec_src.Y -= this.AutoScrollPosition.Y;

                Bitmap bmpDraw;
                if (m_bmp != null) 
                    bmpDraw = GetImage(rec_src, m_zoom);
                else bmpDraw = new Bitmap(rec_src.Width, rec_src.Height, PixelFormat.Format32bppArgb);

                g.DrawImage(bmpDraw, cl_rec);

                bmpDraw.Dispose();
                // Tools draw after the image, on top of it on the same canvas.
                DrawTools(g);
            }
            catch
            {
                // Any exception during drawing is swallowed; the canvas is flushed on both the
                // failure path and the normal path.
                if (c != null) c.Flush();
                return;
            }
            if (c != null) c.Flush();
        }

        /// <summary>
        /// Applications should override.
        /// </summary>
        protected virtual void DrawTools(Graphics g)
        {
        }

        /// <summary>
        /// Called when the hooked window reports loss of mouse capture; subclasses override it.
        /// </summary>
        public virtual void OnLostCapture()
        {
        }
    }




}
