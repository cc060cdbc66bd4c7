/*
 * Reads and writes the single element of a simple-variable parameter. ReadData packs the element's
 * value into an object. WriteData unpacks a value into the element, waits 100 ms and writes the
 * parameter; a null parameter or element makes both return false.
 */
using System;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ParameterHandler;
using System.Threading;


namespace SOLRELIO.FF
{
    public class SimpleVarParameterFrame : FFFrame
    {

        //
        // Fields
        //

        private SimpleVarParameter _SimpleVarParameter;

        //
        // Constructors
        //
        public SimpleVarParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        { }

        /// <summary>
        /// Calls FFFrame's parameterless constructor, so index and subindex keep the base defaults;
        /// the as cast gives null for a parameter that is not a SimpleVarParameter.
        /// </summary>
        public SimpleVarParameterFrame(Parameter paramete)
        {
            _SimpleVarParameter = paramete as SimpleVarParameter;
        }

        //
        // Methods
        //

        public override bool ReadData(out object elementValue)
        {
            elementValue = null;
            if (_SimpleVarParameter == null || _SimpleVarParameter.Element == null)
            {
                Log.Debug("SimpleVarParameterFrame::ReadData:simpleVar parameter is null.");
                return false;
            }
            Element _Element = _SimpleVarParameter.Element;
            if (_Element == null || _Element.Value == null)
            {
                return false;
            }
            // Returns true only when the element exists and has a non-null value.
            Pack(_Element, out elementValue);
            return true;
        }

        public override bool WriteData(object elementValue)
        {
            bool retVal = true;
            if (_SimpleVarParameter == null || _SimpleVarParameter.Element == null)
            {
                Log.Debug("SimpleVarParameterFrame::ReadData:simpleVar parameter is null.");
                return (retVal = false);
            }

            // Unpack runs outside the try, so its exceptions reach the caller; only failures of
            // Write are logged and turned into false.
            Unpack(_SimpleVarParameter.Element, elementValue);
            // Blocks the calling thread for 100 ms between setting the element and writing the
            // parameter.
            Thread.Sleep(100);

            try
            {
                _SimpleVarParameter.Write();
                return retVal;
            }
            catch (Exception ex)
            {
                Log.ErrorException("SimpleVarParameterFrame :: WriteData: Write failed", ex);
                return (retVal = false);
            }
        }
    }
}
