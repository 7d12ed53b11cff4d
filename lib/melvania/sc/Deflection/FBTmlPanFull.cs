/*
 * Defines a pan axis whose azimuth output encoder is the controller encoder given to the
 * constructor, so the output circle is that encoder's EncCircle; it exposes no azimuth input
 * encoder and sets a very small stop-speed threshold, which SpeedUp waits on.
 */
namespace melvania.sc.Deflection
{
    using melvania.sc.HWCore;
    using melvania.lib.Interfaces;
    using melvania.sc.ScanLib;
    using melvania.lib.HWEnv;
    using melvania.lib.Gen;
    using System.Threading;
    using melvania.sc.RalvivikBridge;
    using System;

    public class FBTmlPanFull : FBTmlPanBase
    {
        public FBTmlPanFull(ModuleBase m, IEncoder _ctr) : base(m, _ctr) { }

        public override IEncoder AzimuthOutputEncoder
        {
            get
            {
                return ctr;
            }
        }

        public override int OutputEncCircle
        {
            get
            {
                return ctr.EncCircle;
            }            
        }

        public override IEncoder AzimuthInputEncoder
        {
            get
            {
                return null;
            }
        }

        public override double stopSpeedLimit
        {
            get
            {
                return 0.00001;
            }
        }

        /// <summary>
        /// Ignores rps and acc: it polls ActualSpeedRps every 100 ms until its magnitude is at or
        /// below stopSpeedLimit (0.00001), then returns true.
        /// </summary>
        public override Boolean SpeedUp(double rps, double acc) {
            while (Math.Abs(ActualSpeedRps()) > stopSpeedLimit) {
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
