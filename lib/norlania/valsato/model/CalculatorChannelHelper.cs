/*
 * Publishes one calculator object as a web service at "/CalculatorService" on each configured base
 * URL, through TorsaraServerHelper.createHost. When the helper's StartHost setting is off, it
 * hosts nothing and reports failure.
 */
using ICaldeLio;
namespace norlania.valsato.model
{
    public class CalculatorChannelHelper : ICalculatorChannelHelper
    {
        private readonly string[] urls;

        public CalculatorChannelHelper(string[] _urls)
        {
            urls = _urls;
        }

        public bool CreateCalculatorChannel(IScannerCalculator _calc)
        {
            if (!TorsaraServerHelper.StartHost)
            { return false; }

            bool ret=true;
            foreach (string url in urls)
            {
                // Every URL is tried even after one fails; the result is true only if all succeed,
                // and true for an empty list.
                ret &= TorsaraServerHelper.createHost(url, "/CalculatorService", typeof(IScannerCalculator), _calc, true, false);
            }
            return ret;
        }
    }
}
