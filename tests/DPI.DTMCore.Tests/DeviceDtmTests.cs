using System.Collections.Generic;
using System.Linq;
using FdtFrameStandIn;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.DTMDevice;
using SOLRELIO.Network;
using Xunit;

namespace DPI.DTMCore.Tests
{
    /// <summary>
    /// The device DTM's own work: transaction responses and the download of stored values.
    /// </summary>
    public class DeviceDtmTests
    {
        private class DeviceDtm : DeviceDTMBase
        {
            public DeviceDtm(IServerDevice device, FdtFrame frame, ITransactionManager transactions) : base("Device", "Device.ActiveX")
            {
                _OnlineDevice = device;
                _OfflineDevice = device;
                _FDADeviceConfiguration = device == null ? null : (FDADeviceConfiguration)device.DataSource.DeviceConfiguration;
                _DtmEvents = frame;
                _TransactionManager = transactions;
            }

            protected override string HandleDeviceIdentificationInformation(string request, string protocolId) { return null; }
            protected override void HandleInitializeChannel(ChannelType type) { }
            protected override string GetSupportedProtocolID(Dictionary<string, string> busCategories) { return null; }
            public override string PrepareConnectionRequest() { return null; }
            protected override string PrepareDisconnectRequest() { return null; }
            protected override bool HandleOfflineCompare(string currentParameterXml, string otherParameterXml) { return false; }
            protected override string BuildPrintReport(PrintDefinition groupDefinition) { return null; }
            protected override string HandleGetParameters(string parameterPath) { return null; }
            protected override bool HandleSetParameters(string parameterPath, string FdtXmlDocumenth) { return false; }
            public override string HandleGetChannelData(string parameterPath, string protocolId, string channelName) { return null; }
            public override bool HandleSetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML) { return false; }
            protected override bool HandleConnectResponse(string response) { return false; }
            protected override bool HandleDisconnectResponse(string response) { return false; }
        }

        private class Transactions : ITransactionManager
        {
            public bool Start(string communicationReference, string schemaPath, DataBaseConfiguration dataBaseConfiguration) { return true; }
            public bool Stop() { return true; }
            public bool Enqueue(IChannelQuery query) { return true; }
            public void DequeueBySessionID(string sessionID, bool ignoreWriteRequests = true) { }
            public void HandleTransactionResponse(string invokeId, string responseXml) { }
            public void Dispose() { }
        }

        /// <summary>Stored values of one download item, "Setpoint", that cannot be read.</summary>
        private class UnreadableValues : DataSource
        {
            public UnreadableValues()
            {
                FDADeviceConfiguration configuration = new FDADeviceConfiguration();
                ConfigurationSection variables = new ConfigurationSection("variableSection", configuration);
                variables.AddElement(new VariableDefinition() { Name = "Setpoint", Label = "Setpoint" });
                ConfigurationSection download = new ConfigurationSection("downloadSection", configuration);
                download.AddElement(new VariableDefinition() { Name = "Setpoint" });
                configuration.AddSection(variables);
                configuration.AddSection(download);
                DeviceConfiguration = configuration;
            }

            public override Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection itemCollection, CommandType cmdType)
            {
                return new Dictionary<string, List<string>> { { "Write", itemCollection.Cast<Item>().Select(item => item.Name).ToList() } };
            }

            public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
            {
                itemValueResultCollection = new ItemValueResultCollection();
                diagnosticInfoCollection = new DiagnosticInfoCollection();
                return StatusCode.Bad;
            }
        }

        /// <summary>Takes every write.</summary>
        private class WritableValues : DataSource
        {
            public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
            {
                results = itemsToWrite.Cast<ItemValue>().Select(item => new ItemResult(new Item(item.Name), 0u)).ToArray();
                return StatusCode.Good;
            }
        }

        [Fact]
        public void AResponseBeforeAnyCommandIsHandled()
        {
            DeviceDtm dtm = new DeviceDtm(null, null, new Transactions());
            dtm.HandleTransactionResponse("1", "<response/>");
        }

        [Fact]
        public void AnOnlineAsyncWriteCallsTheCallersCallback()
        {
            using (WritableValues values = new WritableValues())
            using (System.Threading.ManualResetEvent written = new System.Threading.ManualResetEvent(false))
            {
                DeviceDtm dtm = new DeviceDtm(new ServerDevice(values), null, null);
                ItemValueCollection items = new ItemValueCollection();
                items.Add(new ItemValue("Setpoint", 12.5f));
                dtm.WriteAsync(new OperationContext() { OperationMode = OperationMode.Online }, items, response => written.Set());
                Assert.True(written.WaitOne(5000));
            }
        }

        [Fact]
        public void ADownloadWhoseStoredValuesCannotBeReadIsReportedFailed()
        {
            FdtFrame frame = new FdtFrame("/tmp/");
            DeviceDtm dtm = new DeviceDtm(new ServerDevice(new UnreadableValues()), frame, null) { ConnectionStatus = CommunicationStatus.Connected };
            using (DownloadManager download = new DownloadManager() { Dtm = dtm, InvokeID = "7" })
            {
                download.Start(new CancellationToken());
            }
            Assert.Equal(new[] { "OnDownloadFinished::7,False" }, frame.Events.Where(e => e.StartsWith("OnDownloadFinished")));
        }
    }
}
