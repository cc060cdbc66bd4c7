using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.WCFClient;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// Job 10: the client finds and reaches the service at the address of DPI.WCFClient.dll.config;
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
                    Assert.Equal(true, GlobalSetting.GetSetting("IsServiceRunning"));
                    Assert.Empty(client.GetPolledDeviceList());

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
            WcfNetworkService client = new WcfNetworkService();

            Assert.False(client.IsServiceRunning);
            IDataSourceConnector connector = null;
            DiagnosticInfo connect = client.ConnectDevice("CONNECTIONTYPE=solrelio.modbus.tcp;IPADDRESS=127.0.0.1;TCPPORT=502", ref connector);
            Assert.False(StatusCode.IsGood(connect.StatusCode));
            Assert.Equal("res_ServiceIsNotRunning", connect.AdditionalInfo);
            IDeviceFinder finder = null;
            Assert.False(StatusCode.IsGood(client.Poll("CONNECTIONTYPE=solrelio.modbus.tcp;IPADDRESS=127.0.0.1;TCPPORT=502", ref finder).StatusCode));
            Assert.False(StatusCode.IsGood(client.IsComPortFree("PORT=COM1").StatusCode));
            Assert.Empty(client.GetPolledDeviceList());
            Assert.Equal(false, client.IsDeviceAvailable("user"));
            Assert.False(client.CheckCallbackRequired());
            Assert.Null(client.PreferenceSettingModel.GetPreferenceSetting());
            DiagnosticInfo save = client.PreferenceSettingModel.SavePreferenceSetting(new Preference());
            Assert.False(StatusCode.IsGood(save.StatusCode));
            Assert.Equal("res_FailedToSaveData", save.AdditionalInfo);
            client.RegisterCallback("user");
            client.DisconnectDevice(Guid.NewGuid().ToString());
            client.Dispose();
        }

        [Fact]
        public void ServiceDoesNotStartOnAPortInUse()
        {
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
