using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ModbusSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.WCFClient;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// The client finds and reaches the service at the address of DPI.WCFClient.dll.config;
    /// with the service down or unable to listen, every proxy answers Bad without throwing.
    /// </summary>
    public class ServiceConnectionTests
    {
        [Fact]
        public void ClientReachesTheServiceAndReconnects()
        {
            using (TestService service = TestService.Start())
            {
                WcfNetworkService client = new WcfNetworkService();
                try
                {
                    Assert.True(client.IsServiceRunning);
                    // The client also publishes its state through GlobalSetting, where other code
                    // can read it.
                    Assert.Equal(true, GlobalSetting.GetSetting("IsServiceRunning"));
                    Assert.Empty(client.GetPolledDeviceList());

                    // After ReConnect the proxies must still answer, which the next two checks
                    // show.
                    client.ReConnect();

                    Assert.True(client.IsServiceRunning);
                    Assert.NotNull(client.PreferenceSettingModel.GetPreferenceSetting());
                }
                finally
                {
                    client.Dispose();
                }
            }
        }

        [Fact]
        public void ProxiesAnswerBadWhenTheServiceIsDown()
        {
            // No TestService is started, so nothing listens on the configured address.
            WcfNetworkService client = new WcfNetworkService();

            Assert.False(client.IsServiceRunning);
            IDataSourceConnector connector = null;
            // Connection strings are KEY=VALUE pairs separated by semicolons.
            DiagnosticInfo connect = client.ConnectDevice("CONNECTIONTYPE=solrelio.modbus.tcp;IPADDRESS=127.0.0.1;TCPPORT=502", ref connector);
            Assert.False(StatusCode.IsGood(connect.StatusCode));
            Assert.Equal("res_ServiceIsNotRunning", connect.AdditionalInfo);
            IDeviceFinder finder = null;
            Assert.False(StatusCode.IsGood(client.Poll("CONNECTIONTYPE=solrelio.modbus.tcp;IPADDRESS=127.0.0.1;TCPPORT=502", ref finder).StatusCode));
            Assert.False(StatusCode.IsGood(client.IsComPortFree("PORT=COM1").StatusCode));
            Assert.Empty(client.GetPolledDeviceList());
            // With the service down, the availability check answers false rather than null.
            Assert.Equal(false, client.IsDeviceAvailable("user"));
            Assert.False(client.CheckCallbackRequired());
            Assert.Null(client.PreferenceSettingModel.GetPreferenceSetting());
            DiagnosticInfo save = client.PreferenceSettingModel.SavePreferenceSetting(new Preference());
            Assert.False(StatusCode.IsGood(save.StatusCode));
            Assert.Equal("res_FailedToSaveData", save.AdditionalInfo);
            // These calls return nothing; the test passes only if they do not throw while the
            // service is down.
            client.RegisterCallback("user");
            client.DisconnectDevice(Guid.NewGuid().ToString());
            client.Dispose();
        }

        /// <summary>
        /// The service as the README starts it: mono-service runs LorsaVanService.exe, a client polls two
        /// addresses (a device answers at one), connects, reads and disconnects, and the stop ends
        /// the service process.
        /// </summary>
        [Fact]
        public void ServiceProcessEndsWhenStoppedAfterADeviceSession()
        {
            string folder = Path.GetDirectoryName(typeof(SOLRELIO.WCFService.SOLRELIOWcfWindowsService).Assembly.Location);
            // Each run gets its own lock file; mono-service writes the service's process id into
            // it, and that id is read below.
            string lockFile = Path.Combine(Path.GetTempPath(), "LorsaVanService-" + Guid.NewGuid().ToString("N") + ".lock");
            using (ModbusSlave slave = new ModbusSlave())
            {
                // Register 100 holds the value read back below as Setpoint.
                slave.SetHoldingRegister(1, 352);
                slave.SetHoldingRegister(100, 1234);
                // Port 0 lets the slave take any free port, which then goes into the poll string.
                int port = slave.StartTcp(0);
                // Only the launcher is awaited; the service keeps running in the background, hence
                // the waits that follow.
                Process.Start("mono-service", "-l:" + lockFile + " -d:" + folder + " " + Path.Combine(folder, "LorsaVanService.exe")).WaitForExit();
                Assert.True(TestService.WaitFor(() => File.Exists(lockFile), 10000), "no lock file");
                int pid = int.Parse(File.ReadAllText(lockFile).Trim());
                try
                {
                    WcfNetworkService client = null;
                    // A client made before the service listens reports it as not running, so each
                    // try disposes the last client and makes a new one.
                    Assert.True(TestService.WaitFor(() => { if (client != null) client.Dispose(); client = new WcfNetworkService(); return client.IsServiceRunning; }, 15000), "service not reached");
                    IDeviceFinder finder = null;
                    client.Poll("CONNECTIONTYPE=solrelio.modbus.serial.tcp;IPADDRESS=127.0.0.1;TCPPORT=" + port + ";PORT=TCP;STARTIPADDRESS=127.0.0.1;ENDIPADDRESS=127.0.0.2;ADDRESS=1;DELAY=1000", ref finder);
                    Assert.True(TestService.WaitFor(() => !finder.IsInProgress() && finder.GetDeviceList().Count > 0, 15000), "no device found");
                    IDataSourceConnector connector = null;
                    client.ConnectDevice(finder.GetDeviceList()[0].ToString(), ref connector);
                    ItemValueResult value;
                    DiagnosticInfo diagnostic;
                    connector.DataSource.Read(new OperationContext(), new Item("Setpoint"), out value, out diagnostic);
                    Assert.Equal(1234, Convert.ToInt32(value.Value));
                    connector.DataSource.Disconnect();
                    client.Dispose();

                    // kill sends SIGTERM by default, which is the stop request the service has to
                    // end on.
                    Process.Start("kill", pid.ToString()).WaitForExit();

                    Assert.True(TestService.WaitFor(() => !IsRunning(pid), 10000), "service still running after the stop");
                }
                finally
                {
                    // Ends the service if the stop did not, so a failed run leaves no process
                    // behind.
                    if (IsRunning(pid))
                    {
                        Process.GetProcessById(pid).Kill();
                    }
                }
            }
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has that id, meaning the
                // process has already ended.
                return false;
            }
        }

        [Fact]
        public void ServiceDoesNotStartOnAPortInUse()
        {
            // Holding the service's port makes OnStart fail with a SocketException.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8523);
            listener.Start();
            try
            {
                Assert.ThrowsAny<SocketException>(() => TestService.Start());
            }
            finally
            {
                listener.Stop();
            }

            // The port is free again: the service starts and answers.
            using (TestService restarted = TestService.Start())
            {
                WcfNetworkService client = new WcfNetworkService();
                Assert.True(client.IsServiceRunning);
                client.Dispose();
            }
        }
    }
}
