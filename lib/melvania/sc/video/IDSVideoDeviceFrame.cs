using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace melvania.sc.video
{
    public partial class IDSVideoDevice
    {
        /// <summary>
        /// Frame event of the camera: as in WindowsVideoDevice, the NFrame-th frame after a request
        /// becomes the shot, earlier ones may be saved beside it.
        /// </summary>
        private void videoSource_NewFrame(object sender, EventArgs e)
        {
            int id;
            Bitmap frame;
            if (m_camera.Memory.GetLast(out id) != uEye.Defines.Status.SUCCESS
                || m_camera.Memory.ToBitmap(id, out frame) != uEye.Defines.Status.SUCCESS)
                return;
            lock (sync)
            {
                if (requestedToStop)
                    return;
                nFrame++;
                if (nFrame == NFrame)
                {
                    requestedToStop = true;
                    currentFrame = (Bitmap)frame.Clone();
                    ShotReady.Set();
                }
                else if (m_SaveFrames)
                {
                    string dir = System.IO.Path.GetDirectoryName(m_fn);
                    string fn = System.IO.Path.GetFileNameWithoutExtension(m_fn);
                    frame.Save(System.IO.Path.Combine(dir, fn + "_" + nFrame + ".jpg"), ImageFormat.Jpeg);
                }
            }
        }
    }

    /// <summary>
    /// The IDS camera on Linux: the same SDK calls.
    /// </summary>
    public class IDSLinuxVideoDevice : IDSVideoDevice
    {
    }
}
