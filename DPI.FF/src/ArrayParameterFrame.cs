namespace SOLRELIO.FF
{
    using System;
    using NationalInstruments.FieldBus.ElementHandler;
    using NationalInstruments.FieldBus.ParameterHandler;

    /// <summary>
    ///  Array Parameter
    /// </summary>
    public class ArrayParameterFrame : FFFrame
    {
        /// <summary>
        /// National Instruments array parameter.
        /// </summary>
        private ArrayParameter _ArrayParameter = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayParameterFrame"/> class.
        /// </summary>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public ArrayParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayParameterFrame"/> class.
        /// </summary>
        /// <param name="paramete">National Instruments parameter.</param>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public ArrayParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // The `as` cast yields null for a parameter of another type. In that case ReadData and
            // WriteData return false and ReadReservedParameter returns null.
            _ArrayParameter = paramete as ArrayParameter;
        }

        /// <summary>
        /// Reads data from device block.
        /// </summary>
        /// <param name="elementValue">Out parameter storing frame element.</param>
        /// <returns>Return true after successful read else will return false.</returns>
        public override bool ReadData(out object elementValue)
        {
            elementValue = null;

            if (_ArrayParameter == null)
            {
                Log.Debug("ArrayParameterFrame::ReadData:ArrayParameter is null.");
                return false;
            }

            // The element is looked up by SubIndex and then the whole array is read. A missing
            // element or null value returns false with elementValue left null.
            Element element = _ArrayParameter.GetElementByIndex(this.SubIndex);
            _ArrayParameter.Read();

            if (element == null || element.Value == null)
            {
                Log.Debug("ArrayParameterFrame::ReadData:Element is null.");
                return false;
            }

            Pack(element, out elementValue);
            return true;
        }

        /// <summary>
        /// Writes data in device block.
        /// </summary>
        /// <param name="elementValue">Element frame to be written.</param>
        /// <returns>Returns true after successful write else will return false.</returns>
        public override bool WriteData(object elementValue)
        {
            bool bResult = true;
            if (_ArrayParameter == null)
            {
                Log.Debug("ArrayParameterFrame::WriteData:ArrayParameter is null.");
                // Only a missing parameter is logged. A missing element below returns false
                // silently.
                return bResult = false;
            }

            try
            {
                Element element = _ArrayParameter.GetElementByIndex(this.SubIndex);

                if (element == null || element.Value == null)
                {
                    return bResult = false;
                }
                
                // The new value goes into the element before Write sends the whole array, so every
                // other element goes out with its current value.
                Unpack(element, elementValue);
                _ArrayParameter.Write();

                return bResult;
            }
            catch (System.Exception ex)
            {
                // An exception from Unpack or Write is reported as a false result, not rethrown.
                Log.ErrorException("ArrayParameterFrame :: WriteData: Write failed", ex);
                return bResult = false;
            }
        }

        /// <summary>
        /// This function writes the given value to the array parameter, reads it back and returns it to the caller.
        /// </summary>
        /// <param name="value">This argument contains the format of the device</param>
        /// <returns>Returns the buffer containing AI value.</returns>
        public byte[] ReadReservedParameter(object value)
        {
            // Check for previous NI parameter object, if its null return
            if (_ArrayParameter == null)
            {
                return null;
            }

            // Create a buffer to store the PD tag values
            byte[] data = new byte[_ArrayParameter.Size];

            // This buffer contains the information of al the AI channels
            byte[] buffer = value as byte[];

            // Create copy of this buffer since, SM does not deal with the 8 bytes in front therefore
            // we need to delete the first 8 bytes from the buffer and store the remaining data to a
            // local buffer to manipulate its data.
            int count = buffer.Length - 8;
            // The first 8 bytes of the input are skipped, so a 20-byte input sets 12 elements. The
            // value must be a byte[] of at least 8 bytes with no more than 8 plus the element
            // count.
            byte[] buff = new byte[count];
            Array.Copy(buffer, 8, buff, 0, buff.Length);

            for (int i = 0, j = buff.Length; i < j; i++)
            {
                // Elements past the copied bytes keep their previous values when the array is
                // written.
                _ArrayParameter.Elements[i].Value = buff[i];
            }

            // Write the selected format to the device.
            _ArrayParameter.Write();

            // Read the actual values of PD Tag
            _ArrayParameter.Read();

            // Get values of the elements associated with this array parameter
            for (int i = 0; i < data.Length; i++)
            {
                 // The values are read back after the write, so data holds what the device returns
                 // rather than the bytes just sent. data has Size entries, so Size must not exceed
                 // the element count.
                 data[i] = (byte)_ArrayParameter.Elements[i].Value;
            }

            return data;
        }
    }
}
