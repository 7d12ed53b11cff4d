/*
 * Contract for creating a channel for a scanner calculator, returning success.
 */
using ICaldeLio;

namespace norlania.valsato.model
{
	public interface ICalculatorChannelHelper
	{
		bool CreateCalculatorChannel(IScannerCalculator _calc);
	}
}
