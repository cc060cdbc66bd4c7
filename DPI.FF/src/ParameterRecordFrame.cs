/*
 * Converts one field of a fieldbus ParameterRecord, picked by SubIndex, to and from frame
 * payloads. WriteData drops the first eight bytes of the buffer and decodes the rest by the
 * field's child type. It then writes either through that child parameter or into the record's
 * value list, which it writes back whole. ReadData converts one field, and ReadDataValues converts
 * every field into an object array. Both re-read the record's values on each call. All members use
 * the record captured by the Node constructor.
 */
using System;
using System.Collections.Generic;
using Velledex.FoundationFieldbus;
using System.Globalization;
using System.Linq;

namespace SOLRELIO.FF
{
    public class ParameterRecordFrame : FFFrame
    {
        /// <summary>
        /// Null when the constructor's node is not a ParameterRecord; reads and writes then report
        /// failure.
        /// </summary>
        private ParameterRecord _ParameterRecord;

        /// <summary>
        /// Leaves the record field null, so this frame cannot read or write field values.
        /// </summary>
        public ParameterRecordFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        public ParameterRecordFrame(Node paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // parameter class must child of node class
            this._ParameterRecord = paramete as ParameterRecord;
        }

        /// <summary>
        /// Returns the field at SubIndex, converted by its child type, through ReadVfdIndex.
        /// </summary>
        public override bool ReadData(out object elementValue)
        {
            elementValue = null;
            return (this.ReadVfdIndex(_ParameterRecord, out elementValue));
        }

        /// <summary>
        /// Returns all fields of the record converted by type, through ReadVfdIndexs.
        /// </summary>
        public override bool ReadDataValues(out object[] elementValue)
        {
            return (this.ReadVfdIndexs(_ParameterRecord, out elementValue));
        }

