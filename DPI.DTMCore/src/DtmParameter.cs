/*
 * Reads and builds an FDT parameter XML document using the element and attribute helpers inherited
 * from FdtXmlParser. The properties read or write single attributes, either on the root node or on
 * the fdt:DtmDeviceType and DtmDevice elements. The Add methods build each new subtree detached
 * from the document. They attach it to an existing container such as fdt:DtmVariables,
 * fdt:BusCategories, fdt:ChannelReferences or fdt:SupportedLanguages, and fail with a logged error
 * when that container is absent. Every variable entry is built by CreateDtmVariableNode and then
 * receives one typed data element inside its Variant. GetExportedVariables walks that same layout
 * back into a name-to-value map.
 */
#region NameSpace

using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

#endregion

namespace SOLRELIO.DTM
{	
    /// <summary>
    /// Abstract, so only derived parser types are instantiated. It overrides LoadXml,
    /// RemoveDefaultElement and Dispose from FdtXmlParser and shares that base's loaded document,
    /// root node and element helpers.
    /// </summary>
    public abstract class DtmParameter : FdtXmlParser
	{	
        #region private fields

        /// <summary>
        /// Version of the fdt
        /// </summary>
        private int _FdtReleaseVersion;

        /// <summary>
        /// fDA configuration
        /// </summary>
        private FDADeviceConfiguration _FDAConfiguration;
         #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DtmParameter"/> class.
        /// </summary>
        /// <param name="schemaPath">Schema path.</param>
        /// <param name="fdtReleaseVersion">Version of the fdt.</param>
        /// <param name="fdaConfiguration">FDA configuration.</param>
        public DtmParameter(string schemaPath, int fdtReleaseVersion ,FDADeviceConfiguration fdaConfiguration):base(schemaPath)
        {            
            // The stored FDT release version is read only by CreateDtmVariableNode. A value of 0
            // builds variables without Ranges and SemanticInformation, and any other value adds
            // them.
            _FdtReleaseVersion = fdtReleaseVersion;
            // The FDA configuration is used only by CreateEnumeratorVariable to look up variable
            // and enumeration definitions, and Dispose clears it again.
            _FDAConfiguration = fdaConfiguration;
        }
           

            /// <summary>
            /// Initializes a new instance of the <see cref="DtmParameter"/> class.
            /// </summary>
            /// <param name="schemaPath">Schema path.</param>
            /// <param name="protocolSchemaPath">Protocol schema path.</param>
            /// <param name="fdtReleaseVersion">Version of the fdt.</param>
        public DtmParameter(string schemaPath, string protocolSchemaPath, int fdtReleaseVersion)
            : base(schemaPath,protocolSchemaPath)
        {           
            // This constructor leaves the FDA configuration null. On instances built this way,
            // CreateEnumeratorVariable always returns null, so AddDtmEnumVariableData always
            // returns false.
            _FdtReleaseVersion = fdtReleaseVersion;
        }
        #endregion

        #region public properties
        
        /// <summary>
        /// Gets or sets the DTM storage state.
        /// </summary>
        /// <value>The DTM storage state.</value>        
        public string DTMStorageState
        {
            
            get
            {

                // The getter reads the unprefixed name storageState with the "FDT" context
                // argument, while the setter writes fdt:storageState on the root node. Keep both
                // sides consistent when changing either. An empty or missing result is logged but
                // still returned, so callers receive null or empty text unchanged.
                string storageSate = GetAttribute("storageState", "FDT");
               if(string.IsNullOrEmpty(storageSate))
               {
                   Log.Error("DtmParameter::DTMStorageState: Failed to get storageState attribute");
               }
                return storageSate;
            }
            set
            {
               

               // A failed update is only logged; the setter has no way to report it to the caller.
               bool updationOk = UpdateAttribute("fdt:storageState", value, _FDTRootNode);

               if (!updationOk)
               {
                   Log.Error("DtmParameter::DTMStorageState: Failed to Update fdt:storageState attribute"); 
               }
            }
        }
        
