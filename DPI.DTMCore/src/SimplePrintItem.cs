/*
 * Fills a print item from one asynchronous device read: value, unit and lower and upper limits are
 * matched by name against the read results, and the status is stored and passed to the caller's
 * callback after the update.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.DTMDevice;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
namespace SOLRELIO.DTM
{
    public class SimplePrintItem : PrintItem
    {
        #region Constructor

        public SimplePrintItem(string name, DeviceDTMBase dtm)
            : base(name, dtm)
        {
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// The request lists the items from GetItemsToRead and is sent online when the DTM is
        /// connected, offline otherwise.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection itemToRead = GetItemsToRead();
            OperationMode mode = _Dtm.ConnectionStatus == CommunicationStatus.Connected ? OperationMode.Online : OperationMode.Offline;
            OperationContext context = new OperationContext { Priority = 1, OperationMode = mode };

            _Dtm.ReadAsync(context, itemToRead, (readResponse) =>
            {
                ItemValueResultCollection results = readResponse.ResultCollection;

                // Without a variable definition nothing is copied, but the status is still stored
                // and the callback still runs.
                if (_VariableDefinition != null)
                {
                    // A result that is missing or holds null leaves the existing value unchanged;
                    // the same rule applies to the unit and the limits below.
                    ItemValueResult result = results.Where(R => R.Name.Equals(_VariableDefinition.Name)).FirstOrDefault();
                    if (result != null && result.Value != null)
                    {
                        SetValue(result.Value.ToString());
                    }

                    ItemValueResult unitResult = results.Where(R => R.Name.Equals(_VariableDefinition.Unit)).FirstOrDefault();

                    if (unitResult != null && unitResult.Value != null)
                    {
                        SetUnit(unitResult.Value.ToString());
                    }
                    else
                    {
                        ///Code change done for special unit to get the special unit
                        VariableDefinition unitVarDefn = (_Dtm.GetVariableDefinition(_VariableDefinition.Unit));
                        // When no unit result came back, the unit definition decides the fallback:
                        // a special unit takes the value of the result named by its SpecialUnit, a
                        // fixed unit uses its Label, and any other type leaves the unit unset.
                        if (unitVarDefn is SOLRELIO.Common.SpecialUnitVariableDefinition)
                        {
                            ItemValueResult sunitResult = results.Where(R => R.Name.Equals(unitVarDefn.SpecialUnit)).FirstOrDefault();
                            if (sunitResult != null && sunitResult.Value != null)
                            {
                                SetUnit(sunitResult.Value.ToString());
                            }
                        }
                        else if (unitVarDefn is SOLRELIO.Common.FixedUnitVariableDefinition)
                        {
                            SetUnit(unitVarDefn.Label);
                        }
                    }

                    ItemValueResult ValueResultLowerLimit = results.Where(R => R.Name.Equals(_VariableDefinition.LowerLimit)).FirstOrDefault();

                    if (ValueResultLowerLimit != null && ValueResultLowerLimit.Value != null)
                    {
                        _LowerLimit = ValueResultLowerLimit.Value.ToString();
                    }

                    ItemValueResult ValueResultUpperLimit = results.Where(R => R.Name.Equals(_VariableDefinition.UpperLimit)).FirstOrDefault();

                    if (ValueResultUpperLimit != null && ValueResultUpperLimit.Value != null)
                    {
                        _UpperLimit = ValueResultUpperLimit.Value.ToString();
                    }
                }
                // Status is stored after the values are copied and just before the caller is
                // notified.
                _Status = readResponse.Status;
                callback(readResponse.Status);
            });
        }

        #endregion
    }
}
