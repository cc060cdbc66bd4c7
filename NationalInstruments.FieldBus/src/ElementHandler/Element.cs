using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.Wrapper;

namespace NationalInstruments.FieldBus.ElementHandler
{
    /// <summary>
    /// Base class for all FF Data Types.
    /// </summary>
    public abstract class Element
    {
        internal ElementType type = 0;
        internal string name = "";
        internal short size;
        internal object myValue;

        /// <summary>Object type contained in the Element</summary>
        public ElementType Type
        {
            get {return this.type;}
        }

        /// <summary>Name or mnemonic of the Element</summary>
        public string Name
        {
            get {return this.name;}
        }

        /// <summary>Size of the Element in bytes</summary>
        public int Size
        {
            get {return this.size;}
        }

        /// <summary>Get or set the value, the primitive natively stored by .NET.</summary>
        public virtual object Value
        {
            get
            {
                return myValue;
            }
            set
            {
                try	
                {
                    myValue = value;
                }
                catch (System.Exception)
                {
                    throw new FBBadArgumentException();
                }
            }
        }

        /// <summary>Returns the type of the object</summary>
        /// <param name="ElementData">Object Description describing the element</param>
        /// <returns>Element for an object type</returns>
        internal static Element CreateInstance(nifObjElem_t ElementData)
        {
            // The raw objTypeIndex is cast directly, so its numeric values must line up with the
            // ElementType members.
            switch ((ElementType) ElementData.objTypeIndex)
            {
                case ElementType.FF_BOOLEAN:           return new BoolElement(ElementData);
                case ElementType.FF_INTEGER8:          return new Int8Element(ElementData);
                case ElementType.FF_INTEGER16:         return new Int16Element(ElementData);
                case ElementType.FF_INTEGER32:         return new Int32Element(ElementData);
                case ElementType.FF_UNSIGNED8:         return new UInt8Element(ElementData);
                case ElementType.FF_UNSIGNED16:        return new UInt16Element(ElementData);
                case ElementType.FF_UNSIGNED32:        return new UInt32Element(ElementData);
                case ElementType.FF_FLOAT:             return new FloatElement(ElementData);
                case ElementType.FF_VISIBLE_STRING:    return new VisibleStringElement(ElementData);
                case ElementType.FF_OCTET_STRING:      return new OctetStringElement(ElementData);
                case ElementType.FF_DATE:              return new DateElement(ElementData);
                case ElementType.FF_TIMEOFDAY:         return new TimeOfDayElement(ElementData);
                case ElementType.FF_TIME_DIFF:         return new TimeDiffElement(ElementData);
                case ElementType.FF_BIT_STRING:        return new BitStringElement(ElementData);
                case ElementType.FF_TIME_VALUE:        return new TimeValueElement(ElementData);
                // Type indexes without a matching case yield null rather than an exception, so
                // callers must check the result.
                default: return null;
            }
        }

        /// <summary>A string send from the parser representing the information about the element.</summary>
        /// <returns>A string representation of the information of the element.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();

            data.Append("Element: Name=");
            data.Append(name);
            data.Append(" Type=");
            // The enum is appended by member name, or as its number when the value matches no
            // member.
            data.Append(type);
            data.Append(" Size=");
            data.Append(size);
            data.Append("\n");

            return data.ToString();
        }

        /// <summary>A string representing the value of the element.</summary>
        /// <returns>A string representation of the value of the element.</returns>
        public virtual string ValueString()
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();

            // A null value appends nothing, so an element without a value yields an empty string.
            data.Append(myValue);
            return data.ToString();
        }

        /// <summary>Initializes an Element object.</summary>
        internal Element()
        {
        }

        /// <summary>Decodes the element from an object</summary>
        /// <param name="var">The object to decode to</param>
        internal virtual void Decode(object var)
        {
            myValue = var;
        }

        /// <summary>Sets the element object with a decoded element</summary>
        /// <param name="Data">raw data as a block of byte array</param>
        internal void ReadData(byte[] Data)
        {
            object value;

            // The element's type and size tell the codec how to interpret the raw bytes.
            ErrorCode Result = (ErrorCode)codec.decodeSimpleVar
                (
                    Data,
                    out value,
                    (int)type,
                    size
                );
            // For any result other than E_OK, Decode is not called and the element keeps its
            // previous value.
            if (Result == ErrorCode.E_OK)
            {
                // Decode is virtual so a derived element can convert the codec's output into its
                // own stored form.
                Decode(value);
            }
        }

        /// <summary>Encodes the element into an object</summary>
        /// <param name="var">The object to encode from</param>
        internal virtual void Encode(out object var)
        {
            var = myValue;
        }

        /// <summary>
        /// Writes the element object with the encoded element
        /// </summary>
        /// <param name="Data">raw data as a block of byte array</param>
        internal void WriteData(out byte[] Data)
        {
            object temp;
            // Encode runs first so a derived element can turn its stored value back into the form
            // the codec expects for this type.
            Encode(out temp);
            codec.encodeSimpleVar
                (
                out Data,
                temp,
                (int)type,
                size
                );
        }

        /// <summary>
        /// set the name. If the ud doesn't work, then the name stays as the identifier
        /// </summary>
        internal void SetName(int ud, string id)
        {
            System.String name_local;
            ErrorCode result = (ErrorCode)nifb.nifGetObjectName(ud, id, out name_local);
            switch (result)
            {
                case ErrorCode.E_COMM_ERROR:
                    throw new FBCommunicationErrorException();
                case ErrorCode.E_SERVER_CONNECTION_LOST:
                    throw new FBServerConnectionLostException();
                case ErrorCode.E_RESOURCES:
                    throw new FBResourceException();
                case ErrorCode.E_DEVICE_CHANGED:
                    throw new FBDeviceChangedException();
                case ErrorCode.E_VFD_CHANGED:
                    throw new FBVfdChangedException();
                case ErrorCode.E_OK:
                    break;
                case ErrorCode.E_BAD_ARGUMENT:
                case ErrorCode.E_NOT_FOUND:
                    // Only a bad argument or a missing name is tolerated here. In those cases the
                    // identifier becomes the name instead of raising an error.
                    name_local = id;
                    break;
                case ErrorCode.E_OBSOLETE_BLOCK:
                    throw new FBObsoleteBlockException();
                case ErrorCode.E_INVALID_DESCRIPTOR:
                    throw new FBInvalidDescriptorException();
                case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
                    throw new FBSymbolFileNotFoundException();
                // An unreachable application, and any result code not listed above, ends as
                // FBUnknownException.
                case ErrorCode.E_APPLICATION_UNREACHABLE:
                default:
                    throw new FBUnknownException();
            }

            // The name is assigned only after the switch. Whenever an exception is thrown above,
            // the element keeps its previous name.
            name = name_local;
        }
    }
}
