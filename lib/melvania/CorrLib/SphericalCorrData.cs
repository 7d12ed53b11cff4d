/*
 * Holds the calibration values of a spherical deflector in public fields, exposes them through
 * read-only properties, and forwards them with PushInformation to a deflector setter, ending with
 * that setter's Close.
 */
using melvania.lib.Interfaces;
using norlania.lib.math;

namespace melvania.CorrLib {
    public class SphericalCorrData : ISphericalCorrData, IDeflectionData {
        public double   m_AX, m_MirrorAxisAngle, m_MirrorAxisShift,
                        m_MirrorAngle, m_MirrorPos, m_MirrorPrec,
                        m_RayDirX, m_RayDirY, m_RayShiftX, m_RayShiftY;
        public double   m_PanEncoderCoeff;
        public bool     m_PanInverted, m_MirrorInverted;
        public int      []m_MarkerAngles;
        /// <summary>
        /// Fixed at 16; nothing in this class changes it.
        /// </summary>
        private int     m_DAngErr = 16;

        public SphericalCorrData() {
        }

        /// <summary>
        /// The mirror-inversion flag has no reader of its own here and reaches other code only
        /// through PushInformation.
        /// </summary>
        public void SetPanData(double _PanEncoderCoeff, bool _PanInverted, bool _MirrorInverted) {
            this.m_PanEncoderCoeff = _PanEncoderCoeff;
            this.m_PanInverted = _PanInverted;
            this.m_MirrorInverted = _MirrorInverted;
        }

        public double AX {
            get {
                return m_AX;
            }
        }

        /// <summary>
        /// AY is always 0; only AX is stored.
        /// </summary>
        public double AY {
            get {
                return 0;
            }
        }

        public int DAngErr {
            get {
                return m_DAngErr;
            }
        }

        public double MirrorAxisAngle {
            get {
                return m_MirrorAxisAngle;
            }
        }

        public double MirrorAxisShift {
            get {
                return m_MirrorAxisShift;
            }
        }

        public double MirrorAngle {
            get {
                return m_MirrorAngle;
            }
        }

        public double MirrorPos {
            get {
                return m_MirrorPos;
            }
        }

        public double MirrorPrec {
            get {
                return m_MirrorPrec;
            }
        }

        public double RayDirX {
            get {
                return m_RayDirX;
            }
        }

        public double RayDirY {
            get {
                return m_RayDirY;
            }
        }

        public double RayShiftX {
            get {
                return m_RayShiftX;
            }
        }

        public double RayShiftY {
            get {
                return m_RayShiftY;
            }
        }

        public double PanEncoderCoeff {
            get {
                return m_PanEncoderCoeff;
            }
        }

        public bool PanInverted {
            get {
                return m_PanInverted;
            }
        }

        public int[] MarkerAngles {
            get {
                return m_MarkerAngles;
            }
        }

        /// <summary>
        /// Sends AX, the mirror and ray geometry, the marker angles, the encoder coefficient and
        /// both inversion flags in this order, then calls irs.Close().
        /// </summary>
        public void PushInformation(ISphericalRayDeflectorSetter irs) {
            irs.SetAX (m_AX);
            // SetMirror takes the precision last, after the ray shifts, although the field is
            // declared among the mirror values.
            irs.SetMirror(m_MirrorAxisAngle, m_MirrorAxisShift,
                        m_MirrorAngle, m_MirrorPos, m_RayDirX, m_RayDirY,
                        m_RayShiftX, m_RayShiftY, m_MirrorPrec);
            irs.SetMarkerAngles(m_MarkerAngles);
            irs.SetEncoderCoeff(this.m_PanEncoderCoeff);
            irs.SetPanInverted(this.m_PanInverted, this.m_MirrorInverted);
            irs.Close();
        }

    }
}
