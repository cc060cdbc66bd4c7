using System;

using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents data and detail of a function 
    /// contains elements of DTMModuleDefinition
    /// </summary>
	[Serializable()]
    public class FunctionViewDefinition : ElementDefinition
    {
        /// <summary>
        /// Each property maps to one attribute of the configuration element; Mode is kept as raw
        /// text rather than an OperationMode.
        /// </summary>
        private string _Mode;
        /// <summary>
        /// Specifies the Mode of the DTM
        /// </summary>
        [ConfigXMLFieldAttribute("mode")]
        public string Mode
        {
            get 
            {
                return _Mode;
            }

            set
            {
                _Mode = value;
            }
        }
        
        /// <summary>
        /// The function id is read from the functionID attribute, and a missing attribute leaves it
        /// at 0.
        /// </summary>
        private int _FunctionId;
        /// <summary>
        /// Specifies the FunctionId of the DTM
        /// </summary>
        [ConfigXMLFieldAttribute("functionID")]
        public int FunctionId
        {
            get 
            {
                return _FunctionId;
            }

            set 
            {
                _FunctionId = value;
            }
        }

        private string _Menu;
        /// <summary>
        /// Specifies the Menu of the DTM
        /// </summary>
        [ConfigXMLFieldAttribute("menu")]
        public string Menu 
        {
            get 
            {
                return _Menu;
            }

            set 
            {
                _Menu = value;
            }
        }

        private string _ApplicationID;
        /// <summary>
        /// Specifies the ApplicationID of the DTM
        /// </summary>
        [ConfigXMLFieldAttribute("applicationID")]
        public string ApplicationID 
        {
            get 
            {
                return _ApplicationID;
            }

            set 
            {
                _ApplicationID = value;
            }
        }
    }
}
