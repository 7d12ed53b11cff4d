/*
 * Collects one row per temperature-sensor functional block: address, id, role, enabled state and
 * the expected sensor type from the configured family code. For a multi-sensor Dallas sensor on a
 * present station, it also reads the family actually found. Rows accumulate across calls.
 */
using System;
using System.Collections;
using System.Management.Instrumentation;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.Gen;

namespace SLBridge
{
    //--------------
    public class TSensorRow
    {
        public CBUS_A Addr;
        public string TSensorId;
        public ThermoSensorType TSensorType;
        public int  FoundType;
        /// <summary>
        /// Starts true, so it is false only when reading the family throws; rows never probed still
        /// read true.
        /// </summary>
        public bool Found = true;
        public bool Enabled;
        public TSensor Role = TSensor.NONE;
    }

    //--------------
    public class TSensorDiagnostic
    {
        private ArrayList tsensors = new ArrayList();

        public CBUSDiagnostic diag;

        public TSensorDiagnostic() {}

        public void AddSensor(FBTSensor ti) 
        {
            TSensorRow row = new TSensorRow();
            // The address goes through its decimal string, so Enum.Parse gives a value even when
            // no CBUS_A member is defined for it.
            row.Addr = (CBUS_A)Enum.Parse(typeof(CBUS_A), ti.Station.StationAddress.ToString());
            row.Enabled = ti.m_Sensor.IsEnabled;
            row.Role = ti.TSensorRole;
            row.TSensorId = ti.Id;

            if (ti.m_Sensor is DallasThermoSensor) 
            {
                DallasThermoSensor sensor = (DallasThermoSensor) ti.m_Sensor;
                // Family codes other than the two listed give Unknown; sensors that are neither
                // Dallas nor Cygnal keep the default type.
                if (sensor.family == 40)
                    row.TSensorType = ThermoSensorType.DS18B20;
                else if (sensor.family == 16)
                    row.TSensorType = ThermoSensorType.DS18S20;
                else
                    row.TSensorType = ThermoSensorType.Unknown;
                    
                if (sensor is MultySensor && ti.Station.IsPresent) 
                {
                    try 
                    {
                        // FoundType stays 0 when the family is not read.
                        row.FoundType = MultySensor.Family(ti.Station , sensor.number);
                        row.Found = true;
                    } 
                    catch(Exception e) 
                    {
                        LogWin.TraceError(e);
                        row.Found = false;
                    }
                }
            } 
            else if (ti.m_Sensor is CygnalSensor)
                row.TSensorType = ThermoSensorType.CYGNAL;
            tsensors.Add(row);
        }

        public void RunDiagnostic (ICollection coll) 
        {
            // Each element is cast to FBTSensor by foreach; any other element type throws
            // InvalidCastException.
            foreach (FBTSensor tiFB in coll) AddSensor(tiFB);
        }

        public TSensorRow[] GetTSensors() 
        {
            return (TSensorRow[]) tsensors.ToArray(typeof(TSensorRow));
        }
    }
}
