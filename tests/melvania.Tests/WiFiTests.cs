using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using norlania.lib.wifi;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// WiFi: WiFiManager joins a configured network through the NativeWifi stand-in (one adapter,
    /// networks in range named by WLAN_STANDIN_NETWORKS), creating its profile from the password
    /// callback, and reports the state.
    /// </summary>
    public class WiFiTests
    {
        [Fact]
        public void ConnectsToConfiguredNetwork()
        {
            Environment.SetEnvironmentVariable("WLAN_STANDIN_NETWORKS", "Office,Site-7");
            try
            {
                var wifi = new WiFiManager();
                wifi.GetPass = ssid => ssid == "Site-7" ? "secret" : null;
                wifi.Init(new[] { new SSID { Name = "Site", Exact = false, Auto = true } }, false, false);
                try
                {
                    var sw = Stopwatch.StartNew();
                    while (WiFiManager.State != WIFI_STATE.CONNECTED && sw.Elapsed < TimeSpan.FromSeconds(30))
                        Thread.Sleep(200);

                    Assert.Equal(WIFI_STATE.CONNECTED, WiFiManager.State);
                    Assert.Equal("Site-7", wifi.connectedTo());
                    Assert.Contains("wlan0", wifi.Interfaces.Cast<string>());
                    // the maintenance client's reconnect: the link drops
                    Assert.True(wifi.Disconnect());
                }
                finally
                {
                    wifi.Stop();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("WLAN_STANDIN_NETWORKS", null);
            }
        }
    }
}
