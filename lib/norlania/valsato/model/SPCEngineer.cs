/*
 * Serves scanner control and DSP controller diagnostics through one shared service instance,
 * forwarding connection and state queries to an assignable model. Init switches write directly
 * into motor and axis settings, and each power reading looks up the DSP controller anew, returning
 * zero when it is missing.
 */
using melvania.lib.Interfaces;
using melvania.sc.Deflection;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;
using norlania.valsato.ispc;
using System.ServiceModel;

namespace norlania.valsato.model
{
	/// <summary>
	/// InstanceContextMode.Single makes every client call share this object, so a Model assigned
	/// once applies to all of them.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class SPCEngineer : ISPCEngineer
	{
		public ISPCModel Model;

		public bool TryToConnectScanner(int id)
		{
			// Returns false without trying while Model is unassigned.
			if (Model == null)
				return false;
			bool b = Model.TryToConnectScanner(id);
			return b;
		}

		public SPCState GetState()
		{
			// Reports HardwareInitInProgress until Model is assigned.
			if (Model == null) return SPCState.HardwareInitInProgress;
			return Model.GetState();
		}

		public void IgnoreDspMotorInitError(bool f)
		{
			FBDspMotor.IgnoreInitError = f;
		}

		public void DspMirrorFindIndexOnInit(bool f)
		{
			melvania.sc.RalvivikBridge.Scan.Modules.GetMirrorAxis().FindIndexOnInit = f;
		}

		public void DspAzimuthFindIndexOnInit(bool f)
		{
			melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis().FindIndexOnInit = f;
		}

		/// <summary>
		/// return +12V DC source DspController voltage, V
		/// </summary>
		public double GetDspControllerPower12V()
		{
			FBDspController con = GetDspController();
			if (con == null) return 0;
			return con.Power12V();
		}

		/// <summary>
		/// return +20V DC source DspController voltage, V
		/// </summary>
		public double GetDspControllerPower20V()
		{
			FBDspController con = GetDspController();
			if (con == null) return 0;
			return con.Power20V();
		}

		/// <summary>
		/// return DspController current, mA
		/// </summary>
		public double GetDspControllerCurrent()
		{
			FBDspController con = GetDspController();
			if (con == null) return 0;
			return con.Current();
		}

		protected FBDspController GetDspController()
		{
			ModuleManager dev = ModuleManager.Instance;
			if (dev == null)
				return null;
			// The as cast yields null when that role holds another block type, which the power
			// getters report as zero.
			return dev.Fblocks[FBRole.DspController] as FBDspController;
		}
	}
}
