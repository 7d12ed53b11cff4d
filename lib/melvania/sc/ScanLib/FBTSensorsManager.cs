/*
 * Keeps a registry of temperature-sensor blocks and reads them as a set. Sensors are registered by
 * id, by path and, optionally, by role. Most readers first build a role-to-sensor table with
 * AllSensors, start a measurement on each usable sensor with MeasureAll, and sleep 2% longer than
 * the time MeasureAll returns before collecting results. A value of -300.0 stands for an
 * unavailable reading. FBTSensorsManager is the functional block that runs InitializeSensors
 * during hardware initialization.
 */
using System;
using System.Collections;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
  /// <summary>
  /// This block is hardware independent. It implements interaction with all sensors installed
  /// now or in the past
  /// </summary>
  public class FBTSensorsManager : AggregateFunctionalBlock
  {
    TemperatureSensorsManager TSManager;
    public FBTSensorsManager( TemperatureSensorsManager _tm )
    {
        TSManager = _tm;
        this.InitOrder = 75;
    }
    public override string name()
    {
        return "FBTsensorsManager";
    }
    public override string Id
    {
        get
        {
            return name();
        }
    }
    public override bool CheckHardwarePresence()
    {
        return true;
    }
    public override void InitializeHardware()
    {
        TSManager.InitializeSensors();
    }
  }

  /// <summary>
  /// This block is hardware independent.
  /// </summary>
  public class TemperatureSensorsManager
  {
    // Hardware dependent part
    public Hashtable m_FBSensors;
    /// <summary>
    /// m_FBSensors is keyed by block Id, m_FBSensorsByRole by TSensor role and m_Paths by path; one
    /// block may appear in all three.
    /// </summary>
    public Hashtable m_FBSensorsByRole;
    /// <summary>
    /// Must be assigned before a conflicting role is registered or a sensor fails in
    /// InitializeSensors, because both report through it.
    /// </summary>
    public IErrorHandlingInteface ErrHandler;
    public Hashtable m_Paths = new System.Collections.Hashtable();
    

    public TemperatureSensorsManager()
    {
        m_FBSensorsByRole = new Hashtable();
        m_FBSensors = new Hashtable();
    }

    /// <summary>
    /// Hashtable.Add throws ArgumentException when the path or the Id is already present, so each
    /// sensor can be added this way only once.
    /// </summary>
    public void AddSensor( string path, FBTSensor ts)
    {
        m_Paths.Add( path, ts);
        m_FBSensors.Add( ts.Id, ts);
    }
    public void AddSensor(FBTSensor ts)
    {
        AddSensor( ts.Station.Name, ts);
    }

    /// <summary>
    /// Adds the block by Id only if it is absent, and does not touch m_Paths. For a real role, the
    /// block's TSensorRole is overwritten, but the first block registered for a role keeps that
    /// role; later blocks are reported and not mapped. TSensor.NONE leaves the role as it is.
    /// </summary>
    public void AddSensor(TSensor role, FBTSensor ts)
    {
        if (!m_FBSensors.Contains(ts.Id))
            m_FBSensors.Add(ts.Id, ts);
        //By default, when role is not defined in the object XML file, it is given to sensors
        //by constructor according to the current hardware, i.e. role = TSensor.LASER_OPTICAL_REAR
        //So, at this point this is "expected" value and may be overridden by the value just created
        //by the call AddSensor(Station.Thermometer=TSensor.XXXXX, this)
        if (role != TSensor.NONE)
        {
            ts.TSensorRole = role;
            if (m_FBSensorsByRole.Contains(role))
                ErrHandler.NotifyError("Conflicting role: " + role + ": "
                    + ts.Id + " assignment is ignored", ErrorLevel.Error,
                        ErrorLocation.ParameterFile);
            else
                m_FBSensorsByRole.Add(role, ts);
        }
    }
    public FBTSensor GetSensorByRole(TSensor role)
    {
        return (FBTSensor)m_FBSensorsByRole[role];
    }
    //-------------------------------------------------------
    public void ListTSensors()
    {
        IDictionaryEnumerator ide = m_FBSensors.GetEnumerator();
        while (ide.MoveNext())
            Env.WriteLine(ide.Key.ToString());
    }
    public System.Collections.Hashtable AllSensors()
    {
      Hashtable h = new Hashtable();
      // Walks every TSensor value, so the table holds only roles that have a registered block. It
      // is never null and is empty when no role is assigned.
      TSensor[] sensors = (TSensor[])System.Enum.GetValues(typeof(TSensor));
      for (int i = 0; i < sensors.Length; i++)
      {
        ITemperature fbThermo = GetSensorByRole(sensors[i]);
        if (fbThermo != null)
        {
          h.Add(sensors[i], fbThermo);
        }
      }
      return h;
    }
    public Hashtable AllResults(Hashtable sensors)
    {
        Hashtable r = new Hashtable();
        foreach (DictionaryEntry de in sensors)
        {
            ThermoSensorInterface ts = (ThermoSensorInterface)de.Value;
            r.Add(de.Key, ts.Result());
        }
        return r;
    }

    public ThermoSensorInterface ThermoI(TSensor role)
    {
      FBTSensor fbs = GetSensorByRole(role);
      if (fbs != null)
        return fbs.m_Sensor;
      else
        return null;
    }
    /// <summary>
    /// Starts a measurement on each enabled block whose hardware is present (or in emulation) and
    /// returns the time left until the latest TimeStamp plus Delay ms. For example, sensors
    /// measured now with delays of 300 and 750 ms give about 750 ms, and a time already past gives
    /// zero.
    /// </summary>
    public TimeSpan MeasureAll(Hashtable sensors)
    {
      DateTime readyTime = DateTime.Now;
      foreach (DictionaryEntry de in sensors)
      {
        FBTSensor tc = (FBTSensor)de.Value;
        if (tc.FBlockEnabled)
        {
          if (tc.FBHardwarePresent || HWDebugging.EmulationMode)
          {
            tc.Measure();
            DateTime cand = tc.TimeStamp.Add(System.TimeSpan.FromMilliseconds(
                                         tc.Delay));
            if (readyTime.CompareTo(cand) < 0) readyTime = cand;
          }
        }
      }

      DateTime now = DateTime.Now;
      System.TimeSpan ts;
      if (now.CompareTo(readyTime) >= 0) ts = System.TimeSpan.FromMilliseconds(0.0);
      else
        ts = readyTime.Subtract(now);
      return ts;
    }
    /// <summary>
    /// Initialize all sensors present in an instrument
    /// </summary>
    public void InitializeSensors()
    {
      // Disable measurement for all Temperature sensors if hardware is absent
      // If hardware is present, for each Sens execute Disable/Measure
      foreach (DictionaryEntry de in m_FBSensors)
      {
        ITemperature v = (ITemperature)de.Value;
        // Each enabled, present block is enabled and measured once. A failure disables the block
        // and is reported, so the second pass skips it. Each entry must be a CBUSFunctionalBlock
        // that implements ITemperature.
        if (((CBUSFunctionalBlock)de.Value).FBlockEnabled)   // This is sequence dependent
          if (((CBUSFunctionalBlock)de.Value).CheckHardwarePresence())
            try
            {
              v.Enable();
              v.Measure();
            }
            catch (System.Exception ex)
            {
                ((FunctionalBlock)(Object)v).FBlockEnabled = false;
                ErrHandler.NotifyError("Thermosensor failed " + ((FunctionalBlock)(Object)v).name(),
                              ex, ErrorLevel.Error, ErrorLocation.Hardware);
            }
      }
      if (HWDebugging.EmulationMode)
        return;

      foreach (DictionaryEntry de in m_FBSensors)
      {
        ITemperature v = (ITemperature)de.Value;
        if (v.IsEnabled)
        {
          // Waits for the result of each sensor that is still enabled, and disables any sensor
          // whose result is exactly -0.0625.
          if (v.ResultWait() == -0.0625)
            v.Disable();
        }
      }
    }
    public double GetThermo( TSensor _role )
    {
      // Returns -300.0 in emulation mode or when no block holds the role.
      Hashtable sensors = AllSensors();
      double thermo = -300.0;
      if (sensors == null || HWDebugging.EmulationMode)
        return thermo;
      if( sensors.ContainsKey( _role ))
          thermo = GetThermo((FBTSensor)sensors[_role]);
      return thermo;
    }
    public double GetThermo(FBTSensor sensor)
    {
      double thermo = -300.0;
      if (sensor == null)
        return thermo;

      // Returns -300.0 for a missing block, for absent hardware outside emulation, or for a
      // disabled block; otherwise returns the sensor's last result.
      if (!sensor.FBHardwarePresent && !HWDebugging.EmulationMode)
        return thermo;
      if (!sensor.FBlockEnabled)
        return thermo;

      return sensor.Result();
    }
    /// <summary>
    /// When set, these values replace the readings. GetThermo() returns the array whole, and
    /// GetThermoTable takes the entry indexed by each role's integer value.
    /// </summary>
    public double[] SimThermo;
    public void DumpAll(TextWriter tw)
    {
      tw.WriteLine("=== TSENSOR values ===");
      int i = 0;
      foreach (double Temp in GetThermo())
      {
        double t = (double)Temp;
        tw.WriteLine("Thermo[{0}]={1}", i++, t);
      }
    }
    public double[] GetThermo()
    {
      Hashtable fbsensors = AllSensors();
      System.TimeSpan ts = MeasureAll(fbsensors);
      // Sleeping 2% longer than the remaining measurement time lets the slowest started sensor
      // finish before results are read.
      System.Threading.Thread.Sleep((int)(ts.TotalMilliseconds * 1.02));
      if( SimThermo != null)
          return SimThermo;
      if (HWDebugging.EmulationMode)
        return new double[]{ -301,-302,-303};
      // Positions are fixed by this role order, not by which sensors exist; an unassigned role
      // gives -300.0 in its slot.
      return new double[] { 
        GetThermo(TSensor.LASER_OPTICAL_REAR), 
        GetThermo(TSensor.LASER_OPTICAL_FRONT),
        GetThermo(TSensor.LASER_OPTICAL_ISOLATED),
        GetThermo(TSensor.AMPLIFIER_HOUSING),
        GetThermo(TSensor.SCANNER_HOUSING),
        GetThermo(TSensor.LASER_HOUSING_FRONT),
        GetThermo(TSensor.AMPLIFIER_OPTICAL)
        };
    }
    public ThermoResults GetThermoTable()
    {
      Hashtable fbsensors = AllSensors();
      ThermoResults result = new ThermoResults();
      System.Threading.Thread.Sleep((int)(MeasureAll(fbsensors).TotalMilliseconds * 1.02));
      foreach (DictionaryEntry de in fbsensors)
      {
        // The key is parsed back from its text to get the role's integer value. That value indexes
        // SimThermo and, in emulation, gives -300 - idx, for example -302.0 for value 2.
        TSensor role = (TSensor)TSensor.Parse(typeof(TSensor), de.Key.ToString());
        int idx = (int)role;
        if (SimThermo != null && SimThermo.Length > idx)
        {
          result.Add(de.Key, SimThermo[idx]);
        }
        else if (!HWDebugging.EmulationMode)
        {
          result.Add(de.Key, GetThermo((FBTSensor)de.Value));
        }
        else
          result.Add(de.Key, -300.0 - idx);
      }
      return result;
    }
    public void ListRolesPresence()
    {
        ListRolePresence(TSensor.LASER_OPTICAL_REAR);
        ListRolePresence(TSensor.LASER_OPTICAL_FRONT);
        ListRolePresence(TSensor.LASER_OPTICAL_ISOLATED);
        ListRolePresence(TSensor.LASER_HOUSING_REAR);
        ListRolePresence(TSensor.AMPLIFIER_HOUSING);
        ListRolePresence(TSensor.ISOLATED_MEASUREMENT);
    }
    /// <summary>
    /// Logs only roles that are unassigned or disabled; an enabled role prints nothing.
    /// </summary>
    public void ListRolePresence(TSensor role)
    {
        if( !m_FBSensorsByRole.Contains( role))
            Env.WriteLine("Thermosensor is not assigned: {0}", role);
        else
        {
            FunctionalBlock fblock = (FunctionalBlock)m_FBSensorsByRole[role];
            if (!fblock.FBlockEnabled)
                Env.WriteLine("Thermosensor {0} is disabled", role);
        }
    }
  }

  public class ThermoResults : Hashtable
  {
    public double Temperature(TSensor ts)
    {
      // Hashtable returns null for a missing key, so an absent role reads as -300.0. A stored
      // value must be a boxed double.
      object therm = this[ts];
      if (therm == null) return -300.0;
      return (double)therm;
    }

  }

}
