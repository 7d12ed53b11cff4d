/*
 * Drives a DSP over a DspTransport in two ways: firmware upload in echoed blocks of at most 15
 * bytes, and register reads and writes as fixed-size frames. A command frame is 7 bytes: the
 * command code, an address byte, a 4-byte little-endian argument and a checksum. A reply fills a
 * 5-byte buffer whose byte sum must end in 0xff before its first four bytes are read as an Int32.
 * The wr and rd buffers belong to the instance, so senders and readers lock on it to keep frames
 * from interleaving.
 */
using System;
using System.IO;
using System.Reflection;

using melvania.lib.HWEnv;


namespace melvania.sc.Deflection
{
	public enum DspCommand
	{
		RREG = 1,
		WREG = 2
	}

	public class DspProtocol
	{
		// maximal size of firmware block in bytes
		private const int BlockSize=15;

		protected DspTransport t;
		protected byte[] wr=new byte[7];
		protected byte[] rd=new byte[5];
		
		public DspProtocol(DspTransport t)
		{
			this.t=t;
		}

		public DspTransport Transport 
		{
			get 
			{
				return t;
			}
			set 
			{
				t=value;
			}
		}

		protected void FatalError(string msg)
		{
			HWEnv.WriteLine(msg);
			throw new ApplicationException(msg);
		}

		public bool AutoBaud()
		{
			lock (this)
			{
				t.ClearReceiver();
				// Sends byte 65 up to 20 times and stops at the first byte the DSP returns; after
				// 20 silent tries it returns false.
				for (int i=0; i<20; i++)
				{
					t.WaitXmitEmpty();
					t.WriteByte(65);
					t.WaitXmitEmpty();
					if (t.ReadOnce())
					{
						HWEnv.WriteLine("DSP AutoBaud: processor responded after {0} tries", i);
						return true;
					}
				}
			}
			HWEnv.WriteLine("DSP: autobaud failed");
			return false;
		}

		/// <summary>
		/// Writes len bytes of a and expects the DSP to echo each one back, returning false on the
		/// first missing or differing byte. A zero length sends nothing and succeeds, so the upload
		/// loops end cleanly when the data size is a multiple of the block size.
		/// </summary>
		public bool LoadBlock(byte[] a, int len)
		{
			if (len==0)
				return true;

			if (len>BlockSize)
				throw new ArgumentException("Invalid DSP firmware block size");
			if (len>a.Length)
				throw new ArgumentException("Insufficient size of DSP firmware block buffer");

			t.WaitXmitEmpty();
			t.Write(a, len);

			t.WaitXmitEmpty();
			for (int i=0; i<len; i++)
			{
				if (!t.ReadOnce())
					return false;
				if (t.GetByte()!=a[i])
					return false;
			}
			return true;
		}

		public void LoadFromFile(string fn)
		{
			byte[] buf=new byte[BlockSize];
			int n=buf.Length;

			HWEnv.WriteLine("DSP: loading firmware from file: {0}", fn);
			using (FileStream s=new FileStream(fn, FileMode.Open, FileAccess.Read))
			{
				int len;
				lock (this)
				{
					// Reading goes on only while a full 15-byte block comes back; a 30-byte file
					// sends 15 bytes, then 15, then an empty block that passes.
					do 
					{
						len=s.Read(buf, 0, n);
						if (!LoadBlock(buf, len))
							FatalError("DSP: firmware load error");
					} while (len==n);
				}
			} 
		}

		/// <summary>
		/// The resource name is the namespace plus ".bit." plus name, e.g. "fw" gives
		/// "melvania.sc.Deflection.bit.fw".
		/// </summary>
		public void LoadFromResource(string name)
		{
			byte[] buf=new byte[BlockSize];
			int n=buf.Length;

			string fn="melvania.sc.Deflection"+".bit."+name;
			HWEnv.WriteLine("DSP: loading firmware from resource: {0}", fn);
			using (Stream s=typeof(DspProtocol).Assembly.GetManifestResourceStream(fn))
			{
				// FatalError throws, so Read is never reached with a null stream.
				if (s==null)
					FatalError("DSP: firmware resource not found: "+fn);

				int len;
				lock (this)
				{
					do 
					{
						len=s.Read(buf, 0, n);
						if (!LoadBlock(buf, len))
							FatalError("DSP: firmware load error");
					} while (len==n);
				}
			} 
		}

		/// <summary>
		/// The send, the reply read and its check and decoding share one lock, so another thread
		/// can neither interleave a command nor overwrite the shared reply buffer meanwhile.
		/// </summary>
		public int Command(DspCommand cmd, int addr, int arg)
		{
			lock (this)
			{
				SendCommand(cmd, addr, arg);
				t.ReadMarked(rd);
				if (!CheckSummOk(rd))
					FatalError("DSP: check summ mismatch");
				return BitConverter.ToInt32(rd, 0);
			}
		}

		public void SendCommand(DspCommand cmd, int addr, int arg)
		{
			if (addr<0 || addr>255)
				throw new ArgumentOutOfRangeException("addr");
			wr[0]=(byte)cmd;
			wr[1]=(byte)addr;

			PackInt(arg, wr, 2);
			wr[6]=CheckSumm(wr, 6);

			t.WaitXmitEmpty();
			// Stale bytes are dropped once the previous frame has gone out, so the next read sees
			// only this command's reply.
			t.ClearReceiver();
			t.WriteMarked(wr);
			t.Sleep(10);
		}

		public void WriteRegister(int addr, int val)
		{
			// A write counts as done only when the reply equals val; any other reply is fatal.
			int res=Command(DspCommand.WREG, addr, val);
			if (res!=val)
				FatalError(string.Format("DSP: write value check failed: addr {0} val {1} ret {2}", addr, val, res));
		}

		public void WriteRegisterNoAnswer(int addr, int val)
		{
			// The reply is left in the receiver, and the next SendCommand clears it.
			lock (this)
				SendCommand(DspCommand.WREG, addr, val); // do not check answer
		}

		public int ReadRegister(int addr)
		{
			return Command(DspCommand.RREG, addr, 0);
		}

		/// <summary>
		/// Little-endian: 0x12345678 is stored as 78 56 34 12 starting at offset.
		/// </summary>
		public void PackInt(int val, byte[] data, int offset)
		{
			data[offset]=AsByte(val);
			data[offset+1]=AsByte(val>>8);
			data[offset+2]=AsByte(val>>16);
			data[offset+3]=AsByte(val>>24);
		}

		protected static byte AsByte(int x)
		{
			return (byte)(x & 0xff);
		}

		protected byte CheckSumm(byte[] dat, int len) 
		{
			// Subtracting each byte from 0xffff makes the bytes plus the result sum to 0xff modulo
			// 256: for bytes 2 and 5, 0xffff-7=0xfff8 gives 0xf8, and 7+0xf8=0xff.
			ushort res=0xffff;
			for (int i=0; i<len; i++)
				res-=dat[i];
			return AsByte(res);
		}

		protected bool CheckSummOk(byte[] dat, int len)
		{
			// Accepts a frame whose bytes, checksum included, sum to 0xff in the low byte, which
			// is what CheckSumm produces.
			int sum=0;
			for (int i=0; i<len; i++)
				sum+=dat[i];
			sum&=0xff;
			return sum==0xff;
		}

		protected bool CheckSummOk(byte[] dat)
		{
			return CheckSummOk(dat, dat.Length);
		}
	}
}
