/*
 * Controls a laser whose power is set through Q_L and finds the Q_L threshold at which the trigger
 * bit turns on. GetQ_Lx switches the laser on and brackets the threshold between m_Top and m_Bot.
 * It halves the bracket while the top triggers and the bottom does not, and it shifts or widens
 * the bracket when both ends or neither end triggers. Each probe goes through IsAboveThreshold,
 * which writes the value, waits and reads the trigger through GetTrig; GetTrig also updates m_ok,
 * which ends the search on a communication failure.
 */
using System;
using System.Collections;
using System.Threading;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
namespace melvania.sc.ScanLib
{
    // This class is for BL8 with laser power controlled via Q_L value.
    //
    // Main issues related to Q_L measurements are
    // 1) Measurement accuracy
    // 2) Phase transition after QL is changed.
    //
    // To address the first issue, looks like using binary search should work.
    // The second problem is more difficult because first laser shots after MQ_L change are
    // of questionable energy. In BL8, is appeared that case of q_l increase from 0 to
    // qmax caused this problem.
    // Three solutions are possible:
    // 1) Fire one small shot after QL is changed
    // 2) Travel from 0 to QMax smoothly, to perform small spread shots step by step.
    // 3) Reuse the same QL value and look for threshold change.
    //
    public class FBLaser_6 : FBLaser_2G
    {
        private const bool BL81_DBG = true;
        private const int TriggerWaitMin = 50;
        private const int TriggerWaitMax = 200;
        private const int TriggerDelta = 200;
        /// <summary>
        /// The final bracket tb - bb must be narrower than TriggerAccuracy for GetQ_Lx to succeed,
        /// and the loop stops once the bracket is no wider than TriggerTolerance.
        /// </summary>
        private const int TriggerAccuracy = 400;
        private const int TriggerTolerance = 5;

        /// <summary>
        /// These fields hold the current search bracket and whether each end triggered. GetQ_Lx and
        /// IsAboveThreshold share them, and IsAboveThreshold uses the bracket width to choose its
        /// wait.
        /// </summary>
        protected int m_Top;
        protected int m_Bot;
        protected bool m_T_Top;
        protected bool m_T_Bot;
        public FBLaser_6( CBUSStation stn)
            : base( stn )
        { }
        public override int Max_Q_L
        {
            get
            {
                return this.GetHParameter("Q_M");
            }
        }

        /// <summary>
        /// Writes q_l to parameter 4 of S3DQ, then waits 50 ms while the bracket is wider than 200,
        /// or 200 ms once it is narrower, before reading the trigger. A failed query returns -1, so
        /// it counts as below threshold.
        /// </summary>
        protected override bool IsAboveThreshold(int q_l)
        {
            Station.SetParam("S3DQ", 4, q_l);
            if( m_Top-m_Bot>TriggerDelta )
                Thread.Sleep(TriggerWaitMin);
            else
                Thread.Sleep(TriggerDelta);
            return GetTrig() > 0;
        }


