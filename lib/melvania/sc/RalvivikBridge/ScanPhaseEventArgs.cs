/*
 * Event argument types: one carries a scan phase event, a message and a scan name, the other a
 * single start flag.
 */
using System;

namespace melvania.sc.RalvivikBridge
{
	public class ScanPhaseEventArgs : EventArgs
	{
		public ScanPhaseEvent phaseEvt;
		public string message;
		public string scanname;
		
		public ScanPhaseEventArgs(ScanPhaseEvent et, string msg, string _scanname)
		{
			phaseEvt = et;
			message = msg;
			scanname = _scanname;
		}
	}

    public class ScanImageStatusEventArgs : EventArgs
    {
        public bool start;

        public ScanImageStatusEventArgs(bool _start)
        {
            start = _start;
        }
    }
}
