using norlania.hwlib.bus;
using norlania.lib.log;

namespace norlania.hwlib.module
{
	/// <summary>
	/// Base of the boards reached at one address of one ABUS link (UBusOverHid): the subclasses set
	/// ABus, send their commands through it and count as ready while the link is.
	/// </summary>
	public abstract class ModuleABUSOne : IModule
	{
		protected static readonly IBSILog Log = NORLANIALog.GetLogger("ModuleABUSOne");

		public IABUS ABus;

		public virtual bool Ready
		{
			get { return ABus != null && ABus.Ready; }
		}

		public abstract bool Open();
		public abstract void Close();

		public bool Ping()
		{
			return Ready;
		}

		public bool RST()
		{
			if (!Ready)
				return false;
			ABus.Reset();
			return true;
		}

		// The boards report no identity over the link.
		public string FMID { get { return GetType().Name; } }
		public int SN { get { return 0; } }
		public int MHR { get { return 0; } }
		public int FSID { get { return 0; } }
		public int FirmwareVersion { get { return 0; } }
		public int CPU { get { return 0; } }

		public IStation[] GetStations()
		{
			return new IStation[0];
		}
	}
}
