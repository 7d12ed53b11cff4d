/*
 * Collects counters and signal sums for one scan pass and prints them as a text report. MarkError
 * saves a snapshot of the source counters and copies a window of words around a faulty pointer in
 * the current buffer into a fixed-size log. PrintStatistics prints the counters and a signal
 * summary, then dumps that log in hex. Warnings are raised for nonzero error counters, unlisted
 * source codes and signal values beyond fixed limits. BufStart, BufLength and BufId must describe
 * the current buffer before MarkError is called.
 */
using System;
using System.IO;
using System.Text;

namespace norlania.lib.math.scan
{

    public class ScanStatusData
    {
        public const int STATUS_OK = 0;
        public const int STATUS_OTHER_ERROR = 1;
        public const int STATUS_WRONG_SPEED = 2;
        public const int STATUS_STOP_REQUEST = 3;
        public const int STATUS_GET_DELIVERY_ERROR = 4;
        #region statistics stuff

        public int PassNumber;  // [0-3]
        public bool IsCalibr;
        public int[] NJump = new int[5];
        public int ScanStatus;
        public int NInpBuffers;
        public int NOutBuffers;
        public int NInputRecords;
        public int NOutputRecords;
        public int NBrokenRecords;
        /// <summary>
        /// Indexed by source code 0..255; PrintLogSrcs reads all 256 entries.
        /// </summary>
        public int[] SourcesCount = new int[256];
        /// <summary>
        /// Up to 10 snapshots are kept; later ones are dropped.
        /// </summary>
        private int[][] SrcCountCopy = new int[10][];
        public int NMissedHeads;
        public int NZeroes;
        public int NZeroLength;
        public int NSpecialWord;
        public int[] CbusSourcesCount = new int[128];

        public double MaxXTalk;
        public double SumHFBase;
        public double MaxHFSignal;
        public double MaxLFSignal;
        public long NPts;
        public int LastPan;

        #region Buffer log

        private const int BufLogLen = 1024;
        /// <summary>
        /// Each record is BufId, first word index, word count and error word index, followed by the
        /// copied words.
        /// </summary>
        private int[] BufLog = new int[BufLogLen];
        /// <summary>
        /// Log position of the newest record, or -1 when there is none.
        /// </summary>
        private int BufLastErr = -1;
        public int BufId;
        public IntPtr BufStart;   // points addres of the start of buffer        
        public int BufLength;     // length of the buffer dwords

        private int BufLogPtr;    // hteoretically can work for many errors in the same buffer,
        // but actually write only the buffer content of the  last one.
        // This behavoir can be overridden if the last error has not been written yet

        #endregion

        #endregion

        private const int limXT = 100;
        /// <summary>
        /// Limits against which PrintStatistics compares the square-rooted values.
        /// </summary>
        private const int limBase = 1000;
        private const int limSignal = 300;


        /// <summary>
        /// The getters treat the stored fields as squared values: averages are the square root of
        /// the sum over NPts (0 with no points), and maxima are the square root of the stored
        /// value.
        /// </summary>
        public double GetAvgXTalk() { return NPts == 0 ? 0 : Math.Sqrt(MaxXTalk / NPts); }
        public double GetMaxHFSignal() { return Math.Sqrt(MaxHFSignal); }
        public double GetMaxLFSignal() { return Math.Sqrt(MaxLFSignal); }
        public double GetAvgHFBase() { return NPts == 0 ? 0 : Math.Sqrt(SumHFBase / NPts); }

