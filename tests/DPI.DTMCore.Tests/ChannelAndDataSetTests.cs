using System.Collections.Generic;
using FdtFrameStandIn;
using Jigfdt.Fdt100;
using SOLRELIO.DTM;
using Xunit;

namespace DPI.DTMCore.Tests
{
    /// <summary>
    /// Channels and data-set lock as a frame sees them.
    /// </summary>
    public class ChannelAndDataSetTests
    {
        [Fact]
        public void FrameEnumeratesTheChannelCollection()
        {
            ChannelDictionary channels = new ChannelDictionary();
            GenricFDTDTMChannel first = new GenricFDTDTMChannel();
            GenricFDTDTMChannel second = new GenricFDTDTMChannel();
            channels.Add("PV", first);
            channels.Add("SV", second);

            IFdtChannelCollection collection = channels;
            List<IFdtChannel> seen = new List<IFdtChannel>();
            System.Collections.IEnumerator enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                seen.Add((IFdtChannel)enumerator.Current);
            }

            // Enumeration follows the order in which the channels were added.
            Assert.Equal(new IFdtChannel[] { first, second }, seen);
            object byName = "SV";
            // Lookup is by channel name, and an unknown name gives null rather than throwing.
            Assert.Same(second, collection.get_Item(ref byName));
            object unknown = "TV";
            Assert.Null(collection.get_Item(ref unknown));
        }

        [Fact]
        public void DataSetLock_GoesThroughTheFrame_AndALockByOthersIsRespected()
        {
            FdtFrame frame = new FdtFrame("/tmp/");
            DataSetManager own = new DataSetManager(frame, "TV-101");

            Assert.True(own.LockDataset());
            Assert.True(own.IsDataSetLocked());
            // The frame now refuses the same data set to anyone else.
            Assert.False(frame.LockDataSet("TV-101"));
            // While this DTM owns the lock, another party is refused.
            Assert.False(own.OnLockDataSet("TV-101", "other"));
            Assert.True(own.UnlockDataset());
            Assert.False(own.IsDataSetLocked());

            // Locked by another user: no lock is asked of the frame.
            Assert.True(own.OnLockDataSet("TV-101", "other"));
            // With the data set locked by another user, this DTM's own lock is refused.
            Assert.False(own.LockDataset());
            // The frame still grants the lock, so the refused call did not take it there.
            Assert.True(frame.LockDataSet("TV-101"));
        }
    }
}
