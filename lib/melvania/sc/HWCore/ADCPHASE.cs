/*
 * Calibrates the ADC data clock phase by sweeping a phase-shift unit through every combination of
 * direction and inversion, measuring pattern-checker errors along the way, then applying and
 * rechecking the setting that PMRESULTS picks. FindTheBest drives the sweep through
 * SetPhaseOptions, ResetPhase and IncPhase, while MeasureErrors clears and reads four checker
 * counters. ResetPhase zeroes m_phaseCnt and SetPhaseOptions records m_phaseDir, and IncPhase uses
 * both to predict the hardware count. Any exception, or a recheck total above two, makes
 * FindTheBest return null.
 */
using System;

using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
	// this class is created to do ADC clock calibration

	public class ADCPHASE
	{
		/// <summary>
		/// Errors are sampled every 10th step, so a full sweep samples at i = 0, 10, ..., 250, plus
		/// at the step where a chip stops.
		/// </summary>
		const int phaseStep = 10;
		const int phaseMax = 256;
		/// <summary>
		/// A count of register polls, not a time, before a wait loop gives up.
		/// </summary>
		const int maxWait = 1000;
		protected BA_BBUS_Module m_LVDSModule;
		/// <summary>
		/// Static, so the attempt number in failure messages counts calls across all instances.
		/// </summary>
		static int phaseAttempt = 0;
		/// <summary>
		/// Software copy of the phase counter, checked against the low nine bits of PHCNT after
		/// each increment.
		/// </summary>
		int m_phaseCnt;
		int m_phaseDir;

		public ADCPHASE(BA_BBUS_Module _LVDSModule)
		{
			this.m_LVDSModule = _LVDSModule;
		}

		public DCM_PSHIFT FindTheBest()
		{
			phaseAttempt++;
			PMRESULTS pmMeasurements = new PMRESULTS();
			DCM_PSHIFT retVal = null;

			HWEnv.WriteLine("BA87 -- ADC data clock phase measurements: begin");

			int badErr = 0;

			// do the measurements
			try
			{
				for (int dir = 0; dir < 2; dir++)
				{
					for (int inv = 0; inv < 2; inv++)
					{
						SetPhaseOptions(dir, inv);
						ResetPhase();
						bool anyChipStopped = false;
						// A combination's sweep ends early once IncPhase reports overflow or a
						// timeout, and that last step is always measured and flagged as stopped.
						for (int i = 0; i < phaseMax && !anyChipStopped; i++)
						{
							anyChipStopped = (!IncPhase());
							if (anyChipStopped || i % phaseStep == 0)
							{
								ADCphaseErrCnt e = MeasureErrors();
								pmMeasurements.StoreMeasurement(e, anyChipStopped, new DCM_PSHIFT(i, inv, dir));
							}
						}
					}
				}
				pmMeasurements.ProcessMeasurements();
				pmMeasurements.PrintMeasurements();

				// choose the core
				retVal = pmMeasurements.FindTheBest();
				// enable the core
				SetPhaseShift(retVal);
				// check the core
				badErr = MeasureErrors().total;
			}
			catch (Exception e)
			{
				HWEnv.WriteLine("BA87 -- choosing ADC clock phase failure, attempt = {0}, err = {1}", phaseAttempt, e);
                melvania.lib.HWEnv.HWEnv.WriteErrorLine("BA87 -- choosing ADC clock phase failure, attempt = {0}, err = {1}", phaseAttempt, e);
				return null;
			}
			HWEnv.WriteLine("BA87 -- choosing ADC clock phase = {0}, errcnt = {1}", retVal.txt(), badErr);
			// A recheck total of 3 or more rejects the chosen shift.
			if (badErr > 2)
			{
				HWEnv.WriteLine("BA87 -*ERROR*- failed to find error-free clock phase shift");
                melvania.lib.HWEnv.HWEnv.WriteErrorLine("BA87 -*ERROR*- failed to find error-free clock phase shift");

				return null;
			}

			HWEnv.WriteLine("BA87 -- ADC data clock phase measurements: end");

			return retVal;
		}

		public bool SetPhaseShift(DCM_PSHIFT phase)
		{
			bool success = true;
			// Each step runs only if all earlier ones succeeded; shiftV increments replay the
			// position in the direction given by shiftD.
			success = success && ResetPhase();
			success = success && SetPhaseOptions(phase.shiftD, phase.shiftI);
			for (int i = 0; success && i < phase.shiftV; i++)
				success = success && IncPhase();

			return success;
		}

		protected bool ResetPhase()
		{
			m_LVDSModule.CommonRegisters.dcm_adc.RST.ForcedValue = 1;
			int timeout = maxWait;
			bool nonzero = false;
			// RST is held forced while LOCK is polled, then released; the result tells whether
			// lock was seen.
			while (timeout > 0 && !nonzero)
			{
				nonzero = (m_LVDSModule.CommonRegisters.dcm_adc.LOCK.HValue != 0);
				timeout--;
			}
			m_phaseCnt = 0;
			m_LVDSModule.CommonRegisters.dcm_adc.RST.SValue = 0;

			if (!nonzero)
			{
				HWEnv.WriteErrorLine("BA87.ADCPHASE --*ERROR*-- phase shift reset operation timed out");
			}
            return nonzero;
		}

		/// <summary>
		/// Parameter order is (dir, inv).
		/// </summary>
		protected bool SetPhaseOptions(int dir, int inv)
		{
			try
			{
				m_LVDSModule.CommonRegisters.dcm_adc.INV.SValue = (UInt32)inv;
				m_LVDSModule.CommonRegisters.dcm_adc.DIR.SValue = (UInt32)dir;
				m_LVDSModule.CommonRegisters.dcm_adc.RST.SValue = 0;
				m_LVDSModule.CommonRegisters.dcm_adc.Sync();
				m_phaseDir = dir;
				return true;
			}
			catch (Exception e)
			{
				HWEnv.WriteErrorLine("Exception in SetPhaseOptions: {0}", e.Message);
				throw e;
			}
		}

		// increment the phase, return false when error
		protected bool IncPhase()
		{
			m_LVDSModule.CommonRegisters.dcm_adc.PULSE.ForcedValue = 1;
			int timeout = maxWait;
			bool safesync = false;
			UInt32 done, ovf;
			while (timeout > 0 && !safesync)
			{
				done = m_LVDSModule.CommonRegisters.dcm_adc.DONE.HValue;
				ovf = m_LVDSModule.CommonRegisters.dcm_adc.OVF.PValue;
				safesync = (done != 0 || ovf != 0);
				timeout--;
			}
			if (!safesync)
			{
				HWEnv.WriteErrorLine("BA87.ADCPHASE --*ERROR*-- phase shift increment timed out");
			}
			else
			{
				// Direction 0 counts down, any other value counts up; e.g. the first decrement
				// after a reset gives -1, whose low nine bits are 0x1FF (511), the value PHCNT
				// should show. A mismatch is only logged.
				if (m_phaseDir == 0)
					m_phaseCnt--;
				else m_phaseCnt++;

				UInt32 currentCount = m_LVDSModule.CommonRegisters.dcm_adc.PHCNT.PValue & 0x1FF;
				UInt32 expectedCount = (UInt32)(m_phaseCnt & 0x1FF);

				if (currentCount != expectedCount)
				{
					HWEnv.WriteErrorLine("BA87.ADCPHASE --*ERROR*-- phase shift value mismatch: expected = {0}, detected = {1}", expectedCount, currentCount);
				}
			}

			// OVF is read again here, so an overflow seen after the wait also returns false.
			bool retVal = safesync && m_LVDSModule.CommonRegisters.dcm_adc.OVF.PValue == 0;
			m_LVDSModule.CommonRegisters.dcm_adc.PULSE.SValue = 0;
			return retVal;
		}

		protected ADCphaseErrCnt MeasureErrors()
		{
			ADCphaseErrCnt cnt = new ADCphaseErrCnt();

			// clear all counters
			for (int i = 0; i < 4; i++)
			{
				m_LVDSModule.CommonRegisters.ptrnchk[i].CLR.ForcedValue = 1;
			}

			// wait all counters to finish while/if free-running
			int timeout = maxWait;
			bool safesync = false;
			while (timeout > 0 && !safesync)
			{
				safesync = true;
				for (int i = 0; i < 4; i++)
				{
					safesync = safesync && (m_LVDSModule.CommonRegisters.ptrnchk[i].BSY.HValue == 0);
				}
				timeout--;
			}

			// save the results
			for (int i = 0; i < 4; i++)
			{
				if (safesync)
				{
					cnt[i] = (int)m_LVDSModule.CommonRegisters.ptrnchk[i].CNT.PValue;
				}
				else
				{
					// 65535 marks every channel as unread when the checkers stay busy.
					cnt[i] = 65535;
				}
			}
			return cnt;
		}
	}	// class ADCPHASE
}
