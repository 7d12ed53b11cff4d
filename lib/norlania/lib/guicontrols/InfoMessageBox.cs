/*
 * Shows a modal popup with a description and a note field, and lets the user stop or continue,
 * each with or without delivering the message, then returns the chosen InfoMessageBoxAction. The
 * convenience overloads fill keys of Message.Texts (description, exception text, warn or fatal
 * flag) and end in ShowInfoBox(Form). That method moves to the UI thread, sets up the buttons, the
 * countdown and the watchdog pause, then blocks in ShowDialog. Button handlers and the timer set
 * Action and close the form, and ShowInfoBox returns m_Action. The static Default instance lets
 * callers reuse one form, so Message, its keys and TimeOut carry over between calls unless
 * replaced.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using norlania.lib.log;

using norlania.lib.support;
using norlania.lib.system;

namespace norlania.lib.guicontrols
{
    /// <summary>
    /// This class represents the INFO MESSAGE BOX for the kiosk
    ///
    /// The info message box allows you to show a message (info or warn or fatal) in a popup window.
    ///
    /// </summary>
    public sealed class InfoMessageBox : System.Windows.Forms.Form
    {
        private static readonly IBSILog m_log = NORLANIALog.GetLogger("InfoMessageBox");

        private Button buttonStop;
        private Button buttonSendAndContinue;
        private Button buttonSendAndStop;
        private Button buttonContinue;
        private Label label2;
        private TextBox textBoxDescription;
        private Label label3;
        private LinkLabel linkDetails;
        private TextBox textBoxNote;
        private Label labelIcon;
        private Label label1;
        private Label labelTimeOut;
        private System.Windows.Forms.Timer timerTimeOut;
        private IContainer components;

        /// <summary>
        /// Created once in the constructor and reused for every Details click, always showing the
        /// current Message.
        /// </summary>
        private InfoMessageBoxDetails detailsDlg;
        /// <summary>
        /// Serves both as the preselected choice (the focused button and what the timeout acts on)
        /// and as the result that ShowInfoBox returns.
        /// </summary>
        private InfoMessageBoxAction m_Action;

        /// <summary>
        /// True only while this box itself paused the watchdog, so stopTimeOutTimer resumes only a
        /// pause it made and leaves a pause made by other code alone.
        /// </summary>
        private bool pauseWatchDog = false;
        private InfoMessage message = null;

        /// <summary>
        /// Countdown length in timer ticks; the timer interval is 1000 ms, so this is in seconds,
        /// and 0 means no countdown.
        /// </summary>
        private int timeOut;
        /// <summary>
        /// Seconds left in the running countdown, shown in labelTimeOut.
        /// </summary>
        private int ticks;

        /// <summary>
        /// Shared instance so callers can show the box without building a form each time; its state
        /// persists between shows.
        /// </summary>
        public static InfoMessageBox Default = new InfoMessageBox();

        /// <summary>
        /// These shared static instances are the values the handlers assign, so callers can compare
        /// a returned action against them by reference.
        /// </summary>
        public static InfoMessageBoxAction ActionStop =
                new InfoMessageBoxAction("STOP", true, false);
        public static InfoMessageBoxAction ActionDeliverAndStop =
                new InfoMessageBoxAction("STOPANDDELIVER", true, true);
        public static InfoMessageBoxAction ActionContinue =
                new InfoMessageBoxAction("CONTINUE", false, false);
        public static InfoMessageBoxAction ActionDeliverAndContinue =
                new InfoMessageBoxAction("CONTINUEANDDELIVER", false, true);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Texts, sizes and positions come from the resource file through ApplyResources; the timer
        /// is enabled here, but the constructor switches it off again.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoMessageBox));
            this.buttonStop = new System.Windows.Forms.Button();
            this.buttonSendAndContinue = new System.Windows.Forms.Button();
            this.buttonSendAndStop = new System.Windows.Forms.Button();
            this.buttonContinue = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.linkDetails = new System.Windows.Forms.LinkLabel();
            this.textBoxNote = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelIcon = new System.Windows.Forms.Label();
            this.labelTimeOut = new System.Windows.Forms.Label();
            this.timerTimeOut = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // buttonStop
            // 
            this.buttonStop.AccessibleDescription = null;
            this.buttonStop.AccessibleName = null;
            resources.ApplyResources(this.buttonStop, "buttonStop");
            this.buttonStop.BackgroundImage = null;
            this.buttonStop.Font = null;
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonSendAndContinue
            // 
            this.buttonSendAndContinue.AccessibleDescription = null;
            this.buttonSendAndContinue.AccessibleName = null;
            resources.ApplyResources(this.buttonSendAndContinue, "buttonSendAndContinue");
            this.buttonSendAndContinue.BackgroundImage = null;
            this.buttonSendAndContinue.Font = null;
            this.buttonSendAndContinue.Name = "buttonSendAndContinue";
            this.buttonSendAndContinue.UseVisualStyleBackColor = true;
            this.buttonSendAndContinue.Click += new System.EventHandler(this.buttonSendAndContinue_Click);
            // 
            // buttonSendAndStop
            // 
            this.buttonSendAndStop.AccessibleDescription = null;
            this.buttonSendAndStop.AccessibleName = null;
            resources.ApplyResources(this.buttonSendAndStop, "buttonSendAndStop");
            this.buttonSendAndStop.BackgroundImage = null;
            this.buttonSendAndStop.Font = null;
            this.buttonSendAndStop.Name = "buttonSendAndStop";
            this.buttonSendAndStop.UseVisualStyleBackColor = true;
            this.buttonSendAndStop.Click += new System.EventHandler(this.buttonSendAndStop_Click);
            // 
            // buttonContinue
            // 
            this.buttonContinue.AccessibleDescription = null;
            this.buttonContinue.AccessibleName = null;
            resources.ApplyResources(this.buttonContinue, "buttonContinue");
            this.buttonContinue.BackgroundImage = null;
            this.buttonContinue.Font = null;
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.UseVisualStyleBackColor = true;
            this.buttonContinue.Click += new System.EventHandler(this.buttonContinue_Click);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.AccessibleDescription = null;
            this.textBoxDescription.AccessibleName = null;
            resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
            this.textBoxDescription.BackgroundImage = null;
            this.textBoxDescription.Font = null;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // linkDetails
            // 
            this.linkDetails.AccessibleDescription = null;
            this.linkDetails.AccessibleName = null;
            resources.ApplyResources(this.linkDetails, "linkDetails");
            this.linkDetails.Font = null;
            this.linkDetails.Name = "linkDetails";
            this.linkDetails.TabStop = true;
            this.linkDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDetails_LinkClicked);
            // 
            // textBoxNote
            // 
            this.textBoxNote.AccessibleDescription = null;
            this.textBoxNote.AccessibleName = null;
            resources.ApplyResources(this.textBoxNote, "textBoxNote");
            this.textBoxNote.BackgroundImage = null;
            this.textBoxNote.Font = null;
            this.textBoxNote.Name = "textBoxNote";
            this.textBoxNote.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxNote_KeyPress);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelIcon
            // 
            this.labelIcon.AccessibleDescription = null;
            this.labelIcon.AccessibleName = null;
            resources.ApplyResources(this.labelIcon, "labelIcon");
            this.labelIcon.Font = null;
            this.labelIcon.Image = global::norlania.lib.guicontrols.Properties.Resources.stop40x40;
            this.labelIcon.Name = "labelIcon";
            // 
            // labelTimeOut
            // 
            this.labelTimeOut.AccessibleDescription = null;
            this.labelTimeOut.AccessibleName = null;
            resources.ApplyResources(this.labelTimeOut, "labelTimeOut");
            this.labelTimeOut.Font = null;
            this.labelTimeOut.Name = "labelTimeOut";
            // 
            // timerTimeOut
            // 
            this.timerTimeOut.Enabled = true;
            this.timerTimeOut.Interval = 1000;
            this.timerTimeOut.Tick += new System.EventHandler(this.timerTimeOut_Tick);
            // 
            // InfoMessageBox
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = null;
            this.Controls.Add(this.labelTimeOut);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelIcon);
            this.Controls.Add(this.textBoxNote);
            this.Controls.Add(this.linkDetails);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonSendAndStop);
            this.Controls.Add(this.buttonSendAndContinue);
            this.Controls.Add(this.buttonContinue);
            this.Controls.Add(this.buttonStop);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "InfoMessageBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Constructor.
        /// 
        ///		Simple setup.
        /// 
        /// </summary>
        public InfoMessageBox()
        {
            InitializeComponent();
            // Hooks the shared Load and FormClosed logging handlers onto this form.
            NORLANIAForm.InitNORLANIAForm(this);

            this.detailsDlg = new InfoMessageBoxDetails();

            this.TimeOut = 0;

            // Undoes the Enabled = true from InitializeComponent so the timer does not tick before
            // a box is shown.
            this.timerTimeOut.Enabled = false;

            this.m_Action = ActionContinue;
        }

        public InfoMessageBoxAction ShowInfoBox(string desc)
        {
            return ShowInfoBox((Form)null, desc, 0, null);
        }

        public InfoMessageBoxAction ShowInfoBox(string desc, Exception ex)
        {
            return ShowInfoBox((Form)null, desc, 0, ex);
        }

        public InfoMessageBoxAction ShowInfoBox(string caption, string desc)
        {
            // When called off the UI thread, the call re-runs itself on the form's thread through
            // Invoke, which waits and passes back that call's result.
            if (InvokeRequired)
            {
                Func<InfoMessageBoxAction> d = delegate
                    {
                        return ShowInfoBox(caption, desc);
                    };
                return (InfoMessageBoxAction)Invoke(d);
            }
            else
            {
                // The old title is restored after the modal call returns, so the caption applies
                // to this one showing only.
                string ocap = Text;
                Text = caption;

                InfoMessageBoxAction act = ShowInfoBox((Form)null, desc, 0, null);

                Text = ocap;

                return act;
            }
        }

        public InfoMessageBoxAction ShowInfoBox(string caption, string desc, Exception ex)
        {
            if (InvokeRequired)
            {
                Func<InfoMessageBoxAction> d = delegate
                {
                    return ShowInfoBox(caption, desc, ex);
                };
                return (InfoMessageBoxAction)Invoke(d);
            }
            else
            {
                string ocap = Text;
                Text = caption;

                InfoMessageBoxAction act = ShowInfoBox((Form)null, desc, 0, ex);

                Text = ocap;

                return act;
            }
        }
        public InfoMessageBoxAction ShowInfoBox(Form parent, string desc)
        {
            return ShowInfoBox(parent, desc, 0, null);
        }
        /// <summary>
        /// ShowInfoBox checks only that the WARN key is present, not its value; nothing in this
        /// class removes the key, so it stays on this Message for later shows until Message is
        /// replaced.
        /// </summary>
        public InfoMessageBoxAction ShowWarningInfoBox(string desc)
        {
            Message.Texts[InfoMessage.WARN] = "true";
            return ShowInfoBox((Form)null, desc, 0, null);
        }

        public InfoMessageBoxAction ShowWarningInfoBox(string desc, Exception ex)
        {
            Message.Texts[InfoMessage.WARN] = "true";
            return ShowInfoBox((Form)null, desc, 0, ex);
        }
        public InfoMessageBoxAction ShowWarningInfoBox(Form parent, string desc)
        {
            Message.Texts[InfoMessage.WARN] = "true";
            return ShowInfoBox(parent, desc, 0, null);
        }

        public InfoMessageBoxAction ShowWarningInfoBox(Form parent, string desc, Exception ex)
        {
            Message.Texts[InfoMessage.WARN] = "true";
            return ShowInfoBox(parent, desc, 0, ex);
        }
        /// <summary>
        /// The FATAL key is checked before WARN in ShowInfoBox, so a message carrying both is
        /// treated as fatal.
        /// </summary>
        public InfoMessageBoxAction ShowFatalInfoBox(string desc)
        {
            Message.Texts[InfoMessage.FATAL] = "true";
            return ShowInfoBox((Form)null, desc, 0, null);
        }

        public InfoMessageBoxAction ShowFatalInfoBox(string desc, Exception ex)
        {
            Message.Texts[InfoMessage.FATAL] = "true";
            return ShowInfoBox((Form)null, desc, 0, ex);
        }
        public InfoMessageBoxAction ShowFatalInfoBox(Form parent, string desc)
        {
            Message.Texts[InfoMessage.FATAL] = "true";
            return ShowInfoBox(parent, desc, 0, null);
        }

        public InfoMessageBoxAction ShowFatalInfoBox(Form parent, string desc, Exception ex)
        {
            Message.Texts[InfoMessage.FATAL] = "true";
            return ShowInfoBox(parent, desc, 0, ex);
        }
        public InfoMessageBoxAction ShowInfoBox(Form parent, string desc, int timeout, Exception ex)
        {
            // The exception is logged at error level with its stack trace and is also stored so
            // the details dialog can show it.
            if (ex != null)
            {
                m_log.Error(ex.Message + ", " + ex.StackTrace);
                Message.Texts[InfoMessage.EXCEPTION] = ex.Message + "." + Environment.NewLine + ex.StackTrace;
            }
            else
            {
                // Clears exception text left by an earlier show of a reused Message.
                Message.Texts.Remove(InfoMessage.EXCEPTION);
            }

            Message.Texts[InfoMessage.DESCRIPTION] = desc;
            // Setting TimeOut also resets the tick counter.
            TimeOut = timeout;

            return ShowInfoBox(parent);
        }
        //
        // Messsage property must be set first!
        //
        public InfoMessageBoxAction ShowInfoBox()
        {
            return ShowInfoBox((Form)null);
        }

        public InfoMessageBoxAction ShowInfoBox(Form parent)
        {
            if (InvokeRequired)
            {
                Func<InfoMessageBoxAction> d = delegate
                {
                    return ShowInfoBox(parent);
                };
                return (InfoMessageBoxAction)Invoke(d);
            }

            try
            {
                // The box is never shown twice at once; the second caller gets ActionStop at once
                // and m_Action stays unchanged.
                if (Visible)
                {
                    m_log.Error("!!! InfoMessageBox Error: box is already shown");
                    return ActionStop;
                }

                m_log.Info("Show: " + Text);

                // m_Action still holds the result of the previous show, if any, so that choice
                // becomes the focused button and the timeout action. Running it through the setter
                // also turns null into ActionContinue.
                Action = m_Action; // apply action set by constructor

                // Example: with TimeOut 3 the label shows 2, 1 and 0 on the first three ticks, and
                // the fourth tick closes the box, about four seconds in.
                if (TimeOut > 0)
                {
                    ticks = TimeOut;
                    timerTimeOut.Enabled = true;
                }
                else
                {
                    timerTimeOut.Enabled = false;
                    labelTimeOut.Text = "";
                }

                if (Message == null)
                {
                    Message = InfoMessageFactory.Default.GetMessage();
                }
                else
                    UpdateInfo();

                // Makes sure the key exists so the log call below can index it without throwing.
                if (!Message.Texts.ContainsKey(InfoMessage.DESCRIPTION))
                {
                    Message.Texts[InfoMessage.DESCRIPTION] = "";
                }

                // Buttons are re-enabled first because an earlier fatal or warning show may have
                // disabled some.
                buttonContinue.Enabled = true;
                buttonSendAndContinue.Enabled = true;
                buttonStop.Enabled = true;
                buttonSendAndStop.Enabled = true;

                // Fatal leaves only the stop buttons, and warning leaves only the continue
                // buttons. With neither key, all four stay enabled.
                if (Message.Texts.ContainsKey(InfoMessage.FATAL))
                {
                    // disable continue button
                    buttonContinue.Enabled = false;
                    buttonSendAndContinue.Enabled = false;
                }
                else if (Message.Texts.ContainsKey(InfoMessage.WARN))
                {
                    // disable stop button
                    buttonStop.Enabled = false;
                    buttonSendAndStop.Enabled = false;
                }

                m_log.Info(Message.Texts[InfoMessage.DESCRIPTION]);
                m_log.Debug("TimeOut " + TimeOut + ", Default action " + Action.Name);

                pauseWatchDog = false;
                // The watchdog is paused only for a box without a timeout, which can wait for the
                // user without limit. A box with a timeout closes itself, so the watchdog keeps
                // running.
                if (TimeOut == 0 && WatchDog.Default != null && !WatchDog.Default.IsPaused())
                {
                    pauseWatchDog = true;
                    WatchDog.Default.Pause();
                }

                // show the window
                if (parent != null)
                    ShowDialog(parent);
                else
                    ShowDialog();

                // dialog has been left
                // either because the timeout expired, or a button has been clicked
                stopTimeOutTimer();

                m_log.Info("Action " + Action.Name);

                // Clears the countdown label so the next show starts blank.
                timerTimeOut.Enabled = false;
                labelTimeOut.Text = "";
            }
            catch (Exception ex)
            {
                // Any failure while showing is logged, the timer is stopped and any watchdog pause
                // is undone, and the call then returns ActionStop.
                m_log.Error("!!! InfoMessageBox Error: " + ex.Message, ex);
                stopTimeOutTimer();
                m_Action = ActionStop;
            }

            return m_Action;
        }

        /// <summary>
        /// The setter turns null into ActionContinue and focuses the button that matches the
        /// action's flags. If more than one test matches, the later Select wins.
        /// </summary>
        public InfoMessageBoxAction Action
        {
            get { return m_Action; }
            set
            {
                m_Action = value;

                if (m_Action == null)
                    m_Action = ActionContinue;

                if (m_Action.Continue && !m_Action.Deliver)
                {
                    buttonContinue.Select();
                }
                if (m_Action.Stop && !m_Action.Deliver)
                {
                    buttonStop.Select();
                }
                if (m_Action.DeliverAndStop)
                {
                    buttonSendAndStop.Select();
                }
                if (m_Action.DeliverAndContinue)
                {
                    buttonSendAndContinue.Select();
                }
            }
        }

        /// <summary>
        /// The getter creates a message from the default factory on first access, so the Show
        /// overloads can write keys before any Message was set. The setter refreshes the
        /// description box.
        /// </summary>
        public InfoMessage Message
        {
            get
            {
                if (message == null)
                {
                    message = InfoMessageFactory.Default.GetMessage();
                }

                return message;
            }

            set
            {
                message = value;
                UpdateInfo();
            }
        }
        public int TimeOut
        {
            get { return timeOut; }
            set
            {
                timeOut = value;
                // Resetting ticks here means a new TimeOut starts a full countdown.
                ticks = timeOut;
            }
        }

        /// <summary>
        /// Copies the description into the read-only text box, or an empty string when the key is
        /// absent.
        /// </summary>
        public void UpdateInfo()
        {
            if (Message == null)
                return;

            textBoxDescription.Text = (Message.Texts.ContainsKey(InfoMessage.DESCRIPTION)) ?
                    Message.Texts[InfoMessage.DESCRIPTION] : "";
        }

        /// <summary>
        /// Called on every exit path and on any user interaction. Because the flag is cleared after
        /// the first resume, repeated calls resume the watchdog at most once.
        /// </summary>
        private void stopTimeOutTimer()
        {
            timerTimeOut.Enabled = false;

            if (pauseWatchDog)
            {
                pauseWatchDog = false;
                if (WatchDog.Default != null && WatchDog.Default.IsPaused())
                {
                    WatchDog.Default.Continue();
                }
            }
        }

        #region GUI functions

        /// <summary>
        /// Opening the details stops the countdown for the rest of this showing, so the box cannot
        /// close itself behind the details dialog.
        /// </summary>
        private void linkDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_log.Info("Clicked: " + sender);
            stopTimeOutTimer();

            detailsDlg.Message = Message;

            labelTimeOut.Text = "";
            detailsDlg.ShowDialog(this);
        }

        /// <summary>
        /// Action is set before Close so ShowInfoBox returns it. The user's note is stored under
        /// NOTE before the message is sent through its own factory.
        /// </summary>
        private void buttonSendAndContinue_Click(object sender, System.EventArgs e)
        {
            m_log.Info("Clicked: " + sender);
            stopTimeOutTimer();

            Action = ActionDeliverAndContinue;
            Message.Texts[InfoMessage.NOTE] = textBoxNote.Text;

            Message.Factory.SendMessage(Message);

            Close();
        }

        private void buttonSendAndStop_Click(object sender, System.EventArgs e)
        {
            m_log.Info("Clicked: " + sender);
            stopTimeOutTimer();

            Action = ActionDeliverAndStop;
            Message.Texts[InfoMessage.NOTE] = textBoxNote.Text;

            Message.Factory.SendMessage(Message);

            Close();
        }

        /// <summary>
        /// Continue and stop close without sending the message or storing the note.
        /// </summary>
        private void buttonContinue_Click(object sender, System.EventArgs e)
        {
            m_log.Info("Clicked: " + sender);
            stopTimeOutTimer();

            Action = ActionContinue;
            Close();
        }

        private void buttonStop_Click(object sender, System.EventArgs e)
        {
            m_log.Info("Clicked: " + sender);
            stopTimeOutTimer();

            Action = ActionStop;
            Close();
        }

        private void timerTimeOut_Tick(object sender, System.EventArgs e)
        {
            // A tick that arrives with no countdown set does nothing.
            if (TimeOut == 0)
                return;

            // At zero the box closes. If the preselected action delivers, the note is stored and
            // the message is sent first, just as the send buttons do.
            if (ticks == 0)
            {
                stopTimeOutTimer();

                if (!Action.Deliver)
                {
                    Close();
                }
                else
                {
                    Message.Texts[InfoMessage.NOTE] = textBoxNote.Text;
                    Message.Factory.SendMessage(Message);

                    Close();
                }


                // Resets the counter so a later show of the same instance starts from the full
                // TimeOut.
                ticks = TimeOut;
            }
            else
            {
                if (ticks > 0)
                {
                    ticks--;
                    labelTimeOut.Text = "" + ticks;
                }
            }
        }

        /// <summary>
        /// Typing a note cancels the countdown so the box does not close while the user writes.
        /// </summary>
        private void textBoxNote_KeyPress(object sender, KeyPressEventArgs e)
        {
            stopTimeOutTimer();
            labelTimeOut.Text = "";
        }
    }

        #endregion
}
