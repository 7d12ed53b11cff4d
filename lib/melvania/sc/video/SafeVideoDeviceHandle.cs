/*
 * Wraps a video device descriptor, treating -1 as invalid and closing it through
 * LinuxVideoDevice.v4l2_close.
 */
using melvania.lib.Interfaces;
using Microsoft.Win32.SafeHandles;

namespace melvania.sc.video
{
    public class SafeVideoDeviceHandle : SafeHandleMinusOneIsInvalid, ISafeVideoDeviceHandle
    {
        private SafeVideoDeviceHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return LinuxVideoDevice.v4l2_close(handle) > 0;
        }

        public bool CloseHandle()
        {
            var released = ReleaseHandle();
            // Marking the handle invalid stops the runtime from calling ReleaseHandle on it again
            // later.
            SetHandleAsInvalid();
            return released;
        }

        public int AsInt()
        {
            return handle.ToInt32();
        }
    }
}
