/*
 * Provides Windows Forms helpers: reading the running executable's file version, a ListView
 * sorter, an offscreen GDI drawing buffer, a clip-sized Canvas, and a log user control.
 * DibGraphicsBuffer keeps one DIB section selected into a memory DC, and Canvas draws into a
 * Bitmap that Flush copies to the target. In ucLog, text written to either VOut writer is buffered
 * and handed to OutText. OutText moves to the UI thread when needed, writes to an optional log
 * file and callback, and appends colored text to the rich text box only for the screen writer.
 * Progress and status members forward to the bar and panel given to the second constructor.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace melvania.lib.Winc
{
  public class Ver
  {
    /// <summary>
    /// Reads the FileVersion string from the version resource of the executable file at
    /// Application.ExecutablePath.
    /// </summary>
    public static string VersionEx()
    {
      string fullname = Application.ExecutablePath;
      FileVersionInfo fv = FileVersionInfo.GetVersionInfo(fullname);
      string ver = fv.FileVersion;
      return ver;
    }
  }

	/// <summary>
	/// Compares ListViewItem objects by the text of one column, so an instance fits where an
	/// IComparer over list view items is expected.
	/// </summary>
	public class LVIComparer : IComparer
	{
		/// <summary>
		/// Zero-based subitem index to compare; index 0 is the item's own text.
		/// </summary>
		private int		m_iCol;
		private bool	m_bDesc;

		public LVIComparer() {
			m_iCol  = 0;
			m_bDesc = false;
		}
		public int  Column
		{ get { return m_iCol;  } set { m_iCol  = value; } }
		public bool Descending
		{ get { return m_bDesc; } set { m_bDesc = value; } }
		/// <summary>
		/// Flips only the direction and keeps Column, so sorting the same column again reverses it.
		/// </summary>
		public void ReverseOrder() {
			m_bDesc = !m_bDesc;
		}
		public virtual int Compare(object x, object y)
		{
			ListViewItem lviX = (ListViewItem)x;
			ListViewItem lviY = (ListViewItem)y;
			// An item with fewer subitems than Column compares as an empty string; with Column 2,
			// an item holding two subitems sorts as "".
			string textX = "";
			if (m_iCol < lviX.SubItems.Count)
				textX = lviX.SubItems[m_iCol].Text;
			string textY = "";
			if (m_iCol < lviY.SubItems.Count)
				textY = lviY.SubItems[m_iCol].Text;
			int iCompare = Gen.StringNumComparer.Default.Compare(textX, textY);
			// Equal texts in a non-first column fall back to an ordinal-culture String.Compare of
			// column 0, so ties still come out ordered by item text.
			if (iCompare == 0 && m_iCol != 0) {
				textX = ((ListViewItem)x).SubItems[0].Text;
				textY = ((ListViewItem)y).SubItems[0].Text;
				iCompare = String.Compare(textX, textY);
			}
			// Negating the result also reverses the tie-break on column 0.
			if (!m_bDesc)
				return iCompare;
			else
				return -iCompare;
		}
	}
//=======================================================================
  public abstract class GraphicsBuffer
  {
    public	abstract Graphics RequestBuffer(Graphics dest, int width, int height);
    public	abstract void     PaintBuffer(Graphics dest, int x, int y);
    public	abstract void     Dispose();

    /// <summary>
    /// Returns a DibGraphicsBuffer; no other subclass is created here.
    /// </summary>
    public	static GraphicsBuffer CreateOptimal() {
      return new DibGraphicsBuffer();
    }
    protected GraphicsBuffer()
    {
    }
  }

  /// <summary>
  /// RequestBuffer must run before PaintBuffer, which copies bufferWidth by bufferHeight pixels
  /// from compatDC to the destination at x, y.
  /// </summary>
  public class DibGraphicsBuffer : GraphicsBuffer
  {
    /// <summary>
    /// GDI handles are stored as ints; 0 means not created or already released.
    /// </summary>
    int						dib			= 0;
    int 					compatDC	= 0;
    /// <summary>
    /// Holds the bitmap that was selected in compatDC before dib, so it can be put back before the
    /// DC is deleted.
    /// </summary>
    int						oldBitmap	= 0;
    int 					bufferWidth		= 0;
    int 					bufferHeight	= 0;
    Graphics				buffer		= null;

    public override Graphics RequestBuffer(Graphics dest, int width, int height)
    {
      return CreateBuffer(dest, width, height);
    }
    public override void PaintBuffer(Graphics dest, int x, int y)
    {
      int		dw      =  NativeMethods.SRCCOPY;
      // GetHdc locks the Graphics until ReleaseHdc; the finally block releases it even when BitBlt
      // throws.
      IntPtr	destHDC = dest.GetHdc();
      try {
        NativeMethods.BitBlt((int)destHDC, x, y, bufferWidth, bufferHeight, compatDC, 0, 0, dw);
      } finally {
        dest.ReleaseHdc(destHDC);
      }
    }
    public override void Dispose()
    {
      CleanNative();
    }

    /// <summary>
    /// Order matters: the Graphics on the DC goes first, then the original bitmap is reselected so
    /// dib is no longer in the DC, then the DC and finally dib are deleted. GDI will not delete a
    /// bitmap still selected into a DC. Each handle is zeroed, so a second call does nothing.
    /// </summary>
    void CleanNative()
    {
      if (buffer != null) {
        buffer.Dispose();
        buffer = null;
      }
      if (oldBitmap != 0) {
        NativeMethods.SelectObject(compatDC, oldBitmap);
        oldBitmap = 0;
      }
      if (compatDC != 0) {
        NativeMethods.DeleteDC(compatDC);
        compatDC = 0;
      }
      if (dib != 0) {
        NativeMethods.DeleteObject(dib);
        dib = 0;
      }
    }

    /// <summary>
    /// Repeated requests at the same size, such as 200x100 twice, return the cached Graphics with
    /// its old pixels. Any size change releases everything and builds a fresh DIB and DC.
    /// </summary>
    Graphics CreateBuffer(Graphics compat, int width, int height)
    {
      if (width == bufferWidth && height == bufferHeight && buffer != null)
        return buffer;
      CleanNative();

      // The caller's HDC is only needed to create the DIB and the memory DC, and is released
      // before Graphics.FromHdc wraps compatDC.
      IntPtr hdc_ = compat.GetHdc();
      try {
        int ptr		= NativeMethods.Nullint;
        dib			= CreateCompatibleDIB(hdc_.ToInt32(), NativeMethods.Nullint, width, height, ref ptr);
        compatDC	= NativeMethods.CreateCompatibleDC(hdc_.ToInt32());
      } finally {
        compat.ReleaseHdc(hdc_);
      }
      // Selecting dib into compatDC makes every drawing on buffer land in the DIB's pixels.
      oldBitmap		= NativeMethods.SelectObject(compatDC, dib);
      buffer			= Graphics.FromHdc((IntPtr)compatDC);
      bufferWidth		= width;
      bufferHeight	= height;
      return buffer;
    }

    /// <summary>
    /// Creates a DIB section in the pixel format of hdc. bFillBitmapInfo fills the header from a
    /// 1x1 compatible bitmap, then the width and height are overwritten. ppvBits receives the pixel
    /// pointer. If the format query fails, Nullint is returned without an exception.
    /// </summary>
    int CreateCompatibleDIB(
      int hdc, int hpal, int ulWidth, int ulHeight,
      ref int ppvBits)
    {
      if (hdc == NativeMethods.Nullint) {
        throw new System.ArgumentNullException("hdc");
      }
      int hbmp = NativeMethods.Nullint;
      NativeMethods.BITMAPINFO_FLAT BmInfo;

      BmInfo = new NativeMethods.BITMAPINFO_FLAT();
      // Only handles of type OBJ_DC pass; any other GDI object type, such as a memory DC, is
      // rejected.
      if (NativeMethods.GetObjectType(hdc) != NativeMethods.OBJ_DC) {
        throw new System.ArgumentException("hdc", "HDC must be screen DC!");
      }
      if (bFillBitmapInfo(hdc, hpal, ref BmInfo)) {
        BmInfo.bmiHeader_biWidth = ulWidth;
        BmInfo.bmiHeader_biHeight= ulHeight;

        // For BI_RGB, a size of 0 lets GDI compute it. Otherwise, for example, 100x50 at 16 bpp
        // gives 10000 bytes and at 32 bpp gives 20000.
        if (BmInfo.bmiHeader_biCompression == NativeMethods.BI_RGB) {
          BmInfo.bmiHeader_biSizeImage = 0;
        } else if (BmInfo.bmiHeader_biBitCount == 16) {
          BmInfo.bmiHeader_biSizeImage = ulWidth * ulHeight * 2;
        } else if (BmInfo.bmiHeader_biBitCount == 32) {
          BmInfo.bmiHeader_biSizeImage = ulWidth * ulHeight * 4;
        } else {
          BmInfo.bmiHeader_biSizeImage = 0;
        }
        BmInfo.bmiHeader_biClrUsed		= 0;
        BmInfo.bmiHeader_biClrImportant	= 0;

        hbmp = NativeMethods.CreateDIBSection(hdc, ref BmInfo,
          NativeMethods.DIB_RGB_COLORS, ref ppvBits, NativeMethods.Nullint, 0);
        if (hbmp == NativeMethods.Nullint) {
          throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
      }
      return hbmp;
    }

    /// <summary>
    /// Queries the device format with a 1x1 compatible bitmap. The first GetDIBits call with null
    /// bits fills only the header. At 8 bpp or less the colour table comes from a palette. For
    /// BI_BITFIELDS, a second call with the filled header places the colour masks after the header.
    /// </summary>
    bool bFillBitmapInfo(int hdc, int hpal, ref NativeMethods.BITMAPINFO_FLAT pbmi)
    {
      int hbmp		= NativeMethods.Nullint;
      bool bResult	= false;

      try {
        hbmp = NativeMethods.CreateCompatibleBitmap(hdc, 1, 1);
        if (hbmp == NativeMethods.Nullint) {
          throw new System.Exception("failed to create bitmap for query");
        }
        pbmi.bmiHeader_biSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.BITMAPINFOHEADER));
        pbmi.bmiColors        = new byte[1024];
        NativeMethods.GetDIBits(hdc, hbmp, 0, 0, NativeMethods.Nullint, ref pbmi, NativeMethods.DIB_RGB_COLORS);
        if (pbmi.bmiHeader_biBitCount <= 8) {
          bResult = bFillColorTable(hdc, hpal, ref pbmi);
        } else {
          if (pbmi.bmiHeader_biCompression == NativeMethods.BI_BITFIELDS) {
            NativeMethods.GetDIBits(hdc, hbmp, 0, pbmi.bmiHeader_biHeight, NativeMethods.Nullint, ref pbmi, NativeMethods.DIB_RGB_COLORS);
          }
          bResult = true;
        }
      } finally {
        // The query bitmap is deleted in finally, so it is freed even when an exception leaves the
        // method.
        if (hbmp != NativeMethods.Nullint) {
          NativeMethods.DeleteObject(hbmp);
          hbmp = NativeMethods.Nullint;
        }
      }
      return bResult;
    }

    /// <summary>
    /// Copies 2 to the power biBitCount palette entries into the RGBQUAD table: 256 at 8 bpp, 16 at
    /// 4 bpp. The system palette is used when hpal is Nullint. Both arrays are pinned with fixed so
    /// they can be read through pointers, and the method returns false when the palette call
    /// returns 0.
    /// </summary>
    unsafe bool bFillColorTable(int hdc, int hpal, ref NativeMethods.BITMAPINFO_FLAT pbmi)
    {
      bool bResult = false;
      byte[] palEntries = new byte[sizeof(NativeMethods.PALETTEENTRY) * 256];
      fixed(byte* bmiColors = &pbmi.bmiColors[0]) {
        NativeMethods.RGBQUAD* pRGB = (NativeMethods.RGBQUAD*)bmiColors;
        fixed(byte* pbPal = &palEntries[0]) {
          NativeMethods.PALETTEENTRY* pPalEntries = (NativeMethods.PALETTEENTRY*)pbPal;
          int numFilled = 1 << pbmi.bmiHeader_biBitCount;
          // Bit counts above 8 would need more than 256 entries, so they leave bResult false.
          if (numFilled <= 256) {
            int iRes;
            if (hpal == NativeMethods.Nullint) {
              iRes = NativeMethods.GetSystemPaletteEntries(hdc, 0, numFilled, palEntries);
            } else {
              iRes = NativeMethods.GetPaletteEntries(hpal, 0, numFilled, palEntries);
            }
            if (iRes != 0) {
              for (int i = 0; i < numFilled; i++) {
                // The fields are copied by name because PALETTEENTRY and RGBQUAD lay out red,
                // green and blue in different orders.
                pRGB[i].rgbRed		= pPalEntries[i].peRed;
                pRGB[i].rgbGreen	= pPalEntries[i].peGreen;
                pRGB[i].rgbBlue		= pPalEntries[i].peBlue;
                pRGB[i].rgbReserved	= 0;
              }
              bResult = true;
            }
          }
        }
      }
      return bResult;
    }
  }
//=======================================================================
  public class Canvas {
    public Graphics		Graphics;
    public bool			Empty;
    Graphics			Target;
    Bitmap				Bitmap;
    Rectangle			ClipRectangle   = new Rectangle(0, 0, 0, 0);

    /// <summary>
    /// Static, so it affects every Canvas built afterwards; Flush checks it again before copying.
    /// </summary>
    public static bool Enable = true;

    public Canvas(Graphics gr, Rectangle clip) {
      Graphics			= gr;
      ClipRectangle	= clip;
      Target		= Graphics;
      if (!Enable) return;
      if (ClipRectangle.Width == 0 || ClipRectangle.Height == 0) {
        Empty = true;
        return;
      }
      Bitmap		= new Bitmap(ClipRectangle.Width, ClipRectangle.Height, Target);
      Graphics	= Graphics.FromImage(Bitmap);
      // With a clip at (10,20) of size 50x30, drawing at (10,20) lands on bitmap pixel (0,0), so
      // callers keep using target coordinates. SetClip is given in those same coordinates.
      Graphics.TranslateTransform(-ClipRectangle.X, -ClipRectangle.Y);
      Graphics.SetClip(ClipRectangle);
    }
    /// <summary>
    /// Disposes both the bitmap Graphics and the Bitmap, so call it once after all drawing is done.
    /// </summary>
    public void Flush() {
      if (!Enable || Empty || Target == null || Bitmap == null) return;
      Graphics.Dispose();
      Target.DrawImageUnscaled(Bitmap, ClipRectangle.X, ClipRectangle.Y);
      Bitmap.Dispose();
    }
  }
//====================================================================
	public class ucLog : System.Windows.Forms.UserControl , Gen.ILogWin, Gen.IProgress1, Gen.IProgress
	{
    /// <summary>
    /// Buffers written text in a StringBuilder and hands it to the owning ucLog's OutText with a
    /// fixed color and screen flag. Single characters and strings flush once more than 250
    /// characters are buffered. WriteLine and the formatted Write overloads add NewLine and flush
    /// at once, so here formatted Write ends its text with a line break.
    /// </summary>
    public class VOut : System.IO.TextWriter
    {
			private static char[]    ms_NL = { '\r', '\n' };
			private System.Text.StringBuilder m_sb;
			private ucLog                  m_sv;
			private System.Drawing.Color   m_dc;
      private bool                   m_bToScreen;

			public VOut(ucLog sv, Color c, bool bToScreen)
				: this(sv, c, CultureInfo.InvariantCulture, bToScreen) 
			{}
			public VOut(ucLog sv, Color c, IFormatProvider fp, bool bToScreen)
				: base(fp) 
			{
        m_bToScreen = bToScreen;
				// Sets NewLine to "\r\n" regardless of platform.
				CoreNewLine = ms_NL;
				m_sb = new StringBuilder();
				m_sv = sv;
				m_dc = c;
			}
			protected void FlushQ() {
				if (m_sb.Length > 250) Flush();
			}
			public override void Flush() {
        // Locking the writer keeps text from concurrent threads from interleaving inside one
        // buffer.
        lock(this) {
				if (m_sb.Length == 0) return;
				m_sv.OutText(m_sb.ToString(), m_dc, m_bToScreen);
				m_sb.Remove(0, m_sb.Length);
        }
			}

			public override void Write(char c) {
        lock(this) {
				m_sb.Append(c.ToString(FormatProvider));
				FlushQ();
        }
			}
			
			public override void Write(string str) {
        lock(this) {
				m_sb.Append(str);
				FlushQ();
        	// Runs pending window messages so the form can repaint while long work runs on the UI
        	// thread.
        	System.Windows.Forms.Application.DoEvents();
        }
			}

			public override void WriteLine(string str) {
        lock(this) {
				m_sb.Append(str);
				m_sb.Append(NewLine);
				Flush();
        	System.Windows.Forms.Application.DoEvents();
        }
			}

			public override void Write(string format, object arg0) {
        lock(this) {
				m_sb.Append(string.Format(format, arg0));
				m_sb.Append(NewLine);
				Flush();
        	System.Windows.Forms.Application.DoEvents();
        }
			}
			public override void Write(string format, object arg0, object arg1) {
        lock(this) {
				m_sb.Append(string.Format(format, arg0, arg1));
				m_sb.Append(NewLine);
				Flush();
        	System.Windows.Forms.Application.DoEvents();
        }
			}
			public override void Write(string format, params object[] args) {
        lock(this) {
				m_sb.Append(string.Format(format, args));
				m_sb.Append(NewLine);
				Flush();
        	System.Windows.Forms.Application.DoEvents();
        }
			}

			public override Encoding Encoding {
				get { return Encoding.UTF8; }
			}
		}
    //----------------------------------------------
		private	StatusBarPanel			m_statusBarTxt = null;
		/// <summary>
		/// m_VOut sends text only to the log file and callback (bToScreen false); m_VOutEx also
		/// shows it in the rich text box.
		/// </summary>
		private System.IO.TextWriter m_VOut;
		private System.IO.TextWriter m_VOutEx;
		private System.Windows.Forms.ProgressBar m_progressBar = null;
		private System.Windows.Forms.RichTextBox m_richTextBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
    /// <summary>
    /// Chooses which writer LogMaint returns.
    /// </summary>
    private bool m_maint = false;

		public ucLog()
		{
			InitializeComponent();
			m_VOut   = new VOut(this, System.Drawing.Color.Black, false);
			m_VOutEx = new VOut(this, System.Drawing.Color.Black, true);
		}
    public ucLog(StatusBarPanel textBar,
	  System.Windows.Forms.ProgressBar progressBar)
	{
		InitializeComponent();
		m_VOut		 = new VOut(this, System.Drawing.Color.Black, false);
		m_VOutEx	 = new VOut(this, System.Drawing.Color.Black, true);
		m_progressBar = progressBar;
		m_statusBarTxt= textBar;
	}
	~ucLog() {
		if (m_logfile != null) m_logfile.Close();
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing ){
			if (m_logfile != null) {
				m_logfile.Close();
				m_logfile = null;
			}
			if(components != null){
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	  {
		this.m_richTextBox = new System.Windows.Forms.RichTextBox();
		this.SuspendLayout();
		// 
		// m_richTextBox
		// 
		this.m_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_richTextBox.Name = "m_richTextBox";
		this.m_richTextBox.Size = new System.Drawing.Size(264, 238);
		this.m_richTextBox.TabIndex = 0;
		this.m_richTextBox.Text = "";
		// 
		// ucLog
		// 
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.m_richTextBox});
		this.Name = "ucLog";
		this.Size = new System.Drawing.Size(272, 264);
		this.ResumeLayout(false);

	  }
	#endregion
	//====================================================================
	// IProgress1
	public virtual int ProgressMax {
		get {
			return m_progressBar.Maximum;
		}
		set {
			m_progressBar.Maximum = value;
		}
	}
	public virtual void SetProgress(int val) {
		// Clamps into range before assigning, since ProgressBar.Value throws
		// ArgumentOutOfRangeException outside Minimum..Maximum. With Maximum 100, 150 becomes 100;
		// with Minimum 0, -5 becomes 0.
		if (val > m_progressBar.Maximum)
			val = m_progressBar.Maximum;
		else if (val < m_progressBar.Minimum)
			val = m_progressBar.Minimum;
		m_progressBar.Value = val;
		System.Windows.Forms.Application.DoEvents();
	}
	public virtual void Increment(int val) {
		m_progressBar.Increment(val);
	}
	public virtual int Progress {
		get {
			return m_progressBar.Value;
		}
	}
  public virtual void SetText(string txt) {
    lock(this) {
      m_statusBarTxt.Text = txt;
    }
  }

  //===========================================================
  public virtual bool Maint {
    get { return m_maint; }
    set { m_maint = value; }
  }
  /// <summary>
  /// With Maint set, maintenance output also reaches the screen through LogEx; otherwise it goes
  /// only to the file and callback.
  /// </summary>
  public virtual System.IO.TextWriter LogMaint {
    get {
      if (!m_maint) return Log;
      else          return LogEx;
    }
  }

  public virtual System.IO.TextWriter Log {
	get {return m_VOut;}
	set {
		// A null value becomes TextWriter.Null, so Log can always be written without a null check.
		if (value == null)
			m_VOut = System.IO.TextWriter.Null;
		else
			m_VOut = value;
		}
	}
	public virtual System.IO.TextWriter LogEx {
		get {return m_VOutEx;}
		set {
			if (value == null)
				m_VOutEx = System.IO.TextWriter.Null;
			else
				m_VOutEx = value;
		}
	}

    /// <summary>
    /// Raises the OnStartCompute handlers; StopCompute does the same for OnStopCompute.
    /// </summary>
    public void StartCompute() {
      if (fc != null) fc();
    }
    public void StopCompute() {
      if (fd != null) fd();
    }
    public event Gen.FVV OnStartCompute {
      add { fc += value; }
      remove { fc -= value; }
    }
    public event Gen.FVV OnStopCompute {
      add { fd += value; }
      remove { fd -= value; }
    }

    protected System.IO.StreamWriter			m_logfile = null;
	protected Gen.ErrMessageCallBack				m_call = null;

    /// <summary>
    /// Returns false when no checkUB delegate is set; otherwise passes clear through and returns
    /// its answer.
    /// </summary>
    public bool CheckUB(bool clear) {
      if (checkUB == null) return false;
      return checkUB(clear);
    }
    public void DoEvents() {
      Application.DoEvents();
    }

    public void LogClose() {
      if (m_logfile != null) {
        m_logfile.Close();
        m_logfile = null;
      }
    }
    public void LogOpen(string fn) {
      LogOpen(fn, false);
    }
    /// <summary>
    /// Closes any open file first; with append false, an existing file is overwritten.
    /// </summary>
    public void LogOpen(string fn, bool append) {
      LogClose();
      m_logfile = new System.IO.StreamWriter(fn, append);
    }
    public void SetLog(Gen.ErrMessageCallBack _wr) {
      m_call = _wr;
    }
	/// <summary>
	/// Closes an open log file and returns false. Otherwise it asks the user for a file name,
	/// returns false on cancel (null), and opens the chosen file for overwrite.
	/// </summary>
	public bool ToggleLog() {
	  if (m_logfile != null) {
		m_logfile.Close();
		m_logfile = null;
		return false;
	  }
	  string fn = Shell.ChooseFileForSave("Choose log file", "Log files (*.txt)|*.txt", "LogFile");
	  if (fn == null) return false;
	  m_logfile = new System.IO.StreamWriter(fn, false);
	  return true;
	}
	public virtual void OutText(string x, System.Drawing.Color forecolor,
	  bool bToScreen) {
      // On a non-UI thread, BeginInvoke posts the call and returns at once, so the text is shown
      // later on the control's thread.
      if (this.InvokeRequired) {
        this.BeginInvoke(new _CallOutText(_OutText), new object[]{x,forecolor,bToScreen});
        return;
      }
      _OutText(x, forecolor, bToScreen);
	}
    delegate void	_CallOutText(string x, System.Drawing.Color forecolor, bool bToScreen);
    /// <summary>
    /// Each call writes to the log file and flushes it, then passes the text to the callback. Only
    /// then, and only for screen writers, is the text appended to the rich text box.
    /// </summary>
    protected void _OutText(string x, System.Drawing.Color forecolor, bool bToScreen) {
      lock(this) {
        if (m_logfile != null) {
          m_logfile.Write(x);
          m_logfile.Flush();
        }
        if (m_call != null) {
          m_call(x);
        }
		if (!bToScreen) return;
        if (m_richTextBox.IsDisposed)
          return;

        m_richTextBox.AppendText("");
        // The span between the caret before and after appending gets forecolor. With the caret at
        // the end of 40 characters, appending "done\r\n" gives pos1 40 and pos2 46, so 6
        // characters are colored.
        int pos1 = m_richTextBox.SelectionStart;
		if (pos1 < 0) pos1 = 0;

        m_richTextBox.AppendText(x);
		int pos2 = m_richTextBox.SelectionStart;

        m_richTextBox.SelectionStart   = pos1;
        m_richTextBox.SelectionLength  = pos2 - pos1;
        m_richTextBox.SelectionColor   = forecolor;
		m_richTextBox.SelectionStart   = pos2;
        m_richTextBox.SelectionLength  = 0;

        // Moving focus and scrolling to the caret keeps the newest text in view.
        m_richTextBox.Focus();
        m_richTextBox.ScrollToCaret();
      }
    }
    public Gen.FCheckUB checkUB;
    private Gen.FVV fc;
    private Gen.FVV fd;

	protected override void OnLoad(EventArgs e) {
      // Publishes this control's two writers as the shared default log window, passing no progress
      // or check callback.
      Gen.LogWin.Default = new melvania.lib.Gen.LogWin(Log, LogEx, (Gen.IProgress1)null, (Gen.FCheckUB)null);
	}
  }
}
