/*
 * Adds a last-modified timestamp, a scan file name and a converter string to the scan parameters.
 */
using norlania.lib.math.scan;

namespace norlania.valsato.ispc
{

	public interface ITorsaraParams : IParamsScan
	{
        long TimeStampLastModified { get; set; }
        string ScanFileName { get; set; }
        string ConverterString { get; set; }
	}
}
