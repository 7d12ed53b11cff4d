#region using Directories


using melvania.sc.HWCore;
using melvania.lib.HWEnv;

#endregion
namespace melvania.sc.ScanLib
{
    public class FBLaser_4 : FBLaser_3
    {
        public FBLaser_4(CBUSStation stn)
            : base(stn)
        {
        }
    }
    /// <summary>
    /// Dummy laser module
    /// </summary>
    public class FBLaser_1 : FBLaser
    {
        /// <summary>
        /// status of laser
        /// </summary>
        private LaserStatus m_nLaserStatus = LaserStatus.XBUnknown;

        #region Public methods

        public FBLaser_1(CBUSStation stn)
            : base(stn)
        {
        }


        /// <summary>
        /// No preparation is needed, so the delay is zero.
        /// </summary>
        public override TimeStamp PrepareForScan()
        {
            return TimeStamp.Zero;
        }

        /// <summary>
        /// Turns laser ON
        /// </summary>
        public override bool On()
        {
            m_nLaserStatus = LaserStatus.XBOn;
            return (true);
        }

        /// <summary>
        /// Turns laser OFF
        /// </summary>
        public override bool Off()
        {
            m_nLaserStatus = LaserStatus.XBOff;
            return (true);
        }

        /// <summary>
        /// Checks if laser is ON
        /// </summary>
        /// <returns>true if laser is ON</returns>
        public override bool IsOn
        {
            get
            {
                return (m_nLaserStatus == LaserStatus.XBOn);
            }
        }

        /// <summary>
        /// Checks if laser is OFF
        /// </summary>
        /// <returns>true if laser is OFF</returns>
        public override bool IsOff
        {
            get
            {
                return (m_nLaserStatus == LaserStatus.XBOff);
            }
        }

        #endregion

    }
}
