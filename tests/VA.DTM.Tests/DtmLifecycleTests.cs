using System;
using FdtFrameStandIn;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using PRINENOR.DTM;
using SOLRELIO.Application;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The DTM's life cycle as an FDT frame drives it: create, InitNew, Environment,
    /// InitNew(device type), Config, and the user levels that may change the device.
    /// </summary>
    public class DtmLifecycleTests
    {
        /// <summary>
        /// The HART bus category. After InitNew, ProtocolID must equal it.
        /// </summary>
        private const string HartBusCategory = "036D1498-387B-11D4-86E1-00E0987270B9";

        /// <summary>
        /// The deviceTypeId (126) and the VersionInformation name are what the tests read back as
        /// DeviceTypeID and DtmInfo.Name.
        /// </summary>
        private const string DeviceTypeXml =
            "<FDT xmlns:fdt=\"urn:fdt:datatypes\" xmlns:fdtvers=\"urn:fdt:version\">" +
            "<fdt:DtmDeviceType dtmDevTypeID=\"LorsaVan HART\" manufacturerId=\"38\" deviceTypeId=\"126\" dtmDevTypeIDVersion=\"1\" classificationId=\"actuator\">" +
            "<fdt:VersionInformation name=\"LorsaVan_HART\" vendor=\"LorsaVan\" version=\"1.0\" date=\"2026-01-01\" descriptor=\"Valve actuator\"/>" +
            "<fdt:BusCategories><fdt:BusCategory busCategory=\"" + HartBusCategory + "\" busCategoryName=\"HART\">" +
            "<fdt:CommunicationTypeEntry communicationType=\"required\"/></fdt:BusCategory></fdt:BusCategories>" +
            "<fdt:SupportedLanguages><fdt:LanguageId languageId=\"1033\"/></fdt:SupportedLanguages>" +
            "</fdt:DtmDeviceType></FDT>";

        /// <summary>
        /// The level is put into the userLevel attribute as is. The tests use "maintenance" and
        /// "observer".
        /// </summary>
        private static string UserInfo(string level)
        {
            return "<FDT xmlns=\"urn:fdt:userinformation\"><FDTUserInformation projectName=\"Plant\" userName=\"tester\" userLevel=\"" + level + "\"/></FDT>";
        }

        /// <summary>
        /// Follows the frame's order: COM InitNew, Environment, InitNew with the device type,
        /// Config, and then registration under the same tag given to Environment. Each step must
        /// return true.
        /// </summary>
        private static DTMLorsaVan CreateAsFrame(FdtFrame frame, string userLevel)
        {
            DTMLorsaVan dtm = new DTMLorsaVan();
            ((UCOMIPersistStreamInit)dtm).InitNew();
            IDtm fdtDtm = dtm;
            Assert.True(fdtDtm.Environment("TV-101", frame));
            Assert.True(fdtDtm.InitNew(DeviceTypeXml));
            Assert.True(fdtDtm.Config(UserInfo(userLevel)));
            frame.AddDtm("TV-101", dtm, "HART Modem");
            return dtm;
        }

        [Fact]
        public void FrameCreatesTheDtm_AndItTakesTheHartDeviceType()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            DTMLorsaVan dtm = CreateAsFrame(frame, "maintenance");

            Assert.Equal(HartBusCategory, dtm.DtmBase.ProtocolID);
            Assert.Equal("LorsaVan_HART", dtm.DtmBase.DtmInfo.Name);
            Assert.Equal("126", dtm.DtmBase.DtmInfo.DeviceTypeID);

            Guid classId;
            ((UCOMIPersistPropertyBag)dtm).GetClassID(out classId);
            // GetClassID must return this fixed GUID whatever device type was taken.
            Assert.Equal(new Guid("EA82BEB9-E65B-4198-9BF6-89C32B8BC0AF"), classId);
        }

        [Fact]
        public void Information_ListsTheRegisteredDeviceTypesWithADtmDataSource()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            DTMLorsaVan dtm = CreateAsFrame(frame, "maintenance");

            string information = ((IDtmInformation)dtm).GetInformation();
            Assert.Contains("name=\"LorsaVan\"", information);
            // GetInformation lists the registered device types, so it can show a deviceTypeId
            // other than the 126 given to InitNew.
            Assert.Contains("deviceTypeId=\"36864\" subDeviceType=\"HART\"", information);
            Assert.Contains("devicesmall.ico\"", information);
        }

        [Fact]
        public void AnObserverIsRefusedADownload()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            DTMLorsaVan dtm = CreateAsFrame(frame, "observer");
            CommunicationDtm communication = new CommunicationDtm(new SimulatedHartDevice());
            Assert.True(((IDtm)dtm).SetCommunication(communication));
            communication.WaitIdle(5000);

            // An observer's download is refused with false, and the frame gets an error message
            // naming Observer. SetParameters is refused as well.
            Assert.False(((IDtmOnlineParameter)dtm).DownloadRequest("download-1", string.Empty));
            Assert.Contains(frame.Events, e => e.StartsWith("OnErrorMessage:TV-101:") && e.Contains("Observer"));
            Assert.False(((IDtmParameter)dtm).SetParameters(string.Empty, "<FDT/>"));
        }
            [Fact]
        public void SavedDtm_LoadsBackFromTheFramesStreamAndPropertyBag()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            DTMLorsaVan saved = CreateAsFrame(frame, "maintenance");
            FrameStream stream = new FrameStream();
            ((UCOMIPersistStreamInit)saved).Save(stream, true);
            FramePropertyBag bag = new FramePropertyBag();
            ((UCOMIPersistPropertyBag)saved).Save(bag, true, true);

            // The stream must be rewound first, or Load would start reading at the end of what
            // Save wrote.
            stream.Rewind();
            DTMLorsaVan fromStream = new DTMLorsaVan();
            ((UCOMIPersistStreamInit)fromStream).Load(stream);
            // After loading, only Environment is called. The device type must come from the saved
            // data, since InitNew with the device type is not repeated.
            Assert.True(((IDtm)fromStream).Environment("TV-101", frame));

            DTMLorsaVan fromBag = new DTMLorsaVan();
            ((UCOMIPersistPropertyBag)fromBag).Load(bag, new FrameErrorLog());
            Assert.True(((IDtm)fromBag).Environment("TV-101", frame));

            foreach (DTMLorsaVan loaded in new[] { fromStream, fromBag })
            {
                Assert.Equal(HartBusCategory, loaded.DtmBase.ProtocolID);
                Assert.Equal("LorsaVan_HART", loaded.DtmBase.DtmInfo.Name);
                Assert.Equal("126", loaded.DtmBase.DtmInfo.DeviceTypeID);
            }
        }
            [Fact]
        public void UserDialogAndAuditTrail_GoThroughTheFrame()
        {
            FdtFrame frame = new FdtFrame(App.Path + System.IO.Path.DirectorySeparatorChar);
            DTMLorsaVan dtm = CreateAsFrame(frame, "maintenance");

            frame.DialogAnswer = "buttonOk";
            // ShowUserDialog returns the frame's answer, so DialogAnswer must be set before the
            // call.
            Assert.Equal("buttonOk", dtm.ShowUserDialog(string.Empty, string.Empty, "Stroke test done", "buttonsOk", "buttonOk"));
            Assert.Contains("Stroke test done", frame.Dialogs[0]);
            Assert.Contains("messageType=\"messageInformation\"", frame.Dialogs[0]);

            // Sequences nest: only the outermost start and end reach the frame.
            Assert.True(dtm.StartAuditSequence());
            Assert.True(dtm.StartAuditSequence());
            dtm.AuditTrailEvent("VA_Tag changed");
            // The inner End returns false and only the outer one returns true. The event logged
            // after the sequence ends does not reach the audit trail.
            Assert.False(dtm.EndAuditSequence());
            Assert.True(dtm.EndAuditSequence());
            dtm.AuditTrailEvent("outside a sequence");

            Assert.Equal(new[] { "VA_Tag changed" }, frame.AuditTrail);
            Assert.Single(frame.Events, e => e.StartsWith("OnStartTransaction:TV-101:"));
            Assert.Single(frame.Events, e => e.StartsWith("OnEndTransaction:TV-101:"));
        }
    }
}
