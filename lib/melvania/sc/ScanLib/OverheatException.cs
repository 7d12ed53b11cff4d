/*
 * An ApplicationException whose message combines an OverheatInfo's three saved temperatures with
 * the shared critical limit.
 */
using System;

namespace melvania.sc.ScanLib
{
	public class OverheatException : System.ApplicationException
	{
        public OverheatInfo Overheat;
        public OverheatException(OverheatInfo ov):base(
            String.Format("Overheat {0}, Critical={1:f1}",ov.TempString(), OverheatInfo.CriticalTemperature))
		{
			Overheat = ov;
		}
    }
}
