/*
 * Holds three temperatures, which read -300 until saved, and compares readings with one shared
 * critical limit. CheckAndNotify saves the readings only when a limit is reached, and Signal
 * throws OverheatException carrying this object.
 */
using System;

namespace melvania.sc.ScanLib
{
	public class OverheatInfo
	{
        public static double CriticalTemperature = 70.0;
		public  double[] Temperature;

		public OverheatInfo()
		{
            Temperature = new double[3];
            for (int i = 0; i < Temperature.Length; i++)
            {
                Temperature[i] = -300.0;
            }

		}
        public bool  Check(double[] trm)
        {
            // Only the first three readings count, and an empty array gives false. For example,
            // {65, 71} returns true because 71 >= 70.
            int actual = trm.Length;
            if (actual > 3) actual = 3;
            for (int i = 0; i < actual; i ++)
            {
                if (trm[i] >= CriticalTemperature) return true;
            }
            return false;
        }
        public bool CheckAndNotify(double[] trm)
        {
            // Short-circuit evaluation means Notify, and so the save, runs only when Check found
            // an overheat.
            return Check(trm) && Notify(trm);
        }
        protected void SaveTemperature(double[] trm)
        {
            int trlen = trm.Length;
            for (int i = 0; i < Temperature.Length; i++)
            {
                // Readings missing from trm are stored as -300, so a stale value never survives.
                Temperature[i] = (i < trlen) ? trm[i]: -300.0;
            }
            return ;
        }

        public virtual bool Notify(double[] trm)
        {
            SaveTemperature(trm);
            return true;
        }

		public virtual void Signal()
		{
			throw new OverheatException(this);
		}
        public string TempString()
        {
            return String.Format("T0={0:f1}, T1={1:f1}, T2={2:f1}",Temperature[0],Temperature[1],Temperature[2]);
        }

	}
}
