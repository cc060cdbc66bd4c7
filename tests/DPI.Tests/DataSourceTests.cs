using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// A device data source over a dictionary of values: the core read and write that every
    /// protocol overrides.
    /// </summary>
    public class MemoryDataSource : DataSource
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly ManualResetEvent Gate = new ManualResetEvent(true);

        public MemoryDataSource()
            : base(NamedProperties.Split("CONNECTIONTYPE=test.memory;"))
        {
        }

        public void LoadFda(int deviceCode, string model = "Generic")
        {
            if (Identity == null)
            {
                Identity = new DeviceIdentity() { DeviceCode = deviceCode, DeviceModel = model };
            }
            LoadFDAConfiguration();
        }

        public void Cache(string name, object value)
        {
            SetCachedParameterData(name, value);
        }

        public ItemCollection Cached(ItemCollection items)
        {
            return GetCachedParameters(items);
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            Gate.WaitOne(5000);
            values = itemsToRead.Select(item => Values.ContainsKey(item.Name)
                ? new ItemValueResult(item.Name, 0u) { Value = Values[item.Name] }
                : new ItemValueResult(item.Name, 0x80000000u)).ToArray();
            diagnosticInfos = new DiagnosticInfo[values.Length];
            return values.All(v => StatusCode.IsGood(v.StatusCode)) ? StatusCode.Good : StatusCode.Bad;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            results = new ItemResult[itemsToWrite.Count];
            int index = 0;
            foreach (ItemValue itemValue in itemsToWrite)
            {
                Values[itemValue.Name] = itemValue.Value;
                results[index++] = new ItemResult(new Item(itemValue.Name), 0u);
            }
            return StatusCode.Good;
        }

        public override Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection itemCollection, CommandType cmdType)
        {
            return itemCollection.Cast<Item>().GroupBy(item => item.Name.Length > 4 ? "long" : "short").ToDictionary(group => group.Key, group => group.Select(item => item.Name).ToList());
        }
    }

    /// <summary>
    /// DataSource read/write scheduling, the write overloads, the parameter cache and the
    /// FDA load with its upload/download order.
    /// </summary>
    public class DataSourceTests
    {
        [Fact]
        public void AsyncReadAndWriteRunOnTheWorkerAndCallBack()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Values["Tag"] = "TT-101";
                ReadResponse readResponse = null;
                WriteResponse writeResponse = null;
                ManualResetEvent done = new ManualResetEvent(false);

                ItemValueCollection toWrite = new ItemValueCollection();
                toWrite.Add(new ItemValue("Setpoint", 12.5f));
                source.WriteAsync(new OperationContext(), toWrite, response => { writeResponse = response; });
                source.ReadAsync(new OperationContext(), new ItemCollection() { new Item("Tag"), new Item("Missing") }, response => { readResponse = response; done.Set(); });

                Assert.True(done.WaitOne(5000));
                Assert.False(StatusCode.IsGood(readResponse.Status));
                Assert.Equal("TT-101", readResponse.ResultCollection["Tag"].Value);
                Assert.False(StatusCode.IsGood(readResponse.ResultCollection["Missing"].StatusCode));
                Assert.True(StatusCode.IsGood(writeResponse.Status));
                Assert.Equal(12.5f, source.Values["Setpoint"]);

                ItemResult itemResult;
                DiagnosticInfo diagnosticInfo;
                Assert.True(StatusCode.IsGood(source.Write(new OperationContext(), new ItemValue("Tag", "TT-102"), out itemResult, out diagnosticInfo)));
                Assert.Equal("Tag", itemResult.Name);
                Assert.NotNull(diagnosticInfo);
                Assert.Equal("TT-102", source.Values["Tag"]);
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void StopReleasesQueuedRequestsWithoutCallback()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Gate.Reset();
                bool calledBack = false;
                source.ReadAsync(new OperationContext(), new ItemCollection() { new Item("Tag") }, response => { });
                Thread.Sleep(100);
                IAsyncResult queued = source.ReadAsync(new OperationContext(), new ItemCollection() { new Item("Tag") }, response => { calledBack = true; });
                source.Stop();
                source.Gate.Set();

                Assert.True(queued.IsCompleted);
                Thread.Sleep(100);
                Assert.False(calledBack);
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void CancelDropsTheQueuedWriteOfItsSessionAndLeavesTheRunningReadOfAnother()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Gate.Reset();
                Guid reader = Guid.NewGuid();
                Guid writer = Guid.NewGuid();
                ManualResetEvent readDone = new ManualResetEvent(false);
                bool written = false;
                source.ReadAsync(new OperationContext() { SessionID = reader }, new ItemCollection() { new Item("Tag") }, response => { readDone.Set(); });
                Thread.Sleep(100);
                ItemValueCollection toWrite = new ItemValueCollection();
                toWrite.Add(new ItemValue("Setpoint", 12.5f));
                source.WriteAsync(new OperationContext() { SessionID = writer }, toWrite, response => { written = true; });

                source.CancelRequests(writer);
                source.Gate.Set();

                Assert.True(readDone.WaitOne(5000));
                Thread.Sleep(100);
                Assert.False(written);
                Assert.False(source.Values.ContainsKey("Setpoint"));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void FdaLoadGivesOrderAndCacheOfTheDevice()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.LoadFda(0);
                Assert.NotNull(source.DeviceDefinition);

                List<List<string>> upload = source.GetUploadItemsInChronologicalOrder();
                Assert.Equal(new[] { "Tag", "Mode" }, upload[0]);
                Assert.Equal(new[] { "Setpoint" }, upload[1]);
                Assert.Equal(2, source.GetDownloadItemsInChronologicalOrder().Sum(group => group.Count));

                // Only the cacheable variable (cache="1") is served from the cache once set.
                source.Cache("Setpoint", 1.5f);
                source.Cache("Tag", "TT-101");
                ItemCollection cached = source.Cached(new ItemCollection() { new Item("Setpoint"), new Item("Tag"), new Item("Mode") });
                Assert.Equal(new[] { "Setpoint" }, cached.Cast<Item>().Select(item => item.Name));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void DisposedSourceLeavesTheRegistryDeviceForTheNextConnection()
        {
            MemoryDataSource first = new MemoryDataSource();
            first.LoadFda(0);
            first.Dispose();

            MemoryDataSource second = new MemoryDataSource();
            try
            {
                second.LoadFda(0);
                Assert.NotNull(second.DeviceDefinition.ClientDeviceDefinition);
                Assert.Equal(2, second.GetDownloadItemsInChronologicalOrder().Sum(group => group.Count));
            }
            finally
            {
                second.Dispose();
            }
        }

        [Fact]
        public void ObjectItemsToArrayKeepsTheItems()
        {
            ObjectItem objectItem = new ObjectItem() { Name = "Tag" };
            ObjectItemCollection objectItems = new ObjectItemCollection();
            objectItems.AddItem(objectItem);

            Assert.Same(objectItem, objectItems.ToArray().Single());
        }
    }
}