        public unsafe void MarkError(IntPtr ptr, bool savestat)
        {
            if (savestat)
            {
                for (int i = 0;i < SrcCountCopy.Length; i++)
                {
                    if (SrcCountCopy[i] == null)
                    {
                        SrcCountCopy[i] = (int[])SourcesCount.Clone();
                        break;
                    }
                }
            }
            // A record needs at most 4 header words plus 16 data words, so stopping 20 short of
            // capacity keeps every write inside BufLog.
            if (BufLogPtr >= (BufLogLen - 20))
                return;

            // The pointer becomes a word index, and pointers outside the buffer are ignored. The
            // ±8 window is clipped to the buffer: index 3 gives s = 0 and e = 11.
            long li = ((long)ptr - (long)BufStart) / 4;
            if (li < 0 || li >= BufLength)
                return;
            int i1 = (int)(li);
            int s = Math.Max(i1 - 8, 0);
            int e = Math.Min(i1 + 8, BufLength);
            // If the newest record belongs to the same buffer, a window already covered is
            // dropped, and an overlapping one extends that record in place without storing the new
            // error index. This works only because the newest record is always last in the log.
            if (BufLastErr >= 0 && BufLog[BufLastErr] == BufId)
            {
                int rs = BufLog[BufLastErr + 1];
                int re = BufLog[BufLastErr + 2];
                int re1 = rs + re;
                if (e < re1)
                    return;
                if (s < re1)
                {
                    // print it 
                    int delta = rs - (BufLastErr + 4);
                    for (int i = re1; i < e; i++)
                        BufLog[i - delta] = *((int*)BufStart + i);
                    BufLog[BufLastErr + 2] = e - rs;
                    BufLogPtr = e - delta;
                    return;
                }
            }

            BufLastErr = BufLogPtr;
            BufLog[BufLogPtr++] = BufId;
            BufLog[BufLogPtr++] = s;
            BufLog[BufLogPtr++] = e - s;
            BufLog[BufLogPtr++] = i1;
            int delta1 = s - BufLogPtr;
            for (int i = s; i < e; i++)
                BufLog[i - delta1] = *((int*)BufStart + i);
            BufLogPtr = e - delta1;
        }

        /// <summary>
        /// Prints and sets the warning flag only for a nonzero value.
        /// </summary>
        private void PrintWarn(string _msg, int _val, TextWriter _tw, ref bool _warn)
        {
            if (_val != 0)
            {
                _tw.WriteLine(warn + "  {0}: {1}", _msg, _val);
                _warn = true;
            }
        }

        public void PrintStatistics(TextWriter _log, out bool _warn)
        {
            int ner;
            PrintStatistics(_log, null, out _warn, out ner);
        }

        static string warn = "Warning,";

