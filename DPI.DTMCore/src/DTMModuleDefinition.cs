using System;
using System.Linq;
using System.Xml.Serialization;

using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents data and detail of a module
    /// deserilized from persistant channel configuration file or LoadChannel Method
    /// </summary> 
    [Serializable()]
    public class DTMModuleDefinition : ElementDefinition
    {
        /// <summary>
        /// Specifies the DTM Name
        /// </summary>
        [ConfigXMLFieldAttribute("optionalName")]
        public string OptionalName
        {
            get;
            set;
        }
    }
}
