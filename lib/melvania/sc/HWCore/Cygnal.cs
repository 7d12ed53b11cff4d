using System;
using System.Collections;
using System.Collections.Generic;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// One analog channel of a station's Cygnal controller, read over CBUS (ADCD, one byte of the
    /// reading per request, low byte first). The value is raw * Scale, or, with no scale, the
    /// reading's share of full scale times VRef times Gain (e.g. a photocurrent).
    /// </summary>
    public class CygnalADC
    {
        public string Name;
        public CBUSStationBase Station;
        public int Channel;
        public double Scale;
        public double VRef;
        public double Gain;
        protected int Bytes = 2;
        protected double FullScale = 1024;

        public CygnalADC(string _name, CBUSStationBase st, int ch, double scale) : this(_name, st, ch, scale, 0, 0) { }

        public CygnalADC(string _name, CBUSStationBase st, int ch, double scale, double vref, double gain)
        {
            Name = _name;
            Station = st;
            Channel = ch;
            Scale = scale;
            VRef = vref;
            Gain = gain;
        }

        /// <summary>
        /// The raw reading, or -1 when the station does not answer.
        /// </summary>
        public int Raw()
        {
            int raw = 0;
            for (int i = Bytes - 1; i >= 0; i--)
            {
                int b = Station.m_helper.CBUSop(Station.StationAddress, (int)CBUS_CMD.ADCD, Channel, i, CBUSStationBase.maxretries);
                if (b < 0)
                    return -1;
                raw = (raw << 8) | b;
            }
            return raw;
        }

        public virtual double Convert(int raw)
        {
            return Scale != 0 ? raw * Scale : raw / FullScale * VRef * Gain;
        }

        /// <summary>
        /// The converted reading, NaN when the station does not answer.
        /// </summary>
        public double Value()
        {
            int raw = Raw();
            return raw < 0 ? double.NaN : Convert(raw);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}[{2}]", Name, Station.Name, Channel);
        }
    }

    /// <summary>
    /// 10-bit channel calibrated by the station's ADC10 parameters (value = A * raw + B) when the
    /// parameter file has the channel.
    /// </summary>
    public class CygnalADC10 : CygnalADC
    {
        protected ADC10_Parameter m_Par;

        public CygnalADC10(string _name, CBUSStationBase st, Hashtable pars, int ch, double scale, double vref, double gain)
            : base(_name, st, ch, scale, vref, gain)
        {
            m_Par = (pars != null) ? pars[ch] as ADC10_Parameter : null;
        }

        public CygnalADC10(string _name, CBUSStationBase st, Hashtable pars, int ch, double scale) : this(_name, st, pars, ch, scale, 0, 0) { }

        public CygnalADC10(string _name, CBUSStationBase st, Hashtable pars, int ch) : this(_name, st, pars, ch, 1.0) { }

        public CygnalADC10(CBUSStationBase st, Hashtable pars, int ch) : this(st.Name, st, pars, ch)
        {
            if (m_Par != null && !string.IsNullOrEmpty(m_Par.Descr))
                Name = m_Par.Descr;
        }

        public override double Convert(int raw)
        {
            return m_Par != null ? m_Par.A * raw + m_Par.B : base.Convert(raw);
        }
    }

    /// <summary>
    /// 24-bit channel (three bytes); Params are the station's optional parameters.
    /// </summary>
    public class CygnalADC24 : CygnalADC
    {
        public Hashtable Params;

        public CygnalADC24(string _name, CBUSStationBase st, Hashtable pars, int ch, double scale, double vref, double gain)
            : base(_name, st, ch, scale, vref, gain)
        {
            Params = pars;
            Bytes = 3;
            FullScale = 1 << 24;
        }
    }

    public class CygnalADC24B : CygnalADC24
    {
        public CygnalADC24B(string _name, CBUSStationBase st, Hashtable pars, int ch, double scale, double vref, double gain)
            : base(_name, st, pars, ch, scale, vref, gain) { }
    }

    public class CygnalADC24B_07 : CygnalADC24B
    {
        public CygnalADC24B_07(string _name, CBUSStationBase st, Hashtable pars, int ch, double scale, double vref, double gain)
            : base(_name, st, pars, ch, scale, vref, gain) { }
    }

    /// <summary>
    /// The voltage (U) and current (I) channels the module builders register, read by station
    /// name and channel number, and written to the log.
    /// </summary>
    public static class Cygnal
    {
        static readonly List<CygnalADC> U = new List<CygnalADC>();
        static readonly List<CygnalADC> I = new List<CygnalADC>();

        /// <summary>
        /// A channel of the same station and number registered before (an earlier build of the
        /// modules) is replaced.
        /// </summary>
        static void Add(List<CygnalADC> list, CygnalADC a)
        {
            lock (U)
            {
                U.RemoveAll(c => c.Station.Name == a.Station.Name && c.Channel == a.Channel);
                I.RemoveAll(c => c.Station.Name == a.Station.Name && c.Channel == a.Channel);
                list.Add(a);
            }
        }

        public static void AddU(CygnalADC a) { Add(U, a); }

        public static void AddI(CygnalADC a) { Add(I, a); }

        static CygnalADC[] All()
        {
            lock (U)
            {
                List<CygnalADC> all = new List<CygnalADC>(U);
                all.AddRange(I);
                return all.ToArray();
            }
        }

        /// <summary>
        /// The reading of channel ch of the named station; NaN when no such channel is registered
        /// or the station does not answer.
        /// </summary>
        public static double GetVal(string station, int ch)
        {
            foreach (CygnalADC a in All())
                if (a.Station.Name == station && a.Channel == ch)
                    return a.Value();
            return double.NaN;
        }

        static void Dump(string station)
        {
            foreach (CygnalADC a in All())
                if (station == null || a.Station.Name == station)
                    HWEnv.WriteLine("Cygnal {0} {1} = {2:F4}", U.Contains(a) ? "U" : "I", a, a.Value());
        }

        public static void DumpAll() { Dump(null); }

        public static void DumpPWR() { Dump("PWR"); }

        /// <summary>
        /// A message naming the voltage channels that read no voltage, or null when every one has
        /// power (always null in emulation, where nothing is read).
        /// </summary>
        public static string ChkPower()
        {
            if (HWDebugging.EmulationMode)
                return null;
            string s = null;
            foreach (CygnalADC a in All())
                if (U.Contains(a) && !(a.Value() > 0))
                    s = (s == null ? "No power on: " : s + ", ") + a;
            return s;
        }
    }
}
