/*
 * Defines shared scan-streaming types: a parameter bag for a scan recording, settable encoder
 * data, and small interfaces plus a callback delegate. The working code is
 * EncoderData.GetAngBitMask, which turns angular areas into rows of bits. It makes an optional
 * BitArray per bin of each area's first range (ar[0]..ar[1]), with one bit per bin of its second
 * range, set over every area's padded range and over the padded span of the marker angles. Area
 * bounds are in degrees, while AXR, marker angles and the padding arguments are in AngUnits per
 * full turn; both are scaled to _LBITS bins per turn.
 */
using System;
using System.Collections;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;
using System.Runtime.CompilerServices;
using melvania.sc.HWCore;
using norlania.lib.math.scan;

namespace melvania.sc.ScanStreaming
{
    public class ScanRecordParams
    {
        public string sFromFile;
        public string sToFile;

        public ulong len;
        public long time;
        public double prStart;
        public double prEnd;
        public IRecFile rFile;

        public RecType rType;
        /// <summary>
        /// Both the time and pan-speed termination checks are on by default.
        /// </summary>
        public ScanTerminationOptions ScanTermination = ScanTerminationOptions.CheckTime | ScanTerminationOptions.CheckPanSpeed;
        public bool EnableProgress = true;
        public double[][] areas;
        public int areaNumber;
        public IEncoderData _encData;

        public double HRes;
        public double VRes;

        public double PanStart;
        public double PanEnd;

        public PanCheckOptions CheckPanOptions;
        public IC7ProcBuffers SlowProcess;
        
        public ScanStatusData ScanStatus;

        public bool IsMaint = false;

        public bool UseAbsoluteAzimuth = false;
    }
    public class EncoderData: IEncoderData
    {
        /// <summary>
        /// One full turn in encoder units; values convert to bins as value / AngUnits × _LBITS.
        /// </summary>
        public const double AngUnits = 32768.0;
       // Following constants  must be syncronized with the same constants
       // in ScanMemEncWork.h
        public const int HOR_BITMASK_PADDING = 128;
        public const int VERT_BITMASK_PADDING = 192;

        /// <summary>
        /// Wrapped-mode call of GetAngBitMask; rows are indexed modulo _LBITS and the start index
        /// is dropped.
        /// </summary>
        public static BitArray[] GetAngularMaskBits(IEncoderData _enc, double[][] _areas, Int32 _LBITS, Int32 _dw, Int32 _dh)
        {
            Int32 start;
            return GetAngBitMask(_enc, _areas, _LBITS, _dw, _dh,
                false, out start);
        }
        
