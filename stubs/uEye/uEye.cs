// Stand-in for the uEye camera SDK (027 IDSVideoDevice). Only the members the project calls.
// No camera is attached: the camera list is empty, and a camera object fails to initialise, so the
// code takes its no-camera path.
using System;
using System.Drawing;
using uEye.Defines;
using uEye.Types;

namespace uEye.Defines
{
    public enum Status
    {
        SUCCESS = 0,
        NO_SUCCESS = -1,
    }
}

namespace uEye.Types
{
    public struct CameraInformation
    {
        public uint DeviceID;
    }

    public struct Range<T>
    {
        public T Minimum;
        public T Maximum;
        public T Increment;
    }

    public struct ImageFormatInfo
    {
        public Size Size;
    }
}

namespace uEye.Info
{
    public static class Camera
    {
        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = new CameraInformation[0];
            return Status.SUCCESS;
        }
    }
}

namespace uEye
{
    public class Camera
    {
        /// <summary>
        /// This event is never raised in this stub. The real SDK raises it for each captured frame.
        /// </summary>
        public event EventHandler EventFrame;

        /// <summary>
        /// Init always fails here, even for an attached camera. The real SDK opens the camera with
        /// the given ID when one is present.
        /// </summary>
        public Status Init(int cameraId) { return Status.NO_SUCCESS; }
        public Status Exit() { return Status.SUCCESS; }

        public readonly CameraMemory Memory = new CameraMemory();
        public readonly CameraTiming Timing = new CameraTiming();
        public readonly CameraAutoFeatures AutoFeatures = new CameraAutoFeatures();
        public readonly CameraGain Gain = new CameraGain();
        public readonly CameraSize Size = new CameraSize();
        public readonly CameraAcquisition Acquisition = new CameraAcquisition();
    }

    /// <summary>
    /// Each call on this object and on the exposure, auto-feature, gain and image-format objects
    /// below returns NO_SUCCESS with zeroed outputs. The real SDK reads or changes the camera's
    /// settings.
    /// </summary>
    public class CameraMemory
    {
        public Status Allocate() { return Status.NO_SUCCESS; }
        public Status GetLast(out int memoryId) { memoryId = 0; return Status.NO_SUCCESS; }
        public Status ToBitmap(int memoryId, out Bitmap bitmap) { bitmap = null; return Status.NO_SUCCESS; }
    }

    public class CameraTiming
    {
        public readonly ExposureControl Exposure = new ExposureControl();
    }

    public class ExposureControl
    {
        public Status GetRange(out Range<double> range) { range = new Range<double>(); return Status.NO_SUCCESS; }
        public Status Get(out double value) { value = 0; return Status.NO_SUCCESS; }
        public Status Set(double value) { return Status.NO_SUCCESS; }
    }

    public class CameraAutoFeatures
    {
        public readonly SoftwareAutoFeatures Software = new SoftwareAutoFeatures();
    }

    public class SoftwareAutoFeatures
    {
        public readonly AutoFeature Shutter = new AutoFeature();
        public readonly AutoFeature WhiteBalance = new AutoFeature();
    }

    public class AutoFeature
    {
        public Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
        public Status SetEnable(bool enable) { return Status.NO_SUCCESS; }
    }

    public class CameraGain
    {
        public readonly HardwareGain Hardware = new HardwareGain();
    }

    public class HardwareGain
    {
        public readonly ScaledGain Scaled = new ScaledGain();
    }

    public class ScaledGain
    {
        public Status GetRed(out int value) { value = 0; return Status.NO_SUCCESS; }
        public Status GetGreen(out int value) { value = 0; return Status.NO_SUCCESS; }
        public Status GetBlue(out int value) { value = 0; return Status.NO_SUCCESS; }
        public Status SetRed(int value) { return Status.NO_SUCCESS; }
        public Status SetGreen(int value) { return Status.NO_SUCCESS; }
        public Status SetBlue(int value) { return Status.NO_SUCCESS; }
    }

    public class CameraSize
    {
        public readonly ImageFormatControl ImageFormat = new ImageFormatControl();
    }

    public class ImageFormatControl
    {
        public Status GetList(out ImageFormatInfo[] list) { list = new ImageFormatInfo[0]; return Status.NO_SUCCESS; }
    }

    public class CameraAcquisition
    {
        public Status Capture() { return Status.NO_SUCCESS; }
        public Status Stop() { return Status.SUCCESS; }
    }
}
