/*
 * Packs a short array into bytes and back. Amplitudes are first mapped to an 11-bit log-like code.
 * Each code is then stored as a one-byte delta when it is close to the previous code, or otherwise
 * as a high byte plus a low nibble that shares a byte with the next full value. One scratch buffer
 * sits in a static field under a lock so that Compress calls can reuse it.
 */
using System;

namespace norlania.lib.math.io {
	public class CompressAmpBuf {
		static object lockobj = new object();
		static byte[] line = null;

		static byte[] GetLine(int len) {
			lock (lockobj) {
				byte[] ln = line;
				// The cached buffer is taken out of the field, so two threads never write the same
				// array.
				if (ln != null && ln.Length >= len) {
					line = null;
					return ln;
				}
			}
			return new byte[len];
		}

		static void ReturnLine(byte[] ln) {
			lock (lockobj) {
				if (line == null || line.Length < ln.Length)
					line = ln;
			}
		}

		public static byte[] Compress(short[] src) {
			int n = src.Length;

			int unsure = n * 3 / 2 + 3;
			byte[] dst1 = GetLine(unsure);
			int comp = 2;

			// Only the low 16 bits of the count are stored.
			dst1[0] = (byte)n;
			dst1[1] = (byte)(n >> 8);

			int restpos = -1, restval = 0;
			for (int i = 0; i < n; i++) {
				int amp = Math.Max((int) src[i],0);

				int diff = 0;
				// Example: 1000 halves once to 500 and gains 256, giving 756; 32767 ends at 2047,
				// so amp>>4 always fits in seven bits.
				while (amp >= 512) {
					amp >>= 1;
					diff += 256;
				}
				amp += diff;

				diff = amp - restval;

				if (diff >= -64 && diff < 64)
					dst1[comp++] = (byte) (diff & 0x7f);
				else {
					dst1[comp++] = (byte)((amp >> 4) | 0x80);
					if (restpos < 0) {
						restpos = comp;
						// The nibble byte is written whole here before a later value ORs its high
						// nibble in, so old contents of the reused buffer cannot leak into the
						// output.
						dst1[comp++] = (byte) (amp & 0x0f);
					} else {
						dst1[restpos] |= (byte)((amp & 0x0f) << 4);
						restpos = -1;
					}
				}

				restval = amp;
			}

			byte[] dst = new byte[comp];
			Array.Copy(dst1, dst, comp);
			ReturnLine(dst1);
			return dst;
		}

		public static short[] Uncompress(byte[] buf) {
			int n = buf[0] + (buf[1] << 8);
			short[] re = new short[n];
			int comp = 2;

			int restpos = -1;
			int restval = 0;

			for (int i = 0; i < n; i++) {
				int val = buf[comp++];
				if (val < 128) {
					// Sign-extends the 7-bit delta, so 0x7f becomes -1.
					val |= -(val & 64);
					restval += val;
				}
				else {
					val = (val - 128) << 4;
					if (restpos < 0) {
						restpos = comp;
						val += (buf[comp++] & 0x0f);
					}
					else {
						val += (buf[restpos] >> 4) & 0x0f;
						restpos = -1;
					}
					restval = val;
				}
				restval &= 0x7ff;

				// Reverses the halving: code 756 gives (244+256)<<1 = 1000.
				int a = restval < 512 ? restval : (((restval & 0xff) + 256) << ((restval >> 8) - 1));
				re[i] = (short)a;
			}
			return re;
		}
	}
}
