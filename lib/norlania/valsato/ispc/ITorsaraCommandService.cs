/*
 * Exposes one WCF operation that takes a command string and returns success plus a message.
 */
using System.ServiceModel;

namespace norlania.valsato.ispc
{

	[ServiceContract]
	public interface ITorsaraCommandService
	{
		[OperationContract]
		bool ProcessCommandString( string _strCmd, out string _msg );

	}
}
