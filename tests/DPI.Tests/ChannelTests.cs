using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// A channel master over ChannelBase that answers each query with its bytes reversed
    /// (connection "test.loopback") or never answers ("test.silent"). It takes queries only once
    /// released, so tests can queue several first.
    /// </summary>
    public class LoopbackChannel : ChannelBase
    {
        /// <summary>
        /// Run fills this on the channel thread while the test reads it, so both sides lock it.
        /// </summary>
        public readonly List<byte> Served = new List<byte>();
        public readonly ManualResetEvent Release = new ManualResetEvent(false);

        public LoopbackChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        protected override void Run()
        {
            // Nothing is served until the test sets Release, so queries queued before that are
            // ordered by priority and not by arrival.
            Release.WaitOne();
            while (!_StopMaster)
            {
                IChannelQuery query = GetNextRequest();
                if (query == null)
                {
                    // With an empty queue, a short sleep keeps the loop from spinning until the
                    // next query or stop.
                    Thread.Sleep(5);
                    continue;
                }
                CurrentRequest = query;
                _CurrTrafficData = new IOBuffer();
                // Setting the current request and enqueuing its traffic buffer raises
                // OnTrafficUpdatedEvent once per served query, answered or not.
                SetIOBufferRequest();
                EnqueueChannelTrafficData();
                byte[] data = (byte[])query.Data;
                lock (Served)
                {
                    // Only the first byte is recorded. Each test query has a distinct first byte,
                    // so Served shows the order in which they were taken.
                    Served.Add(data[0]);
                }
                // The silent connection type never completes the result, so its queries end only
                // by cancel or timeout.
                if (ConnectionProperties["CONNECTIONTYPE"] == TestRegistry.LoopbackConnection)
                {
                    AsyncQueryResult result = (AsyncQueryResult)query.AsyncResult;
                    result.Response.Data = data.Reverse().ToArray();
                    result.Response.StatusCode = StatusCode.Good;
                    result.IsCompleted = true;
                }
            }
        }
    }

    public class LoopbackChannelProvider : IChannelProvider
    {
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            return new LoopbackChannel(connectionProperties);
        }
    }

    /// <summary>
    /// The channel factory by CONNECTIONTYPE, and the channel request queue.
    /// </summary>
    public class ChannelTests
    {
        private static IChannelQuery Query(byte first, int priority, Guid session)
        {
            // The first byte identifies the query. The fixed 0x10 second byte makes the reversal
            // visible in the answer, e.g. {9, 0x10} comes back as {0x10, 9}.
            return new ChannelQuery() { Data = new byte[] { first, 0x10 }, Context = new OperationContext() { Priority = priority, SessionID = session } };
        }

        private static LoopbackChannel Open(string connectionType)
        {
            TestRegistry.Load();
            DiagnosticInfo diagnosticInfo;
            // PORT=1 is there to show that the connection properties reach the channel unchanged.
            IChannel channel = ChannelFactory.GetChannel(new OperationContext(), NamedProperties.Split("CONNECTIONTYPE=" + connectionType + ";PORT=1"), out diagnosticInfo);
            return Assert.IsType<LoopbackChannel>(channel);
        }

        [Fact]
        public void FactoryBuildsTheChannelOfTheConnectionTypeAndKeepsItsProvider()
        {
            LoopbackChannel channel = Open(TestRegistry.LoopbackConnection);
            Assert.Equal("1", channel.ConnectionProperties["PORT"]);
            // Two lookups of the same connection type give the same provider instance.
            Assert.Same(ChannelFactory.GetChannelProvider(TestRegistry.LoopbackConnection), ChannelFactory.GetChannelProvider(TestRegistry.LoopbackConnection));

            DiagnosticInfo diagnosticInfo;
            // A registered connection type without a working provider, an unknown type and a
            // missing CONNECTIONTYPE all give no channel.
            Assert.Null(ChannelFactory.GetChannel(new OperationContext(), NamedProperties.Split("CONNECTIONTYPE=" + TestRegistry.MissingProviderConnection + ";"), out diagnosticInfo));
            Assert.Null(ChannelFactory.GetChannel(new OperationContext(), NamedProperties.Split("CONNECTIONTYPE=no.such.type;"), out diagnosticInfo));
            Assert.Null(ChannelFactory.GetChannel(new OperationContext(), NamedProperties.Split("PORT=1;"), out diagnosticInfo));
        }

        [Fact]
        public void QueueServesByPriorityAndSyncQueryGetsTheAnswer()
        {
            LoopbackChannel channel = Open(TestRegistry.LoopbackConnection);
            List<IOBuffer> traffic = new List<IOBuffer>();
            channel.OnTrafficUpdatedEvent += (properties, buffer) => { lock (traffic) { traffic.Add(buffer); } };
            try
            {
                channel.Start();
                channel.ExecuteQuery(Query(3, 3, Guid.Empty));
                channel.ExecuteQuery(Query(1, 1, Guid.Empty));
                channel.ExecuteQuery(Query(2, 2, Guid.Empty));
                // Three queries are queued before release and then served lowest priority number
                // first (1, 2, 3). The sync query comes last.
                channel.Release.Set();

                IChannelResponse response = channel.ExecuteQuerySync(Query(9, 9, Guid.Empty));

                Assert.True(StatusCode.IsGood(response.StatusCode));
                Assert.Equal(new byte[] { 0x10, 9 }, response.Data);
                lock (channel.Served)
                {
                    Assert.Equal(new byte[] { 1, 2, 3, 9 }, channel.Served.ToArray());
                }
                lock (traffic)
                {
                    // One traffic buffer for each of the four served queries.
                    Assert.Equal(4, traffic.Count);
                }
            }
            finally
            {
                channel.Stop();
            }
        }

        [Fact]
        public void UnansweredSyncQueryTimesOutAndCancelDropsOnlyThatSession()
        {
            LoopbackChannel channel = Open(TestRegistry.SilentConnection);
            try
            {
                Guid session = Guid.NewGuid();
                IAsyncResult cancelled = channel.ExecuteQuery(Query(1, 1, session));
                IAsyncResult kept = channel.ExecuteQuery(Query(2, 2, Guid.NewGuid()));
                // Cancelling completes that session's query with BadTimeout and leaves the other
                // session's query pending.
                channel.CancelRequests(session);
                Assert.True(cancelled.IsCompleted);
                Assert.Equal((uint)StatusCode.BadTimeout, (uint)((AsyncQueryResult)cancelled).Response.StatusCode);
                Assert.False(kept.IsCompleted);

                // The channel starts only after the cancel, so the cancel acts on the queue alone.
                channel.Start();
                channel.Release.Set();
                DateTime start = DateTime.Now;
                IChannelResponse response = channel.ExecuteQuerySync(Query(3, 3, Guid.Empty));
                Assert.Equal((uint)StatusCode.BadTimeout, (uint)response.StatusCode);
                // The silent channel never answers, so the sync call returns on its own timeout,
                // expected between 250 ms and 5 s.
                Assert.InRange((DateTime.Now - start).TotalMilliseconds, 250, 5000);

                // A query with no data bytes is refused when it is queued.
                Assert.Throws<ArgumentException>(() => channel.ExecuteQuery(new ChannelQuery() { Data = new byte[0], Context = new OperationContext() }));
            }
            finally
            {
                channel.Stop();
            }
        }
    }
}