        public override bool WriteData(object elementValue)
        {
            bool bResult = true;

            // The field payload starts after the first eight bytes of the buffer.
            byte[] buf = elementValue as byte[];
            byte[] data = new byte[buf.Length - 8];
            Array.Copy(buf, 8, data, 0, data.Length);

            try
            {
                if (_ParameterRecord == null || _ParameterRecord.Children == null)
                {
                    return bResult = false;
                }

                // The current values are read first, so cases that set one slot write the other
                // fields back unchanged.
                object[] valueList = _ParameterRecord.ReadValues();
                // SubIndex selects the child whose type decides the decoding. An index outside
                // Children throws and is logged by the catch.
                Parameter param = _ParameterRecord.Children[this.SubIndex] as Parameter;

                if (param == null)
                {
                    return bResult = false;
                }
                
                switch (param.Type)
                {
                    case ParameterType.Enumerated8:
                        param.WriteStringValue(data[0].ToString());
                        bResult = true;
                        break;
                    case ParameterType.Boolean:
                        param.WriteValue(Convert.ToBoolean(data[0]));
                        bResult = true;
                        break;
                    // The year byte counts from 1900. For example, bytes 15, 6 and 124 give 15
                    // June 2024. An invalid day or month makes the DateTime constructor throw, and
                    // the catch then returns false.
                    case ParameterType.Date:
                        //Byte Value
                        //data[0] Day     (1-31)
                        //data[1] Month   (1-12)
                        //data[2] Year    (0-255  based from 1900)
                        DateTime dt = new DateTime(data[2] + 1900, data[1], data[0]);
                        param.WriteValue(dt);                      
                        bResult = true;
                        break;
                    // Decoded from the reversed four bytes, so 3F 80 00 00 is 1.0f on a
                    // little-endian host. It is then written as text formatted with the current
                    // culture.
                    case ParameterType.Float:
                        float data_f = BitConverter.ToSingle(new byte[] { data[3], data[2], data[1], data[0] }, 0);
                        param.WriteStringValue(data_f.ToString());
                        bResult = true;
                        break;
                    
                    case ParameterType.Unsigned32:
                        // Most significant byte first. For example, 00 00 01 02 gives 258, which
                        // is stored in the field's slot before the whole list is written.
                        uint result = 0;
                        int j = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            result <<= 8;
                            result |= data[j];
                            j++;
                        }
                        valueList[this.SubIndex] = result;
                        _ParameterRecord.WriteValues(valueList);
                        break;

                    // The raw payload bytes are stored as they are, with no character conversion
                    // or trimming.
                    case ParameterType.VisibleString:
                        valueList[this.SubIndex] = data;
                        _ParameterRecord.WriteValues(valueList);
                        break;
                    case ParameterType.Unsigned8:
                        param.WriteStringValue(data[0].ToString());
                        bResult = true;
                        break;
                    // These types, and any other type, write the value list back unchanged, so the
                    // payload is ignored but the call reports success.
                    case ParameterType.Unsigned16:
                    case ParameterType.Unsigned64:
                    case ParameterType.Integer16:
                    case ParameterType.Integer32:
                    case ParameterType.Integer64:
                    case ParameterType.Integer128:
                    case ParameterType.Integer8:
                    case ParameterType.OctetString:
                    case ParameterType.Timestamp:
                    case ParameterType.FloatingPoint:
                    default:
                        _ParameterRecord.WriteValues(valueList);
                        bResult = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the exception object.
                Log.Error("ParameterRecordFrame :: WriteData: Write failed " + ex.Message);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the whole value list, then converts only the entry at SubIndex. A null record or a
        /// record without children gives false. Types with no assignment in the switch leave
        /// elementValue null but still return true.
        /// </summary>
        private bool ReadVfdIndex(ParameterRecord parameterRecord, out object elementValue)
        {
            try
            {
                elementValue = null;

                if (parameterRecord == null)
                {
                    return false;
                }

                object[] valueList = parameterRecord.ReadValues();
                if ((parameterRecord.Children == null) || (parameterRecord.Children.Count == 0))
                {
                    return false;
                }

                int valueListSize = parameterRecord.Children.Count;
                // A mismatch is only logged. A SubIndex beyond either collection then throws, and
                // the catch returns false.
                if (valueList.Length != valueListSize)
                {
                    Log.Debug(string.Format(@"Input Record children count {0} is different from ParameterRecord ReadValues size {1}.", valueListSize, valueList.Length));
                }

                Parameter[] childs = new Parameter[valueListSize];
                parameterRecord.Children.CopyTo(childs, 0);

                object curValue = valueList[this.SubIndex];

                switch (childs[this.SubIndex].Type)
                {
                    case ParameterType.Enumerated8:
                        // Unlike the array frame, the enumerated value is returned raw, without
                        // text conversion.
                        elementValue = valueList[this.SubIndex];
                        break;
                    case ParameterType.Date:
                        elementValue = Convert.ToDateTime(curValue);
                        break;
                    case ParameterType.Timestamp:
                    case ParameterType.Boolean:
                        elementValue = curValue;
                        break;
                    case ParameterType.Unsigned16:
                    case ParameterType.Unsigned8:
                    case ParameterType.Unsigned32:
                    case ParameterType.Float:
                        elementValue = curValue;
                        break;
                    case ParameterType.VisibleString:
                        // The stored value is taken to be a byte array. Its bytes become
                        // characters, with spaces and NULs trimmed from both ends.
                        char[] s = new char[((byte[])valueList[this.SubIndex]).Length];
                        for (int i = 0; i < s.Length; i++)
                        {
                            s[i] = Convert.ToChar(((byte[])valueList[this.SubIndex])[i]);
                        }
                        string paddedText = new string(s);
                        elementValue = paddedText.Trim(new char[] { ' ', '\0' });
                        break;
                    case ParameterType.OctetString:
                        // Only NUL characters are trimmed, so padding spaces are kept.
                        elementValue = curValue.ToString().Trim(new char[] { '\0'});
                        break;
                    // These types produce no value, and the method still returns true.
                    case ParameterType.Connector:
                    case ParameterType.MessageString:
                     case ParameterType.Unsigned64:
                    case ParameterType.Integer16:
                    case ParameterType.Integer32:
                    case ParameterType.Integer64:
                    case ParameterType.Integer128:
                    case ParameterType.Integer8:
                        break;
                }

                return (true);
            }
            catch (Exception ex)
            {
                elementValue = null;
                Log.ErrorException("ParameterRecordFrame::ReadVfdIndex:Fail to read record parameter", ex);
                return (false);
            }

        }

        /// <summary>
        /// Builds one output slot per child, in child order, converting each value by that child's
        /// type. Packed ASCII fields and unrecognised types leave their slot null. Any exception,
        /// including a null record, leaves elementValue null and returns false.
        /// </summary>
        private bool ReadVfdIndexs(ParameterRecord parameterRecord, out object[] elementValue)
        {
            try
            {
                // The output length comes from the child count. A value list longer than the child
                // list throws when its extra entries are indexed.
                elementValue = new Object[parameterRecord.Children.Count];
                if (parameterRecord == null)
                {
                    return false;
                }

                object[] valueList = parameterRecord.ReadValues();
                if ((parameterRecord.Children == null) || (parameterRecord.Children.Count == 0))
                {
                    return false;
                }

                int valueListSize = parameterRecord.Children.Count;
                if (valueList.Length != valueListSize)
                {
                    Log.Debug(string.Format(@"Input Record children count {0} is different from ParameterRecord ReadValues size {1}.", valueListSize, valueList.Length));
                }

                Parameter[] childs = new Parameter[valueListSize];
                parameterRecord.Children.CopyTo(childs, 0);

                int i = -1;
                foreach (object value in valueList)
                {
                    i += 1;
                    ParameterType type = childs[i].Type;

                    switch (type)
                    {
                        case ParameterType.PackedASCII:
                            continue;

                        case ParameterType.Enumerated8:
                        case ParameterType.Timestamp:
                        case ParameterType.Boolean:
                            elementValue[i] = value;
                            continue;
                        case ParameterType.Unsigned16:
                        case ParameterType.Unsigned8:
                        case ParameterType.Unsigned32:
                        case ParameterType.Float:
                            elementValue[i] = value;
                            continue;
                        case ParameterType.VisibleString:
                            byte[] s = ((byte[])valueList[i]);
                            char[] s1 =  new char[s.Length];
                            for (int j = 0; j < s.Length; j++)
                            {
                                s1[j] = Convert.ToChar(s[j]);
                            }
                            string paddedText = new string(s1);
                            elementValue[i] = paddedText.Trim(new char[] { ' ', '\0' });
                            continue;
                        // Dates lose their milliseconds, and the year passes through
                        // ToFourDigitYear. For example, 20 becomes 2020 under the default
                        // Gregorian window, while four-digit years are kept.
                        case ParameterType.Date:
                            DateTime read = Convert.ToDateTime(value);
                            elementValue[i] = new DateTime(CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(read.Year), read.Month, read.Day, read.Hour, read.Minute, read.Second);
                            continue;
                        case ParameterType.OctetString:
                            // Only NULs are trimmed from octet strings, and spaces are kept.
                            elementValue[i] = value.ToString().Trim(new char[] { '\0' });
                            continue;

                        // Unrecognised types are only logged, and their slot stays null.
                        default:
                            Log.Debug("ParameterRecordFrame :: Cannot Parse the DataType");
                            continue;
                    }
                }
                return (true);
            }
            catch (Exception ex)
            {
                elementValue = null;
                Log.ErrorException("ParameterRecordFrame::ReadVfdIndex:Fail to read record parameter", ex);
                return (false);
            }
        }

    }
}
