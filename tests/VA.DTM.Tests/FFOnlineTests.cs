using System;
using FdtFrameStandIn;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using PRINENOR.DTM;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The DTM online for FF: it connects through the frame's FF communication DTM (connect,
    /// SM Identify, FMS Initiate), builds its device model from DeviceRegistry (solrelio.dtm.ff),
    /// validates the device and uploads and downloads its parameters by FMS index.
    /// </summary>
    public class FFOnlineTests
    {
        private const string DeviceTypeXml =
            "<FDT xmlns:fdt=\"urn:fdt:datatypes\" xmlns:fdtvers=\"urn:fdt:version\">" +
            "<fdt:DtmDeviceType dtmDevTypeID=\"LorsaVan FF\" manufacturerId=\"38\" deviceTypeId=\"300\" dtmDevTypeIDVersion=\"1\" classificationId=\"actuator\">" +
            "<fdt:VersionInformation name=\"FFActuator\" vendor=\"LorsaVan\" version=\"1.0\" date=\"2026-01-01\" descriptor=\"Valve actuator\"/>" +
            "<fdt:BusCategories><fdt:BusCategory busCategory=\"036D1691-387B-11D4-86E1-00E0987270B9\" busCategoryName=\"FOUNDATION Fieldbus H1\">" +
            "<fdt:CommunicationTypeEntry communicationType=\"required\"/></fdt:BusCategory></fdt:BusCategories>" +
            "<fdt:SupportedLanguages><fdt:LanguageId languageId=\"1033\"/></fdt:SupportedLanguages>" +
            "</fdt:DtmDeviceType></FDT>";

        [Fact]
        public void GoingOnline_ValidatesTheFFDevice_AndUploadAndDownloadGoByFmsIndex()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            SimulatedFFDevice device = new SimulatedFFDevice();
            // Identity record (index 1010): manufacturer, device type, device ID, software
            // version 300 (the FF actuator's device code), polling address; tag counter (1220).
            device.SetObject(1010, 0, new byte[] { 0x00, 0x00, 0x00, 0x26, 0x00, 0x05, 0x00, 0x00, 0x12, 0x34, 0x01, 0x2C, 0x14 });
            device.SetObject(1220, 0, new byte[] { 0x00, 0x07 });
            CommunicationDtm communication = new CommunicationDtm(device);
            DTMLorsaVan dtm = new DTMLorsaVan();
            ((UCOMIPersistStreamInit)dtm).InitNew();
            Assert.True(((IDtm)dtm).Environment("FV-201", frame));
            Assert.True(((IDtm)dtm).InitNew(DeviceTypeXml));
            Assert.True(((IDtm)dtm).Config("<FDT xmlns=\"urn:fdt:userinformation\"><FDTUserInformation projectName=\"Plant\" userName=\"tester\" userLevel=\"maintenance\"/></FDT>"));
            // Registered after Config and before SetCommunication, as the lifecycle tests do.
            frame.AddDtm("FV-201", dtm, "H1 Interface");
            // The default channel module gives the frame the actuator's position channel.
            Assert.Equal(1, ((IDtmChannel)dtm).GetChannels().Count);

            Assert.True(((IDtm)dtm).SetCommunication(communication));
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            // SetCommunication returns before the DTM is online, so the state is polled for up to
            // 10 s.
            while (dtm.DtmBase.DtmState != DTMState.Online && DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(DTMState.Online, dtm.DtmBase.DtmState);
            Assert.NotNull(dtm.DtmBase.OnlineDevice);
            Assert.Contains(communication.Transactions, t => t.Contains("SmIdentifyRequest"));
            Assert.Contains(communication.Transactions, t => t.Contains("FmsInitiateRequest"));
            // The channel's parameters name its object dictionary index on this connection.
            object channelName = "PrimaryVariable";
            string channelParameters = ((IDtmChannel)dtm).GetChannels().get_Item(ref channelName).GetChannelParameters(string.Empty, "036D1691-387B-11D4-86E1-00E0987270B9");
            Assert.Contains("fdt:id=\"PrimaryVariable\"", channelParameters);
            Assert.Contains("index=\"1210\"", channelParameters);
            // The parameters carry the device ID that SM Identify answered.
            string parameters = ((IDtmParameter)dtm).GetParameters(string.Empty);
            Assert.Contains("devID=\"000000FF01\"", parameters);

            Assert.True(((IDtmOnlineParameter)dtm).UploadRequest("upload-1", string.Empty));
            // The upload has to finish before reading offline values, because the offline read
            // sees only what the upload stored.
            Assert.Equal("OnUploadFinished::upload-1,True", frame.WaitForEvent("OnUploadFinished", 10000));
            ItemValueResult value;
            DiagnosticInfo diagnostic;
            OperationContext offline = new OperationContext { OperationMode = OperationMode.Offline };
            Assert.True(StatusCode.IsGood(dtm.DtmBase.Read(offline, new Item("VA_TagCounter"), out value, out diagnostic)));
            // The two bytes 00 07 at index 1220 read as 7.
            Assert.Equal(7, Convert.ToInt32(value.Value));

            ItemResult written;
            Assert.True(StatusCode.IsGood(dtm.DtmBase.Write(offline, new ItemValue("VA_TagCounter", (ushort)9), out written, out diagnostic)));
            // The write only changed the DTM's offline data. The DownloadRequest is what sends it
            // to the device.
            Assert.True(((IDtmOnlineParameter)dtm).DownloadRequest("download-1", string.Empty));
            Assert.Equal("OnDownloadFinished::download-1,True", frame.WaitForEvent("OnDownloadFinished", 10000));
            byte[] tagCounter;
            Assert.True(device.Read(1220, 0, out tagCounter));
            // 9 is stored as two bytes, high byte first: 00 09.
            Assert.Equal(new byte[] { 0x00, 0x09 }, tagCounter);
        }
    }
}
