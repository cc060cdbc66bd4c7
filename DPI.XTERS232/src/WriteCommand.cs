using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Base write: sends the item's value through the converter of its definition. Subclasses
    /// convert the value and then call this.
    /// </summary>
    public class WriteCommand : Command, IWriteCommand
    {
        protected IXTERS232DataSource _DataSource;

        public WriteCommand(IXTERS232DataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            return Write(context, itemToWrite, out result, out diagnosticInfo, -1);
        }

        /// <summary>
        /// Writes one item; addressToWrite is handed to the data source (-1 writes to the data source's own address).
        /// The result keeps the preset failure code when the data source gives no item result.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite)
        {
            // Stays Bad unless the data source call runs; a configuration error also returns Bad.
            var retStatus = StatusCode.Bad;

            result = new ItemResult(new ItemIdentifier(itemToWrite.Name));
            result.StatusCode = (StatusCode)FDAStatusCodes.BadWriteNotSupported;
            diagnosticInfo = null;

            try
            {
                XTERS232CommandDefinition commandDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name);
                if (commandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodBase.GetCurrentMethod().Name,
                              "WriteCommand::Write: XTERS232CommandDefinition is not found for " + itemToWrite.Name);
                    // Nothing is sent; the return is Bad while the result still reads
                    // BadWriteNotSupported.
                    return retStatus;
                }

                XTERS232ItemValue itemValueToWrite = new XTERS232ItemValue(commandDefinition) { Value = itemToWrite.Value };
                XTERS232ItemResult itemResult = null;
                // Any negative address, not only -1, takes the overload without an address.
                retStatus = addressToWrite < 0
                    ? _DataSource.Write(context, itemValueToWrite, out itemResult, out diagnosticInfo)
                    : _DataSource.Write(context, itemValueToWrite, out itemResult, out diagnosticInfo, addressToWrite);
                if (itemResult != null)
                    result.StatusCode = (StatusCode)itemResult.StatusCode;
            }
            catch (ConfigurationException cEx)
            {
                // Only configuration errors are caught; any other exception reaches the caller.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                   "Configuration Exception in Write:WriteCommand", cEx);
                result.StatusCode = (StatusCode)cEx.StatusCode;
                diagnosticInfo = cEx.DiagnosticInfo;
            }
            return retStatus;
        }

        /// <summary>
        /// Writes the items one by one; result and diagnostic i belong to item i. Returns Good when
        /// every write is good, else the status of the first failed write.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnStatus = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                ItemResult result;
                DiagnosticInfo diagnosticInfo;
                // Goes through the virtual single-item Write, so a subclass's conversion applies
                // to every item.
                StatusCode status = Write(context, itemToWrite, out result, out diagnosticInfo);
                resultCollection.Add(result);
                // A write that gave no diagnostic gets one holding its status, so no entry is
                // null.
                diagnosticInfoCollection.Add(diagnosticInfo ?? new DiagnosticInfo(status));
                if (StatusCode.IsGood(returnStatus) && !StatusCode.IsGood(status))
                {
                    returnStatus = status;
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Builds one write parameter per item with a definition; items with a duplicate definition are dropped, so the first wins.
        /// </summary>
        public XTERS232ItemValueCollection GetParameters(ItemValueCollection itemsToWrite)
        {
            XTERS232ItemValueCollection itemValueCollection = new XTERS232ItemValueCollection();
            foreach (ItemValue itemValue in itemsToWrite)
            {
                XTERS232CommandDefinition commandDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(itemValue.Name);
                // Items without a definition are dropped too, so the result can be shorter than
                // the input and positions need not match.
                if (commandDefinition != null && itemValueCollection.Find(p => p.Tag == commandDefinition) == null)
                {
                    itemValueCollection.Add(new XTERS232ItemValue(commandDefinition) { Value = itemValue.Value });
                }
            }
            return itemValueCollection;
        }

        #region IDisposable Member

        /// <summary>
        /// Releases the data source reference; the data source belongs to its owner and is not disposed.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _DataSource = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
