/*
 * Adapts a record parameter from the NationalInstruments.FieldBus library to FFFrame. The base
 * SubIndex selects one element of the record. Reading packs that element's value into an object,
 * and writing unpacks a value into the element and then writes the whole record.
 */
using SOLRELIO.Core;
using NationalInstruments.FieldBus;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ParameterHandler;
using System;
using Parameter = NationalInstruments.FieldBus.ParameterHandler.Parameter;

namespace SOLRELIO.FF
{
    public class RecordParameterFrame : FFFrame
    {
        //
        // Fields
        //

        private RecordParameter _RecordParameter;


        //
        // Constructors
        //

        public RecordParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        { }

        /// <summary>
        /// The as cast gives null when the parameter is not a RecordParameter, and the other
        /// constructor never sets the field; in both cases ReadData and WriteData return false.
        /// </summary>
        public RecordParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            _RecordParameter = paramete as RecordParameter;
        }


        //
        // Methods
        //

        public override bool ReadData(out object elementValue)
        {
            elementValue = null;
            if (_RecordParameter == null)
            {
                Log.Debug("RecordParameterFrame :: ReadData : record parameter is null.");
                return false;
            }
            
            // A missing element or an element with a null value returns false, with elementValue
            // left null.
            Element elmnt = _RecordParameter.GetElementByIndex(SubIndex);
            if (elmnt == null || elmnt.Value == null)
            {
                return false;
            }
            Pack(elmnt, out elementValue);
            return true;
            
        }

        public override bool WriteData(object elementValue)
        {
            bool retVal = true;
            if (_RecordParameter == null)
            {
                Log.Debug("RecordParameterFrame :: WriteData : record parameter is null.");
                return (retVal = false);
            }

            try
            {
                Element _Element = _RecordParameter.GetElementByIndex(SubIndex);
                if (_Element == null || _Element.Value == null)
                {
                    return (retVal = false);
                }

                // Unpack changes only the selected element; Write then sends the record, and an
                // exception from lookup, Unpack or Write is logged and returns false.
                Unpack(_Element, elementValue);

                _RecordParameter.Write();
                return retVal;
            }
            catch (Exception ex)
            {
                Log.ErrorException("RecordParameterFrame :: WriteData: Write failed", ex);
                return (retVal = false);
            }
        }
    }
}
