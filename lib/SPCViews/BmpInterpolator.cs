/*
 * Turns lines measured at fractional positions into lines at whole positions by linear
 * interpolation between the two latest distinct positions. Lines below the front size use one set
 * of buffers and the rest another, each with its own last and current positions. One AddLine call
 * may emit several lines through the output callback, and every emitted line is passed in the same
 * reused array.
 */
using System;

namespace SPCViews
{
    public class BmpInterpolator
    {
        private int m_FrontSize;

        private double m_LastFront;
        private double m_LastBack;

        private double m_CurFront;
        private double m_CurBack;

        private Int16[] m_BufFront;
        private Int16[] m_BufBack;
        private Int16[] m_TempBuf;

        private Int16[] m_BufBack2;
        private Int16[] m_BufFront2;

        private Action<int, Int16[]> m_OutputLine;
        private int m_NY;

        public BmpInterpolator()
        {
            
        }

        public void Init(int _fsize, int _ny, Action<int, Int16[]> _output)
        {
            m_FrontSize = _fsize+1;
            // -1 marks that no line has arrived yet, so the first line on each side takes the
            // shift branch.
            m_CurBack = m_CurFront = -1;
            m_NY = _ny;
            m_BufBack = new Int16[_ny];
            m_BufFront = new Int16[_ny];
            m_BufBack2 = new Int16[_ny];
            m_BufFront2 = new Int16[_ny];
            m_TempBuf = new Int16[_ny];
            m_OutputLine = _output;
        }

        public void AddLine(double _x, Int16[] _amp)
        {
            if (_x < m_FrontSize)
            {
                Interpolate(_x, _amp, ref m_LastFront, ref m_CurFront, m_BufFront, m_BufFront2);
            }
            else
            {
                Interpolate(_x, _amp, ref m_LastBack, ref m_CurBack, m_BufBack, m_BufBack2);
            }
        }

        private void Interpolate(double _x, Int16[] _amp, ref double _last, ref double _cur, Int16[] _buf, Int16[] _buf2)
        {
            int intx = (int)Math.Floor(_x);
            // A line with the same whole part as the current one is merged into it: its nonzero
            // samples overwrite, zeros count as missing, and the same whole positions are emitted
            // again.
            if (_cur > -1 && intx == (int)Math.Floor(_cur))
            {
                for (int i = 0; i < m_NY; ++i)
                {
                    if (_amp[i] != 0)
                        _buf2[i] = _amp[i];
                }
            }
            else
            {
                Array.Copy(_buf2, _buf, m_NY);
                Array.Copy(_amp, _buf2, m_NY);
                _last = _cur;
                _cur = _x;
            }
            if (_last > -1)
            {
                int intlast = (int)Math.Floor(_last);
                if (intlast - intx <= 4)
                {
                    for (int i = intlast; i > intx; --i)
                    {
                        double dxL = (i - _cur) / (_last - _cur);
                        for (int k = 0; k < m_NY; ++k)
                        {
                            // A sample that is missing on either side gives 0 in the output.
                            if ((_buf2[k] != 0 && _buf[k] != 0))   
                                m_TempBuf[k] = (Int16)Math.Round(_buf[k] * dxL + _buf2[k] * (1 - dxL));
                            else
                                m_TempBuf[k] = 0;
                        }
                        m_OutputLine(i, m_TempBuf);
                    }
                }
            }
        }
    }
}
