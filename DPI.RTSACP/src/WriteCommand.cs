/*
 * Base write command that holds the data source used by every derived write and sends item values
 * to it. Write resolves an item's definition by name and writes one value. WriteAll does the same
 * for a batch while keeping per-item results, and GetParameters builds a value collection without
 * writing. Derived commands transform the value first and then call Write, and disposing a command
 * disposes its data source.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{
    public class WriteCommand : Command, IWriteCommand
    {
        /// <summary>
        /// Shared with derived classes, which read and write through it; set to null once the
        /// command is disposed.
        /// </summary>
        protected IRTSACPDataSource _DataSource;

        public WriteCommand(IRTSACPDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Returns the data source's status. The item result starts as BadWriteNotSupported and is
        /// replaced only when the data source returns an item result.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            var retStatus = StatusCode.Bad;

            result = new ItemResult(new ItemIdentifier(itemToWrite.Name));
            result.StatusCode = (StatusCode)FDAStatusCodes.BadWriteNotSupported;
            diagnosticInfo = null;

            try
            {
                RTSACPCommandDefinition rtsACPCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);

                // A missing definition is only logged; the value is still wrapped and passed to
                // the data source.
                if (rtsACPCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name,
                              "WriteCommand::Write: RTSACPCommandDefinition is not found for {0}", itemToWrite.Name);
                }

                RTSACPItemValue itemValueToWrite = new RTSACPItemValue(rtsACPCommandDefinition) { Value = itemToWrite.Value };
                RTSACPItemResult rtsACPtemResult = null;
                retStatus = _DataSource.Write(context, itemValueToWrite, out rtsACPtemResult, out diagnosticInfo);
                if (rtsACPtemResult != null)
                    result.StatusCode = (StatusCode)rtsACPtemResult.StatusCode;

                if (!StatusCode.IsGood(retStatus))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodBase.GetCurrentMethod().Name,
                              "WriteCommand::Write: Write item {0} is failed ",
                              itemToWrite.Name);
                }

            }
            catch (ConfigurationException cEx)
            {
                // On a configuration error the result and diagnostic come from the exception,
                // while the returned status stays Bad.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                MethodBase.GetCurrentMethod().Name,
                                  "Configuration Exception in Write:WriteCommand", cEx);
                result.StatusCode = (StatusCode)cEx.StatusCode;
                diagnosticInfo = cEx.DiagnosticInfo;
            }
            return retStatus;
        }

        /// <summary>
        /// Writes the items one by one through Write; result and diagnostic i belong to item i.
        /// Returns Good when every write is good, else the status of the first failed write.
        /// </summary>
        public virtual StatusCode WriteAll(OperationContext context, ItemValueCollection itemsToWrite, out RTSACPItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnStatus = StatusCode.Good;
            resultCollection = new RTSACPItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                // The definition lookup sits outside the try, so an exception from it ends the
                // whole batch.
                RTSACPCommandDefinition rtsACPCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);
                RTSACPItemResult rtsACPItemResult = null;
                DiagnosticInfo diagnosticInfo = null;
                StatusCode status = StatusCode.Bad;
                // Any exception is caught per item, so later items are still written; a failed
                // item keeps status Bad.
                try
                {
                    status = _DataSource.Write(context, new RTSACPItemValue(rtsACPCommandDefinition, itemToWrite.Value), out rtsACPItemResult, out diagnosticInfo);
                }
                catch (Exception ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                  "WriteCommand::WriteAll: Write item " + itemToWrite.Name + " failed", ex);
                }
                // Fallback entries keep one result and one diagnostic per input item even when the
                // data source returned none. Example: statuses Good, BadA and BadB give three
                // entries of each and a return of BadA.
                resultCollection.Add(rtsACPItemResult ?? new RTSACPItemResult(rtsACPCommandDefinition, StatusCode.Bad.Code));
                diagnosticInfoCollection.Add(diagnosticInfo ?? new DiagnosticInfo(status));
                if (StatusCode.IsGood(returnStatus) && !StatusCode.IsGood(status))
                {
                    returnStatus = status;
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Wraps each item's value with its definition for a batch write without sending anything.
        /// For duplicate Tags only the first value is kept, and items whose lookup or wrapping
        /// throws are logged and left out, so the result can be shorter than the input.
        /// </summary>
        public RTSACPItemValueCollection GetParameters(ItemValueCollection itemsToWrite)
        {
            RTSACPItemValueCollection rtsACPItemValueCollection = new RTSACPItemValueCollection();

            foreach (ItemValue itemValue in itemsToWrite)
            {
                try
                {
                    RTSACPCommandDefinition rtsACPCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemValue.Name);

                    var rtsACPItem = new RTSACPItemValue(rtsACPCommandDefinition) { Value = itemValue.Value };

                    if (rtsACPItemValueCollection.Find(p => p.Tag == rtsACPItem.Tag) == null)
                        rtsACPItemValueCollection.Add(rtsACPItem);
                }
                catch (ConfigurationException cEx)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                  string.Empty, cEx);
                }
                catch (Exception ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                 string.Empty, ex);
                }
            }
            return rtsACPItemValueCollection;
        }
        #region IDisposable Member

        /// <summary>
        /// When disposing, the data source is disposed and cleared, so a second Dispose leaves it
        /// alone. A data source given to several commands is disposed by the first of them to be
        /// disposed.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #endregion



    }

}
