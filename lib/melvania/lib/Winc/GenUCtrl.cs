/*
 * A user control that passes its mouse, focus and resize events on to subscribers through its own
 * events, and runs an update callback supplied by the caller. The callback first runs when the
 * application goes idle. If it returns true, a timer starts, 200 ms by default. When that timer
 * fires, it stops, processes pending messages and calls the callback again, so the cycle repeats
 * for as long as the callback keeps returning true. While the timer is running, idle calls skip
 * the callback.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

namespace melvania.lib.Winc {
    public class GenUCtrl : System.Windows.Forms.UserControl {
        private System.ComponentModel.Container components = null;

        event MouseEventHandler _mouseH;
        public event MouseEventHandler MouseH {
            add { _mouseH += value; }
            remove { _mouseH -= value; }
        }

        event EventHandler _focusH;
        public event EventHandler FocusH {
            add { _focusH += value; }
            remove { _focusH -= value; }
        }

        event EventHandler _resizeH;
        public event EventHandler ResizeH {
            add { _resizeH += value; }
            remove { _resizeH -= value; }
        }

        /// <summary>
        /// Returning true asks for one more run after the timer interval; returning false ends the
        /// cycle until the next idle.
        /// </summary>
        public delegate bool UpdateHandler(GenUCtrl ctrl);
        private EventHandler m_hidl; //idle handler
        public void SetUpdateHandler(UpdateHandler ih) { m_uih = ih; }
        private UpdateHandler m_uih; //Update call back Handler
        System.Timers.Timer m_timer = new System.Timers.Timer();

        public GenUCtrl() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            m_hidl = new EventHandler(IdleHandlerFun);
            System.Windows.Forms.Application.Idle += m_hidl;

            // This makes Elapsed run on the control's UI thread, so the callback can touch the
            // control.
            m_timer.SynchronizingObject = this;
            m_timer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
            m_timer.Interval = 200; //200ms
        }

        private void TimerEventProcessor(Object myObject, ElapsedEventArgs myEventArgs) {
            // An Elapsed event that was already queued can still arrive after Stop; this check
            // drops it.
            if (!m_timer.Enabled) return;
            ((System.Timers.Timer)myObject).Stop();
            // Pending input and paint messages are handled before the callback runs again.
            System.Windows.Forms.Application.DoEvents();
            if (m_uih != null) if (m_uih(this)) m_timer.Start();
        }
        public void TimerTime(int delta) {
            // The value is in milliseconds, for example 50 gives roughly 20 runs a second.
            m_timer.Interval = delta;
        }
        protected override void OnHandleDestroyed(EventArgs e) {
            // When only the handle is being rebuilt, teardown is skipped so the update cycle
            // survives.
            if (!RecreatingHandle) {
                m_uih = null;
                m_timer.Stop();
                // Application.Idle is static, so without this the application would keep calling
                // this control.
                System.Windows.Forms.Application.Idle -= m_hidl;
            }
            base.OnHandleDestroyed(e);
        }
        private void IdleHandlerFun(System.Object source, EventArgs e) {
            if (m_uih != null) {
                if (m_timer.Enabled) return;
                if (m_uih(this)) m_timer.Start();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            // 
            // GenUCtrl
            // 
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Name = "GenUCtrl";
        }
        #endregion
        protected override void OnGotFocus(EventArgs e) {
            if (_focusH != null) _focusH(this, e);
            base.OnGotFocus(e);
        }

        protected override void OnResize(EventArgs e) {
            if (_resizeH != null) _resizeH(this, e);
            base.OnResize(e);
        }

        /// <summary>
        /// Down, up and move all raise the one MouseH event, so its arguments don't say which of
        /// them happened.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            if (_mouseH != null) _mouseH(this, e);
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            if (_mouseH != null) _mouseH(this, e);
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            if (_mouseH != null) _mouseH(this, e);
            base.OnMouseMove(e);
        }
        /// <summary>
        /// This class never reads or writes this field.
        /// </summary>
        public object UserData;
    } //class GenUCtrl
} //namespace melvania.lib.Winc
