/*
 * Drives a rotating mirror axis built on FBTmlMotor and running in speed mode. Speed requests go
 * through ChangeSpeedRps, which clamps the value with LimitedSpeedRps and writes acceleration and
 * speed to the controller. ChangeSpeedRpsWait and SpeedUp also poll ActualSpeedRps until the speed
 * settles or a limit is crossed. MirrorDown parks the mirror: it waits for rotation to stop,
 * powers the axis up, lowers SafeMirrorSpeed and MinSpeed, and moves by the shortest wrapped angle
 * to ParkingPos. Its finally block puts both speeds back and powers the axis down. Rotating
 * compares two EmbPos samples taken 200 ms apart, and MirrorDown and WaitForStop both rely on it.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using System.Threading;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using IEncoder = melvania.lib.Interfaces.IEncoder;


namespace melvania.sc.Deflection
{
    public abstract class FBTmlMirrorBase : FBTmlMotor, IMirrorAxis
    {
        /// <summary>
        /// Set after the first full 360-degree turn in MirrorDown, so that turn is made only once
        /// for each instance.
        /// </summary>
        bool m_zf = false;
        /// <summary>
        /// Relative tolerance for the no-op check in ChangeSpeedRpsWait: with 20 rps requested and
        /// 19.5 actual, 0.5/20 = 0.025 is below 0.03, so no command is sent.
        /// </summary>
        public const double PermittedelativeSpeedError = 0.03; // 3%
        public FBTmlMirrorBase(ModuleBase m, IEncoder _ctr)
            : base(m, _ctr)
        {
            SpeedMode = true;
            InitOrder = 60;
            SetRoleName("Mirror");
        }

        public double AXR = 21000.0;
        /// <summary>
        /// When false, MirrorDown returns false at once without moving.
        /// </summary>
        public bool bMirrorDown = true;
        public bool f_ChangeSpeedTime = true;
        public bool MirrorDownEnabled
        {
            get
            {
                bool retval = bMirrorDown;
                LogAPI("MirrorDownEnabled: {0}", retval);
                return retval;
            }
        }

        public bool MirrorDown()
        {
            LogAPI("MirrorDown()");
            bool retval = false;
            // Saved before the try so the finally block can put both values back on every path out
            // of MirrorDown.
            double save_speed = SafeMirrorSpeed;
            double save_minspeed = MinSpeed;
            try
            {
                if (!bMirrorDown)
                {
                    LogAPI("MirrorDown => {0}", retval);
                    return retval;
                }
                // Powering down and waiting until two EmbPos samples agree keeps the positioning
                // moves below from starting while the mirror still spins.
                if (Rotating())
                {
                    TmlPowerDown();
                    while (Rotating())
                    {
                        Thread.Sleep(200);
                    }
                }
                int encircle = EncCircle;
                // Parking angle in encoder counts: ParkingPos 90 with EncCircle 4000 gives 1000.
                int pp = (int)(ParkingPos / 360 * encircle);
                CheckAxisOn();
                WaitAxisOn();
                if (!IsAxisOn())
                {
                    Env.WriteLine("ERROR: Moving Mirror to Down position -- failed to power up the mirror");
                    LogAPI("MirrorDown => false");
                    return false;
                }
                // SafeMirrorSpeed is lowered first because the MinSpeed setter clamps to it; in
                // the other order MinSpeed would stay at the old safe speed.
                SafeMirrorSpeed = 0.01;  // Slower speed for the test
                MinSpeed = 0.01;

                //Fix I task in cassette --  make sure we really got over the rotation
                if (!m_zf)
                {
                    StartMovementRps(360, 0.8, 0.8); 
                    Wait();
                    HWEnv.WriteLine("Controller position after wait: {0:F3}", GetPos());
                    m_zf = true;
                }
                //Set new position
                encircle = EncCircle;
                int nCur = EncoderPos;
                // Signed fraction of a turn to the parking count, reduced to the nearest turn and
                // scaled to degrees. Example: pp 1000, nCur 4900, encircle 4000 gives -0.975;
                // minus Round(-0.975) = -1 leaves 0.025, which is 9 degrees, under 10, so no move
                // is made.
                double ang = (double)((double)(pp - nCur) / (double)(encircle));
                ang = (ang - Math.Round(ang)) * 360.0;

                double absAng = Math.Abs(ang);

                // Success means within 10 degrees of parking; one corrective move is tried, and
                // then the result is recomputed from the encoder.
                retval = absAng < 10;
                if (!retval)
                {
                    HWEnv.WriteLine("Mirror down info: Z pos ={0} Cur Pos {1}, Moving by {2} deg", pp, nCur, ang);

                    StartMovementRps(ang, 0.8, 0.8); 
                    Wait();
                    HWEnv.WriteLine("Controller position after wait: {0:F3}", GetPos());

                    // Recheck results
                    nCur = EncoderPos;
                    ang = (double)((double)(pp - nCur) / (double)(encircle));
                    ang = (ang - Math.Round(ang)) * 360.0;
                    absAng = Math.Abs(ang);

                    retval = absAng < 10;
                }

                HWEnv.WriteLine("Mirror down info: Z pos ={0} Res pos{1}, Pos acc{2} deg", pp, nCur, ang);

            }
            finally
            {
                // Restore order matters: SafeMirrorSpeed comes back first so that MinSpeed is
                // clamped against the restored value and not against 0.01.
                SafeMirrorSpeed = save_speed;
                MinSpeed = save_minspeed;
                TmlPowerDown();
            }
            LogAPI("MirrorDown => {0}", retval);
            return retval;
        }

        public override string Id
        {
            get
            {
                return "FBMirrorMotor";
            }
        }

        public override bool SetNotification(AngleCallback cb)
        {
            AngleInformer.Instance().OnMirrorAngle = cb;
            return true;
        }

        // Overridden version -- movement parameter
        public override double GetMinSpeed()
        {
            // The effective minimum is the larger of the stored minimum and SafeMirrorSpeed.
            if (m_MinSpeed > SafeMirrorSpeed) return m_MinSpeed;
            return SafeMirrorSpeed;
        }

        // Overridden version -- movement parameters
        public override double MinSpeed
        {
            get
            {
                return m_MinSpeed;
            }
            set
            {
                m_MinSpeed = value > SafeMirrorSpeed ? value : SafeMirrorSpeed;
            }
        }

        public override bool Rotating()
        {
            // The movement threshold is 3600 / EncCircle in EmbPos units, e.g. 0.9 with EncCircle
            // 4000. A change of at least that over the 200 ms sleep counts as rotating, so each
            // call blocks about 200 ms.
            double allowed_motion = 3600.0 / EncCircle;
            double s1 = EmbPos();
            const int sf = 100;
            Thread.Sleep(2 * sf);
            double s2 = EmbPos();
            double dif = System.Math.Abs(s1 - s2);
            bool retval = dif >= allowed_motion;
            if (!retval)
            {
                return retval;
            }
            return retval;
        }

        public override void LogStateInfo()
        {
            LogStateInfo(false);

        }

        public bool ChangeSpeedRpsWait(double rps)
        {
            double old_speed = ActualSpeedRps();
            // True when the request is at or above the present speed. In that case the loop below
            // fails on reaching 1.2 times the request; otherwise it fails on reaching 1.1 times
            // MaxSpeed.
            bool negative = rps >= old_speed;
            // A zero request skips the relative check, which would otherwise divide by zero.
            if (rps!= 0 && Math.Abs((rps - old_speed) / rps) < PermittedelativeSpeedError)
            {
                Env.WriteLine("ChangeSpeedRPS - NOOP speed within limits, actual speed {0:F2}, requested speed {1:F2}", old_speed, rps);
                return true;
            }
            double max_speed = MaxSpeed * 1.1;
            Setup();
            LogInitInfo();
            TmlSetSpeedMode();
            Env.WriteLine("Call to ChangeSpeedRps, actual =$ {0:F2}, requested {1:F2}", old_speed, rps);
            ChangeSpeedRps(rps);
            if (f_ChangeSpeedTime)
            {
                DateTime startTime = DateTime.Now;
                // Expected ramp time with a 10 % margin: from 10 to 20 rps at 5 rps/s gives 2.2 s.
                // Time already spent in LogStateInfo is subtracted from the sleep.
                double dur = Math.Abs(rps - old_speed) / AccelerationRps * 1.1;
                LogStateInfo();

                double totsleep = (dur - (DateTime.Now - startTime).TotalSeconds);
                int dur_ms = (int)Math.Ceiling(totsleep * 1000);
                if (dur_ms > 0) Thread.Sleep(dur_ms);
                Env.WriteLine("Change speed time: total {0:F3} s, sleep {1} ms", dur, dur_ms);
            }
            else
            {
                LogStateInfo();
                Thread.Sleep(2000);
            }
            // Up to 75 polls, 300 ms apart plus the time each LogStateInfo and ActualSpeedRps call
            // takes. Success means being within 4 % of the request, e.g. 19.2 to 20.8 for 20 rps.
            for (int i = 0; i < 75; i++)
            {
                LogStateInfo();
                old_speed = ActualSpeedRps();
                if (negative)
                {
                    if (old_speed >= rps * 1.2)
                    {
                        Env.WriteLine("Error:***Actual speed {1} exceeds required {0}", rps,old_speed);
                        return false;
                    }
                }
                else if (old_speed >= max_speed)
                {
                    Env.WriteLine("Error:***Actual speed {1} exceeds limit {0}", max_speed, old_speed);
                    return false;
                }
                if (Math.Abs(old_speed - rps) <= rps * 0.04) return true;
                Thread.Sleep(300);

            }
            // On timeout the motor is stopped with TmlStop before false is returned.
            LogStateInfo();
            TmlStop();
            Env.WriteLine("Timeout waiting for requested mirror speed {0} actual {1}", rps, old_speed);
            return false;
        }

        public void WaitForStop(int ms)
        {
            // One Rotating check per 250 ms of ms, with at least one check. Each check itself
            // sleeps about 200 ms, so the real wait before the ApplicationException is longer than
            // ms.
            int n = ms / 250;
            if (n <= 0) n = 1;
            for (int i = 0; i < n; i++)
            {
                if (!Rotating()) return;
                Thread.Sleep(250);
            }
            string s1 = string.Format("Mirror failed to stop in more than {0}ms",ms);
            Env.WriteLine(s1);
            throw new ApplicationException(s1);
        }
        
        public override void Start(double speed)
        {
            Setup();
            LogInitInfo();
            // The requested speed is limited by LimitedSpeedRps and started with AccelerationRps.
            TmlStart(LimitedSpeedRps(speed), AccelerationRps);
            LogStateInfo();
        }

        public override bool SpeedUp(double rps)
        {
            LogAPI("SpeedUp({0})", rps);
            CheckAxisOn();
            bool retval = ChangeSpeedRpsWait(rps);
            LogAPI("SpeedUp => {0}", retval);
            return retval;
        }

        /// <summary>
        /// Sets the speed with the given acceleration, then SpeedUp(rps) applies it again with
        /// AccelerationRps and waits; its result is returned.
        /// </summary>
        public override bool SpeedUp(double rps, double acc)
        {
            ChangeSpeedRps(rps, acc);
            return SpeedUp(rps);
        }

        //  application can ChangeSpeedRps between 5.0 and 40.0 Rps
        // this function have no correspondant motor driving interface.
        public void ChangeSpeedRps(double speed)
        {
            ChangeSpeedRps(speed, AccelerationRps);
        }

        public void ChangeSpeedRps(double speed, double acceleration)
        {
            // Every speed set this way is first limited by LimitedSpeedRps; TmlUpdate then applies
            // acceleration and speed together.
            speed = LimitedSpeedRps(speed);
            TmlAcceleration = acceleration;
            TmlSpeed = speed;
            TmlUpdate();
        }

        public override void ChangeSpeed(double speed)
        {
            // speed is a fraction of MaxSpeed: 0.5 with MaxSpeed 40 requests 20 rps.
            ChangeSpeedRps(speed * MaxSpeed);
        }
    }
}
