// Stand-in for the parameter objects of the Velledex 770 USB Fieldbus Interface SDK
// (Velledex.FoundationFieldbus.dll): simple parameters, arrays and records held in memory with
// their FF types. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Velledex.FoundationFieldbus
{
    public enum ParameterType
    {
        Boolean,
        Integer8,
        Integer16,
        Integer32,
        Integer64,
        Integer128,
        Unsigned8,
        Unsigned16,
        Unsigned32,
        Unsigned64,
        Float,
        FloatingPoint,
        VisibleString,
        OctetString,
        PackedASCII,
        MessageString,
        Date,
        Timestamp,
        Enumerated8,
        Connector
    }

    /// <summary>
    /// A simple parameter (or one element of an array or record) with its value.
    /// </summary>
    public class Parameter : Node
    {
        private object _Value;

        public Parameter(string name, ParameterType type, object value)
            : base(name)
        {
            Type = type;
            _Value = Coerce(type, value);
        }

        public ParameterType Type { get; private set; }

        public object ReadValue()
        {
            return _Value;
        }

        public void WriteValue(object value)
        {
            _Value = Coerce(Type, value);
        }

        /// <summary>
        /// Writes a value given as text: enumerations as two hex digits, other types in their
        /// invariant form.
        /// </summary>
        public void WriteStringValue(string value)
        {
            if (Type == ParameterType.Enumerated8)
                _Value = byte.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            else
                _Value = Coerce(Type, value);
        }

        /// <summary>
        /// The value in FF encoding (big-endian numbers).
        /// </summary>
        internal byte[] Encode()
        {
            switch (Type)
            {
                case ParameterType.Boolean: return new[] { (byte)((bool)_Value ? 0xFF : 0) };
                case ParameterType.Enumerated8:
                case ParameterType.Unsigned8: return new[] { (byte)_Value };
                case ParameterType.Unsigned16: return BigEndian(BitConverter.GetBytes((ushort)_Value));
                case ParameterType.Unsigned32: return BigEndian(BitConverter.GetBytes((uint)_Value));
                case ParameterType.Integer16: return BigEndian(BitConverter.GetBytes((short)_Value));
                case ParameterType.Integer32: return BigEndian(BitConverter.GetBytes((int)_Value));
                case ParameterType.Float: return BigEndian(BitConverter.GetBytes((float)_Value));
                case ParameterType.VisibleString:
                case ParameterType.OctetString: return _Value is byte[] ? (byte[])_Value : System.Text.Encoding.ASCII.GetBytes(Convert.ToString(_Value));
                default: return new byte[0];
            }
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private static object Coerce(ParameterType type, object value)
        {
            IFormatProvider invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case ParameterType.Boolean: return Convert.ToBoolean(value, invariant);
                case ParameterType.Enumerated8:
                case ParameterType.Unsigned8: return Convert.ToByte(value, invariant);
                case ParameterType.Unsigned16: return Convert.ToUInt16(value, invariant);
                case ParameterType.Unsigned32: return Convert.ToUInt32(value, invariant);
                case ParameterType.Integer8: return Convert.ToSByte(value, invariant);
                case ParameterType.Integer16: return Convert.ToInt16(value, invariant);
                case ParameterType.Integer32: return Convert.ToInt32(value, invariant);
                case ParameterType.Float: return Convert.ToSingle(value, invariant);
                case ParameterType.Date: return Convert.ToDateTime(value, invariant);
                default: return value;
            }
        }
    }

    /// <summary>
    /// An array parameter; its children are its elements. An optional responder answers what is
    /// written to the raw values on the next raw read (RESERVED_A's tunnelled Modbus slave).
    /// </summary>
    public class ParameterArray : Node
    {
        private readonly Func<byte[], byte[]> _Responder;

        public ParameterArray(string name, ParameterType elementType, int count, Func<byte[], byte[]> responder)
            : base(name)
        {
            for (int i = 0; i < count; i++)
                Add(new Parameter(name + "." + (i + 1), elementType, 0));
            _Responder = responder;
        }

        public object[] ReadValues()
        {
            return Children.Cast<Parameter>().Select(P => P.ReadValue()).ToArray();
        }

        public void WriteValues(object[] values)
        {
            for (int i = 0; i < values.Length && i < Children.Count; i++)
                ((Parameter)Children[i]).WriteValue(values[i]);
        }

        /// <summary>
        /// The elements as bytes (an array of Unsigned8).
        /// </summary>
        public byte[] ReadRawValues()
        {
            return Children.Cast<Parameter>().Select(P => Convert.ToByte(P.ReadValue())).ToArray();
        }

        public void WriteRawValues(byte[] values)
        {
            byte[] stored = _Responder == null ? values : _Responder(values);
            for (int i = 0; i < Children.Count; i++)
                ((Parameter)Children[i]).WriteValue(i < stored.Length ? stored[i] : (byte)0);
        }
    }

    /// <summary>
    /// A record parameter; its children are its members.
    /// </summary>
    public class ParameterRecord : Node
    {
        public ParameterRecord(string name, params Parameter[] members)
            : base(name)
        {
            foreach (Parameter member in members)
                Add(member);
        }

        public object[] ReadValues()
        {
            return Children.Cast<Parameter>().Select(P => P.ReadValue()).ToArray();
        }

        public void WriteValues(object[] values)
        {
            for (int i = 0; i < values.Length && i < Children.Count; i++)
                ((Parameter)Children[i]).WriteValue(values[i]);
        }
    }

    /// <summary>
    /// Value formatting of the SDK.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The value as text: enumerations as two hex digits (with a "0x" prefix when asked),
        /// other values in their invariant form.
        /// </summary>
        public static string ValueToString(object value, ParameterType type, bool withPrefix)
        {
            if (type == ParameterType.Enumerated8)
                return (withPrefix ? "0x" : string.Empty) + Convert.ToByte(value).ToString("X2", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
