/*
 * Numbers the sensor roles. Laser through Exper5 take the values 0 to 14 in declaration order.
 */
namespace melvania.sc.ScanLib {
    public enum TSensor {
        Laser,
        Receiver,
        RF,
        Power,
        Test,
        RF0,
        ADCBA,
        RF2,
        RFV,
        Exper0,
        Exper1,
        Exper2,
        Exper3,
        Exper4,
        Exper5,
        /// <summary>
        /// The explicit values leave 15 to 17 unused, and LPWR follows at 19.
        /// </summary>
        Tilt = 18,
        LPWR,
        NullRole = 25
    }
}
