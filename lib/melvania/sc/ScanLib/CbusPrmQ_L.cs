using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// this type parameter assumes that laser is implemented as a separate device on C-BUS
    /// the FBparent is type of FBLaser
    /// Q_L parameter splits to Chamber / Power
    /// </summary>
    public class CbusPrmQ_L : CbusPrmDACNoConvert
    {
        public CbusPrmQ_L(CBUSParams _id, FBLaser _fb, int number, int tbase, int tcsr)
            : base(_id, _fb, number, tbase, tcsr)
        {
        }

        public CbusPrmQ_L(CBUSParams _id, FBLaser _fb, int number, int tbase, int tcsr, int _ct, int _cv, int _ca, int _cb)
            : base(_id, _fb, number, tbase, tcsr, _ct, _cv, _ca, _cb)
        {
        }

        /// <summary>
        /// Only an upper limit is enforced, so negative values pass unchanged. For example, with
        /// Max_Q_L 200 a request of 250 becomes 200. FBparent must be an FBLaser, otherwise Laser
        /// is null and this throws.
        /// </summary>
        int RestrictedValue(int v)
        {
            FBLaser Laser = this.FBparent as FBLaser;
            int maxQl = Laser.Max_Q_L;
            //Laser maximum power restriction
            if (maxQl < v)
            {
                Env.WriteLine("Attempt to set Q_L above Max_Q_L; Max_Q_L {0} val {1}; Restricting to Max_Q_L", maxQl, v);
                return maxQl;
            }
            return v;
        }

        /// <summary>
        /// All three setter paths clamp the value before the base class sees it.
        /// </summary>
        public override void Set(int v)
        {
            base.Set(RestrictedValue(v));
        }

        public override void ForcedSet(int v)
        {
            base.ForcedSet(RestrictedValue(v));
        }

        public override void SoftSet(int v)
        {
            base.SoftSet(RestrictedValue(v));
        }
    }
}
