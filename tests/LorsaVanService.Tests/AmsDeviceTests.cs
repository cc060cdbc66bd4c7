using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.WCFClient;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// AMS devices through the service, connected as the -Embedding edition connects them (solrelio.ams for HART,
    /// solrelio.DortaTro.Fieldbus for FF, no port: the device is reached through the plant server of OpcStandIn.xml).
    /// </summary>
    public class AmsDeviceTests
    {
        /// <summary>
        /// There is no PORT or IP address. The device is named by plant server, tag and unique id.
        /// </summary>
        private const string HartDevice = "CONNECTIONTYPE=solrelio.ams;PROTOCOLTYPE=HART;DEVICECODE=36864;HART_UNIQUE_ID=0012345678;PLANTSERVERNAME=PLANT1;DEVICETAG=0012345678;POLLINGADDRESS=0;MANUFACTUREID=55;DEVICETYPECODE=126;HARTDEVICEID=1193046;MODBUSSLAVEADDRESS=254";
        private const string FFDevice = "CONNECTIONTYPE=solrelio.DortaTro.Fieldbus;PROTOCOLTYPE=Fieldbus;DEVICECODE=300;HART_UNIQUE_ID=FF00112233;PLANTSERVERNAME=PLANT1;DEVICETAG=FF00112233";

        private static IDataSource Connect(WcfNetworkService client, string connectionString)
        {
            IDataSourceConnector connector = null;
            // The connector starts null, so the status is checked before its DataSource is taken.
            Assert.True(StatusCode.IsGood(client.ConnectDevice(connectionString, ref connector).StatusCode));
            return connector.DataSource;
        }

        private static object Read(IDataSource dataSource, string name)
        {
            ItemValueResult value;
            DiagnosticInfo diagnostic;
            // The item name is the assert message, so a failure names the item.
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), new Item(name), out value, out diagnostic)), name);
            return value.Value;
        }

        [Fact]
        public void HartAndFFDevicesAreReadAndWrittenThroughTheService()
        {
            using (TestService service = TestService.Start())
            using (WcfNetworkService client = new WcfNetworkService())
            {
                IDataSource hart = Connect(client, HartDevice);
                ItemValueCollection toWrite = new ItemValueCollection();
                toWrite.Add(new ItemValue("Span", 70000));
                ItemResult[] results = new ItemResult[1];
                DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
                Assert.True(StatusCode.IsGood(hart.Write(new OperationContext(), toWrite, ref results, ref diagnostics)));
                Assert.Equal(70000, Convert.ToInt32(Read(hart, "Span")));

                // The FF device gets a connector of its own while the HART one stays connected, and
                // keeps its device after a pause and a new connect.
                IDataSource ff = Connect(client, FFDevice);
                // 77 is not written by this test, so the first read shows the value as served.
                Assert.Equal(77, Convert.ToInt32(Read(ff, "VA_TagCounter")));
                toWrite = new ItemValueCollection();
                toWrite.Add(new ItemValue("VA_TagCounter", 78));
                // results and diagnostics from the HART write are reused, each still with one slot
                // for the one item.
                Assert.True(StatusCode.IsGood(ff.Write(new OperationContext(), toWrite, ref results, ref diagnostics)));
                Assert.Equal(78, Convert.ToInt32(Read(ff, "VA_TagCounter")));
                ff.PausePolling();
                // After PausePolling, connecting the same string again must give a data source
                // that still reads the device.
                ff = Connect(client, FFDevice);
                Assert.Equal(42.5f, Convert.ToSingle(Read(ff, "VA_Position")));
            }
        }
    }
}
