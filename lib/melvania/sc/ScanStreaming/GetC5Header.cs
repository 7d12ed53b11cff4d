/*
 * Builds the integer header array placed at the start of C5 output buffers, and declares the
 * CalcTiltData holder used by the tilt chain segment.
 */
using melvania.lib.StreamFormats;
namespace melvania.sc.ScanStreaming
{
    public class GetC5Header
    {
        public static int[] CreateHeader(C5RecordV2Descriptor rectype, int _menc, int _penc, int tag)
        {
            int NLevel = rectype.RecordType;
            int NFren = rectype.NFreq;
            int NPrb = 2;
            int frenMask = (int)rectype.m_FreqMask;
            int timeMarkerFactor = (int)rectype.getTimeMarkerFactor;
            int[] encInfo = {_menc, _penc};
            int[] cprinfo = rectype.CprInfo;
            // Length in words: 9 fixed, 3 per NPrb entry, 2 for level and count, then the CprInfo
            // entries; 2 entries with 3 CprInfo values gives 20.
            int headerLen = 9 + 3 * NPrb + 2 + cprinfo.Length;
            int[] head = new int[headerLen];
            head[0] = tag;
            head[1] = 0; // SeqNo
            head[2] = 1;
            // Byte count of everything after the first four words, e.g. 64 for a 20-word header.
            head[3] = (headerLen - 4) * 4;
            head[4] = 0;
            head[5] = NFren;
            head[6] = NPrb;
            head[7] = timeMarkerFactor;
            head[8] = frenMask;
            for (int i = 0; i < NPrb; i++)
            {
                head[9+i] = encInfo[i];
                // Both slots after each encoder value start at int.MinValue.
                head[9+NPrb+2*i] = int.MinValue;
                head[9+NPrb+2*i+1] = int.MinValue;
            }
            int M = 9 + 3 * NPrb;
            head[M] = NLevel;
            int Nl = cprinfo.Length;
            head[M+1] = Nl;
            for (int i = 0; i < Nl; i++) head[M + i + 2] = cprinfo[i];
            return head;
        }
    }
    public class CalcTiltData
    {
        public int EncPan;
        public double MaxTime;
        public double[] TiltData;
    }
}
