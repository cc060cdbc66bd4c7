using System;
using System.Linq;
using ModbusSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using Xunit;

namespace DPI.Modbus.Tests
{
    /// <summary>
    /// Items read and written over Modbus TCP against the slave stand-in.
    /// </summary>
    public class TcpJobTests : IDisposable
    {
        private readonly ModbusSlave _Slave = TestSetup.Slave();
        private readonly ModbusDataSource _DataSource;
        private readonly int _Port;

        public TcpJobTests()
        {
            _Port = _Slave.StartTcp(0);
            _DataSource = TestSetup.DataSource<ModbusDataSource>(TestSetup.TcpProperties(_Port));
        }

        public void Dispose()
        {
            _DataSource.Disconnect();
            _Slave.Dispose();
        }

        private ItemValueResult[] Read(params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
            {
                items.Add(new Item(name));
            }
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            StatusCode status = _DataSource.Read(new OperationContext(), items, out values, out diagnostics);
            Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
            return values;
        }

        private StatusCode Write(string name, object value)
        {
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier(name)) { Value = value });
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
            return _DataSource.Write(new OperationContext(), items, ref results, ref diagnostics);
        }

        [Fact]
        public void ItemsOfSeveralKindsAreReadAndWritten()
        {
            ItemValueResult[] values = Read("Setpoint", "Position", "VA_Tag", "Relay1", "Alarm1");
            Assert.Equal(1234, Convert.ToInt32(values[0].Value));
            Assert.Equal(4321, Convert.ToInt32(values[1].Value));
            Assert.Equal("VALVE-7", values[2].Value.ToString().Trim('\0', ' '));
            Assert.False(Convert.ToBoolean(values[3].Value));
            Assert.True(Convert.ToBoolean(values[4].Value));

            Assert.True(StatusCode.IsGood(Write("Setpoint", 555)));
            Assert.True(StatusCode.IsGood(Write("Span", 70000u)));
            Assert.True(StatusCode.IsGood(Write("Relay1", true)));
            Assert.True(StatusCode.IsGood(Write("VA_Tag", "PUMP-120")));

            Assert.Equal(555, _Slave.GetHoldingRegister(100));
            Assert.Equal(1, _Slave.GetHoldingRegister(101));
            Assert.Equal(70000 - 65536, _Slave.GetHoldingRegister(102));
            Assert.True(_Slave.GetCoil(5));
            values = Read("Setpoint", "Span", "Relay1", "VA_Tag");
            Assert.Equal(555, Convert.ToInt32(values[0].Value));
            Assert.Equal(70000u, Convert.ToUInt32(values[1].Value));
            Assert.True(Convert.ToBoolean(values[2].Value));
            Assert.Equal("PUMP-120", values[3].Value.ToString().Trim('\0', ' '));

            // Composite (bits 4-7) and enum state (bits 0-1) items over the status word.
            _Slave.SetHoldingRegister(120, 0x00A2);
            values = Read("TorqueClass", "ActuatorMode");
            Assert.Equal(0x0A, Convert.ToInt32(values[0].Value));
            Assert.Equal("Remote", values[1].Value);
        }

        [Fact]
        public void ScaledPercentAndOperandsPastTheSecondByteAreRead()
        {
            // Setpoint / 10 as a whole number, and the low byte of Span's first register (byte 2
            // of the reversed 4-byte value) in a state against 100 and in a sum with 1.
            string xml = System.IO.File.ReadAllText(TestSetup.ConfigurationPath)
                .Replace("</configurationElementTypeSection>",
                    "<add typeof=\"type\" name=\"percent\" type=\"SOLRELIO.Modbus.PercentCommandDefinitionRTSModbus, DPI.Modbus\" />" +
                    "<add typeof=\"type\" name=\"variableReadState\" type=\"SOLRELIO.Modbus.VariableReadStateCommandDefinition, DPI.Modbus\" />" +
                    "<add typeof=\"type\" name=\"greaterThan\" type=\"SOLRELIO.Definitions.GreaterThanExprDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"operand\" type=\"SOLRELIO.Definitions.OperandExpressionDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"constant\" type=\"SOLRELIO.Definitions.ConstantExprDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"arithmetic\" type=\"SOLRELIO.Modbus.ArithmeticExpressionCommandDefinition, DPI.Modbus\" />" +
                    "<add typeof=\"type\" name=\"add\" type=\"SOLRELIO.Definitions.AddExprDefinition, DPI\" /></configurationElementTypeSection>")
                .Replace("</variableSection>",
                    "<add typeof=\"percent\" name=\"SetpointTenth\" dataType=\"UInt16\" scalingFactor=\"10\"><add typeof=\"bitItem\" name=\"SetpointBits\" register=\"Setpoint\" index=\"0\" length=\"16\" /></add>" +
                    "<add typeof=\"variableReadState\" name=\"SpanState\"><add typeof=\"stateItem\" name=\"High\" value=\"High\"><add typeof=\"greaterThan\" name=\"SpanHigh\">" +
                    "<add typeof=\"operand\" name=\"SpanByte\" register=\"Span\" index=\"2\" length=\"1\" type=\"Byte\" /><add typeof=\"constant\" name=\"Limit\" constantValue=\"100\" /></add></add></add>" +
                    "<add typeof=\"arithmetic\" name=\"SpanSum\"><add typeof=\"add\" name=\"Sum\"><add typeof=\"operand\" name=\"SpanByte\" register=\"Span\" index=\"2\" length=\"1\" type=\"Byte\" />" +
                    "<add typeof=\"constant\" name=\"One\" constantValue=\"1\" /></add></add></variableSection>")
                .Replace("</readCommandSection>",
                    "<add typeof=\"type\" name=\"PercentRangeReadCommandRTSModbus\" type=\"SOLRELIO.Modbus.PercentRangeReadCommandRTSModbus, DPI.Modbus\" />" +
                    "<add typeof=\"type\" name=\"VariableReadStateCommand\" type=\"SOLRELIO.Modbus.VariableReadStateCommand, DPI.Modbus\" />" +
                    "<add typeof=\"type\" name=\"ArithmeticExpressionReadCommand\" type=\"SOLRELIO.Modbus.ArithmeticExpressionReadCommand, DPI.Modbus\" /></readCommandSection>");
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(TestSetup.ConfigurationPath), "ScaledModbus.xml");
            System.IO.File.WriteAllText(path, xml);
            _Slave.SetHoldingRegister(101, 200);
            _Slave.SetHoldingRegister(102, 5);
            ModbusDataSource dataSource = TestSetup.DataSource<ModbusDataSource>(TestSetup.TcpProperties(_Port), path);
            try
            {
                ItemCollection items = new ItemCollection();
                items.Add(new Item("SetpointTenth"));
                items.Add(new Item("SpanState"));
                items.Add(new Item("SpanSum"));
                ItemValueResult[] values;
                DiagnosticInfo[] diagnostics;
                dataSource.Read(new OperationContext(), items, out values, out diagnostics);
                Assert.Equal(123, values[0].Value);
                Assert.Equal("High", values[1].Value);
                Assert.Equal(201, Convert.ToInt32(values[2].Value));
            }
            finally
            {
                dataSource.Disconnect();
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void OneItemWrittenThroughTheMultipleWriteFrameBuilderIsAWrite()
        {
            // The multiple write frame of the read frame builder, given a single item.
            Type type = typeof(ModbusFrame).Assembly.GetType("SOLRELIO.Modbus.ModbusReadRequestFrameBuilder");
            object builder = Activator.CreateInstance(type, new object[] { _DataSource });
            ModbusItemValueCollection items = new ModbusItemValueCollection();
            items.Add(new ModbusItemValue(_DataSource.ModbusConfiguration.GetDataItemDefinition("Setpoint"), 555));
            ModbusFrame frame = (ModbusFrame)type.GetMethod("BuildFrame", new[] { typeof(int), typeof(ModbusItemValueCollection) }).Invoke(builder, new object[] { 1, items });

            ModbusFrame response;
            DiagnosticInfo info;
            Assert.True(StatusCode.IsGood(_DataSource.Write(new OperationContext(), frame, out response, out info)));
            Assert.Equal(555, _Slave.GetHoldingRegister(100));
        }

        [Fact]
        public void WriteToAReadOnlyItemAndAnUnknownItemAreRefused()
        {
            int requests = _Slave.RequestCount;
            StatusCode status = Write("Position", 5);
            Assert.False(StatusCode.IsGood(status));
            Assert.Equal(4321, Convert.ToInt32(Read("Position")[0].Value));

            ItemCollection items = new ItemCollection();
            items.Add(new Item("NoSuchItem"));
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            status = _DataSource.Read(new OperationContext(), items, out values, out diagnostics);
            Assert.False(StatusCode.IsGood(status));
            Assert.Equal(requests + 1, _Slave.RequestCount);
        }

        [Fact]
        public void ItemsThatCannotBeWrittenFailAloneInABatch()
        {
            // TorqueClass names a write command the device file does not register, and 70000 does
            // not fit the 16-bit Setpoint: both fail without a frame, and Relay1 is still written.
            int requests = _Slave.RequestCount;
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier("TorqueClass")) { Value = 3 });
            items.Add(new ItemValue(new ItemIdentifier("Setpoint")) { Value = 70000 });
            items.Add(new ItemValue(new ItemIdentifier("Relay1")) { Value = true });
            ItemResult[] results = new ItemResult[3];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[3];

            StatusCode status = _DataSource.Write(new OperationContext(), items, ref results, ref diagnostics);

            Assert.False(StatusCode.IsGood(status));
            Assert.False(StatusCode.IsGood(results[0].StatusCode));
            Assert.False(StatusCode.IsGood(results[1].StatusCode));
            Assert.True(StatusCode.IsGood(results[2].StatusCode));
            Assert.True(_Slave.GetCoil(5));
            Assert.Equal(1234, _Slave.GetHoldingRegister(100));
            Assert.Equal(requests + 1, _Slave.RequestCount);
        }

        [Fact]
        public void ExceptionReplyIsRetriedAndTheReadFails()
        {
            _Slave.MappedRegisters = 100;
            DateTime start = DateTime.Now;
            ItemCollection items = new ItemCollection();
            items.Add(new Item("Setpoint"));
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            StatusCode status = _DataSource.Read(new OperationContext { NumberOfRetry = 1 }, items, out values, out diagnostics);
            Assert.False(StatusCode.IsGood(status));
            Assert.Null(values[0].Value);
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(10));
        }
    }
}
