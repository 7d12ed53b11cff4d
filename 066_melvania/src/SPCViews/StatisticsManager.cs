/*
 * Samples system-wide processor load and available memory through Windows performance counters,
 * keeps a running maximum and mean for each session, and logs the start, the stop and the totals
 * to a FormLogs window. A session begins with statisticStart, is fed by repeated statisticAppend
 * calls and ends with statisticDump, and statisticActive gates the last two. LocalFormWriter is a
 * TextWriter that collects text in a StringBuilder and flushes after every write, so each call
 * reaches the form manager's local log at once.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using norlania.lib.compress;
using norlania.lib.compress.bz2;
using System.Runtime.CompilerServices;
using norlania.lib;

using norlania.lib.log;
using norlania.lib.util;
using norlania.lib.system;
using norlania.lib.ioext;
using norlania.valsato;
using norlania.valsato.ispc;
using norlania.valsato.yixz;
using norlania.valsato.media;

namespace SPCViews
{
	/// <summary>
	/// Collects CPU and RAM usage statistics.
	/// </summary>
	public class StatisticsManager
	{
        /// <summary>
        /// Created on the first statisticStart and reused by later sessions; the RAM counter reads
        /// available megabytes rather than used memory.
        /// </summary>
        private PerformanceCounter cpuCounter; 
        private PerformanceCounter ramCounter;

        /// <summary>
        /// Read once from configuration when the type is initialized, and false if the setting is
        /// absent.
        /// </summary>
        public static bool collectStatisticCPURAM = AppConfig.GetBool("SPCServer.collectStatisticCPURAM", false); 

        /// <summary>
        /// Set by a successful statisticStart and cleared by statisticDump or by a failed start;
        /// statisticAppend and statisticDump do nothing while it is false.
        /// </summary>
        public bool statisticActive = false;
        private int statisticLength;
        private double cpuMax;
        private double cpuAverage;
        private double ramMax;
        private double ramAverage;

        private FormLogs m_FormLogs;

        public StatisticsManager(FormLogs _FormLogs)
        {
            this.m_FormLogs = _FormLogs;
        }

        public void statisticStart(SPCState _state)
        {
            try
            {
                if (cpuCounter == null)
                {
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                }
                statisticLength = 0;
                cpuMax = 0;
                ramMax = 0;
                cpuAverage = 0;
                ramAverage = 0;

                // The first NextValue of a rate counter such as processor time returns 0, so this
                // call primes the counters and gives later samples a baseline.
                cpuCounter.NextValue();
                ramCounter.NextValue();
                statisticActive = true;
                this.m_FormLogs.LogError("CPU & RAM statistic started: " + _state);
            } catch (Exception ex)
            {
                this.m_FormLogs.LogError("CPU & RAM statistic start failed: " + ex);
                statisticActive = false;
            }
        }

        public void statisticAppend()
        {
            if (statisticActive)
            {
                double cpu = cpuCounter.NextValue();
                double ram = ramCounter.NextValue();
                if (cpu > cpuMax)
                    cpuMax = cpu;
                if (ram > ramMax)
                    ramMax = ram;
                // Incremental mean that keeps no sample history: with 2 samples averaging 10 and a
                // new value of 40, the result is (10*2+40)/3 = 20.
                cpuAverage = (cpuAverage * statisticLength + cpu) / (statisticLength + 1);
                ramAverage = (ramAverage * statisticLength + ram) / (statisticLength + 1);
                ++statisticLength;
            }
        }

        public void statisticDump(SPCState _state)
        {
            if (statisticActive)
            {
                // Cleared before logging, so a second dump without a new start logs nothing.
                statisticActive = false;
                this.m_FormLogs.LogError("CPU & RAM statistic stopped: " + _state);
                this.m_FormLogs.LogError(
                    string.Format("CPU max {0:F2} average {1:F2} RAM max {2:F3} min {3:f3}: ",
                    cpuMax, cpuAverage, ramMax, ramAverage));
            }
        }
	}

	/// <summary>
	/// LocalFormWriter is a TextWriter that passes its output to the local log of the form manager.
	/// </summary>
	public class LocalFormWriter : TextWriter
	{
		System.Text.StringBuilder m_sb;

		public LocalFormWriter()
		{
			m_sb = new System.Text.StringBuilder();
		}

		public override void Flush()
		{
			try
			{
				// Monitor locks are reentrant, so a Flush called from a Write that already holds
				// this lock does not block.
				lock (this)
				{
					if (m_sb.Length == 0)
						return;
					SPCFormManager.Inst.LocalLog (m_sb.ToString());
					// Cleared only after LocalLog returns; if LocalLog throws, the text stays in
					// the buffer and is sent again with the next flush.
					m_sb.Remove(0, m_sb.Length); // CLEAR
				}
			}
			catch {}
		}

		public override void Write(char c)
		{
			lock (this)
			{
				try
				{
					m_sb.Append(c.ToString(FormatProvider));
					Flush();
				}
				catch {}
			}
		}
			
		static char[] ms_NL = new char[]{'\r', '\n'};

		public override void Write(string str)
		{
			lock (this)
			{
				try
				{
					m_sb.Append(str);
					Flush();
				}
				catch {}
			}
		}

		public override void WriteLine(string str)
		{
			lock (this)
			{
				try
				{
					// Each line is prefixed with the current time in hours, minutes, seconds and
					// milliseconds.
					m_sb.Append(string.Format("---{0:HH:mm.ss.fff}---$ ", DateTime.Now));
					m_sb.Append(str);
					m_sb.Append(NewLine);
					Flush();
				}
				catch {}
			}
		}
		
		/// <summary>
		/// The formatting overloads format first and then go through Write(string), so they share
		/// its buffering and flushing.
		/// </summary>
		public override void Write(string format, object arg0)
		{
			lock (this)
			{
				Write(string.Format(format, arg0));
			}
		}
			
		public override void Write(string format, object arg0, object arg1)
		{
			lock (this)
			{
				Write(string.Format(format, arg0, arg1));
			}
		}
			
		public override void Write(string format, params object[] args)
		{
			lock (this)
			{
				Write(string.Format(format, args));
			}
		}
			
		public override System.Text.Encoding Encoding
		{
			get { return Encoding.UTF8; }
		}
	}
}
