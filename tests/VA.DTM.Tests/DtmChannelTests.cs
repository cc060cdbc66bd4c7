using System;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.FFDTM;
using SOLRELIO.HartDTM;
using SOLRELIO.Network;
using Xunit;

namespace VA.DTM.Tests
{
    /// <summary>
    /// The service-side DTM channels (solrelio.dtm.ff / solrelio.dtm.hart): a query put on
    /// the channel goes to the DTM through OnDTMExecuteCommandEvent, and the DTM's answer completes it.
    /// </summary>
    public class DtmChannelTests
    {
        /// <summary>
        /// Ignores the query and returns a result that is already complete, with Good status and
        /// data 00 07. The channel must carry this into its own result.
        /// </summary>
        private static IAsyncResult Answer(ChannelQuery query)
        {
            AsyncQueryResult result = new AsyncQueryResult();
            result.Response.Data = new byte[] { 0x00, 0x07 };
            result.Response.StatusCode = StatusCode.Good;
            result.IsCompleted = true;
            return result;
        }

        /// <summary>
        /// ExecuteQuery returns before the DTM's answer is copied into the result, so the loop
        /// polls for up to 5 s. The assert then fails the test instead of letting it hang. Stop
        /// runs even when an assert fails.
        /// </summary>
        private static void Run(ChannelBase channel, ChannelQuery query)
        {
            channel.OnDTMExecuteCommandEvent += Answer;
            DiagnosticInfo diagnosticInfo;
            channel.Connect(out diagnosticInfo);
            try
            {
                AsyncQueryResult result = (AsyncQueryResult)channel.ExecuteQuery(query);
                DateTime end = DateTime.UtcNow.AddSeconds(5);
                while (!result.IsCompleted && DateTime.UtcNow < end)
                {
                    Thread.Sleep(10);
                }
                Assert.True(result.IsCompleted);
                Assert.Equal(new byte[] { 0x00, 0x07 }, result.Response.Data);
            }
            finally
            {
                channel.Stop();
            }
        }

        [Fact]
        public void QueriesGoToTheDtm_AndItsAnswerCompletesThem()
        {
            // FF: an FMS read of index 1220 (subindex, index, 4 reserved bytes).
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.dtm.ff";
            Run(new FFDTMChannelMaster(properties),
                new ChannelQuery { Context = new OperationContext(), Data = new byte[] { 0x00, 0x00, 0xC4, 0x04, 0x00, 0x00, 0x00, 0x00 } });
            // HART: command 0 as a short frame.
            Run(new HartDTMChannelMaster(),
                new ChannelQuery { Context = new OperationContext(), CommandNumber = 0, Data = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x80, 0x00, 0x00, 0x82 } });
        }

        /// <summary>
        /// The channels are returned with the handler attached and already connected. Stopping them
        /// is left to the caller.
        /// </summary>
        private static ChannelBase[] Channels(OnDTMExecuteCommandDelegate dtm)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.dtm.ff";
            ChannelBase[] channels = { new FFDTMChannelMaster(properties), new HartDTMChannelMaster() };
            foreach (ChannelBase channel in channels)
            {
                channel.OnDTMExecuteCommandEvent += dtm;
                DiagnosticInfo diagnosticInfo;
                channel.Connect(out diagnosticInfo);
            }
            return channels;
        }

        private static AsyncQueryResult Complete(ChannelBase channel)
        {
            ChannelQuery query = channel is HartDTMChannelMaster
                ? new ChannelQuery { Context = new OperationContext(), CommandNumber = 0, Data = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x80, 0x00, 0x00, 0x82 } }
                : new ChannelQuery { Context = new OperationContext(), Data = new byte[] { 0x00, 0x00, 0xC4, 0x04, 0x00, 0x00, 0x00, 0x00 } };
            AsyncQueryResult result = (AsyncQueryResult)channel.ExecuteQuery(query);
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!result.IsCompleted && DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
            }
            // The message names the channel type, so a failure shows which of the two channels did
            // not complete.
            Assert.True(result.IsCompleted, channel.GetType().Name);
            return result;
        }

        [Fact]
        public void OneOfTwoDevicesReleasing_LeavesTheChannelServingTheOther_AndEarlierAnswersIntact()
        {
            foreach (ChannelBase channel in Channels(Answer))
            {
                using (DataSource first = new DataSource { Identity = new DeviceIdentity { DeviceID = "1" } })
                using (DataSource second = new DataSource { Identity = new DeviceIdentity { DeviceID = "2" } })
                {
                    channel.RequestChannel(first);
                    channel.RequestChannel(second);
                    // This result completes before the first device is released. It must keep its
                    // data afterwards, and the channel must go on serving the second device.
                    AsyncQueryResult earlier = Complete(channel);
                    channel.ReleaseChannel(first);
                    Assert.Equal(new byte[] { 0x00, 0x07 }, Complete(channel).Response.Data);
                    Assert.Equal(new byte[] { 0x00, 0x07 }, earlier.Response.Data);
                    channel.ReleaseChannel(second);
                }
            }
        }

        [Fact]
        public void ADtmThatThrows_CompletesTheQueryAsBad()
        {
            foreach (ChannelBase channel in Channels(query => { throw new InvalidOperationException("DTM gone"); }))
            {
                // A throwing handler still completes the query within the wait, with status Bad,
                // rather than throwing out of ExecuteQuery.
                Assert.Equal(StatusCode.Bad.Code, Complete(channel).Response.StatusCode.Code);
                channel.Stop();
            }
        }

        [Fact]
        public void AnAnswerThatArrivesAfterTheSend_IsWaitedFor()
        {
            // The handler returns a result that is still incomplete and completes 100 ms later on
            // a pool thread. The channel must wait for it rather than take its empty response at
            // once.
            foreach (ChannelBase channel in Channels(query =>
            {
                AsyncQueryResult later = new AsyncQueryResult();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(100);
                    later.Response.StatusCode = StatusCode.Good;
                    later.Response.Data = new byte[] { 0x00, 0x07 };
                    // Status and data are set before IsCompleted, so a poller that sees completion
                    // finds them filled.
                    later.IsCompleted = true;
                });
                return later;
            }))
            {
                Assert.Equal(new byte[] { 0x00, 0x07 }, Complete(channel).Response.Data);
                channel.Stop();
            }
        }
    }
}
