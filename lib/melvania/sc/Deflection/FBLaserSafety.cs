using System.Threading;
using melvania.sc.HWCore;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanStreaming;

namespace melvania.sc.Deflection
{
	/// <summary>
	/// Parameters of the laser-safety station read here: the time slice is parameter 2 (LogSpeed
	/// names it so, beside the speed limit, parameter 3); the galvo velocity takes parameter 1.
	/// </summary>
	public enum LaserSafetyPRM
	{
		VELOCITY = 1,
		SCAN_SPEED = 2
	}

	/// <summary>
	/// Control class for the FB_LaserSafety.
	/// </summary>
	public class FBLaserSafety : FBLaserSafetyNoDeflection
	{
        /// <summary>Creates the representation object of FB_LaserSafety CBUS station at specified address</summary>
        /// <param name="st">Station</param>
        public FBLaserSafety(CBUSStation st) : base(st) {}

        /// <summary>Clears registers and brings hardware to zero state</summary>
        public override void InitializeHardware()
        {
            ResetLaserSafety();
        }

        /// <summary>Obtains current actual speed of the galvos</summary>
        public override int GetSpeed()
        {
            // The velocity parameter is requested first and then read back from data slot 0; the
            // read must follow the command.
            Station.SendCmd("", CBUS_CMD.RPRM, (int)LaserSafetyPRM.VELOCITY, 0);
			int x = Station.RDAT(0);
            return x;
		}

        /// <summary>Reads the current velocity parameter of the station</summary>
        public int GetBSReading()
        {
            Station.SendCmd("", CBUS_CMD.RPRM, (int)LaserSafetyPRM.VELOCITY, 0);
            int x = Station.RDAT(0);
            return x;
        }

        /// <summary>
        /// Stops both mirror and pan axes; without a deflection manager it only logs an error and
        /// nothing is stopped.
        /// </summary>
        protected override void StopMotor() {
            if (dmanager != null) {
            dmanager.GetMirrorAxis().Stop();
            dmanager.GetPanAxis().Stop();
            } else {
            	HWEnv.WriteErrorLine("LSFTY OnAppStart -- No deflection system! ");
            }
        }

        IDeflectionModuleManager dmanager {
            get { return manager as IDeflectionModuleManager; }
        }
        

        public override void LogSpeed()
        {
            // Short pause before reading the limit registers.
            System.Threading.Thread.Sleep(2);

            int xlim = GetSpeedLimit();
            int timeslice = Station.RPRM((int)LaserSafetyPRM.SCAN_SPEED);
            int freq = 24500000;
            int div = 180000; // assume fixed for now
            // Time slice register counts up to 65536 in steps of 12 clock ticks; e.g. timeslice
            // 65536-24500 gives 24500*12/24500000 = 0.012 s.
            double timesec = ((1 << 16) - timeslice) * 12.0 / freq;
            double value = 0;
            Env.WriteLine("BX62 SpeedLimit PRM3={0}; TimeSlice (prm2)= {1}; Speed {2}",
                    xlim, timeslice, GetSpeed());
            if (freq != 0 && div != 0)
                value = ((1 << 16) - xlim)*256.0 / (div*timesec);
            
            Env.WriteLine(
                "BX62 SpeedLimit F={0:F2}Hz TimeSlice {1:F6}", 
                value, timesec);
        }
    }
}
