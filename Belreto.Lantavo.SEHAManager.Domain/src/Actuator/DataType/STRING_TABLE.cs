/*
 * Represents a visible-string object whose text is turned into a table.
 * `CalculateStringTableObject` pairs the low-level object's ID with a `DataTable` built from the
 * current `Value` text.
 */
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.StringTable;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class STRING_TABLE : VISIBLE_STRING
    {
        #region Ctor
        public STRING_TABLE(LowLevelObject lowLevelObject, string name, string displayFormat,
           string unformattedMinValue, string unformattedMaxValue, object defaultValue)
            : base(lowLevelObject, name, displayFormat, unformattedMinValue, unformattedMaxValue, defaultValue)
        {
        }
        #endregion

        #region Method
        public override StandardType ObjectType
        {
            get { return StandardType.STRING_TABLE; }
        }

        /// <summary>
        /// No low-level check is done for this type: the method always returns true and never adds
        /// to `ErrorList`.
        /// </summary>
        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            return true;
        }


        /// <summary>
        /// Calculate the string table object
        /// </summary>
        /// <remarks>
        /// The string value of the object is parsed and the table data object is returned
        /// </remarks>
        public StringTableObject CalculateStringTableObject()
        {
            var stringTable= new StringTableObject();

            stringTable.ObjectID = LowLevelObject.ID;
            // `Value` must be set before this call: `ToString()` on a null `Value` throws.
            // `ComplexObjectList` sets it to "" right after construction for this reason.
            stringTable.TableData = this.Value.ToString().ConvertObjectStringToDataTable();

            return stringTable;
        }

        #endregion
    }
}
