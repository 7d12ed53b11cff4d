using System.ServiceModel;

namespace norlania.valsato.ispc
{

	[ServiceContract]
	public interface ISPCEngineer
	{
		/// <summary>
		/// The same operation name also appears on ITorsaraModel, so a single service can
		/// implement both contracts.
		/// </summary>
		[OperationContract]
		bool TryToConnectScanner( int id );
		[OperationContract]
		SPCState GetState();
		// Some side causes to iegnore DSP init errors
		[OperationContract]
		void IgnoreDspMotorInitError( bool f );
		[OperationContract]
		void DspMirrorFindIndexOnInit( bool f );
		[OperationContract]
		void DspAzimuthFindIndexOnInit( bool f );
		[OperationContract]
		double GetDspControllerPower12V();
		[OperationContract]
		double GetDspControllerPower20V();
		[OperationContract]
		double GetDspControllerCurrent();
	}
}
