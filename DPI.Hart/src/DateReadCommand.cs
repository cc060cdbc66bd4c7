using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Implements a HART read command that reads date parameters from the field instrument
    /// and returns them formatted as day-month-year.
    /// </summary>
    public class DateReadCommand : ReadCommand
    {
        /// <summary>
        /// Class for HART date read command
        /// </summary>
        /// <param name="dataSource">Instance of IHartDataSource class</param>
        public DateReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {

        }

        /// <summary>
        ///Class for HART date read command.
        /// </summary>
        /// <param name="dataSource">Instance of IHartDataSource class</param>
        /// <param name="hartCommandDefinition">Instance of HartCommandDefinition class</param>
        /// <param name="hartConfiguration">Instance of IHartDeviceConfiguration class</param>
        /// <param name="channel">Instance of IChannel</param>
        public DateReadCommand(IHartDataSource dataSource, HartCommandDefinition hartCommandDefinition, IHartDeviceConfiguration hartConfiguration, IChannel channel)
            : base(dataSource, hartCommandDefinition, hartConfiguration, channel)
        {
           // Keyed by transaction name, so each transaction is executed at most once per Read,
           // however many items it carries.
           _TransactionElements = new Dictionary<string, ConfigurationElement>();
        }


        /// <summary>
        /// Executes the transactions that hold the requested items and returns the date values
        /// formatted as day-month-year.
        /// </summary>
        /// <param name="context">Instance of OperationContext Class</param>
        /// <param name="itemsToRead">It is a  collection of Item class</param>
        /// <param name="values">Unordered collection of ItemValueResult class</param>
        /// <param name="diagnosticInfo">An unordered collection of DiagnosticInfo class</param>
        /// <returns>Return StatusCode</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
                                        out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Null items are skipped here, and a transaction is picked up once any requested name
            // appears among its reply parameters.
            _Context = context;
            var statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            _TransactionElements.Clear();
            // First pass: collect each transaction whose reply parameters hold at least one
            // requested item.
            var transactions = GetTransactionCollection();
            
            foreach (var item in itemsToRead)
            {
                if (item == null) continue;
                var itemName = item.Name;               

                foreach (ConfigurationElement transaction in transactions)
                {
                    if (transaction == null) continue;
                    // _Responses is left holding the replies of the last transaction checked, so
                    // the second pass cannot rely on it until ProcessTransaction sets it again.
                    _Responses = GetReplyParameters(transaction);
                        // Only the first reply parameter with a matching name counts, and the name
                        // match is exact and case-sensitive.
                        var response = _Responses.Where(P => P.Name == itemName).FirstOrDefault();
                        
                    if (response == null) continue;
                        // Transactions that share a name collapse to one entry, the last one found
                        // in the collection.
                        if (_TransactionElements.ContainsKey(transaction.Name))
                            _TransactionElements[transaction.Name] = transaction;
                        else
                            _TransactionElements.Add(transaction.Name, transaction);
                        
                   }
                }

            // _TransactionElements is cleared at the start of each Read, so only transactions
            // picked up by this Read run.
            foreach (var transaction in _TransactionElements.Values)
            {

                if (transaction != null)
                {
                    // statusCode is overwritten by each transaction, so the value returned is the
                    // status of the last transaction run.
                    statusCode = ProcessTransaction(transaction);

                    // Items are matched by name against the reply of the current transaction only;
                    // an item whose name is absent from that reply gets no result from it.
                    foreach (var item in itemsToRead)
                    {
                        var res = new ItemValueResult();
                        // A null reply list ends the whole Read with Bad, and results already
                        // added from earlier transactions stay in values.
                        if (_Responses == null)
                        {
                            Log.Error("DateReadCommand :: Read : Failed to read parameters. Response or Parameters is Null.");
                            statusCode = StatusCode.Bad;
                            return statusCode;
                        }
                        var response = _Responses.Where(P => P.Name == item.Name).FirstOrDefault();
                        // An item named in the replies of several transactions gets one result
                        // from each of them.
                        if (response == null) continue;
                        // On an error the item is still reported, with a null value and the error
                        // code, so callers see which items failed.
                        if (StatusCode.IsError(statusCode))
                        {
                            res.Name = response.Name;
                            res.Value = null;
                            res.StatusCode = statusCode.Code;
                            values.Add(res);
                        }
                        else
                        {
                            res.Name = response.Name;
                            // The raw text is expected as MM?DD?YYYY: "03/15/2024" gives
                            // "15-Mar-2024" with an English culture. The month name follows the
                            // current culture, and a shorter string or a non-numeric month throws.
                            res.Value = response.Value.ToString().Substring(3, 2) + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(Convert.ToInt16(response.Value.ToString().Substring(0, 2))) + "-" + response.Value.ToString().Substring(6, 4);
                            res.StatusCode = statusCode.Code;
                            values.Add(res);
                        }
                        

                        }
                    }
            }

            // With no items, or none matching any transaction, nothing is executed and Good is
            // returned with empty collections.
            return statusCode;
        }

        /// <summary>
        /// Process the command to get the response from the HART Field Instrument.
        /// </summary>
        /// <param name="transactionDefinition">Instance of ConfigurationElement</param>
        /// <returns>Returns the StatusCode of the executed command</returns>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {

            // Bad is the default, so a null definition fails without running anything.
            StatusCode statusCode = StatusCode.Bad;
            if (transactionDefinition == null) //log error
            {
                Log.Error("ReadCommand::ProcessTransaction:Transaction Defintion is null");
                return statusCode;
            }
            // Read matches items against _Responses after this returns, so it has to hold this
            // transaction's reply parameters before the command runs.
            _Responses = GetReplyParameters(transactionDefinition);
            statusCode = ExecuteCommand();
            return statusCode;
        }
    }
}
