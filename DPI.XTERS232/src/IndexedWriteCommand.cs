/*
 * Writes an indexed item as two device writes in sequence. The configured definition names a data
 * item whose WriteItem and ReadItem elements point to two further command definitions. The
 * definition's Index is written to the WriteItem command first. Only if that write succeeds is the
 * client's value written to the ReadItem command.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// This class is responsible to define the indexed write commands.
    /// </summary>
    public class IndexedWriteCommand : WriteCommand
    {
        #region Constructor
        /// <summary>
        /// Constructor for IndexedWriteCommand
        /// </summary>
        /// <param name="dataSource">An instance of IIconRS232DataSource</param>
        public IndexedWriteCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Code, result and diagnostic start with the bad status 0x80000000 until a write or a
            // caught exception replaces them.
            StatusCode code = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(((ItemIdentifier)itemToWrite).Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);

            try
            {
                IndexCommandDefinition definition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(((ItemIdentifier)itemToWrite).Name) as IndexCommandDefinition;

                // The Value of the "DataItem" element is a definition name, which is looked up
                // next.
                ElementDefinition dataItem = ((ConfigurationElement)definition).GetElement("DataItem") as ElementDefinition;

                //Get the item definition
                XTERS232CommandDefinition iconICPItemDefinition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(dataItem.Value);

                //Get read item and write item
                ElementDefinition read = ((ConfigurationElement)iconICPItemDefinition).GetElement("ReadItem") as ElementDefinition;
                ElementDefinition write = ((ConfigurationElement)iconICPItemDefinition).GetElement("WriteItem") as ElementDefinition;

                // commandWidthAddress comes from the WriteItem element and receives the index;
                // commandToWrite comes from the ReadItem element and receives the client's value.
                XTERS232CommandDefinition commandWidthAddress = this._DataSource.XTERS232Configuration.GetDataItemDefinition(write.Value);
                XTERS232CommandDefinition commandToWrite = this._DataSource.XTERS232Configuration.GetDataItemDefinition(read.Value);

                XTERS232ItemResult iconRS232Result = null;

                //Send Index write command
                code = this._DataSource.Write(context, new XTERS232ItemValue(commandWidthAddress, definition.Index), out iconRS232Result, out diagnosticInfo);

                // Result takes the index write's status, so when that write fails its status is
                // reported and the value write is skipped.
                result.StatusCode = (uint)iconRS232Result.StatusCode;

                if (StatusCode.IsGood(iconRS232Result.StatusCode))
                {
                    //Send actual command
                    code = this._DataSource.Write(context, new XTERS232ItemValue(commandToWrite, itemToWrite.Value), out iconRS232Result, out diagnosticInfo);

                    // After a successful index write, the value write's status replaces the
                    // earlier one in result, and its code is returned.
                    result.StatusCode = (uint)iconRS232Result.StatusCode;
                }
            }
            catch (ConfigurationException confEx)
            {
                // The configuration error's status fills both the returned code and result, and
                // its diagnostic is passed out.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                             "Configuration Exception in Write", confEx);
                code = confEx.StatusCode;
                result.StatusCode = (uint)confEx.StatusCode;
                diagnosticInfo = confEx.DiagnosticInfo;
            }
            return code;
        }
        #endregion


    }
}
