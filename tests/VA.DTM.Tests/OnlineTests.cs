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
    /// The DTM online: it connects through the frame's HART communication DTM, builds its
    /// device model from DeviceRegistry (solrelio.dtm.hart) and works on the simulated device.
    /// </summary>
    public class OnlineTests
    {
        /// <summary>
        /// The bus category here is HART, so the DTM connects through the frame's HART
        /// communication DTM.
        /// </summary>
        private const string DeviceTypeXml =
            "<FDT xmlns:fdt=\"urn:fdt:datatypes\" xmlns:fdtvers=\"urn:fdt:version\">" +
            "<fdt:DtmDeviceType dtmDevTypeID=\"LorsaVan HART\" manufacturerId=\"38\" deviceTypeId=\"36864\" dtmDevTypeIDVersion=\"1\" classificationId=\"actuator\">" +
            "<fdt:VersionInformation name=\"XTEActuator_HART\" vendor=\"LorsaVan\" version=\"1.0\" date=\"2026-01-01\" descriptor=\"Valve actuator\"/>" +
            "<fdt:BusCategories><fdt:BusCategory busCategory=\"036D1498-387B-11D4-86E1-00E0987270B9\" busCategoryName=\"HART\">" +
            "<fdt:CommunicationTypeEntry communicationType=\"required\"/></fdt:BusCategory></fdt:BusCategories>" +
            "<fdt:SupportedLanguages><fdt:LanguageId languageId=\"1033\"/></fdt:SupportedLanguages>" +
            "</fdt:DtmDeviceType></FDT>";

        private readonly FdtFrame _Frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
        private readonly SimulatedHartDevice _Device = new SimulatedHartDevice();
        private readonly CommunicationDtm _Communication;
        private readonly DTMLorsaVan _Dtm = new DTMLorsaVan();

        public OnlineTests()
        {
            // Command 13: tag (8 chars) and descriptor (16 chars) packed, then the date; an XTE
            // actuator names its size in the descriptor.
            byte[] tag = Packed("TV-101  ");
            byte[] size = Packed("XTE3000         ");
            byte[] command13 = new byte[21];
            tag.CopyTo(command13, 0);
            size.CopyTo(command13, 6);
            command13[18] = 13; command13[19] = 12; command13[20] = 126;
            _Device.SetCommandData(13, command13);
            // The command 13 data is set before the communication DTM is built on the device.
            _Communication = new CommunicationDtm(_Device);
            ((UCOMIPersistStreamInit)_Dtm).InitNew();
            IDtm fdtDtm = _Dtm;
            // Each setup step is asserted, so a failure stops every test before its body runs.
            Assert.True(fdtDtm.Environment("TV-101", _Frame));
            Assert.True(fdtDtm.InitNew(DeviceTypeXml));
            Assert.True(fdtDtm.Config("<FDT xmlns=\"urn:fdt:userinformation\"><FDTUserInformation projectName=\"Plant\" userName=\"tester\" userLevel=\"maintenance\"/></FDT>"));
            // The DTM is added to the frame under the same tag given to Environment.
            _Frame.AddDtm("TV-101", _Dtm, "HART Modem");
        }

        /// <summary>HART packed ASCII: four 6-bit characters in three bytes.</summary>
        private static byte[] Packed(string text)
        {
            // The text length must be a multiple of 4, or text[i + 3] runs past the end. Example:
            // 8 characters give 8 * 3 / 4 = 6 bytes.
            byte[] packed = new byte[text.Length * 3 / 4];
            for (int i = 0, j = 0; i < text.Length; i += 4, j += 3)
            {
                // Only the low 6 bits of each character are kept. Four of them fill 24 bits, which
                // go out high byte first.
                int bits = ((text[i] & 0x3F) << 18) | ((text[i + 1] & 0x3F) << 12) | ((text[i + 2] & 0x3F) << 6) | (text[i + 3] & 0x3F);
                packed[j] = (byte)(bits >> 16);
                packed[j + 1] = (byte)(bits >> 8);
                packed[j + 2] = (byte)bits;
            }
            return packed;
        }

        private void GoOnline()
        {
            // Going online runs in the background, so this polls every 20 ms for up to 10 s.
            Assert.True(((IDtm)_Dtm).SetCommunication(_Communication));
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            // Nothing is asserted here when the state is never reached. Callers check the state,
            // or their later online calls fail.
            while (_Dtm.DtmBase.DtmState != DTMState.Online && DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void GoingOnline_BuildsTheDeviceAndValidatesIt()
        {
            GoOnline();
            Assert.Equal(DTMState.Online, _Dtm.DtmBase.DtmState);
            Assert.NotNull(_Dtm.DtmBase.OnlineDevice);
            Assert.Contains(0, _Device.Commands);
        }

        private object ReadOffline(string name)
        {
            ItemValueResult result;
            DiagnosticInfo diagnostic;
            // Offline mode reads the DTM's offline store, not the device.
            Assert.True(StatusCode.IsGood(_Dtm.DtmBase.Read(new OperationContext { OperationMode = OperationMode.Offline }, new Item(name), out result, out diagnostic)));
            return result.Value;
        }

        private void WriteOffline(string name, object value)
        {
            ItemResult result;
            DiagnosticInfo diagnostic;
            Assert.True(StatusCode.IsGood(_Dtm.DtmBase.Write(new OperationContext { OperationMode = OperationMode.Offline }, new ItemValue(name, value), out result, out diagnostic)));
        }

        private void Upload()
        {
            Assert.True(((IDtmOnlineParameter)_Dtm).UploadRequest("upload-1", string.Empty));
            // The frame records events as name::invokeId,result.
            Assert.Equal("OnUploadFinished::upload-1,True", _Frame.WaitForEvent("OnUploadFinished", 10000));
        }

        [Fact]
        public void Upload_ReadsTheUploadItemsFromTheDevice_IntoTheOfflineStore()
        {
            GoOnline();
            // The upload fills the offline store that ReadOffline reads. The packed tag comes back
            // padded, hence Trim.
            Upload();
            Assert.Equal("TV-101", ((string)ReadOffline("VA_HartTag")).Trim());
        }

        [Fact]
        public void Download_WritesTheOfflineValuesToTheDevice()
        {
            GoOnline();
            Upload();
            // The offline value is changed after the upload, so the download has a new tag to
            // send.
            WriteOffline("VA_HartTag", "TV-202");
            Assert.True(((IDtmOnlineParameter)_Dtm).DownloadRequest("download-1", string.Empty));
            Assert.Equal("OnDownloadFinished::download-1,True", _Frame.WaitForEvent("OnDownloadFinished", 10000));
            Assert.Contains(18, _Device.Commands);
        }

        [Fact]
        public void DeviceStatus_IsBuiltFromTheTemplate_AndIsAnErrorWithoutAStatusItem()
        {
            // The XTE actuator's FDA exports no item with ID 0 (the device status item).
            GoOnline();
            string status = ((IDtmOnlineDiagnosis)_Dtm).GetDeviceStatus();
            Assert.Contains("<DtmDeviceStatus fdt:statusFlag=\"error\" deviceInitiatedCommunication=\"0\"", status);
        }

        [Fact]
        public void Parameters_GetCarriesTheExportedValues_AndSetWritesThemToTheOfflineStore()
        {
            // This test never goes online, so parameters are read from and written to the offline
            // store only.
            WriteOffline("VA_HartTag", "TV-101");
            string parameters = ((IDtmParameter)_Dtm).GetParameters(string.Empty);
            Assert.Contains("slaveAddress=\"0\"", parameters);
            Assert.Contains("name=\"VA_HartTag\"", parameters);
            Assert.Contains("string=\"TV-101\"", parameters);

            // The exported tag attribute is empty, and it is filled in so the frame's save can be
            // checked against TV-101.
            string changed = parameters.Replace("string=\"TV-101\"", "string=\"TV-404\"").Replace("fdt:tag=\"\"", "fdt:tag=\"TV-101\"");
            Assert.True(((IDtmParameter)_Dtm).SetParameters(string.Empty, changed));
            Assert.Equal("TV-404", ReadOffline("VA_HartTag"));
            Assert.Contains("TV-101", _Frame.Saves);
        }

        [Fact]
        public void Channels_AreBuiltFromTheDefaultChannelModules_AndGiveTheirParameters()
        {
            IFdtChannelCollection channels = ((IDtmChannel)_Dtm).GetChannels();
            // Exactly one channel exists, so the loop leaves channel set to that one.
            Assert.Equal(1, channels.Count);
            IFdtChannel channel = null;
            foreach (IFdtChannel each in channels)
            {
                channel = each;
            }
            Assert.NotNull(channel);
            Assert.Equal("TV-101/PrimaryVariable", channel.GetChannelPath());

            string parameters = channel.GetChannelParameters(string.Empty, "036D1498-387B-11D4-86E1-00E0987270B9");
            Assert.Contains("fdt:id=\"PrimaryVariable\"", parameters);
            Assert.Contains("byteLength=\"32\"", parameters);

            Assert.True(channel.SetChannelParameters(string.Empty, "036D1498-387B-11D4-86E1-00E0987270B9", parameters.Replace("protectedByChannelAssignment=\"0\"", "protectedByChannelAssignment=\"1\"")));
            Assert.Contains("protectedByChannelAssignment=\"1\"", channel.GetChannelParameters(string.Empty, "036D1498-387B-11D4-86E1-00E0987270B9"));
        }

        [Fact]
        public void DeviceIdentification_NamesTheHartDeviceTheDtmServes()
        {
            string identification = ((IDtmInformation2)_Dtm).GetDeviceIdentificationInformation(
                "<FDT xmlns:fdt=\"urn:fdt:datatypes\"><fdt:DtmDeviceType/></FDT>", "036D1498-387B-11D4-86E1-00E0987270B9");
            Assert.Contains("deviceTypeId=\"126\"", identification);
        }

        [Fact]
        public void FunctionMenu_IsTheFunctionsResourceOfTheConnectionState()
        {
            string operationPhase = "<FDT operationPhase=\"engineering\"/>";
            Assert.Contains("functionId=\"1\"", ((IDtm)_Dtm).GetFunctions(operationPhase));
            // Without an operation phase, the function list is empty.
            Assert.Equal(string.Empty, ((IDtm)_Dtm).GetFunctions("<FDT/>"));
        }

        private const string SingleDeviceNs = "xmlns=\"urn:fdt:single-device-data-access\" xmlns:fdt=\"urn:fdt:datatypes\"";

        [Fact]
        public void SingleDeviceAccess_ListsReadsAndWritesTheExportedItems_AndTheDtmThenGoesOffline()
        {
            GoOnline();
            IDtmSingleDeviceDataAccess access = _Dtm;

            access.ItemListRequest("list-1");
            Assert.NotNull(_Frame.WaitForEvent("OnItemListResponse", 10000));
            Assert.Contains("fdt:name=\"VA_HartTag\"", _Frame.GetResponse("list-1"));

            // Item ID 1 is the tag item. The read returns the tag from the command 13 data.
            access.ReadRequest("read-1", "<FDT " + SingleDeviceNs + "><DtmItemSelectionList><DtmItemSelection fdt:id=\"1\"/></DtmItemSelectionList></FDT>");
            Assert.NotNull(_Frame.WaitForEvent("OnReadResponse", 10000));
            Assert.Contains("TV-101", _Frame.GetResponse("read-1"));

            access.WriteRequest("write-1", "<FDT " + SingleDeviceNs + "><DtmItemList><DtmItem fdt:id=\"1\"><fdt:Variant dataType=\"string\"><fdt:StringData string=\"TV-303\"/></fdt:Variant></DtmItem></DtmItemList></FDT>");
            Assert.NotNull(_Frame.WaitForEvent("OnWriteResponse", 10000));
            Assert.Contains(18, _Device.Commands);

            // Going offline waits for the single-device read to have ended; the frame then hears it.
            System.Threading.Tasks.Task<bool> offline = System.Threading.Tasks.Task.Run(() => ((IDtm)_Dtm).PrepareToReleaseCommunication());
            Assert.True(offline.Wait(5000) && offline.Result);
            Assert.True(((IDtm)_Dtm).ReleaseCommunication());
            // Releasing communication tells the frame the DTM is offline.
            Assert.Contains("OnOnlineStateChanged:TV-101:False", _Frame.Events);
        }
    }
}
