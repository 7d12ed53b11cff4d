using System;

namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Finds out if scanner overheat situation has been detected
    /// </summary>
	public class Overheat
	{
        private Overheat() { }

        /// <summary>
		/// Returns true if the READ scan has been terminated due to the scanner overheat condition
		/// </summary>
		/// <param name="trm">Temperature array</param>
		/// <returns>true if an overheat situation has been detected</returns>
		public static bool Check(double[] trm)
		{
    		int nTemp = trm.Length;
			if(nTemp > 3)  
				nTemp = 3;
            for (int iTmp = 0; iTmp < nTemp; iTmp++)
			{
				if(trm[iTmp] >= CriticalTemperature)
				{
					return true;
				}
			}
            return false;
		}

		/// <summary>
		/// Public and static, so a change affects every later Check and new exception.
		/// </summary>
		public static double CriticalTemperature = 70;
	}//Eof Overheat
    public class OverheatException : System.ApplicationException
    {
        public double[] Temperature;
        public double CriticalTemperature;
        public OverheatException(double[] trm)
            : base("Overheat")
        {
            int nTemp = trm.Length;
            if (nTemp > 3)
                nTemp = 3;
            // Keeps at most the first three temperatures, matching Check, plus the limit in force
            // at creation.
            Temperature = new double[nTemp];
            Array.Copy(trm, Temperature, nTemp);
            CriticalTemperature = Overheat.CriticalTemperature;
        }
    }
}
