/*
 * Functional blocks that keep an IF gain code as a hardware parameter of a CBUS station. The base
 * class finds the parameter as the first HParameters key ending in "A", caches that name, then
 * sets or reads the code through it. The nested CbusPrmAMP turns a stored value into register bits
 * by calling the owning block's IFGainBits, which each subclass defines as a mask or bit layout.
 * Id carries an optional suffix, so several gain blocks on one station get distinct ids.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Interfaces;
using norlania.lib.math;
using melvania.lib.HWEnv;
using melvania.lib.Gen;


namespace melvania.sc.ScanLib
{
    public abstract class FBIFGain: CBUSFunctionalBlock, IIFGain
    {
        string m_a;
        public abstract int IFGainBits(int v);
        protected string m_suffix ="";
        protected FBIFGain(CBUSStation st): base(st)  {
            FBlockSInitialized=true;
        }

        public override string Id
        {
            get { return Station.StationName + "_IFGain" + m_suffix; }
        }
        public override string name()
        {
            return "IFGainControl" + Station.StationName;
        }
        /// <summary>
        /// Takes the first matching key in enumeration order; if none ends in "A", m_a stays null
        /// and the search repeats on the next call.
        /// </summary>
        private void GetAName()
        {
            foreach(string aKey in HParameters.Keys)
            {
                if(aKey.EndsWith("A"))
                {
                    m_a = aKey;
                    break;
                }
            }
        }
        public void SetGainCode(int code)
        {
            if(m_a==null)GetAName();
            CheckEnabled();
            SetHParameter(m_a,code);
        }
        public int GetGainCode()
        {
            if(m_a==null)GetAName();
            return GetHParameter(m_a);
        }
        public class CbusPrmAMP: CBUSHParameter
        {
            private FBIFGain parentfb;
            /// <summary>
            /// Defaults ParameterOffset to 7.
            /// </summary>
            public CbusPrmAMP(CBUSParams _id, FBIFGain _fb): this(_id, _fb, 7)
            {}
            public CbusPrmAMP(CBUSParams _id, FBIFGain _fb, int _offset): base(_id, _fb)
            {
                parentfb=_fb;
                ParameterOffset=_offset;
            }
            protected override int _ConvertValue()
            {
                // Negative values are rejected, while values that are too large are only masked by
                // IFGainBits. For example, 5 on FBGain_2b becomes 1.
                if(_SValue<0) throw new Exception(FullName + ": Negative parameter values are not allowed: " + _SValue);
                return parentfb.IFGainBits(_SValue);
            }
        }

    }

    public class FBGain_2s : FBIFGain
    {
        public FBGain_2s(CBUSStation st) : base(st) { }
        public override int IFGainBits(int v)
        {
            return v & 0xF;
        }
    }
    public class FBGain_2b : FBIFGain
    {
        public FBGain_2b(CBUSStation st) : base(st) { }
        public FBGain_2b(CBUSStation st, string _suff)
            : base(st)
        {
            m_suffix = _suff;
        }
        public override int IFGainBits(int v)
        {
            return (v & 0x3);
        }
    }
     public class FBGain_6b : FBIFGain
    {
         public FBGain_6b(CBUSStation st) : base(st) { }
         public FBGain_6b(CBUSStation st,string _suff) : base(st) { m_suffix=_suff;}
         public override int IFGainBits(int v)
        {
            return (v & 0x3F);
        }
    }
    public class FBGain_7b : FBIFGain
    {
        public FBGain_7b(CBUSStation st) : base(st) { }
        public FBGain_7b(CBUSStation st,string _suff): base(st) {m_suffix=_suff;}
        public override int IFGainBits(int v)
        {
            return (v & 0x7F);
        }
    }
    public class FBGain_1 : FBIFGain
    {
        public FBGain_1(CBUSStation st) : base(st) { }
        const int S3DL_EXT_ENB1 =   0x40;
        /// <summary>
        /// Keeps the low 4 bits, shifts them up one place and sets 0x40. For example, k = 5 gives
        /// 0x4A, and k = 0x13 is masked to 3, giving 0x46.
        /// </summary>
        public override int IFGainBits(int k)
        {
            int v = 0;

            k = k & 0xF; 

                        v = ((k << 1) | S3DL_EXT_ENB1);
            return v;
        }
    }

    public class FBGainOld : FBIFGain
    {
        public FBGainOld(CBUSStation st) : base(st) { }
        /// <summary>
        /// Moves bits 1 to 3 of k to bits 2 to 4, keeps bit 0 and always sets bit 1. For example, k
        /// = 5 gives 8 | 1 | 2 = 0x0B, and k = 0xF gives 0x1F.
        /// </summary>
        public override int IFGainBits(int k)
        {
            int v = 0;

            k = k & 0xF; 

            v = ((k << 1) & 0x1C) | (k & 0x1) | 0x02;
            return v;
        }
    }

} // End of namespace
