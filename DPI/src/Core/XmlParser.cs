/*
 * Loads an XML string into a read-only XPath document and looks up one node's text or attribute by
 * XPath, returning an empty string when nothing matches.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using SOLRELIO.Util;
using System.IO;

namespace SOLRELIO.Core
{
    public class XmlParser
    {
        #region Instance variables
        private XPathNavigator _XPathNavigator;
        #endregion

        #region Constructors
        public XmlParser(string xmlData)
        {
            var xmlSettings = new XmlReaderSettings();
            // Fragment conformance allows several top-level elements; malformed XML makes the
            // constructor throw.
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
             var xmlDocument = new XPathDocument(XmlReader.Create(new StringReader(xmlData), xmlSettings));
            _XPathNavigator = xmlDocument.CreateNavigator();
        }
        #endregion

        #region Public methods
        public string GetString(string xPath, string xPathAttr = "")
        {
            if (_XPathNavigator == null)
            {
                return String.Empty;
            }
            var node = _XPathNavigator.SelectSingleNode(xPath);
            if (node == null)
            {
                return String.Empty;
            }
            // A node with attributes yields only a named attribute's value, or empty if the
            // attribute is missing; with no name it returns empty even when the node has text.
            if (node.HasAttributes && xPathAttr == string.Empty)
            {
                return string.Empty;
            }
            if (node.HasAttributes && xPathAttr != string.Empty)
            {
                return node.GetAttribute(xPathAttr, string.Empty);
            }
            if (!node.HasAttributes)
            {
                return _XPathNavigator.SelectSingleNode(xPath).Value;
            }
            return string.Empty;
        }
        #endregion
    }
}
