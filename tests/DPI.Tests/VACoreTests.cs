using System;
using System.IO;
using System.Linq;
using PRINENOR.Core;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// The VA.Core configuration element classes read from device XML by the loader.
    /// (VAEnumDataItem is a DataItem, whose brushes need WPF: it does not load under Mono.)
    /// </summary>
    public class VACoreTests
    {
        [Fact]
        public void PollingAndTaskDefinitionsAreReadWithTheirTypes()
        {
            string file = Path.Combine(Path.GetTempPath(), "va-core-" + Guid.NewGuid().ToString("N") + ".xml");
            // configSections binds each section name to its parser class.
            // configurationElementTypeSection binds each typeof value to a VA.Core class, so the
            // typeof values in pollingSection and taskSection must be names listed there.
            File.WriteAllText(file,
@"<configuration>
  <configSections>
    <section name=""configurationElementTypeSection"" type=""SOLRELIO.Configuration.ConfigurationElementTypeSection, DPI"" />
    <section name=""pollingSection"" type=""SOLRELIO.Configuration.SmartParserSection, DPI"" />
    <section name=""taskSection"" type=""SOLRELIO.Configuration.SmartParserSection, DPI"" />
  </configSections>
  <configurationElementTypeSection>
    <add typeof=""type"" name=""PollingFreq"" type=""PRINENOR.Core.PollingFreqDefinition, VA.Core"" />
    <add typeof=""type"" name=""PollingRange"" type=""PRINENOR.Core.PollingRangeDefinition, VA.Core"" />
    <add typeof=""type"" name=""EventLogTask"" type=""PRINENOR.Core.EventLogTaskDefinition, VA.Core"" />
    <add typeof=""type"" name=""TaskItem"" type=""PRINENOR.Core.TaskItemDefinition, VA.Core"" />
  </configurationElementTypeSection>
  <pollingSection>
    <add typeof=""PollingFreq"" name=""Fast"" value=""500"">
      <add typeof=""PollingRange"" name=""Status"" location=""Holding"" startAddress=""100"" endAddress=""120"" isHartCommand=""true"" commandNumber=""3"" />
      <add typeof=""PollingRange"" name=""Broken"" startAddress=""x"" endAddress=""9"" />
    </add>
  </pollingSection>
  <taskSection>
    <add typeof=""EventLogTask"" name=""EventLog"" startAddress=""2000"" endAddress=""2999"">
      <add typeof=""TaskItem"" name=""Entry"" byte4=""1"" time=""2"" unit=""s"" />
    </add>
  </taskSection>
</configuration>");
            FDADeviceConfiguration configuration = new FDADeviceConfiguration();
            try
            {
                Assert.True(configuration.Load(file));

                PollingFreqDefinition fast = Assert.IsType<PollingFreqDefinition>(configuration.GetSection("pollingSection").GetElement("Fast"));
                // Value keeps the attribute text "500". StartAddress and EndAddress below are
                // converted to int, while CommandNumber stays a string.
                Assert.Equal("500", fast.Value);
                PollingRangeDefinition status = Assert.IsType<PollingRangeDefinition>(fast.GetElement("Status"));
                Assert.Equal("Holding", status.LocationType);
                Assert.Equal(100, status.StartAddress);
                Assert.Equal(120, status.EndAddress);
                Assert.True(status.IsHartCommand);
                Assert.Equal("3", status.CommandNumber);

                // A value that does not convert stops the reading of that element's attributes.
                PollingRangeDefinition broken = Assert.IsType<PollingRangeDefinition>(fast.GetElement("Broken"));
                // endAddress comes after the failing startAddress, so its "9" is never applied and
                // EndAddress keeps the default 0.
                Assert.Equal(0, broken.EndAddress);

                EventLogTaskDefinition eventLog = Assert.IsType<EventLogTaskDefinition>(configuration.GetSection("taskSection").GetElement("EventLog"));
                Assert.Equal(2000, eventLog.StartAddress);
                Assert.Equal(2999, eventLog.EndAddress);
                // Single(): the EventLog task holds exactly one child, the TaskItem.
                TaskItemDefinition entry = Assert.IsType<TaskItemDefinition>(eventLog.Children.Single());
                Assert.Equal("1", entry.Byte4);
                Assert.Equal("s", entry.Unit);
            }
            finally
            {
                // Dispose and delete run in finally, so a failed assertion leaves no temp file
                // behind.
                configuration.Dispose();
                File.Delete(file);
            }
        }
    }
}
