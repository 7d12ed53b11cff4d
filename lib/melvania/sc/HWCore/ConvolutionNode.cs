/*
 * Holds one convolution node's settings, an ID from 0 to 3, two channel numbers, a window length
 * and a period count, and builds its sine and cosine tables through ConvolutionTable.
 */
using System;
using System.Linq;
using System.Reflection;

using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class ConvolutionNode
    {
        public const int cMaxConvolutionNodes = 4;
        protected UInt32 m_WP;
        protected UInt32 m_WW;
        public Boolean m_loaded = false;
        public UInt32 m_CNVID;
        public UInt32 m_ChannelA;
        public UInt32 m_ChannelB;
        public ConvolutionTable Sin;
        public ConvolutionTable Cos;

        public UInt32 NPeriods { get { return m_WW; } }
        public UInt32 WindowLength { get { return m_WP; } }

        /// <summary>
        /// Uses a table size of 1024 and a scale shift of 2.
        /// </summary>
        public ConvolutionNode(UInt32 _id, UInt32 _cha, UInt32 _chb, UInt32 _wp, UInt32 _ww) : this(_id, _cha, _chb, _wp, _ww, 1024, 2) { }
        protected UInt32 m_maxSize = 1024;
        public UInt16 cShift = 2;

        public ConvolutionNode(UInt32 _id, UInt32 _cha, UInt32 _chb, UInt32 _wp, UInt32 _ww, UInt32 _maxSize, int _cshift)
        {
            if (_id < 0 || _id > 3)
            {
                throw new ApplicationException(String.Format("*** ConvolutionHelper: Bad Convolution Module ID: {0}", _id));
            }
            m_CNVID = _id;
            m_ChannelA = _cha;
            m_ChannelB = _chb;
            m_WW = _ww;
            m_WP = _wp;
            m_maxSize = _maxSize;
            cShift = ((UInt16)_cshift);

            // Scale is 640000 shifted left by cShift, divided by the window length and capped at
            // 32000; e.g. shift 2 with _wp 100 gives 25600, while _wp 50 would give 51200 and is
            // capped to 32000.
            Int32 scale = (Int32)((640000 << cShift) / _wp);
            scale = Math.Min(scale, 32000);

            UInt16[] cosTbl, sinTbl;
            ConvolutionTable.GetTbl(m_WP, m_WW, scale, out cosTbl, out sinTbl);
            Sin = new ConvolutionTable(sinTbl, m_maxSize);
            Cos = new ConvolutionTable(cosTbl, m_maxSize);
        }
        /// <summary>
        /// Leaves Sin and Cos null.
        /// </summary>
        public ConvolutionNode() { }

        public Int32 Length { get { return (Int32)m_maxSize; } }
    }
}
