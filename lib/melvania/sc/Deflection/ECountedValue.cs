/*
 * Tallies how often each integer value occurs. DistrStat keeps one CountedValue per distinct value
 * and prints them after an RPS label, ordered by ascending count.
 */
using System;
using System.Text;
using System.Collections;
using melvania.sc.HWCore;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using melvania.sc.ScanStreaming;

namespace melvania.sc.Deflection
{
    public class CountedValue: IComparable
    {
        public int Val;
        public int Count;

        public CountedValue(int v) { Val = v; Count = 1; }
        public CountedValue() { }

        public int CompareTo(object x)
        {
            // Compares by Count only, so entries with different values but equal counts compare
            // equal. A null or non-CountedValue argument throws.
            if (x is CountedValue) return Count.CompareTo(((CountedValue)x).Count);
            throw new ArgumentException("object is not a CountedValue");
        }

        public override string ToString()
        {
            return String.Format("{0}*{1}", Val, Count);
        }
    }

    public class DistrStat
    {
        ArrayList a = new ArrayList();
        public double Rps;

        public DistrStat() { }

        public void Add(int v)
        {
            // Linear search: the first Add of a value appends an entry whose count starts at 1,
            // and later Adds of that value increment it.
            foreach (CountedValue cv in a)
            {
                if (cv.Val == v) { cv.Count++; return; }
            }
            a.Add(new CountedValue(v));
        }

        public override string ToString()
        {
            // Sorts the stored list in place. After Add(5), Add(7), Add(7) with Rps left at 0,
            // this returns "At 0 RPS: 5*1 7*2".
            a.Sort();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("At {0} RPS:", Rps);
            foreach (CountedValue cv in a)
            {
                sb.AppendFormat(" {0}", cv);
            }

            return sb.ToString();
        }
    }
}
