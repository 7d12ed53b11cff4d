using System;
using System.Linq;

namespace norlania.lib.math.io
{
    /// <summary>
    /// Adaptive compression of amplitude line
    /// </summary>
    public class CompressAmpBuf
    {
        /// <summary>
        /// One buffer is kept between calls; the lock guards the shared slot.
        /// </summary>
        static object lockobj = new object();
        static byte[] line = null;//shared buffer. Reused after return to avoid GC
        
        /// <summary>
        /// Get unused line buf
        /// </summary>
        /// <param name="len">length or buf</param>
        static byte[] GetLine(int len)
        {
            byte[] ln;
            lock (lockobj)
            {
                ln = line;
                if (ln != null && ln.Length >= len)//yes, take it
                {
                    // Taking the buffer empties the slot, so two callers never hold the same one;
                    // a caller that finds it too short allocates a new one.
                    line = null;//mark it as used
                    return ln;
                }
            }
            //allocate new buf
            return new byte[len];

        }
        /// <summary>
        /// Return a buf to pool
        /// </summary>
        /// <param name="ln"></param>
        static void ReturnLine(byte[] ln)
        {
            lock (lockobj)
            {
                // Keeps the larger buffer.
                if (line == null || line.Length < ln.Length) line = ln;
            }
        }



        /// <summary>
        /// Compress a full-length AMP line  
        /// </summary>
        /// <param name="src">amplitude line</param>
        /// <returns>Compressed values in format [len][len][m_1][m_2]...
        /// 1. Each marker is a 7-bit difference value preceeded with "0" bit or the upper part of an 11-bit value preceeded with "1" bit
        /// 2. The lower nibble of a full-scale value goes to a separate byte, which is shared by two consecutive full-scale values
        /// </returns>
        public static byte[] Compress(short[] src)
        {
            int n = src.Length;
            // Worst case is 2 length bytes plus, per value, one marker and half of a shared nibble
            // byte, e.g. n = 100 needs at most 152.
            int maxlen = n * 3 / 2 + 3;//too much for sure
            byte[] buf = GetLine(maxlen);
            //store length 
            int kwrite = 2;//next write position
            // The length is kept in 16 bits, so lines over 65535 values do not round-trip.
            buf[0] = (byte)n;
            buf[1] = (byte)(n >> 8);
            //analize
            int lo = -1;//last lower half-value
            int lastv = 0;
            for (int i = 0; i < n; i++)
            {
                int v = Math.Max((int)src[i], 0);// non-negative
                int low = 0;
                // Halves until below 512, adding 256 per halving. For example, 5000 takes 4
                // halvings to 312, so v = 1336, and Uncompress gives 312 << 4 = 4992.
                while (v >= 512) { v >>= 1; low += 256; }//make it short

                v = v + low;//0-11 bit with pointer

                //now calculate a difference 
                int diff = v - lastv;
                // Differences from -64 to 63 fit a 7-bit signed marker with the top bit clear.
                if (diff >= -64 && diff < 64) buf[kwrite++] = (byte)(diff & 127);//one marker
                else
                {
                    buf[kwrite++] = (byte)((v >> 4) | 128);//upper half marker
                    // Two full-scale values share one nibble byte: the first writes the low half,
                    // and the second ORs into the high half.
                    if (lo < 0)
                    {
                        lo = kwrite;//save it
                        buf[kwrite++] = (byte)(v & 15);
                    }
                    else
                    {
                        buf[lo] |= (byte)((v & 15) << 4);
                        lo = -1;//next lower half appended
                    }
                }

                lastv = v;
            }
            //now write final data
            byte[] retbuf = new byte[kwrite];
            Array.Copy(buf, retbuf, kwrite);

            ReturnLine(buf);
            return retbuf;
        }
        /// <summary>
        /// uncompress
        /// </summary>
        /// <param name="buf">compressed data</param>
        /// <returns>original buffer</returns>
        public static short[] Uncompress(byte[] buf)
        {

            int n = buf[0] + (buf[1] << 8);
            short[] src = new short[n];

            int rptr = 2;
            int lo = -1;//last lower half-value
            int lastv = 0;
            for (int i = 0; i < n; i++)
            {
                //read marker
                int mark = buf[rptr++];
                if (mark < 128)
                {
                    mark |= -(mark & 64);//extend 7-bit marker in case of negative diff
                    lastv += mark;
                }
                else//full-scale upper half of a value
                {
                    mark = (mark - 128) << 4;
                    if (lo < 0)
                    {
                        lo = rptr;
                        mark += (buf[rptr++] & 15);
                    }
                    else
                    {
                        mark += (buf[lo] >> 4) & 15;
                        lo = -1;
                    }
                    lastv = mark;
                }
                //now restore data. We leave strictly 11 bit + pointer dividing it by a power of 2
                lastv &= 2047;
                // Values below 512 come back exactly; larger ones lose the bits shifted out.
                int v = (lastv < 512) ? lastv : ((lastv & 255) + 256) << ((lastv >> 8) - 1);
                src[i] = (short)v;
            }
            return src;

        }
    }
}
