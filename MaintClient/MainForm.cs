/*
 * Runs the main window of a maintenance client, which drives a remote maintenance service through
 * a WCF basic-HTTP channel and drives local HID devices directly. The constructor loads
 * preferences and the log, builds the channel and WiFi helper, then starts a 5-second timer whose
 * handler probes HID devices, watches the WiFi link and starts the interface-version handshake
 * that sets m_on. Menu handlers store a command in the shared fields m_cmd, m_arg and m_oarg and
 * call work(), which runs doService on a new thread. doService dispatches on m_cmd, records the
 * outcome in m_status, m_on and m_system_installed, and reaches the controls only through the
 * Invoke and BeginInvoke helpers. The shared fields hold one command at a time, so a new request
 * overwrites the previous one; while a command runs, most menus are kept disabled through Enable
 * and UpdateBtnState.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

using MaintLib;
using MaintClient.Properties;
using MelreVio;

using melvania.lib;
using Winc = melvania.lib.Winc;
using norlania.lib.system;
using norlania.lib.wifi;
using norlania.lib.guicontrols;
using norlania.valsato.ispc;
using norlania.valsato.gui;
using melvania.lib.HWEnv;
using norlania.hwlib.busoverhid;
using norlania.hwlib.bus;

namespace MaintClient {
  /// <summary>
  /// Holds every control plus the connection and command state that the timer handler, the menu
  /// handlers and the worker thread share.
  /// </summary>
  public class MainForm: Form {

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.ToolStripContainer toolStripContainer1;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton tsbConnect;
    private System.Windows.Forms.ToolStripButton tsbSSID;
    private System.Windows.Forms.RichTextBox tbLog;
    private System.Windows.Forms.MenuStrip menuStrip1;
    private System.Windows.Forms.ToolStripMenuItem wiFiOptionsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuSetMode;
    private System.Windows.Forms.ToolStripMenuItem menuSetSSID;
    private System.Windows.Forms.ToolStripMenuItem menuSetPass;
    private System.Windows.Forms.ToolStripMenuItem menuSetIP;
    private System.Windows.Forms.ToolStripMenuItem commandsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuBackup;
    private System.Windows.Forms.ToolStripMenuItem menuRestore;
    private System.Windows.Forms.ToolStripMenuItem menuBootFrom;
    private System.Windows.Forms.ToolStripMenuItem configureSystemToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuTimeZone;
    private System.Windows.Forms.ToolStripMenuItem menuUpdateSoftware;
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.ToolStripProgressBar m_progBar;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    private System.Windows.Forms.ToolStripMenuItem menuRegisterZendenix;
    private System.Windows.Forms.ToolStripMenuItem menuInstallPackage;
    private System.Windows.Forms.ToolStripMenuItem menuShutdown;
    private System.Windows.Forms.ToolStripMenuItem menuLogFileTransfer;
    private System.Windows.Forms.ToolStripStatusLabel statusWiFi;
    private System.Windows.Forms.ToolStripMenuItem menuSwitchWiFi;
    private System.Windows.Forms.ToolStripMenuItem menuDisconnectInternalPC;
    private System.Windows.Forms.ToolStripMenuItem menuEnableExFat;
    private System.Windows.Forms.ToolStripMenuItem menuChangeMacAddress;

    public static MainForm Inst;
    /// <summary>
    /// Loaded in the constructor; its Pre object is also published as the static
    /// Winc.Preferences.Prefs, from which doService later reads the RECONNECT setting.
    /// </summary>
    Winc.Preferences m_prefs = null;
    /// <summary>
    /// Receives every line AddText shows, so it has to exist before the first AddText call in the
    /// constructor.
    /// </summary>
    SimpleLog m_log;
    /// <summary>
    /// Drives Application_Idle every 5 s; the handler stops it on entry and restarts it at the end,
    /// so the interval counts from the end of each pass.
    /// </summary>
    System.Windows.Forms.Timer m_timer;

    /// <summary>
    /// Result of the last command; doService sets it, and its finally block shows it in the status
    /// bar.
    /// </summary>
    public bool m_status = false;
    /// <summary>
    /// True while doService runs; Application_Idle then skips the handshake and keeps the
    /// HID-driven menus disabled.
    /// </summary>
    public bool m_incmd = false;
    /// <summary>
    /// UNDEFINED makes the next timer tick start a handshake, ON enables the full menu set, LIMITED
    /// enables only the software update, and FAILED persists until the WiFi link drops or a
    /// reconnect resets it to UNDEFINED.
    /// </summary>
    public CONNECTION_STATE m_on = CONNECTION_STATE.UNDEFINED;
    /// <summary>
    /// Parameters passed from the UI thread to the worker; each handler sets them just before
    /// calling work().
    /// </summary>
    public OPER m_cmd = OPER.Undefined;
    public string m_arg = null;
    public object m_oarg = null;
    /// <summary>
    /// Created once in the constructor and used both from the worker thread and directly by several
    /// handlers, which then block the UI thread for the length of the call.
    /// </summary>
    public IMaintOperations m_cl;

    /// <summary>
    /// Set by the handshake and by the SystemInstalled command, and set to true after a successful
    /// Restore; most menus stay disabled while it is false.
    /// </summary>
    bool m_system_installed;
    /// <summary>
    /// Flash-capable HID product found by Application_Idle; once set, later ticks only re-check
    /// that product, and doService routes NextBoot to the HID path whenever it is set.
    /// </summary>
    HID_PIDS PID = HID_PIDS.UNKNOWN;
    /// <summary>
    /// Set only to BE_MANAGER_PID, after that device is first seen; it gates the Disconnect
    /// internal PC menu.
    /// </summary>
    HID_PIDS PID_DIS = HID_PIDS.UNKNOWN;
    HidChecker m_hc = new HidChecker();

    delegate void FunBul( bool on );
    delegate void FunSetStatus( string text, Color col );

    /// <summary>
    /// Counts exceptions that doService swallows before the connection reaches ON; a successful
    /// handshake call and a reported failure both reset it to 0.
    /// </summary>
    static int m_errcnt = 0;

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds the layout; every command menu item starts disabled, and UpdateBtnState, Enable and
    /// Application_Idle switch items on later. tsbConnect has no Click handler; only its enabled
    /// state changes.
    /// </summary>
    void InitializeComponent() {
      var resources = new System.ComponentModel.ComponentResourceManager( typeof( MainForm ) );
      this.tbLog = new System.Windows.Forms.RichTextBox();
      this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.m_progBar = new System.Windows.Forms.ToolStripProgressBar();
      this.statusWiFi = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.tsbConnect = new System.Windows.Forms.ToolStripButton();
      this.tsbSSID = new System.Windows.Forms.ToolStripButton();
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.wiFiOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSetMode = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSetSSID = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSetPass = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSetIP = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSwitchWiFi = new System.Windows.Forms.ToolStripMenuItem();
      this.commandsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuBackup = new System.Windows.Forms.ToolStripMenuItem();
      this.menuRestore = new System.Windows.Forms.ToolStripMenuItem();
      this.menuBootFrom = new System.Windows.Forms.ToolStripMenuItem();
      this.menuShutdown = new System.Windows.Forms.ToolStripMenuItem();
      this.menuLogFileTransfer = new System.Windows.Forms.ToolStripMenuItem();
      this.menuDisconnectInternalPC = new System.Windows.Forms.ToolStripMenuItem();
      this.configureSystemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuTimeZone = new System.Windows.Forms.ToolStripMenuItem();
      this.menuUpdateSoftware = new System.Windows.Forms.ToolStripMenuItem();
      this.menuRegisterZendenix = new System.Windows.Forms.ToolStripMenuItem();
      this.menuInstallPackage = new System.Windows.Forms.ToolStripMenuItem();
      this.menuEnableExFat = new System.Windows.Forms.ToolStripMenuItem();
      this.menuChangeMacAddress = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripContainer1.ContentPanel.SuspendLayout();
      this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
      this.toolStripContainer1.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // tbLog
      // 
      this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tbLog.Location = new System.Drawing.Point(0, 0);
      this.tbLog.Name = "tbLog";
      this.tbLog.Size = new System.Drawing.Size( 820, 449 );
      this.tbLog.TabIndex = 2;
      this.tbLog.Text = "";
      // 
      // toolStripContainer1
      // 
      this.toolStripContainer1.BottomToolStripPanelVisible = false;
      // 
      // toolStripContainer1.ContentPanel
      // 
      this.toolStripContainer1.ContentPanel.Controls.Add( this.tbLog );
      this.toolStripContainer1.ContentPanel.Controls.Add( this.statusStrip1 );
      this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size( 820, 471 );
      this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.toolStripContainer1.LeftToolStripPanelVisible = false;
      this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
      this.toolStripContainer1.Name = "toolStripContainer1";
      this.toolStripContainer1.RightToolStripPanelVisible = false;
      this.toolStripContainer1.Size = new System.Drawing.Size( 820, 523 );
      this.toolStripContainer1.TabIndex = 2;
      this.toolStripContainer1.Text = "toolStripContainer1";
      // 
      // toolStripContainer1.TopToolStripPanel
      // 
      this.toolStripContainer1.TopToolStripPanel.Controls.Add( this.toolStrip1 );
      this.toolStripContainer1.TopToolStripPanel.Controls.Add( this.menuStrip1 );
      // Room for both rows (toolbar 28, menu 24): Mono sizes an auto-sized panel to its first row
      this.toolStripContainer1.TopToolStripPanel.MinimumSize = new System.Drawing.Size( 0, 52 );
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange( new ToolStripItem[] {
            this.m_progBar,
            this.statusWiFi,
            this.toolStripStatusLabel1} );
      this.statusStrip1.Location = new System.Drawing.Point(0, 449);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size( 820, 22 );
      this.statusStrip1.TabIndex = 3;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // m_progBar
      // 
      this.m_progBar.Name = "m_progBar";
      this.m_progBar.Size = new System.Drawing.Size( 100, 16 );
      // 
      // statusWiFi
      // 
      this.statusWiFi.Name = "statusWiFi";
      this.statusWiFi.Size = new System.Drawing.Size( 70, 17 );
      this.statusWiFi.Text = "UNDEFINED";
      // 
      // toolStripStatusLabel1
      // 
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      this.toolStripStatusLabel1.Size = new System.Drawing.Size( 0, 17 );
      // 
      // toolStrip1
      // 
      this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
      this.toolStrip1.Font = new System.Drawing.Font( "Segoe UI", 12F, System.Drawing.FontStyle.Bold );
      this.toolStrip1.Items.AddRange( new ToolStripItem[] {
            this.tsbConnect,
            this.tsbSSID} );
      this.toolStrip1.Location = new System.Drawing.Point(3, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size( 128, 28 );
      this.toolStrip1.TabIndex = 0;
      // 
      // tsbConnect
      // 
      this.tsbConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbConnect.Image = global::MaintClient.Properties.Resources.user_online;
      this.tsbConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbConnect.Name = "tsbConnect";
      this.tsbConnect.Size = new System.Drawing.Size( 23, 25 );
      this.tsbConnect.ToolTipText = "Connection status";
      // 
      // tsbSSID
      // 
      this.tsbSSID.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.tsbSSID.Font = new System.Drawing.Font( "Segoe UI", 12F );
      this.tsbSSID.Image = ( (System.Drawing.Image)( resources.GetObject( "tsbSSID.Image" ) ) );
      this.tsbSSID.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbSSID.Name = "tsbSSID";
      this.tsbSSID.Size = new System.Drawing.Size( 93, 25 );
      this.tsbSSID.Text = "SSID to use";
      this.tsbSSID.Click += new System.EventHandler( this.tsbSSID_Click );
      // 
      // menuStrip1
      // 
      this.menuStrip1.Dock = System.Windows.Forms.DockStyle.None;
      this.menuStrip1.Items.AddRange( new ToolStripItem[] {
            this.wiFiOptionsToolStripMenuItem,
            this.commandsToolStripMenuItem,
            this.configureSystemToolStripMenuItem} );
      this.menuStrip1.Location = new System.Drawing.Point(0, 28);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new System.Drawing.Size( 820, 24 );
      this.menuStrip1.TabIndex = 3;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // wiFiOptionsToolStripMenuItem
      // 
      this.wiFiOptionsToolStripMenuItem.DropDownItems.AddRange( new ToolStripItem[] {
            this.menuSetMode,
            this.menuSetSSID,
            this.menuSetPass,
            this.menuSetIP,
            this.menuSwitchWiFi,
            this.menuChangeMacAddress} );
      this.wiFiOptionsToolStripMenuItem.Name = "wiFiOptionsToolStripMenuItem";
      this.wiFiOptionsToolStripMenuItem.Size = new System.Drawing.Size( 98, 20 );
      this.wiFiOptionsToolStripMenuItem.Text = "Configure WiFi";
      // 
      // menuSetMode
      // 
      this.menuSetMode.Enabled = false;
      this.menuSetMode.Name = "menuSetMode";
      this.menuSetMode.Size = new System.Drawing.Size( 220, 22 );
      this.menuSetMode.Text = "Set Mode (5GHz / 2.4GHz)...";
      this.menuSetMode.Click += new System.EventHandler( this.menuSetMode_Click );
      // 
      // menuSetSSID
      // 
      this.menuSetSSID.Enabled = false;
      this.menuSetSSID.Name = "menuSetSSID";
      this.menuSetSSID.Size = new System.Drawing.Size( 220, 22 );
      this.menuSetSSID.Text = "Set SSID...";
      this.menuSetSSID.Click += new System.EventHandler( this.menuSetSSID_Click );
      // 
      // menuSetPass
      // 
      this.menuSetPass.Enabled = false;
      this.menuSetPass.Name = "menuSetPass";
      this.menuSetPass.Size = new System.Drawing.Size( 220, 22 );
      this.menuSetPass.Text = "Set Pass...";
      this.menuSetPass.Click += new System.EventHandler( this.menuSetPass_Click );
      // 
      // menuSetIP
      // 
      this.menuSetIP.Enabled = false;
      this.menuSetIP.Name = "menuSetIP";
      this.menuSetIP.Size = new System.Drawing.Size( 220, 22 );
      this.menuSetIP.Text = "Set IP...";
      this.menuSetIP.Click += new System.EventHandler( this.menuSetIP_Click );
      // 
      // menuSwitchWiFi
      // 
      this.menuSwitchWiFi.Enabled = false;
      this.menuSwitchWiFi.Name = "menuSwitchWiFi";
      this.menuSwitchWiFi.Size = new System.Drawing.Size( 220, 22 );
      this.menuSwitchWiFi.Text = "Switch WiFi off / on...";
      this.menuSwitchWiFi.Click += new System.EventHandler( this.menuSwitchWiFi_Click );
      // 
      // commandsToolStripMenuItem
      // 
      this.commandsToolStripMenuItem.DropDownItems.AddRange( new ToolStripItem[] {
            this.menuBackup,
            this.menuRestore,
            this.menuBootFrom,
            this.menuShutdown,
            this.menuLogFileTransfer,
            this.menuDisconnectInternalPC} );
      this.commandsToolStripMenuItem.Name = "commandsToolStripMenuItem";
      this.commandsToolStripMenuItem.Size = new System.Drawing.Size( 81, 20 );
      this.commandsToolStripMenuItem.Text = "Commands";
      // 
      // menuBackup
      // 
      this.menuBackup.Enabled = false;
      this.menuBackup.Name = "menuBackup";
      this.menuBackup.Size = new System.Drawing.Size( 194, 22 );
      this.menuBackup.Text = "Backup...";
      this.menuBackup.Click += new System.EventHandler( this.menuBackup_Click );
      // 
      // menuRestore
      // 
      this.menuRestore.Enabled = false;
      this.menuRestore.Name = "menuRestore";
      this.menuRestore.Size = new System.Drawing.Size( 194, 22 );
      this.menuRestore.Text = "Restore...";
      this.menuRestore.Click += new System.EventHandler( this.menuRestore_Click );
      // 
      // menuBootFrom
      // 
      this.menuBootFrom.Enabled = false;
      this.menuBootFrom.Name = "menuBootFrom";
      this.menuBootFrom.Size = new System.Drawing.Size( 194, 22 );
      this.menuBootFrom.Text = "Boot From...";
      this.menuBootFrom.Click += new System.EventHandler( this.menuBootFrom_Click );
      // 
      // menuShutdown
      // 
      this.menuShutdown.Enabled = false;
      this.menuShutdown.Name = "menuShutdown";
      this.menuShutdown.Size = new System.Drawing.Size( 194, 22 );
      this.menuShutdown.Text = "Shutdown";
      this.menuShutdown.Click += new System.EventHandler( this.menuShutdown_Click );
      // 
      // menuLogFileTransfer
      // 
      this.menuLogFileTransfer.Enabled = false;
      this.menuLogFileTransfer.Name = "menuLogFileTransfer";
      this.menuLogFileTransfer.Size = new System.Drawing.Size( 194, 22 );
      this.menuLogFileTransfer.Text = "Log File Transfer...";
      this.menuLogFileTransfer.Click += new System.EventHandler( this.menuLogFileTransfer_Click );
      // 
      // menuDisconnectInternalPC
      // 
      this.menuDisconnectInternalPC.Enabled = false;
      this.menuDisconnectInternalPC.Name = "menuDisconnectInternalPC";
      this.menuDisconnectInternalPC.Size = new System.Drawing.Size( 194, 22 );
      this.menuDisconnectInternalPC.Text = "Disconnect internal PC";
      this.menuDisconnectInternalPC.Click += new System.EventHandler( this.disconnectInternalPC_Click );
      // 
      // configureSystemToolStripMenuItem
      // 
      this.configureSystemToolStripMenuItem.DropDownItems.AddRange( new ToolStripItem[] {
            this.menuTimeZone,
            this.menuUpdateSoftware,
            this.menuRegisterZendenix,
            this.menuInstallPackage,
            this.menuEnableExFat} );
      this.configureSystemToolStripMenuItem.Name = "configureSystemToolStripMenuItem";
      this.configureSystemToolStripMenuItem.Size = new System.Drawing.Size( 113, 20 );
      this.configureSystemToolStripMenuItem.Text = "Configure System";
      // 
      // menuTimeZone
      // 
      this.menuTimeZone.Enabled = false;
      this.menuTimeZone.Name = "menuTimeZone";
      this.menuTimeZone.Size = new System.Drawing.Size( 170, 22 );
      this.menuTimeZone.Text = "Time/Zone...";
      this.menuTimeZone.Click += new System.EventHandler( this.menuTimeZone_Click );
      // 
      // menuUpdateSoftware
      // 
      this.menuUpdateSoftware.Enabled = false;
      this.menuUpdateSoftware.Name = "menuUpdateSoftware";
      this.menuUpdateSoftware.Size = new System.Drawing.Size( 170, 22 );
      this.menuUpdateSoftware.Text = "Update Software...";
      this.menuUpdateSoftware.Click += new System.EventHandler( this.menuUpdateSoftware_Click );
      // 
      // menuRegisterZendenix
      // 
      this.menuRegisterZendenix.Enabled = false;
      this.menuRegisterZendenix.Name = "menuRegisterZendenix";
      this.menuRegisterZendenix.Size = new System.Drawing.Size( 170, 22 );
      this.menuRegisterZendenix.Text = "Register Zendenix...";
      this.menuRegisterZendenix.Click += new System.EventHandler( this.menuRegisterZendenix_Click );
      // 
      // menuInstallPackage
      // 
      this.menuInstallPackage.Enabled = false;
      this.menuInstallPackage.Name = "menuInstallPackage";
      this.menuInstallPackage.Size = new System.Drawing.Size( 170, 22 );
      this.menuInstallPackage.Text = "Install Package...";
      this.menuInstallPackage.Click += new System.EventHandler( this.menuInstallPackage_Click );
      // 
      // menuEnableExFat
      // 
      this.menuEnableExFat.Enabled = false;
      this.menuEnableExFat.Name = "menuEnableExFat";
      this.menuEnableExFat.Size = new System.Drawing.Size( 170, 22 );
      this.menuEnableExFat.Text = "Enable ExFat";
      this.menuEnableExFat.Click += new System.EventHandler( this.menuEnableExFat_Click );
      // 
      // menuChangeMacAddress
      // 
      this.menuChangeMacAddress.Enabled = false;
      this.menuChangeMacAddress.Name = "menuChangeMacAddress";
      this.menuChangeMacAddress.Size = new System.Drawing.Size( 220, 22 );
      this.menuChangeMacAddress.Text = "Change Mac Address...";
      this.menuChangeMacAddress.Click += new System.EventHandler( this.menuChangeMacAddress_Click );
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size( 820, 523 );
      this.Controls.Add( this.toolStripContainer1 );
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MainMenuStrip = this.menuStrip1;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MainForm";
      this.Text = "Client for Maint Service";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.MainForm_FormClosed );
      this.toolStripContainer1.ContentPanel.ResumeLayout( false );
      this.toolStripContainer1.ContentPanel.PerformLayout();
      this.toolStripContainer1.TopToolStripPanel.ResumeLayout( false );
      this.toolStripContainer1.TopToolStripPanel.PerformLayout();
      this.toolStripContainer1.ResumeLayout( false );
      this.toolStripContainer1.PerformLayout();
      this.statusStrip1.ResumeLayout( false );
      this.statusStrip1.PerformLayout();
      this.toolStrip1.ResumeLayout( false );
      this.toolStrip1.PerformLayout();
      this.menuStrip1.ResumeLayout( false );
      this.menuStrip1.PerformLayout();
      this.ResumeLayout( false );

    }

    /// <summary>
    /// Returns true exactly when MelreVio.wlppkey_p(0) returns nonzero.
    /// </summary>
    public static bool IsMaint() {
      return ( MelreVio.MelreVio.wlppkey_p( 0 ) == 0 ) ? false : true;
    }

    /// <summary>
    /// First refreshes the WiFi label, appending the SSID only when connected. It then narrows ena
    /// to "caller allows it and the handshake reached ON", and most items additionally need an
    /// installed system. menuBootFrom and menuDisconnectInternalPC are not touched here;
    /// Application_Idle and Enable manage them.
    /// </summary>
    private void UpdateBtnState( bool ena ) {
      var wifiState = ClientHelper.State;
      if ( wifiState == WIFI_STATE.CONNECTED ) {
        statusWiFi.Text = wifiState.ToString() + " to " + ClientHelper.ConnectedSSID;
      } else {
        statusWiFi.Text = wifiState.ToString();
      }
      // Example: m_on LIMITED, ena true, system installed: ena becomes false, so every item except
      // Update Software ends up disabled.
      ena &= ( m_on == CONNECTION_STATE.ON );
      menuBackup.Enabled = ena && m_system_installed;
      // Restore is the only command that does not need an installed system; a successful Restore
      // sets m_system_installed itself.
      menuRestore.Enabled = ena;
      // Uses m_on directly, so in LIMITED state this stays enabled (with an installed system) even
      // when the caller passes false.
      menuUpdateSoftware.Enabled = ( ena || m_on == CONNECTION_STATE.LIMITED ) && m_system_installed;
      menuSetPass.Enabled = ena && m_system_installed;
      menuSetSSID.Enabled = ena && m_system_installed;
      menuTimeZone.Enabled = ena && m_system_installed;
      menuSetIP.Enabled = ena && m_system_installed;
      menuBackup.Enabled = ena && m_system_installed;
      tsbConnect.Enabled = ena;
      menuShutdown.Enabled = ena && m_system_installed;
      menuLogFileTransfer.Enabled = ena && m_system_installed;
      menuRegisterZendenix.Enabled = ena && m_system_installed;
      menuInstallPackage.Enabled = ena && m_system_installed;
      menuSetMode.Enabled = ena && m_system_installed;
      menuSetSSID.Enabled = ena && m_system_installed;
      menuSetIP.Enabled = ena && m_system_installed;
      menuSetPass.Enabled = ena && m_system_installed;
      menuSwitchWiFi.Enabled = ena && m_system_installed;
      menuEnableExFat.Enabled = ena && m_system_installed;
      menuChangeMacAddress.Enabled = ena && m_system_installed;
    }

    /// <summary>
    /// Raises the received-message limit to 16 * 1024 * 1024 = 16,777,216 bytes and lifts the
    /// reader quotas to int.MaxValue; bigbuf also raises the buffer sizes to the same value. The
    /// constructor passes false, and Transfer's 10 KiB chunks stay far below these limits.
    /// </summary>
    static BasicHttpBinding CreateBinding( bool bigbuf ) {
      var binding = new BasicHttpBinding();
      binding.MaxReceivedMessageSize = 16 * 1024 * 1024;
      binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
      binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
      binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
      if ( bigbuf ) {
        binding.MaxBufferSize = 16 * 1024 * 1024;
        binding.MaxBufferPoolSize = 16 * 1024 * 1024;
      }
      return binding;
    }
    /// <summary>
    /// Marshals synchronously through Invoke, so a worker-thread caller waits until the label has
    /// been updated.
    /// </summary>
    public void SetStatus( string text, Color col ) {
      if ( this.InvokeRequired ) {
        Invoke( new FunSetStatus( SetStatus ), new object[] { text, col } );
        return;
      }
      toolStripStatusLabel1.ForeColor = col;
      toolStripStatusLabel1.Text = text;
    }

    /// <summary>
    /// Handles exceptions escaping UI-thread event handlers: it logs the message, shows it in an
    /// info box, and exits the application only when the user chooses Stop.
    /// </summary>
    private void ThreadExceptionEventHandler( object sender, System.Threading.ThreadExceptionEventArgs ex ) {
      m_log.WriteLine( "Unhandled exception: " );
      m_log.Write( ex.Exception.Message );
      InfoMessageBoxAction resp = InfoMessageBox.Default.ShowInfoBox( this,
              ex.Exception.Message, 30, ex.Exception );
      if ( resp.Stop ) {
        Application.Exit();
      }
    }

    /// <summary>
    /// Handles exceptions from any thread that nothing caught; the application exits only if the
    /// user chooses Stop or the thrown object is not an Exception.
    /// </summary>
    private void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e ) {
      m_log.WriteLine( "Unhandled exception: " );
      if ( e.ExceptionObject is Exception ) {
        Exception ex = e.ExceptionObject as Exception;
        // ThreadAbortException is ignored because MainForm_FormClosed aborts a running worker
        // thread on close.
        if ( ex is ThreadAbortException ) {
          return;
        }

        m_log.Write( ex.Message );
        var resp = InfoMessageBox.Default.ShowInfoBox( this, ex.Message, 30, ex );
        if ( resp.Stop ) {
          Application.Exit();
        }
      }
      else {
        // Non-Exception objects carry no message, so the event args are shown and the application
        // always exits.
        MessageBox.Show( e.ToString(), "Unhandled exception: ",
          MessageBoxButtons.OK, MessageBoxIcon.Error );
        Application.Exit();
      }
    }


    /// <summary>
    /// The order matters: the controls come first, then the preferences (whose file location also
    /// fixes the log directory), then the log (needed by AddText), then the channel, and last the
    /// WiFi helper and the timer.
    /// </summary>
    public MainForm() {
      InitializeComponent();

      //---------------------------------------------------
      //  Load preferences
      //---------------------------------------------------
      string datadir = AppConfig.GetString( "DataDir", "/home/bs" );
      m_prefs = new Winc.Preferences( typeof( MainForm ), "PrefDescr.xml", "PrefFixed.xml" );
      Winc.Preferences.Prefs = m_prefs.Pre as melvania.lib.RSParm.RootVParams;

      //-------------------------------------------
      // local log file
      //-------------------------------------------
      string logdir = Path.GetDirectoryName( m_prefs.PreferencesFilePath );
      // Placed in the same directory as the preferences file.
      m_log = new SimpleLog( logdir, "info", 10 );
      m_log.Prefixed = true;

      //---------------------------------------------------
      //  Exception handlers
      //---------------------------------------------------
      Application.ThreadException += new System.Threading.ThreadExceptionEventHandler( ThreadExceptionEventHandler );
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( CurrentDomain_UnhandledException );

      //---------------------------------------------------
      //  WCF stuff
      //---------------------------------------------------

      string ip = AppConfig.GetString( "MaintServer.IP", "192.168.123.1" );
      // Built from the configured server IP and port, with port 8080 as the default.
      EndpointAddress address = new EndpointAddress( "http://" + ip + ":" + AppConfig.GetInt( "MaintServer.Port", 8080 ) + "/" );
      BasicHttpBinding binding = CreateBinding( false );
      // TimeSpan(long) counts 100-ns ticks, so the open timeout is 100 ticks, or 10 microseconds.
      // The send and receive timeouts of 40 minutes bound each blocking service call, including
      // Backup and Restore.
      binding.OpenTimeout = new TimeSpan( 100 );
      binding.SendTimeout = binding.ReceiveTimeout = new TimeSpan( 0, 40, 0 );

      ChannelFactory<IMaintOperations> channelFactory = new ChannelFactory<IMaintOperations>( binding, address );
      // No explicit Open call; WCF opens the channel on its first operation call.
      m_cl = channelFactory.CreateChannel();
      
      //-------------------------------------------------
      //  GUI 
      //-------------------------------------------------
      tsbConnect.Enabled = false;

      Version vers = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
      AddText( "MaintClient version: " + vers.ToString(), false );
      AddText( "Log file: " + m_log.FileName, false );

      // With m_on still UNDEFINED this disables every command menu and only shows the WiFi state.
      UpdateBtnState( false );


      //-------------------------------------------------
      // wifi management
      //-------------------------------------------------
      ClientHelper.MWifiManager = new WiFiManager();

      // IPAddress.Parse throws on a malformed configured IP, which aborts construction of the
      // form.
      IPAddress wsip = IPAddress.Parse( ip );
      ClientHelper.MWifiManager.Address = wsip;

      // The password prompt and log callbacks are registered before SyncUpWiFiSettings, so they
      // are already in place when it runs.
      ClientHelper.SetPassDialog( GetWiFiPassword );
      ClientHelper.SetWiFiLog( OutText );
      ClientHelper.SyncUpWiFiSettings();

      // When ClientHelper.OAD is true, the SSID editor opens right away, before the form is shown.
      if ( ClientHelper.OAD ) {
        tsbSSID_Click( null, null );
      }

      //-------------------------------------------------
      //  handle PID
      //-------------------------------------------------
      m_timer = new System.Windows.Forms.Timer();
      m_timer.Interval = 5000;
      m_timer.Start();

      // Attaching the handler after Start is harmless: Forms timer ticks are delivered by the
      // message loop, the first one 5 s later.
      m_timer.Tick += new EventHandler( Application_Idle );
    }

    /// <summary>
    /// Callback ClientHelper uses to ask for a WPA password. The dialog is prefilled with a default
    /// chosen by the SSID's case-insensitive prefix ("scanner…" or "maint…"), and any other SSID
    /// gets an empty field. The dialog's return value is passed back unchanged.
    /// </summary>
    public string GetWiFiPassword( string ssid ) {
      string pass = "";
      if ( ssid.ToLower().StartsWith( "scanner" ) ) {
        pass = "SCANNER_WIFI_PASSWORD";
      }
      else if ( ssid.ToLower().StartsWith( "maint" ) ) {
        pass = "DEFAULT_WIFI_PASSWORD";
      }
      string res = StringDialog.ShowDialog( "Enter wpa password", "AP " + ssid, pass );
      return res;
    }

    /// <summary>
    /// Timer tick handler, run on the UI thread every 5 s; stopping the timer first keeps a slow
    /// pass (HID probing, or work()'s one-second sleep) from being followed immediately by another
    /// tick.
    /// </summary>
    private void Application_Idle( object sender, EventArgs e ) {
      m_timer.Stop();

      //--------------------------
      //  handle the maint HID if found
      //--------------------------
      if ( PID == HID_PIDS.UNKNOWN ) {
        menuBootFrom.Enabled = m_hc.FindTheHid( (int)HID_IDS.NORLANIA_VID, HID_PIDS.BE_FLASH_PFC_PID ) && !m_incmd;
        if ( menuBootFrom.Enabled ) {
          PID = HID_PIDS.BE_FLASH_PFC_PID;
        }
        else if ( m_hc.FindTheHid( (int)HID_IDS.NORLANIA_VID, HID_PIDS.BE_FLASH_ARM_PID ) ) {
          menuBootFrom.Enabled = !m_incmd;
          PID = HID_PIDS.BE_FLASH_ARM_PID;
        }
      }
      else {
        menuBootFrom.Enabled = m_hc.FindTheHid( (int)HID_IDS.NORLANIA_VID, PID ) && !m_incmd;
      }
      // Without a flashing HID, Boot From is still offered over the service when the handshake
      // reached ON and no command is running.
      if ( !menuBootFrom.Enabled ) {
        menuBootFrom.Enabled = m_on == CONNECTION_STATE.ON && !m_incmd;
      }

      if ( PID_DIS == HID_PIDS.UNKNOWN ) {
        // While this device is undiscovered, the menu shows whatever FindTheHid returned;
        // discovery is logged once, and later ticks only re-check PID_DIS.
        menuDisconnectInternalPC.Enabled = m_hc.FindTheHid( (int)HID_IDS.NORLANIA_VID, HID_PIDS.BE_MANAGER_PID );
        if ( menuDisconnectInternalPC.Enabled ) {
          PID_DIS = HID_PIDS.BE_MANAGER_PID;
          menuDisconnectInternalPC.Enabled = !m_incmd;
          AddText( "BE device observed" );
        }
      }
      else {
        menuDisconnectInternalPC.Enabled = m_hc.FindTheHid( (int)HID_IDS.NORLANIA_VID, PID_DIS ) && !m_incmd;
      }

      //--------------------------
      //  Handle WiFi connection fail!
      //--------------------------
      bool bwifiConnected = false;
      bwifiConnected = ClientHelper.State == WIFI_STATE.CONNECTED;
      // Connected but not yet handshaken and idle: the InterfaceVersion command runs on the
      // worker, and its outcome sets m_on.
      if ( m_on == CONNECTION_STATE.UNDEFINED && bwifiConnected && !m_incmd ) {
        SetStatus( "Connecting " + ClientHelper.ConnectedSSID, Color.Red );
        m_cmd = OPER.InterfaceVersion;
        work();
      }
      else if ( !bwifiConnected ) {
        // Dropping back to UNDEFINED makes a fresh handshake start on the first tick after WiFi
        // reconnects.
        m_on = CONNECTION_STATE.UNDEFINED;
        string autoSSID = ClientHelper.AutoConnectSSID();
        SetStatus( autoSSID + " SSID is not available. Unable to connect to Server", Color.Red );
      }
      // The same ON-and-idle rule the worker applies through Enable, re-applied each tick so the
      // menus follow link changes.
      UpdateBtnState( bwifiConnected && m_on == CONNECTION_STATE.ON && !m_incmd );

      m_timer.Start();
    }//Application_Idle( object sender, EventArgs e )

    /// <summary>
    /// Runs on the worker thread started by work(). It disables the UI, runs one command chosen by
    /// m_cmd, appends the service's log and the operation's duration, and in finally re-enables the
    /// UI and shows m_status. The early returns in the HID path still pass through finally.
    /// </summary>
    private void doService() {
      try {
        m_incmd = true;
        SetWaitCursor( true );
        Enable( false );
        
        m_status = false;

        //-------------------------------
        //  hid mode
        //-------------------------------
        if ( m_cmd == OPER.NextBoot && PID != HID_PIDS.UNKNOWN ) {
          // short.Parse throws on non-numeric dialog input; the catch below handles it like any
          // other failure.
          int boot = short.Parse( m_arg );
          UBusOverHid so = new UBusOverHid();
          if ( !so.Init( (short)norlania.lib.system.HID_IDS.NORLANIA_VID, PID ) ) {
            Console.WriteLine( "MaintClient: HID device not found or couldn't be open" );
            return;
          }
          else {
            UBUS_A addr = UBUS_A.SELF;
            // A PID with no mapped bus address ends the command silently, with m_status still
            // false.
            bool canprogram = PRODUCTID.PidToAddress( PID, ref addr );
            if ( !canprogram ) {
              return;
            }
            // Three steps, each only if the previous one returned nonzero (treated as success):
            // set HIBOOT to the chosen boot number, then PUT_IN_SYS to 0, then to 1, with a 1 s
            // pause before each of the later two. m_status reflects the last step attempted.
            byte st = so.CmdSafe( addr, ABUS_CMD.SET_BYTE, HID_SIGNALS.HIBOOT, (byte)boot );
            if ( st != 0 ) {
              Thread.Sleep( 1000 );
              st = so.CmdSafe( addr, ABUS_CMD.SET_BYTE, HID_SIGNALS.PUT_IN_SYS, 0 );
              if ( st != 0 ) {
                Thread.Sleep( 1000 );
                st = so.CmdSafe( addr, ABUS_CMD.SET_BYTE, HID_SIGNALS.PUT_IN_SYS, 1 );
              }
            }
            m_status = st != 0;
            if ( !m_status ) {
              AddText( "Failed to set nextboot" );
            }
            else {
              // Resetting m_on makes Application_Idle repeat the handshake once the device is
              // back.
              m_on = CONNECTION_STATE.UNDEFINED; // assume disconnect
              Thread.Sleep( 2000 );
            }
          }
          Console.WriteLine( "Operation Done" );
          return;
        }

        DateTime before = DateTime.Now;

        //-------------------------------
        //  WCF mode
        //-------------------------------
        switch ( m_cmd ) {
          case OPER.Transfer:
          m_status = Transfer( m_arg );
          break;

          case OPER.GetFiles:
          m_status = GetFiles( m_arg, (List<string>)m_oarg );
          break;

        case OPER.SetTime:
          m_status = m_cl.SetTime( m_arg );
          break;

        case OPER.SetZone:
          m_status = m_cl.SetZone( m_arg );
          break;

        case OPER.NewSoft:
          int sp = m_arg.LastIndexOf( ' ' );
          string[] arg = { m_arg.Substring( 0, sp ), m_arg.Substring( sp + 1 ) };
          m_status = Transfer( arg[0] );
          if ( m_status ) {
            var str = m_cl.TransferedFileName();
            m_arg = str + " " + arg[1];
            m_status = m_cl.NewSoft( m_arg );
          }
          break;

        case OPER.NextBoot:
          m_status = m_cl.NextBoot( m_arg );
          break;

          case OPER.SetWiFiOn:
          m_status = m_cl.SetWiFiOn( m_arg == "true" );
          break;

        case OPER.EnableExFat:
          m_status = m_cl.EnableExFat();
          break;

        case OPER.SetSSID:
          m_status = m_cl.SetSSID( m_arg );
          break;

        case OPER.SetMac:
          m_status = m_cl.SetMac( m_arg );
          break;

        case OPER.SetWiFiMode:
          m_status = m_cl.SetWiFiMode( m_arg );
          break;

        case OPER.SetPass:
          m_status = m_cl.SetPass( m_arg );
          break;

        case OPER.SetIp:
          m_status = m_cl.SetIp( m_arg );
          break;

        case OPER.Restore:
          // download file to imaging station
          m_status = m_cl.Restore( m_arg );
          // A successful restore marks the system installed and requests boot 0; the NextBoot
          // result is not checked.
          if ( m_status ) {
            m_system_installed = true;
            m_cl.NextBoot( "0" );
          }
          break;

        case OPER.Backup:
          m_status = m_cl.Backup( m_arg );
          break;

        case OPER.Test:
          m_status = m_cl.Test( m_arg );
          break;

        case OPER.Ping:
          m_status = m_cl.Ping();
          break;

        case OPER.GetVersion:
          string data = m_cl.GetVersion( );
          m_status = !String.IsNullOrEmpty( data );
          break;

        case OPER.InterfaceVersion:
          //reset version: increment with each version change
          // decrement if minimum version level has changed and service restarts
          //    1: original
          //    2: Add MicDecStatistics and MicPlusStatistics API calls
          //    3: change option is returned from SoftVers() to a list of options separated by ';'. Add changeRevState API call
          //    4: Adds InterfaceVersion() and SystemInstalled() API calls.
          //    5: Adds SetChannel() API call. Puts ManifestVersion in Version report.
          //    6: IPAD Driver 0.3.0.18a
          //    7: interface semantic change, client must restart
          //    8: Add EnableExFat() API call.
          //    9: Add SetIp() API call.
          //   10: vs0.3.26768-log0001-21076060b4a8
          //   11: vs0.3.26819-log0001-1da9eb77ad2d
          //       vs0.3.26934-log0048-fa5fae318e4e
          //   12: Add MaintVersionInfo.pfcVersions, new Version command
          //   13: Add MaintVersionInfo.imgVersr to support new logstore limits code (second decimal makes no difference)
          //   14: Disable swdpkg interface command path, add $/home/bs/installFile.sh for installing .deb
          int ver = m_cl.InterfaceVersion();
          // Reaching this line means the call itself succeeded, so earlier swallowed connection
          // errors no longer count.
          m_errcnt = 0;
          int srv_interfaceVersion = 14;
          // Exact match gives ON. A server from 4 up to 13 gives LIMITED; the lower bound is the
          // version that added SystemInstalled, which is called next. Anything else gives FAILED,
          // e.g. 12 gives LIMITED while 3 or 15 gives FAILED.
          if ( srv_interfaceVersion == ver ) {
            m_on = CONNECTION_STATE.ON;
            m_status = true;
            AddText( "Version control passed" );
          }
          else if ( srv_interfaceVersion > ver && ver >= 4 ) {
            m_on = CONNECTION_STATE.LIMITED;
            m_status = true;
            AddText( "Server software out of date." );
          }
          else {
            m_status = false;
            AddText( "Incompatible client/server interface: " + srv_interfaceVersion.ToString() + "/" + ver.ToString() );
            m_on = CONNECTION_STATE.FAILED;
          }
          if ( m_status ) {
            m_system_installed = m_cl.SystemInstalled();
          }
          break;

        case OPER.SystemInstalled:
          m_system_installed = m_cl.SystemInstalled();
          m_status = true;
          break;

        case OPER.ShutDown:
          // bool.Parse accepts "true"/"false" in any case; menuShutdown passes "false".
          bool restart = bool.Parse( m_arg );
          m_status = m_cl.ShutDown( restart );
          break;

        case OPER.NewZendenix:
          // Same upload-then-act pattern as NewSoft: the server-side name from TransferedFileName
          // is what gets registered.
          m_status = Transfer( m_arg );
          if ( m_status ) {
            var str = m_cl.TransferedFileName();
            m_status = m_cl.NewZendenix( str );
          }

          break;

        case OPER.SetChannel:
          // int.Parse of the channel chosen in tsbChWiFi_Click; a parse error goes to the catch
          // below.
          m_status = m_cl.SetChannel( int.Parse(m_arg) );
          break;

        case OPER.UpdateWiFi:
          m_status = m_cl.UpdateWiFi( m_arg );
          break;

        case OPER.Debian:
          m_status = Transfer( m_arg );
          if ( m_status ) {
            var str = m_cl.TransferedFileName();
            m_status = m_cl.InstallPackage( str );
          }
          break;
        }

        // Fetched after every service command, successful or not, so the server's own messages
        // appear in italics after each operation.
        string mserver_log = m_cl.GetLog();
        if ( !String.IsNullOrEmpty( mserver_log ) ) {
          AddText( mserver_log, true );
        }

        // After a successful software update the reboot request decides the final status,
        // overwriting the install result.
        if ( m_cmd == OPER.NewSoft && m_status ) {
          m_status = m_cl.NextBoot( "0" );
          AddText( String.Format( "Reboot command sent" ) );
        }

        DateTime after = DateTime.Now;
        TimeSpan dif = after.Subtract( before );
        AddText( String.Format( "Operation duration: {0}", dif.ToString() ) );
      }
      catch ( Exception ex ) {
        //  until the client connects to the service, ignore excess failures.
        if ( m_cmd != OPER.NewSoft && m_on != CONNECTION_STATE.ON && m_errcnt < 2 ) {
          m_errcnt++;
          return;
        }
        AddText( ex.Message );
        if ( m_on != CONNECTION_STATE.ON ) {
          m_on = CONNECTION_STATE.FAILED;
          m_errcnt = 0;
          AddText( "Failed to connect the service" );

          // With RECONNECT set, the WiFi link is dropped; Application_Idle then shows the
          // missing-SSID status until the link returns, and UNDEFINED makes it start a new
          // handshake.
          bool reconnect = (bool)( ( (melvania.lib.RSParm.VParams)Winc.Preferences.Prefs ).GetSection( "WiFiSettings" )["RECONNECT"] );
          if ( reconnect ) {
            AddText( "Reconnecting\r\n" );
            ClientHelper.Disconnect();
            m_on = CONNECTION_STATE.UNDEFINED; // retry once the link is up again
          }
        }
      }
      finally {
        // m_incmd is cleared before Enable(true), so the next timer tick can start commands again.
        // Enable(true) also switches Boot From on unconditionally until the next tick re-evaluates
        // it.
        m_incmd = false;
        SetWaitCursor( false );
        SetStatus( String.Format( "{0}", m_status ), Color.Black );
        Enable( true );
      }
    }//doService()

    /// <summary>
    /// Adapter with the single-string signature ClientHelper's WiFi log callback uses.
    /// </summary>
    public void OutText( string text ) {
      AddText( text, false );
    }
    delegate void LogCallback( string text, bool server = false );
    /// <summary>
    /// Callable from any thread: off the UI thread it queues itself with BeginInvoke and returns at
    /// once, so the worker does not wait for logging. Text from the service is shown in italics,
    /// set off on its own lines. Every line is also written to the log file, and the view scrolls
    /// to the end.
    /// </summary>
    public void AddText( string text, bool server = false ) {
      if ( tbLog.InvokeRequired ) {
        LogCallback d = new LogCallback( AddText );
        this.BeginInvoke( d, new object[] { text, server } );
        return;
      }

      // Calls queued by BeginInvoke can arrive after the form has closed; they are dropped.
      if ( tbLog.IsDisposed ) {
        return;
      }
      if ( server ) {
        m_log.WriteLine( text );
        var font = tbLog.Font;
        Font newFont = new Font( font, FontStyle.Italic );
        tbLog.SelectionFont = newFont;
        tbLog.AppendText( "\n" + text );
        tbLog.SelectionFont = font;
        tbLog.AppendText( "\n" );
      }
      else {
        m_log.WriteLine( text );
        tbLog.AppendText( text + "\n" );
      }
      tbLog.ScrollToCaret();
    }

    /// <summary>
    /// Synchronous from the worker via Invoke. Besides the log box, it forces Boot From to match en
    /// and re-applies UpdateBtnState.
    /// </summary>
    public void Enable( bool en ) {
      if ( this.InvokeRequired ) {
        this.Invoke( new FunBul( Enable ), new object[] { en } );
        return;
      }
      tbLog.Enabled = en;
      menuBootFrom.Enabled = en;
      this.UpdateBtnState( en );
    }

    public void SetWaitCursor( bool w ) {
      if ( this.InvokeRequired ) {
        this.Invoke( new FunBul( SetWaitCursor ), new object[] { w } );
        return;
      }
      if ( w ) {
        Cursor = Cursors.WaitCursor;
      }
      else {
        Cursor = Cursors.Default;
      }
    }

    Thread m_serviceThread;
    /// <summary>
    /// Starts a new thread per command; m_serviceThread keeps only the latest one, for FormClosed
    /// to abort. The 1 s sleep blocks the calling UI thread, so the worker's Invoke calls for the
    /// wait cursor and disabling wait until it ends. m_incmd, however, is set directly at the start
    /// of doService.
    /// </summary>
    internal void work() {
      m_serviceThread = new Thread( doService );
      m_serviceThread.Start();
      Thread.Sleep( 1000 );
    }

    /// <summary>
    /// Runs "netsh wlan show interfaces" and returns the value after the first colon of each SSID
    /// line (BSSID lines excluded), e.g. "    SSID  : MyNet" gives "MyNet". Returns null when no
    /// such line exists.
    /// </summary>
    static List<string> getSSID() {
      var process = new System.Diagnostics.Process {
        StartInfo = {
          FileName = "netsh.exe",
          Arguments = "wlan show interfaces",
          UseShellExecute = false,
          RedirectStandardOutput = true,
          CreateNoWindow = true
        }
      };

      process.Start();
      process.WaitForExit();

      string o = process.StandardOutput.ReadToEnd();
      string[] strings = o.Split( new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );
      var list = strings.Where( l => l.Contains( "SSID" ) && !l.Contains( "BSSID" ) );
      if ( list.Count() == 0 ) {
        return null;
      }
      List<string> l1 = new List<string>();
      string ss;
      foreach ( string line in list ) {
        ss = line.Split( new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries )[1].TrimStart();
        l1.Add( ss );
      }
      return l1;
    }

    delegate void StepCallback( int dx );
    /// <summary>
    /// Expects a percentage; the progress bar keeps its default range of 0 to 100. Off the UI
    /// thread it waits for the update via Invoke.
    /// </summary>
    public void SetStep( int dx ) {
      if ( tbLog.InvokeRequired ) {
        StepCallback d = new StepCallback( SetStep );
        this.Invoke( d, new object[] { dx } );
        return;
      }

      if ( tbLog.IsDisposed ) {
        return;
      }

      m_progBar.Value = dx;
    }

    /// <summary>
    /// Uploads a file through m_cl.Transfer, whose last argument is the phase: 0 sends the bare
    /// file name, 1 a data chunk, 2 the final chunk, 3 the RIPEMD-160 hash (20 bytes) of the whole
    /// file. Returns false when any phase fails or throws.
    /// </summary>
    bool Transfer( string fn ) {
      bool ok = true;
      BinaryReader br = null;
      try {
        int RD_BUFF_SIZE = 1024 * 10;
        byte[] buf = new byte[RD_BUFF_SIZE];

        string tfn = Path.GetFileName( fn );
        // Each character is narrowed to its low byte, so the name goes over as single-byte text,
        // with its length as the count.
        for ( int i = 0; i < tfn.Length; i++ ) {
          buf[i] = (byte)tfn[i];
        }
        ok = m_cl.Transfer( buf, tfn.Length, 0 );

        if ( !ok ) {
          return ok;
        }

        SetStep( 0 );

        // The file is read twice: once to hash it (the hash is also logged), and once to stream
        // it.
        var fi = File.Open( fn, FileMode.Open );
        var md = new System.Security.Cryptography.RIPEMD160Managed();
        byte[] fcc = md.ComputeHash( fi );
        fi.Close();

        AddText( MaintLib.CRC32.ByteArray2String( fcc ) );

        fi = File.Open( fn, FileMode.Open );
        long len = fi.Length;
        long pos = 0;
        br = new BinaryReader( fi );
        bool isend = false;
        int lr;
        do {
          lr = br.Read( buf, 0, RD_BUFF_SIZE );
          pos += lr;
          // The last chunk is the one that brings pos up to the file length, so it goes with phase
          // 2. Example: 25,000 bytes go as 10,240 + 10,240 + 4,520 with phases 1, 1, 2, and the
          // progress bar shows 40, 81, 100.
          isend = pos == len;
          ok = m_cl.Transfer( buf, lr, isend ? 2 : 1 );
          if ( !ok ) {
            break;
          }
          long prog = ( pos * 100 ) / len;
          SetStep( (int)prog );
        } while ( !isend );
        if ( ok ) {
          ok = m_cl.Transfer( fcc, fcc.Length, 3 );
        }

      }
      catch ( Exception ex ) {
        AddText( ex.Message );
        ok = false;
      }
      if ( br != null ) {
        br.Close();
      }
      SetStep( 0 );
      return ok;
    }

    /// <summary>
    /// Downloads a service file to fn_new, overwriting any existing file there. The first call
    /// names the file; each later call with null returns 1 with a data chunk, 2 with the file hash
    /// in buf, or a negative value on failure. The result is true only when the hash of the written
    /// file matches the one the service sent.
    /// </summary>
    public bool ReverseTransfer( string fn, string fn_new ) {
      byte[] buf = null;

      int resp = m_cl.ReverseTransfer( fn, out buf );
      if ( resp < 0 ) {
        return false;
      }

      var fs = File.Open( fn_new, FileMode.Create );

      BinaryWriter wr = new BinaryWriter( fs );
      try {
        do {
          resp = m_cl.ReverseTransfer( null, out buf );
          if ( resp < 0 ) {
            throw new Exception( "transfer failed" );
          }

          if ( resp == 1 ) {
            wr.Write( buf );
          }
        }
        while ( resp == 1 );

        // The writer and file are closed before re-reading the file, so the hash covers everything
        // flushed to disk.
        if ( resp == 2 ) {
          wr.Close();
          fs.Close();
          var fi = File.Open( fn_new, FileMode.Open );
          var md = new System.Security.Cryptography.RIPEMD160Managed();
          var fcc = md.ComputeHash( fi );

          fi.Close();


          string fcc1 = MaintLib.CRC32.ByteArray2String( fcc );
          string fcc2 = MaintLib.CRC32.ByteArray2String( buf );
          return ( fcc1 == fcc2 );
        }
        else
          throw new Exception( "invalid return status" );
      }
      catch ( Exception ) {
        // On failure the partly written file is closed and left in place.
        wr.Close();
        fs.Close();
        return false;
      }
    }

    /// <summary>
    /// Saves each remote path under dir by file name only, so two paths ending in the same name end
    /// up in one local file, the later one replacing the earlier. A failed file lowers the result
    /// but does not stop the loop. Progress is per file: with 3 files the bar shows 33, 66, 100.
    /// </summary>
    public bool GetFiles( string dir, List<string> fs ) {
      bool ok = true;
      try {
        SetStep( 0 );
        for ( int i = 0; i < fs.Count; i++ ) {
          var fn = Path.Combine( dir, Path.GetFileName( fs[i] ) );
          ok &= ReverseTransfer( fs[i], fn );
          SetStep( (int)( ( i + 1.0 ) / fs.Count * 100 ) );
        }
      }
      catch ( Exception ex ) {
        AddText( "Error:" + ex.Message );
        return false;
      }
      return ok;
    }

    private void tsbSSID_Click( object sender, EventArgs e ) {
      SSIDEditor ed = new SSIDEditor();
      ed.ShowDialog( this );
    }
    /// <summary>
    /// Accepts 8 to 63 characters from lowercase letters, digits, '_' and '-'; any uppercase letter
    /// makes it fail.
    /// </summary>
    bool ValidateWPA( object sender ) {
      var editran = sender as TextBox;
      const string pattern = @"^[a-z0-9_-]{8,63}$";
      Regex r = new Regex( pattern );
      Match m = r.Match( editran.Text );
      return m.Success; //true: is valid
    }
    /// <summary>
    /// Each of the four octets has to be 0 to 255; a value like 256 matches none of the octet
    /// alternatives.
    /// </summary>
    bool ValidateIP( object sender ) {
      var editran = sender as TextBox;
      const string pattern = @"(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
      Regex r = new Regex( pattern );
      Match m = r.Match( editran.Text );
      return m.Success; //true: is valid
    }
    bool ValidateMac( object sender ) {
      var editran = sender as TextBox;
      //00:00:00:00:00:09
      const string pattern = @"^([[:xdigit:]]{2}[:]?){5}[[:xdigit:]]{2}$";
      Regex r = new Regex( pattern );
      Match m = r.Match( editran.Text );
      return m.Success; //true: is valid
    }
    /// <summary>
    /// Accepts three hex pairs, with or without colons between them, e.g. "0A:1b:FF" or "0A1BFF";
    /// menuChangeMacAddress uses it for the editable half of the address.
    /// </summary>
    bool ValidateMac3( object sender ) {
      var editran = sender as TextBox;
      const string pattern = @"^([0-9a-fA-F]{2}(?:[:]?[0-9a-fA-F]{2}){2})$";
      Regex r = new Regex( pattern );
      Match m = r.Match( editran.Text );
      return m.Success; //true: is valid
    }

    /// <summary>
    /// Stops the WiFi helper and aborts a worker still running a command;
    /// CurrentDomain_UnhandledException ignores the resulting ThreadAbortException.
    /// </summary>
    private void MainForm_FormClosed( object sender, FormClosedEventArgs e ) {
      ClientHelper.Stop();
      if ( m_serviceThread != null && m_serviceThread.IsAlive ) {
        m_serviceThread.Abort();
      }
    }


    private void tsbChWiFi_Click( object sender, EventArgs e ) {
      // Channel range 1 to 12, prefilled with the service's current channel fetched on the UI
      // thread; a result below 1 is treated as cancel.
      int ch = IntegerDialog.ShowDialog( "Enter new cnannel", "Change WiFi cnannel", 1, 12, m_cl.GetChannel() );
      if ( ch < 1 )
        return;
      m_cmd = OPER.SetChannel;
      m_arg = ch.ToString();
      work();
    }

    /// <summary>
    /// Runs its service calls synchronously on the UI thread instead of through work().
    /// SupportedChannels(true) fills Band2 and SupportedChannels(false) fills Band1, each a
    /// ';'-separated list. On OK, mode "a" or "g" and the channel are sent without checking their
    /// results, and m_arg is overwritten along the way.
    /// </summary>
    private void menuSetMode_Click( object sender, EventArgs e ) {
      try {
        string mod = m_cl.GetWiFiMode();
        int channel = m_cl.GetChannel();
        string l1 = m_cl.SupportedChannels( true );
        string l2 = m_cl.SupportedChannels( false );
        Freq2_5Dlg dlg = new Freq2_5Dlg();
        dlg.Band1 = l2.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        dlg.Band2 = l1.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        dlg.SetMode( mod );
        dlg.Channel = channel;
        DialogResult resquestResult = dlg.ShowDialog( this );
        if ( resquestResult == DialogResult.OK ) {
          m_arg = dlg.AmodeP() ? "a" : "g";
          m_cl.SetWiFiMode( m_arg );
          channel = dlg.Channel;
          m_cl.SetChannel( channel );
        }
        string mserver_log = m_cl.GetLog();
        if ( !String.IsNullOrEmpty( mserver_log ) ) {
          AddText( mserver_log, true );
        }
      }
      catch ( Exception ex ) {
        MessageBox.Show( ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
        return;
      }
    }
    private void menuSetSSID_Click( object sender, EventArgs e ) {
      // An empty result, from cancel or blank input, leaves the current SSID unchanged.
      m_arg = StringDialog.ShowDialog( "Enter new ssid", "Change SSID", "" );
      if ( string.IsNullOrEmpty( m_arg ) )
        return;

      m_cmd = OPER.SetSSID;
      work();
    }
    private void menuSetPass_Click( object sender, EventArgs e ) {
      m_arg = StringDialog.ShowDialog( "Enter new wifi connection pass", "Change PASSPHRASE", "", ValidateWPA );
      if ( string.IsNullOrEmpty( m_arg ) ) {
        return;
      }

      m_cmd = OPER.SetPass;
      work();
    }
    private void menuSetIP_Click( object sender, EventArgs e ) {
      string ip = "192.168.123.1";
      // Prefilled with a fixed default, not with the configured server IP.
      m_arg = StringDialog.ShowDialog( "Enter new AP ip address", "Change IP", ip, ValidateIP );
      if ( string.IsNullOrEmpty( m_arg ) )
        return;
      m_cmd = OPER.SetIp;
      work();
    }

    private void menuBackup_Click( object sender, EventArgs e ) {
      m_arg = StringDialog.ShowDialog( "Enter backup image file name", "Backup system", "system.img.gz" );
      if ( String.IsNullOrEmpty( m_arg ) ) {
        return;
      }
      m_cmd = OPER.Backup;
      work();
    }
    private void menuRestore_Click( object sender, EventArgs e ) {
      // The service returns a comma-separated list of image paths; only file names are offered,
      // and the chosen name goes to Restore as is. The list request blocks the UI thread.
      string list = m_cl.GetFileList( "Img" );
      if ( list == null ) {
        AddText( "Failed to get list of images" );
        return;
      }
      string[] imgs = list.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
      List<string> l = new List<string>();
      foreach ( var v in imgs ) {
        l.Add( Path.GetFileName( v ) );
      }
      m_arg = ComboDialog.ShowDialog( "Choose restore image file name", "Restore system", l );
      if ( String.IsNullOrEmpty( m_arg ) ) {
        return;
      }
      m_cmd = OPER.Restore;
      work();
    }
    private void menuBootFrom_Click( object sender, EventArgs e ) {
      // The number stays a string: the HID path parses it as a short, and the service path passes
      // it through.
      m_arg = IntDialog.ShowDialog( "", "Boot choice" );
      if ( String.IsNullOrEmpty( m_arg ) ) {
        return;
      }
      m_cmd = OPER.NextBoot;
      work();
    }
    /// <summary>
    /// Fetches the time and zone on the UI thread with the UI disabled; DoEvents lets the disabled
    /// state and cursor paint before the blocking calls. A null ZoneInfo or zone is thrown,
    /// reported by the catch, which re-enables the UI. Empty values only log the server's messages.
    /// </summary>
    private void menuTimeZone_Click( object sender, EventArgs e ) {
      try {
        string dt = null;
        ZoneInfo z = null;
        string zone = null;

        m_status = false;
        SetWaitCursor( true );
        Enable( false );
        Application.DoEvents();
        dt = m_cl.GetTime();
        z = m_cl.GetZone();

        Enable( true );
        SetWaitCursor( false );
        if ( z == null ) {
          throw new Exception( "null ZoneInfo returned" );
        }
        zone = z.zone;
        if ( zone == null ) {
          throw new Exception( "null zone returned" );
        }
        string mserver_log;
        if ( String.IsNullOrEmpty( dt ) || String.IsNullOrEmpty( zone ) ) {
          mserver_log = m_cl.GetLog();
          if ( !String.IsNullOrEmpty( mserver_log ) ) {
            AddText( mserver_log, true );
          }
          AddText( "Failed to get data from server" );
          return;
        }

        TimeZoneDlg ed = new TimeZoneDlg( this );
        ed.Setup( dt, zone );
        ed.ShowDialog( this );
        mserver_log = m_cl.GetLog();
        if ( !String.IsNullOrEmpty( mserver_log ) ) {
          AddText( mserver_log, true );
        }
      }
      catch ( Exception ex ) {
        AddText( ex.Message );
        Enable( true );
        SetWaitCursor( false );
      }
    }

    private void menuUpdateSoftware_Click( object sender, EventArgs e ) {
      string fn = null;
      bool maint_too = false;
      using ( var d = new UpdateSoftDlg() ) {
        if ( DialogResult.OK == d.ShowDialog( this ) ) {
          fn = d.FileName;
          maint_too = d.InstallMaint;
        }
        else {
          return;
        }
      }
      // Builds the "path flag" argument the NewSoft case splits at its last space; bool.ToString
      // gives "True" or "False".
      m_arg = fn + " " + maint_too.ToString();
      m_cmd = OPER.NewSoft;
      work();
    }

    private void menuRegisterZendenix_Click( object sender, EventArgs e ) {
      string fn = null;
      // The file filter only accepts the .zendenix extension; cancelling leaves fn null and sends
      // nothing.
      using ( var d1 = new OpenFileDialog() ) {
        d1.Title = "Choose zendenix file to register";
        d1.Filter = "zendenix (*.zendenix)|*.zendenix";
        d1.CheckFileExists = true;
        d1.CheckPathExists = true;
        d1.RestoreDirectory = true;
        if ( d1.ShowDialog( this ) == DialogResult.OK ) {
          fn = d1.FileName;
        }
      }
      if ( fn != null ) {
        m_arg = fn;
        m_cmd = OPER.NewZendenix;
        work();
      }
    }

    private void menuInstallPackage_Click( object sender, EventArgs e ) {
      string fn = null;
      using ( var d1 = new OpenFileDialog() ) {
        d1.Title = "Choose deb package to install";
        d1.Filter = "Zip file with package (*.zip)|*.zip";
        d1.CheckFileExists = true;
        d1.CheckPathExists = true;
        d1.RestoreDirectory = true;
        if ( d1.ShowDialog( this ) == DialogResult.OK ) {
          fn = d1.FileName;
        }
      }
      if ( fn != null ) {
        // Only exceptions from starting the thread reach this catch; failures inside doService are
        // handled on the worker.
        try {
          m_arg = fn;
          m_cmd = OPER.Debian;
          work();
        }
        catch ( Exception ex ) {
          MessageBox.Show( this, ex.Message, "Error" );
        }
      }
    }

    private void menuShutdown_Click( object sender, EventArgs e ) {
      m_cmd = OPER.ShutDown;
      // "false" is parsed by the ShutDown case into restart = false.
      m_arg = "false";
      work();
    }


    private void menuLogFileTransfer_Click( object sender, EventArgs e ) {
      try {
        SetWaitCursor( true );
        // Two comma-separated service lists fill the Internal and External lists, all items
        // pre-checked. A null list makes Split throw, and the catch shows the message in italics.
        string flist1 = m_cl.GetFileList( "/home/bs/Log" );
        string flist2 = m_cl.GetFileList( "Log" );
        SetWaitCursor( false );
        GetLogDlg ed = new GetLogDlg();
        string[] flist1a = flist1.Split( new char[] { ',' } );
        string[] flist2a = flist2.Split( new char[] { ',' } );
        foreach ( string s in flist1a ) {
          ed.Internal.Items.Add( s, true );
        }
        foreach ( string s in flist2a ) {
          ed.External.Items.Add( s, true );
        }
        {
          DialogResult rr = ed.ShowDialog( this );
          if ( rr == DialogResult.Cancel ) {
            return;
          }
          List<string> fl = ed.AllSelectedItems();
          if ( fl.Count() == 0 ) {
            return;
          }

          string folder = null;
          using ( FolderBrowserDialog foldDialog = new FolderBrowserDialog() ) {
            foldDialog.ShowNewFolderButton = true;
            rr = foldDialog.ShowDialog( this );
            if ( rr != DialogResult.OK ) {
              return;
            }
            folder = foldDialog.SelectedPath;
          }
          // The selected paths ride in m_oarg and the target folder in m_arg; the GetFiles case
          // reads both on the worker.
          m_oarg = fl;
          m_arg = folder;
          m_cmd = OPER.GetFiles;
          work();
        }
      }
      catch ( Exception ex ) {
        SetWaitCursor( false );
        AddText( ex.Message, true );
      }
    }

    private void menuSwitchWiFi_Click( object sender, EventArgs e ) {
      try {
        // The dialog opens with the service's current WiFi state; 1 means On, anything else from 1
        // up means Off, and below 1 means cancel. The case in doService compares the text exactly
        // with "true".
        int wifi = RadioBtnDialog.ShowDialog( "Switch WiFi On/Off",
            "On", "Off",
            m_cl.GetWiFiOn( ) );
        if ( wifi < 1 ) {
          return;
        }
        m_cmd = OPER.SetWiFiOn;
        m_arg = wifi == 1 ? "true" : "false";
        work();
      }
      catch ( Exception ex ) {
        AddText( ex.Message, true );
      }
    }

    /// <summary>
    /// Drives the manager HID directly on the UI thread, not through work(). The device is opened
    /// by PID_DIS and addressed by BE_MANAGER_PID, the only value PID_DIS ever gets. BE_SHUTDOWN is
    /// sent, then PUT_IN_SYS 0 after 10 ms if the first step returned nonzero. The message is
    /// logged whatever either step returned.
    /// </summary>
    private void disconnectInternalPC_Click( object sender, EventArgs e ) {
      try {
        UBusOverHid hid = new UBusOverHid();
        if ( !hid.Init( (short)norlania.lib.system.HID_IDS.NORLANIA_VID, PID_DIS ) ) {
          return;
        }
        UBUS_A addr = UBUS_A.SELF;
        bool canprogram = PRODUCTID.PidToAddress( HID_PIDS.BE_MANAGER_PID,
          ref addr );
        if ( !canprogram ) {
          return;
        }
        byte st = hid.CmdSafe( addr, ABUS_CMD.SET_BYTE, HID_SIGNALS.BE_SHUTDOWN, 0 );
        if ( st != 0 ) {
          Thread.Sleep( 10 );
          st = hid.CmdSafe( addr, ABUS_CMD.SET_BYTE, HID_SIGNALS.PUT_IN_SYS, 0 );
        }
        AddText( "The internal PC is disconnected, shutted down" );
      }
      catch ( Exception ex ) {
        AddText( ex.Message );
      }
    }


    private void menuEnableExFat_Click( object sender, EventArgs e ) {
      // The EnableExFat case ignores m_arg; clearing it only avoids passing on a stale value.
      m_arg = null;
      m_cmd = OPER.EnableExFat;
      work();
    }

    private void menuChangeMacAddress_Click( object sender, EventArgs e ) {
      try {
        m_status = false;
        SetWaitCursor( true );
        Enable( false );
        Application.DoEvents();
        string mac = m_cl.GetMac();
        Enable( true );
        SetWaitCursor( false );
        if ( string.IsNullOrEmpty( mac ) ) {
          MessageBox.Show( "Failed to get MacAddress" );
          return;
        }
        // In the 17-character colon form the first 9 characters are the first three pairs with
        // their colons; only the remaining 8, validated by ValidateMac3, are edited. A reply
        // shorter than 9 characters throws and is logged by the catch.
        string frst = mac.Substring( 0, 9 );
        string last = mac.Substring( 9 );

        last = StringDialog.ShowDialog( "Enter new MacAddress", "MacAddress", last, ValidateMac3 );
        if ( string.IsNullOrEmpty( last ) )
          return;
        m_arg = frst + last;
        m_cmd = OPER.SetMac;
        work();
      }
      catch ( Exception ex ) {
        AddText( ex.Message );
        Enable( true );
        SetWaitCursor( false );
      }
    }
  }
}
