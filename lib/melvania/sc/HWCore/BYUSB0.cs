/*
 * Static access to the BY73 board through the USB device singleton: ReloadMicrocode resets the
 * device until it reports ready and sets MicrocodeLoaded, and the two properties read scanner
 * values from the EMB over USB.
 */
using System.Management;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
	public class BYUSB0
	{
		public static bool MicrocodeLoaded = false; //Initilized by ReloadMicrocode()

		public static bool ReloadMicrocode()
		{
			if (!USBDevice.Instance.Ready)
			{
				return false;
			}

			bool ret = true;
			// The loop runs only if the device was ready at entry; each of up to 20 tries waits
			// one second and then resets.
			for (int i = 0; i < 20; i++)
			{
				System.Threading.Thread.Sleep(1000);
				USBDevice.Instance.Reset();
				if (USBDevice.Instance.Ready)
				{
					melvania.lib.HWEnv.HWEnv.WriteLine(" BY73 is accessible via USB");
					break;
				}
			}
			if (!USBDevice.Instance.Ready)
			{
				melvania.lib.HWEnv.HWEnv.WriteLine(" BY73 is not accessible via USB");
				ret = false;
				return ret;
			}
			else
			{
				MicrocodeLoaded = true;
			}
			return true;
		}

		public static int ScannerIdN
		{
			get
			{
				if (!USBDevice.Instance.Ready)
				{
					return -1;
				}
				EmbUSB ms = new EmbUSB();
				int n = (int)ms[EMB.SSERNUM];
				return n;
			}
		}

		public static int ScannerRepairNum
		{
			get
			{
				// Logging is suppressed during the read, and any exception yields 0; SkipLog is
				// then set to false, not to its earlier value.
				try
				{
					EmbUSB ms = new EmbUSB();
					melvania.lib.HWEnv.HWEnv.SkipLog = true;
					int n = (int)ms[EMB.RSEQ];
					return n;
				}
				catch { return 0; }
				finally { melvania.lib.HWEnv.HWEnv.SkipLog = false; }

			}
		}
	}
}
