using System.Runtime.Serialization;

namespace norlania.valsato.ispc
{
    // This class is a helper for the Client. 
    // It provides information about the view units to be selected 
    // It doesn't belong to the host model, but extendors need this. So it lies here.
    //
    public class ClientDisplaySettings
    {
        [DataMember]
        public bool UseMetrics { get; set; }
        [DataMember]
        public int HDensityShowStyle { get; set; } // Must be converted to an enum type ShowResolutionMode 
        [DataMember]
        public int VDensityShowStyle { get; set; } // Must be converted to an enum type ShowResolutionMode 

        /// <summary>
        /// Only PPI and PointSep_mm are scaled by the central distance; every other mode
        /// returns 1.0. A CentralDistance of zero makes the result infinite.
        /// </summary>
        public double GetDensCoeff(ShowResolutionMode _mode)
        {
            if (_mode == ShowResolutionMode.PPI || _mode == ShowResolutionMode.PointSep_mm)
            {
                const double cf = 9.144e6;
                // Divides the constant by the circumference for CentralDistance. With
                // CentralDistance 1000 this is 9.144e6 / 6283.19, about 1455.3.
                return cf / (2.0 * CentralDistance * System.Math.PI);
            }
            else
                return 1.0;
        }

        public double GetHDensCoeff()
        {
            // The stored int is cast straight to the enum, so a value outside ShowResolutionMode
            // passes through and gets 1.0.
            return GetDensCoeff((ShowResolutionMode)HDensityShowStyle);
        }
        public double GetVDensCoeff()
        {
            return GetDensCoeff((ShowResolutionMode)VDensityShowStyle);
        }

        // To support the integer shift computations we must know this central distance.
        [DataMember]
        public double CentralDistance { get; set; }
    }
}
