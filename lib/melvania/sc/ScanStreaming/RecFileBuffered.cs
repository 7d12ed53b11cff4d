/*
 * Packs length-prefixed records into the shared byte buffer m_buf and passes each filled buffer to
 * a subclass through WriteBuf, all under one lock. Each write waits on WaitForEnd before reusing
 * m_buf, grows it through CheckLength if needed, then advances lpos by the bytes handed over. When
 * NeedAlign is set, record and raw writes are padded with type-0 filler records so they start and
 * end on 4096-byte boundaries. Comment writes are never aligned.
 */
using melvania.lib.Streaming;
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace melvania.sc.ScanStreaming {
public abstract class RecFileBuffered : IRecFile
{
	protected const int
		LBUF = 1024 * 1024 * 1152 / 1024;

	private const int
		LAlign = 4096;

	protected object
		m_lock = new object();

	protected byte[]
		m_buf;

	public bool
		NeedAlign;

	private long
		lpos;

	protected abstract void
		WriteBuf(int _lbuf);

	protected abstract void
		WaitForEnd();

	public abstract void 
		DoClose();

	public abstract bool
		Closed();

	virtual public int BufSize
	{
		get
		{
			return 1024 * 1024;
		}
	}

	public bool
		IOError { get; set; }

	protected void CheckLength(int len) {
		// Growing whenever len + LAlign + 9 exceeds the buffer leaves room for the largest filler
		// FillAlign can append after the data (LAlign + 8 bytes).
		if (len > m_buf.Length - LAlign - 9) {
			m_buf = new byte[len + Math.Max(len >> 10, LAlign + 9)];
		}
	}

	virtual public void Add(RecType ty, IntPtr data, int len)
	{
		lock (m_lock){
			AlignPosition();

			WaitForEnd();

			// Each record has an 8-byte header: the record type as an int, then the payload
			// length.
			int lbuf = len + 8;

			CheckLength(lbuf);

			unsafe{
				fixed(byte *p = m_buf){
					*(int *)(p) = (int)ty;
					*(int *)(p + 4) = len;
				}
			}

			Marshal.Copy(data, m_buf, 8, len);

			lbuf = FillAlign(lbuf);

			WriteBuf(lbuf);

			lpos += lbuf;
		}
	}

	virtual public void AddComment(string name, byte[] comment) {
		lock (m_lock) {
			WaitForEnd();

			int l = name.Length + comment.Length;

			int lbuf = l + 8;

			CheckLength(lbuf);

			unsafe {
				fixed (byte* p = m_buf) {
					*(int*)(p) = 0;
					*(int*)(p + 4) = l;
				}
			}
			int i = 8;
			// Each char is cut to one byte, so l counts chars, not encoded bytes.
			foreach (char c in name) {
				m_buf[i++] = (byte)c;
			}
			Array.Copy(comment, 0, m_buf, i, comment.Length);

			WriteBuf(lbuf);

			lpos += lbuf;
		}
	}

	unsafe protected static int WriteCommentToBuf(byte[] result, string str) {
		byte[] b = UTF8Encoding.UTF8.GetBytes(str);
		fixed (byte* p = result) {
			*(int*)(p) = 0;
			*(int*)(p + 4) = b.Length;
		}
		int i = 8;
		foreach (byte c in b) {
			result[i++] = c;
		}

		return i;
	}

	virtual public void AddComment(string s) {
		lock (m_lock) {
			WaitForEnd();

			// Uses the UTF-8 byte count so it matches what WriteCommentToBuf copies.
			int lbuf = UTF8Encoding.UTF8.GetByteCount(s) + 8;

			CheckLength(lbuf);

			WriteCommentToBuf(m_buf, s);

			WriteBuf(lbuf);

			lpos += lbuf;
		}
	}

	virtual public void AddRaw(IntPtr data, int len) {
		lock (m_lock){
			AlignPosition();

			WaitForEnd();
			CheckLength(len);
			Marshal.Copy(data, m_buf, 0, len);
			len = FillAlign(len);
			WriteBuf(len);

			lpos += len;
		}
	}

	public void AddRaw(byte[] data, int len) {
		lock (m_lock){
			AlignPosition();

			WaitForEnd();
			CheckLength(len);
			Buffer.BlockCopy(data, 0, m_buf, 0, len);
			len = FillAlign(len);
			WriteBuf(len);

			lpos += len;
		}
	}

	private void AlignPosition() {
		int i = (int)(lpos % LAlign);
		if (!NeedAlign || i == 0) {
			return;
		}

		WaitForEnd();

		// A filler needs its own 8-byte header. With lpos 4100 the gap is 4092 bytes. With lpos
		// 4090 the gap is only 6, so the filler grows to 4102.
		i = LAlign - i;
		if (i <= 8) {
			i += LAlign;
		}

		Array.Clear(m_buf, 0, i);

		unsafe {
			fixed (byte* p = m_buf) {
				*(int*)(p) = 0;
				*(int*)(p + 4) = i - 8;
			}
		}

		WriteBuf(i);

		lpos += i;
	}

	/// <summary>
	/// Like AlignPosition, but the filler is appended in m_buf after the data, and the padded
	/// length is returned.
	/// </summary>
	private int FillAlign(int len) {
		int i = (len % LAlign);
		if (!NeedAlign || i == 0) {
			return len;
		}

		i = LAlign - i;
		if (i <= 8) {
			i += LAlign;
		}

		Array.Clear(m_buf, len, i);

		unsafe {
			fixed (byte* p = m_buf) {
				*(int*)(p + len) = 0;
				*(int*)(p + len + 4) = i - 8;
			}
		}

		return len + i;
	}

	abstract public string
		FileName {
		get;
		protected set;
	}

	public void Close() {
		if (Closed()) {
			return;
		}

		lock (m_lock) {
			// ensure at least one buffer process is finished. The File Can be destroyed when starting the second process
			WaitForEnd(); 
			
			DoClose();
		}
	}

	virtual public void PrintStatistics(System.IO.TextWriter _tw)
	{
	}

	~RecFileBuffered()
	{
	}

} // class RecFileBuffered


} // namespace bs.sc.ScanStreaming
