using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRINENOR.FF;
using PRINENOR.Hart;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.DortaTro;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace DPI.DortaTro.Tests
{
    /// <summary>
    /// The AMS link on the OPC stand-in (stubs/OpcNetApi, plant of OpcStandIn.xml: plant server PLANT1,
    /// a HART device answering raw commands, an FF transducer block) and the user32 stand-in the
    /// channels pump while they wait. Devices are connected as the DortaTro program connects them:
    /// DortaTroDeviceConnector with the connection properties AMS hands over.
    /// </summary>
    public class AmsLinkTests
    {
        private static NamedProperties HartProperties(string amsId)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.ams";
            properties["PROTOCOLTYPE"] = "HART";
            properties["DEVICECODE"] = "36864";
            properties["HART_UNIQUE_ID"] = amsId;
            properties["PLANTSERVERNAME"] = "PLANT1";
            properties["DEVICETAG"] = amsId;
            properties["POLLINGADDRESS"] = "0";
            properties["MANUFACTUREID"] = "55";
            properties["DEVICETYPECODE"] = "126";
            properties["HARTDEVICEID"] = "1193046";
            properties["MODBUSSLAVEADDRESS"] = "254";
            return properties;
        }

        private static NamedProperties FFProperties()
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.DortaTro.Fieldbus";
            properties["PROTOCOLTYPE"] = "Fieldbus";
            properties["DEVICECODE"] = "4097";
            properties["HART_UNIQUE_ID"] = "FF00112233";
            properties["PLANTSERVERNAME"] = "PLANT1";
            return properties;
        }

        private static DortaTroDeviceConnector Connect(NamedProperties properties)
        {
            DortaTroDeviceConnector connector = new DortaTroDeviceConnector();
            Assert.True(StatusCode.IsGood(connector.Initialize(properties)));
            DiagnosticInfo diagnosticInfo = connector.Connect();
            Assert.True(connector.IsConnected, "not connected");
            Assert.True(StatusCode.IsGood(diagnosticInfo.StatusCode), "connect status " + diagnosticInfo.StatusCode.Code.ToString("X"));
            return connector;
        }

        private static void Close(DortaTroDeviceConnector connector)
        {
            ((DataSource)connector.DataSource).Channel.Shutdown();
        }

        private static StatusCode Read(IDataSource dataSource, string name, out object value)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item(name));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = dataSource.Read(new OperationContext(), items, out values, out diagnostics);
            value = values != null && values.Contains(name) ? values[name].Value : null;
            return status;
        }

        private static StatusCode Write(DataSource dataSource, string name, object value)
        {
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier(name)) { Value = value });
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            return dataSource.Write(new OperationContext(), items, out results, out diagnostics);
        }

        [Fact]
        public void HartItemsAreWrittenAndReadThroughTheAmsOpcServer()
        {
            DortaTroDeviceConnector connector = Connect(HartProperties("0012345678"));
            try
            {
                VAAMSHartDataSource dataSource = Assert.IsType<VAAMSHartDataSource>(connector.DataSource);
                Assert.IsType<AMSChannelMaster>(dataSource.Channel);

                ModbusOverHartItemResult itemResult;
                DiagnosticInfo diagnosticInfo;
                StatusCode status = dataSource.Write(new OperationContext(), new ModbusOverHartItemValue(dataSource.HartConfiguration.GetDataItemDefinition("Span"), 70000u), out itemResult, out diagnosticInfo);
                Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

                object span;
                status = Read(dataSource, "Span", out span);
                Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
                Assert.Equal(70000u, span);
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void AModbusExceptionInAHartReplyReachesTheDataSource()
        {
            // Register 5000 lies beyond the device's table: the device answers the register write
            // (command 170) with the Modbus exception "illegal data address", which the channel
            // hands back as the reply.
            DortaTroDeviceConnector connector = Connect(HartProperties("0012345678"));
            try
            {
                VAAMSHartDataSource dataSource = (VAAMSHartDataSource)connector.DataSource;
                ModbusOverHartFrame request = new ModbusOverHartFrame { SlaveAddress = 254, FunctionCode = 0x10, Address = 5000, Quantity = 1, Data = new byte[] { 0, 1 }, DataCount = 2 };
                ModbusOverHartFrame response;
                DiagnosticInfo diagnosticInfo;
                StatusCode status = dataSource.Write(new OperationContext(), request, out response, out diagnosticInfo);

                Assert.False(StatusCode.IsGood(status));
                Assert.NotNull(response);
                Assert.Equal(0x90, response.FunctionCode);
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void ReleasingTheLastHartDeviceDisconnectsItsChannelFromThePlantServer()
        {
            DortaTroDeviceConnector connector = Connect(HartProperties("0012345678"));
            DataSource dataSource = (DataSource)connector.DataSource;
            AMSChannelMaster channel = (AMSChannelMaster)dataSource.Channel;
            Assert.True(channel.Server.IsConnected());

            dataSource.Disconnect();

            Assert.False(channel.Server.IsConnected());
        }

        [Fact]
        public void FFItemsAreWrittenAndReadThroughTheAmsOpcServer()
        {
            DortaTroDeviceConnector connector = Connect(FFProperties());
            try
            {
                VAAMSFFDataSource dataSource = Assert.IsType<VAAMSFFDataSource>(connector.DataSource);
                Assert.IsType<AMSFFChannelMaster>(dataSource.Channel);

                StatusCode status = Write(dataSource, "VA_Setpoint", 42);
                Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

                object setpoint;
                status = Read(dataSource, "VA_Setpoint", out setpoint);
                Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
                Assert.Equal(42, setpoint);
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void EachFFItemWrittenInOneCallReachesItsOwnParameter()
        {
            DortaTroDeviceConnector connector = Connect(FFProperties());
            try
            {
                ItemValueCollection items = new ItemValueCollection();
                items.Add(new ItemValue(new ItemIdentifier("VA_LimitLow")) { Value = 20 });
                items.Add(new ItemValue(new ItemIdentifier("VA_LimitHigh")) { Value = 80 });
                ItemResultCollection results;
                DiagnosticInfoCollection diagnostics;
                Assert.True(StatusCode.IsGood(((DataSource)connector.DataSource).Write(new OperationContext(), items, out results, out diagnostics)));

                object low, high;
                Assert.True(StatusCode.IsGood(Read(connector.DataSource, "VA_LimitLow", out low)));
                Assert.True(StatusCode.IsGood(Read(connector.DataSource, "VA_LimitHigh", out high)));
                Assert.Equal(20, low);
                Assert.Equal(80, high);
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void TheAmsTopologyExportDeserialises()
        {
            // The export the program asks AMS for (VLServicesClass.GetDeviceLocations), read as
            // DortaTroBootstrapper.GetNetworkTopology reads it.
            string export =
                "<Root xmlns:AmsDac2=\"urn:ams-dac2\">" +
                "<PhysicalNetworks><PhysicalNetwork AMSServer=\"PLANT1\" KEY=\"STD_USER_NETWORK\" Name=\"Plant network\" Kind=\"HART Modem\" NetworkId=\"7\" AsyncCommDepth=\"1\" /></PhysicalNetworks>" +
                "<DeviceTypes><DeviceType KEY=\"Device0001\" Manufacturer=\"Generic\" DevType=\"Actuator\" DevRev=\"1\" Protocol=\"Hart\" MfrId=\"55\" DevTypeCode=\"126\" /></DeviceTypes>" +
                "<Devices><Device NetworkKEYREF=\"STD_USER_NETWORK\" TypeKEYREF=\"Device0001\" AMSTag=\"XV-101\" ConnectionState=\"Connected\" SoftwareRev=\"1\" AMSPath=\"#Device142\" Moniker=\"opc:///plant/!143![8888]\" LatencyFactor=\"2\" AMSId=\"0012345678\" /></Devices>" +
                "<PlantServer>PLANT1</PlantServer></Root>";

            XmlSerializer serializer = new XmlSerializer(typeof(AMSNetworkTopology));
            AMSNetworkTopology topology = (AMSNetworkTopology)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(export)));

            Assert.Equal("PLANT1", topology.PhysicalNetworks.PhysicalNetwork.Single().AMSServer);
            AMSDevice device = topology.Devices.Device.Single();
            AMSDeviceType type = topology.DeviceTypes.DeviceType.Single(T => T.KEY == device.TypeKEYREF);
            Assert.Equal("55", type.MfrId);
            Assert.Equal("XV-101", device.AMSTag);
            Assert.Equal("0012345678", device.AMSId);
            Assert.Equal("PLANT1", topology.PlantServer);
        }

        [Fact]
        public void AnUnreachableHartDeviceFailsEachRequestOnce()
        {
            // The OPC server answers E_NETWORK_ERROR for this device: each request ends with the
            // network error and the channel goes on to the next one.
            DortaTroDeviceConnector connector = Connect(HartProperties("0099999999"));
            try
            {
                IDataSource dataSource = connector.DataSource;
                for (int i = 0; i < 2; i++)
                {
                    Task<StatusCode> read = Task.Run(() => { object span; return Read(dataSource, "Span", out span); });
                    Assert.True(read.Wait(TimeSpan.FromSeconds(15)), "request " + i + " did not end");
                    Assert.False(StatusCode.IsGood(read.Result));
                }
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void WritingAReadOnlyFFItemIsRefused()
        {
            DortaTroDeviceConnector connector = Connect(FFProperties());
            try
            {
                // The server refuses the write (E_ACCESS_DENIED); the channel reports the failure
                // once its retries are used up, and the device keeps its value.
                StatusCode status = Write((DataSource)connector.DataSource, "VA_Serial", 1);
                Assert.False(StatusCode.IsGood(status));

                object serial;
                Assert.True(StatusCode.IsGood(Read(connector.DataSource, "VA_Serial", out serial)));
                Assert.Equal(4711, serial);
            }
            finally
            {
                Close(connector);
            }
        }

        [Fact]
        public void AnFFRequestOutOfRetriesEndsWithTheStatusTheChannelReportsLast()
        {
            // A traffic listener that takes its time (a log written to disk) holds the channel
            // while it records the last failed attempt; the caller still gets the final status.
            DortaTroDeviceConnector connector = Connect(FFProperties());
            IChannel channel = ((DataSource)connector.DataSource).Channel;
            OnTrafficUpdateDelegate slowLog = (properties, buffer) => System.Threading.Thread.Sleep(300);
            channel.OnTrafficUpdatedEvent += slowLog;
            try
            {
                StatusCode status = Write((DataSource)connector.DataSource, "VA_Serial", 1);
                Assert.Equal(0x800A0000u, status.Code);
            }
            finally
            {
                channel.OnTrafficUpdatedEvent -= slowLog;
                Close(connector);
            }
        }

        [Fact]
        public void FFValuesArePackedBigEndianByTheirDeviceType()
        {
            DortaTroDeviceConnector connector = Connect(FFProperties());
            IChannel channel = ((DataSource)connector.DataSource).Channel;
            byte[] packed = null;
            OnTrafficUpdateDelegate traffic = (properties, buffer) => packed = buffer.ResponseData.Data as byte[];
            channel.OnTrafficUpdatedEvent += traffic;
            try
            {
                Func<string, byte[]> packedValueOf = name =>
                {
                    packed = null;
                    object value;
                    Assert.True(StatusCode.IsGood(Read(connector.DataSource, name, out value)), name);
                    return packed;
                };

                // Int8 is signed, UInt8 unsigned; both give one byte.
                Assert.Equal(new byte[] { 0xFF }, packedValueOf("VA_Trim"));
                Assert.Equal(new byte[] { 0xC8 }, packedValueOf("VA_Mode"));
                // An Int32 of length 4 keeps all four bytes.
                Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, packedValueOf("VA_Count"));
                // Packed ASCII: four upper-case characters in 6 bits each, in three bytes.
                Assert.Equal(new byte[] { 0x04, 0x2C, 0x72 }, packedValueOf("VA_Tag"));
                // An Int64 of length 8 keeps all eight bytes, bits 24-31 among them.
                Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 }, packedValueOf("VA_Total"));
            }
            finally
            {
                channel.OnTrafficUpdatedEvent -= traffic;
                Close(connector);
            }
        }
    }
}
