/*
 * Converts data for one element of a fieldbus ParameterArray, picked by SubIndex, to and from
 * frame payloads. WriteData drops the first eight bytes of the incoming buffer and decodes the
 * rest by the element's child type. It then writes either through that child parameter or into the
 * list from ReadValues, which it writes back whole. ReadData and ReadDataValueArray read fresh
 * values on every call through private helpers. ReadReservedParameter overwrites the array's raw
 * bytes. Every member works on the array captured by the Node constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velledex.FoundationFieldbus;

namespace SOLRELIO.FF
{
    public class ParameterArrayFrame : FFFrame
    {
        /// <summary>
        /// Set only by the Node constructor. If the node is not a ParameterArray, the cast leaves
        /// this null, and the reads and writes below then report failure or return null.
        /// </summary>
        private ParameterArray _ParameterArray;

        /// <summary>
        /// Leaves the array field null, so a frame built this way cannot read or write element
        /// data.
        /// </summary>
        public ParameterArrayFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        public ParameterArrayFrame(Node parameter, int index, int subIndex)
            : this(index, subIndex)
        {
            // Parameter class must child of Node class
            _ParameterArray = parameter as ParameterArray;
        }

        /// <summary>
        /// Returns the element at SubIndex, converted by its child type, through ReadVfdIndex.
        /// </summary>
        public override bool ReadData(out object elementValue)
        {
            elementValue = null;
            return (this.ReadVfdIndex(_ParameterArray, out elementValue));
        }

        /// <summary>
        /// Returns every element of the array as one byte each, through ReadVfdIndexs.
        /// </summary>
        public override bool ReadDataValueArray(out byte[] elementValue)
        {
            return (this.ReadVfdIndexs(_ParameterArray, out elementValue));
        }

        public override bool WriteData(object elementValue)
        {
            bool bResult = true;

            // The payload starts after the first eight bytes of the buffer, so data is eight bytes
            // shorter than buf.
            byte[] buf = elementValue as byte[];

            byte[] data = new byte[buf.Length - 8];
            Array.Copy(buf, 8, data, 0, data.Length);

            try
            {
                if (_ParameterArray == null || _ParameterArray.Children == null)
                {
                    return bResult = false;
                }

                // The current values are read before the switch, so cases that change one slot
                // write back the other elements unchanged.
                object[] valueList = _ParameterArray.ReadValues();
                // SubIndex selects the child parameter, and its declared type decides how the
                // payload bytes are decoded. An index outside Children throws and ends in the
                // catch.
                Parameter param = _ParameterArray.Children[this.SubIndex] as Parameter;

                if (param == null)
                {
                    return bResult = false;
                }

                switch (param.Type)
                {
                    case ParameterType.Enumerated8:
                        {
                            param.WriteStringValue(data[0].ToString());
                            bResult = true;
                            // The list is read again after the child's own write, so writing it
                            // back keeps the new enumeration value.
                            valueList = _ParameterArray.ReadValues();
                            _ParameterArray.WriteValues(valueList);
                        }
                        break;
                    // The first four payload bytes are reversed before BitConverter reads them.
                    // For example, 3F 80 00 00 becomes 1.0f on a little-endian host.
                    case ParameterType.Float:
                        byte[] tempData = new byte[4];
                        tempData[0] = data[3];
                        tempData[1] = data[2];
                        tempData[2] = data[1];
                        tempData[3] = data[0];

                        valueList[this.SubIndex] = BitConverter.ToSingle(tempData, 0);
                        _ParameterArray.WriteValues(valueList);
                        break;
                    case ParameterType.Unsigned32:
                        // Builds the value most significant byte first. For example, payload 00 00
                        // 01 02 gives 258.
                        uint resultU32 = 0;
                        int j = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            resultU32 <<= 8;
                            resultU32 |= data[j];
                            j++;
                        }
                        valueList[this.SubIndex] = resultU32;
                        _ParameterArray.WriteValues(valueList);
                        break;
                    case ParameterType.VisibleString:
                        {
                            // Each byte becomes one character, and padding spaces and NULs are
                            // trimmed from both ends before the element is replaced.
                            char[] s = new char[data.Length];
                            for (int i = 0; i < data.Length; i++)
                            {
                                s[i] = Convert.ToChar(data[i]);
                            }
                            string paddedText = new string(s);
                            valueList[this.SubIndex] = paddedText.Trim(new char[] { ' ', '\0' });
                            _ParameterArray.WriteValues(valueList);
                            break;
                        }
                    // Written only through the child parameter; the array's value list is not
                    // written back in this case.
                    case ParameterType.Unsigned8:
                        param.WriteStringValue(data[0].ToString());
                        bResult = true;
                        break;
                    // Other types write the list back unchanged, so the payload has no effect on
                    // them.
                    default:
                        _ParameterArray.WriteValues(valueList);
                        bResult = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("ParameterArrayFrame :: WriteData: Write failed", ex);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the whole value list, then converts only the entry at SubIndex. A null array or an
        /// array with no children gives false. Types not listed in the switch leave elementValue
        /// null but still return true.
        /// </summary>
        private bool ReadVfdIndex(ParameterArray parameterArray, out object elementValue)
        {
            try
            {
                elementValue = null;

                if (parameterArray == null)
                {
                    return false;
                }

                object[] valueList = parameterArray.ReadValues();
                if ((parameterArray.Children == null) || (parameterArray.Children.Count == 0))
                {
                    return false;
                }

                int valueListSize = parameterArray.Children.Count;
                // A size mismatch is only logged. Indexing below can then throw, and the catch
                // turns that into false.
                if (valueList.Length != valueListSize)
                {
                    Log.Debug(string.Format(@"Input Record children count {0} is different from ParameterRecord ReadValues size {1}.", valueListSize, valueList.Length));
                }

                Parameter[] childs = new Parameter[valueListSize];
                parameterArray.Children.CopyTo(childs, 0);

                object curValue = valueList[this.SubIndex];

                switch (childs[this.SubIndex].Type)
                {
                    case ParameterType.Enumerated8:
                        // Enumerated values are turned into text by Utilities.ValueToString, with
                        // false as its last argument.
                        elementValue = Utilities.ValueToString(valueList[this.SubIndex], childs[this.SubIndex].Type, false);
                        break;
                    case ParameterType.Unsigned16:
                    case ParameterType.Unsigned8:
                    case ParameterType.Unsigned32:
                    case ParameterType.Float:
                        elementValue = curValue;
                        break;
                    case ParameterType.VisibleString:
                        // The stored value is taken to be a byte array. Its bytes become
                        // characters, and trailing spaces and NULs are trimmed.
                        char[] s = new char[((byte[])valueList[this.SubIndex]).Length];
                        for (int i = 0; i < s.Length; i++)
                        {
                            s[i] = Convert.ToChar(((byte[])valueList[this.SubIndex])[i]);
                        }
                        string paddedText = new string(s);
                        elementValue = paddedText.Trim(new char[] { ' ', '\0' });
                        break;
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Parameter error", ex);
                elementValue = null;
                return (false);
            }
        }

        /// <summary>
        /// Packs each value of the array into one byte of an output sized by the child count. Any
        /// exception, including a null array, leaves elementValue null and returns false.
        /// </summary>
        private bool ReadVfdIndexs(ParameterArray parameterArray, out byte[] elementValue)
        {
            try
            {
                elementValue = new byte[parameterArray.Children.Count];
                if (parameterArray == null)
                {
                    return false;
                }

                object[] valueList = parameterArray.ReadValues();
                if ((parameterArray.Children == null) || (parameterArray.Children.Count == 0))
                {
                    return false;
                }

                int valueListSize = parameterArray.Children.Count;
                if (valueList.Length != valueListSize)
                {
                    Log.Debug(string.Format(@"Input Array children count {0} is different from ParameterArray ReadValues size {1}.", valueListSize, valueList.Length));
                }

                Parameter[] childs = new Parameter[valueListSize];
                parameterArray.Children.CopyTo(childs, 0);

                int i = -1;
                foreach (object value in valueList)
                {
                    i += 1;

                    // Convert.ToByte throws for values outside 0–255 or for non-numeric values.
                    // The catch then discards the partial output.
                    elementValue[i] = Convert.ToByte(value);
                }

                return true;
            }
            catch (Exception ex)
            {
                elementValue = null;
                Log.ErrorException("ParameterRecordFrame::ReadVfdIndex:Fail to read record parameter", ex);
                return false;
            }

        }


        /// <summary>
        /// Overwrites the array's raw bytes with the payload that follows the first eight bytes of
        /// value, then returns the raw bytes as read back after the write. Returns null when no
        /// array is held.
        /// </summary>
        public byte[] ReadReservedParameter(object value)
        {
            byte[] read = null;

            byte[] buf = value as byte[];
            // Fixed 118-byte buffer: a shorter payload leaves the remaining positions zero, so raw
            // bytes past the payload are written as 0.
            byte[] data = new byte[118];
            Array.Copy(buf, 8, data, 0, buf.Length - 8);

            if (null == _ParameterArray)
            {
                return read;
            }

            byte[] result = _ParameterArray.ReadRawValues();

            // Every raw byte is replaced by the payload byte at the same position.
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = data[i];
            }

            _ParameterArray.WriteRawValues(result);
            read = _ParameterArray.ReadRawValues();

            return read;
        }
    }
}
