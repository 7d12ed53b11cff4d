/*
 * Builds a standalone temperature module. It takes the "Thermo" station and creates one sensor for
 * each entry its description lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.lib;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
    public class Module_Thermo : CBUSModuleBuilder
    {
        public Module_Thermo(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }
        /// <summary>
        /// Sensors are created in the order the description lists them, each with its own role and
        /// index; an empty list leaves the station with no sensors.
        /// </summary>
        protected void CreateThermo(CBUSStation qs, IStationDescription isd)
        {
            List<TSensorDescr> _tSensors = isd.EnumerateTSensors();
            foreach (TSensorDescr tsd in _tSensors)
            {
                CreateTsensor(qs, tsd.Role, tsd.Index);
            }
        }
        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription ThermoDescr = ProcessorDescr.GetStation("Thermo");
            CBUSStation Thermo = AddCBUS_Station(ThermoDescr);
            CreateThermo(Thermo, ThermoDescr);
        }
    }
}
