using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using System.IO;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.MVC;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
    /// <summary>
    /// This Mediator is a singleton. Call the Instance method to obtain a reference to the only
    /// instance of this Mediator
    /// </summary>
    public class ImportExportMediator
    {
        /// <summary>
        /// Export file formats
        /// </summary>
        public enum ExportFileFormat
        {
            /// <summary>
            /// Only Standard output can be read back by ParseConfigurationFile; Txt has no reader
            /// in this class.
            /// </summary>
            Standard = 0,
            Txt = 1
        }

        #region Singleton Implementation
        /// <summary>
        /// this object's is volatile.
        /// </summary>
        private static volatile ImportExportMediator instance = null;

        /// <summary>
        /// Standard Singleton implementation.
        /// This constructor is private to avoid uncontrolled instantiation
        /// </summary>
        private ImportExportMediator()
        { }

        /// <summary>
        /// Creates the only instance of the Mediator if necessary 
        /// </summary>
        /// <returns>A reference to the mediator</returns>
        public static ImportExportMediator Instance()
        {
            //Thread safety: using a syncRoot object to ensure multiple threads can't create
            //more than one instance
            if (instance == null)
                lock (syncRoot)
                    //retest null because multiple threads may have entered into the lock
                    if (instance == null)
                        instance = new ImportExportMediator();
            // Non-null here: either created above or already set by another thread, which the
            // volatile field makes visible.
            return instance;
        }

        /// <summary>
        /// lock shared object
        /// </summary>
        private static object syncRoot = new object();
        #endregion

        /// <summary>
        /// Write on a file, all the objects of the current actuator
        /// </summary>
        /// <param name="outputfFilePath">File Path</param>
        /// <returns>ImportExportResult DTO</returns>
        public ExportResultDTO ExportCurrentActuatorToFile(string outputfFilePath)
        {
            // An empty selection structure is passed; which objects that exports depends on
            // ExportObjectsRawVal.
            return ExportCurrentActuatorToFile(outputfFilePath, new ObjectsSelectionMVCStructure(), ExportFileFormat.Standard);
        }

        /// <summary>
        /// Write on a file, all the objects of the current actuator
        /// </summary>
        /// <param name="outputfFilePath">File Path</param>
        /// <param name="objectSelections">Objects Data</param>
        /// <param name="fileFormat">Export file format</param>
        /// <returns>ImportExportResult DTO</returns>
        public ExportResultDTO ExportCurrentActuatorToFile(string outputfFilePath, ObjectsSelectionMVCStructure objectSelections, ExportFileFormat fileFormat)
        {
            ExportResultDTO result = null;

            // An enum value outside Standard and Txt falls through and the caller gets null rather
            // than a failed result.
            switch (fileFormat)
            {
                case ExportFileFormat.Standard:
                    result = StandardExport(outputfFilePath, objectSelections);
                    break;
                case ExportFileFormat.Txt:
                    result = TxtExport(outputfFilePath, objectSelections);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Standard Export mode
        /// </summary>
        /// <param name="outputfFilePath">File Path</param>
        /// <param name="objectSelections">Objects Data</param>
        /// <returns>ImportExportResult DTO</returns>
        private ExportResultDTO StandardExport(string outputfFilePath, ObjectsSelectionMVCStructure objectSelections)
        {
            // No exception escapes: every failure, including a bad path, comes back as Failed with
            // the exception's message.
            ExportResultDTO result = new ExportResultDTO();
            MemoryStream memoryStream = null;

            try
            {
                // The whole XML is built in memory first, so a failure while collecting object
                // values aborts before the output file is created or truncated.
                memoryStream = WriteXml(objectSelections);
                // FileMode.Create overwrites an existing file; if writing then fails, the file
                // stream is not closed in the catch block.
                FileStream fileStream = new FileStream(outputfFilePath, FileMode.Create);
                memoryStream.WriteTo(fileStream);
                memoryStream.Close();
                fileStream.Close();
                // Ok is set only after the file is written and closed.
                result.ResultState = ImportExportResultState.Ok;

                return result;
            }
            catch (Exception ex)
            {
                result.ResultState = ImportExportResultState.Failed;
                result.Message = ex.Message;
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
                return result;
            }
        }

        /// <summary>
        /// Txt export mode
        /// </summary>
        /// <param name="outputfFilePath">File Path</param>
        /// <param name="objectSelections">Objects Data</param>
        /// <returns>ImportExportResult DTO</returns>
        private ExportResultDTO TxtExport(string outputfFilePath, ObjectsSelectionMVCStructure objectSelections)
        {
            // Same contract as StandardExport: failures are returned as Failed, never thrown.
            ExportResultDTO result = new ExportResultDTO();
            StringBuilder sb = null;

            try
            {
                // Built in full before the file is touched, so an error while reading objects
                // leaves an existing file as it was.
                sb = WriteTxt(objectSelections);
                // WriteAllText uses UTF-8 without a byte order mark and replaces any existing
                // file.
                System.IO.File.WriteAllText(outputfFilePath, sb.ToString());
                result.ResultState = ImportExportResultState.Ok;
                return result;
            }
            catch (Exception ex)
            {
                result.ResultState = ImportExportResultState.Failed;
                result.Message = ex.Message;
                return result;
            }
        }


        /// <summary>
        /// Converts a Configuration File into a ConfigurationFileDTO
        /// </summary>
        /// <param name="configurationFullFileName">Configuration File full name</param>
        /// <returns>A ConfigurationFileDTO</returns>
        public ConfigurationFileDTO ParseConfigurationFile(string configurationFullFileName)
        {
            // Only reads and parses; nothing reaches the actuator until ImportConfigurationFile.
            // Errors from ReadXml propagate to the caller, unlike the export methods.
            return ReadXml(configurationFullFileName);
        }

        /// <summary>
        /// Import a configuration file into the actuator
        /// </summary>
        /// <param name="configurationFile">DTO</param>
        /// <returns>If the operation was successful or not</returns>
        public ImportResultDTO ImportConfigurationFile(ConfigurationFileDTO configurationFile)
        {
            // Failures are returned in the result, never thrown, as in the export methods.
            ImportResultDTO result = new ImportResultDTO();
            List<ObjectExceptionToLog> listObjExc = new List<ObjectExceptionToLog>();

            try
            {
                // The login check comes first, so an unauthenticated call fails even with a null
                // file.
                if (!CommunicationMediator.Instance().IsUserLoggedIn)
                {
                    throw new Exception(Properties.Resource.ErrUserNotLoggedIn);
                }
                if (configurationFile == null)
                {
                    throw new ArgumentNullException("configurationFile");
                }

                // Per-object problems are collected in listObjExc rather than thrown, so one bad
                // object does not stop the import of the rest.
                StarterMediator.Instance().CurrentActuator.ImportAllObjectsRawVal(
                       MediatorDomainParser.ParseRawObject(configurationFile.RawVals)
                    , listObjExc);
            }
            catch (Exception ex)
            {
                // Anything already collected in listObjExc is discarded here; the result carries
                // only the thrown message.
                result.ResultState = ImportExportResultState.Failed;
                result.FailureMessage = ex.Message;
                // On a thrown failure the list is empty, never null, so callers can enumerate it
                // without checking.
                result.ExceptionsOnObjects = new List<ObjectExceptionToLogDTO>();
                return result;
            }

            // Errors logged per object still count as a completed import, reported as
            // OkButErrorsLogged.
            if (listObjExc.Count > 0)
            {
                result.ResultState = ImportExportResultState.OkButErrorsLogged;
                // Empty rather than null, so callers can show it without a check.
                result.FailureMessage = "";
                result.ExceptionsOnObjects = MediatorDomainParser.ParseExceptionToLogList(listObjExc);
            }
            else
            {
                result.ResultState = ImportExportResultState.Ok;
                result.FailureMessage = "";
                result.ExceptionsOnObjects = new List<ObjectExceptionToLogDTO>();
            }

            return result;
        }

        #region Private methods

        /// <summary>
        /// Writes an Xml file
        /// </summary>
        /// <param name="objectSelections">Objects Data</param>
        /// <returns>The memory-trasfer xml file</returns>
        private MemoryStream WriteXml(ObjectsSelectionMVCStructure objectSelections)
        {
            // Create a new memorystream for the output xml
            MemoryStream mstream = new MemoryStream();

            // Create settings for the writer
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            // ReadXml depends on the indenting: after each VALUE and ADD it calls Read once, which
            // steps over the line break and indent before the next ADD or the closing OBJ. Without
            // the indenting, that Read would skip the tag itself and the import would throw.
            writerSettings.Indent = true;
            writerSettings.IndentChars = ("    ");
            writerSettings.NewLineChars = ("\r\n");
            writerSettings.OmitXmlDeclaration = false;
            // UTF8Encoding(false) writes no byte order mark, while the declaration still states
            // UTF-8.
            writerSettings.Encoding = new System.Text.UTF8Encoding(false);

            XmlWriter xmlWriter = XmlWriter.Create(mstream, writerSettings);

            try
            {
                // Document Start
                xmlWriter.WriteStartDocument();
                // ReadXml finds ACT, SOFTREV, EXPDATEHOUR, OBJ and ADS by name wherever they
                // occur, so the root name is never checked.
                xmlWriter.WriteStartElement("CONFIG");

                WriteXmlHeader(xmlWriter);
                WriteXmlBody(xmlWriter, objectSelections);

                // End element in reverse order, to ensure closing                        
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                // Closing the writer flushes it but leaves the MemoryStream usable; StandardExport
                // later copies it out with WriteTo, which works regardless of the stream position.
                xmlWriter.Close();
                return (mstream);
            }
            catch (Exception ex)
            {
                xmlWriter.Close();
                mstream.Close();
                throw ex;
            }
        }

        /// <summary>
        /// Writes the xml header part
        /// </summary>
        /// <param name="xmlWriter">xmlWriter</param>
        private void WriteXmlHeader(XmlWriter xmlWriter)
        {
            // ReadXml takes these fields by name, not by position. ACT comes back as plain text
            // without conversion, and EXPDATEHOUR must still parse after ReadXml turns every dot
            // into a colon.
            xmlWriter.WriteStartElement("HEADER");

            // Actuator
            xmlWriter.WriteElementString("ACT", Actuator.CurrentActuator.ActuatorID.ToString());

            // Software Revision
            xmlWriter.WriteElementString("SOFTREV", StarterMediator.Instance().SoftwareRevision);

            // Date and hour of the export
            xmlWriter.WriteElementString("EXPDATEHOUR", StarterMediator.GetLocalCurrentXMLDateTime());

            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// Writes the xml body part
        /// </summary>
        /// <param name="xmlWriter">XML TextWriter</param>
        /// <param name="objectSelections">data to write</param>
        private void WriteXmlBody(XmlWriter xmlWriter, ObjectsSelectionMVCStructure objectSelections)
        {
            //Object list part
            WriteObjectList(xmlWriter, objectSelections);
            
            //ADS File part
            WriteCurrentADSFile(xmlWriter);
        }

        /// <summary>
        /// Writes the object list on the file
        /// </summary>
        /// <param name="xmlWriter">XML TextWriter</param>
        /// <param name="objectSelections">Optional Object References per Actuator Objects List</param>
        private void WriteObjectList(XmlWriter xmlWriter, ObjectsSelectionMVCStructure objectSelections)
        {
            //Object List
            xmlWriter.WriteStartElement("OBJLIST");

            //only the marked objects
            IEnumerable<Domain.Actuator.Object.RawObject> rawObjects = Actuator.CurrentActuator.ExportObjectsRawVal(objectSelections.ReferencedObjectIDs, objectSelections.Offline);
            // OBJ elements follow the order of ExportObjectsRawVal, and ReadXml keeps that order
            // in RawVals.
            foreach (Domain.Actuator.Object.RawObject rawObject in rawObjects)
            {
                xmlWriter.WriteStartElement("OBJ");

                // ID first, then VALUE, then any ADD elements: ReadXml reads them strictly in this
                // order.
                xmlWriter.WriteElementString("ID", Convert.ToString(rawObject.ID));

                // Byte arrays go through ToExportationString; ReadXml reverses this with
                // ToImportationBytesArray, so the two must stay in step.
                string readableValue = rawObject.Bytes.ToExportationString();
                xmlWriter.WriteStartElement("VALUE");
                xmlWriter.WriteString(readableValue);
                // WriteFullEndElement always writes an explicit closing tag, even for an empty
                // value; ReadXml calls ReadEndElement on VALUE and ADD and would fail on a
                // self-closing element.
                xmlWriter.WriteFullEndElement();

                // Each additional byte array becomes one ADD element, in the dictionary's
                // enumeration order.
                foreach (KeyValuePair<int, byte[]> additionalBytes in rawObject.AdditionalBytes)
                {
                    string readableAdditionalValue = additionalBytes.Value.ToExportationString();
                    xmlWriter.WriteStartElement("ADD");
                    // The attribute "i" carries the dictionary key; ReadXml converts it back with
                    // Convert.ToInt32.
                    xmlWriter.WriteAttributeString("i", additionalBytes.Key.ToString());
                    xmlWriter.WriteString(readableAdditionalValue);
                    xmlWriter.WriteFullEndElement();
                }

                // This closing OBJ is what stops ReadXml from reading further ADD elements.
                xmlWriter.WriteEndElement();
            }

            //close "ObjectList"
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Adds the ADS file to the main export occurrence
        /// </summary>
        /// <param name="xmlWriter"></param>
        private void WriteCurrentADSFile(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ADS");
            string[] adsLines = Actuator.CurrentActuator.GetCurrentADSLines();

            StringBuilder sb = new StringBuilder();
            foreach (string line in adsLines)
            {
                sb.AppendLine(line);
            }

            // AppendLine ends every line with "\r\n"; ReadXml splits only on '\n', so lines may
            // come back with a trailing '\r' plus a final empty entry.
            xmlWriter.WriteElementString("VALUE", sb.ToString());
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a txt file
        /// </summary>
        /// <param name="objectSelections">Objects Data</param>
        /// <returns></returns>
        private StringBuilder WriteTxt(ObjectsSelectionMVCStructure objectSelections)
        {
            StringBuilder sb = new StringBuilder();
            // The StringWriter appends to sb, so sb holds everything written through it, each
            // WriteLine ending in the platform newline.
            StringWriter stringWriter = new StringWriter(sb);
            // Every key is passed to FindObject and its ShortName is read, so each key must name
            // an object of the current actuator.
            foreach (KeyValuePair<string, object> kvp in objectSelections.StandardData)
            {
                // A null value throws at ToString below, and TxtExport returns that as Failed.
                object obj = kvp.Value;
                string objVal = string.Empty;

                // A dictionary value is treated as a list of selected items, written as "[key
                // text]" pairs separated by tabs, e.g. {1:"A",2:"B"} gives "[1 A]\t[2 B]\t".
                if (obj is Dictionary<short, string>)
                {
                    if ((obj as Dictionary<short, string>).Count > 0)
                    {
                        ((Dictionary<short, string>)obj).Keys.ToList<short>().ForEach(delegate(short k)
                        {
                            objVal += string.Format("[{0} {1}]\t", k, ((Dictionary<short, string>)obj)[k]);
                        });
                        stringWriter.WriteLine(kvp.Key + "\t" + 
                                               Actuator.CurrentActuator.FindObject(kvp.Key).ShortName + "\t" +
                                               objVal);
                    }
                    else
                    {
                        stringWriter.WriteLine(kvp.Key + "\t" + 
                                               Actuator.CurrentActuator.FindObject(kvp.Key).ShortName + "\t" +
                                               "No Data selected");
                    }
                }
                else
                {
                    if (Actuator.CurrentActuator.FindObject(kvp.Key) is STRING_TABLE ||
                        Actuator.CurrentActuator.FindObject(kvp.Key) is GRAPH)
                    {
                        // The leading "\n" puts the table's rows on the lines after the ID and
                        // short name line.
                        objVal = ParseString("\n" + obj.ToString());
                    }
                    else
                    {
                        objVal = obj.ToString();
                    }
                    // Key, short name and value are separated by tabs; table and graph values then
                    // run onto further lines.
                    stringWriter.WriteLine(kvp.Key + "\t" + 
                                           Actuator.CurrentActuator.FindObject(kvp.Key).ShortName + "\t" +
                                           objVal);
                }
                
                //if it's a GRAPH, we need to insert also the curve data
                if (Actuator.CurrentActuator.FindObject(kvp.Key) is GRAPH)
                {
                    // Duplicates are kept, so a curve listed twice is written twice.
                    IList<int> selectedCurves = new List<int>();
                    // The referenced entry is a comma-separated list of curve numbers, e.g. "1,3"
                    // gives curves 1 and 3; entries that are not integers are skipped.
                    if (objectSelections.ReferencedObjectIDs.ContainsKey(kvp.Key) &&
                        objectSelections.ReferencedObjectIDs[kvp.Key] != null &&
                        objectSelections.ReferencedObjectIDs[kvp.Key].ToString() != string.Empty)
                    {
                        // RemoveEmptyEntries drops the blanks left by doubled or trailing commas,
                        // e.g. "1,,3," gives 1 and 3.
                        string[] selections = objectSelections.ReferencedObjectIDs[kvp.Key].ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        int curveNumber;

                        foreach (string selection in selections)
                        {
                            if (int.TryParse(selection, out curveNumber))
                            {
                                selectedCurves.Add(curveNumber);
                            }
                        }
                    }
                    // Non-blank lines of the graph text are counted minus one; e.g. four non-blank
                    // lines give three curves, which assumes one line is not a curve.
                    int totalCurves = ParseString(obj.ToString()).Split(new string[]{"\n"}, StringSplitOptions.None).Where<string>(x => !string.IsNullOrEmpty(x.Trim())).Count() - 1;
                    // Zero or less writes no curve sections, even when curves were selected.
                    if (totalCurves > 0)
                    {
                        GRAPH graph = Actuator.CurrentActuator.FindObject(kvp.Key) as GRAPH;
                        if (selectedCurves.Count == 0)
                        {
                            // Without a selection every curve is written and numbered from 1,
                            // while selected numbers are used as given.
                            for (int i = 0; i < totalCurves; i++)
                            {
                                GraphCurvesContainerData curveData = graph.CreateCurvesContainerData(i + 1);
                                stringWriter.WriteLine(kvp.Key + "\t" + 
                                                       Actuator.CurrentActuator.FindObject(kvp.Key).ShortName + "\t" +
                                                       "Curve " + (i + 1));
                                stringWriter.WriteLine(curveData.TableData.ToPrintableString());
                            }
                        }
                        else
                        {
                            // Selected numbers are not compared with totalCurves; each goes
                            // straight to CreateCurvesContainerData.
                            foreach (int i in selectedCurves)
                            {
                                GraphCurvesContainerData curveData = graph.CreateCurvesContainerData(i);
                                stringWriter.WriteLine(kvp.Key + "\t" + 
                                                       Actuator.CurrentActuator.FindObject(kvp.Key).ShortName + "\t" +
                                                       "Curve " + i);
                                stringWriter.WriteLine(curveData.TableData.ToPrintableString());
                            }
                        }
                    }
                }

            }
            return sb;
        }

        /// <summary>
        /// Static method used for TXT export of a string representation of the actuator objects
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        internal static string ParseString(string txt)
        {
            // E.g. "a\nb" gives "a", newline, "b", newline. A '\r' before a '\n' in the input
            // stays at the end of its line.
            StringBuilder sb = new StringBuilder();
            foreach (string line in txt.Split(new string[] { "\n" }, StringSplitOptions.None))
            {
                // Splitting and rejoining on the tab leaves each line unchanged; in effect every
                // "\n" becomes the platform newline, and the result always ends with one more
                // newline.
                sb.AppendLine(string.Join("\t", line.Split(new string[] { "\t" }, StringSplitOptions.None)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads a file for the values to import
        /// </summary>
        /// <param name="importFilePath">File Path</param>
        /// <returns>The read file header and object list</returns>
        private ConfigurationFileDTO ReadXml(string importFilePath)
        {
            //open the file
            XmlReader xmlReader = XmlReader.Create(importFilePath);

            try
            {
                //create the file result
                ConfigurationFileDTO configurationFileDTO = new ConfigurationFileDTO();
                // Kept in file order.
                IList<RawObjectDTO> objects = new List<RawObjectDTO>();

                // Each stays empty when its element is missing: Actuator and SoftRev come back
                // empty, AdsFileLines as an empty array and the date as null.
                string rawValActuatorName = "";
                string rawValSoftRev = "";
                string rawValDate = "";
                string rawValADSFile = "";

                // Elements not named below, such as CONFIG, HEADER and OBJLIST, are passed over.
                while (xmlReader.Read())
                {
                    // Empty elements are skipped, so a self-closing ACT, SOFTREV or EXPDATEHOUR
                    // leaves its value empty and a self-closing OBJ adds no object.
                    if (xmlReader.IsStartElement() && !xmlReader.IsEmptyElement)
                    {
                        // A repeated header element overwrites the value read earlier.
                        if (xmlReader.Name == "ACT")
                        {
                            rawValActuatorName = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "SOFTREV")
                        {
                            rawValSoftRev = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "EXPDATEHOUR")
                        {
                            rawValDate = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "OBJ")
                        {
                            // Moves off the OBJ start tag; ID must then be the first child and
                            // VALUE the second, or ReadStartElement throws.
                            xmlReader.Read();

                            xmlReader.ReadStartElement("ID");
                            string rawValID = xmlReader.ReadString();
                            xmlReader.ReadEndElement();

                            xmlReader.ReadStartElement("VALUE");
                            string rawValVal = xmlReader.ReadString();
                            xmlReader.ReadEndElement();

                            Dictionary<int, byte[]> additionalBytesDictionary = new Dictionary<int, byte[]>();
                            // Every node up to the closing OBJ tag is taken as an ADD element, so
                            // any other child element makes the read throw.
                            while (xmlReader.Read())
                            {
                                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == "OBJ")
                                {
                                    break;
                                }

                                xmlReader.ReadAttributeValue();
                                string rawValIndex = xmlReader.GetAttribute("i");

                                xmlReader.ReadStartElement("ADD");
                                string rawValAdd = xmlReader.ReadString();
                                xmlReader.ReadEndElement();

                                // A repeated index makes Dictionary.Add throw, and a missing "i"
                                // converts to key 0.
                                additionalBytesDictionary.Add(Convert.ToInt32(rawValIndex), rawValAdd.ToImportationBytesArray());
                            }

                            RawObjectDTO rawObj = new RawObjectDTO();
                            // IDs must fit in Int16; a larger or non-numeric ID throws and aborts
                            // the whole read.
                            rawObj.ID = Convert.ToInt16(rawValID);
                            rawObj.Bytes = rawValVal.ToImportationBytesArray();
                            rawObj.AdditionalBytes = additionalBytesDictionary;
                            objects.Add(rawObj);
                        }
                        if (xmlReader.Name == "ADS")
                        {
                            // Steps off the ADS start tag; VALUE must be its first child element.
                            xmlReader.Read();
                            xmlReader.ReadStartElement("VALUE");
                            rawValADSFile = xmlReader.ReadString();
                            xmlReader.ReadEndElement();
                        }
                    }
                }

                // Reached only if the document parses completely, so no partial DTO is ever
                // returned.
                xmlReader.Close();

                //create the file result
                configurationFileDTO.RawVals = objects;
                // Returned as read; nothing in this class compares it with the current actuator.
                configurationFileDTO.Actuator = rawValActuatorName;

                // An empty ADS value gives an empty array rather than one empty line.
                if (!string.IsNullOrEmpty(rawValADSFile))
                    configurationFileDTO.AdsFileLines = rawValADSFile.Split(new char[] { '\n' });
                else
                    configurationFileDTO.AdsFileLines = new string[0];
                if (string.IsNullOrEmpty(rawValDate))
                {
                    // A missing or empty EXPDATEHOUR is not an error; it gives a null date.
                    configurationFileDTO.ExportationDate = null;
                }
                else
                {
                    // Dots are turned into colons before parsing, so a time written as "10.30.00"
                    // is read as "10:30:00"; parsing uses the current culture.
                    configurationFileDTO.ExportationDate = DateTime.Parse(rawValDate.Replace(".", ":"));
                }
                configurationFileDTO.SoftRev = rawValSoftRev;
                return configurationFileDTO;
            }
            catch (Exception)
            {
                // The reader is closed before any parse failure is rethrown unchanged.
                xmlReader.Close();
                throw;
            }

        }
        #endregion
    }
}
