/*
 * Maps one motor's registers on a DSP controller to a contiguous block and converts between
 * physical units and register values through per-axis factors. Each accessor turns an RM offset
 * into an absolute register with RegNum, which range-checks it, and forwards the call to the
 * controller. The unit methods multiply by the Cv factors on write and divide by them on read.
 * Speeds are held as 64-bit register pairs scaled by 2^32.
 */
using System;

using melvania.sc.Deflection;
using melvania.sc.DspInfo;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.Deflection
{
    public class DspAxis
    {
        public readonly int RegBase;
        public int RegLimit;
        public double CvSpeed = 1;
        public double CvAngle = 1;
        public double CvTime = 1;
        public double CvInputSpeed = 1;
        public double CvInputAngle = 1;
        public double CvSpeed2 = 1;
        public double CvAngle2 = 1;
        public FBDspController Contr;
        public bool HasInput = false;
        public int GearBox = 1;
        public double MinAcceleration = 0.0;

        public DspAxis(FBDspController c, int regbase, int regend)
        {
            RegBase = regbase;
            // RegLimit holds the register count, not the end index, so offsets 0 to RegLimit-1 are
            // valid.
            RegLimit = regend - regbase;
            Contr = c;
        }

        public static DspAxis MakeMirror(FBDspController c)
        {
            return new DspAxis(c, DspDesc.M0, DspDesc.M1) { 
                CvSpeed = c.CvSpeed0, CvAngle = c.CvAngle0, CvTime = c.CvTime0, CvInputSpeed = c.CvSpeed0 };
        }

        public static DspAxis MakeAzimuthWithInput(FBDspController c, int GearBox)
        {
            // The speed and angle factors are multiplied by the gear ratio while CvInputSpeed
            // keeps the unscaled factor. With GearBox 3 and CvSpeed1 100, CvSpeed is 300, so
            // output-side values are converted into motor-side register units.
            return new DspAxis(c, DspDesc.M1, DspDesc.ME) { 
                CvSpeed = c.CvSpeed1 * GearBox, 
                CvAngle = c.CvAngle1 * GearBox, 
                CvTime = c.CvTime1, 
                CvInputSpeed = c.CvSpeed1, 
                CvSpeed2 = c.CvSpeed2, 
                CvAngle2 = c.CvAngle2,
                HasInput = true,
                GearBox = GearBox,
                MinAcceleration = 0.025
            };
        }

        public int RegNum(RM r)
        {
            int i = (int)r;

            // Example: RegBase 16 and regend 32 give RegLimit 16. An RM value of 3 maps to
            // register 19, and a value of 16 throws.
            if (i < 0 || i >= RegLimit)
                throw new ArgumentOutOfRangeException("r", "Motor register number out of range");

            return RegBase + i;
        }

        public int Rreg(RM r) { return Contr.Rreg(RegNum(r)); }
        public void Wreg(RM r, int v) { Contr.Wreg(RegNum(r), v); }
        public void Wreg(RM r, double v) { Contr.Wreg(RegNum(r), v);  }
        public double Rrc(RM r) { return Contr.Rrc(RegNum(r)); }
        public void Wrc(RM r, double v) { Contr.Wrc(RegNum(r), v); }

        public void DumpReg(RM r)
        {
            int _RegNum = RegNum(r);
            Contr.DumpReg(_RegNum, Contr.Rreg(_RegNum), "");
        }

        public string RegToStr(RM r) 
        {
            int _RegNum = RegNum(r);
            return Contr.RegToStr(_RegNum, Contr.Rreg(_RegNum));
        } 


        public long RregPair(RM r) { return Contr.RregPair(RegNum(r)); }
        public void WregPair(RM r, double v) { Contr.WregPair(RegNum(r), v); }
        public double RrcPair(RM r) { return Contr.RrcPair(RegNum(r)); }
        public void WrcPair(RM r, double v) { Contr.WrcPair(RegNum(r), v); }

        public ST GetStatus() { return (ST)Rreg(RM.STATUS); }

        public void Command(CMD c) { Wreg(RM.CMD, (int)c); }

        public ERR GetError() { return (ERR)Rreg(RM.ERROR); }

        public void SetAcceleration(double acceleration) { Wreg(RM.ACC, acceleration * CvSpeed); }

        /// <summary>
        /// The pair holds 32.32 fixed point: speed 0.5 with CvSpeed 2 writes 1.0 × 2^32 =
        /// 4294967296.
        /// </summary>
        public void SetSpeed(double speed) { WregPair(RM.TVELL, speed * CvSpeed * (1 << 16) * (1 << 16)); }

        public double GetSpeed() { return RregPair(RM.TVELL) / CvSpeed / (1 << 16) / (1 << 16); }

        public void SetTimeout(double sec) { Wreg(RM.TIMEOUT, sec * CvTime); }

        public double GetActualSpeed() { return RregPair(RM.VELL) / CvSpeed / (1 << 16) / (1 << 16); }

        /// <summary>
        /// The angle comes from a single register, unlike speed and travel, which use pairs.
        /// </summary>
        public double GetPos() { return (double)Rreg(RM.ANG) / CvAngle; }

        public void SetTravel(double rpos) { WregPair(RM.TRAVL, rpos * CvAngle); }

        /// <summary>
        /// Reads the same velocity pair as GetActualSpeed but divides by the unscaled input factor.
        /// For a GearBox 3 axis the result is three times GetActualSpeed.
        /// </summary>
        public double GetActualInputSpeed() { return RregPair(RM.VELL) / CvInputSpeed / (1 << 16) / (1 << 16); }
    }
}
