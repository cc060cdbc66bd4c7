/*
 * Validates an XML document against XSD schemas it discovers while reading, and loads it into an
 * XElement tree. Each load reads the input twice. First, PopulateSchemCache passes the document
 * through a validating reader; its events for "x-schema" attribute values make
 * SchemaLoadEventCallBack load the named XSD from the frame schema folder or its protocol
 * subfolder into _DynamicSchemaCollection. Then ReadXml reads again against that collection, and
 * ValidationCallBack records any failure. Results are left in XmlHasErrors, XmlParseError and
 * ElmentTree. After every load the schema readers and resolver streams are closed and the
 * collection is dropped, so schemas are found again on the next load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using SOLRELIO.Application;

namespace SOLRELIO.DTM
{
    public class XmlLoader : IDisposable
    {
        /// <summary>
        /// Holds the resolved file path or, for string loads, the whole XML text; it is quoted in
        /// error messages.
        /// </summary>
        private string _CurrentXmlDocument = string.Empty;
        /// <summary>
        /// Schemas gathered during the current load; set to null at the end of each load and
        /// recreated at the start of the next.
        /// </summary>
        private XmlSchemaCollection _DynamicSchemaCollection = new XmlSchemaCollection();
        private string _FrameSchemaLocation = string.Empty;
        /// <summary>
        /// Created on the first schema of a load and passed to the collection for the schema's own
        /// references; its LoadedStreams are closed after the load.
        /// </summary>
        private XmlResourceResolver _XmlResourceResolver;
        /// <summary>
        /// Readers added for each loaded schema; they are closed and the list cleared after every
        /// load.
        /// </summary>
        private List<XmlTextReader> _ListLoadedSchema = new List<XmlTextReader>();
        private XElement _ElmentTree;

        public XElement ElmentTree
        {
            get
            {
                return _ElmentTree;
            }
            set
            {
                _ElmentTree = value;
            }
        }

        /// <summary>
        /// Get/Set the Frame Schema Location
        /// </summary>
        public string SchemaLocation
        {
            get { return _FrameSchemaLocation; }
            // Changing the location discards cached schemas. A trailing backslash is added so file
            // names can be appended directly, e.g. "Schemas" becomes "Schemas\".
            set
            {
                if (_FrameSchemaLocation != value)
                {
                    _DynamicSchemaCollection = null;
                    _DynamicSchemaCollection = new XmlSchemaCollection();
                    _FrameSchemaLocation = value;
                    if (!_FrameSchemaLocation.EndsWith("\\"))
                    {
                        _FrameSchemaLocation += "\\";
                    }
                }
            }
        }
        /// <summary>
        /// Sets a result if the last ValidateAndLoadAndLoad Call has errors
        /// </summary>
        public bool XmlHasErrors
        {
            get;
            private set;
        }
        /// <summary>
        /// Parse error message.
        /// </summary>
        public string XmlParseError
        {
            get;
            private set;
        }


        /// <summary>
        /// Folder name under SchemaLocation that is tried when a referenced schema is not found
        /// directly in it.
        /// </summary>
        public string ProtocolSchemaDir
        {
            get;
            set;
        }

        /// <summary>
        ///Default Constructor 
        /// </summary>
        public XmlLoader()
        {
        }


        /// <summary>
        /// Returns the tree's markup after a clean load, otherwise the last parse error message.
        /// </summary>
        public override string ToString()
        {
            if (!XmlHasErrors)
            {
                return _ElmentTree.ToString();
            }
            else
            {
                Log.Error("XmlLoader::ToString: XML resource Schema has Errors");
            }
            return XmlParseError;
        }

        /// <summary>
        /// This method Loads the xml from the xml file.
        /// </summary>
        /// <param name="filename">The xml file to be loaded.</param>
        /// <param name="ignoreSchemaValidation">When true will ignore schema validation</param>
        public void ValidateAndLoadFromFile(string filename, bool ignoreSchemaValidation = false)
        {
            // An empty name marks the load as failed and throws before any reading. XmlHasErrors
            // is only reset after this check.
            if (string.IsNullOrEmpty(filename))
            {
                XmlHasErrors = true;
                XmlParseError = "_Logical: Empty file Name";
                Log.Error(XmlParseError);
                throw new ArgumentNullException(XmlParseError);
            }
            XmlHasErrors = false;
            if (_DynamicSchemaCollection == null)
            {
                _DynamicSchemaCollection = new XmlSchemaCollection();
            }
            // Names are resolved under a DTM folder: "dev.xml" is handed to App.GetAbsoultePath as
            // "DTM\dev.xml".
            _CurrentXmlDocument = App.GetAbsoultePath(string.Format("DTM\\{0}", filename));

            Log.Info("XMLLoader: ValidateAndLoadFromFile - Filename = " + filename);

            using (XmlTextReader textReader = new XmlTextReader(_CurrentXmlDocument))
            {
                textReader.DtdProcessing = DtdProcessing.Ignore;
                // With ignoreSchemaValidation true no schemas are gathered, so the second pass
                // runs against the freshly created, empty collection.
                if (!ignoreSchemaValidation)
                {
                    PopulateSchemCache(textReader);
                }
                textReader.Close();
            }
            // On a schema failure nothing is parsed. The tree is cleared, and every stream and
            // reader opened for schemas is closed before returning.
            if (XmlHasErrors)
            {
                _ElmentTree = null;
                _DynamicSchemaCollection = null;
                if (_XmlResourceResolver != null)
                {
                    foreach (FileStream tempFileStream in _XmlResourceResolver.LoadedStreams)
                    {
                        tempFileStream.Close();
                        tempFileStream.Dispose();
                    }
                }
                _XmlResourceResolver = null;
                foreach (XmlTextReader tempReader in _ListLoadedSchema)
                {
                    tempReader.Close();
                }
                _ListLoadedSchema.Clear();
                return;
            }
            // If we have no errors, Load the Xml Element Tree
            using (XmlTextReader textReader = new XmlTextReader(_CurrentXmlDocument))
            {
                textReader.DtdProcessing = DtdProcessing.Ignore;
                ReadXml(textReader);
                textReader.Close();
            }
            _DynamicSchemaCollection = null;
            if (_XmlResourceResolver != null)
            {
                foreach (FileStream tempFileStream in _XmlResourceResolver.LoadedStreams)
                {
                    tempFileStream.Close();
                    tempFileStream.Dispose();
                }
            }
            foreach (XmlTextReader tempReader in _ListLoadedSchema)
            {
                tempReader.Close();
            }
            _ListLoadedSchema.Clear();
            _XmlResourceResolver = null;
        }
        /// <summary>
        /// This method Loads the xml from the xml string
        /// </summary>
        /// <param name="Xml">The xml string to be loaded.</param>
        public void ValidateAndLoadFromXml(string Xml)
        {
            // A null Xml makes the StringReader constructor throw ArgumentNullException before any
            // state changes.
            StringReader sreader = null;
            sreader = new StringReader(Xml);
            XmlTextReader txtReader = new XmlTextReader(sreader);
            txtReader.DtdProcessing = DtdProcessing.Ignore;
            if (_DynamicSchemaCollection == null)
            {
                _DynamicSchemaCollection = new XmlSchemaCollection();
            }
            // The full XML text is stored here, so error messages quote the whole document.
            _CurrentXmlDocument = Xml;
            XmlHasErrors = false;
            PopulateSchemCache(txtReader);
            sreader.Close();
            txtReader.Close();
            // XmlHasErrors is cleared before the first pass, so only errors from this load count
            // here.
            if (XmlHasErrors)
            {
                if (_XmlResourceResolver != null)
                {
                    foreach (FileStream tempFileStream in _XmlResourceResolver.LoadedStreams)
                    {
                        tempFileStream.Close();
                        tempFileStream.Dispose();
                    }
                }
                _XmlResourceResolver = null;
                foreach (XmlTextReader tempReader in _ListLoadedSchema)
                {
                    tempReader.Close();
                }
                _ListLoadedSchema.Clear();
                _ElmentTree = null;
                _DynamicSchemaCollection = null;
                return;
            }
            // If we have no errors, Load the Xml Element tree

            sreader = null;
            // A fresh reader is needed because the first pass consumed the string.
            sreader = new StringReader(Xml);
            XmlTextReader txtReader1 = new XmlTextReader(sreader);
            txtReader1.DtdProcessing = DtdProcessing.Ignore;

            ReadXml(txtReader1);
            sreader.Close();
            txtReader1.Close();

            if (_XmlResourceResolver != null)
            {
                foreach (FileStream tempFileStream in _XmlResourceResolver.LoadedStreams)
                {
                    tempFileStream.Close();
                    tempFileStream.Dispose();
                }
            }
            foreach (XmlTextReader tempReader in _ListLoadedSchema)
            {
                tempReader.Close();
            }
            _ListLoadedSchema.Clear();
            _XmlResourceResolver = null;
            _DynamicSchemaCollection = null;
        }

        /// <summary>
        /// Skips to the first element node and loads that element with its subtree, raising
        /// validation events through ValidationCallBack.
        /// </summary>
        private void ReadXml(XmlTextReader textReader)
        {
            XmlValidatingReader valReader = new XmlValidatingReader(textReader);
            string _schemaDir = _FrameSchemaLocation.ToLower();
            // When the lowercased schema location contains a fixed folder name, validation is
            // turned off for this reader; the schemas are still attached.
            if (_schemaDir.Contains("abb industrial it"))
            {
                valReader.ValidationType = ValidationType.None;
            }
            valReader.Schemas.Add(_DynamicSchemaCollection);
            valReader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            XmlReader myXmlReader = valReader;
            while (myXmlReader.NodeType != XmlNodeType.Element)
                myXmlReader.Read();

            // This check covers only events raised while skipping to the root. Events during
            // XElement.Load set XmlHasErrors after the tree is assigned, so callers must test
            // XmlHasErrors, not just ElmentTree.
            if (!XmlHasErrors)
                _ElmentTree = XElement.Load(myXmlReader);
            else
                _ElmentTree = null;

            myXmlReader.Close();
            valReader.Close();
        }

        /// <summary>
        /// Reads the whole document only for the validation events that load the schemas it refers
        /// to; the parsed tree is discarded.
        /// </summary>
        private void PopulateSchemCache(XmlTextReader textReader)
        {
            XmlValidatingReader valReader = new XmlValidatingReader(textReader);
            string _schemaDir = _FrameSchemaLocation.ToLower();
            if (_schemaDir.Contains("abb industrial it"))
            {
                valReader.ValidationType = ValidationType.None;
            }
            valReader.Schemas.Add(_DynamicSchemaCollection);
            valReader.ValidationEventHandler += new ValidationEventHandler(SchemaLoadEventCallBack);

            XmlReader myXmlReader = valReader;
            while (myXmlReader.NodeType != XmlNodeType.Element)
            {
                myXmlReader.Read();
                // Stops skipping as soon as a schema could not be found, and the full read below
                // is then skipped too.
                if (XmlHasErrors)
                {
                    break;
                }
            }
            if (!XmlHasErrors)
                XElement.Load(myXmlReader);
            myXmlReader.Close();
        }

        /// <summary>
        /// Reacts only to events raised on an attribute whose value contains "x-schema". All other
        /// events are ignored in this pass, so they never mark the load as failed.
        /// </summary>
        private void SchemaLoadEventCallBack(Object sender, ValidationEventArgs args)
        {
            XmlReader senderReader = sender as XmlReader;


            //eg. (<fdt:RX type="x-schema:fdt_dd20_buslist.xsd" />)
            //Load xsd attribute texts e.g for fdt.xsd 
            if (senderReader.NodeType == XmlNodeType.Attribute && senderReader.Value.Contains("x-schema"))
            {
                //senderReader.Value - x-schema:fdt_dd20_buslist.xsd
                XDocument xDoc;
                string fileName = senderReader.Value;  //contains description of frame schema
                fileName = fileName.Replace("x-schema:", "");

                // The frame folder is tried first, then the protocol subfolder. IsWithinDirectory
                // rejects names such as "..\x.xsd" that resolve outside the folder.
                if (IsWithinDirectory(_FrameSchemaLocation, fileName) && File.Exists(_FrameSchemaLocation + fileName))
                {
                    // construct absolute schema path of frame schema
                    fileName = _FrameSchemaLocation + fileName;
                    Log.Error("xmlLoader: SchemaLoadEventCallBack- File path in FDT schema = " + fileName);
                    xDoc = XDocument.Load(fileName); //load the frame schema contents
                }
                //schema description of protcol specific schema is not available in FDT.xsd
                //in that case we try to construct the complete file path and load the xsd
                else if (IsWithinDirectory(_FrameSchemaLocation + ProtocolSchemaDir + "\\", fileName) &&
                         File.Exists(_FrameSchemaLocation + ProtocolSchemaDir + "\\" + fileName))
                {
                    fileName = _FrameSchemaLocation + ProtocolSchemaDir + "\\" + fileName;
                    Log.Error("xmlLoader: SchemaLoadEventCallBack- File path in protocol Directory = " + fileName);
                    xDoc = XDocument.Load(fileName);  
                }
                else
                {
                    // A missing schema records the error, and PopulateSchemCache then stops
                    // reading this document early.
                    XmlHasErrors = true;
                    XmlParseError = string.Format("Xml: \"{0}\"\nValidation failed:\nCannot find schema:{1}", _CurrentXmlDocument, fileName);
                    Log.Error(XmlParseError);
                    return;
                }
                
                try
                {
                    if (!XmlHasErrors)
                    {
                        if (_XmlResourceResolver == null)
                        {
                            _XmlResourceResolver = new XmlResourceResolver(_FrameSchemaLocation, ProtocolSchemaDir);
                        }
                       
                        //remove all the unwanted Spaces and get the clean text
                        String cleanXml = GetInnerXml(xDoc);

                        //get the contents of the xsd file into a string reader
                        using (StringReader sreader = new StringReader(cleanXml))
                        {
                            //create Xml text reader from the file contents
                            using (XmlTextReader txtReader = new XmlTextReader(sreader))
                            {
                                //add it to the array list,so that it can be closed 
                                _ListLoadedSchema.Add(txtReader);
                                // Keyed by the full attribute value, including the "x-schema:"
                                // part, with the resolver passed for the schema's own references.
                                _DynamicSchemaCollection.Add(senderReader.Value, txtReader, _XmlResourceResolver);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Exception at SchemaLoadEventCallBack", ex);
                    // Exceptions are logged and rethrown, ending the load; FdtXmlParser catches
                    // them and returns false.
                    throw;
                }
            }
        }


        /// <summary>
        /// Resolves both paths to full form and checks, ignoring case, that the file path starts
        /// with the folder plus a separator. With base "S\" and name "..\x.xsd", the file lands
        /// beside S and the check fails. Paths that make GetFullPath throw yield false.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string fileName)
        {
            try
            {
                // An empty base means the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(baseDir + fileName);
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Trims attribute values on every element, leaving element text as is, then serializes the
        /// document with indentation; a null document gives an empty string.
        /// </summary>
        private string GetInnerXml(XDocument xmlDoc)
        {
            string cleanXml = string.Empty;
            if (xmlDoc == null)
            {
                return cleanXml;
            }

            foreach (XElement xel in xmlDoc.Elements())
            {
                if (xel != null)
                {
                    TrimWhiteSpace(xel);
                }
            }
            cleanXml = xmlDoc.ToString(SaveOptions.None);

            return cleanXml;
        }

        private void TrimWhiteSpace(XElement element)
        {
            if (element == null)
            {
                return;
            }

            if (element.Attributes() != null)
            {
                foreach (XAttribute xa in element.Attributes())
                {
                    if (xa != null && xa.Value != null)
                    {
                        xa.Value = xa.Value.Trim();
                    }
                }
            }

            if (element.Elements() != null)
            {
                foreach (XElement xe in element.Elements())
                {
                    if (xe != null)
                    {
                        TrimWhiteSpace(xe);
                    }
                }
            }
        }

        /// <summary>
        /// Any other event, warnings included, fails the load and records its line and position.
        /// </summary>
        private void ValidationCallBack(Object sender, ValidationEventArgs args)
        {
            // The no-validation notice is not treated as a failure.
            if (args.Message.Contains("No validation occurred."))
            {
                return;
            }
        
            XmlHasErrors = true;
            XmlParseError = string.Format("Xml: \"{0}\"\nValidation failed:\nLine Number:{1}, Position: {2}\nReason: {3}",
                                                                                                            _CurrentXmlDocument,
                                                                                                            args.Exception.LineNumber,
                                                                                                            args.Exception.LinePosition,
                                                                                                            args.Message);
            Log.Error(XmlParseError);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Drops references only; streams and schema readers are closed at the end of each load
        /// instead.
        /// </summary>
        public void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _XmlResourceResolver = null;
                _DynamicSchemaCollection = null;
            }
        }
    }
}
