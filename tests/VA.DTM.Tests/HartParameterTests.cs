using System;
using System.Collections.Generic;
using SOLRELIO.Application;
using SOLRELIO.HartDTM;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The HART DTM's extended (wireless) parameters: the protocol chosen from the bus categories
    /// and the polling address range and addressing mode kept in the parameter XML.
    /// </summary>
    public class HartParameterTests
    {
        private const string WirelessBusCategory = "74D29D22-F752-40EF-A747-ACA72C791155";

        private const string ParameterXml =
            "<FDT xmlns=\"urn:fdt:hart-parameter\" xmlns:fdt=\"urn:fdt:datatypes\"><DtmDevice><fdt:DtmVariables>" +
            "<fdt:DtmVariable name=\"FdtHartExtension\"><fdt:DtmVariable name=\"pollingAddressRange\"><fdt:Variant>" +
            "<fdt:EnumeratorVariable><fdt:Variable><fdt:EnumeratorEntry index=\"1\" name=\"0 to 63\"/></fdt:Variable></fdt:EnumeratorVariable>" +
            "</fdt:Variant></fdt:DtmVariable><fdt:DtmVariable name=\"addressingMode\"><fdt:Variant>" +
            "<fdt:EnumeratorVariable><fdt:Variable><fdt:EnumeratorEntry index=\"2\" name=\"longTag\"/></fdt:Variable></fdt:EnumeratorVariable>" +
            "</fdt:Variant></fdt:DtmVariable></fdt:DtmVariable></fdt:DtmVariables></DtmDevice></FDT>";

        private class HartDeviceDtm : HartDeviceDTMBase
        {
            public HartDeviceDtm() : base("LorsaVan HART", "LorsaVan.HartDtm")
            {
            }

            public string SupportedProtocolID(Dictionary<string, string> busCategories)
            {
                return GetSupportedProtocolID(busCategories);
            }
        }

        [Fact]
        public void TheWirelessBusCategoryChoosesTheWirelessProtocol()
        {
            HartDeviceDtm dtm = new HartDeviceDtm();

            Assert.Equal(WirelessBusCategory, dtm.SupportedProtocolID(new Dictionary<string, string> { { "HART_Wireless", WirelessBusCategory } }));
            Assert.Equal("036D1498-387B-11D4-86E1-00E0987270B9", dtm.SupportedProtocolID(new Dictionary<string, string> { { "HART", "036D1498-387B-11D4-86E1-00E0987270B9" } }));
        }

        /// <summary>A parameter holding ParameterXml, with its extended variable list read.</summary>
        private static HartDTMParameter LoadedParameter()
        {
            HartDTMParameter parameter = new HartDTMParameter(App.Path + System.IO.Path.DirectorySeparatorChar, 1, null);
            Assert.True(parameter.LoadXml(ParameterXml));
            parameter.UpdateHartExtendedVariableList();
            return parameter;
        }

        [Fact]
        public void APollingAddressRangeThatIsNoMemberLeavesIndexAndNameAsTheyWere()
        {
            HartDTMParameter parameter = LoadedParameter();

            parameter.PollingAddressRange = "0 to 15";

            Assert.Equal("1", parameter.PollingAddressRange);
            Assert.Contains("index=\"1\" name=\"0 to 63\"", parameter.Build());

            parameter.PollingAddressRange = "0";
            Assert.Contains("index=\"0\" name=\"0 to 15\"", parameter.Build());
        }

        [Fact]
        public void AnAddressingModeThatIsNoMemberLeavesIndexAndNameAsTheyWere()
        {
            HartDTMParameter parameter = LoadedParameter();

            parameter.AddressingMode = "long tag";

            Assert.Equal("2", parameter.AddressingMode);
            Assert.Contains("index=\"2\" name=\"longTag\"", parameter.Build());

            parameter.AddressingMode = "3";
            Assert.Contains("index=\"3\" name=\"longAddress\"", parameter.Build());
        }
    }
}
