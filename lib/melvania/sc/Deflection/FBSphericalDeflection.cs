/*
 * Deflection block for spherical scanners that drives a pan (azimuth) axis and a mirror axis.
 * InitializeHardware looks both axes up by role, and the other methods then act on whichever axes
 * were found. Stop, power and abort calls go to each axis and keep m_Started in step. Azimuth
 * moves, accuracy and the zero index go to the pan axis.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.sc.RalvivikBridge;


namespace melvania.sc.Deflection
{
	public class FBSphericalDeflection : FBOEMDeflection, IDeflectionSpherical, IDeflectionScan
	{
		protected IAzimuthAxis m_Pan ;
		public IAzimuthAxis PanAxis { get { return m_Pan ; } } 
		public FBSphericalDeflection() : base() {}
		/// <summary>
		/// Reports the hardware as present without probing it.
		/// </summary>
		public override bool CheckHardwarePresence ()
		{
			FBHardwarePresent=true ;
			return FBHardwarePresent;
		}
		public override void InitializeHardware()
		{
			// The as-casts leave an axis null when its role holds a block that lacks the
			// interface. Later calls check for null before using it.
			m_Pan=manager.Fblocks[FBRole.PanAxis] as IAzimuthAxis;

			m_Mirror=manager.Fblocks[FBRole.MirrorAxis] as IMirrorAxis;
		}
		public override String name()
		{
			return Id ;
		}
		public override String Id
		{
			get
			{
				return "SphericalDeflection";
			}
		}
		/// <summary>
		/// Both axes get an emergency stop before power-down, and only afterwards does the code
		/// wait for them, so neither stop waits on the other axis.
		/// </summary>
		public override void AbortScan()
		{
			if (PanAxis != null)
				((IMotorAxis)PanAxis).EmergencyStop();
			if (MirrorAxis != null)
				((IMotorAxis)MirrorAxis).EmergencyStop();
			PowerDown();
         if (MirrorAxis != null)
            MirrorAxis.StopWait () ;
         if (PanAxis != null)
            PanAxis.StopWait () ;
			m_Started=false;
		}
      
      /// <summary>
      /// Goes straight to the pan axis, so InitializeHardware must have found one first.
      /// </summary>
      public double AzimuthPositioningAccuracy { get { return m_Pan.AzimuthPositioningAccuracy;} 
         set { m_Pan.AzimuthPositioningAccuracy=value;} 
      }

      public bool MovePanTo (double _ang)
      {
         return m_Pan.MovePanTo (_ang);
      }


      bool fDetailedLog;

      public override bool DetailedLog
      {
         get { return fDetailedLog; } 
         // Only axes already found get the new value; axes looked up by InitializeHardware after
         // this keep their own setting.
         set {
                  fDetailedLog = value;
                  if (m_Mirror != null)
                     m_Mirror.DetailedLog = value;
                  if (m_Pan != null)  
                     m_Pan.DetailedLog = value;
            }        
      }

      /// <summary>
      /// Stores the pan zero index as a fraction of a full turn, where 0x10000000 means 360
      /// degrees.
      /// </summary>
      public  void UpdatePanZeroIndex ()
      {
         double Ang = m_Pan.GetZeroPanIndex(); ;
         // A reading at or below -500 is stored as 0.
         if (Ang <= -500)
            Ang = 0;

         // For example, 90 degrees gives 90 * 0x10000000 / 360 = 0x4000000.
         MEncoderData.ZeroPanIndex = (int)(Ang * 0x10000000 / 360.0);
      }


		public override void PowerDown()
		{
			if (m_Pan!=null) 
				((IMotorAxis)m_Pan).PowerDown();
			if (m_Mirror!=null)
				((IMotorAxis)m_Mirror).PowerDown();
			m_Started=false;
		}

      public override void StopMotorsWait ()
      {
         // The laser is set idle and checked for invisibility before any axis is stopped.
         ILaserAggregate laser = Scan.Modules.GetlaserAggregate();
         laser.LaserIdle() ;
         laser.LaserCheckInvisible();

         // The pan stop is issued before the mirror's stop and wait, so the pan slows down while
         // the code waits for the mirror.
         if (m_Pan != null)
            m_Pan.Stop();

         if (m_Mirror != null)
         {
            m_Mirror.Stop();
            m_Mirror.StopWait();
         }
         if (m_Pan != null)
            m_Pan.StopWait();
      }

		public override void PowerUp()                   
		{
			if (m_Pan!=null)  
			{
				((IMotorAxis)m_Pan).PowerUp();
				((IMotorAxis)m_Pan).ResetCancel();
			}
			// The pan axis is powered and its cancel state is reset before the base class runs its
			// own power-up.
			base.PowerUp () ;
			m_Started=false;
		}

		/// <summary>
		/// Quietly does nothing when there is no pan axis, while the overload that takes a speed
		/// throws in that case.
		/// </summary>
		public override void AzimuthSpeedUp(ISphericalInfoProvider scaninfo)
		{
         if (m_Pan == null)
            return;

         ((IMotorAxis)m_Pan).PowerUp();
         ((IMotorAxis)m_Pan).SpeedUp (scaninfo.PanSpeed, ((IMotorAxis)m_Pan).AccelerationRps);
		}

      public void AzimuthSpeedUp(double speedtmp)
      {
         if (m_Pan != null)
            m_Pan.SpeedUp (speedtmp, m_Pan.AccelerationRps);
         else throw new ApplicationException ("Attempt to start azimuth without Azimuth initialized");
      }

		/// <summary>
		/// The mirror is brought up to speed first, and then the pan makes a relative move at the
		/// scan's pan speed; the pan axis must exist.
		/// </summary>
		public void StartAzimuthSector (ISphericalInfoProvider scaninfo, double relAngle)
		{
			if (m_Mirror!=null)
				MirrorSpeedUp(scaninfo.MirrorSpeed);
			m_Pan.StartAzimuthRelative (relAngle, scaninfo.PanSpeed, ((IMotorAxis)m_Pan).AccelerationRps);
			m_Started=true;  
		}
	
		public void StopPass(ISphericalInfoProvider scaninfo)
		{
		}
	}
}
