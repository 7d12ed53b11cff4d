/*
 * Read-only view of five integers: an ID, two ADC values, a period count and a window length.
 */
namespace melvania.sc.ScanStreaming
{
    public interface IConvParameters
    {
        int ID { get; }
        int ADC0 { get; }
        int ADC1 { get; }
        int NPeriods { get; }
        int WindowLength { get; }
    }
}
