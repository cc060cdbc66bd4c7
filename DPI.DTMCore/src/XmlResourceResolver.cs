using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Maps every schema import or include onto local files under one base folder and one protocol
    /// subfolder, and keeps each opened stream for later cleanup.
    /// </summary>
    public class XmlResourceResolver : XmlUrlResolver
    {
        /// <summary>
        /// This property gets value of type List of File Streams.
        /// This list will contain the streams of all files used in the current DTM.
        /// (Ex: Protocol schema files, device schema, common fdt schema)
        /// This list is created each time an XML file attempts to load any Schema using XML functions.
        /// </summary>
        public List<FileStream> LoadedStreams
        {
            get { return _LoadedStreams; }
        }
        private List<FileStream> _LoadedStreams = new List<FileStream>();
        private string _BaseSchemaLocation = string.Empty; //folder of main xml files
        private string _PrtclSchemaDir = string.Empty; //protocol files resides here

        /// <summary>
        /// Constructor for "XmlResourceResolver"
        ///  *** MUST be used before loading xml(XDocument) files because of the below points ***
        /// 1) creates the objects for holding the stream pointers of all XML schemas files 
        /// 2) API for resolving the xml file imports and includes found in the schemas
        /// </summary>
        public XmlResourceResolver(string baseSchemaLocation, string prtclSchemaDir)
        {
            _BaseSchemaLocation = baseSchemaLocation;
            _PrtclSchemaDir = prtclSchemaDir;            
        }

        /// <summary>
        /// this function will called for loading every schema in xmlsettings tag of the xml
        /// </summary>
        /// <param name="absoluteUri">
        /// Schema location. can be file or URI. we mainly have file locations in it.
        /// ex: fdtVersion2p2.xsd, HelloWorld_dtmDevTypes.xsd, prtcl_fieldbus1.xsd, prtcl_ProfisSclassTCTypes.xsd
        /// </param>
        /// <param name="role">not used by this application</param>
        /// <param name="ofObjectToReturn">not used by this application</param>
        /// <returns>the stream for that schema</returns>
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            FileStream fReturn = null;
            // Only the file name is kept, so any folder part of the requested URI is ignored and
            // every schema is looked up in the two local folders.
            string fName = Path.GetFileName(absoluteUri.LocalPath);

            //try to open for basic schemas
            string fPath = _BaseSchemaLocation + fName;
            if (File.Exists(fPath))
            {
                // Streams are opened here and never closed by this class; whoever owns
                // LoadedStreams must dispose them after loading.
                fReturn = new FileStream(fPath, FileMode.Open, FileAccess.Read);
            }
            else
            {
                //try to open for protocol schemas
                fPath = string.Format("{0}{1}\\{2}", _BaseSchemaLocation, _PrtclSchemaDir, fName);
                if (File.Exists(fPath))
                {
                    fReturn = new FileStream(fPath, FileMode.Open, FileAccess.Read);
                }
            }

            //save it in the list for cleanup later
            _LoadedStreams.Add(fReturn);
            return fReturn;
        }

        /// <summary>
        /// If there are nested level imports/includes in xsd, this function helps us to resolve them based on absolute/relative URI
        /// </summary>
        /// <param name="baseUri">
        /// for xmlSettings location element, it is fdtVersion2p2.xsd. for others it may be different
        ///  ex: fieldbus_foundation_specification_b_Attributes.xsd
        /// </param>
        /// <param name="relativeUri">
        /// base + relative uri(given in the xsd file) = new file to open(most of the times it is the device file)
        /// ex: fdtVersion2p2.xsd
        /// </param>
        /// <returns>an absolute URI</returns>
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            Uri uri = null;

            // An empty relative URI resolves to the base folder itself; otherwise the relative
            // text is appended as is, e.g. base + "fdtVersion2p2.xsd".
            if (string.IsNullOrEmpty(relativeUri))
            {
                uri = new Uri(_BaseSchemaLocation);
            }
            else
            {
                // The baseUri argument is ignored, so nested includes always resolve against the
                // base folder rather than the including file's location.
                uri = new Uri(_BaseSchemaLocation + relativeUri);
            }
            return uri;
        }
    }
}
