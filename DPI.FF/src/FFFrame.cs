/*
 * Builds and parses Foundation Fieldbus parameter frames: an 8-byte header with a subindex in
 * bytes 0-1 and an index in bytes 2-3, then a payload from offset 8. Byte order and subindex
 * numbering change with CurrentApplicationType.ISDTM, so Pack, Unpack and DTMUnpack must be paired
 * with the mode the bytes were made in. The Element overloads turn a received frame's payload into
 * a typed element value (Unpack) or turn an element's value into an outgoing form (Pack). The
 * virtual Read/Write methods are hooks whose base versions report no data.
 */
using System;
using System.Linq;
using System.Text;
using NationalInstruments.FieldBus;
using NationalInstruments.FieldBus.ElementHandler;
using SOLRELIO.Common;

namespace SOLRELIO.FF
{
   public  class FFFrame
   {
       /// <summary>
       /// Read-only. The subindex is set only by the constructors, after any DTM shift, and is
       /// widened from the stored byte.
       /// </summary>
       public int SubIndex
       {
           get { return _SubIndex; }
       }
       public ushort Index
       {
           get { return _Index; }
           set { _Index = value; }
       }
       public byte[] Data
       {
           get { return _Data; }
           set { _Data = value; }
       }

       public byte[] DataValue
       {
           get { return _DataValue; }
           set { _DataValue = value; }
       }

       /// <summary>
       /// Bytes 4-7 of a packed frame are never filled from these fields and stay zero.
       /// </summary>
       private byte _SubIndex;
       private ushort _Index;
       private byte[] _Data;
       private byte[] _DataValue;

       public FFFrame(int index, int subIndex, bool isDtm = false)
        {
            _Index = (ushort)(index);
            // In DTM mode a nonzero subindex is shifted up by one unless the caller marks it as
            // already in DTM numbering. For example, 3 becomes 4 and 0 stays 0. The cast is
            // unchecked, so 255 wraps to 0.
            if (CurrentApplicationType.ISDTM)
            {
                if (!isDtm)
                {
                    _SubIndex = (byte)subIndex == 0 ? (byte)subIndex : (byte)(subIndex + 1);
                }
                else
                {
                    _SubIndex = (byte)subIndex;
                }
            }
            else
                _SubIndex = (byte)subIndex;
        }

       public FFFrame(int index,bool isWriteOperation, int subIndex)
       {
           _Index = (ushort)(index);
           if (CurrentApplicationType.ISDTM)
           {
               // Unlike the first constructor, a write in DTM mode shifts every subindex,
               // including 0, which becomes 1.
               if (isWriteOperation)
               {
                   _SubIndex = (byte)(subIndex + 1);
               }
               else
               {
                   _SubIndex = (byte)subIndex;
               }
           }
           else
               _SubIndex = (byte)subIndex;
       }

       public FFFrame()
        {
            
        }
       public virtual byte[] Pack()
        {
           
            int size = 8;
            byte[] ffArray = null;
            // A frame without data is not packed, and null is returned instead of a bare header.
            if (Data == null) return ffArray;
            size +=Data.Length;
            ffArray=new Byte[size];
           // Only the low two bytes of the int are copied, in the machine's byte order.
           byte[] subIndex = BitConverter.GetBytes((int)this.SubIndex);
           Array.Copy(subIndex, 0, ffArray, 0, 2);
           byte[] index = BitConverter.GetBytes(this.Index);
           // Outside DTM the index bytes are reversed from the machine's order. In DTM they are
           // kept as they are, which matches what DTMUnpack reads.
           if (!CurrentApplicationType.ISDTM)
          {
              Array.Reverse(index);
          }
           Array.Copy(index, 0, ffArray, 2, 2);
           Array.Copy(Data, 0, ffArray, 8, Data.Length);
           return ffArray;
       }

       public static FFFrame Unpack(byte[] frameArray)
       {
           FFFrame frame = null;
           if (frameArray == null)
               return frame;
           // BitConverter needs at least four bytes here; a shorter array throws. Only the low
           // byte of the subindex word is kept.
           byte subindex = (byte)(BitConverter.ToUInt16(frameArray, 0));
           byte[] indexarray = new byte[2];
           Array.Copy(frameArray, 2, indexarray, 0, 2);
           // The index is always reversed here, whatever the mode.
           Array.Reverse(indexarray); 
           ushort index = BitConverter.ToUInt16(indexarray, 0);
           // This uses the constructor without the DTM flag, so in DTM mode a nonzero subindex
           // read here is shifted up by one again.
           frame = new FFFrame(index, subindex);
           if (frameArray.Length > 8)
           {
               frame.Data = new byte[frameArray.Length - 8];
               Array.Copy(frameArray, 8, frame.Data, 0,frameArray.Length-8);
           }
           return frame;
       }

