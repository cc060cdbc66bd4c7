using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.FF;
using Xunit;

namespace DPI.FF.Tests
{
    /// <summary>
    /// FFDataSource over the NI-FBUS channel and the nifb stand-in (stubs/nifb): one device at
    /// node 20 whose transducer block answers Modbus RTU requests written to RESERVED_A.
    /// </summary>
    public class FFDataSourceTests
    {
        internal static void Init()
        {
        }

        static FFDataSourceTests()
        {
            // Input registers cannot be written over Modbus: the stand-in loads them at start.
            string init = Path.Combine(Path.GetTempPath(), "nifb-ff-tests.txt");
            File.WriteAllText(init, "input 10 65531\ndiscrete 3 1\nholding 0 361\nholding 200 11\nholding 201 22\nholding 202 33\nholding 203 44\n");
            Environment.SetEnvironmentVariable("NIFB_STUB_MODBUS_INIT", init);
            Environment.SetEnvironmentVariable("FF770_STUB_MODBUS_INIT", init);
        }

        internal static FFDataSource Connect(string configuration = "TestFFDevice.xml")
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.ni.ff";
            properties["PORT"] = "interface0-0";
            properties["FFDEVICEID"] = "564100 0001 VAFF0001";
            properties["ADDRESS"] = "20";
            properties["MODBUSSLAVEADDRESS"] = "1";
            FFDataSource dataSource = new FFDataSource(properties);
            dataSource.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", configuration);
            dataSource.Initialize();
            Assert.NotNull(dataSource.Channel);
            return dataSource;
        }

        private static ModbusOverFFItemValue Value(FFDataSource dataSource, string name, object value)
        {
            return new ModbusOverFFItemValue(dataSource.FFDeviceConfiguration.GetDataItemDefinition(name), value);
        }