        /// <summary>
        /// _LBITS must be a power of two, since indexes wrap with &amp; (_LBITS − 1). In long mode
        /// rows start at _pstart, two bins before the lowest area start, and run without wrap to
        /// the highest area end, skipping columns outside. Columns no area touches stay null.
        /// </summary>
        public static BitArray[] GetAngBitMask( IEncoderData _enc, double[][] _areas, 
            Int32 _LBITS, Int32 _dw, Int32 _dh, bool _long, out Int32 _pstart)
        {
            _pstart = 0;
            int[] _markers = _enc.MarkerAngles;
            // Bits are shifted by AXR so positions count from it; e.g. AXR 8192 with _LBITS 1024
            // gives offs 256.
            int offs = (int)Math.Round(_enc.AXR/AngUnits*_LBITS);
            double len1 = (double)_LBITS/360.0;
            Int32 LongLength = _LBITS;
            if(_long)
            {
                double am = double.MaxValue;
                double aM = int.MinValue;
                foreach(double[] v in _areas)
                {
                    am = Math.Min(v[0], am);
                    aM = Math.Max(v[1], aM);
                }
                _pstart = (int)Math.Floor(am*len1) - 2;
                LongLength = (int)Math.Ceiling(aM*len1) - _pstart;
            }
            BitArray[] res = new BitArray[LongLength];
            unsafe
            {
                double _LBITS_DW =(double) _dw/AngUnits*_LBITS;
                double _LBITS_DH = (double)_dh / AngUnits * _LBITS;
                bool haveSupport = false;
                Int32 Supmin = 0, Supmax = 0;
                // Markers are read as (start, end) pairs: the earliest start and the latest end,
                // each widened by _dh, bound the support span.
                if(_markers != null && _markers.Length > 0 )
                {
                    Int32 m1 = _markers[0];
                    Int32 m2 = _markers[1];
                    for(Int32 i = 1; 2*i < _markers.Length; i++)
                    {
                        m1 = Math.Min(m1, _markers[2*i]);
                        m2 = Math.Max(m2, _markers[2*i+1]);
                    }
                    Supmin = (Int32)Math.Floor((double)m1 / AngUnits* _LBITS - _LBITS_DH) & (_LBITS -1) ;
                    Supmax = (Int32)Math.Ceiling((double)m2 / AngUnits * _LBITS + _LBITS_DH) & (_LBITS - 1); ;
                    haveSupport = true;
                }
                // A support span whose masked end falls below its start gets _LBITS added so the
                // loop runs across the wrap; bits are masked back into range.
                if(Supmax <Supmin) Supmax += _LBITS;
                Int32 dim = _areas.GetLength(0);
                foreach(var ar in _areas)
                {
                    // Columns widen by _dw on each side plus two more bins at the start; e.g. 10°
                    // to 20° with _LBITS 1024 and _dw 0 gives columns 26 to 56.
                    Int32 il1 = (Int32)(ar[0]*len1 - _LBITS_DW-2);
                    Int32 il2 = (Int32)(ar[1]*len1 + _LBITS_DW);
                    Int32 a1 = (Int32)(ar[2] * len1 - _LBITS_DH);
                    Int32 a2 = (Int32)(ar[3] * len1 + _LBITS_DH);

                    if(il2 <il1) il2 += _LBITS;
                    if(a2 < a1) a2 += _LBITS;

                    for(Int32 i1 = il1; i1 <= il2; i1++)
                    {
                        Int32 i2 = i1 - _pstart;
                        if (_long)
                        {
                            if (i2 < 0) continue;
                            if (i2 >= LongLength) continue;
                        }
                        else i2 &= (_LBITS - 1);
                        // Rows are created lazily, the first time a column is reached.
                        if(res[i2] == null)
                            res[i2] = new BitArray(_LBITS, false);
                        for(Int32 j1 = a1; j1 <= a2; j1++)
                        {
                            // Subtraction binds before &, so this is (j1 − offs) masked into
                            // range.
                            Int32 j2 = j1 - offs & (_LBITS - 1);
                            res[i2].Set(j2, true);
                        }
                        // The support span is set in every column an area reaches.
                        if(haveSupport)
                        {
                            for (Int32 j1 = Supmin; j1 <= Supmax; j1++)
                            {
                                Int32 j2 = j1 - offs & (_LBITS - 1);
                                res[i2].Set(j2, true);
                            }
                        }

                    }
                }



                return res;
            }
        }
        #region IEncoderData Memebers

        protected int m_encMirror;

        public int EncMirror
        {
            get
            {
                return m_encMirror;
            }
            set
            {
                m_encMirror = value;
            }
        }

        protected int m_encPan;

        public int EncPan
        {
            get
            {
                return m_encPan;
            }
            set
            {
                m_encPan = value;
            }
        }
        protected int m_encSupportStart;

        public int SupportStart
        {
            get { return m_encSupportStart; }
            set { m_encSupportStart = value; }
        }
        protected int m_encSupportEnd;

        public int SupportEnd
        {
            get { return m_encSupportEnd; }
            set { m_encSupportEnd = value; }
        }
        protected bool m_encHaveSupport;

        public bool EncHaveSupport
        {
            get { return m_encHaveSupport; }
            set { m_encHaveSupport = value; }
        }

        protected double m_AXR;

        public double AXR
        {
            get { return m_AXR; }
            set { m_AXR = value; }
        }
        protected int[] m_MarkerAngles;

        public int[] MarkerAngles
        {
            get { return m_MarkerAngles; }
            set { m_MarkerAngles = value; }
        }

        public int ZeroPanIndex { get; set; }
        #endregion
    }

    public delegate void AngleCrossedCallback();

    public interface IGetAmpPicFromScan
    {
        int PixelsPerTurn { get; }
        void SetArray(int[] amps, int ind0, int npts, int panIdx, int MirIdx);
    }

    internal interface QMemBufferImpl
    {
        uint GetSize();
        unsafe void* GetPtr();
    }

    internal interface QMemHolder
    {
        void PutSize(uint size);
        uint GetSize();
        QMemBufferImpl GetBuffer(bool needWriteAccess);
    }
}
