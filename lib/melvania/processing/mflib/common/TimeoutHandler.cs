/*
 * Arms one reusable System.Timers.Timer with an interval and a message, and a second Start while
 * it is armed only logs the stored message. An elapsed tick just stops the timer and leaves m_qrun
 * set, so only Stop lets Start arm it again.
 */
using System;
using System.Timers;
using melvania.lib.Gen;

namespace melvania.processing.mflib.common
{
	/// <summary>
	/// Controls TimeOut.
	/// </summary>
	public class TimeoutHandler
	{
		private System.Timers.Timer m_timer;
		private string m_msg;
		private bool m_qrun;
		
		public void Start(int time, string msg)
		{
			if(m_qrun)
			{
				LogWin.Default.LogEx.WriteLine("Recursive start of Timeout: " + m_msg);
				return;
			}
			if(m_timer == null)
			{
				m_timer = new System.Timers.Timer();
				m_timer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
			}
			m_msg = msg;
			m_timer.Interval = time;
			m_timer.Start();
			m_qrun = true;
		}
		
		private void TimerEventProcessor(Object myObject,
                                            ElapsedEventArgs myEventArgs)
		{
			if(m_timer == null || !m_timer.Enabled) return;
			m_timer.Stop();
		}

		public void Stop()
		{
			if(m_timer != null)
				m_timer.Stop();
			m_qrun = false;
		}
	}
}
