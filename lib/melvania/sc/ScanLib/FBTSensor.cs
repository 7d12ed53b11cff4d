/*
 * Wraps a ThermoSensorInterface sensor as a CBUS functional block, adding enable checks,
 * measurement timing and a result cache. Callers run Measure, which starts a conversion and
 * records a timestamp, then Result or ResultWait; a result counts as ready once the sensor's Delay
 * in milliseconds has passed since Measure. Each fetched value stays current for ExpireTimeSpan
 * milliseconds. Setting T above -400 replaces the hardware reading with T plus random noise of up
 * to ±DT, rounded to 1/16.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;


namespace melvania.sc.ScanLib
{
    public abstract class FBTSensor : CBUSFunctionalBlock, ITemperature, ThermoSensorInterface
    {
        /// <summary>
        /// Shared by all instances and created on first use in _result.
        /// </summary>
        public static Random rdt;
        public DateTime timestamp;
        public double LastMeasurement;
        public ThermoSensorInterface m_Sensor;
        public bool MeasurementInProgress;
        public TSensor TSensorRole = TSensor.UnassignedForPSA;
        /// <summary>
        /// -400 or below means the sensor's own Result is used.
        /// </summary>
        public double T = -400;
        public double DT = 1.5;
        public int ExpireTimeSpan = 7000;
        public DateTime CurrentMeasureExpireTime = DateTime.MinValue;

        /// <summary>
        /// Matches the enum name case-sensitively; any parse failure becomes an
        /// ApplicationException naming the text.
        /// </summary>
        public static TSensor TSensorRoleFromString(string ss)
        {
            try
            {
                return (TSensor)Enum.Parse(typeof(TSensor), ss, false);
            }
            catch
            {
                throw new ApplicationException("Unrecognized Temperature Sensor Role: " + ss);
            }
        }

        public FBTSensor(CBUSStation st)
            : base(st)
        {
            ;
        }

        /// <summary>
        /// False until the first _result, because the expiry starts at DateTime.MinValue.
        /// </summary>
        protected bool IsLastResultActual
        {
            get
            {
                return (CurrentMeasureExpireTime != DateTime.MinValue) && (DateTime.Now <= CurrentMeasureExpireTime);
            }
        }
 
        /// <summary>
        /// Checked in this order: a cached value, a zero delay, whether a measurement is pending,
        /// then elapsed time. Delay × 10000 converts milliseconds to 100-ns ticks, so 600 ms is
        /// 6,000,000 ticks.
        /// </summary>
        public virtual bool IsResultReady
        {
            get
            {
                CheckEnabled();
                if (IsLastResultActual) return true;
                if (Delay == 0) return true;
                if (!MeasurementInProgress) return false;
                TimeSpan ts = DateTime.Now.Subtract(timestamp);
                long d = ((long)m_Sensor.Delay) * 10000;
                if (ts.Ticks < d) return false;
                return true;
            }
        }
        
        public void Enable()
        {
            FBlockEnabled = true;
            m_Sensor.Enable();
        }

        public void Disable()
        {
            FBlockEnabled = false;
        }

        public bool Active
        {
            get { return m_Sensor.Active; }
        }

        public bool Start()
        {
            CheckEnabled();
            return m_Sensor.Start();
        }


        /// <summary>
        /// The timestamp is taken after the sensor's Measure returns, so the wait counts from the
        /// end of that call.
        /// </summary>
        public void Measure()
        {
            CheckEnabled();
            MeasurementInProgress = true;
            if (!HWDebugging.EmulationMode)
            {
                m_Sensor.Measure();
            }
            else
            {
                m_Sensor.EmulateMeasure();
            }
            timestamp = DateTime.Now;
        }
        public virtual void EmulateMeasure()
        {
            m_Sensor.EmulateMeasure();
        }
        public ulong SerialNumber()
        {
            CheckEnabled();
            return m_Sensor.SerialNumber();
        }
        public string Description()
        {
            return m_Sensor.Description();
        }
        public string NumberDesc()
        {
            return m_Sensor.NumberDesc();
        }

        /// <summary>
        /// For example, T = 25, DT = 1.5 and NextDouble 0.9 give an offset of (1.8 - 1) × 1.5 =
        /// 1.2, so 26.2. Then 26.2 × 16 = 419.2 rounds to 419, giving 26.1875. The expiry is
        /// refreshed even when the value is Unknown.
        /// </summary>
        protected double _result()
        {
            MeasurementInProgress = false;
            if (HWDebugging.EmulationMode)
            {
                LastMeasurement = ThermoSensor.Unknown;
            }
            else if (T > -400)
            {
                LastMeasurement = T;
                if (DT > 0)
                {
                    if (rdt == null) rdt = new Random();
                    LastMeasurement = LastMeasurement + (rdt.NextDouble() * 2 - 1) * DT;
                    LastMeasurement = Math.Round(LastMeasurement * 16) / 16;
                }
            }
            else
            {
                LastMeasurement = m_Sensor.Result();
            }
            CurrentMeasureExpireTime = DateTime.Now.AddMilliseconds(ExpireTimeSpan);
            return LastMeasurement;
        }

        public DateTime TimeStamp
        {
            get
            {
                return timestamp;
            }
        }
        public double Result()
        {
            // Throws when called before IsResultReady allows it; unlike ResultWait it never
            // sleeps.
            if (melvania.lib.HWEnv.HWDebugging.EmulationMode) return ThermoSensor.Unknown;
            CheckEnabled();
            if (!IsResultReady) throw new Exception(" Insufficient delay between Measurement and result retrieval");
            return _result();
        }

        /// <summary>
        /// Returns a cached value or a ready result at once, and otherwise sleeps for the rest of
        /// Delay after the timestamp before reading.
        /// </summary>
        public double ResultWait()
        {
            CheckEnabled();
            if (IsLastResultActual) return LastMeasurement;
            if (IsResultReady) return _result();
            DateTime now = DateTime.Now;
            // Reached when IsResultReady is false but Delay has already passed, for example when
            // no measurement is pending; the sensor is read at once.
            if (now.CompareTo(timestamp.AddMilliseconds(Delay)) >= 0)
            {
                Env.WriteLine("Immediate result");
                return _result();
            }
            TimeSpan ts = timestamp.AddMilliseconds(Delay).Subtract(now);
            System.Threading.Thread.Sleep(ts);
            return _result();
        }

        public int Delay
        {
            get { return m_Sensor.Delay; }
        }

    } // End of FBTSensor abstract class

    public class FBTDallasPtP : FBTSensor
    {
        /// <summary>
        /// Passes the given delay to the sensor; the other constructor keeps DallasThermoSensor's
        /// default of 600.
        /// </summary>
        public FBTDallasPtP(CBUSStation st, int port, int _delay)
            : base(st)
        {

            m_Sensor = new DualSensor(Station, port, DallasThermoSensor.FamB);
            ((DualSensor)m_Sensor).SetDelay = _delay;
        }

        public FBTDallasPtP(CBUSStation st, int port)
            : base(st)
        {

            m_Sensor = new DualSensor(Station, port, DallasThermoSensor.FamB);
            HWEnv.WriteLine("Warning: *** Old Style Dallas Sensor instantiated");
        }

        public override string name()
        {
            return "FBTDallasPtP";
        }
        public override string Id
        {
            get
            {
                // For example, station name plus "_DS_[2]".
                return Station.Name + "_DS_" + m_Sensor.NumberDesc();
            }

        }
    } // End of FBTDallasPtP class

    public class FBTDallasMtD : FBTSensor
    {

        public FBTDallasMtD(CBUSStation st, int port)
            : base(st)
        {
            m_Sensor = new MultySensor(Station, port, DallasThermoSensor.FamB);
        }

        public override string name()
        {
            return "FBTDallasMtD";
        }
        public override string Id
        {
            get
            {
                return Station.Name + "_DS_" + m_Sensor.NumberDesc();
            }
        }
    } // End of FBTDallasMtD class

    public class FBTCygnalInternal : FBTSensor
    {
        public FBTCygnalInternal(CBUSStation st)
            : base(st)
        {
            m_Sensor = new CygnalSensor(Station);
        }

        public override string name()
        {
            return "FBTCygnalInternal";
        }
        public override string Id
        {
            get
            {
                return Station.Name + "_CygnalInternalTSensor";
            }
        }
    } // End of FBTCygnalInternal class

}