        public static FFFrame DTMUnpack(byte[] frameArray)
        {
            FFFrame frame = null;
            if (frameArray == null)
                return frame;
            byte subindex = (byte)(BitConverter.ToUInt16(frameArray, 0));
            // The index is read in machine order, and the frame is built with isDtm set so the
            // subindex is not shifted.
            ushort index = BitConverter.ToUInt16(frameArray, 2);
            frame = new FFFrame(index, subindex, true);
            if (frameArray.Length > 8)
            {
                frame.Data = new byte[frameArray.Length - 8];
                Array.Copy(frameArray, 8, frame.Data, 0, frameArray.Length - 8);
            }
            return frame;
        }
       public virtual bool ReadData(out object elementValue)
       {
           elementValue = null;
           return false ;
       }
       public virtual bool ReadDataValues(out object[] elementValue)
       {
           elementValue = null;
           return false;
       }
       public virtual bool ReadDataValueArray(out byte[] elementValue)
       {
           elementValue = null;
           return false;
       }
       public virtual bool WriteData(object elementValue)
       {
           return true;
       }
       public virtual void Unpack(Element element, object elementValue)
       {
        
           // elementValue must be the whole frame with its 8-byte header. The payload is what
           // follows it.
           byte[] array = elementValue as byte[];
           byte[] dataValueArray = new byte[array.Length-8];
           Array.Copy(array, 8, dataValueArray, 0, dataValueArray.Length);
           object value;
           switch (element.Type)
           {
               case ElementType.ArrayOfUnsigned8:
                   value = dataValueArray[0];
                   byte[] singleByte = new byte[element.Size];
                   // A one-byte array is rebuilt from the first payload byte alone. Longer arrays
                   // take the whole payload whatever element.Size says.
                   if (element.Size == 1)
                   {
                       singleByte[0] = (byte)value;
                       element.Value = singleByte;
                   }
                   else
                       element.Value = dataValueArray;
                   break;
               case ElementType.Boolean:
                   // True when the first payload byte is nonzero.
                   element.Value = BitConverter.ToBoolean(dataValueArray, 0);
                   break;
               case ElementType.Date:
                   // The date is written into the FBDate object the element already holds. Without
                   // one, nothing is set.
                   if (element.Value == null)
                   {
                       Log.Error("FFParameter:: Pack :Failed to pack the data value");
                       break;
                   }
                   FBDate dateValue = element.Value as FBDate;
                   dateValue.DayOfMonth = dataValueArray[0];
                   dateValue.Month = dataValueArray[1];
                   // The raw year byte is taken to be offset by 100, so a raw 115 gives 15. Raw
                   // values below 100 are kept as they are.
                   dateValue.Year = dataValueArray[2] >= 100 ? Convert.ToByte(dataValueArray[2] - 100) : dataValueArray[2];
                   break;
               case ElementType.Float:
                   // Numbers arrive in the reverse of the machine's byte order. Because the whole
                   // payload is reversed, a payload longer than the type is read from its last
                   // bytes. For example, Integer16 from {a,b,c,d} is taken from c,d.
                   Array.Reverse(dataValueArray);
                   value = BitConverter.ToSingle(dataValueArray, 0);
                   float floatOut;
                   // The value goes to text and back. If parsing fails, the element keeps its old
                   // value.
                   if (!float.TryParse(value.ToString(), out floatOut))
                       break;
                   element.Value = floatOut;
                   break;
               case ElementType.Integer16:
                   Array.Reverse(dataValueArray);
                   value = BitConverter.ToInt16(dataValueArray, 0);
                   Int16 int16_1;
                   if (!Int16.TryParse(value.ToString(), out int16_1))
                       break;
                   element.Value = int16_1;
                   break;
               case ElementType.Integer32:
                   Array.Reverse(dataValueArray);
                   value = BitConverter.ToInt32(dataValueArray, 0);
                   int int32_1;
                   if (!int.TryParse(value.ToString(), out int32_1))
                       break;
                   element.Value = int32_1;
                   break;
               case ElementType.Integer8:
                   value = dataValueArray[0];
                   Byte int8_1;
                   if (!Byte.TryParse(value.ToString(), out int8_1))
                       break;
                   // The NI Integer8 element holds its value as a short.
                   element.Value = (short)(sbyte)int8_1;
                   break;
               case ElementType.OctetString:
                   element.Value = dataValueArray;
                   break;
               case ElementType.Unsigned16:
                   Array.Reverse(dataValueArray);
                   // For example, payload {0x01,0x02} gives 258.
                   value = BitConverter.ToUInt16(dataValueArray, 0);
                   ushort uint16_1;
                   if (!UInt16.TryParse(value.ToString(), out uint16_1))
                       break;
                   // The NI Unsigned16 element holds its value as an int.
                   element.Value = (int)uint16_1;
                   break;
               case ElementType.Unsigned32:
                   Array.Reverse(dataValueArray);
                   value = BitConverter.ToUInt32(dataValueArray, 0);
                   uint uint32_1;
                   if (!UInt32.TryParse(value.ToString(), out uint32_1))
                       break;
                   // The NI Unsigned32 element holds its value as a long.
                   element.Value = (long)uint32_1;
                   break;
               case ElementType.Unsigned8:
                   value = dataValueArray[0];
                   Byte byte1;
                   if (!Byte.TryParse(value.ToString(), out byte1))
                       break;
                   element.Value = byte1;
                   break;
               case ElementType.VisibleString:
                   // The whole payload is decoded, so any padding bytes remain in the string.
                   element.Value = Encoding.UTF8.GetString(dataValueArray, 0, dataValueArray.Length);
                   break;
           }
        }

