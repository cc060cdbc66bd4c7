using System.Globalization;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// A device that exposes its formatter set-up.
    /// </summary>
    public class FormattingDevice : ClientFDADevice
    {
        public FormattingDevice(MemoryDataSource source)
            : base(source)
        {
        }

        public void LoadFormatters()
        {
            InitializeFormatters();
        }
    }

    /// <summary>
    /// Localization from Languages/en-US/Application.lang, the value formatters the FDA
    /// names, and parameter packing.
    /// </summary>
    public class LocalizationTests
    {
        [Fact]
        public void ShippedLanguageFileServesStringsAndUnknownCultureFallsBackToEnglish()
        {
            // SetCurrentUICulture(string) and the LanguageChange handler can show a WPF message
            // box, so under Mono the culture is set through the overload without one.
            ResourceProvider provider = new ResourceProvider();
            provider.SetCurrentUICulture("en-US", string.Empty);
            Assert.Equal("Even", provider.GetString("res_Even"));
            Assert.Equal("res_NoSuchKey", provider.GetString("res_NoSuchKey"));

            // A culture without a file falls back to English.
            provider.SetCurrentUICulture("xx-XX", string.Empty);
            Assert.Equal("en-US", provider.GetCurrentUICulture());
            Assert.Equal("User Level 1", provider.GetString("res_UserLevel1"));
        }

        [Fact]
        public void ShippedDeviceLanguageFileServesTheLabelsOfItsFda()
        {
            // As a device load does: the device's own provider is set to the culture and the
            // device model, and variable labels are looked up through it.
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Identity = new DeviceIdentity() { DeviceCode = 352, DeviceModel = "ModbusActuator", DeviceName = "ModbusActuator" };
                FormattingDevice device = new FormattingDevice(source);
                device.FDADeviceConfigurationPath = @"Devices\ModbusActuator\FDA.xml";
                device.InitializeDeviceConfiguration();
                device.ResourceProvider.SetCurrentUICulture("en-US", source.Identity.DeviceModel);

                // res_TorqueClass is in the device file only, not in Application.lang.
                Assert.Equal("Torque Class", device.GetLabelForItem("TorqueClass"));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void FdaFormattersFormatValues()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Identity = new DeviceIdentity() { DeviceCode = 0, DeviceModel = "Generic", DeviceName = "Generic" };
                FormattingDevice device = new FormattingDevice(source);
                device.FDADeviceConfigurationPath = @"Devices\Generic\FDA.xml";
                device.InitializeDeviceConfiguration();
                device.LoadFormatters();

                Assert.Equal("12.35", device.GetFormatter("Float").Format(12.3456f, "0.00"));
                Assert.Equal("0xFF", device.GetFormatter("Hexa").Format(255, null));
                // An unknown formatter name falls back to the generic one.
                Assert.Equal("abc", device.GetFormatter("NoSuchFormatter").Format("abc", null));
            }
            finally
            {
                source.Dispose();
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ParametersPackBigEndianAndUnpackBack()
        {
            Parameter int16 = new Parameter("A", "Int16", 2) { Value = -2 };
            Assert.Equal(new byte[] { 0xFF, 0xFE }, int16.Pack());
            int16.Unpack(new byte[] { 0x01, 0x02 });
            Assert.Equal((short)0x0102, int16.Value);

            Parameter single = new Parameter("B", "Float", 4) { Value = 1.5f };
            byte[] packed = single.Pack();
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0x00, 0x00 }, packed);
            single.Unpack(packed);
            Assert.Equal(1.5f, single.Value);

            Parameter text = new Parameter("C", "String", 6) { Value = "TAG" };
            Assert.Equal(new byte[] { 0x54, 0x41, 0x47, 0, 0, 0 }, text.Pack());
            text.Unpack(new byte[] { 0x20, 0x54, 0x41, 0x47, 0, 0 });
            Assert.Equal("TAG", text.Value);

            // A UInt32 value that does not parse packs as zeros.
            Parameter unsigned = new Parameter("D", "UInt32", 4) { Value = "x" };
            Assert.Equal(new byte[4], unsigned.Pack());
        }

        [Fact]
        public void ParametersPackTheLowBytesAndUnpackUnsignedValuesAndHighBits()
        {
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, new Parameter("A", "Int24", 3) { Value = 0x123456 }.Pack());
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, new Parameter("B", "UInt64", 3) { Value = 0x123456 }.Pack());
            Assert.Equal(new byte[] { 0x54, 0x41 }, new Parameter("C", "String", 2) { Value = "TAG" }.Pack());

            Parameter unsigned = new Parameter("D", "UInt8", 1);
            unsigned.Unpack(new byte[] { 200 });
            Assert.Equal(200, System.Convert.ToInt32(unsigned.Value));

            Parameter bit = new Parameter("E", "Bit", 2) { BitPosition = 9 };
            bit.Unpack(new byte[] { 0x02, 0x00 });
            Assert.Equal(true, bit.Value);
        }

        [Fact]
        public void AnAsciiParameterUnpacksToTheTextOfItsEvenBytes()
        {
            Parameter ascii = new Parameter("F", "Ascii", 6);
            ascii.Unpack(new byte[] { 0x54, 0, 0x41, 0, 0x47, 0 });
            Assert.Equal("TAG", ascii.Value);
        }

        [Fact]
        public void HartDatesReadMonthFirstAndTextThatIsNoNumberIsNoMicroseconds()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Identity = new DeviceIdentity() { DeviceCode = 0, DeviceModel = "Generic", ProtocolType = "HART" };
                DateFormatter dates = new DateFormatter() { Device = new FormattingDevice(source) };
                Assert.Equal("2021-03-25", dates.Format("03/25/2021", "yyyy-MM-dd"));
                Assert.Equal("2021-03-05", dates.Format("03/05/2021", "yyyy-MM-dd"));

                Assert.Null(new MicroSecFormatter().Format("Closed", "0"));
            }
            finally
            {
                source.Dispose();
            }
        }
    }
}
