using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// The XML configuration loader: sections registered by type name, includes, typed
    /// elements built through TypeLoader, refine/remove/insert of elements.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "dpi-config-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(_Folder);
            File.WriteAllText(Path.Combine(_Folder, "main.xml"),
@"<configuration>
  <configSections>
    <section name=""configurationElementTypeSection"" type=""SOLRELIO.Configuration.ConfigurationElementTypeSection, DPI"" />
    <section name=""variableSection"" type=""SOLRELIO.Configuration.SmartParserSection, DPI"" />
    <section name=""includeSection"" type=""SOLRELIO.Configuration.IncludeSection, DPI"" />
  </configSections>
  <configurationElementTypeSection>
    <add typeof=""type"" name=""Variable"" type=""SOLRELIO.Common.FDAVariableDefinition, DPI"" />
  </configurationElementTypeSection>
  <variableSection>
    <add typeof=""Variable"" name=""A"" dataType=""UInt8"" cache=""2"" />
    <add typeof=""Variable"" name=""B"" dataType=""UInt16"" />
    <add typeof=""Variable"" name=""C"" dataType=""Float"" />
  </variableSection>
  <includeSection>
    <include path=""more.xml"" />
  </includeSection>
</configuration>");
            File.WriteAllText(Path.Combine(_Folder, "more.xml"),
@"<configuration>
  <variableSection>
    <refine typeof=""Variable"" name=""A"" dataType=""UInt32"" />
    <remove typeof=""Variable"" name=""B"" />
    <add typeof=""Variable"" name=""D"" dataType=""String"" insertAtBeginning=""true"" />
  </variableSection>
</configuration>");
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void LoadMergesIncludedFileIntoTypedElements()
        {
            FDADeviceConfiguration configuration = new FDADeviceConfiguration();
            Assert.True(configuration.Load(Path.Combine(_Folder, "main.xml")));

            Section variables = configuration.GetSection("variableSection");
            Assert.Equal(new[] { "D", "A", "C" }, variables.Children.Select(element => element.Name));
            FDAVariableDefinition a = Assert.IsType<FDAVariableDefinition>(variables.GetElement("A"));
            Assert.Equal("UInt32", a.DataType);
            Assert.Equal(2, a.Cache);
            Assert.True(a.IsCacheable);
            Assert.Equal("Variable", a.TypeOf);
        }

        [Fact]
        public void TypeEntryWithoutTypeofKeepsTheFollowingTypes()
        {
            string file = Path.Combine(_Folder, "untyped.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(_Folder, "main.xml")).Replace(
                "<add typeof=\"type\" name=\"Variable\"", "<add name=\"Untyped\" />\n    <add typeof=\"type\" name=\"Variable\""));
            FDADeviceConfiguration configuration = new FDADeviceConfiguration();
            Assert.True(configuration.Load(file));

            Assert.IsType<FDAVariableDefinition>(configuration.GetSection("variableSection").GetElement("A"));
        }

        [Fact]
        public void MissingOrRepeatedFileIsRefused()
        {
            FDADeviceConfiguration configuration = new FDADeviceConfiguration();
            Assert.False(configuration.Load(Path.Combine(_Folder, "absent.xml")));
            Assert.True(configuration.Load(Path.Combine(_Folder, "main.xml")));
            Assert.False(configuration.Load(Path.Combine(_Folder, "main.xml")));
            Assert.Null(SOLRELIO.Util.TypeLoader.LoadType("SOLRELIO.Common.NoSuchType, DPI"));
            Assert.Null(SOLRELIO.Util.TypeLoader.LoadType("SOLRELIO.Common.DeviceDefinition, NoSuchAssembly"));
        }
    }
}
