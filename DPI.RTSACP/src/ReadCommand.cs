namespace SOLRELIO.RTSACP
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Reflection;
    using SOLRELIO.Common;
    using SOLRELIO.Definitions;
    using SOLRELIO.Util;
    using SOLRELIO.Data;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Retrieves the data item value from the Data Access device
    /// </summary>
    public class ReadCommand: IReadCommand, IDisposable
    {
        #region Protected Attributes
        // attributes
        protected IRTSACPDataSource _DataSource = null;
        /// <summary>
        /// One instance is reused: GetReadCommandParameters clears and refills it, so a previously
        /// returned reference changes on the next call.
        /// </summary>
        protected RTSACPItemCollection _ReadCommandParameters = null;
        /// <summary>
        /// Filled only by SetReadResult and released in Dispose. Read below looks results up in
        /// _RTSACPItemResultCollection, not in this collection.
        /// </summary>
        protected DiagnosticInfoCollection _ReadDiagInfoCollection = null;
        /// <summary>
        /// Holds the provider's raw results. It stays null until SetReadResult is called, and every
        /// lookup by tag name goes through it.
        /// </summary>
        protected RTSACPItemValueResultCollection _RTSACPItemResultCollection = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiates an instance of <see cref="ReadCommand"/> object
        /// </summary>
        /// <param name="dataSource"></param>
        public ReadCommand(IRTSACPDataSource dataSource)
        {
            // This command takes ownership of the data source, because Dispose also disposes it.
            this._DataSource = dataSource;

            // create the command parameters
            this._ReadCommandParameters = new RTSACPItemCollection();
        }
        #endregion

        #region IReadCommand Impl
        /// <summary>
        /// Returns the command parameters.
        /// </summary>
        /// <param name="itemsToRead"></param>
        /// <returns></returns>
        public virtual RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // clear
            this._ReadCommandParameters.Clear();

            //
            // used to hold the data item definition
            RTSACPCommandDefinition dataItemDefinition = null;
            // itemsToRead is not null-checked. A null collection throws from this foreach, outside
            // the per-item try, after the parameters have already been cleared.
            foreach (Item item in itemsToRead)
            {
                // Each item has its own try block. An item whose definition cannot be resolved is
                // logged and skipped while the rest are still processed, so the returned
                // collection can be shorter than itemsToRead.
                try
                {
                    // retrieves the association data item definition
                    dataItemDefinition = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);

                    // create the read command parameters :: add to collection if it does not already exist (this is by Tag name)
                    RTSACPItem rtsItem = new RTSACPItem(dataItemDefinition);
                    // Items are deduplicated by Tag, so two item names that resolve to the same
                    // tag produce one parameter. The first occurrence is kept, and parameters stay
                    // in first-appearance order.
                    if (_ReadCommandParameters.Find(p => p.Tag == rtsItem.Tag) == null)
                        _ReadCommandParameters.Add( rtsItem );
                }
                catch (ConfigurationException ce)
                {
                    // This catch must stay above the general Exception catch, because C# rejects a
                    // specific catch placed after a broader one. The log source is the assembly
                    // name, declaring type and method name, joined by dots.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while Configuring in GetReadCommandParameters", ce);
                }
                catch (Exception e)
                {
                    // Every other exception from the lookup or the item construction is logged
                    // here too. One bad item therefore never makes this method throw.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Excpetion Captured in GetReadCommandParameters", e);
                }
            }

            // returns the parameters
            return this._ReadCommandParameters;
        }

        /// <summary>
        /// Sets the result of the read operation that has been done 
        /// by the provider
        /// </summary>
        /// <param name="rtsACPResultcollection"></param>
        /// <param name="readDiagInfoCollection"></param>
        public void SetReadResult(RTSACPItemValueResultCollection rtsACPResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            // Read looks results up in these collections, so this must be called before Read. They
            // are held by reference, and Dispose clears them, which also empties the caller's
            // instances.
            this._RTSACPItemResultCollection = rtsACPResultcollection;
            this._ReadDiagInfoCollection = readDiagInfoCollection;
        }

        /// <summary>
        /// Reads the single Value from Read 
        /// </summary>
        /// <param name="context">Operation Context.</param>        
        /// <param name="itemToRead">Data item to read.</param>        
        /// <param name="result">The item read back.</param>
        /// <param name="diagnosticInfo">Status Code sent by the attached device.</param>
        public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;

            //Items
            ItemValueResultCollection itemResultCollection = null;
            DiagnosticInfoCollection listDaig = null;

            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);
            
            // A single item is wrapped in a one-element batch and delegated. A failure is logged
            // but the result is still returned.
            statusCode = this.Read(context,itemsToRead, out itemResultCollection,out listDaig);
            // this.Read dispatches virtually. In a subclass that overrides the batch Read, both
            // the status tested here and the entries taken at index 0 come from that override.
            if(!StatusCode.IsGood(statusCode))
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, 
                        string.Format("ReadCommand::Read: Read item {0} is failed " , itemToRead.Name));
            }
            // Index 0 is the one requested item, because the batch Read adds exactly one entry per
            // input item.
            result = itemResultCollection.ElementAt(0);
            // The diagnostic at index 0 belongs to the same item as result, because both
            // collections are filled together, one entry per input item.
            diagnosticInfo = listDaig.ElementAt(0);
            return statusCode;


        }

        /// <summary>
        /// Reads the Collection of Item Values from the Result Collection operation
        /// </summary>
        /// <param name="context">Operation Context.</param>        
        /// <param name="itemsToRead">Collection of Item to read</param>
        /// <param name="values">ItemValueResult Collection to be returned</param>
        /// <param name="diagnosticInfoCollection">Daigonistic Info Collection</param>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Null or empty input is rejected before any output is created.
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            //
            // holds the overall status
            StatusCode overallStatusCode = StatusCode.Good;

            // 
            // result parameters to be returned
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            //
            // create the result collection
            // and err info collection 
            foreach (var itemToRead in itemsToRead)
            {
                // If an exception other than ConfigurationException escapes the try, finally still
                // adds this value, which may be null, before the exception leaves Read.
                ItemValueResult itemValueResult = null;
                // Starts as Bad and is only raised by a successfully converted result.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad
                };

                try
                {

                    // Results are matched by tag name against the item name. Only the first match
                    // is used.
                    var message = this._RTSACPItemResultCollection.Where(MD => MD.Tag.Name == itemToRead.Name).FirstOrDefault();
                    // A null message means no result carried this name. GetItemValueResult still
                    // returns a timestamped Bad result for it, just with no value.
                    itemValueResult = this.GetItemValueResult(message);                    
                    // GetItemValueResult names the result after the tag. This sets the requested
                    // name, which is the only name the result gets when no message matched.
                    itemValueResult.Name = itemToRead.Name;
                    // The diagnostic takes the device status copied from the message, or Bad when
                    // no result matched.
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode;
                    // Each item with an error status overwrites the overall status, so the last
                    // error wins. For example, item A with error X, item B good and item C with
                    // error Y gives Y. Statuses that are not errors leave it Good.
                    if (message != null && StatusCode.IsError(message.StatusCode))
                        overallStatusCode = message.StatusCode;
                }
                catch (ConfigurationException ce)
                {
                    // The diagnostic is replaced by the exception's own info. The value still
                    // carries the item name with Bad status, so callers can match it.
                    diagnosticInfo = ce.DiagnosticInfo;
                    itemValueResult = new ItemValueResult
                    {
                        StatusCode = StatusCode.Bad.Code,
                        Name = itemToRead.Name                        
                    };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while Configuring:", ce);
                }
                finally
                {
                    // add item and its error info in the collection
                    values.Add(itemValueResult);
                    // Because this runs in finally, exactly one value and one diagnostic are added
                    // per requested item, in input order. Outputs therefore line up by index with
                    // itemsToRead, even when a ConfigurationException is caught.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }

            }


            // Items that found no result, or hit a ConfigurationException, do not lower this
            // status. Callers must check each diagnostic to spot them.
            return overallStatusCode;

        }

        /// <summary>
        /// Create the value result: converts the raw bytes to the host
        /// format using the tag's converter.
        /// </summary>
        /// <param name="itemValueResult"></param>
        /// <returns></returns>
        protected virtual ItemValueResult GetItemValueResult(RTSACPItemValueResult itemValueResult)
        {
            
            StatusCode statuscode = StatusCode.Bad;

            #region Hex Data Format

               // The timestamp is the host's local time when the result is built, not a device
               // time. No quality is reported.
               ItemValueResult returnValue = new ItemValueResult
               {
                   Timestamp = System.DateTime.Now,
                   TimestampSpecified = true,                 
                   QualitySpecified= false,
                   StatusCode = StatusCode.Bad.Code
               };
            if(itemValueResult != null)
            {
                returnValue.Name = itemValueResult.Tag.Name;
                // The device status is copied before conversion, so a Good status can come with a
                // null Value when the raw value is not a byte array.
                returnValue.StatusCode = itemValueResult.StatusCode;
                byte[] bytes=itemValueResult.Value == null ? null : itemValueResult.Value as byte[];
                // Only a byte[] raw value is converted. Any other value, or null, leaves Value
                // null.
                returnValue.Value = (bytes) == null ? null : GetHostValue(bytes, itemValueResult.Tag.DeviceToHostConverter);
            }

                
              #endregion
           

            return returnValue;
        }

        /// <summary>
        /// Returns the host layer value for a given item value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="deviceToHostConverter"></param>
        /// <returns></returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // get the convertor
            IDeviceToHostConverter converter = this._DataSource.GetDeviceToHostConvertor(deviceToHostConverter);

            // create converter envelope
            RTSACPItemValueResult rtsACPItemValueResult = new RTSACPItemValueResult();

            // convert
            if (data != null)
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    // The converter reads from a stream over the raw bytes and hands the value
                    // back through the ref envelope. The stream is disposed once conversion is
                    // done.
                    converter.Convert(stream, ref rtsACPItemValueResult);
                }
            }
   
            
            // With null data no conversion runs, and the envelope's default Value is returned.
            return rtsACPItemValueResult.Value;
        }

        #endregion

        #region IDisposable Impl
        /// <summary>
        /// Dispose(true) releases the held objects. SuppressFinalize keeps the finalizer from
        /// running for this object afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every field is nulled after release, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            // False follows the finalizer path of the dispose pattern. Nothing is touched then,
            // because referenced objects may already have been finalized.
            if (isDisposable)
            {
                if (this._DataSource != null)
                {
                    // Disposing the command disposes the data source. If two commands share one
                    // data source, disposing either one disposes it for both.
                    this._DataSource.Dispose();
                    this._DataSource = null;
                }

                if (this._ReadCommandParameters != null)
                {
                    // Clearing empties the very collection GetReadCommandParameters handed out, so
                    // callers that kept that reference see it empty.
                    this._ReadCommandParameters.Clear();
                    this._ReadCommandParameters = null;
                }

                if (this._ReadDiagInfoCollection != null)
                {
                    this._ReadDiagInfoCollection.Clear();
                    this._ReadDiagInfoCollection = null;
                }

                if (this._RTSACPItemResultCollection != null)
                {
                    this._RTSACPItemResultCollection.Clear();
                    this._RTSACPItemResultCollection = null;
                }
            }
        }
        #endregion

    }
}