       public virtual void Pack(Element element, out object elementValue)
       {
           elementValue = null;
           // An element with no value leaves elementValue null for every type.
           if (element.Value == null)
               return;
           switch (element.Type)
           {
               case ElementType.ArrayOfUnsigned8:
                   byte[] array = element.Value as byte[];
                   if (element.Size == 1)
                   {
                       // A one-byte array is given out as the single byte, not as an array.
                       elementValue = array[0];
                       break;
                   }
                   elementValue = array;
                   break;
               case ElementType.Boolean:
                   elementValue = Convert.ToBoolean(element.Value);
                   break;
               case ElementType.Date:
                   if (element.Value is FBDate)
                   {
                       int day = (element.Value as FBDate).DayOfMonth;
                       int month = (element.Value as FBDate).Month;
                       // The stored year is two digits and is expanded by the current culture's
                       // calendar. For example, 15 becomes 2015 when the calendar's window ends at
                       // 2029.
                       int year = System.Globalization.CultureInfo.CurrentCulture.Calendar.ToFourDigitYear((element.Value as FBDate).Year);
                       int hr = (element.Value as FBDate).Hour;
                       int min = (element.Value as FBDate).Minute;
                       // Millisecond is turned into whole seconds, so 45000 gives 45.
                       int sec = (element.Value as FBDate).Millisecond / 1000;
                       // A zero day or month cannot form a DateTime, so a dd/MM/yyyy string is
                       // built instead, such as "00/03/2015".
                       if (day == 0 || month == 0)
                           elementValue = day.ToString("00") + @"/" + month.ToString("00") + @"/" + year.ToString();
                       else
                       {
                           DateTime time = new DateTime(year, month, day, hr, min, sec);
                           elementValue = time.ToString("M/d/yyyy HH:mm:ss");
                       }
                   }
                   break;
               case ElementType.OctetString:
                   if (element.Value is byte[])
                   {
                       byte[] charValue = element.Value as byte[];
                      // Trailing and leading spaces and NUL padding are removed from the decoded
                      // text.
                      elementValue = Encoding.UTF8.GetString(charValue, 0, charValue.Length).Trim(' ', '\0');
                   }
                   else
                       elementValue = element.Value;
                   break;
               case ElementType.TimeOfDay:
                   elementValue = (element.Value as TimeOfDay).Millisecond;
                   break;
               case ElementType.ArrayOfUnsigned16:
                   {
                       // The four bytes give a time of day only, so it is combined with today's
                       // date. The array needs at least four bytes.
                       DateTime currentDate = DateTime.Now;
                       byte[] time = element.Value as byte[];
                       // The hour is the low five bits of byte 3, and the minute is the low six
                       // bits of byte 2. Bytes 0-1 hold big-endian milliseconds. For example,
                       // {0x75,0x30,0x1E,0x0C} gives 30000 ms, which is 30 s, so the time is
                       // 12:30:30.
                       int hourValue = time[3];
                       hourValue &= 0x1f;

                       int minValue = time[2];
                       minValue &= 0x3f;

                       int secValue = (time[0] << 8 | time[1]) / 1000;
                       elementValue = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, hourValue, minValue, secValue);
                   }
                   break;
               case ElementType.Float:
               case ElementType.Integer16:
               case ElementType.Integer32:
               case ElementType.Integer8:
               case ElementType.VisibleString:
               case ElementType.Unsigned16:
               case ElementType.Unsigned32:
               case ElementType.Unsigned8:
                    // These types pass through unchanged. Types not listed leave elementValue
                    // null.
                    elementValue = element.Value;
                    break;
               default:
                   break;
           }
       }
   }
}
