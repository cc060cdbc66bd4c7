/*
 * Reads a print item's value and limits in one asynchronous device read, then resolves its unit
 * through an enumeration when the unit definition is a PVUnitVariableDefinition. Read sends the
 * items from GetItemsToRead, stores the status and hands the results to UpdatePrintItemValues.
 * That method copies the value and limits, then, for an enumeration-based unit, matches a read
 * result against the enumeration to find a second variable whose Unit item is read in a nested
 * ReadAsync. Completion travels back through ResultCallback, and Read forwards the first read's
 * status to its caller's callback only when that callback receives true.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.DTMDevice;
using SOLRELIO.Data;

namespace SOLRELIO.DTM
{
    public class PVUnitPrintItem : PrintItem
    {
        #region Member Variables


        /// <summary>
        /// Reports that the value and unit update has finished; each call in this class passes
        /// true.
        /// </summary>
        private delegate void ResultCallback(bool result);
        #endregion

        #region Constructor

        public PVUnitPrintItem(string name, DeviceDTMBase dtm)
            : base(name, dtm)
        {
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// Builds the read request from GetItemsToRead and picks online mode when the DTM is
        /// connected, offline otherwise; priority is fixed at 1.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {          
            ItemCollection itemToRead = GetItemsToRead();
            OperationMode mode = _Dtm.ConnectionStatus == CommunicationStatus.Connected ? OperationMode.Online : OperationMode.Offline;
            OperationContext context = new OperationContext { Priority = 1, OperationMode = mode };

            _Dtm.ReadAsync(context, itemToRead, (readResponse) =>
            {
                // The status is stored before the value update runs, so _Status reflects this read
                // even while the unit lookup is still pending.
                _Status = readResponse.Status;
                ItemValueResultCollection results = readResponse.ResultCollection;               
                UpdatePrintItemValues(results, (resultCallback) =>
                {
                    if (resultCallback)
                    {
                        callback(readResponse.Status);
                    }
                });
            });
        }


        #endregion

        #region Private APIs

        /// <summary>
        /// Copies the value and the lower and upper limits by matching each result's Name to the
        /// names in _VariableDefinition; a missing or null result leaves the previous value in
        /// place. The unit is then looked up by the definition's Unit name, and each early exit
        /// reports completion through resultCallback.
        /// </summary>
        private void UpdatePrintItemValues(ItemValueResultCollection valueResultCollection, ResultCallback resultCallback)
        {
            if (_VariableDefinition != null)
            {
                ItemValueResult variableResult = valueResultCollection.Where(R => R.Name.Equals(_VariableDefinition.Name)).FirstOrDefault();

                if (variableResult != null && variableResult.Value != null)
                {
                    SetValue(variableResult.Value.ToString());
                }

                ItemValueResult ValueResultLowerLimit = valueResultCollection.Where(R => R.Name.Equals(_VariableDefinition.LowerLimit)).FirstOrDefault();

                if (ValueResultLowerLimit != null && ValueResultLowerLimit.Value != null)
                {
                    _LowerLimit = ValueResultLowerLimit.Value.ToString();
                }

                ItemValueResult ValueResultUpperLimit = valueResultCollection.Where(R => R.Name.Equals(_VariableDefinition.UpperLimit)).FirstOrDefault();

                if (ValueResultUpperLimit != null && ValueResultUpperLimit.Value != null)
                {
                    _UpperLimit = ValueResultUpperLimit.Value.ToString();
                }

                // The unit definition comes from the DTM, while the enumeration and the enum
                // item's variable are looked up on _Device below.
                VariableDefinition unitVarDefn = (_Dtm.GetVariableDefinition(_VariableDefinition.Unit));

                if (unitVarDefn == null)
                {
                    resultCallback(true);
                    return;
                }

                // Only enumeration-based units need the extra lookup; any other unit definition
                // type finishes at once with the unit unchanged.
                if (unitVarDefn is PVUnitVariableDefinition)
                {
                    foreach (GroupDefinition enumerationGroup in unitVarDefn.Children)
                    {
                        if (enumerationGroup != null)
                        {
                            enumerationGroup.Children.ToList().ForEach((GI) =>
                            {
                                if (GI != null)
                                {
                                    // The group item's current value is taken from the first
                                    // read's results, not from a new read; if it was not part of
                                    // that read, no unit is set.
                                    ItemValueResult result = valueResultCollection.Where(R => R.Name.Equals(GI.Name)).FirstOrDefault();

                                    if (result == null || result.Value == null)
                                    {
                                        resultCallback(true);
                                        return;
                                    }

                                    EnumerationDefinition enumdefn = _Device.FDADeviceConfiguration.GetEnumeration(unitVarDefn.Enum);

                                    if (enumdefn == null || enumdefn.Children.Count <= 0)
                                    {
                                        resultCallback(true);
                                        return;
                                    }

                                    // Enum items are compared as strings with ordinal equality, so
                                    // the value's ToString must match Value exactly; for example a
                                    // result of 2 matches an item whose Value is "2", and that
                                    // item's Name then names the variable that carries the unit.
                                    foreach (EnumItemDefinition enumItem in enumdefn.Children)
                                    {
                                        if (enumItem != null)
                                        {
                                            if (enumItem.Value == result.Value.ToString())
                                            {
                                                _PVUnitVarValueDefinition = _Device.GetVariableDefinition(enumItem.Name);

                                                if (_PVUnitVarValueDefinition == null)
                                                {
                                                    resultCallback(true);
                                                    return;
                                                }

                                                ItemCollection itemToRead = new ItemCollection();
                                                // A second read fetches the unit item named by the
                                                // matched variable's Unit, using the same
                                                // online/offline choice as Read.
                                                itemToRead.Add(new SOLRELIO.Data.Item(_PVUnitVarValueDefinition.Unit));

                                                OperationMode mode = _Dtm.ConnectionStatus == CommunicationStatus.Connected ? OperationMode.Online : OperationMode.Offline;
                                                OperationContext context = new OperationContext { Priority = 1, OperationMode = mode };

                                                _Dtm.ReadAsync(context, itemToRead, (readResponse) =>
                                                {
                                                    // A missing response or result collection ends the
                                                    // lookup with the unit left unchanged.
                                                    if (readResponse == null || readResponse.ResultCollection == null)
                                                    {
                                                        resultCallback(true);
                                                        return;
                                                    }

                                                    // The unit is set only when it is present with a
                                                    // non-null value. Completion is reported either way.
                                                    if (readResponse.ResultCollection.Contains(_PVUnitVarValueDefinition.Unit))
                                                    {
                                                        if (readResponse.ResultCollection[_PVUnitVarValueDefinition.Unit].Value != null)
                                                        {
                                                            SetUnit(readResponse.ResultCollection[_PVUnitVarValueDefinition.Unit].Value.ToString());
                                                        }
                                                    }
                                                    resultCallback(true);
                                                });

                                                // Stops at the first matching enum item, so one unit
                                                // read is started per group item.
                                                break;
                                            }
                                            else
                                            {
                                                // When the item just checked is the last one in the
                                                // enumeration and did not match, no unit exists for
                                                // this value and completion is reported.
                                                if (enumdefn.Children.Last().Equals(enumItem))
                                                {
                                                    resultCallback(true);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
                else
                {
                    resultCallback(true);
                }
            }
            else
            {
                resultCallback(true);
            }
        }



        #endregion
    }
}
