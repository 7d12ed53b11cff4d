/*
 * A deflection functional block that handles only the mirror axis. Init registers it with the
 * manager as the deflection system, and InitializeHardware fetches the mirror axis. Speed-up,
 * power and abort requests then go to that axis. SpeedUp, PowerUp, PowerDown and AbortScan do
 * nothing while no axis has been fetched. Azimuth speed-up and StopMotorsWait throw
 * NotSupportedException.
 */
using System;

using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
    {
    public class FBOEMDeflection : AggregateFunctionalBlock, IDeflectionScan
        {
        

        private double m_MirrorMarkHigh = -1.0;
        public double MirrorMarkHigh {get {return m_MirrorMarkHigh;}}
        private double m_MirrorMarkLow = -1.0;
        public double MirrorMarkLow {get {return m_MirrorMarkLow;}}

        protected bool m_Started;
        protected IMirrorAxis m_Mirror;
        public virtual void AzimuthSpeedUp(ISphericalInfoProvider scaninfo)
            {throw new NotSupportedException();}
        public virtual bool DetailedLog {get; set;}

        /// <summary>
        /// Marks the block to initialize in emulation mode with init order 90, enabled from
        /// construction.
        /// </summary>
        public FBOEMDeflection() {
            InitInEmulationMode = true;
            InitOrder = 90;
            m_FBlockEnabled = true;
            }


        public IMirrorAxis MirrorAxis {get {return m_Mirror;}}

        /// <summary>
        /// Reports hardware as present without probing.
        /// </summary>
        public override bool CheckHardwarePresence() {
            FBHardwarePresent = true;
            return FBHardwarePresent;
            }
        
        public override void InitializeHardware() {
            m_Mirror = manager.GetMirrorAxis();
            }

        public override string name() {
            return Id;
            }

        public override string Id {
            get {
                return "OEMDeflectionA";
                }
            }
        private IEncoderData m_EncoderData;
        public IEncoderData MEncoderData { 
            get { return m_EncoderData; }
            set { m_EncoderData = value; }
        }


        public override void Init() {
            manager.Fblocks.AddFunctionalBlock(FBRole.DeflectionSystem,this);
            }





        /// <summary>
        /// Asks the mirror up to four times for the speed, logging each failed attempt, and throws
        /// after the fourth. With no axis fetched, the first call throws NullReferenceException.
        /// </summary>
        public void MirrorSpeedUp(double speedtmp)    {
            for (int k = 1; k <= 4; k++) {
                if(m_Mirror.SpeedUp(speedtmp)) {
                    return;
                    }
                Env.WriteLine("Mirror speed-up attempt {0} failed", k);
                }
            throw new ApplicationException(("Failed to speed-up mirror"));
            }

        public virtual void SpeedUp(ISphericalInfoProvider scaninfo)       {
            if(m_Mirror == null) {
                return;
                }

            var mirror = m_Mirror;
            mirror.PowerUp();

            MirrorSpeedUp(scaninfo.MirrorSpeed);
            }

        /// <summary>
        /// The emergency stop comes before the power-down.
        /// </summary>
        public virtual void AbortScan() {
            if(MirrorAxis != null) {
                MirrorAxis.EmergencyStop();
                }
            PowerDown();
            }

        public virtual void PowerDown()      {
            if(m_Mirror != null) {
                m_Mirror.PowerDown();
                }
            }

        public virtual void StopMotorsWait() {
            throw new NotSupportedException();
            }


        /// <summary>
        /// ResetCancel runs before PowerUp.
        /// </summary>
        public virtual void PowerUp()        {
            if(m_Mirror == null) {
                return;
                }
            var mirror = m_Mirror;
            mirror.ResetCancel();
            mirror.PowerUp();
            }

        }
    }
