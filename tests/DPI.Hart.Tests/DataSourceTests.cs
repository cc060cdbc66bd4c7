using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using Xunit;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// Jobs: HART commands and Modbus-over-HART registers read and written through the data source.
    /// </summary>
    public class DataSourceTests : IDisposable
    {
        private readonly StandInModemChannel _Channel = new StandInModemChannel(HartTestSetup.ConnectionProperties("HART2"));
        private readonly HartDataSource _DataSource;

        public DataSourceTests()
        {
            _Channel.Open();
            HartTestSetup.Register(_Channel);
            _DataSource = HartTestSetup.DataSource<HartDataSource>(_Channel, "TestHartDevice.xml");
        }

        public void Dispose()
        {
            _Channel.Close();
        }

        private ItemValueResultCollection Read(params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
            {
                items.Add(new Item(name));
            }

            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = _DataSource.Read(new OperationContext(), items, out values, out diagnostics);
            Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
            return values;
        }

        // Reads the registers of an item and runs its Modbus-over-HART read command on them.
        private static object ReadThroughCommand(HartDataSource dataSource, string commandName, string name)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item(name));
            ModbusOverHartItemValueResultCollection registers;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), dataSource.GetModbusRegisters(dataSource.GetReadCommandItemsMap(items)), out registers, out diagnostics)));
            IModbusOverHartReadCommand command = dataSource.GetReadCommand(commandName);
            command.SetReadResult(registers, diagnostics);
            ItemValueResultCollection values;
            Assert.True(StatusCode.IsGood(command.Read(new OperationContext(), items, out values, out diagnostics)));
            return values[name].Value;
        }

        [Fact]
        public void HartCommandsAreReadAndWrittenThroughTheDataSource()
        {
            Assert.Equal(1193046, Convert.ToInt32(Read("DeviceID")["DeviceID"].Value));

            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("Tag")) { Value = "VALVE7" });
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
            StatusCode status = _DataSource.Write(new OperationContext(), itemsToWrite, ref results, ref diagnostics);

            Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));
            Assert.Equal("VALVE7", Read("Tag")["Tag"].Value.ToString().Trim());
        }

        [Fact]
        public void AReplyParameterPastTheEndOfTheReplyIsNotReadFromOtherBytes()
        {
            // Command 0's reply carries 12 bytes after the two status bytes; Extra would be the 13th.
            string xml = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart", "TestHartDevice.xml"))
                .Replace("position=\"9\" />", "position=\"9\" /><add typeof=\"hartParameter\" name=\"Extra\" dataType=\"Byte\" length=\"1\" position=\"12\" />");
            System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart", "ShortReplyHartDevice.xml"), xml);
            HartDataSource dataSource = HartTestSetup.DataSource<HartDataSource>(_Channel, "ShortReplyHartDevice.xml");
            ItemCollection items = new ItemCollection();
            items.Add(new Item("Extra"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            dataSource.Read(new OperationContext(), items, out values, out diagnostics);

            Assert.Null(values["Extra"].Value);
        }

        [Fact]
        public void AnExpressionNameMissingFromTheExtensionReplyGivesNoResult()
        {
            HartCommand command = _DataSource.HartConfiguration.GetCommandByName("ReadLoopCurrent");

            Assert.Null(command.RunExpression("Unlisted"));
        }

        [Fact]
        public void EveryOperandOfANestedExpressionIsADependency()
        {
            HartCommand command = _DataSource.HartConfiguration.GetCommandByName("ReadLoopCurrent");

            Assert.Equal(new[] { "ExpansionCode", "ManufacturerCode", "DeviceTypeCode" },
                command.GetDependyParameterNameCollection("IdentityFlag").Cast<Item>().Select(i => i.Name));
        }

        [Fact]
        public void ModbusOverHartRegistersAreWrittenAndReadWithCommand170()
        {
            IHartDeviceConfiguration configuration = _DataSource.HartConfiguration;
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            StatusCode status = _DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(configuration.GetDataItemDefinition("Span"), 70000u), out itemResult, out diagnosticInfo);
            Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

            ModbusOverHartItemValueResult result;
            status = _DataSource.Read(new OperationContext(), new ModbusOverHartItem(configuration.GetDataItemDefinition("Span")), out result, out diagnosticInfo);

            Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
            Assert.Equal(new byte[] { 0x00, 0x01, 0x11, 0x70 }, (byte[])result.Value);
        }

        [Fact]
        public void AnArithmeticOperandPastTheSecondByteIsRead()
        {
            // Span 0x00C80005 reversed is 05 00 C8 00: byte 2 is 200, the low byte of its first
            // register, and it is added to 1.
            string xml = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart", "TestHartDevice.xml"))
                .Replace("</configurationElementTypeSection>",
                    "<add typeof=\"type\" name=\"arithmetic\" type=\"SOLRELIO.HART.ArithmeticExpressionCommandDefinition, DPI.Hart\" />" +
                    "<add typeof=\"type\" name=\"add\" type=\"SOLRELIO.Definitions.AddExprDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"operand\" type=\"SOLRELIO.Definitions.OperandExpressionDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"constant\" type=\"SOLRELIO.Definitions.ConstantExprDefinition, DPI\" /></configurationElementTypeSection>")
                .Replace("</modbusSection>",
                    "<add typeof=\"arithmetic\" name=\"SpanSum\"><add typeof=\"add\" name=\"Sum\"><add typeof=\"operand\" name=\"SpanByte\" register=\"Span\" index=\"2\" length=\"1\" type=\"Byte\" />" +
                    "<add typeof=\"constant\" name=\"One\" constantValue=\"1\" /></add></add></modbusSection>")
                .Replace("</readCommandSection>", "<add typeof=\"type\" name=\"ArithmeticExpressionReadCommand\" type=\"SOLRELIO.HART.ArithmeticExpressionReadCommand, DPI.Hart\" /></readCommandSection>")
                .Replace("</deviceToHostConverterSection>", "<add typeof=\"type\" name=\"Byte\" type=\"SOLRELIO.HART.DeviceToHostByteConverter, DPI.Hart\" /></deviceToHostConverterSection>");
            System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart", "ArithmeticHartDevice.xml"), xml);
            HartDataSource dataSource = HartTestSetup.DataSource<HartDataSource>(_Channel, "ArithmeticHartDevice.xml");
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), new ModbusOverHartItemValue(dataSource.HartConfiguration.GetDataItemDefinition("Span"), 0x00C80005u), out itemResult, out diagnosticInfo)));

            Assert.Equal(201, Convert.ToInt32(ReadThroughCommand(dataSource, "ArithmeticExpressionReadCommand", "SpanSum")));
        }

        [Fact]
        public void ABitStateItemWithNoStateHoldingReadsAsItsDefaultState()
        {
            // 600 leaves bit 15 clear, so the Top state does not hold.
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            Assert.True(StatusCode.IsGood(_DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(_DataSource.HartConfiguration.GetDataItemDefinition("Setpoint"), 600), out itemResult, out diagnosticInfo)));

            Assert.Equal("Middle", ReadThroughCommand(_DataSource, "BitStateItemReadCommand", "SetpointState"));
        }

        [Fact]
        public void ABatchBitWriteGoesOnPastAnItemWithNoBitDefinition()
        {
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            Assert.True(StatusCode.IsGood(_DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(_DataSource.HartConfiguration.GetDataItemDefinition("Setpoint"), 0x250), out itemResult, out diagnosticInfo)));

            // Setpoint is a register, not a bit: it gets a Bad result and SetpointBit3 is still set.
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("Setpoint")) { Value = true });
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("SetpointBit3")) { Value = true });
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            new BitwiseIndexReadCommand(_DataSource).Write(new OperationContext(), itemsToWrite, out results, out diagnostics);

            Assert.Equal(new[] { false, true }, results.Cast<ItemResult>().Select(r => StatusCode.IsGood(r.StatusCode)));
            ModbusOverHartItemValueResult register;
            Assert.True(StatusCode.IsGood(_DataSource.Read(new OperationContext(), new ModbusOverHartItem(_DataSource.HartConfiguration.GetDataItemDefinition("Setpoint")), out register, out diagnosticInfo)));
            Assert.Equal(new byte[] { 0x02, 0x58 }, (byte[])register.Value);
        }

        [Fact]
        public void AnOddLengthTextIsWrittenWithThePadAfterItsLastCharacter()
        {
            IHartDeviceConfiguration configuration = _DataSource.HartConfiguration;
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            StatusCode status = _DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(configuration.GetDataItemDefinition("Label"), "ABC"), out itemResult, out diagnosticInfo);
            Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

            ModbusOverHartItemValueResult result;
            status = _DataSource.Read(new OperationContext(), new ModbusOverHartItem(configuration.GetDataItemDefinition("Label")), out result, out diagnosticInfo);
            Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
            Assert.Equal("ABC ", System.Text.Encoding.ASCII.GetString((byte[])result.Value));
        }

        [Fact]
        public void APercentOfARangeIsWrittenAsItsCountInTheRange()
        {
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("Opening")) { Value = 50 });
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
            StatusCode status = _DataSource.Write(new OperationContext(), itemsToWrite, ref results, ref diagnostics);
            Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

            // 50 % of 200..1000 is the count 600, the count that reads back as 50 %.
            ModbusOverHartItemValueResult register;
            DiagnosticInfo diagnosticInfo;
            status = _DataSource.Read(new OperationContext(), new ModbusOverHartItem(_DataSource.HartConfiguration.GetDataItemDefinition("Setpoint")), out register, out diagnosticInfo);
            Assert.True(StatusCode.IsGood(status), "read status " + status.Code.ToString("X"));
            Assert.Equal(new byte[] { 0x02, 0x58 }, (byte[])register.Value);
        }
    }
}
