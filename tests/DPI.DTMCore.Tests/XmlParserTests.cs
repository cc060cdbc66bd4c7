using SOLRELIO.DTM;
using Xunit;

namespace DPI.DTMCore.Tests
{
    /// <summary>
    /// FDT XML toolkit: prefixed names resolve against the document's namespaces; bad input fails.
    /// </summary>
    public class XmlParserTests
    {
        /// <summary>
        /// Exposes the protected attribute accessors of FdtXmlParser so the tests can call them.
        /// </summary>
        private class Parser : FdtXmlParser
        {
            public Parser() : base("/tmp/")
            {
            }

            public string Get(string attribute, string element)
            {
                return GetAttribute(attribute, element);
            }

            public bool Set(string attribute, string value, string element)
            {
                return UpdateAttribute(attribute, value, element);
            }
        }

        private const string UserMessage =
            "<FDT xmlns=\"urn:fdt:dtm\" xmlns:fdt=\"urn:fdt:datatypes\">" +
            "<FDTUserMessage title=\"LorsaVan\" messageType=\"messageInformation\"><fdt:TextLine fdt:string=\"Hello\"/></FDTUserMessage></FDT>";

        [Fact]
        public void LoadXml_ReadsAndUpdatesAttributes_AndBuildsTheDocument()
        {
            Parser parser = new Parser();
            Assert.True(parser.LoadXml(UserMessage));
            Assert.Equal("LorsaVan", parser.Get("title", "FDTUserMessage"));
            // Both names carry the "fdt" prefix, so they only match when it is resolved through
            // the document's xmlns:fdt declaration.
            Assert.Equal("Hello", parser.Get("fdt:string", "fdt:TextLine"));

            Assert.True(parser.Set("title", "Valve", "FDTUserMessage"));
            string xml = parser.Build();
            Assert.Contains("title=\"Valve\"", xml);
        }

        [Fact]
        public void LoadXml_RefusesMalformedXml()
        {
            Parser parser = new Parser();
            Assert.False(parser.LoadXml("<FDT><FDTUserMessage></FDT>"));
        }

        [Fact]
        public void LoadXml_RefusesADocumentWhoseSchemaTheFrameLacks()
        {
            Parser parser = new Parser();
            // Same document, but the default namespace now names a schema file that is not
            // available, so the load must fail.
            Assert.False(parser.LoadXml(UserMessage.Replace("urn:fdt:dtm", "x-schema:NoSuchSchema.xml")));
        }

        [Fact]
        public void LoadXml_AgainOnTheSameParser_AnswersForTheNewDocumentOnly()
        {
            Parser parser = new Parser();
            Assert.True(parser.LoadXml(UserMessage));
            // A refused load in between must not leave the earlier document answering.
            Assert.False(parser.LoadXml(UserMessage.Replace("urn:fdt:dtm", "x-schema:NoSuchSchema.xml")));
            Assert.True(parser.LoadXml(UserMessage.Replace("title=\"LorsaVan\"", "title=\"Valve\"")));
            Assert.Equal("Valve", parser.Get("title", "FDTUserMessage"));
        }

        [Fact]
        public void UserMessage_ReadsTheFramesAnswer()
        {
            FDTUserMessage message = new FDTUserMessage("/tmp/");
            // Only resultMessage is added; the message type still comes from the unchanged
            // messageType attribute.
            Assert.True(message.LoadXml(UserMessage.Replace("title=\"LorsaVan\"", "title=\"LorsaVan\" resultMessage=\"buttonOk\"")));
            Assert.Equal("buttonOk", message.GetResultMessage());
            Assert.Equal("messageInformation", message.GetMessageType());
        }
    }
}
