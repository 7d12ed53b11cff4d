/*
 * Exposes one WCF operation that returns the interface version the service implements.
 */
using System.ServiceModel;

namespace norlania.valsato.ispc
{

	[ServiceContract]
	public interface ITorsaraVersionReporter
	{
		[OperationContract]
		int InterfaceVersion();
	}

}
