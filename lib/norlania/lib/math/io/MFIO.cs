/*
 * Stores integer arrays compactly. Each array starts with an 8-byte payload length and the first
 * two values raw, followed by second differences grouped into runs: a header byte, then every
 * value of the run at one byte width (0–4 for 32-bit, 0–2 for 16-bit). Writers pack the array in
 * place, emit runs through the static buffer RWBuf, restore the array with Unpack, and seek back
 * to patch the length, so the stream must be seekable. Readers decode runs from the same buffer,
 * refilling it as it drains, then call Unpack.
 */
using System;
using System.IO;

namespace norlania.lib.math.io {
	public class MFIO {
		private const int LRWBuf = 1048576;
		/// <summary>
		/// A single buffer shared by every read and write call.
		/// </summary>
		private static byte[] RWBuf = new byte[LRWBuf];
		
		/// <summary>
		/// Rebuilds value i = d[i] + 2·v[i−1] − v[i−2]. From 5, 7 and differences 1, 0 it gives 10,
		/// then 13. Arrays of length 2 or less are left unchanged.
		/// </summary>
		private static void Unpack( MemI arr, int len) {
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i] + 2*v - v0;
					arr[i] = vn;

					v0 = v;
					v = vn;
				}
			}
		}

		/// <summary>
		/// Intermediates stay int, but each stored value is truncated to short, just as the packing
		/// in CprWrite16 truncated, so values agree modulo 2^16.
		/// </summary>
		private static void Unpack( MemS arr, int len) {
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i] + 2*v - v0;
					arr[i] = (short)vn;

					v0 = v;
					v = vn;
				}
			}
		}

		private static void CheckAvail( int w, int cnt, int q) {
			if ( cnt > q-w)
				throw new InvalidDataException("Packed data is truncated or corrupt");
		}

		/// <summary>
		/// Signed width in bytes: 0 only for zero, then 1, 2, 3 (24-bit) or 4.
		/// </summary>
		private static int W( int v) {
			if ( v==0)
				return 0;
			if ( v>= -128 && v<128)
				return 1;
			if ( v>=-32768 && v<32768)
				return 2;
			if ( v>=-8388608 && v<8388608)
				return 3;
			return 4;
		}
		   
		public static unsafe void CprWrite32( BinaryWriter bw, MemI arr, int len) {
			// The header byte is (run length − 1) + width·51, so a run holds at most 51 values and
			// the largest header is 4·51 + 50 = 254.
			const int CF32 = 256/5;
			long outof = bw.BaseStream.Position;
			// Length placeholder; with len 0 it stays 0 and no payload follows.
			bw.Write(0L);
			if (len==0)
				return;
			
			// Packing
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i];
					// Smooth data gives small second differences that fit narrow widths; int
					// wraparound is undone the same way by Unpack.
					arr[i] = vn - 2*v + v0;

					v0 = v;
					v = vn;
				}
			}

			fixed ( byte* pb = RWBuf) {
				// Main cycle i=0..len-1
				int r = 0;
				*(int*)(pb+r) = arr[0];
				r+=4;
				if ( len>1) {
					*(int*)(pb+r) = arr[1];
					r+=4;
				}
				// A run keeps its first value's width mv and absorbs single values one width
				// narrower. Two narrower values in a row end the run, and j −= d gives back the
				// pending one. Widths 2,2,1,2,1,1 give a 4-value width-2 run; the next run starts
				// at the 1s.
				for ( int i=2; i<len; ) {
					int imax = Math.Min(len, i+CF32);
					int mv = W( arr[i]);
					int d = 0;
					int j = i+1;
					while ( j<imax) {
						int sv = W( arr[j]);
						if ( sv == mv)
							d=0;
						else if ( sv > mv || sv < mv-1 || d>0)
							break;
						else
							d=1;
						j++;
					}
					j-=d;
					// Flushes first so the header and the whole run fit in the buffer.
					if ( r+(j-i)*mv+1 >= LRWBuf) {
						bw.Write(RWBuf, 0, r);
						r = 0;
					}
					pb[r++] = (byte)( j-i-1 + mv*CF32);
					switch (mv) {
						case 1:
							for ( int k=i; k<j; k++)
								pb[r++] = (byte)arr[k];
							break;
						case 2:
							for ( int k=i; k<j; k++) {
								*(short*)(pb+r) = (short)arr[k];
								r+=2;
							}
							break;
						case 3:
							for ( int k=i; k<j; k++) {
								*(short*)(pb+r) = (short)arr[k];
								// The top byte holds bits 16–23.
								pb[r+2] = (byte)(arr[k]>>16);
								r+=3;
							}
							break;
						case 4:
							for ( int k=i; k<j; k++) {
								*(int*)(pb+r) = arr[k];
								r+=4;
							}
							break;
					}
					i = j;
					}
				
				// We have something to write ?
				if ( r>0) bw.Write(RWBuf, 0, r);
				}
				
			// Return arr to original state
			Unpack( arr, len);
			
			long tmp = bw.BaseStream.Position;

			bw.BaseStream.Seek(   outof,    SeekOrigin.Begin);
			// The stored length excludes the 8-byte field itself.
			bw.Write(  tmp-outof-8);
			bw.BaseStream.Seek(   tmp,    SeekOrigin.Begin);
			}
		   
		public static unsafe void CprWrite16( BinaryWriter bw, MemS arr, int len) {
			// Same scheme for shorts: CF16 = 85 allows 85-value runs and headers up to 2·85 + 84 =
			// 254.
			const int CF16 = 256/3;
			long outof = bw.BaseStream.Position;
			bw.Write(0L);
			if (len==0)
				return;
			
			// Packing
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i];
					arr[i] = (short)(vn - 2*v + v0);

					v0 = v;
					v = vn;
				}
			}

			fixed ( byte* pb = RWBuf) {
				// Main cycle i=0..len-1
				int r = 0;
				*(short*)(pb+r) = arr[0];
				r+=2;
				if ( len>1) {
					*(short*)(pb+r) = arr[1];
					r+=2;
				}
				for ( int i=2; i<len; ) {
					int imax = Math.Min(len, i+CF16);
					int mv = W( arr[i]);
					int d = 0;
					int j = i+1;
					while ( j<imax) {
						int sv = W( arr[j]);
						if ( sv == mv)
							d=0;
						else if ( sv > mv || sv < mv-1 || d>0)
							break;
						else
							d=1;
						j++;
					}
					j-=d;
					if ( r+(j-i)*mv+1 >= LRWBuf) {
						bw.Write(RWBuf, 0, r);
						r = 0;
					}
					pb[r++] = (byte)( j-i-1 + mv*CF16);
					switch (mv) {
						case 1:
							for ( int k=i; k<j; k++)
								pb[r++] = (byte)arr[k];
							break;
						case 2:
							for ( int k=i; k<j; k++) {
								*(short*)(pb+r) = arr[k];
								r+=2;
							}
							break;
					}
					i = j;
					}
				
				// We have something to write ?
				if ( r>0) bw.Write(RWBuf, 0, r);
				}
				
			// Return arr to original state
			Unpack( arr, len);
			
			long tmp = bw.BaseStream.Position;

			bw.BaseStream.Seek(   outof,    SeekOrigin.Begin);
			bw.Write(  tmp-outof-8);
			bw.BaseStream.Seek(   tmp,    SeekOrigin.Begin);
			}

		/// <summary>
		/// Returns the count decoded, normally len. A negative length, or a run needing more bytes
		/// than remain, raises InvalidDataException. Read may return fewer bytes than asked, so t
		/// keeps the actual count.
		/// </summary>
		public static unsafe int CprRead32( BinaryReader br, MemI arr, int len) {
			long l = br.ReadInt64();
			int n=0;
			if (len==0)
				return 0;
			if ( l<0L)
				throw new InvalidDataException("Packed data is truncated or corrupt");

			fixed ( byte* pb = RWBuf) {
				int t = (int)Math.Min( l, LRWBuf);
				t = br.Read(RWBuf, 0, t);
				l -= t;
				int w=0;
				int q = t;
				
				CheckAvail(w, 4, q);
				arr[n++] = *(int*)(pb+w);
				w+=4;
				if ( len>1) {
					CheckAvail(w, 4, q);
					arr[n++] = *(int*)(pb+w);
					w+=4;
					n = 2;
					while ( n<len) {
						// The largest 32-bit run takes 1 + 51·4 = 205 bytes, so whenever more than
						// 255 bytes are buffered, a whole run is present.
						if ( q-w <= 255 && l>0L) {
							// Сдвигаем в начало буфера то, что осталось незадействовано
							for ( int i=w; i<q; i++)
								RWBuf[i-w] = RWBuf[i];
							q-=w; w=0;
							
							t = (int)Math.Min( LRWBuf-q, l);
							t = br.Read(RWBuf, q, t);
							q+=t;
							l-=t; // Physically - должно быть в конце.
						}
						CheckAvail(w, 1, q);
						int rp = pb[w++];
						// Header 110, for example, gives width 110/51 = 2 and count 110 % 51 + 1 =
						// 9, followed by nine 2-byte values.
						int mn = rp / (256/5);
						int cn = rp % (256/5) + 1;
						// Clamping stops a run from writing past len.
						if (cn > len-n)
							cn = len-n;
						switch ( mn) {
							case 0:
								// Width 0 carries no bytes: every difference in the run is zero.
								for ( int i=0; i<cn; i++)
									arr[n+i] = 0;
								break;
							case 1:
								CheckAvail(w, cn, q);
								for ( int i=0; i<cn; i++)
									arr[n+i] = (sbyte)(pb[w++]);
								break;
							case 2:
								CheckAvail(w, cn*2, q);
								for ( int i=0; i<cn; i++) {
									// Слово со знаком
									arr[n+i] = *(short*)(pb+w);
									w+=2;
								}
								break;
							case 3:
								CheckAvail(w, cn*3, q);
								for ( int i=0; i<cn; i++) {
									// Двойное слово с младшим знаком
									int uns = *(ushort*)(pb+w);
									// Casting the top byte to sbyte sign-extends the 24-bit value.
									arr[n+i] = (((sbyte)pb[w+2])<<16) | uns;
									w+=3;
								}
								break;
							case 4:
								CheckAvail(w, cn*4, q);
								for ( int i=0; i<cn; i++) {
									arr[n+i] = *(int*)(pb+w);
									w+=4;
								}										
								break;
						}
						n+=cn;
					}
				}
			}
			Unpack(arr, n);
			return n;
		}

		// Read 16-bit packed array
		
		public static unsafe int CprRead16( BinaryReader br, MemS arr, int len) {
			// Same as CprRead32 for shorts, with headers split by 85. The largest run is 1 + 85·2
			// = 171 bytes, below the refill threshold.
			long l = br.ReadInt64();
			int n=0;
			if (len==0)
				return 0;
			if ( l<0L)
				throw new InvalidDataException("Packed data is truncated or corrupt");

			fixed ( byte* pb = RWBuf) {
				int t = (int)Math.Min( l, LRWBuf);
				t = br.Read(RWBuf, 0, t);
				l -= t;
				int w=0;
				int q = t;
				
				CheckAvail(w, 2, q);
				arr[n++] = *(short*)(pb+w);
				w+=2;
				if ( len>1) {
					CheckAvail(w, 2, q);
					arr[n++] = *(short*)(pb+w);
					w+=2;
					n = 2;
					while ( n<len) {
						if ( q-w <= 255 && l>0L) {
							// Сдвигаем в начало буфера то, что осталось незадействовано
							for ( int i=w; i<q; i++)
								RWBuf[i-w] = RWBuf[i];
							q-=w; w=0;
							
							t = (int)Math.Min( LRWBuf-q, l);
							t = br.Read(RWBuf, q, t);
							q+=t;
							l-=t; // Physically - должно быть в конце.
						}
						CheckAvail(w, 1, q);
						int rp = pb[w++];
						int mn = rp / (256/3);
						int cn = rp % (256/3) + 1;
						if (cn > len-n)
							cn = len-n;
						switch ( mn) {
							case 0:
								for ( int i=0; i<cn; i++)
									arr[n+i] = 0;
								break;
							case 1:
								CheckAvail(w, cn, q);
								for ( int i=0; i<cn; i++)
									arr[n+i] = (sbyte)(pb[w++]);
								break;
							case 2:
								CheckAvail(w, cn*2, q);
								for ( int i=0; i<cn; i++) {
									// Слово со знаком
									arr[n+i] = *(short*)(pb+w);
									w+=2;
								}
								break;
						}
						n+=cn;
					}
				}
			}
			Unpack(arr, n);
			return n;
		}

		
		private static void Unpack( int[] arr, int len) {
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i] + 2*v - v0;
					arr[i] = vn;

					v0 = v;
					v = vn;
				}
			}
		}
		   
		/// <summary>
		/// Writes the same format as the MemI overload, for a plain int array.
		/// </summary>
		public static unsafe void CprWrite32( BinaryWriter bw, int[] arr, int len) {
			const int CF32 = 256/5;
			long outof = bw.BaseStream.Position;
			bw.Write(0L);
			if (len==0)
				return;
			
			// Packing
			if ( len > 2) {
				int v0 = arr[0];
				int v = arr[1];
				
				for ( int i=2; i<len; i++) {
					int vn = arr[i];
					arr[i] = vn - 2*v + v0;

					v0 = v;
					v = vn;
				}
			}

			fixed ( byte* pb = RWBuf) {
				// Main cycle i=0..len-1
				int r = 0;
				*(int*)(pb+r) = arr[0];
				r+=4;
				if ( len>1) {
					*(int*)(pb+r) = arr[1];
					r+=4;
				}
				for ( int i=2; i<len; ) {
					int imax = Math.Min(len, i+CF32);
					int mv = W( arr[i]);
					int d = 0;
					int j = i+1;
					while ( j<imax) {
						int sv = W( arr[j]);
						if ( sv == mv)
							d=0;
						else if ( sv > mv || sv < mv-1 || d>0)
							break;
						else
							d=1;
						j++;
					}
					j-=d;
					if ( r+(j-i)*mv+1 >= LRWBuf) {
						bw.Write(RWBuf, 0, r);
						r = 0;
					}
					pb[r++] = (byte)( j-i-1 + mv*CF32);
					switch (mv) {
						case 1:
							for ( int k=i; k<j; k++)
								pb[r++] = (byte)arr[k];
							break;
						case 2:
							for ( int k=i; k<j; k++) {
								*(short*)(pb+r) = (short)arr[k];
								r+=2;
							}
							break;
						case 3:
							for ( int k=i; k<j; k++) {
								*(short*)(pb+r) = (short)arr[k];
								pb[r+2] = (byte)(arr[k]>>16);
								r+=3;
							}
							break;
						case 4:
							for ( int k=i; k<j; k++) {
								*(int*)(pb+r) = arr[k];
								r+=4;
							}
							break;
					}
					i = j;
					}
				
				// We have something to write ?
				if ( r>0) bw.Write(RWBuf, 0, r);
				}
				
			// Return arr to original state
			Unpack( arr, len);
			
			long tmp = bw.BaseStream.Position;

			bw.BaseStream.Seek(   outof,    SeekOrigin.Begin);
			bw.Write(  tmp-outof-8);
			bw.BaseStream.Seek(   tmp,    SeekOrigin.Begin);
			}
		   
		/// <summary>
		/// Reads the 32-bit format into a plain int array, step for step like the MemI reader.
		/// </summary>
		public static unsafe int CprRead32( BinaryReader br, int[] arr, int len) {
			long l = br.ReadInt64();
			int n=0;
			if (len==0)
				return 0;
			if ( l<0L)
				throw new InvalidDataException("Packed data is truncated or corrupt");

			fixed ( byte* pb = RWBuf) {
				int t = (int)Math.Min( l, LRWBuf);
				t = br.Read(RWBuf, 0, t);
				l -= t;
				int w=0;
				int q = t;
				
				CheckAvail(w, 4, q);
				arr[n++] = *(int*)(pb+w);
				w+=4;
				if ( len>1) {
					CheckAvail(w, 4, q);
					arr[n++] = *(int*)(pb+w);
					w+=4;
					n = 2;
					while ( n<len) {
						if ( q-w <= 255 && l>0L) {
							// Сдвигаем в начало буфера то, что осталось незадействовано
							for ( int i=w; i<q; i++)
								RWBuf[i-w] = RWBuf[i];
							q-=w; w=0;
							
							t = (int)Math.Min( LRWBuf-q, l);
							t = br.Read(RWBuf, q, t);
							q+=t;
							l-=t; // Physically - должно быть в конце.
						}
						CheckAvail(w, 1, q);
						int rp = pb[w++];
						int mn = rp / (256/5);
						int cn = rp % (256/5) + 1;
						if (cn > len-n)
							cn = len-n;
						switch ( mn) {
							case 0:
								for ( int i=0; i<cn; i++)
									arr[n+i] = 0;
								break;
							case 1:
								CheckAvail(w, cn, q);
								for ( int i=0; i<cn; i++)
									arr[n+i] = (sbyte)(pb[w++]);
								break;
							case 2:
								CheckAvail(w, cn*2, q);
								for ( int i=0; i<cn; i++) {
									// Слово со знаком
									arr[n+i] = *(short*)(pb+w);
									w+=2;
								}
								break;
							case 3:
								CheckAvail(w, cn*3, q);
								for ( int i=0; i<cn; i++) {
									// Двойное слово с младшим знаком
									int uns = *(ushort*)(pb+w);
									arr[n+i] = (((sbyte)pb[w+2])<<16) | uns;
									w+=3;
								}
								break;
							case 4:
								CheckAvail(w, cn*4, q);
								for ( int i=0; i<cn; i++) {
									arr[n+i] = *(int*)(pb+w);
									w+=4;
								}										
								break;
						}
						n+=cn;
					}
				}
			}
			// Turns the n decoded differences back into values.
			Unpack(arr, n);
			return n;
		}
	}
}
