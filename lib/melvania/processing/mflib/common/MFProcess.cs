using System;
using System.Collections;

using melvania.lib.Gen;
using melvania.CorrLib;

namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Base of processing passes. DoClose runs at most once, through EndProcess.
    /// </summary>
    public abstract class MFProcess
    {
        bool m_Complete = false;

        public abstract void DoClose();

        public void EndProcess()
        {
            if( m_Complete )
                return;
            m_Complete = true;
            DoClose();
        }
        public bool IsComplete
        {
            get { return m_Complete; }
        }

        /// <summary>
        /// Throws if any element is not an MFProcess.
        /// </summary>
        public static bool IsArrayComplete(Array arr)
        {
            foreach (MFProcess proc in arr)
                if (!proc.IsComplete)
                    return false;
            return true;
        }
        /// <summary>
        /// Runs every head in the list to completion, logging the elapsed time and setting the
        /// progress text around it.
        /// </summary>
        public static void ComputeChain(ArrayList heads, string str)
        {
            Array arr = heads.ToArray();
            DateTime dt = DateTime.Now;

            LogWin.Default.Log.WriteLine("Start {0}", str);
            ((IProgress)LogWin.Default).SetText("Processing...");
            MFProcHead.Loop(arr);
            ((IProgress)LogWin.Default).SetText("Ready");
            LogWin.Default.Log.WriteLine("{1}: done. Time={0}", DateTime.Now - dt, str);

        }
    }
    /// <summary>
    /// Process of SectionsHeaders
    /// </summary>
    public abstract class MFProcHead : MFProcess
    {
        /// <summary>
        /// Process() - main function. Read when points=P_SECT
        /// </summary>
        public abstract void Process();
        /// <summary>
        /// Passes over all objects while one of them is not complete.
        /// </summary>
        /// <param name="arr">SectionsHeaders arrays</param>
        public static void Loop(Array arr)
        {
            // Repeats full passes until every head reports complete; a head that never completes
            // keeps this loop running.
            do
            {
                foreach (MFProcHead proc in arr)
                    if (!proc.IsComplete)
                        proc.Process();
            }
            while (!MFProcess.IsArrayComplete(arr));
        }
    }
    /// <summary>
    /// Dynamic Byte Array
    /// </summary>
    public class DynamicByteArray
    {
        byte[] m_arr;
        int len;
        int initlen;
        public DynamicByteArray(int _init)
        {
            initlen = _init;
        }
        /// <summary>
        /// Returns a buffer of at least l bytes. On growth the old content is discarded, and the
        /// buffer is never smaller than the initial size.
        /// </summary>
        public byte[] getArray(int l)
        {
            if (l > len)
            {
                len = Math.Max(l, initlen);
                m_arr = new byte[len]; // len
            }
            return m_arr;
        }
        /// <summary>
        /// Grows the buffer to exactly l bytes and keeps its content; never shrinks it.
        /// </summary>
        public byte[] Realloc(int l)
        {
            byte[] arr;
            if (l <= len)
                return m_arr;
            arr = new byte[l];
            for (int i = 0; i < len; i++)
                arr[i] = m_arr[i];
            m_arr = arr;
            len = l;
            return m_arr;
        }
        public int Length
        {
            get { return len; }
        }
    }
    /// <summary>
    /// Abstract MFProcessPoint class - one byte point
    /// </summary>
    public abstract class MFProcessPoint : MFProcess
    {
        /// <summary>
        /// Specify number of pass
        /// </summary>
        /// <param name="np">Number of pass</param>
        public abstract void SetNPass(int np);
        /// <summary>
        /// Say it wants current section or not
        /// </summary>
        /// <param name="head">current section</param>
        /// <returns>wants it or not</returns>
        public abstract bool WantSect(C3DSectHeader head);
        /// <summary>
        /// Computes next deflection angle (except the first)
        /// </summary>
        /// <param name="val">Current value of pixel position</param>
        /// <returns>int [] {sign,start,stop (,pixel for line)}; next=0 means end of line sign=0: no consider, sign =2: end of all 
        /// </returns>
        public abstract int[] NextAngle(int[] val);
        /// <summary>
        /// Process one point
        /// </summary>
        /// <param name="type">Point type: raw point, TagPoints value, elc henomenon , tilt amp&phase</param>
        /// <param name="pt">Value of point</param>
        /// <param name="ax">Pixel units of horizontal position </param>
        /// <param name="ay">Pixel units of vertical position</param>
        /// <param name="qjmp">Line sifting its angle</param>
        /// <param name="pts">Present points points[0]=horizontal sign points[1], points[2], [points[3]>=0 - angle LOW, HIGH,  current point position </param>
        /// <param name="hfind">0 left forward, 1 left backward, 2 right forward, 3 right backward</param>
        /// <param name="wantit">Whether to compute or not </param>
        /// <param name="crx">for resolved points - RayInfoEx</param>
        public abstract void Process(MFPtsLineType type, AmpDistPT[] pt, int ax, int ay, Boolean qjmp, int[] pts, int hfind, out bool wantIt, CorrectorVD[] crx = null);
        /// <summary>
        /// Aborts calculation
        /// </summary>
        public abstract void Abort();
    }
}