        /// <summary>
        /// Gets or sets the state of the data set.
        /// </summary>
        /// <value>The state of the data set.</value>
        public string DataSetState
        {
            get 
            {
                // Follows the same read pattern as DTMStorageState: an unprefixed name with the
                // "FDT" context, and an empty result that is logged and then returned.
                string dataSetState = GetAttribute("dataSetState", "FDT");
               if(string.IsNullOrEmpty(dataSetState))
               {
                   Log.Error("DtmParameter::DataSetState: Failed to get dataSetState attribute");
               }               
               return dataSetState;
            }
            set
            {
                // Written on the root node under the prefixed name, mirroring the DTMStorageState
                // setter.
                bool updationOk = UpdateAttribute("fdt:dataSetState", value, _FDTRootNode);

                if (!updationOk)
                {
                    Log.Error("DtmParameter::DataSetState: Failed to Update fdt:dataSetState attribute"); 
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the device tag.
        /// </summary>
        /// <value>The device tag.</value>
        public string DeviceTag
        {
            get 
            {
                // Unlike the root-level properties, the tag is read and written under the
                // DtmDevice element, and the getter already uses the prefixed name fdt:tag.
                string deviceTag = GetAttribute( "fdt:tag","DtmDevice");
               if(string.IsNullOrEmpty(deviceTag))
               {
                   Log.Error("DtmParameter::DeviceTag: Failed to get deviceTag attribute");
               } 
               return deviceTag;
            }
            set
            {
                // The setter passes the element name DtmDevice as text, whereas the root-level
                // setters pass the root node itself.
                bool updationOk = UpdateAttribute("fdt:tag", value, "DtmDevice");

                if (!updationOk)
                {
                    Log.Error("DtmParameter::DeviceTag: Failed to set fdt:tag attribute"); 
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [modified in device].
        /// </summary>
        /// <value><c>true</c> if [modified in device]; otherwise, <c>false</c>.</value>
        public bool ModifiedInDevice
        {
            get
            {              
               bool isModified = false;
               // A missing or empty attribute is logged and mapped to false rather than returned
               // as an error.
               string  modified = GetAttribute("modifiedInDevice", "FDT");

               if(string.IsNullOrEmpty(modified))
               {
                   Log.Error("DtmParameter::ModifiedInDevice: Failed to get modifiedInDevice attribute"); 
                   return isModified;
               }

               // Only the exact text "0" yields false. Thus "0" gives false, while "1" or any
               // other non-empty text gives true.
               isModified = !modified.Equals("0");

               return isModified;
            }
            set
            {
               // Convert.ToInt32 on a bool yields 1 for true and 0 for false. The attribute is
               // therefore stored as "1" or "0", which the getter turns back into the same bool.
               int iValue = Convert.ToInt32(value);

               string sValue = iValue.ToString();

               bool updationOk = UpdateAttribute("fdt:modifiedInDevice", sValue, _FDTRootNode);

               if (!updationOk)
               {
                   Log.Error("DtmParameter::ModifiedInDevice: Failed to set fdt:modifiedInDevice attribute");
               }
            }
        }

        /// <summary>
        /// Gets or sets the dtm dev type ID.
        /// </summary>
        /// <value>The dtm dev type ID.</value>
        public string DtmDevTypeID
        {
            get 
            {
                // The device-type properties all address the fdt:DtmDeviceType element by their
                // unprefixed attribute names. Empty results are logged and returned unchanged.
                string dtmDevTypeId = GetAttribute("dtmDevTypeID", "fdt:DtmDeviceType");
               if(string.IsNullOrEmpty(dtmDevTypeId))
               {
                   Log.Error("DtmParameter::DtmDevTypeID: Failed to get dtmDevTypeID attribute"); 
               }
               
               return dtmDevTypeId;
            }
            set
            {
                // This setter goes through AddAttribute, as do DeviceTypeInformationPath and
                // DtmDevTypeIDVersion. ManufacturerId, DeviceTypeID, ClassificationID and
                // DeviceTypeInformation go through UpdateAttribute instead.
                bool addinOk = AddAttribute("dtmDevTypeID", value, "fdt:DtmDeviceType");

                if (!addinOk)
                {
                    Log.Error("DtmParameter::DtmDevTypeID: Failed to Add dtmDevTypeID attribute"); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the manufacturer id.
        /// </summary>
        /// <value>The manufacturer id.</value>
        public string ManufacturerId
        {
            get 
            {
                string manufacID = GetAttribute("manufacturerId", "fdt:DtmDeviceType");

               if(string.IsNullOrEmpty(manufacID))
               {
                   Log.Error("DtmParameter::ManufacturerId: Failed to get manufacturerId attribute"); 
               }
                return manufacID; 
            }
            set
            {
                // The setter uses UpdateAttribute on fdt:DtmDeviceType, and a failure is only
                // logged.
                bool updationOk = UpdateAttribute("manufacturerId", value, "fdt:DtmDeviceType");

                if (!updationOk)
                {
                    Log.Error("DtmParameter::ManufacturerId: Failed to Update manufacturerId attribute"); 
                }

            }
        }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public string DeviceTypeID
        {
            get
            {
                string deviceTypeId = GetAttribute("deviceTypeId", "fdt:DtmDeviceType");

               if(string.IsNullOrEmpty(deviceTypeId))
               {
                   Log.Error("DtmParameter::GetDeviceTypeId: Failed to get deviceTypeId attribute");
               }
                return deviceTypeId;
            }
            set
            {
                bool updationOk = UpdateAttribute("deviceTypeId", value, "fdt:DtmDeviceType");

                if (!updationOk)
                {
                    Log.Error("DtmParameter::SetDeviceTypeId: Failed to Update deviceTypeId attribute"); 
                }
            }
        }
		
		  /// <summary>
        /// Gets or sets the classification ID.
        /// </summary>
        /// <value>The classification ID.</value>
        public string ClassificationID
        {
            get
            {
                string classificationID = GetAttribute("classificationId", "fdt:DtmDeviceType");

               if(string.IsNullOrEmpty(classificationID))
               {
                   Log.Error("DtmParameter::ClassificationId: Failed to get classificationId attribute");
               }
                return classificationID;
            }
            set
            {
                bool updationOk = UpdateAttribute("classificationId", value, "fdt:DtmDeviceType");

                if (!updationOk)
                {
                    Log.Error("DtmParameter::ClassificationId: Failed to Update classificationId attribute"); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the type information path.
        /// </summary>
        /// <value>The type information path.</value>
        public string DeviceTypeInformationPath
        {
            get 
            {
                string deviceTypeInfoPath = GetAttribute("deviceTypeInformationPath", "fdt:DtmDeviceType");

               if(string.IsNullOrEmpty(deviceTypeInfoPath))
               {
                   Log.Error("DtmParameter::DeviceTypeInformationPath: Failed to get deviceTypeInformationPath attribute");
               }
               return deviceTypeInfoPath; 
            }
            set
            {
                bool addinOk = AddAttribute("deviceTypeInformationPath", value, "fdt:DtmDeviceType");

                if (!addinOk)
                {
                    Log.Error("DtmParameter::SetDeviceTypeInformationPath: Failed to Add deviceTypeInformationPath attribute"); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the type information.
        /// </summary>
        /// <value>The type information.</value>
        public string DeviceTypeInformation
        {
            get 
            {
                // Reads the deviceTypeInformation attribute, which is distinct from the
                // deviceTypeInformationPath attribute read by the property above.
                string deviceTypeInfoPath = GetAttribute("deviceTypeInformation", "fdt:DtmDeviceType");

               if(string.IsNullOrEmpty(deviceTypeInfoPath))
               {
                   Log.Error("DtmParameter::DeviceTypeInformationPath: Failed to get deviceTypeInformation attribute");
               }
               return deviceTypeInfoPath; 
            }
            set
            {
                bool updationOk = UpdateAttribute("deviceTypeInformation", value, "fdt:DtmDeviceType");

                if (!updationOk)
                {
                    Log.Error("DtmParameter::DeviceTypeInformation: Failed to Update deviceTypeInformation attribute"); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the dtm dev type ID version.
        /// </summary>
        /// <value>The dtm dev type ID version.</value>
        public string DtmDevTypeIDVersion
        {
            get
            {
                string dtmDevTypeIDVersion = GetAttribute("dtmDevTypeIDVersion", "fdt:DtmDeviceType");

                if (string.IsNullOrEmpty(dtmDevTypeIDVersion))
                {
                    Log.Error("DtmParameter::DtmDevTypeIDVersion: Failed to get dtmDevTypeIDVersion attribute");
                }
                return dtmDevTypeIDVersion;
            }
            set
            {
                // The version is written with AddAttribute on fdt:DtmDeviceType; a failure reaches
                // only the log.
                bool addinOk = AddAttribute("dtmDevTypeIDVersion", value, "fdt:DtmDeviceType");

                if (!addinOk)
                {
                    Log.Error("DtmParameter::SetDtmDevTypeIDVersion: Failed to Add dtmDevTypeIDVersion attribute"); 
                }
            }
        }
       
        #endregion


        #region internal method

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <returns></returns>
        public override bool LoadXml(string xmlString)
        {
            bool isLoaded = false;          
            // Callers receive the base load result unchanged.
            isLoaded =  base.LoadXml(xmlString);

            if (isLoaded)
            {
               XElement deviceTypeElement = GetElement("fdt:DtmDeviceType");
            }
        
            return isLoaded;
         }

        /// <summary>
        /// Removes the default element.
        /// </summary>
        /// <returns></returns>
        /// SRS:SOLRELIO_6_2_2_1_SRS_594_DTM_Core.doc 9.2.3:    SHALL remove the <fdt:BusCategory> element
        /// SRS:SOLRELIO_6_2_2_1_SRS_590_DTM_Core.doc 9.2.2:    SHALL remove the <fdt:LanguageId> element
        protected override bool RemoveDefaultElement()
        {
            //remove the Bus category element from parameter.xml
            bool IsRemoveOK = RemoveElement("fdt:BusCategory");

            if (!IsRemoveOK)
            {
                Log.Error("DtmParameter::RemoveDefaultElement: Failed to remove fdt:BusCategory Element");  
            }


            //remove the LanguageId element from parameter.xml
            IsRemoveOK =   RemoveElement("fdt:LanguageId");

            if (!IsRemoveOK)
            {
                Log.Error("DtmParameter::RemoveDefaultElement: Failed to remove fdt:LanguageId Element");  
            }
            
            // Both removals are attempted independently. The returned value is the outcome of the
            // LanguageId removal alone, and a BusCategory failure shows only in the log.
            return IsRemoveOK;
        }

        /// <summary>
        /// Adds the DTM number variable data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        /// <param name="applicationDomain">The application domain.</param>
        /// <param name="semanticId">The semantic id.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        public bool AddDtmNumberVariableData(string name, string dataType, string value, string applicationDomain, string semanticId, string lowerLimit, string upperLimit)
        {
            // The new variable stays detached until the final append to fdt:DtmVariables, so every
            // earlier false return leaves the document unchanged.
            bool updationOk = false;

           //Create DtmVariable Node with corresponding semantic, ranges and NumberData (Ln:7)
            XElement dtmVariableNode = CreateDtmVariableNode(name, dataType, applicationDomain, semanticId, lowerLimit, upperLimit);
            if (dtmVariableNode == null || dtmVariableNode.Value == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmNumberVariableData: Failed to Create the DtmVariableNode {0}, Returning False",dtmVariableNode));
                return false;
            }

            //Create numberDataNode(Ln:11)
            XElement numberDataNode = CreateNumberDataNode(value);
            // The number text is stored without any numeric check; only the Ranges limits are
            // validated, and that happens in CreateRangesNode.
            if (numberDataNode == null)
            {                
                Log.Error(string.Format("DtmParameter::AddDtmNumberVariableData: Failed to Create the NumberDataNode {0}, Returning False",numberDataNode));
                return false;
            }

            //Append the NumberDataNode  (Ln:12)
            XElement variantNode = GetElement("fdt:Variant", dtmVariableNode);
            if (variantNode == null)
            {
                Log.Error("DtmParameter::AddDtmNumberVariableData: Failed to get fdt:Variant attribute");
                return false;
            }

            // The data element goes into the Variant created by CreateValueNode.
            // GetExportedVariables later reads the value from the first child of that Variant, so
            // exactly one data element belongs there.
            variantNode.Add(numberDataNode);

            
            //Append the DtmVariableNode (Ln:15)
            XElement dtmVariablesNode = GetElement("fdt:DtmVariables");
            if (dtmVariablesNode == null)
            {
                Log.Error("DtmParameter::AddDtmNumberVariableData: Failed to get fdt:DtmVariables attribute");
                return false;
            }

            updationOk = true;
            // This append is the only step that changes the document.
            dtmVariablesNode.Add(dtmVariableNode);           


            return updationOk;
        }


        /// <summary>
        /// Adds the DTM string variable data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        /// <param name="applicationDomain">The application domain.</param>
        /// <param name="semanticId">The semantic id.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        public bool AddDtmStringVariableData(string name, string dataType, string value, string applicationDomain, string semanticId, string lowerLimit, string upperLimit)
        {
            //Create DtmVariable Node with corresponding semantic, ranges and StringData (Ln:7)
            XElement dtmVariableNode = CreateDtmVariableNode(name, dataType, applicationDomain, semanticId, lowerLimit, upperLimit);
            // The steps match AddDtmNumberVariableData, with a StringData element in place of
            // NumberData.
            if (dtmVariableNode == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmStringVariableData: Failed to Create DtmVariableNode {0},Returning False",dtmVariableNode));
                return false;
            }

            //Create stringDataNode(Ln:11)
            XElement stringDataNode = CreateStringDataElement(value);
            if (stringDataNode == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmStringVariableData: Failed to Create StringDataElement {0},Returning False",stringDataNode));
                return false;
            }

            //Append the StringDataNode within the Variant (Ln:13)
            XElement variantNode = GetElement("fdt:Variant", dtmVariableNode);
            if (variantNode == null)
            {
                Log.Error("DtmParameter::AddDtmStringVariableData: Failed to get fdt:Variant attribute, Returning False");
                return false;
            }
            // StringData carries its text in the string attribute, which is the attribute
            // GetExportedVariables reads back for this element name.
            variantNode.Add(stringDataNode);

            //Append the DTMVariableNode (Ln:14)
            XElement dtmVariablesNode = GetElement("fdt:DtmVariables");
            if (dtmVariablesNode == null)
            {
                Log.Error("DtmParameter::AddDtmStringVariableData: Failed to get fdt:DtmVariables attribute, Returning False");
                return false;
            }
            dtmVariablesNode.Add(dtmVariableNode);

            return true;
        }



        /// <summary>
        /// Adds the DTM time variable data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        /// <param name="applicationDomain">The application domain.</param>
        /// <param name="semanticId">The semantic id.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        public bool AddDtmTimeVariableData(string name, string dataType, string value, string applicationDomain, string semanticId, string lowerLimit, string upperLimit)
        {
            // A null or empty value skips parsing and reaches CreateTimeDataNode unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                DateTime dtValue = DateTime.MinValue;

                // DateTime.TryParse interprets the text with the current culture. Parseable text
                // is rewritten into a fixed 24-hour year-month-day pattern with a T before the
                // time, so seconds are kept but fractions of a second and any zone designation are
                // not written. Unparseable text fails here, before any node is built.
                if (DateTime.TryParse(value, out dtValue))
                {
                    value = dtValue.ToString("yyyy-MM-ddTHH:mm:ss");

                }
                else
                {
                    Log.Error(string.Format("DtmParameter::AddDtmTimeVariableData: Unable to convert the value {0} to date time format for Parameter {1} ", value, name));
                    return false;
                }
            }

            //Create DtmVariable Node with corresponding semantic, ranges and TimeData (Ln:8)
            XElement dtmVariableNode = CreateDtmVariableNode(name, dataType, applicationDomain, semanticId, lowerLimit, upperLimit);
            if (dtmVariableNode == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmTimeVariableData: Failed to Create the DtmVariableNode {0}, Returning False",dtmVariableNode));
                return false;
            }

            //Create TimeDataNode(Ln:15)
            XElement timeDataNode = CreateTimeDataNode(value);
            if (timeDataNode == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmTimeVariableData: Failed to Create the timeData {0}, Returning False",timeDataNode));
                return false;
            }

            ////Append the timeDataNode(Ln:18)
            XElement variantNode = GetElement("fdt:Variant", dtmVariableNode);
            if (variantNode == null)
            {
                Log.Error("DtmParameter::AddDtmTimeVariableData: Failed to get fdt:Variant attribute, Returning False");
                return false;
            }
            variantNode.Add(timeDataNode);

            //Append the DtmVariableNode in DtmVariables (Ln:19)
            XElement dtmVariablesNode = GetElement("fdt:DtmVariables");
            if (dtmVariablesNode == null)
            {
                Log.Error("DtmParameter::AddDtmTimeVariableData: Failed to get fdt:DtmVariables attribute, Returning False");
                return false;
            }
            // The variable is attached only after all parts have been created, so failures above
            // leave the document as it was.
            dtmVariablesNode.Add(dtmVariableNode);          

            return true;
        }

        /// <summary>
        /// Gets the exported variables.
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetExportedVariables()
        {
            //Initialize variablesDictionary
            Dictionary<string, string> variablesDictionary = new Dictionary<string, string>();

            //Get parent node
            XElement exportedVariablesXmlNode = GetElement("fdt:DtmVariables");

            // A missing container gives an empty dictionary rather than null, so callers can
            // iterate over the result without a null check.
            if (exportedVariablesXmlNode == null || exportedVariablesXmlNode.Elements() == null)
            {

                Log.Error("DtmParameter::GetExportedVariables: exportedVariables attribute is Null");  
                return variablesDictionary;
            }

            string sValue = string.Empty;

            // Each child is expected to follow the DtmVariable layout built by
            // CreateDtmVariableNode, with the value inside a nested fdt:Variant.
            foreach (XElement childNode in exportedVariablesXmlNode.Elements())
            {
                if (childNode != null)
                {
                    #region find the value node

                    XElement valueNode = GetElement("fdt:Variant", childNode);
                    if (valueNode != null)
                    {

                        // Only the first child of the Variant is examined. That is the single data
                        // element the Add methods place there; a Variant with no children causes
                        // the variable to be skipped.
                        XElement variantNode = valueNode.Elements().FirstOrDefault();
                                                                     
                        if (variantNode == null)
                        {
                            continue;
                        }

                        // The comparison uses LocalName, so the namespace prefix plays no part in
                        // choosing the branch.
                        string variantName = variantNode.Name.LocalName;
                        
                        if (variantName == "NumberData")                           
                        {
                           sValue = GetAttribute("number", variantNode);
                        }
                        else if (variantName == "StringData")                            
                        {
                            sValue = GetAttribute("string", variantNode);
                        }                        
                        else if (variantName == "TimeData")                            
                        {
                            sValue = GetAttribute("time", variantNode);
                        }
                        else
                        {
                            //Find the actual variable value
                            XElement enumContainerNode = variantNode.Elements().FirstOrDefault();
                            
                            if (enumContainerNode == null)
                            {
                                continue;
                            }

                            // Any other first child is treated as the EnumeratorVariable layout
                            // from CreateEnumeratorVariable. Its first child is fdt:Variable,
                            // whose first child is the selected EnumeratorEntry. When no entry was
                            // selected, Variable is empty and the variable is skipped here.
                            XElement enumeratedVariantNode = enumContainerNode.Elements().FirstOrDefault();
                            
                            if (enumeratedVariantNode == null)
                            {
                                continue;
                            }

                            string nodeName = enumeratedVariantNode.Name.LocalName;

                            if (nodeName == "EnumeratorEntry")                                
                            {
                                // For enumerators, the reported value is the entry's index
                                // attribute, not its name. For example, an entry with name Low and
                                // index 1 reports "1".
                                sValue = GetAttribute("index", enumeratedVariantNode);
                            }
                        }
                    }

                    string variableName = GetAttribute("name", childNode);

                    // When two variables share a name, the first one encountered is kept and later
                    // ones are ignored.
                    if (!variablesDictionary.ContainsKey(variableName))
                    {
                        variablesDictionary.Add(variableName, sValue); 
                    }
                    #endregion

                }
            }

            return variablesDictionary;
        }


        /// <summary>
        /// Adds the DTM enum variable data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        /// <param name="applicationDomain">The application domain.</param>
        /// <param name="semanticId">The semantic id.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        public bool AddDtmEnumVariableData(string name, string dataType, string value, string applicationDomain, string semanticId, string lowerLimit, string upperLimit)
        {
            // The flow matches AddDtmNumberVariableData, except that the data element comes from
            // CreateEnumeratorVariable and so depends on the FDA configuration.
            bool updationOk = false;

            //Create DtmVariable Node with corresponding semantic, ranges and NumberData (Ln:7)
            XElement dtmVariableNode = CreateDtmVariableNode(name, dataType, applicationDomain, semanticId, lowerLimit, upperLimit);
            if (dtmVariableNode == null || dtmVariableNode.Value == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmEnumVariableData: Failed to Create the DtmVariableNode {0}, Returning False",dtmVariableNode));
                return false;
            }

            //Create numberDataNode(Ln:11)
            XElement enumDataNode = CreateEnumeratorVariable(name, value);
            // A null here covers the failures in CreateEnumeratorVariable that occur before its
            // root element exists: an empty name, a missing FDA configuration, a variable that is
            // not an enum, or an unknown enumeration.
            if (enumDataNode == null)
            {
                Log.Error(string.Format("DtmParameter::AddDtmEnumVariableData: Failed to Create the NumberDataNode {0}, Returning False",enumDataNode));
                return false;
            }

            //Append the EnumeratorVariableNode  (Ln:12)
            XElement variantNode = GetElement("fdt:Variant", dtmVariableNode);
            if (variantNode == null)
            {
                Log.Error("DtmParameter::AddDtmEnumVariableData: Failed to get fdt:Variant attribute");
                return false;
            }

            variantNode.Add(enumDataNode);


            //Append the DtmVariableNode (Ln:15)
            XElement dtmVariablesNode = GetElement("fdt:DtmVariables");
            if (dtmVariablesNode == null)
            {
                Log.Error("DtmParameter::AddDtmEnumVariableData: Failed to get fdt:DtmVariables attribute");
                return false;
            }
            updationOk = true;

            // The variable is appended only after its Variant holds the enumerator subtree.
            dtmVariablesNode.Add(dtmVariableNode);


            return updationOk;
        }
        #region Enum Variables  Element Create

        /// <summary>
        /// Creates the enumerator variable.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected XElement CreateEnumeratorVariable(string name, string value)
        {
            XElement enumeratorVariableNode = null;

            // The name serves as the key for the variable definition lookup, so without a name
            // there is nothing to look up.
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to create the EnumeratorVariable, argument name is empty");  
                return enumeratorVariableNode;
            }

            if (_FDAConfiguration == null)
            {
                Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to create the EnumeratorVariable, FDA Configuration is null");  
                return enumeratorVariableNode;
            }

            // The as-cast gives null both when the name is unknown and when its definition is of a
            // different kind, so both cases end in the logged failure below.
            EnumVariableDefinition enumVariableDefinition = _FDAConfiguration.GetVariableDefinition(name) as EnumVariableDefinition;

            if (enumVariableDefinition == null || enumVariableDefinition.Enum == null)
            {
                Log.Error(string.Format("DtmParameter::CreateEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get variable definition (or) Enumeration for the variable {0}", name));  
                return enumeratorVariableNode;
            }

            // The variable's Enum value names the enumeration whose items become the entries.
            EnumerationDefinition enumerationDefinition = _FDAConfiguration.GetEnumeration(enumVariableDefinition.Enum);

            if (enumerationDefinition == null)
            {
                Log.Error(string.Format("DtmParameter::CreateEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Defintion for the variable {0}", name));  
                return enumeratorVariableNode;
            }

            enumeratorVariableNode = CreateElement("fdt:EnumeratorVariable");

            if (enumeratorVariableNode == null)
            {
                Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to create element fdt:EnumeratorVariable");  
                return    enumeratorVariableNode;
            }

            XElement enumVariableNode = CreateElement("fdt:Variable");

            if (enumVariableNode == null)
            {
                Log.Error("DtmParameter::CreateEnumeratorVariable:Unable to create element fdt:Variable for the Enumerator Variable");  
                return enumeratorVariableNode;               
            }

            XElement enumeratorEntriesNode = CreateElement("fdt:EnumeratorEntries");

            if (enumeratorEntriesNode == null)
            {
                Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to create element fdt:EnumeratorEntries for the Enumerator variable");  
                return enumeratorVariableNode;
            }
           

            bool bResult = false;
            // Each enumeration item becomes one EnumeratorEntry carrying its name and its Value as
            // the index. Every entry is listed under EnumeratorEntries, whether or not it is
            // selected.
            foreach (EnumItemDefinition item in enumerationDefinition.Children)
            {                

                XElement enumeratorEntry = CreateElement("fdt:EnumeratorEntry");

                if (enumeratorEntry == null)
                {
                    Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to create element fdt:EnumeratorEntry for the Enumerator Entries");  
                    return enumeratorVariableNode;
                }

                // Attribute failures here return early with the partly built EnumeratorVariable
                // rather than null.
                bResult = AddAttribute("name",item.Name.ToString() , enumeratorEntry);
                
                if (!bResult)
                {
                    Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to update the name value for the enumeratorEntry");  
                    return enumeratorVariableNode;
                }

                bResult = AddAttribute("index", item.Value.ToString(), enumeratorEntry);
               
                if (!bResult)
                {
                    Log.Error("DtmParameter::CreateEnumeratorVariable:Failed to update the index value for the enumeratorEntry");  
                    return enumeratorVariableNode;
                }

                enumeratorEntriesNode.Add(enumeratorEntry);

                // The selected entry is found by comparing the caller's value with the item's
                // Value as text. For example, "2" selects the item whose Value prints as "2",
                // while "02" selects none. The entry already has a parent, so LINQ to XML adds a
                // copy under fdt:Variable. No match leaves Variable empty, and several matches add
                // each one.
                if (value == item.Value.ToString())
                {
                    enumVariableNode.Add(enumeratorEntry);
                }
            }

            // Variable must come before EnumeratorEntries, because GetExportedVariables reads the
            // first child of the EnumeratorVariable to find the selected entry.
            enumeratorVariableNode.Add(enumVariableNode);
            enumeratorVariableNode.Add(enumeratorEntriesNode);
            
            return enumeratorVariableNode;
        }
        #endregion


        /// <summary>
        /// Adds the bus category.
        /// </summary>
        /// <param name="supportedProtocols">The supported protocols.</param>
        /// <returns></returns>
        public bool AddBusCategory(List<SupportedProtocols> supportedProtocols)
        {
            bool IsUpdationOk = false;
            
            // New BusCategory elements are appended to the existing fdt:BusCategories container. A
            // missing container returns false without adding anything.
            XElement busCategoriesNode = GetElement("fdt:BusCategories");
            if (busCategoriesNode == null)
            {
                Log.Error("DtmParameter::AddBusCategory: Failed to get fdt:BusCategories element from Parameter xml");  
                return IsUpdationOk;
            }

            foreach (SupportedProtocols eachSupportedProtocol in supportedProtocols)
            {
                //Create BusCategoryNodeFirst
                
                if (eachSupportedProtocol != null && !string.IsNullOrEmpty(eachSupportedProtocol.BusCategoryID)
                    && !string.IsNullOrEmpty(eachSupportedProtocol.BusCategoryName) && !string.IsNullOrEmpty(eachSupportedProtocol.CommunicationType))
                {
                    // Protocols that are null, or that lack an id, a name or a communication type,
                    // are skipped without a log entry.
                    XElement busCategoryNode = CreateElement("fdt:BusCategory");
                    if (busCategoryNode == null)
                    {
                        Log.Error("DtmParameter::AddBusCategory: Failed to get fdt:BusCategory element from Parameter xml");  
                        return IsUpdationOk;
                    }
                    
                    // Attribute failures are logged, yet the element is still built and added to
                    // the document.
                    IsUpdationOk = AddAttribute("busCategory", eachSupportedProtocol.BusCategoryID,busCategoryNode);
                    
                    if (!IsUpdationOk)
                    {
                        Log.Error(string.Format("DtmParameter::AddBusCategory: Failed to Update {0} attribute", eachSupportedProtocol.BusCategoryID));  
                    }
                    
                    IsUpdationOk =  AddAttribute("busCategoryName", eachSupportedProtocol.BusCategoryName,busCategoryNode);
                    
                    if (!IsUpdationOk)
                    {
                        Log.Error(string.Format("DtmParameter::AddBusCategory: Failed to Update {0} attribute", eachSupportedProtocol.BusCategoryName));                
                    }
                    
                    //SRS:SOLRELIO_6_2_2_1_SRS_595_DTM_Core.doc 9.2.4

                    XElement commTypeNode = CreateElement("fdt:CommunicationTypeEntry");                

                    if (commTypeNode == null)
                    {
                        Log.Error("DtmParameter::AddBusCategory: Failed to Create the fdt:CommunicationTypeEntry attribute, Returning False");  
                        // Earlier protocols have already been appended to the document by this
                        // point, so returning here leaves a partial list of categories.
                        return IsUpdationOk;
                    }
                    
                    IsUpdationOk =  AddAttribute("communicationType", eachSupportedProtocol.CommunicationType,commTypeNode);
                    
                    if (!IsUpdationOk)
                    {
                        Log.Error("DtmParameter::AddBusCategory: Failed to Add communicationType attribute");  
                    }

                    // Each bus category gets exactly one CommunicationTypeEntry child.
                    busCategoryNode.Add(commTypeNode);
                    
                    // Add this busCategoryNode in busCategory node
                    busCategoriesNode.Add(busCategoryNode);
                }
            }         

            // The result is the outcome of the last communicationType attribute added. It stays
            // false when no protocol passed the filter, which includes an empty list.
            return IsUpdationOk;
        }

        /// <summary>
        /// Sets the version information.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="vendor">The vendor.</param>
        /// <param name="version">The version.</param>
        /// <param name="date">The date.</param>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns></returns>
        /// SRS:SOLRELIO_6_2_2_1_SRS_581_DTM_Core.doc 9.1.1
        /// SRS:SOLRELIO_6_2_2_1_SRS_678_DTM_Core.doc 9.1.2
        /// SRS:SOLRELIO_6_2_2_1_SRS_588_DTM_Core.doc 9.1.3
        /// SRS:SOLRELIO_6_2_2_1_SRS_587_DTM_Core.doc 9.1.4
        public bool SetVersionInformation(string name, string vendor, string version, string date, string descriptor)
        {
            bool IsUpdationOk = false;

            // The five attributes of fdt:VersionInformation are updated in a fixed sequence. Each
            // failure is logged, and the remaining updates are still attempted.
            IsUpdationOk = UpdateAttribute("name", name, "fdt:VersionInformation");

            if (!IsUpdationOk)
            {
                Log.Error(string.Format("DtmParameter::SetVersionInformation: Failed to Update {0} attribute", name));  
            }

            IsUpdationOk =  UpdateAttribute("vendor", vendor, "fdt:VersionInformation");
            
            if (!IsUpdationOk)
            {
                Log.Error(string.Format("DtmParameter::SetVersionInformation: Failed to Update {0} attribute", vendor));
            }

            IsUpdationOk = UpdateAttribute("version", version, "fdt:VersionInformation");

            if (!IsUpdationOk)
            {
                Log.Error(string.Format("DtmParameter::SetVersionInformation: Failed to Update {0} attribute", version));
            }

            IsUpdationOk = UpdateAttribute("date", date, "fdt:VersionInformation");

            if (!IsUpdationOk)
            {
                Log.Error(string.Format("DtmParameter::SetVersionInformation: Failed to Update {0} attribute", date));
            }

            IsUpdationOk = UpdateAttribute("descriptor", descriptor, "fdt:VersionInformation");

            if (!IsUpdationOk)
            {
               Log.Error(string.Format("DtmParameter::SetVersionInformation: Failed to Update {0} attribute", descriptor));
            }

            // The returned value is the outcome of the descriptor update only; earlier failures
            // appear only in the log.
            return IsUpdationOk;

        }
        
        /// <summary>
        /// Adds the channel reference.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="busCategory">The bus category.</param>
        /// <param name="channelMode">The channel mode.</param>
        /// <returns></returns>
        /// SRS:SOLRELIO_6_2_2_1_SRS_322_DTM_Core.doc 5.9.9.3
        /// SRS:SOLRELIO_6_2_2_1_SRS_513_DTM_Core.doc 4.3.9.2
        /// SRS:SOLRELIO_6_2_2_1_SRS_983_DTM_Core.doc 4.3.9.3
        /// SRS:SOLRELIO_6_2_2_1_SRS_323_DTM_Core.doc 4.3.9.4
        public bool AddChannelReference(string channelName, string busCategory, string channelMode)
        {
            // The subtree is built detached: a ChannelReference with idref containing
            // ChannelInformation, which holds BusCategories with one BusCategory and ChannelModes
            // with one ChannelMode. It is attached to the document only at the end.
            bool IsUpdationOk = false;    
            
            //Create channelReference node with idref attribute
            XElement channelReferenceNode = CreateElement("fdt:ChannelReference");

            if (channelReferenceNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelReference attribute, Returning False");  
                return false;
            }
            
            IsUpdationOk = AddAttribute("idref", channelName, channelReferenceNode);
            
            // An idref failure aborts the method, whereas busCategory and channelMode attribute
            // failures further down are only logged.
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Add idref attribute, Returning False");  
                return false;
            }

            //Create channelInformationNode under channelReference
            XElement channelInformationNode = CreateElement("fdt:ChannelInformation");

            if (channelInformationNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelInformation attribute, Returning False");  
                return false;
            }
            channelReferenceNode.Add(channelInformationNode);

            //Create busCategories node under channelInformation
            XElement busCategoriesNode = CreateElement("fdt:BusCategories");
            
            if (busCategoriesNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:BusCategories attribute, Returning False");  
                return false;
            }
            channelInformationNode.Add(busCategoriesNode);
            
            //Create busCategory node under busCategories
            XElement busCategoryNode = CreateElement("fdt:BusCategory");

            if (busCategoryNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:BusCategory attribute, Returning False");  
                return false;
            }            
            busCategoriesNode.Add(busCategoryNode);

            //Add busCategory attribute
            IsUpdationOk = AddAttribute("busCategory", busCategory, busCategoryNode);           

            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Add busCategory attribute");  
            }
            
            //Create channelModes under channelInformation
            XElement channelModesNode = CreateElement("fdt:ChannelModes");

            if (channelModesNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelModes attribute, Returning False");  
                return false;
            }            
            channelInformationNode.Add(channelModesNode);

            //Create channelMode elements under channelModes
            XElement channelModeNode = CreateElement("fdt:ChannelMode");

            if (channelModeNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelMode attribute, Returning False");  
                return false;
            }            
            channelModesNode.Add(channelModeNode);

            IsUpdationOk = AddAttribute("channelMode", channelMode, channelModeNode);
            
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::AddChannelReference: Failed to Add channelMode attribute");  
            }

            //Now add this channel node under channelReferences node

            XElement channelReferencesNode = GetElement("fdt:ChannelReferences");

            // The fdt:ChannelReferences container is created on demand and inserted as the first
            // child of DtmDevice, so a second call finds and reuses it.
            if (channelReferencesNode == null)
            {
                //Create one if doesn't exists
                channelReferencesNode = CreateElement("fdt:ChannelReferences");
                if (channelReferencesNode == null)
                {
                    Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelReferences attribute, Returning False");  
                    return false;
                }

                // The lookup uses the unprefixed element name DtmDevice, the same name the
                // DeviceTag property passes.
                XElement dtmDeviceNode = GetElement("DtmDevice");

                if (dtmDeviceNode == null)
                {
                    Log.Error("DtmParameter::AddChannelReference: Failed to get dtmDevice attribute, Returning False");  
                    return false;
                }

                dtmDeviceNode.AddFirst(channelReferencesNode);
            }
            
            //Finally add this node
            channelReferencesNode.Add(channelReferenceNode);

            // Returns true even if the busCategory or channelMode attribute could not be added.
            return true;
        }


        /// <summary>
        /// Adds the channel reference1_ 2.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        /// <returns></returns>
        public bool AddChannelReference1_2(string channelName)
        {
            // This variant adds only the idref reference, without ChannelInformation, bus category
            // or channel mode children.
            bool IsUpdationOk = false;

            //Create channelReference node with idref attribute
            XElement channelReferenceNode = CreateElement("fdt:ChannelReference");

            if (channelReferenceNode == null)
            {
                Log.Error("DtmParameter::AddChannelReference1_2: Failed to Create the fdt:ChannelReference attribute, Returning False");  
                return false;
            }

            IsUpdationOk = AddAttribute("idref", channelName, channelReferenceNode);
            
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::AddChannelReference1_2: Failed to Add idref attribute, Returning False");  
                return false;
            }

            //Now add this channel node under channelReferences node

            XElement channelReferencesNode = GetElement("fdt:ChannelReferences");

            // The container handling is the same as in AddChannelReference: it is created under
            // DtmDevice when absent and reused afterwards.
            if (channelReferencesNode == null)
            {
                //Create one if doesn't exists
                channelReferencesNode = CreateElement("fdt:ChannelReferences");

                
                if (channelReferencesNode == null)
                {
                    Log.Error("DtmParameter::AddChannelReference: Failed to Create the fdt:ChannelReferences attribute, Returning False");  
                    return false;
                }


                XElement dtmDeviceNode = GetElement("DtmDevice");

                if (dtmDeviceNode == null)
                {
                    Log.Error("DtmParameter::AddChannelReference: Failed to get dtmDevice attribute, Returning False");  
                    return false;
                }

                dtmDeviceNode.AddFirst(channelReferencesNode);
            }

            //Finally add this node
            channelReferencesNode.Add(channelReferenceNode);

            return true;
        }



        #region Supported Languages

        /// <summary>
        /// Gets the supported languages definition.
        /// </summary>
        /// <param name="deviceDefinition">The device definition.</param>
        /// <returns></returns>
        private ConfigurationElement GetSupportedLanguagesDefinition(DeviceDefinition deviceDefinition)
        {
            ConfigurationElement supportedLanguages = null;

            if (deviceDefinition == null)
            {
                Log.Error("DtmParameters::GetLanguages: Failed to get Languages Definition. Element Definition missing in device registry");  
                return supportedLanguages;
            }

            // Only the first child whose runtime type is exactly ConfigurationElement is
            // considered, because derived types fail the typeof comparison. If that child has
            // another name, the result is null even when a later child is named
            // SupportedLanguages.
            IConfigurationElement tempElementDefinition = deviceDefinition.Children.Where(L => L.GetType() == typeof(ConfigurationElement)).FirstOrDefault();

            if (tempElementDefinition != null && tempElementDefinition.Name == "SupportedLanguages")
            {
                supportedLanguages = tempElementDefinition as ConfigurationElement;
            }
            return supportedLanguages;

        }

        /// <summary>
        /// Adds the supported languages.
        /// </summary>
        /// <param name="supportedLangs">The supported langs.</param>
        /// <returns></returns>
        /// SRS:SOLRELIO_6_2_2_1_SRS_568_DTM_Core.doc 9.2.1
        public bool AddSupportedLanguages(List<long> supportedLangs)
        {
            bool IsUpdationOk = false;
            
            // Language entries are appended to the existing fdt:SupportedLanguages container. When
            // that container is missing, the method returns false and adds nothing.
            XElement supportedLanguagesNode = GetElement("fdt:SupportedLanguages");
            if (supportedLanguagesNode == null)
            {                
                Log.Error("DtmParameter::AddSupportedLanguages: Failed to Create the fdt:SupportedLanguages attribute. SupportedLanguages element is Null");
                return IsUpdationOk;
            }

            // An empty list still produces one LanguageId entry with a fixed default id, so the
            // container receives at least one entry from this method.
            if (supportedLangs.Count > 0)
            {
                //Create languageIDNode under language node

                foreach (long language in supportedLangs)
                {

                    XElement languageIDNode = CreateElement("fdt:LanguageId");

                    if (languageIDNode == null)
                    {
                        Log.Error("DtmParameter::AddSupportedLanguages: Failed to Create the fdt:LanguageId attribute. LanguageId element is Null.");
                        // Languages added before a failure remain in the document.
                        return IsUpdationOk;
                    }

                    // Each id is written as decimal text through long.ToString.
                    IsUpdationOk = AddAttribute("languageId", language.ToString(), languageIDNode);

                    if (!IsUpdationOk)
                    {
                        Log.Error("DtmParameter::AddSupportedLanguages: Failed to Add Language ID attribute, returning false");  
                        return IsUpdationOk;
                    }
                    supportedLanguagesNode.Add(languageIDNode);
                 }
            }
            else
            {
                XElement languageIDNode = CreateElement("fdt:LanguageId");

                if (languageIDNode == null)
                {
                    Log.Error("DtmParameter::AddSupportedLanguages: Failed to Create the fdt:LanguageId attribute. LanguageId element is Null.");
                    return IsUpdationOk;
                }
                // The default id is written in the same attribute the loop uses for listed
                // languages.
                IsUpdationOk = AddAttribute("languageId", "1033", languageIDNode);
                if (!IsUpdationOk)
                {
                    Log.Error("DtmParameter::AddSupportedLanguages: Failed to Add Language ID attribute, returning false");
                    return IsUpdationOk;
                }
                supportedLanguagesNode.Add(languageIDNode);
            }
            
            return IsUpdationOk;
        }
        #endregion

        #region Variable Node Create


        /// <summary>
        /// Creates the DTM variable node.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="applicationDomain">The application domain.</param>
        /// <param name="semanticId">The semantic id.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        protected XElement CreateDtmVariableNode(string name, string dataType, string applicationDomain, string semanticId, string lowerLimit, string upperLimit)
        {
            bool IsUpdationOk = false;

            //Create dtmVariableNode(Ln:7)
            XElement dtmVariableNode = CreateElement("fdt:DtmVariable");
            
            // Returning null here lets the Add methods detect the failure with their null checks.
            if (dtmVariableNode == null)
            {
                return dtmVariableNode;
            }

            // A name failure is only logged, so the variable can still be added without a name. In
            // that case GetExportedVariables reads its key from the missing attribute.
            IsUpdationOk = AddAttribute("name", name, dtmVariableNode);
            
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::CreateDtmVariableNode: Failed to get name attribute");  
            }
            //Create valueNode(Ln:10)
            XElement valueNode = CreateValueNode(dataType);

            // A null Value node becomes the method result, so the partly built DtmVariable is
            // discarded and callers see null.
            if (valueNode == null)
            {
                return valueNode;
            }
            
            dtmVariableNode.Add(valueNode);

            // With version 0, the variable is only DtmVariable containing Value and Variant.
            if (_FdtReleaseVersion == 0)
            { 
                return dtmVariableNode;
            }


            // Ranges, when present, follow Value. A null result simply means no limits are
            // written.
            XElement rangesNode = CreateRangesNode(lowerLimit, upperLimit);
            //Note: No need to worry about the lims and ulims, since the node "Ranges" is optional

            if (rangesNode != null)
            {
                dtmVariableNode.Add(rangesNode);
            }
            //Create SematicInformation(Ln: 24)
            XElement semanticInformationNode = CreateElement("fdt:SemanticInformation");
            
            if (semanticInformationNode == null)
            {
                // A failure here discards the whole variable, even though Value was already built.
                return semanticInformationNode;
            }

            IsUpdationOk =  AddAttribute("applicationDomain", applicationDomain, semanticInformationNode);
            
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::CreateDtmVariableNode: Failed to add applicationDomain attribute");  
            }
  
            IsUpdationOk =  AddAttribute("semanticId", semanticId, semanticInformationNode);
            
            if (!IsUpdationOk)
            {
                Log.Error("DtmParameter::CreateDtmVariableNode: Failed to get semanticId attribute");  
            }

            // AddFirst places SemanticInformation ahead of Value, giving the child order
            // SemanticInformation, Value, Ranges.
            dtmVariableNode.AddFirst(semanticInformationNode);

            return dtmVariableNode;

        }

        /// <summary>
        /// Determines whether the specified value is numeric.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is numeric; otherwise, <c>false</c>.
        /// </returns>
        private bool IsNumeric(string value)
        {
            // Accepts lowercase hex with 0x, binary with 0b, octal digits after a leading zero, or
            // decimal with an optional sign, fraction and lowercase unsigned exponent. For
            // example, "100", "-5.5", "0.25", "017" and "1e3" pass, while "08", "1E3", "1e-3" and
            // "1,5" fail. There is no case-insensitive option, so "0xFF" also fails.
            return Regex.IsMatch(value, @"^(0x[0-9a-f]+|0b[01]+|0[0-7]*|((?!0)|[-+]|(?=0+\.))(\d*\.)?\d+(e\d+)?)$");
        }


        /// <summary>
        /// Creates the ranges node.
        /// </summary>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns></returns>
        protected XElement CreateRangesNode(string lowerLimit, string upperLimit)
        {
             XElement ranges = null;
            // Both limits are required. If either is missing, no Ranges element is produced and
            // nothing is logged; callers treat null as "no ranges".
            if (string.IsNullOrEmpty(lowerLimit) || string.IsNullOrEmpty(upperLimit))
            {   
                 return ranges;
            } 

            // Non-numeric limits also omit Ranges silently. Lower and upper are not compared, so a
            // lower limit above the upper one is written as given.
            if (!IsNumeric(lowerLimit) || !IsNumeric(upperLimit))
            {
                return ranges;
            }
            
            XElement rangesNode = CreateElement("fdt:Ranges");
            
            if (rangesNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:Ranges Element, Returning null element");  
                return rangesNode;
            }
            
            XElement rangeNode = CreateElement("fdt:Range");
           
            if (rangeNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:Range Element, Returning null element");  
                return rangeNode;
            }
            // Each child is added to its parent as soon as it exists. A later failure returns
            // null, which discards the partial Ranges together with its parent.
            rangesNode.Add(rangeNode);

            
            XElement lowerRangeNode = CreateElement("fdt:LowerRange");
            
            if (lowerRangeNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:LowerRange Element, Returning null element");  
                return lowerRangeNode;
            }
            rangeNode.Add(lowerRangeNode);
            
            // The limits are stored as NumberData elements, using the same number attribute as the
            // variable values.
            XElement lowerRangeNumberNode = CreateNumberDataNode(lowerLimit);
            
            if (lowerRangeNumberNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:NumberData Element for Lower Range, Returning null element");  
                return lowerRangeNumberNode;
            }
            lowerRangeNode.Add(lowerRangeNumberNode);


            XElement upperRangeNode = CreateElement("fdt:UpperRange");
            
            if (upperRangeNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:UpperRange Element, Returning null element");  
                return upperRangeNode;
            }
            rangeNode.Add(upperRangeNode);
            
            XElement upperRangeNumberNode = CreateNumberDataNode(upperLimit);
            
            if (upperRangeNumberNode == null)
            {
                Log.Error("DtmParameter::CreateRangesNode: Failed to Create fdt:NumberData Element for Upper Range, Returning null element");  
                return upperRangeNumberNode;
            }
            // The finished layout is Ranges, containing Range, which holds LowerRange and
            // UpperRange, each with one NumberData.
            upperRangeNode.Add(upperRangeNumberNode);

            return rangesNode;

        }

        /// <summary>
        /// Creates the number data node.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        protected XElement CreateNumberDataNode(string number)
        {
            XElement numberdataNode = CreateElement("fdt:NumberData");

            if (numberdataNode == null)
            {
               Log.Error("DtmParameter::CreateNumberDataNode: Failed to Create fdt:NumberData Element, Returning Empty numberDataNode");  
               return numberdataNode;
            }

           // An attribute failure is only logged. The element is still returned, so callers treat
           // it as success.
           bool numberUpdationOK = AddAttribute("number", number, numberdataNode);
            
            if (!numberUpdationOK)
            {
                Log.Error("DtmParameter::CreateNumberDataNode: Failed to Add number Attribute");  
            }
            return numberdataNode;
        }

        /// <summary>
        /// Creates the string data element.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        protected XElement CreateStringDataElement(string data)
        {
            XElement stringDataNode = CreateElement("fdt:StringData");

            if (stringDataNode == null)
            {
                Log.Error("DtmParameter::CreateStringDataElement: Failed to Create fdt:StringData Attribute");
                return stringDataNode;
            }

            // As with NumberData, the element is returned even when its string attribute could not
            // be added.
            bool stringDataUpdationOK = AddAttribute("string", data, stringDataNode);
            
            if (!stringDataUpdationOK)
            {
                Log.Error("DtmParameter::CreateStringDataElement: Failed to Add string Attribute");  
            }

            return stringDataNode;
        }


        /// <summary>
        /// Creates the time data node.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        protected XElement CreateTimeDataNode(string time)
        {


            XElement timeDataNode = CreateElement("fdt:TimeData");

            if (timeDataNode == null)
            {
                Log.Error("DtmParameter::CreateTimeDataNode: Failed to Create fdt:TimeData Attribute");  
                return timeDataNode;
            }

            // The time text arrives already normalized by AddDtmTimeVariableData, or as the
            // caller's empty value. An attribute failure is only logged.
            bool timeDataUpdationOK = AddAttribute("time", time, timeDataNode);

            if (!timeDataUpdationOK)
            {
                Log.Error("DtmParameter::CreateTimeDataNode: Failed to Add time Attribute");  
            }

            return timeDataNode;
        }

        /// <summary>
        /// Creates the value node.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        protected XElement CreateValueNode(string dataType)
        {
            // Value wraps a single Variant. The Add methods later locate that Variant to insert
            // their data element.
            XElement valueNode = CreateElement("fdt:Value");

            if (valueNode == null)
            {
                Log.Error("DtmParameter::CreateValueNode: Failed to Create fdt:Value Attribute");  
                return valueNode;
            }

            XElement variantNode = CreateVariantNode(dataType);

            // A Variant failure makes the Value result null too, which in turn makes
            // CreateDtmVariableNode return null.
            if (variantNode == null)
            {
                return variantNode;
            }            

            bool dataTypeUpdationOK = UpdateAttribute("dataType", dataType, variantNode);
            
            if (!dataTypeUpdationOK)
            {
                Log.Error("DtmParameter::CreateValueNode: Failed to Update dataType Attribute");  
            }
            //Append variant node to value
            valueNode.Add(variantNode);
            return valueNode;
        }


        /// <summary>
        /// Creates the variant node.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        protected XElement CreateVariantNode(string dataType)
        {
            XElement variantNode = CreateElement("fdt:Variant");

            if (variantNode == null)
            {
                return variantNode;
            }
            // The Variant carries only the dataType attribute here; the typed data element is
            // added later by the Add methods.
            bool dataTypeAdditionOK = AddAttribute("dataType", dataType, variantNode);

            if (!dataTypeAdditionOK)
            {
                Log.Error("DtmParameter::CreateVariantNode: Failed to Add dataType Attribute");  
            }



            return variantNode;
        }

        #endregion

        /// <summary>
        /// Disposes the specified is disposable.
        /// </summary>
        /// <param name="isDisposable">if set to <c>true</c> [is disposable].</param>
        protected override void Dispose(bool isDisposable)
        {
            // Only a true argument clears the FDA configuration and runs the base disposal; a
            // false argument does nothing in this override.
            if (isDisposable)
            {
                _FDAConfiguration = null;     
                base.Dispose(isDisposable);
            }
        }
         #endregion
       
    }
}
