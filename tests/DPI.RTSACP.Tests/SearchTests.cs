using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRINENOR.RTSACP;
using RTSACPSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.RTSACP.XML;
using Xunit;

namespace DPI.RTSACP.Tests
{
    /// <summary>
    /// Device search over Bluetooth: version check, session, memory clone of the actuator's tables into the
    /// register mapping, identification from the device registry. Needs MONO_IOMAP=all (the clone's paths use '\').
    /// </summary>
    public class SearchTests : IDisposable
    {
        private readonly RtsAcpSlave _Slave = TestSetup.Slave();

        public void Dispose()
        {
            _Slave.Dispose();
        }

        [Fact]
        public void BluetoothSearchClonesTheMemoryAndIdentifiesTheActuator()
        {
            foreach (int start in new[] { 2002, 3002, 4002, 5002 })
            {
                _Slave.SetBytes(start, new byte[510 * 2]);
            }
            _Slave.SetBytes(7000, new byte[15 * 2]);
            _Slave.SetBytes(8001, new byte[53 * 2]);
            _Slave.SetBytes(8500, new byte[37 * 2]);
            _Slave.SetRegister(4002, 0x0101);
            _Slave.SetRegister(4003, 0x0202);
            _Slave.SetRegister(2003, unchecked((ushort)-100));
            _Slave.SetRegister(3002, 1000);
            _Slave.SetRegister(3003, 100);

            VARTSACPBluetoothDeviceFinder finder = new VARTSACPBluetoothDeviceFinder();
            finder.Initialize(TestSetup.BluetoothProperties("3", "ABC123"));
            finder.Find();

            DeviceIdentity device = finder.GetDeviceList().Single();
            Assert.Equal("RTSACPActuator", device.DeviceModel);
            Assert.Equal("A1234567890", device.DeviceTag);

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "RTS", "RegisterMapping", "RegisterMapping.xml");
            RegisterMapping mapping;
            using (FileStream stream = File.OpenRead(file))
            {
                mapping = (RegisterMapping)new XmlSerializer(typeof(RegisterMapping)).Deserialize(stream);
            }
            RegisterMappingParameter setpoint = mapping.Parameters.Single(p => p.Name == "Setpoint");
            RegisterMappingParameter speed = mapping.Parameters.Single(p => p.Name == "Speed");
            Assert.Equal("%", setpoint.Unit);
            Assert.Equal("1000", setpoint.MaxValue);
            Assert.Equal("rpm", speed.Unit);
            Assert.Equal("0.0", speed.FormatString);
            Assert.Equal("-10", speed.MinValue);
            Assert.Equal("10", speed.MaxValue);
        }

        [Fact]
        public void SerialFinderListsAnActuatorWhoseNumberCannotBeRead()
        {
            foreach (int start in new[] { 2002, 3002, 4002, 5002, 7000, 8001, 8500 })
            {
                _Slave.SetBytes(start, new byte[510 * 2]);
            }

            // The serial finder's poll, here over the Bluetooth stand-in; the shipped register map has no
            // actuator number, so the default tag is given and the poll stays good.
            VARTSACPDeviceFinder finder = new VARTSACPDeviceFinder();
            finder.Initialize(TestSetup.BluetoothProperties("3", "ABC123"));
            finder.Find();

            Assert.Empty(finder.ErrorCollection);
            Assert.Equal("RTS", finder.GetDeviceList().Single().DeviceTag);
        }

        [Fact]
        public void PollThatThrowsAfterAGoodReadIsReportedAsAnError()
        {
            // A protocol version that is no dotted number cannot be parsed once the read has succeeded.
            _Slave.ProtocolVersion = "V2.0";
            VARTSACPDeviceFinder finder = new VARTSACPDeviceFinder();
            finder.Initialize(TestSetup.BluetoothProperties("3", "ABC123"));
            finder.Find();

            Assert.Equal(StatusCode.DeviceRegisterMapReadingNotWorking.Code, finder.ErrorCollection.Single().StatusCode.Code);
        }

        [Fact]
        public void StoppedSearchIsNoLongerInProgress()
        {
            VARTSACPBluetoothDeviceFinder finder = new VARTSACPBluetoothDeviceFinder();
            finder.Initialize(TestSetup.BluetoothProperties("3", "ABC123"));
            finder.Stop();
            Assert.False(finder.IsInProgress());
        }
    }
}