        public override int GetQ_Lx()
        {
            int cnt = 0;
            HWEnv.WriteLine("BL81 -- GetQ_Lx started");

            On(true);

            m_Top = Max_Q_L;
            m_Bot = 0;
            m_T_Top = IsAboveThreshold(m_Top);
            m_T_Bot = IsAboveThreshold(m_Bot);

            // The search needs the top to trigger and zero not to; otherwise no bracket exists and
            // -1 is returned at once.
            if (m_T_Bot || !m_T_Top)
            {
                HWEnv.WriteErrorLine("BL81 -*ERROR*- failed to find Q_Lx, because Trig({0})=={1} and Trig({2})=={3}"
                        , m_Top, m_T_Top, m_Bot, m_T_Bot);
                return -1;
            }

            // tb and bb keep the narrowest bracket confirmed with the top triggering and the
            // bottom not; they, not m_Top and m_Bot, give the result. width is the step used when
            // the bracket must be moved.
            int tb = m_Top;
            int bb = m_Bot;
            int width = tb - bb;

            int testQl;
            // The loop stops on a hardware failure, after 32 rounds, or once the bracket is no
            // wider than 5.
            while (this.m_ok && (cnt < 32) && (this.m_Top > (this.m_Bot + TriggerTolerance)))
            {
                cnt++;
                if (this.m_T_Top && !this.m_T_Bot)
                {
                    HWEnv.WriteLine("BL81 -- cnt={0}; case(1,0): Trig({1})={2}, Trig({3})={4}"
                            , cnt, this.m_Top, this.m_T_Top, this.m_Bot, this.m_T_Bot);

                    if ((this.m_Top - this.m_Bot) < (tb - bb))
                    {
                        tb = this.m_Top;
                        bb = this.m_Bot;
                        width = (tb - bb) / 2;
                    }
                    // This is the bisection step. With Max_Q_L at 1000, the first probe is 500. If
                    // 500 triggers, it becomes the top and zero is checked again; otherwise it
                    // becomes the bottom and both ends are measured again.
                    testQl = (this.m_Top + this.m_Bot) / 2;
                    bool t_st = IsAboveThreshold(testQl);
                    if (t_st)
                    {
                        this.m_Top = testQl;
                        this.m_T_Top = t_st;
                        this.m_T_Bot = IsAboveThreshold(this.m_Bot);
                    }
                    else
                    {
                        this.m_Bot = testQl;
                        this.m_T_Bot = t_st;
                        this.m_T_Top = IsAboveThreshold(this.m_Top);
                        this.m_T_Bot = IsAboveThreshold(this.m_Bot);
                    }
                    // The new bracket is recorded only if it still has the expected trigger
                    // pattern and is narrower. In the example this gives tb=500, bb=0 and
                    // width=250.
                    if (this.m_T_Top && !this.m_T_Bot & (this.m_Top - this.m_Bot) < (tb - bb))
                    {
                        tb = this.m_Top;
                        bb = this.m_Bot;
                        width = (tb - bb) / 2;
                    }
                }
                else if (this.m_T_Top && this.m_T_Bot)
                {
                    HWEnv.WriteLine("BL81 -- cnt={0}; case(1,1): Trig({1})={2}, Trig({3})={4}"
                            , cnt, this.m_Top, this.m_T_Top, this.m_Bot, this.m_T_Bot);
                    // Both ends trigger, so the threshold lies below m_Bot. The old bottom becomes
                    // the top, and the new bottom moves down by the larger of the doubled width,
                    // the bracket width and 5, clamped at 0. For example, Top 500, Bot 250 and
                    // width 125 give width 250 and a new bracket of 0..250.
                    width = width * 2;
                    int delQl = this.m_Top - this.m_Bot;
                    if (delQl < width) delQl = width;
                    if (delQl < TriggerTolerance) delQl = TriggerTolerance;
                    testQl = this.m_Bot - delQl;
                    if (testQl < 0) testQl = 0;

                    this.m_Top = this.m_Bot;
                    this.m_Bot = testQl;
                    this.m_T_Top = IsAboveThreshold(this.m_Top);
                    this.m_T_Bot = IsAboveThreshold(this.m_Bot);

                }
                else if (!this.m_T_Top && !this.m_T_Bot)
                {
                    HWEnv.WriteLine("BL81 -- cnt={0}; case(0,0): Trig({1})={2}, Trig({3})={4}"
                            , cnt, this.m_Top, this.m_T_Top, this.m_Bot, this.m_T_Bot);
                    // Neither end triggers, so the threshold lies above m_Top. The old top becomes
                    // the bottom, and the new top moves up by the same step, clamped at Max_Q_L.
                    width = width * 2;
                    int delQl = this.m_Top - this.m_Bot;
                    if (delQl < width) delQl = width;
                    if (delQl < TriggerTolerance) delQl = TriggerTolerance;
                    testQl = this.m_Top + delQl;
                    if (testQl > this.Max_Q_L) testQl = this.Max_Q_L;

                    this.m_Bot = this.m_Top;
                    this.m_Top = testQl;
                    this.m_T_Top = IsAboveThreshold(this.m_Top);
                    this.m_T_Bot = IsAboveThreshold(this.m_Bot);
                }
                else if (!this.m_T_Top && this.m_T_Bot)
                {
                    HWEnv.WriteLine("BL81 -- cnt={0}; case(0,1): Trig({1})={2}, Trig({3})={4}"
                             , cnt, this.m_Top, this.m_T_Top, this.m_Bot, this.m_T_Bot);
                    // For the inverted pattern, the bracket is widened on both sides by the step,
                    // clamped to 0 and Max_Q_L, and both ends are measured again.
                    width = width * 2;
                    int delQl = this.m_Top - this.m_Bot;
                    if (delQl < width) delQl = width;
                    if (delQl < TriggerTolerance) delQl = TriggerTolerance;
                    testQl = this.m_Top + delQl;
                    if (testQl > this.Max_Q_L) testQl = this.Max_Q_L;
                    int newBot = this.m_Bot - delQl;
                    if (newBot < 0) newBot = 0;

                    this.m_Bot = newBot;
                    this.m_Top = testQl;
                    this.m_T_Top = IsAboveThreshold(this.m_Top);
                    this.m_T_Bot = IsAboveThreshold(this.m_Bot);
                }
            }

            // The answer is the midpoint of the last confirmed bracket. For example, tb 520 and bb
            // 200 give 360, which is accepted because 320 is under 400.
            int result = (tb + bb) / 2;
            width = tb - bb;
            if (this.m_ok)
            {
                if (width < TriggerAccuracy)
                {
                    HWEnv.WriteLine("BL81 -- GetQ_Lx finished OK. Top={0}, Bot={1}, Result={2}"
                           , tb, bb, result);

                    return result;
                }
                else
                {
                    HWEnv.WriteLine("BL81 -*ERROR*- GetQ_Lx FAILED due to excessive uncertainty. Top={0}, Bot={1}, Result={2}"
                           , tb, bb, -1);
                    return -1;
                }
            }
            else
            {
                HWEnv.WriteLine("BL81 -*ERROR*- GetQ_Lx FAILED due to hardware problems. Top={0}, Bot={1}, Result={2}"
                           , tb, bb, -1);
                return -1;
            }
        }
        // For XBS laser, the laser On is performed along with the measurements of the threshold level. 

