using System;
using System.Threading;
using FdtFrameStandIn;
using Jigfdt.Fdt100;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.FFDTM;
using SOLRELIO.FFDTM.Parsers;
using SOLRELIO.Network;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The FF command tunnel: a packed DTM FF frame (subindex, index, data) goes through the
    /// FF transaction manager as an FMS read or write to the frame's communication DTM.
    /// </summary>
    public class FFTunnelTests : IDisposable
    {
        /// <summary>
        /// Bus category ID of FF H1. It is passed to the connect request and to the
        /// connect-response parser, so both must use the same value.
        /// </summary>
        private const string FFBusCategory = "036D1691-387B-11D4-86E1-00E0987270B9";
        /// <summary>
        /// Ends in a separator because the parsers and the manager append schema file names
        /// directly to it.
        /// </summary>
        private static readonly string SchemaPath = App.Path + System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// Plays the device DTM's side. It keeps the reference from the connect response and hands
        /// transaction answers to the manager.
        /// </summary>
        private class DeviceDtmEvents : IFdtCommunicationEvents
        {
            public string Reference;
            public readonly ManualResetEvent Connected = new ManualResetEvent(false);
            public FFTransactionManager Manager;

            public void OnAbort(string communicationReference)
            {
            }

            public void OnConnectResponse(string invokeId, string response)
            {
                FFH1ConnectResponse parser = new FFH1ConnectResponse(SchemaPath, FFBusCategory);
                // Reference is null when the response does not parse. Connected is set either way,
                // so the constructor fails at Start instead of waiting out the timeout.
                Reference = parser.LoadXml(response) ? parser.GetCommunicationReference() : null;
                Connected.Set();
            }

            public void OnDisconnectResponse(string invokeId, string response)
            {
            }

            public void OnTransactionResponse(string invokeId, string response)
            {
                // Manager is assigned in the constructor before the connect request, so it is set
                // before any answer can arrive.
                Manager.HandleTransactionResponse(invokeId, response);
            }
        }

        private readonly SimulatedFFDevice _Device = new SimulatedFFDevice();
        private readonly CommunicationDtm _Communication;
        private readonly GlobalInterfaceTableManger _GIT = new GlobalInterfaceTableManger();
        private readonly DeviceDtmEvents _Events = new DeviceDtmEvents();

        public FFTunnelTests()
        {
            // The communication DTM is registered in the global interface table before the manager
            // is built on that table.
            _Communication = new CommunicationDtm(_Device);
            _GIT.RegisterInterfaceInGlobal(_Communication, typeof(IFdtCommunication).GUID);
            _Events.Manager = new FFTransactionManager(_GIT);
            DataBaseConfiguration database = new DataBaseConfiguration();
            Assert.True(database.Load(App.GetAbsoultePath("DTM\\DTMDatabase.xml")));

            string connect = "<FDT xmlns=\"urn:fdt:ff-communication\" xmlns:fdt=\"urn:fdt:datatypes\" xmlns:fftypes=\"urn:fdt:ff-types\"><ConnectRequest fdt:tag=\"FV-201\"/></FDT>";
            // Start needs the communication reference, so it can only run after the connect answer
            // arrives, within 5 s.
            Assert.True(_Communication.ConnectRequest(_Events, "1", FFBusCategory, connect));
            Assert.True(_Events.Connected.WaitOne(5000));
            Assert.True(_Events.Manager.Start(_Events.Reference, SchemaPath, database));
        }

        public void Dispose()
        {
            // The manager stops first. The communication DTM then gets up to 2 s to finish what is
            // still in flight.
            _Events.Manager.Stop();
            _Communication.WaitIdle(2000);
        }

        /// <summary>DTM FF frame: subindex and index as 16-bit values, 4 reserved bytes, then data.</summary>
        private static ChannelQuery Query(int index, int subIndex, byte[] data, bool write)
        {
            // Example: a 4-byte write makes a 12-byte frame. Bytes 4..7 stay zero, and a read with
            // no data is the bare 8 bytes.
            byte[] frame = new byte[8 + data.Length];
            // BitConverter follows machine byte order, which is low byte first on little-endian
            // hosts. Values above 65535 are truncated by the cast.
            BitConverter.GetBytes((ushort)subIndex).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)index).CopyTo(frame, 2);
            data.CopyTo(frame, 8);
            return new ChannelQuery
            {
                Data = frame,
                IsWriteRequest = write,
                Context = new OperationContext { Priority = 1, SessionID = Guid.NewGuid() },
                AsyncResult = new AsyncQueryResult()
            };
        }

        private static AsyncQueryResult Run(FFTransactionManager manager, ChannelQuery query)
        {
            // Polls every 10 ms for up to 5 s. The final assert turns a lost answer into a failed
            // test rather than a hang.
            Assert.True(manager.Enqueue(query));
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
        public void WriteThenRead_GoesToTheObjectDictionaryEntry()
        {
            // Write and read use the same index and subindex, so the read must return exactly the
            // written bytes.
            AsyncQueryResult written = Run(_Events.Manager, Query(1200, 3, new byte[] { 0x42, 0x48, 0x00, 0x00 }, true));
            Assert.True(StatusCode.IsGood(written.Response.StatusCode));

            AsyncQueryResult read = Run(_Events.Manager, Query(1200, 3, new byte[0], false));
            Assert.True(StatusCode.IsGood(read.Response.StatusCode));
            Assert.Equal(new byte[] { 0x42, 0x48, 0x00, 0x00 }, (byte[])read.Response.Data);
        }

        [Fact]
        public void ReadOfAMissingObject_CompletesWithTheFmsAccessError()
        {
            // Index 1300 is used as a missing object. A failed FMS read completes the query with
            // the error code and no data.
            AsyncQueryResult read = Run(_Events.Manager, Query(1300, 0, new byte[0], false));
            Assert.False(StatusCode.IsGood(read.Response.StatusCode));
            Assert.Equal(0x607u, read.Response.StatusCode.Code);
            Assert.Null(read.Response.Data);
        }
    }
}
