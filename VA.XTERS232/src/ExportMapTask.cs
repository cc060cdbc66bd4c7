/*
 * Runs a background export that reads device objects through the XTE RS232 data source and builds
 * an XML configuration map in memory. Both Start overloads set the status to Active and launch Run
 * on a new thread. Run checks the data source and task definition and gets the object list. It
 * then writes either every object or only the configurable ones, with subset S before subset M.
 * Objects are requested one at a time, and a failed read is written as zero-filled bytes. The
 * worker stops reading once _Status leaves Active, and it publishes the finished stream through
 * _Data for the GetData methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.XTERS232;
using PRINENOR.Core;
using System.Xml;


namespace PRINENOR.XTERS232
{
    /// <summary>
    /// One device object to export. Databytes stays empty until the read loop fills it, just before
    /// XmlHelper writes the object node.
    /// </summary>
    public class ObjectInfo
    {
        public string Name { get; set; }
        public int ObjectNumber { get; set; }
        public int ObjectLength { get; set; }
        public string ObjectSubset { get; set; }
        public bool IsConfigurableObject { get; set; }
        public byte[] Databytes { get; set; }
    }
    public class VAExportMapTask : SOLRELIO.UI.DPITask
    {
        PRINENOR.Core.ExportMapTaskDefinition _TaskDefinition;
        /// <summary>
        /// Readers see this empty stream from Start until Run swaps in the completed document, so
        /// they never get a partial map.
        /// </summary>
        System.IO.MemoryStream _Data = null;
        Thread _TaskThread = null;
        private IDataSource _DataSource;
        private StreamWriter _Exportfile;
        private bool _IsExportMapcompleted = false;
        /// <summary>
        /// When true, Run exports every object in the list. When false, it exports only objects
        /// flagged as configurable.
        /// </summary>
        private bool _IsExtractDeviceInfo = false;
        
        public VAExportMapTask(string taskName, IDataSource dataSource)
            : base(taskName)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// This overload does not touch _IsExtractDeviceInfo, so it keeps the value from an earlier
        /// Start(bool) call, or false on a new instance.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            _Data = new MemoryStream();
            //create a thread and start it, run interface reading process in a seperate thread so the form will not block 
            //until the reading operation is complete.
            _Status = SOLRELIOTaskStatus.Active;
            // The status must already be Active here, because the read loop only continues while
            // it is Active.
            _TaskThread = new Thread(Run);
            _TaskThread.Start();

            return true;
        } 
        public override bool Start(bool IsExtractDeviceInfo)
        {
            base.Start();
            _Data = new MemoryStream();
            //create a thread and start it, run interface reading process in a seperate thread so the form will not block 
            //until the reading operation is complete.
            ExportedRegisterCount = 0;
            _Status = SOLRELIOTaskStatus.Active;
            _IsExtractDeviceInfo = IsExtractDeviceInfo;
            _TaskThread = new Thread(Run);
            _TaskThread.Start();

            return true;
        }

        /// <summary>
        /// Each early return leaves the status as Exiting. The finally block changes only Active or
        /// Paused to Completed, so a normal finish reports Completed and an aborted one does not.
        /// </summary>
        private void Run()
        {
            List<ObjectInfo> _ObjectInfoList = new List<ObjectInfo>();
            XmlWriter _xmlWriter = null;
            MemoryStream _ms = null;
            try
            {
                #region ---prepare task definition to execute task---

                // The document is built in a private stream rather than _Data, so GetData keeps
                // returning the empty stream until the map is finished.
                _ms = new MemoryStream();
                XmlWriterSettings _xmlwriterSettings = new XmlWriterSettings();
                _xmlwriterSettings.Indent = true;
                _xmlwriterSettings.IndentChars = "    ";
                _xmlwriterSettings.NewLineChars = "\r\n";
                _xmlwriterSettings.OmitXmlDeclaration = false;
                // UTF8Encoding(false) suppresses the byte-order mark at the start of the output.
                _xmlwriterSettings.Encoding = new UTF8Encoding(false);
                
                _xmlWriter = XmlWriter.Create(_ms, _xmlwriterSettings);
                _xmlWriter.WriteStartDocument();
                _xmlWriter.WriteStartElement("CONFIG");

                // The header is written before the inputs are checked, and an early return simply
                // discards this stream in the finally block.
                XmlHelper.WriteHeaderTag(_xmlWriter, _DataSource);
                _xmlWriter.WriteStartElement("OBJLIST");

                #endregion ---prepare task definition to execute task---

                if (_DataSource == null)
                {
                    _Status = SOLRELIOTaskStatus.Exiting;
                    return;
                }
                VAXTERS232DataSource xteRS232DataSource = _DataSource as VAXTERS232DataSource;

                // Name is the task name passed to the constructor, and it selects which task
                // definition the configuration returns.
                if ((xteRS232DataSource==null) || (xteRS232DataSource.XTERS232Configuration==null)||(string.IsNullOrEmpty(Name)))
                {
                    _Status = SOLRELIOTaskStatus.Exiting;
                    return;
                }
                //get the XTERS232 configuration for the specified devicetype
                _TaskDefinition = xteRS232DataSource.XTERS232Configuration.GetTaskDefinition(Name) as PRINENOR.Core.ExportMapTaskDefinition;
                if ((_TaskDefinition != null) && (_TaskDefinition.Children.Count > 0))
                {
                    _ObjectInfoList = XmlHelper.GetObjectList(_TaskDefinition);

                    // Only an empty list ends the task here; a null list continues past this
                    // check.
                    if ((_ObjectInfoList != null) && (_ObjectInfoList.Count == 0))
                    {
                        _Status = SOLRELIOTaskStatus.Exiting;
                        return;
                    }
                }
                else
                {
                    _Status = SOLRELIOTaskStatus.Exiting;
                    return;
                }

                ExportedRegisterCount = 0;
                if (_IsExtractDeviceInfo)
                {
                    writeAllObjects(_ObjectInfoList, _xmlWriter, xteRS232DataSource);                  
                }
                else
                {
                    WriteConfigurableObjects(_ObjectInfoList, _xmlWriter, xteRS232DataSource);
                }

                _xmlWriter.WriteEndElement();//</OBJLIST>
                _xmlWriter.WriteEndElement();//</CONFIG>
                // _Data is swapped to the finished stream only after both end tags are written and
                // flushed, so callers see either the empty stream or a complete map.
                _xmlWriter.Flush();
                // After the swap, _Data and _ms refer to the same stream, and the finally block
                // relies on that.
                _Data = _ms;
            }
            catch (Exception ex)
            {
                _Status = SOLRELIOTaskStatus.Exiting;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message, ex);
            }
            finally
            {
                // A status already set to Exiting, whether by a failure here or by another caller,
                // is left unchanged.
                if (_Status == SOLRELIOTaskStatus.Active || _Status == SOLRELIOTaskStatus.Paused)
                {
                    _Status = SOLRELIOTaskStatus.Completed;
                }
                _xmlWriter.Flush();
                _xmlWriter.Close();
                // The working stream is closed only if it was never published, because a published
                // stream must stay open for GetData. For example, an exception after the writer
                // opens leaves _Data as the old empty stream, so _ms is closed.
                if (_Data != _ms)
                {
                    _ms.Close();
                }
            }
        }

        private void WriteConfigurableObjects(List<ObjectInfo> ObjectInfoList,XmlWriter xmlWriter,VAXTERS232DataSource xteRS232DataSource)
        {
            // Subsets are matched by the exact strings "S" and "M". Objects whose subset has any
            // other value, or is null, are never exported in either mode.
            List<ObjectInfo> _SubsetS = ObjectInfoList.Where(o => o.ObjectSubset == "S").Where(o => o.IsConfigurableObject == true).ToList();
            List<ObjectInfo> _SubsetM = ObjectInfoList.Where(o => o.ObjectSubset == "M").Where(o => o.IsConfigurableObject == true).ToList();

            if ((_SubsetS!=null)&&(_SubsetS.Count>0))
            {
                // An empty subset writes no tag at all, and SUBSET_S always comes before SUBSET_M.
                WriteAllObjectWithinSubsetTag("SUBSET_S", _SubsetS, xmlWriter,xteRS232DataSource);
            }

            if ((_SubsetM != null) && (_SubsetM.Count > 0))
            {
                WriteAllObjectWithinSubsetTag("SUBSET_M", _SubsetM, xmlWriter, xteRS232DataSource);
            }
        }

        private void writeAllObjects(List<ObjectInfo> ObjectInfoList, XmlWriter xmlWriter, VAXTERS232DataSource xteRS232DataSource)
        {
            List<ObjectInfo> _SubsetS = ObjectInfoList.Where(o => o.ObjectSubset == "S").ToList();
            List<ObjectInfo> _SubsetM = ObjectInfoList.Where(o => o.ObjectSubset == "M").ToList();

            if ((_SubsetS != null) && (_SubsetS.Count > 0))
            {
                WriteAllObjectWithinSubsetTag("SUBSET_S", _SubsetS, xmlWriter, xteRS232DataSource);
            }

            if ((_SubsetM != null) && (_SubsetM.Count > 0))
            {
                WriteAllObjectWithinSubsetTag("SUBSET_M", _SubsetM, xmlWriter, xteRS232DataSource);
            }
        }

        private void WriteAllObjectWithinSubsetTag(string SubsetTagName, List<ObjectInfo> ObjectInfoList, XmlWriter xmlWriter, VAXTERS232DataSource xteRS232DataSource)
        {
            xmlWriter.WriteStartElement(SubsetTagName);
            ReadObjectDataFromActuator(ObjectInfoList, xmlWriter, xteRS232DataSource);
            xmlWriter.WriteEndElement();
        }

        private void ReadObjectDataFromActuator(List<ObjectInfo> ObjectInfoList, XmlWriter xmlWriter, VAXTERS232DataSource xteRS232DataSource)
        {
            // Every request is preceded by this pause. With 20 objects at the default 200 ms, one
            // subset spends at least 4 seconds sleeping.
            int _delayIntervalInMilliseconds = 200;
            if (xteRS232DataSource.ConnectionProperties["CONNECTIONTYPE"].Equals("solrelio.xters232.serial.bluetooth"))
            {
                _delayIntervalInMilliseconds = 500;//500 for bluetooth
            }
            // Status is checked before each object, so leaving Active stops after the current
            // object. The rest of that subset is then not written, and neither is the next subset.
            for (int i = 0; (i < ObjectInfoList.Count) && (_Status == SOLRELIOTaskStatus.Active); i++)
            {
                Thread.Sleep(_delayIntervalInMilliseconds);
                XTERS232Frame replyFrame = null;
                SOLRELIO.Common.DiagnosticInfo diagnosticInfo = null;
                ObjectInfo _obj = ObjectInfoList[i];

                XTERS232Frame requestFrame = BuildFrame(_obj.ObjectNumber);
                // A read counts only when the status code is good and the reply frame carries
                // data; anything else falls through to the zero fill.
                if ((SOLRELIO.Common.StatusCode.IsGood(xteRS232DataSource.Read(new OperationContext(), requestFrame, true,
                    out replyFrame, out diagnosticInfo))) && (replyFrame != null) && (replyFrame.Data != null))
                {
                    _obj.Databytes = replyFrame.Data;
                    XmlHelper.WriteObjectNode(xmlWriter, _obj);
                }
                else//device did not deliver the object data
                {
                    //assign default value for the object
                    _obj.Databytes = new byte[_obj.ObjectLength];
                    // Writing ObjectLength zero bytes keeps an entry in the map for every object
                    // that was attempted, even when the device did not answer.
                    Array.Clear(_obj.Databytes, 0, _obj.Databytes.Length);
                    XmlHelper.WriteObjectNode(xmlWriter, _obj);
                }
                // The count includes failed reads, so it measures objects attempted rather than
                // objects read successfully.
                ExportedRegisterCount++;
            }
        }

        private XTERS232Frame BuildFrame(int address)
        {
            XTERS232Frame requestFrame = new XTERS232Frame();
            requestFrame.ReadWriteOperation = 0x52;
            // The object number is split into two bytes, so 0x1234 gives MSB 0x12 and LSB 0x34.
            // The byte casts drop any bits above 16.
            requestFrame.ObjMSB = (byte)(address >> 8);
            requestFrame.ObjLSB = (byte)(address & 0xFF);
            requestFrame.DataLength = 2;
            return requestFrame;
        }

        public override SOLRELIOTaskStatus GetTaskStatus()
        {
            return _Status;
        }

        public override object GetData()
        {
            return _Data;
        }

        public override int GetDataLength()
        {
            if ((_Data != null) && (_Data.Length > 0))
            {
                // ToArray copies the whole buffer just to measure it, which returns the same value
                // as _Data.Length.
                return Convert.ToInt32(_Data.ToArray().Length);
            }
            return 0;
        }
        public override object GetData(int startingIndex, int length)
        {
            // The buffer is allocated before any checks. A request past the end therefore returns
            // length zero bytes instead of an error. For example, with a 100-byte map, start 90
            // and length 20 reach 110, which is more than 100, so the result is 20 zeros.
            byte[] buffer = new byte[length];
            if ((_Data != null) && (_Data.Length > 0))
            {
                // The lock is taken on the stream object itself, so it only serialises callers
                // that also lock on _Data.
                lock (_Data)
                {
                    byte[] tempBuffer = _Data.ToArray();
                    if (startingIndex + length <= tempBuffer.Length)
                    {
                        Array.Copy(tempBuffer, startingIndex, buffer, 0, length);
                    }
                }
            }
            return buffer;
        }
    }
}
