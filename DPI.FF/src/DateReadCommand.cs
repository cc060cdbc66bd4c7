namespace SOLRELIO.FF
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.Network;

    #endregion

    /// <summary>
    ///     Handles the processing of a multiple read commands sent to a Foundation Fieldbus device.
    /// </summary>
    public class DateReadCommand : ReadCommand
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref = "DateReadCommand" /> class.
        /// </summary>
        /// <param name = "dataSource">The data source.</param>
        public DateReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref = "DateReadCommand" /> class.
        /// </summary>
        /// <param name = "dataSource">The data source.</param>
        /// <param name = "ffCommandDefinition">The foundation fieldbus command definition.</param>
        /// <param name = "ffConfiguration">The foundation fieldbus configuration.</param>
        /// <param name = "channel">The channel.</param>
        public DateReadCommand(IFFDataSource dataSource, FFCommandDefinition ffCommandDefinition, IFFDeviceConfiguration ffConfiguration, IChannel channel)
            : base(dataSource, ffCommandDefinition, ffConfiguration, channel)
        {
            // Read adds to this dictionary and never clears it. Transactions matched in an earlier
            // Read on the same instance are therefore executed again in later ones.
            _TransactionElements = new Dictionary<string, ConfigurationElement>();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Reads the specified items from the Foundation Fieldbus device.
        /// </summary>
        /// <param name="context">Context under which the operation was performed.</param>
        /// <param name="itemsToRead">A collection of items to read.</param>
        /// <param name="values">A collection of ItemValueResults that were read.</param>
        /// <param name="diagnosticInfo">A collection of DiagnosticsInfo raised during the read.</param>
        /// <returns>Good if request was tracked, Bad if request could not be tracked.</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Read keeps its state in instance fields (_Context, _Responses,
            // _TransactionElements), so calls on one instance must not overlap.
            _Context = context;

            // This stays Good when no transaction matches, which gives an empty result collection.
            StatusCode retVal = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            ConfigurationElementCollection transactions = GetTransactionCollection();

            foreach (Item item in itemsToRead)
            {
                // Null items are skipped here and in the lookup below.
                if (item != null)
                {
                    string itemName = item.Name;
                    foreach (ConfigurationElement transaction in transactions)
                    {
                        if (transaction != null)
                        {
                            // Overwritten on every transaction checked, so after this loop it
                            // holds the replies of the last non-null transaction, not necessarily
                            // a matching one.
                            _Responses = GetReplyParameters(transaction);

                            // A transaction is kept only if its reply parameters contain at least
                            // one of the requested item names.
                            if (_Responses.Where(P => P.Name == itemName).FirstOrDefault() != null)
                            {
                                // Keyed by transaction name so a transaction matching several
                                // items is processed once; a later element with the same name
                                // replaces the earlier one.
                                if (_TransactionElements.ContainsKey(transaction.Name))
                                {
                                    _TransactionElements[transaction.Name] = transaction;
                                }
                                else
                                {
                                    _TransactionElements.Add(transaction.Name, transaction);
                                }
                            }
                        }
                    }
                }
            }

            // Each collected transaction is executed, then every requested item is looked up in
            // that transaction's replies. Items found in no reply are left out of the results
            // rather than reported as errors.
            foreach (var tranactionElement in _TransactionElements.Values)
            {
                if (tranactionElement != null)
                {
                    // ProcessTransaction reassigns _Responses to this transaction's reply
                    // parameters, so the lookups below see only this transaction's values.
                    retVal = ProcessTransaction(tranactionElement);

                    // Every requested item is checked against every executed transaction. An item
                    // found in the replies of two transactions is therefore reported twice.
                    foreach (Item item in itemsToRead)
                    {
                        var itemValueResult = new ItemValueResult();
                        
                        // A null reply set ends the whole read with Bad, discarding results
                        // already added for earlier transactions.
                        if (_Responses == null)
                        {
                            Log.Error("DateReadCommand :: Read : Failed to read parameters. Response or Parameters is Null.");
                            retVal = StatusCode.Bad;
                            return retVal;
                        }

                        // Only the first reply parameter with the item's name is used.
                        var parameter = _Responses.Where(P => item != null && P.Name == item.Name).FirstOrDefault();

                        if (parameter != null)
                        {
                            // On a failed transaction each matching item is still reported, with a
                            // null value and the failing status code.
                            if (StatusCode.IsError(retVal))
                            {
                                itemValueResult.Name = parameter.Name;
                                itemValueResult.Value = null;
                                itemValueResult.StatusCode = retVal.Code;
                                values.Add(itemValueResult);
                            }
                            else
                            {
                                // Month names come from DateTimeFormatInfo.CurrentInfo, so the
                                // text follows the current thread culture.
                                itemValueResult.Name = parameter.Name;
               
                                // The raw value is read as text in MM?DD?YYYY layout: characters
                                // 0-1 are the month, 3-4 the day, 6-9 the year. For example
                                // "07/04/2023" becomes "04-Jul-2023" under an English culture. A
                                // string shorter than ten characters throws here, and a month
                                // outside 1-13 throws from GetAbbreviatedMonthName.
                                itemValueResult.Value = parameter.Value.ToString().Substring(3, 2) + "-" +
                                    DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(Convert.ToInt16(parameter.Value.ToString().Substring(0, 2))) + "-"
                                    + parameter.Value.ToString().Substring(6, 4);                                
                                itemValueResult.StatusCode = retVal.Code;
                                values.Add(itemValueResult);
                            }
                        }
                    }
                }
            }

            // Holds the status of the last processed transaction only; an earlier failure can be
            // masked by a later success.
            return retVal;
        }

        /// <summary>
        ///     Processes the foundation fieldbus transaction.
        /// </summary>
        /// <param name="transactionDefinition">The transaction definition.</param>
        /// <returns>Good if valid, Bad if not.</returns>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {
            // Bad is returned only for a null definition. Otherwise the status from ExecuteCommand
            // stands.
            StatusCode retVal = StatusCode.Bad;

            // A null definition returns Bad without touching _Responses.
            if (transactionDefinition == null)
            {
                Log.Debug("ReadCommand::ProcessTransaction:Transaction Defintion is null");
                return retVal;
            }

            _Responses = GetReplyParameters(transactionDefinition);
            // _Responses is reassigned even when ExecuteCommand then fails. Read can therefore
            // still match the items and report them with the error status.
            retVal = ExecuteCommand();
            return retVal;
        }

        #endregion
    }
}
