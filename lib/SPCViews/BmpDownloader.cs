/*
 * Copies scan lines from a ModelWrapper into the SPCFormManager display. UpdateImagePtr polls the
 * model for the current line count and fetches new lines as compressed chunks of at most
 * m_MaxCount. It uncompresses them and feeds them to a BmpInterpolator, whose output reaches the
 * form through SetLine. AskBmp and AskBmpBack instead fetch uncompressed lines one by one, at most
 * eleven per call. Setting m_TerminateDownLoad stops these loops at their next check; as a
 * ManualResetEvent it stays set until it is reset.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using norlania.lib.math.io;

namespace SPCViews
{
    class BmpDownloader
    {
        public bool HasError;
        /// <summary>
        /// Used as the chunk size for compressed fetches and the refresh interval in SetLine;
        /// halved, it gives the per-call limit in AskBmp and AskBmpBack.
        /// </summary>
        private const int m_MaxCount = 20;

        internal ManualResetEvent m_TerminateDownLoad = new ManualResetEvent(false);

        private int bmp_ptrF;
        private int bmp_ptrB;

        private int bmp_sizeF;
        private int bmp_sizeB;
        private BmpInterpolator bmp_interp;

        private int m_count;
        /// <summary>
        /// Index of the first line UpdateImagePtr has not fetched yet; it is kept between calls so
        /// each poll resumes there.
        /// </summary>
        private int m_curptr = 0;
        internal readonly ModelWrapper m_Model;
        internal readonly SPCFormManager m_Form;

        private static long ShortBufsLength;
        private static long ByteBufLength;


        internal BmpDownloader(int edgeF, int edgeB, int ny, ModelWrapper  _wrapper)
        {
            m_Model = _wrapper;
            m_Form = m_Model._spcFormManager;
            bmp_interp = new BmpInterpolator();
            // Lines whose position is below edgeF + 1 go to the interpolator's front buffers, the
            // rest to its back buffers.
            bmp_interp.Init(edgeF, ny, SetLine);
            bmp_sizeF = edgeF;
            m_curptr = 0;
            bmp_sizeB = edgeB;
        }

        private void InitPointers(int pf, int pb)
        {
            bmp_ptrF = bmp_sizeF >= 0 ? pf : -1;
            bmp_ptrB = bmp_sizeB >= 0 ? pb : -1;
        }

        internal void UpdateImagePtr()
        {
            HasError = false;
            try
            {
                int nlines;
                bool bready;
                while (true)
                {
                    try
                    {
                        // A failure here ends polling with HasError set, but the form is still
                        // refreshed after the loop.
                        m_Model.GetImageCurrentNLines(out nlines, out bready);
                    }
                    catch
                    {
                        HasError = true;
                        break;
                    }
                    {
                        byte[][] data;
                        double[] ys;
                                           
                        // Example: m_curptr 0 and nlines 45 fetch ranges starting at 0, 20 and 40,
                        // the last one ending at 45.
                        for (int i = m_curptr; i < nlines; i = Math.Min(i + m_MaxCount, nlines))
                        {
                            try
                            {
                                m_Model.GetNCompressedRawScanLines(i, Math.Min(i + m_MaxCount, nlines), out ys, out data);
                            }
                            catch
                            {
                                HasError = true;
                                // A failed chunk returns at once, without refreshing the form or
                                // advancing m_curptr.
                                return;
                            }
                            for (int j = 0; j < ys.Length; j++)
                            {
                                Int16[] _uncomliinedbuf = CompressAmpBuf.Uncompress(data[j]);
                                // Running totals, shared by all instances, of uncompressed bytes
                                // (two per Int16) and of compressed bytes received.
                                ShortBufsLength += _uncomliinedbuf.Length * 2;
                                ByteBufLength += data[j].Length;
                                bmp_interp.AddLine(ys[j], _uncomliinedbuf);
                            }
                            if (m_TerminateDownLoad.WaitOne(0))
                                return;
                        }
                    }
                    m_curptr = nlines;
                    if (m_TerminateDownLoad.WaitOne(0))
                        return;    
                    // Once the model reports the image ready, the loop exits after this pass;
                    // otherwise it polls again after 100 ms.
                    if (bready)
                        break;
                    System.Threading.Thread.Sleep(100);
                }
                m_Form.PRefresh();
            }
            catch
            {
                HasError = true;
            }
        }

        public int AskBmpBack(int ptr, int old_ptr)
        {
            int count = 0;
            bool result = false;

            try
            {
                while ((++ptr) <= old_ptr)
                {
                    if (m_TerminateDownLoad.WaitOne(1))
                    {
                        result = true;
                        break;
                    }
                    Int16[] buf = m_Model.GetScanLine(ptr);
                    m_Form.SetScanLine(ptr, buf);
                    count++;
                    if (count > m_MaxCount/2) break;
                }
                if (!result) m_Form.PRefresh();
                return --ptr;
            }
            catch (Exception e)
            {
                // A lost service endpoint sets the terminate event, so later calls stop too; the
                // index of the line that failed is returned.
                if (e is EndpointNotFoundException)
                    m_TerminateDownLoad.Set();
                return ptr;
            }
        }


        public int AskBmp(int _ServerPtr, int _ClientPtr)
        {
            int count = 0;
            bool result = false;
            try
            {
                // Walks backward from _ClientPtr down to _ServerPtr + 1 and returns the next line
                // still to fetch. Example: server 10 and client 13 fetch 13, 12 and 11 and return
                // 10.
                while (_ServerPtr < _ClientPtr)
                {
                    if (m_TerminateDownLoad.WaitOne(0))
                    {
                        result = true;
                        break;
                    }
                    Int16[] buf = m_Model.GetScanLine(_ClientPtr);

                    m_Form.SetScanLine(_ClientPtr, buf);
                    _ClientPtr--;
                    count++;
                    if (count > m_MaxCount/2) break;
                }
                if (!result) m_Form.PRefresh();
                return _ClientPtr;
            }
            catch (Exception e)
            {
                if (e is EndpointNotFoundException)
                    m_TerminateDownLoad.Set();
                // On an error the result is _ServerPtr + 1, whatever lines were already fetched.
                return ++_ServerPtr;
            }
        }

        private static System.Windows.Forms.Timer myTimer = new System.Windows.Forms.Timer();

        private void SetLine(int ptr, Int16[] line)
        {
            m_Form.SetScanLine(ptr, line);
            // m_count persists between calls, so the form refreshes once every 20 interpolated
            // lines.
            if ((++m_count) == m_MaxCount)
            {
                m_Form.PRefresh();
                m_count = 0;
            }
        }

        private void AskOneSide(int _ServerPtr, int _size, ref int _clientPtr)
        {
            if (_size >= 0 && _ServerPtr < _clientPtr)
                _clientPtr = AskBmp(_ServerPtr, _clientPtr);
        }
    }
}
