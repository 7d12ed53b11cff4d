/*
 * A dialog for editing the WiFi SSID list and the connection options. Init loads
 * ClientHelper.SSIDS: exact entries go into the checked list with their Auto flag, and the rest go
 * into the prefix list. The four checkboxes are seeded from ClientHelper too. A two-second
 * System.Timers.Timer polls ClientHelper.WiFiFiltered off the UI thread and marshals the result
 * through Invoke to _Application_Idle, which syncs the visible list and sets which buttons are
 * enabled. Apply rebuilds an SSID array from both lists and passes it, with the options, to
 * ClientHelper.SyncDownWiFiSettings; Ok and Apply call it, Cancel does not.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;

using System.Threading;
using System.IO;
using System.Management;

using System.Net.NetworkInformation;

namespace norlania.valsato.gui
{
    public partial class SSIDEditor : Form
    {
        /// <summary>
        /// Matches _Application_Idle's signature so the scan result can be passed through
        /// Control.Invoke.
        /// </summary>
        delegate void IdleDLG(List<String> ssids);
        /// <summary>
        /// Polling timer; each tick stops it first and restarts it afterwards, so ticks never
        /// overlap.
        /// </summary>
        private System.Timers.Timer m_timer = null;
        /// <summary>
        /// Volatile because FormClosing sets it on the UI thread while the timer thread reads it
        /// before restarting.
        /// </summary>
        private volatile bool m_closing = false;
        norlania.lib.wifi.SSID[] m_ssids;
        public System.Windows.Forms.ListBox PrefixedSSIDs
        {
            get { return lbPrefix; }
        }
        public System.Windows.Forms.ListBox AutoSSIDs
        {
            get { return lbChkAuto; }
        }
        public System.Windows.Forms.CheckBox Reconnect
        {
            get { return cbReconnect; }
        }
        public System.Windows.Forms.CheckBox Disconnect
        {
            get { return cbDisconnect; }
        }
        public System.Windows.Forms.CheckBox Ping
        {
            get { return cbPing; }
        }
        public System.Windows.Forms.CheckBox OAD
        {
            get { return cbOAD; }
        }
        /// <summary>
        /// Defaults to TextWriter.Null, so with the parameterless constructor the WriteLine calls
        /// in the catch blocks discard the message.
        /// </summary>
        System.IO.TextWriter m_log = TextWriter.Null;
        public SSIDEditor()
        {
            Init();
        }
        public SSIDEditor(System.IO.TextWriter tw)
        {
            m_log = tw;
            Init();
        }
        private void Init()
        {
            // Must run first: everything below fills or wires controls it creates.
            InitializeComponent();

            m_ssids = norlania.valsato.ispc.ClientHelper.SSIDS;
            if (m_ssids != null)
            {                
                // Exact entries keep their stored Auto state here; the ItemCheck handler is not
                // attached yet, so several loaded entries may remain checked.
                foreach (norlania.lib.wifi.SSID ssidi in m_ssids)
                {
                    if (ssidi.Exact)
                    {
                        lbChkAuto.Items.Add(ssidi.Name, ssidi.Auto);
                    }
                    else
                    {
                        lbPrefix.Items.Add(ssidi.Name);
                    }
                }
            }
            OAD.Checked = norlania.valsato.ispc.ClientHelper.OAD;
            Reconnect.Checked = norlania.valsato.ispc.ClientHelper.RECONNECT;
            Disconnect.Checked = norlania.valsato.ispc.ClientHelper.DisconnectCurrent;
            Ping.Checked = norlania.valsato.ispc.ClientHelper.CheckPing;
            // service timer
            m_timer = new System.Timers.Timer(2000);
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(Application_Idle);
            // Attached only after loading, so the one-checked-item rule applies to user and code
            // changes from now on.
            lbChkAuto.ItemCheck += new ItemCheckEventHandler(lbChkAuto_ItemCheck);
            m_timer.Start();

        }
        private void btDel_Click(object sender, EventArgs e)
        {
            lbPrefix.Items.Remove(lbPrefix.SelectedItem);
        }
        private void Apply()
        {
            // Sized for both lists. Prefix entries fill indices 0..P-1, and checked-list entries
            // follow at P+i. For example, 2 prefixes and 3 auto entries give 5 slots, with auto
            // entry 0 at index 2.
            norlania.lib.wifi.SSID[] wifissids = new norlania.lib.wifi.SSID[lbPrefix.Items.Count + lbChkAuto.Items.Count];
            for (int i = 0; i < lbPrefix.Items.Count; i++)
            {
                wifissids[i] = new norlania.lib.wifi.SSID
                                {
                                    Name = lbPrefix.Items[i].ToString(),
                                    Auto = false,
                                    Exact = false
                                };
            }
            for (int i = 0; i < lbChkAuto.Items.Count; i++)
            {
                wifissids[lbPrefix.Items.Count+i] = new norlania.lib.wifi.SSID
                                {
                                    Name = lbChkAuto.Items[i].ToString(),
                                    Auto = (lbChkAuto.GetItemCheckState(i) == CheckState.Checked),
                                    Exact = true
                                };
            }
            // Sends the rebuilt list together with the current state of all four checkboxes.
            norlania.valsato.ispc.ClientHelper.SyncDownWiFiSettings(wifissids, OAD.Checked, Reconnect.Checked, Disconnect.Checked, Ping.Checked);
        }
        private void btOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Apply();
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;          
            Close();
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            // An empty or null result is treated as no input and ignored.
            string s = StringDialog.ShowDialog("", "Enter new SSID", "", null);         
            if (!String.IsNullOrEmpty(s))
            {
                // Items.Contains compares with string equality, so duplicates are checked
                // case-sensitively.
                if (!lbPrefix.Items.Contains(s))
                {
                    lbPrefix.Items.Add(s);
                }
                else
                {
                    MessageBox.Show("SSID " + s + " already exists", "Error");
                }
            }
        }

        private void btAddAuto_Click(object sender, EventArgs e)
        {
            // Nothing selected in the visible list means there is nothing to add.
            if (lbAvailable.SelectedItem == null)
            {
                return;
            }
            String ssid = lbAvailable.SelectedItem.ToString();
            if (lbChkAuto.Items.Contains(ssid))
            {
                MessageBox.Show("SSID " + ssid + " already exists", "Error");
                return;
            }
            lbChkAuto.Items.Add(ssid,false);
            // Checking after adding fires ItemCheck, so lbChkAuto_ItemCheck unchecks every other
            // entry and the new SSID becomes the only checked one.
            lbChkAuto.SetItemChecked(lbChkAuto.Items.Count - 1, true);
        }
        void _Application_Idle(List<string> ssids)
        {
            try
            {
                // Delete buttons are enabled only while their list has a selection; this refresh
                // happens on every timer tick.
                if (lbPrefix.SelectedItem == null)
                {
                    btDel.Enabled = false;
                }
                else
                {
                    btDel.Enabled = true;
                }
                if (lbChkAuto.SelectedItem == null)
                {
                    btDelAuto.Enabled = false;
                }
                else
                {
                    btDelAuto.Enabled = true;
                }

                // Visible SSID list
                for (int i=lbAvailable.Items.Count, j=0;j<i;j++)
                {
                    // i holds the live count and j the index. On a removal both are decremented,
                    // so j revisits the item that shifted down. With [A,B,C] and ssids [C]: A goes
                    // (i=2), B goes (i=1), C stays and the loop ends.
                    if (!ssids.Contains(lbAvailable.Items[j].ToString()))
                    {
                        lbAvailable.Items.RemoveAt(j);
                        i--;j--;
                    }
                }

                // Newly seen SSIDs are appended in scan order.
                foreach (String ssid in ssids)
                {
                    if (!lbAvailable.Items.Contains(ssid))
                    {
                        lbAvailable.Items.Add(ssid);
                    }
                }

                if (lbAvailable.SelectedIndex < 0)
                {
                    btAddAuto.Enabled = false;
                    // This early return still restarts the timer unless the form is closing.
                    if (!m_closing) m_timer.Start();
                    return;
                }
                String ssid1 = lbAvailable.SelectedItem.ToString();
                
                // Adding is offered only when the selected visible SSID is not already in the auto
                // list.
                btAddAuto.Enabled = !lbChkAuto.Items.Contains(ssid1);
                
            }
            catch (System.Exception ex)
            {
                m_log.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Runs on a timer thread. Stopping first keeps a slow WiFi query or a blocked Invoke from
        /// overlapping the next tick.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            m_timer.Stop();
            try
            {
                List<string> ssids = norlania.valsato.ispc.ClientHelper.WiFiFiltered();
                // Invoke blocks this thread until the UI thread has applied the update.
                if (this.InvokeRequired)
                    this.Invoke(new IdleDLG(_Application_Idle), ssids);
                else
                {
                    _Application_Idle(ssids);
                }
            }
            catch (System.Exception ex)
            {
                m_log.WriteLine(ex.Message);
            }
            // Restarted only while the form is open; FormClosing sets m_closing so the last tick
            // does not revive the timer.
            if (!m_closing) m_timer.Start();
        }


        private void btAddNewAuto_Click(object sender, EventArgs e)
        {
            string s = StringDialog.ShowDialog("", "Enter new SSID", "", null);
            if (!String.IsNullOrEmpty(s))
            {
                if (!lbChkAuto.Items.Contains(s))
                {
                    // Added unchecked, so ItemCheck does not fire and the current auto choice is
                    // kept.
                    lbChkAuto.Items.Add(s, false);
                }
                else
                {
                    MessageBox.Show("SSID " + s + " already exists", "Error");
                }
            }
        }

        private void btDelAuto_Click(object sender, EventArgs e)
        {
            lbChkAuto.Items.Remove(lbChkAuto.SelectedItem);
        }

        /// <summary>
        /// Keeps at most one item checked: when an item turns checked, every other checked item is
        /// unchecked. ItemCheck fires before the state changes, which is why e.Index is skipped.
        /// The nested SetItemChecked(i, false) calls re-enter this handler with Unchecked and
        /// return at once.
        /// </summary>
        private void lbChkAuto_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool ischecked = false;
            if (e.NewValue == CheckState.Unchecked)
            {
                return;
            }
            for (int i = 0; i < lbChkAuto.Items.Count; i++)
            {
                if (i==e.Index)
                {
                    continue;
                }
                if (lbChkAuto.GetItemCheckState(i)==CheckState.Checked)
                {
                    lbChkAuto.SetItemChecked(i, false);
                    continue;
                }
            }
            return;
        }

        private void SSIDEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The flag is set before stopping, so a tick already running will not restart the
            // timer.
            m_closing = true;
            m_timer.Stop();
       }
        /// <summary>
        /// Same path as btAddAuto_Click: adding to the checked list makes the SSID the sole checked
        /// entry.
        /// </summary>
        private void lbAvailable_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lbAvailable.SelectedItem == null)
            {
                return;
            }
            String ssid = lbAvailable.SelectedItem.ToString();
            if (lbChkAuto.Items.Contains(ssid))
            {
                MessageBox.Show("SSID " + ssid + " already exists", "Error");
                return;
            }
            lbChkAuto.Items.Add(ssid,false);
            lbChkAuto.SetItemChecked(lbChkAuto.Items.Count -1 , true);
        }
        private void btApply_Click(object sender, EventArgs e)
        {
            // Saves without closing, leaving the dialog open for further edits.
            Apply();
        }
    }
}
