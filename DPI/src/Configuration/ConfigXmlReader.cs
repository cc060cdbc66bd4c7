using System;
using Diagnostics = System.Diagnostics;
using IO = System.IO;
using System.Xml;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// XML reader over an in-memory copy of a config fragment that remembers its file name and
    /// source line offset.
    /// </summary>
    public class ConfigXmlReader : XmlTextReader, IDisposable
    {
        #region Properties
        public String Filename
        {
            get
            {
                return _Filename;                
            }
        }

        public Int32 LineNumber
        {
            get
            {
                // For offset 10 and reader line 3 the reported line is 12, the line in the
                // original file.
                if (_LineNumberIsConstant)
                    return _LineOffset;
                else if (_LineOffset > 0)
                    //We are taking line number as 1 higher than what the file contains so as to be on par with
                    //line numbers in text editor
                    return base.LineNumber + (_LineOffset - 1);
                else
                    return base.LineNumber;
            }
        }

        internal String RawXml
        {
            get
            {
                return _RawXml;
            }
        }
        #endregion

        public ConfigXmlReader(String rawXml, String filename, Int32 lineOffset)
            : this(rawXml, filename, lineOffset, false)
        {
        }

        #region Fields
        private String _Filename = String.Empty;
        private String _RawXml = String.Empty;
        private bool _LineNumberIsConstant;
        private Int32 _LineOffset;
        #endregion

        #region Constructor
        public ConfigXmlReader(String rawXml, String filename, Int32 lineOffset, bool lineNumberIsConstant) : base(new IO.StringReader(rawXml))
        {          
            // Clearing the resolver stops external DTDs and entities from being fetched while
            // reading configuration.
            XmlResolver = null;
            _RawXml = rawXml;
            _Filename = filename;
            _LineOffset = lineOffset;
            _LineNumberIsConstant = lineNumberIsConstant;
        }
        #endregion

        /// <summary>
        /// Returns a fresh reader positioned at the start of the same text, not at this reader's
        /// position.
        /// </summary>
        internal ConfigXmlReader Clone()
        {      
            return new ConfigXmlReader(_RawXml, _Filename, _LineOffset, _LineNumberIsConstant);
        }

        /// <summary>
        /// Extracts the containing xml configuration located in the passed in xml configuration reader
        /// </summary>
        /// <param name="configXmlReader"></param>
        /// <returns></returns>
        public static ConfigXmlReader GetInnerXmlConfigReader(ConfigXmlReader configXmlReader)
        {
            Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");
            
            
            // The line is captured before ReadInnerXml, which advances the reader past the
            // element.
            Int32 lineOffset = configXmlReader.LineNumber;
            String xmlConfigText = configXmlReader.ReadInnerXml();
            ConfigXmlReader xmlConfigReader = new ConfigXmlReader(xmlConfigText, configXmlReader.Filename,lineOffset);
            
            return xmlConfigReader;
        }

        /// <summary>
        /// Extracts the containing xml configuration located in the passed in xml configuration reader
        /// </summary>
        /// <param name="configXmlReader">reader containing the configuration file</param>
        /// <returns>xml configuration reader containing the matched section</returns>
        public static ConfigXmlReader GetXmlConfigReader(ConfigXmlReader configXmlReader)
        {
            Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");            

            // The line is captured before ReadOuterXml moves past the element, so the new reader
            // reports lines from the element start.
            Int32 lineNumber = configXmlReader.LineNumber;
            String xmlConfigText = configXmlReader.ReadOuterXml();
           

            ConfigXmlReader xmlConfigReader = new ConfigXmlReader(xmlConfigText, configXmlReader.Filename, lineNumber);

            return xmlConfigReader;

        }
        
           

        #region IDisposable Members
        ///<summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _RawXml = String.Empty;
                this.Close();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
