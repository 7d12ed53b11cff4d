/*
 * Defines the int-backed sensor roles, numbered consecutively from 0 to 40, with every value
 * written explicitly.
 */
namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Sensor roles; NullRole marks a sensor without a role.
    /// </summary>
    public enum TSensor : int
    {
        Laser = 0,
        Receiver = 1,
        RF = 2,
        Power = 3,
        Test = 4,
        RF0 = 5,
        ADCBA = 6,
        RF2 = 7,
        RFV = 8,
        Exper0 = 9,
        Exper1 = 10,
        Exper2 = 11,
        Exper3 = 12,
        Exper4 = 13,
        Exper5 = 14,
        Contrast = 15,
        Lamp1 = 16,
        Lamp2 = 17,
        Tilt = 18,
        LPWR = 19,
        CPU = 20,
        OpticBlock350 = 21,
        OpticBlock650 = 22,
        SIG = 23,
        HV = 24,
        /// <summary>
        /// NullRole is 25, not 0, so a default-initialized TSensor is Laser, not NullRole.
        /// </summary>
        NullRole = 25,
        UnassignedForPSA = 26,
        /// <summary>
        /// NONE, Unknown and NullRole are distinct values, so a comparison against one never
        /// matches another.
        /// </summary>
        NONE = 27,
        Unknown = 28,
        Module = 29,
        LASER_OPTICAL_REAR = 30,
        LASER_OPTICAL_FRONT = 31,
        LASER_OPTICAL_ISOLATED = 32,
        LASER_HOUSING_REAR = 33,
        LASER_HOUSING_FRONT = 34,
        AMPLIFIER_HOUSING = 35,
        AMPLIFIER_OPTICAL = 36,
        SCANNER_HOUSING = 37,
        ISOLATED_MEASUREMENT = 38,
        TSensorTMB = 39,
        /// <summary>
        /// Since each value is explicit, appending roles after 40 leaves existing numbers
        /// unchanged.
        /// </summary>
        panelT = 40
    }
}
