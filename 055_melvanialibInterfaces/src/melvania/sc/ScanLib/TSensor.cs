namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Sensor roles; values 23 and 24 are unassigned and NullRole marks a sensor without a role.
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
        NullRole = 25
    }
}