        private static ItemValueResultCollection ReadRegisters(FFDataSource dataSource, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
                items.Add(new Item(name));
            var map = dataSource.GetReadCommandItemsMap(items);
            ModbusOverFFItemCollection registers = dataSource.GetModbusRegisters(map);
            ModbusOverFFItemValueResultCollection raw;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), registers, out raw, out diagnostics)));

            // each read command converts the register results of its own items
            ItemValueResultCollection values = new ItemValueResultCollection();
            foreach (var pair in map)
            {
                IModbusOverFFReadCommand command = dataSource.GetReadCommand(pair.Key);
                command.SetReadResult(raw, diagnostics);
                ItemValueResultCollection commandValues;
                Assert.True(StatusCode.IsGood(command.Read(new OperationContext(), pair.Value, out commandValues, out diagnostics)));
                foreach (ItemValueResult value in commandValues)
                    values.Add(value);
            }
            return values;
        }

        [Fact]
        public void WritesAndReadsModbusRegistersOfSeveralKinds()
        {
            FFDataSource dataSource = Connect();
            // one channel per connection: a second data source gets the registered channel
            Assert.Same(dataSource.Channel, Connect().Channel);
            ModbusOverFFItemResultCollection results;
            DiagnosticInfoCollection diagnostics;

            ModbusOverFFItemValueCollection registers = new ModbusOverFFItemValueCollection();
            registers.Add(Value(dataSource, "VA_TagCounter", 4660));
            registers.Add(Value(dataSource, "VA_OperationCount", 123456789u));
            registers.Add(Value(dataSource, "VA_Position", 12.5f));
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), registers, out results, out diagnostics)));
            ModbusOverFFItemResult coil;
            DiagnosticInfo diagnostic;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), Value(dataSource, "VA_RemoteMode", 1), out coil, out diagnostic)));

            ItemValueResultCollection values = ReadRegisters(dataSource, "VA_TagCounter", "VA_OperationCount", "VA_Position", "VA_Temperature", "VA_RemoteMode");
            Assert.Equal(4660, Convert.ToInt32(values["VA_TagCounter"].Value));
            Assert.Equal(123456789L, Convert.ToInt64(values["VA_OperationCount"].Value));
            Assert.Equal(12.5f, Convert.ToSingle(values["VA_Position"].Value));
            Assert.Equal(-5, Convert.ToInt32(values["VA_Temperature"].Value));
            Assert.True(Convert.ToBoolean(values["VA_RemoteMode"].Value));
        }

        [Fact]
        public void OperandsPastTheSecondByteAreReadByTheArithmeticAndVariableStateCommands()
        {
            // Registers 200-201 (11, 22) reversed are 22, 0, 11, 0: byte 2 is 11, the low byte of
            // register 200; it is added to 1 and compared against 10.
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", "TestFFDevice.xml"))
                .Replace("</configurationElementTypeSection>",
                    "<add typeof=\"type\" name=\"logical\" type=\"SOLRELIO.FF.LogicalExpressionCommandDefinition, DPI.FF\" />" +
                    "<add typeof=\"type\" name=\"variableReadState\" type=\"SOLRELIO.FF.VariableReadStateCommandDefinition, DPI.FF\" />" +
                    "<add typeof=\"type\" name=\"stateItem\" type=\"SOLRELIO.Common.StateItemDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"greaterThan\" type=\"SOLRELIO.Definitions.GreaterThanExprDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"add\" type=\"SOLRELIO.Definitions.AddExprDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"operand\" type=\"SOLRELIO.Definitions.OperandExpressionDefinition, DPI\" />" +
                    "<add typeof=\"type\" name=\"constant\" type=\"SOLRELIO.Definitions.ConstantExprDefinition, DPI\" /></configurationElementTypeSection>")
                .Replace("</modbusSection>",
                    "<add typeof=\"modbusOverFF\" name=\"VA_Block200\" address=\"200\" location=\"HoldingRegister\" length=\"4\" dataType=\"UInt32\" />" +
                    "<add typeof=\"logical\" name=\"VA_BlockSum\" readCommand=\"ArithmeticExpressionReadCommand\"><add typeof=\"add\" name=\"Sum\">" +
                    "<add typeof=\"operand\" name=\"BlockByte\" register=\"VA_Block200\" index=\"2\" length=\"1\" type=\"Byte\" /><add typeof=\"constant\" name=\"One\" constantValue=\"1\" /></add></add>" +
                    "<add typeof=\"variableReadState\" name=\"VA_BlockState\"><add typeof=\"stateItem\" name=\"High\" value=\"High\"><add typeof=\"greaterThan\" name=\"BlockHigh\">" +
                    "<add typeof=\"operand\" name=\"BlockByte\" register=\"VA_Block200\" index=\"2\" length=\"1\" type=\"Byte\" /><add typeof=\"constant\" name=\"Limit\" constantValue=\"10\" /></add></add></add></modbusSection>")
                .Replace("</readCommandSection>",
                    "<add typeof=\"type\" name=\"ArithmeticExpressionReadCommand\" type=\"SOLRELIO.FF.ArithmeticExpressionReadCommand, DPI.FF\" />" +
                    "<add typeof=\"type\" name=\"VariableReadStateCommand\" type=\"SOLRELIO.FF.VariableReadStateCommand, DPI.FF\" /></readCommandSection>")
                .Replace("</deviceToHostConverterSection>", "<add typeof=\"type\" name=\"Byte\" type=\"SOLRELIO.FF.DeviceToHostByteConverter, DPI.FF\" /></deviceToHostConverterSection>");
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", "OperandFFDevice.xml"), xml);

            ItemValueResultCollection values = ReadRegisters(Connect("OperandFFDevice.xml"), "VA_BlockSum", "VA_BlockState");
            Assert.Equal(12, Convert.ToInt32(values["VA_BlockSum"].Value));
            Assert.Equal("High", values["VA_BlockState"].Value);
        }

        [Fact]
        public void ABitStateItemWithNoStateHoldingReadsAsItsDefaultState()
        {
            // Register 10 is 65531, whose bit 2 is clear, so the Alarm state does not hold.
            Assert.Equal("Normal", ReadRegisters(Connect(), "VA_TemperatureState")["VA_TemperatureState"].Value);
        }

        [Theory]
        [InlineData("1.19", "FFV2_2.xml")]
        [InlineData("4.1", "FFV2_5.xml")]
        [InlineData("2.0.19", "FFV2_3.xml")]
        public void TheParameterSetVersionPicksTheConfigurationFile(string version, string file)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ff-versions");
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "FFV0.xml", "FFV2_2.xml", "FFV2_3.xml", "FFV2_4.xml", "FFV2_5.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", "TestFFDevice.xml"), Path.Combine(folder, name), true);
            // no device ID: the channel connects without going to the bus
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.ni.ff";
            properties["PORT"] = "versions-" + version;
            properties["SOFTWAREVERSIONID"] = "32771";
            properties["PARAMETERSETVERSION"] = version;
            FFDataSource dataSource = new FFDataSource(properties);
            dataSource.ConfigurationPath = Path.Combine(folder, "FFV0.xml");
            dataSource.Initialize();
            Assert.Equal(file, Path.GetFileName(dataSource.ConfigurationPath));
        }

        [Fact]
        public void ReadsAndWritesFFParametersThroughCommands()
        {
            FFDataSource dataSource = Connect();

            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("VA_Setpoint")) { Value = 42.5f });
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("VA_Strategy")) { Value = 4660 });
            ItemResultCollection writeResults;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), itemsToWrite, out writeResults, out diagnostics)));

            NationalInstruments.FieldBus.Vfd vfd = ((NIFFChannelMaster)dataSource.Channel).NIVfd;
            NationalInstruments.FieldBus.ParameterHandler.SimpleVarParameter setpoint = (NationalInstruments.FieldBus.ParameterHandler.SimpleVarParameter)vfd.ReadParameterByIndex(1211);
            Assert.Equal(42.5f, (float)setpoint.Element.Value);
            NationalInstruments.FieldBus.ParameterHandler.SimpleVarParameter strategy = (NationalInstruments.FieldBus.ParameterHandler.SimpleVarParameter)vfd.ReadParameterByIndex(1203);
            Assert.Equal(4660, strategy.Element.Value);

            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(new Item("VA_ActuatorState"));
            itemsToRead.Add(new Item("VA_TorqueState"));
            ItemValueResultCollection values;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), itemsToRead, out values, out diagnostics)));
            Assert.Equal(2, Convert.ToInt32(values["VA_ActuatorState"].Value));
            Assert.Equal(0, Convert.ToInt32(values["VA_TorqueState"].Value));
        }

        [Fact]
        public void BitsAboveTheFirstByteOfABitStringAreRead()
        {
            FFDataSource dataSource = Connect();
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("VA_Strategy")) { Value = 0x1234 });
            ItemResultCollection writeResults;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), itemsToWrite, out writeResults, out diagnostics)));

            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(new Item("VA_StrategyBit8"));
            itemsToRead.Add(new Item("VA_StrategyBit9"));
            ItemValueResultCollection values;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), itemsToRead, out values, out diagnostics)));
            Assert.Equal(false, values["VA_StrategyBit8"].Value);
            Assert.Equal(true, values["VA_StrategyBit9"].Value);
        }

        [Fact]
        public void ReadCommandsTakeSimpleVariableAndRecordValues()
        {
            FFDataSource dataSource = Connect();
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(new ItemValue(new ItemIdentifier("VA_Setpoint")) { Value = 33.5f });
            ItemResultCollection writeResults;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), itemsToWrite, out writeResults, out diagnostics)));

            // a simple variable comes back as one value, a record as one value per element
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(new Item("VA_SetpointRead"));
            itemsToRead.Add(new Item("VA_PrimaryStatus"));
            itemsToRead.Add(new Item("VA_PrimaryValue"));
            ItemValueResultCollection values;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), itemsToRead, out values, out diagnostics)));
            Assert.Equal(33.5f, Convert.ToSingle(values["VA_SetpointRead"].Value));
            Assert.Equal(0x80, Convert.ToInt32(values["VA_PrimaryStatus"].Value));
            Assert.Equal(50f, Convert.ToSingle(values["VA_PrimaryValue"].Value));
        }
    }
}
