using System;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.FF;
using Xunit;

namespace DPI.FF.Tests
{
    /// <summary>
    /// The FF frame header, a Modbus exception reply through RESERVED_A, and a device that is not
    /// on the link.
    /// </summary>
    public class FrameAndErrorTests
    {
        [Fact]
        public void FrameHeaderCarriesSubIndexLittleEndianAndIndexBigEndian()
        {
            FFFrame frame = new FFFrame(0x0510, 3) { Data = new byte[] { 0xAA, 0xBB } };
            byte[] packed = frame.Pack();
            // Sub-index 3 is packed as 03 00 (little-endian) and index 0x0510 as 05 10
            // (big-endian), then four zero bytes, then the data.
            Assert.Equal(new byte[] { 0x03, 0x00, 0x05, 0x10, 0, 0, 0, 0, 0xAA, 0xBB }, packed);

            FFFrame unpacked = FFFrame.Unpack(packed);
            Assert.Equal((ushort)0x0510, unpacked.Index);
            Assert.Equal(3, unpacked.SubIndex);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, unpacked.Data);
            // A frame without Data packs to null.
            Assert.Null(new FFFrame(1, 0).Pack());
        }

        [Fact]
        public void ModbusExceptionReplyIsBadButTheLinkStaysUp()
        {
            FFDataSource dataSource = FFDataSourceTests.Connect();
            // 0xFFFF does not fit a short, hence unchecked; as a short it is -1.
            ModbusOverFFFrame request = new ModbusOverFFFrame { SlaveAddress = 1, FunctionCode = 3, Address = unchecked((short)0xFFFF), Quantity = 2 };
            ModbusOverFFFrame response;
            DiagnosticInfo diagnosticInfo;

            StatusCode status = dataSource.Read(new OperationContext(), request, out response, out diagnosticInfo);

            Assert.False(StatusCode.IsGood(status));
            Assert.True(response.IsErrorFrame);
            // 0x83 is function 3 with the exception bit 0x80 set; exception code 2 is "illegal
            // data address".
            Assert.Equal((byte)0x83, response.FunctionCode);
            Assert.Equal((byte)2, response.ErrorCode);
            // A Modbus exception is still an answer from the device, so the communication status
            // stays 0.
            Assert.Equal(0, dataSource.GetCommunicationStatus());
        }

        [Fact]
        public void DeviceMissingFromTheLinkFailsAndMarksCommunicationError()
        {
            FFDataSourceTests.Init();
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.ni.ff";
            // No device answers on this port and address.
            properties["PORT"] = "interface0-9";
            properties["FFDEVICEID"] = "000000 0000 NOTHERE";
            properties["ADDRESS"] = "31";
            properties["MODBUSSLAVEADDRESS"] = "1";
            FFDataSource dataSource = new FFDataSource(properties);
            dataSource.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", "TestFFDevice.xml");
            dataSource.Initialize();

            ModbusOverFFFrame request = new ModbusOverFFFrame { SlaveAddress = 1, FunctionCode = 3, Address = 100, Quantity = 1 };
            ModbusOverFFFrame response;
            DiagnosticInfo diagnosticInfo;
            // No retries, so the failure comes back at once.
            StatusCode status = dataSource.Read(new OperationContext { NumberOfRetry = 0 }, request, out response, out diagnosticInfo);

            Assert.False(StatusCode.IsGood(status));
            Assert.Null(response);
            // 1 marks a communication error, unlike the exception reply above.
            Assert.Equal(1, dataSource.GetCommunicationStatus());
        }

        [Fact]
        public void ParameterMissingFromTheDeviceIsBadNotThePreviousParameter()
        {
            FFDataSource dataSource = FFDataSourceTests.Connect();
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            ItemCollection present = new ItemCollection();
            present.Add(new Item("VA_ActuatorState"));
            // A good read comes first, so the missing parameter must fail on its own and not
            // return this one's result.
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), present, out values, out diagnostics)));

            ItemCollection missing = new ItemCollection();
            missing.Add(new Item("VA_ValveDiagnostics"));
            Assert.False(StatusCode.IsGood(dataSource.Read(new OperationContext { NumberOfRetry = 0 }, missing, out values, out diagnostics)));
        }
    }
}
