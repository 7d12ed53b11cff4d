/*
 * Collects CPU load and available memory figures between a start call and a dump call, then writes
 * a summary to FormLogs. statisticStart creates the counters on first use, resets the running
 * maximum and mean, and primes both counters. statisticAppend samples both counters each time it
 * is called during a run, and statisticDump ends the run and logs the results. The statisticActive
 * flag gates append and dump, so calls outside a started run do nothing.
 */
using System;

using norlania.lib.log;          // FormLogs
using norlania.lib.system;
using melvania.lib.HWEnv;
using norlania.valsato.ispc;     // SPCInterface

using System.Diagnostics;

namespace SPCViews
{
    public class StatisticsManager
    {
        PerformanceCounter cpuCounter;
        PerformanceCounter ramCounter;
		public Boolean statisticActive = false;
		private int statisticLength = 0;
		private double cpuMax = 0.0;
		private double cpuAverage = 0.0;
		private double ramMax = 0.0;
		private double ramAverage = 0.0;

		public static Boolean collectStatisticCPURAM = AppConfig.GetBool("SPCServer.collectStatisticCPURAM", false);
		
	    #region Statistics
		FormLogs               m_FormLogs;
		
		public
		StatisticsManager(FormLogs _FormLogs)
		{
			m_FormLogs = _FormLogs;
		}
		
		public void
		statisticStart(SPCState _state)
		{
            try
            {
                // The counters are created once and reused by later runs; both are created
                // together, so checking only cpuCounter is enough.
                if (cpuCounter == null)
                {
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                }

                statisticLength = 0;
				cpuMax = 0.0;
				ramMax = 0.0;
				cpuAverage = 0.0;
				ramAverage = 0.0;
                // The first NextValue of a rate counter such as processor time returns 0, so this
                // discarded read sets the baseline for the first real sample.
                cpuCounter.NextValue();
                ramCounter.NextValue();
                statisticActive = true;
				m_FormLogs.LogError("CPU & RAM statistic started: " + _state);
			}
            catch (Exception exc)
            {
                m_FormLogs.LogError("CPU & RAM statistic start failed: " + exc);
                // If creating the counters fails, the run stays inactive and later append and dump
                // calls do nothing.
                statisticActive = false;
            }
        }
		
		public void
		statisticAppend()
		{
			if (statisticActive){
				double cpuValue = cpuCounter.NextValue();
				double ramValue = ramCounter.NextValue();
				if(cpuValue > cpuMax){
					cpuMax = cpuValue;
				}
				if(ramValue > ramMax){
					ramMax = ramValue;
				}
				// Running mean with no sample list kept: after two samples averaging 10, a third
				// sample of 40 gives (10*2+40)/3 = 20.
				cpuAverage = (cpuAverage*statisticLength+cpuValue)/(statisticLength+1);
				ramAverage = (ramAverage*statisticLength+ramValue)/(statisticLength+1);
				statisticLength ++;
			}
		}
		
		public void
		statisticDump(SPCState _state)
		{
			if (statisticActive){
				// Clearing the flag first means a second dump without a new start logs nothing.
				statisticActive = false;
				m_FormLogs.LogError("CPU & RAM statistic stopped: " + _state);
				// The RAM figures are available megabytes, so ramMax is the reading taken when the
				// most memory was free.
				m_FormLogs.LogError(string.Format("CPU max {0:F2} average {1:F2} RAM max {2:F3} min {3:f3}: ", cpuMax, cpuAverage, ramMax, ramAverage));
			}
		}
		#endregion
	}
}
