using System;
using System.Collections.Generic;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads the items of a HART command: each transaction of the command is sent to the device,
    /// or, when the context asks for another source, its reply parameters are filled from the
    /// data source's polled values.
    /// </summary>
    public class ReadCommand : HartCommand
    {
        #region Fields
        /// <summary>
        /// Only the four-argument constructor creates this dictionary; after the one-argument
        /// constructor it stays null.
        /// </summary>
        protected Dictionary<string, ConfigurationElement> _TransactionElements;
        #endregion

        #region Constructor
        public ReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        { }

        public ReadCommand(IDataSource dataSource, HartCommandDefinition hartCommandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, hartCommandDefinition, hartDeviceConfiguration, channel)
        {
            _TransactionElements = new Dictionary<string, ConfigurationElement>();
        }
        #endregion

        #region Public Methods
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            _Context = context;

            StatusCode statusCode = StatusCode.Good;
            itemValueResultCollection = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (ConfigurationElement transactionDefinition in GetTransactionCollection())
            {
                if (context.Source == SOLRELIO.Common.Source.Device)
                {
                    statusCode = ProcessTransaction(transactionDefinition);
                }
                else
                {
                    statusCode = ReadFromCache(transactionDefinition);
                }

                foreach (Item item in itemsToRead)
                {
                    // A null _Responses gives every item a null parameter, so this transaction
                    // adds no results.
                    IParameter responseParameter = _Responses == null ? null : _Responses.Where(x => x.Name == item.Name).FirstOrDefault();
                    // An item named by several transactions keeps the result, and the status, of
                    // the first one that answered it. Items that no reply parameter names get
                    // neither a result nor a diagnostic.
                    if (responseParameter != null && !itemValueResultCollection.Contains(item.Name))
                    {
                        ItemValueResult result = new ItemValueResult();
                        result.Name = responseParameter.Name;
                        result.Value = responseParameter.Value;
                        result.StatusCode = (StatusCode)statusCode.Code;
                        itemValueResultCollection.Add(result);
                        diagnosticInfoCollection.Add(new DiagnosticInfo(statusCode.Code));
                    }
                }
            }
            // Each transaction overwrites statusCode, so this is the last transaction's status. An
            // earlier failure shows only in the results of the items it answered.
            return statusCode;
        }
        #endregion

        /// <summary>
        /// Copies polled values into the reply parameters; parameters not polled keep their value.
        /// </summary>
        private StatusCode ReadFromCache(ConfigurationElement transactionDefinition)
        {
            _Responses = GetReplyParameters(transactionDefinition);

            foreach (Parameter responseParameter in _Responses)
            {
                HartParameter param = _HartDataSource.GetHartParameter(responseParameter.Name);
                if (param != null && param.Data != null)
                {
                    responseParameter.Value = param.Data;
                }
            }
            // Always Good, even when no parameter had polled data.
            return StatusCode.Good;
        }

        /// <summary>
        /// Sends the transaction's request and unpacks the reply into its reply parameters.
        /// </summary>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {
            _Requests = GetRequestParameters(transactionDefinition);
            _Responses = GetReplyParameters(transactionDefinition);

            // Both lists are assigned before ExecuteCommand runs, and Read reads the filled
            // _Responses after this returns.
            return ExecuteCommand();
        }

        #region Not Supported
        /// <summary>
        /// This command only reads, so both Write overloads throw.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        public override StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
