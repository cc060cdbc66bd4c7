using System;
using System.Threading;
using FdtFrameStandIn;
using Jigfdt.Fdt100;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.HartDTM;
using SOLRELIO.Network;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The HART command tunnel: a query with a HART frame goes through the transaction
    /// manager as an FDT DataExchangeRequest to the frame's communication DTM, and the device's
    /// answer comes back into the query result.
    /// </summary>
    public class HartTunnelTests : IDisposable
    {
        /// <summary>The device DTM's side of the connection: routes the answers as the DTM does.</summary>
        private class DeviceDtmEvents : IFdtCommunicationEvents
        {
            public string Reference;
            public readonly ManualResetEvent Connected = new ManualResetEvent(false);
            public HartTransactionManager Manager;

            public void OnAbort(string communicationReference)
            {
            }

            public void OnConnectResponse(string invokeId, string response)
            {
                // Unlike the FF side, the HART parser takes no bus category.
                ConnectResponse parser = new ConnectResponse(SchemaPath);
                Reference = parser.LoadXml(response) ? parser.GetCommunicationReference() : null;
                Connected.Set();
            }

            public void OnDisconnectResponse(string invokeId, string response)
            {
            }

            public void OnTransactionResponse(string invokeId, string response)
            {
                Manager.HandleTransactionResponse(invokeId, response);
            }
        }

        private static readonly string SchemaPath = App.Path + System.IO.Path.DirectorySeparatorChar;
        private readonly SimulatedHartDevice _Device = new SimulatedHartDevice();
        private readonly CommunicationDtm _Communication;
        private readonly GlobalInterfaceTableManger _GIT = new GlobalInterfaceTableManger();
        private readonly DeviceDtmEvents _Events = new DeviceDtmEvents();
        private readonly DataBaseConfiguration _Database = new DataBaseConfiguration();

        /// <summary>
        /// Unlike the FF tests, nothing connects here. Each test connects and starts the manager
        /// itself, and the cancel test never does.
        /// </summary>
        public HartTunnelTests()
        {
            _Communication = new CommunicationDtm(_Device);
            _GIT.RegisterInterfaceInGlobal(_Communication, typeof(IFdtCommunication).GUID);
            Assert.True(_Database.Load(App.GetAbsoultePath("DTM\\DTMDatabase.xml")));
            _Events.Manager = new HartTransactionManager(_GIT);
        }

        public void Dispose()
        {
            _Events.Manager.Stop();
            _Communication.WaitIdle(2000);
        }

        private string Connect()
        {
            // The template comes from the HART bus category folder. Tag and short address 0 are
            // set before Build.
            ConnectRequest request = new ConnectRequest(SchemaPath);
            Assert.True(request.LoadFromFile("036D1498-387B-11D4-86E1-00E0987270B9\\ConnectRequest.xml"));
            request.SetTag("TV-101");
            request.SetShortAddress(0);
            Assert.True(_Communication.ConnectRequest(_Events, "1", "036D1498-387B-11D4-86E1-00E0987270B9", request.Build()));
            // Waits up to 5 s. A null reference from an unparsed answer is left to the caller.
            Assert.True(_Events.Connected.WaitOne(5000));
            return _Events.Reference;
        }

        private static ChannelQuery Query(byte command, byte[] frame, bool write, Guid session)
        {
            return new ChannelQuery
            {
                CommandNumber = command,
                Data = frame,
                IsWriteRequest = write,
                Context = new OperationContext { Priority = 1, SessionID = session },
                AsyncResult = new AsyncQueryResult()
            };
        }

        /// <summary>
        /// Polls every 10 ms for up to 5 s, then fails the test if the query is still open.
        /// </summary>
        private static AsyncQueryResult Wait(ChannelQuery query)
        {
            AsyncQueryResult result = (AsyncQueryResult)query.AsyncResult;
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!result.IsCompleted && DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
            }
            Assert.True(result.IsCompleted);
            return result;
        }

        [Fact]
        public void ReadAndWriteCommands_ReachTheDevice_AndTheAnswerFillsTheQuery()
        {
            string reference = Connect();
            Assert.False(string.IsNullOrEmpty(reference));
            // Start needs the reference from Connect, so the reference is checked before the
            // manager is started.
            Assert.True(_Events.Manager.Start(reference, SchemaPath, _Database));

            // Command 0 as a short HART frame: no data bytes follow the header.
            ChannelQuery read = Query(0, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x80, 0x00, 0x00, 0x82 }, false, Guid.NewGuid());
            Assert.True(_Events.Manager.Enqueue(read));
            AsyncQueryResult readResult = Wait(read);
            Assert.True(StatusCode.IsGood(readResult.Response.StatusCode));
            // The query result holds the device's answer bytes, not the request frame.
            Assert.Equal(new byte[] { 254, 0x26, 0x7E, 5, 5, 1, 1, 1, 0, 0x00, 0x12, 0x34 }, (byte[])readResult.Response.Data);

            // A write carries its data bytes as they are.
            ChannelQuery write = Query(18, new byte[] { 0x41, 0x42 }, true, Guid.NewGuid());
            Assert.True(_Events.Manager.Enqueue(write));
            AsyncQueryResult writeResult = Wait(write);
            Assert.True(StatusCode.IsGood(writeResult.Response.StatusCode));
            Assert.Equal(new byte[] { 0x41, 0x42 }, (byte[])writeResult.Response.Data);
            // Transactions[1] is the second request, the write. Its data appears as hex text in
            // byteArray.
            Assert.Contains("byteArray=\"4142\"", _Communication.Transactions[1]);
            // Only these two commands reached the device, and in this order.
            Assert.Equal(new[] { 0, 18 }, _Device.Commands);
        }

        [Fact]
        public void CommandTheDeviceRefuses_CompletesWithItsResponseCode()
        {
            Assert.True(_Events.Manager.Start(Connect(), SchemaPath, _Database));
            ChannelQuery read = Query(200, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x80, 0xC8, 0x00, 0x4A }, false, Guid.NewGuid());
            Assert.True(_Events.Manager.Enqueue(read));
            // The refusal still completes the query. The device's response code becomes the status
            // code.
            Assert.Equal(64u, Wait(read).Response.StatusCode.Code);
        }

        [Fact]
        public void CancelRequests_RemovesTheQueuedRequestsOfThatSessionOnly()
        {
            // Not started: the requests stay queued.
            Guid cancelled = Guid.NewGuid();
            Guid kept = Guid.NewGuid();
            ChannelQuery first = Query(1, new byte[] { 0x02, 0x80, 0x01, 0x00, 0x83, 0, 0, 0, 0, 0 }, false, cancelled);
            ChannelQuery second = Query(2, new byte[] { 0x02, 0x80, 0x02, 0x00, 0x80, 0, 0, 0, 0, 0 }, false, kept);
            Assert.True(_Events.Manager.Enqueue(first));
            Assert.True(_Events.Manager.Enqueue(second));

            // Only queries of the given session are removed. The removed ones complete with Bad.
            _Events.Manager.DequeueBySessionID(cancelled.ToString(), false);

            Assert.True(first.AsyncResult.IsCompleted);
            Assert.Equal(StatusCode.Bad.Code, ((AsyncQueryResult)first.AsyncResult).Response.StatusCode.Code);
            // A query of another session stays queued and open.
            Assert.False(second.AsyncResult.IsCompleted);
        }
    }
}
