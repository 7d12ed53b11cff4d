/*
 * Reports a fixed interface version number to clients through the hosted "/TorsaraVersion"
 * service.
 */
using System;
using System.Linq;
using System.ServiceModel;
using norlania.lib.log;
using CymeLia;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using ICaldeLio;
using CaldeLio;
using SysaVio;
using norlania.valsato.media;

using melvania.lib.HWEnv;
using melvania.sc.Deflection;
using norlania.lib.math.scan;
using melvania.sc.RalvivikBridge;
using norlania.lib.math;
using norlania.valsato.ispc;
using norlania.valsato.model;

namespace norlania.valsato.model
{
    /// <summary>
    /// ServiceHost accepts a ready-made service instance only when InstanceContextMode is Single,
    /// so this one object answers every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TorsaraVersionReporter : ITorsaraVersionReporter
    {
        public int InterfaceVersion()
        {
            return 17;
        }
    }
}