        public override int GetCBUSVal(Hashtable _hp, ICbusParameter c)
        {
            string pName = c.Name;

            // Q_P and Q_L parameters MAY be overriden
            Hashtable cbusParamExternal = _hp[c.FullName] as Hashtable;
            // The value is read from the station only when the parameter table holds an entry
            // under c.FullName whose Auto flag is true; otherwise the parameter's own value is
            // used.
            if (cbusParamExternal != null)
            {
                bool autoLaser = (bool)cbusParamExternal["Auto"];
                if (autoLaser)
                {
                    int observationsSrc = 0;

                    // Observation source 0 is used for Q_P and for any other name; source 3 is
                    // used for Q_L.
                    if (pName == "Q_P")
                        observationsSrc = 0;
                    else if (pName == "Q_L")
                        observationsSrc = 3;

                    int val = 0;
                    // Two REGD reads give the low part (index 0) and the high byte (index 1),
                    // combined as val | (high & 0xff) << 8; for example, 0x34 and 0x12 give
                    // 0x1234. A negative reply from either read returns -1.
                    int v = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, observationsSrc);
                    if (v < 0) return -1;
                    val = v;
                    v = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, observationsSrc);
                    if (v < 0) return -1;
                    val |= (v & 0xff) << 8;
                    return val;
                }
                else //Laser is controlled by external source
                {
                    return c.GetValue();
                }
            }
            else
            {
                return c.GetValue();
            }
        }

        public override bool On(bool bLong)
        {
            if (HWDebugging.EmulationMode)
                return true;
            try
            {
                CheckEnabled();
            }
            catch (Exception e)
            {
                HWEnv.WriteLine(e.Message);
                HWEnv.WriteLine("Continue"); // In case of failure anyhow repeat the  mode setting
            }
            // Mode 0 is requested for a long activation and mode 1 otherwise. The status becomes
            // XBOn whatever WaitResponse reports, and its result goes into m_ok, which the GetQ_Lx
            // loop tests.
            this.Station.Activate(bLong ? 0 : 1, 0);
            bool ret = WaitResponse();
            this.m_nLaserStatus = LaserStatus.XBOn;
            m_ok = ret;
            melvania.lib.Gen.Env.WriteLine("Laser activation status: {0}", m_ok);
            return ret;
        }

        public override bool On()
        {
            // Always does a long activation, then checks the trigger once. A missing trigger on
            // the first activation is only logged, while on later activations it goes to the error
            // log; either way the activation result is returned.
            bool ret = On(true);
            int t = GetTrig();
            if (t > 0)
            {
                melvania.lib.Gen.Env.WriteLine("Laser activation OK");
            }
            else
            {
                if (m_first)
                    melvania.lib.Gen.Env.WriteLine(" ---HW_WARNING--- First laser activation ERROR: trig = {0}", t);
                else
                    HWEnv.WriteErrorLine(" ---HW_WARNING--- Laser activation: trig = {0}", t);
            }
            m_first = false;
            return ret;
        }

        // Filter the signal bit (mask 8)
        public override int GetTrig()
        {
            int ret = Station.SendCmd("", CBUS_CMD.LASER_QUERY, 0, 0);
            // Every query updates m_ok, so a negative reply during a probe ends the GetQ_Lx loop
            // with a hardware failure.
            m_ok = ret >= 0;
            if (ret < 0)
                return -1;
            return ((ret & 8) == 0 ? 0 : 1);
        }

    }
}