        /// <summary>
        /// _nerr also counts misplaced zeroes, which are printed without a warning.
        /// </summary>
        public void PrintStatistics(TextWriter _log, Func<int, string> _convertSources, out bool _warn, out int _nerr)
        {
            _warn = false;
            _nerr = 0;
            _log.WriteLine(string.Format(" C5/C7 stream: Input records {0}, output records {1}", NInputRecords, NOutputRecords));
            _log.WriteLine(string.Format("Output points: {0}", NPts));
            if (NZeroes != 0)
                _log.WriteLine(string.Format("  Misplaced Zeroes: {0}", NZeroes));
            PrintWarn("Headers with zero length", NZeroLength, _log, ref _warn);
            PrintWarn("Not Written Words", NSpecialWord, _log, ref _warn);
            PrintWarn("Misplaced non-headers", NMissedHeads, _log, ref _warn);
            PrintWarn("Broken Records", NBrokenRecords, _log, ref _warn);

            _nerr = NZeroes + NZeroLength + NSpecialWord + NMissedHeads + NBrokenRecords;

            PrintLogSrcs(SourcesCount, "  Sources:", ref _warn, _log, _convertSources);
            string cbus = CbusSources();
            _log.WriteLine("  CBUS Sources:  {0}", cbus == null ? "no CBUS data" : cbus);
            foreach (int[] S in SrcCountCopy)
            {
                if (S != null)
                    PrintLogSrcs(S, "  Sources at error:", ref _warn, _log, _convertSources);
            }

            double avgXT = GetAvgXTalk();
            double maxhf = GetMaxHFSignal();
            double maxlf = GetMaxLFSignal();
            double avghfbase = GetAvgHFBase();
            string w = "";
            string s = string.Format("Base: {0:F2}", avghfbase);
            if (avghfbase < limBase)
                w = warn;
            if (IsCalibr)
            {
                s += string.Format(", XTalk: {0:F2}", avgXT);
                if (avgXT > limXT)
                    w = warn;
            }
            else
            {
                s += string.Format(", MaxLF: {0:F2}, MaxHF: {1:F2}", maxlf, maxhf);
                // && binds tighter than ||, so this warns for low LF on pass 0, or for low HF on
                // any pass.
                if (PassNumber == 0 && maxlf < limSignal || maxhf < limSignal)
                    w = warn;
            }
            if (w != "")
            {
                _warn = true;
            }
            _log.WriteLine("{0}  {1}", w, s);

            // Offsets print as byte offsets (word index × 4) in hex, with eight words per line.
            if (BufLogPtr > 0)
            {
                for (int i = 0; i < BufLogPtr; )
                {
                    int bufid = BufLog[i];
                    int st = BufLog[i + 1];
                    int ln = BufLog[i + 2];
                    int pos = BufLog[i + 3];
                    _log.WriteLine("Error in buffer {0} at {1:X6}", bufid, pos * 4);
                    i += 4;
                    string q = null;
                    for (int j = 0; j < ln; j++)
                    {
                        if (q == null)
                            q = string.Format("{0:X6}:", (st + j) * 4);
                        q += string.Format(" {0:X8}", BufLog[i + j]);
                        if (j % 8 == 7)
                        {
                            _log.WriteLine(q);
                            q = null;
                        }
                    }
                    if (q != null)
                        _log.WriteLine(q);
                    i += ln;
                }
            }
        }

        /// <summary>
        /// Lists each nonzero count as code=&gt;count, separated by ';'. The code is two hex digits
        /// unless _convertSources is given. Any code outside the listed set puts the warning prefix
        /// on the line and sets _warn.
        /// </summary>
        private void PrintLogSrcs(int[] S, string header, ref bool _warn, TextWriter _log, Func<int, string> _convertSources)
        {
            string pref = "";
            string s = "";
            string pref1 = "";
            for (int i = 0; i < 256; i++)
            {
                if (S[i] != 0)
                {
                    string code;
                    if (_convertSources == null)
                    {
                        code = string.Format("{0:X2}", i);
                    }
                    else
                    {
                        code = _convertSources(i);
                    }
                    s += string.Format(pref1 + "  {0}=>{1}", code, S[i]);
                    pref1 = ";";

                    switch (i)
                    {
                        // known!
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                        case 68:
                        case 0xA5:
                        case 0x55:
                        case 0xA7:
                            break;

                        default:
                            pref = warn;
                            _warn = true;
                            break;
                    }
                }
            }
            _log.WriteLine(pref + header + s);
        }

        /// <summary>
        ///  builds a string of the following form
        ///  "BK02=>1; BLxx=>300"
        /// </summary>
        /// <returns></returns>
        private string CbusSources()
        {
            // Returns null when every count is zero, which PrintStatistics prints as "no CBUS
            // data".
            StringBuilder sb = null;
            int L = CbusSourcesCount.Length;
            for (int i=0;i<L;i++)
            {
                int cnt = CbusSourcesCount[i];
                if (cnt > 0)
                { 
                    if (sb == null)
                        sb= new StringBuilder();
                    else
                        sb.Append(";  ");

                    string code;
                    switch (i)
                    {
                        case 1: code = "BK02"; break;
                        case 8: code = "BLxx"; break;
                        case 11: code = "BPxx"; break;
                        default:
                            code = i.ToString("X2");
                            break;
                    }
                    sb.AppendFormat("{0}=>{1}", code, cnt);
                }
            }
            return sb==null?null:sb.ToString();
        }
    }
}
