using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.FF;
using Xunit;

namespace DPI.FF.Tests
{
    /// <summary>
    /// The 770 USB interface channel over the Velledex.FoundationFieldbus stand-in.
    /// </summary>
    public class FF770Tests
    {
        /// <summary>A data source of the tests' FF device over the 770 channel on the given port.</summary>
        static FFDataSource DataSource770(string port, string deviceId, string address)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.velledex.ff";
            properties["PORT"] = port;
            properties["FFDEVICEID"] = deviceId;
            properties["ADDRESS"] = address;
            properties["MODBUSSLAVEADDRESS"] = "1";
            properties["ISPOWERMODEENABLED"] = "true";
            FFDataSource dataSource = new FFDataSource(properties);
            dataSource.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FF", "TestFFDevice.xml");
            dataSource.Initialize();
            return dataSource;
        }

        [Fact]
        public void ModbusRegistersRoundTripOverThe770Channel()
        {
            FFDataSourceTests.Init();
            FFDataSource dataSource = DataSource770("770", "564100 0001 VAFF0001", "20");
            Assert.NotNull(((FF770ChannelMaster)dataSource.Channel).Device);

            ModbusOverFFItemValueCollection registers = new ModbusOverFFItemValueCollection();
            registers.Add(new ModbusOverFFItemValue(dataSource.FFDeviceConfiguration.GetDataItemDefinition("VA_TagCounter"), 321));
            registers.Add(new ModbusOverFFItemValue(dataSource.FFDeviceConfiguration.GetDataItemDefinition("VA_OperationCount"), 70000u));
            ModbusOverFFItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), registers, out results, out diagnostics)));

            ModbusOverFFItemCollection items = new ModbusOverFFItemCollection();
            items.Add(new ModbusOverFFItem(dataSource.FFDeviceConfiguration.GetDataItemDefinition("VA_TagCounter")));
            items.Add(new ModbusOverFFItem(dataSource.FFDeviceConfiguration.GetDataItemDefinition("VA_OperationCount")));
            ItemValueResultCollection read;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), items, out read, out diagnostics)));
            Assert.Equal(new byte[] { 0x01, 0x41 }, (byte[])read["VA_TagCounter"].Value);
            Assert.Equal(new byte[] { 0x00, 0x01, 0x11, 0x70 }, (byte[])read["VA_OperationCount"].Value);
        }

        [Fact]
        public void AParameterOfNoBlockIsNotReadAfterAnEarlierRead()
        {
            FFDataSourceTests.Init();
            FFDataSource dataSource = DataSource770("770", "564100 0001 VAFF0001", "20");

            ItemCollection items = new ItemCollection();
            items.Add(new Item("VA_SetpointRead"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), items, out values, out diagnostics)));

            // no block of the device starts at directory index 1300
            items = new ItemCollection();
            items.Add(new Item("VA_MissingBlockValue"));
            Assert.False(StatusCode.IsGood(dataSource.Read(new OperationContext(), items, out values, out diagnostics)));
        }

        [Fact]
        public void OneOfTwoSourcesOfADeviceReleasingLeavesTheChannelToTheOther()
        {
            FFDataSourceTests.Init();
            // a port of its own, so the release does not touch the channel of the other cases
            FFDataSource first = DataSource770("772", "564100 0001 VAFF0001", "20");
            FFDataSource second = DataSource770("772", "564100 0001 VAFF0001", "20");
            Assert.Same(first.Channel, second.Channel);
            first.Channel.ReleaseChannel(first);

            ItemCollection items = new ItemCollection();
            items.Add(new Item("VA_SetpointRead"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(second.Read(new OperationContext(), items, out values, out diagnostics)));
            second.Channel.ReleaseChannel(second);
        }

        [Fact]
        public void ADeviceThatJoinsTheLiveListAfterConnectIsRead()
        {
            FFDataSourceTests.Init();
            Velledex.FoundationFieldbus.Fieldbus.Instance.StartServices();
            // The live device's VFDs under a second id, which comes onto the link only after the channel connects.
            Velledex.FoundationFieldbus.Device live = Velledex.FoundationFieldbus.Fieldbus.Instance.FindDeviceById("564100 0001 VAFF0001");
            Velledex.FoundationFieldbus.Device later = new Velledex.FoundationFieldbus.Device("564100 0001 VAFF0002", 21);
            later.Children.AddRange(live.Children);
            List<Velledex.FoundationFieldbus.Node> devices = Velledex.FoundationFieldbus.Fieldbus.Instance.Children[0].Children.Find(S => S.Children.Contains(live)).Children;
            // a port of its own, so the channel is not the one shared by the other cases
            FFDataSource dataSource = DataSource770("771", "564100 0001 VAFF0002", "21");
            Assert.Null(((FF770ChannelMaster)dataSource.Channel).Device);
            devices.Add(later);
            try
            {
                typeof(Velledex.FoundationFieldbus.LiveList).GetMethod("Raise", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Velledex.FoundationFieldbus.LiveList.Instance, new object[] { later, Velledex.FoundationFieldbus.ChangeType.Add });

                ItemCollection items = new ItemCollection();
                items.Add(new Item("VA_SetpointRead"));
                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), items, out values, out diagnostics)));
            }
            finally
            {
                devices.Remove(later);
            }
        }

        [Fact]
        public void ASingleParameterWriteOfAnUnhandledTypeIsNotReportedAsWritten()
        {
            // 8 header bytes, then the value
            Velledex.FoundationFieldbus.Parameter flag = new Velledex.FoundationFieldbus.Parameter("FLAG", Velledex.FoundationFieldbus.ParameterType.Boolean, false);
            Assert.True(new ParameterFrame(flag).WriteData(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 1 }));
            Assert.Equal(true, flag.ReadValue());

            Velledex.FoundationFieldbus.Parameter count = new Velledex.FoundationFieldbus.Parameter("COUNT", Velledex.FoundationFieldbus.ParameterType.Integer16, 3);
            Assert.False(new ParameterFrame(count).WriteData(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 7 }));
        }

        [Fact]
        public void DeviceSearchOverThe770FindsTheDeviceAndPowersTheSegment()
        {
            FFDataSourceTests.Init();
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.velledex.ff";
            properties["PORT"] = "770";
            properties["MODBUSSLAVEADDRESS"] = "1";
            properties["ISPOWERMODEENABLED"] = "true";
            properties["ADDRESSSET"] = "20";
            SOLRELIO.Network.IDeviceFinder finder = SOLRELIO.Network.ChannelFactory.GetDeviceFinder(properties);
            finder.ConnectionProperties = properties;
            finder.Find();

            DeviceIdentity found = Assert.Single(finder.GetDeviceList());
            Assert.Equal(20, found.Address);
            Assert.Equal("564100 0001 VAFF0001", found.FFDeviceID);
            Velledex.FoundationFieldbus.Segment segment = (Velledex.FoundationFieldbus.Segment)Velledex.FoundationFieldbus.Fieldbus.Instance.Children[0].Children[0];
            Assert.True(segment.IsPowerSegment());
        }

        [Fact]
        public void DeviceSearchOverThe770FindsTheDeviceOnALaterSegment()
        {
            FFDataSourceTests.Init();
            Velledex.FoundationFieldbus.Fieldbus.Instance.StartServices();
            // A first segment holding only another device, at address 5.
            Velledex.FoundationFieldbus.Segment first = new Velledex.FoundationFieldbus.Segment("770-0001-S0", 0x11);
            first.Children.Add(new Velledex.FoundationFieldbus.Device("564100 0001 OTHER0005", 5));
            List<Velledex.FoundationFieldbus.Node> segments = Velledex.FoundationFieldbus.Fieldbus.Instance.Children[0].Children;
            segments.Insert(0, first);
            try
            {
                NamedProperties properties = new NamedProperties();
                properties["CONNECTIONTYPE"] = "solrelio.velledex.ff";
                properties["PORT"] = "770";
                properties["MODBUSSLAVEADDRESS"] = "1";
                properties["ISPOWERMODEENABLED"] = "false";
                properties["ADDRESSSET"] = "20";
                SOLRELIO.Network.IDeviceFinder finder = SOLRELIO.Network.ChannelFactory.GetDeviceFinder(properties);
                finder.ConnectionProperties = properties;
                finder.Find();

                DeviceIdentity found = Assert.Single(finder.GetDeviceList());
                Assert.Equal("564100 0001 VAFF0001", found.FFDeviceID);
            }
            finally
            {
                segments.Remove(first);
            }
        }
    }
}
