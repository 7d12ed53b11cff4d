/*
 * Raises scanner events to subscribers. Each Notify method checks that its event has handlers and,
 * if so, invokes it with a newly built argument object. Most events are per instance and pass this
 * as the sender. OnProcPreviewEnd, OnScanImageUpdated and OnScanImageStatus are static, so their
 * handlers are shared across all instances and get a null sender or no arguments. The static
 * m_sphNotificator field gives code one place to hold a shared instance.
 */
using System;
using CymeLia;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using System.Drawing;
using melvania.sc.RalvivikBridge;

namespace CaldeLio
{
    public class SPHNotificator : ICaldeLio.IScannerEvents
    {
        public event EVInstrumentConnected OnInstrumentConnected;
        public void NotifyInstrumentConnected(bool _pow)
        {
            if (OnInstrumentConnected!=null)
            {
                OnInstrumentConnected(this, new EVInstrumentConnectedArgs(_pow));
            }
        }

        /// <summary>
        /// OnStateChanged reuses the delegate and argument types of OnInstrumentConnected, so
        /// handlers can tell the two apart only by which event they subscribed to.
        /// </summary>
        public event EVInstrumentConnected OnStateChanged;
        public void NotifyStateChanged(bool _connected)
        {
            if (OnStateChanged != null)
            {
                OnStateChanged(this, new EVInstrumentConnectedArgs(_connected));
            }
        }

        public event EVScanStarted OnScanStarted;
        public void NotifyScanStarted()
        {
            if (OnScanStarted!=null)
            {
                OnScanStarted(this, new EVScanStartedArgs());
            }
        }

        public event EVScanFinished OnScanFinished;
        public void NotifyScanFinished()
        {
            if (OnScanFinished!=null)
            {
                OnScanFinished(this, new EVScanFinishedArgs());
            }
        }

        public event EVScanProgress OnScanProgress;
        /// <summary>
        /// done is passed through unchanged, with no range check here.
        /// </summary>
        public void NotifyScanProgress(int done)
        {
            if (OnScanProgress!=null)
            {
                OnScanProgress(this, new EVScanProgressArgs(done));
            }
        }

        public event EVScanInterrupted OnScanInterrupted;
        public void NotifyScanInterrupted()
        {
            if (OnScanInterrupted != null)
            {
                OnScanInterrupted(this, new EVScanInterruptedArgs());
            }
        }

        public event EVHWInit OnHWInit;
        public void NotifyHWInitStarted()
        {
            if (OnHWInit!=null)
            {
                OnHWInit(this, new EVHWInitArgs());
            }
        }

        public event EVHWInited OnHWInited;
        /// <summary>
        /// status reaches handlers as the flag inside EVHWInitedArgs.
        /// </summary>
        public void NotifyHWInitCompleted(bool status)
        {
            if (OnHWInited!=null)
            {
                OnHWInited(this, new EVHWInitedArgs(status));
            }
        }

        public event EVZeroMarkFound OnZeroMarkFound;
        /// <summary>
        /// The position and the cancel flag go into one argument object, so handlers see both
        /// together.
        /// </summary>
        public void NotifyZeroMarkFound(double pos, bool _cancel)
        {
            if (OnZeroMarkFound!=null)
            {
                OnZeroMarkFound(this, new EVZeroMarkFoundArgs(pos, _cancel));
            }
        }

        public event EVParkingComplete OnParkingComplete;
        public void NotifyParkingComplete(bool res)
        {
            if (OnParkingComplete != null)
            {
                OnParkingComplete(this, new EVParkingCompleteArgs(res));
            }
        }

        public event EVPanMoved OnPanMoved;

        public void NotifyOnPanMoved(double pos)
        {
            if (OnPanMoved!=null)
            {
                OnPanMoved(this, new EVPanMovedArgs(pos));
            }
        }

        /// <summary>
        /// Because this event is static, subscribing catches previews raised by any instance, and
        /// the sender passed is null rather than the raising instance.
        /// </summary>
        public static event EVProcPreviewEnd OnProcPreviewEnd = null;

        public void NotifyProcPreviewEnd(Bitmap bmp, ScanRect rc)
        {
            if (OnProcPreviewEnd!=null)
            {
                OnProcPreviewEnd(null, new EVProcPreviewEndArgs(bmp, rc));
            }
        }

        /// <summary>
        /// Declared as System.Action, so handlers receive neither a sender nor arguments.
        /// </summary>
        public static event System.Action OnScanImageUpdated = null;

        public void NotifyImageUpdated()
        {
            if (OnScanImageUpdated!=null)
            {
                OnScanImageUpdated();
            }
        }

        public static event EVScanImageUpdater OnScanImageStatus = null;
        /// <summary>
        /// The EVScanImageUpdater delegate is invoked with no arguments, like OnScanImageUpdated.
        /// </summary>
        public void NotifyImageStatus()
        {
            if (OnScanImageStatus!=null)
            {
                OnScanImageStatus();
            }
        }

        public event EVCameraStatusUpdated OnPhotoSeriesDone;

        /// <summary>
        /// The integer status is wrapped in EVCameraStatusArgs before it reaches handlers.
        /// </summary>
        public void NotifyPhotoSeriesDone(int status)
        {
            if (OnPhotoSeriesDone!=null)
            {
                OnPhotoSeriesDone(this, new EVCameraStatusArgs(status));
            }
        }

        /// <summary>
        /// Starts null and is never assigned within this class, so reading it before a caller sets
        /// it gives null.
        /// </summary>
        public static SPHNotificator m_sphNotificator = null;
    }
}
