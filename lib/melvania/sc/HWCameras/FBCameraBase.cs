/*
 * Declares the abstract base that the hardware cameras derive from, combining the scan functional
 * block with the camera interface. Derived cameras implement the series lifecycle: prepare with a
 * target folder, take shots, then finish the series. They also implement status checks and
 * parameter setting; the progress callback and horizontal angle are shared storage.
 */
namespace melvania.sc.HWCameras
{
    using System;
    using System.Collections.Generic;
    using melvania.lib.Interfaces;
    using melvania.sc.ScanLib;

    #region Camera Base

    public abstract class FBCameraBase : ScanLib.FunctionalBlock, melvania.lib.Interfaces.IHWCamera
    {
        #region Implementation
        public double HAngle { get; set; }
        public Action<int> CallBack
        {
            get { return _callBack; }
            set { _callBack = value; }
        }

        protected FBCameraBase() { }

        public abstract void PrepareCameraForScan(string _folder);

        public abstract bool CheckCameraOn();

        public abstract void CameraOff();

        public abstract bool MakeScanShot(double _angle);

        public abstract CameraStatus UpdateCameraStatus();

        public abstract CameraStatus GetCameraStatus();

        public abstract double DirAngle { get; set; }
        public abstract void SetParameters(CameraParams _cPars);


        public abstract void SetStopRequest();

        /// <summary>
        /// Does nothing by default, so derived cameras with no connection to release need not
        /// override it.
        /// </summary>
        public virtual void Disconnect()
        {
        }

        public abstract List<string> FinishSeries(out List<string> _files);

        #endregion

        private Action<int> _callBack;
    }
    #endregion

}
