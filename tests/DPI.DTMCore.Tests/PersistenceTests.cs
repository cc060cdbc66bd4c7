using System;
using FdtFrameStandIn;
using SOLRELIO.DTM;
using Xunit;

namespace DPI.DTMCore.Tests
{
    /// <summary>
    /// Persistence: the DTM's data saved into the frame's stream or property bag and loaded
    /// back.
    /// </summary>
    public class PersistenceTests
    {
        [Fact]
        public void StreamSaveThenLoad_GivesBackEveryAttribute()
        {
            FrameStream stream = new FrameStream();
            using (WritePersistManager writer = new WritePersistManager(stream))
            {
                Assert.True(writer.Write("DtmName", "LorsaVan HART"));
                Assert.True(writer.Write("BusAddress", 3));
                // The $ characters are kept exactly as written.
                Assert.True(writer.Write("OffLineData", "VA_Tag$$$$$$TV-101"));
            }

            // The writer is closed before the stream is rewound and read from the start.
            stream.Rewind();
            using (ReadPersistManager reader = new ReadPersistManager(stream))
            {
                object value = null;
                Assert.True(reader.Read("DtmName", ref value));
                Assert.Equal("LorsaVan HART", value);
                Assert.True(reader.Read("BusAddress", ref value));
                // The integer comes back as the string "3".
                Assert.Equal("3", value);
                Assert.True(reader.Read("OffLineData", ref value));
                Assert.Equal("VA_Tag$$$$$$TV-101", value);
                // A name that was never written fails instead of giving a default.
                Assert.False(reader.Read("DeviceTag", ref value));
            }
        }

        [Fact]
        public void PropertyBagLoad_WithTheFramesErrorLog_ReadsTheValues()
        {
            FramePropertyBag bag = new FramePropertyBag();
            // No error log is passed for writing.
            using (WritePersistManager writer = new WritePersistManager(bag, null))
            {
                Assert.True(writer.Write("DtmName", "LorsaVan HART"));
                // A null value is not written.
                Assert.False(writer.Write("DeviceTag", null));
            }

            FrameErrorLog errorLog = new FrameErrorLog();
            using (ReadPersistManager reader = new ReadPersistManager(bag, errorLog))
            {
                object value = null;
                Assert.True(reader.Read("DtmName", ref value));
                Assert.Equal("LorsaVan HART", value);
                // A property the bag does not hold fails, and the bag logs it.
                Assert.False(reader.Read("DeviceTag", ref value));
            }
            // Only the failed read is logged; the failed write had no log to go to.
            Assert.Equal(new[] { "DeviceTag" }, errorLog.Errors);
        }
    }
}
