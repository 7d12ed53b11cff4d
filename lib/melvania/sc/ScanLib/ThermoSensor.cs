/*
 * Base for temperature sensors on a CBUS station. It stores the station, port number, family and a
 * dummy flag. Start runs the subclass's Measure only for a non-dummy sensor and marks the sensor
 * active. Subclasses supply measurement, result, serial number, description and Delay, and Unknown
 * (-300) marks a missing reading.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
namespace melvania.sc.ScanLib {
	//=======================================================================
	public  abstract class ThermoSensor: ThermoSensorInterface {
        public const double Unknown = -300;
		public CBUSStation Station;
		public int family;
        public TSensor TSensorRole = TSensor.UnassignedForPSA;
        public double Value = Unknown;
		public int number;
		/// <summary>
		/// Sensors start as dummy until Enable; Enabled and IsEnabled both report !dummy.
		/// </summary>
		public bool dummy = true;
		protected bool active;

		public ThermoSensor(CBUSStation a, int n)
        {
			Station = a; 
			number = n; 
		}

        public bool Enabled
        {
            get { return !dummy; }
        }

        public bool IsEnabled
        {
            get { return !dummy; }
        }
        public virtual void Enable()
        {
            dummy = false;
        }

        public bool Active
        {
            get { return active; }
        }

        /// <summary>
        /// A dummy sensor becomes active without measuring. An exception from Measure is logged and
        /// leaves active at its earlier value.
        /// </summary>
        public bool Start()
        {
            try 
			{
				if (!dummy) Measure();
				active = true;
			} 
			catch (Exception ex) { LogWin.TraceError(ex); }
            return active;
        }

        public abstract ulong SerialNumber();
		public virtual void EmulateMeasure() {
		}

        public abstract void Measure();
        public abstract string Description();
		public string NumberDesc() {
			return "[" + number + "]";
		}
		public abstract double Result();
		public abstract int Delay { get; }

	} // End of ThermoSensor class
}
