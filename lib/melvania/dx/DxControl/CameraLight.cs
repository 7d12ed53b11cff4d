/*
 * Ties a light to a camera: the constructor sets the light vector from the camera once, then
 * re-runs that update on each camera position change.
 */
namespace melvania.dx.DxControl {
    public class CameraLight : Light
    {
        private Camera m_Cam;

        public Camera Camera
        {
            get
            {
                return this.m_Cam;
            }
        }

        public CameraLight(Camera cam)
        {
            this.m_Cam = cam;
            this.UpdateLightVector(cam);
            cam.OnPositionChanged = (OnPositionChangedHandler)System.Delegate.Combine(cam.OnPositionChanged, new OnPositionChangedHandler(this.UpdateLightVector));
        }
    }
}
