/*
 * A user control that repeatedly calls a caller-supplied update handler. The handler is called on
 * Application.Idle while the timer is stopped. Whenever it returns true, a timer (200 ms by
 * default) is started. Each tick stops the timer, pumps pending messages, calls the handler again,
 * and restarts the timer only if the handler again returns true. Focus, resize and mouse
 * down/up/move are forwarded to the FocusH, ResizeH and MouseH events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

namespace melvania.lib.Winc
{
    public class GenUCtrl : UserControl
    {
        /// <summary>
        /// Returning true means more work remains, so the timer is started or restarted; returning
        /// false ends the polling until the next idle call.
        /// </summary>
        public delegate bool UpdateHandler(GenUCtrl ctrl);
        public event MouseEventHandler MouseH;
        public event EventHandler FocusH;
        public event EventHandler ResizeH;
        private System.ComponentModel.Container components = null;
        EventHandler m_hidl = null;
        UpdateHandler m_uih = null;
        public object UserData = null;
        public void SetUpdateHandler(UpdateHandler ih)
        {
            this.m_uih = ih;
        }
        System.Timers.Timer m_timer = new System.Timers.Timer();
        public GenUCtrl()
        {
            InitializeComponent();

            this.m_hidl = new EventHandler(IdleHandlerFun);
            Application.Idle += this.m_hidl;

            // Create a timer with a 200ms interval.
            m_timer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
            m_timer.Interval = 200;
            // Raise Elapsed on this control's UI thread.
            m_timer.SynchronizingObject = this;
        }
        //定时读取数据
        private void TimerEventProcessor(Object myObject, ElapsedEventArgs myEventArgs)
        {
            // Skips an Elapsed callback that is delivered after the timer has already been
            // stopped.
            if (!this.m_timer.Enabled)
                return;

            ((System.Timers.Timer)myObject).Stop();
            // Lets queued window messages run before the handler is called.
            Application.DoEvents();
            if (this.m_uih != null)
            {
                bool more = this.m_uih(this);
                if (more)
                    m_timer.Start();//如果有数据没读完数继续读
            }
        }
        /// <summary>
        /// The delta is in milliseconds, as Timer.Interval is; System.Timers.Timer rejects values
        /// of zero or less.
        /// </summary>
        public void TimerTime(int delta)
        {
            m_timer.Interval = delta;
        }

        //控件退出时结束 Idle 响应
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The handler is cleared first, so any idle or timer callback that still arrives does
            // nothing.
            this.m_uih = null;
            // Application.Idle is static, so without this removal it would keep referencing this
            // control.
            Application.Idle -= this.m_hidl;
            base.OnHandleDestroyed(e);
        }
        //非定时情况响应 Idle 读数据
        private void IdleHandlerFun(object source, EventArgs e)
        {
            if (this.m_uih != null)
            {
                // While the timer drives the handler, idle events are ignored, so the handler is
                // never called from both sources at once.
                if (this.m_timer.Enabled)
                    return;
                bool more = this.m_uih(this);
                if (more)
                    m_timer.Start();
            }
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Name = "GenUCtrl";
        }
        #endregion

        protected override void OnGotFocus(EventArgs e)
        {
            if (this.FocusH != null)
                this.FocusH(this, e);
            base.OnGotFocus(e);
        }
        protected override void OnResize(EventArgs e)
        {
            if (this.ResizeH != null)
                this.ResizeH(this, e);
            base.OnResize(e);
        }
        /// <summary>
        /// The single MouseH event receives down, up and move, and it is raised before the base
        /// handler runs.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.MouseH != null)
                this.MouseH(this, e);
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.MouseH != null)
                this.MouseH(this, e);
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.MouseH != null)
                this.MouseH(this, e);
            base.OnMouseMove(e);
        }

    }
}
