/*
 * Declares the contract for a record processor. Setters supply scan, stream and configuration
 * parameters and a coil-saving callback. Segment, tag, angle and point calls feed it records, and
 * coil-finishing, close and abort calls end the work.
 */
using System;

namespace norlania.lib.math.scan
{
    /// <summary>
    /// Signature of the callback passed to SetSaveCoilCallback. It takes a point count with its
    /// point array, a time, two step values and a coil number.
    /// </summary>
    public delegate void SaveCoilCallback(int _npts, int[] _pts, long _time, int _tstep, int _vstep, int _ncoil);

    public interface IC7ProcRecords
    {
        void SetScanParams(double _hdens, double _vdens, double[][] _areas, int[] _marker);
        void SetStreamInfo(int _ctype, int _ww, int _npan, int _nmirr);
        void SetConfParams(object _Config, double[] _Temp, double _zpi);
        void SetSaveCoilCallback(SaveCoilCallback _save);
        bool WantTag(int tag);
        bool SetTag(int tag);
        void StartSegment(long time, int recnum);
        void ProcessOther(long time, int tag, int len, int pan, int mirr, IntPtr rec);
        void ProcessAngle(long time, int pan, int mirror);
        void SetScanStatusData(ScanStatusData scanstat);
        void Close();
        void Abort();
        void EndSegment();
        void ProcessPoints(int kern, long stime, int recnum, int ncoil, int[] workbuf, int idx, int lpt, IntPtr conv, int lconvpt, int npts, int[] areas);
        void PreFinishCoil(C7PointsBuffer _buf, int nkern);
        void FinishCoil(C7PointsBuffer _buf);
        int GetOutLPT();
    }
}
