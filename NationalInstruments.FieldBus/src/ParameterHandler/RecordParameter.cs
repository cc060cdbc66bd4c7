/*
 * Models a fieldbus parameter of record type as an ordered set of Element fields, one per entry of
 * the type data passed to the constructor. Read pulls the whole record as one byte block with
 * nifb.nifReadObject, converts every non-OK status into an exception, rejects a block shorter than
 * size, and then hands each field its slice in field order. Write asks each field for its bytes,
 * concatenates them into a size-byte buffer and sends it with nifb.nifWriteObject. SetElementName
 * depends on parent.ud and name, so both must be in place before it is called.
 */
using System;
using System.Text;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus.ParameterHandler
{
	public class RecordParameter : Parameter, IElement
	{
        /// <summary>
        /// Built once in the constructor; the field order here is the byte order of the record on
        /// the wire.
        /// </summary>
        private Element[] elements = null;

        public Element[] Elements
		{
            get{return elements;}
		}

        public override void Read()
		{
            ErrorCode returnCode;
            byte[] buffer;

            // The int result of the native read is cast to ErrorCode; only on E_OK does buffer
            // carry the record's bytes.
            returnCode = (ErrorCode)nifb.nifReadObject(parent.ud, name, out buffer);
            switch (returnCode)
            {
                // E_OK is the only code that falls through to the length check; every listed
                // failure has its own exception and anything else becomes FBUnknownException.
                case ErrorCode.E_OK:
                break;

                case ErrorCode.E_INVALID_DESCRIPTOR:
                throw new FBInvalidDescriptorException();

                case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
                throw new FBSymbolFileNotFoundException();

                case ErrorCode.E_MULTIPLE:
                throw new FBMultipleException();

                case ErrorCode.E_NOT_FOUND:
                throw new FBNotFoundException();

                case ErrorCode.E_OBSOLETE_DESC:
                throw new FBObsoleteDescriptorException();

                case ErrorCode.E_COMM_ERROR:
                throw new FBCommunicationErrorException();

                case ErrorCode.E_OBJECT_ACCESS_DENIED:
                throw new FBObjectAccessDeniedException();

                case ErrorCode.E_SM_NOT_OPERATIONAL:
                throw new FBSmNotOperationalException();

                case ErrorCode.E_PARAMETER_CHECK:
                throw new FBParameterCheckException();

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                throw new FBServerConnectionLostException();

                default:
                throw new FBUnknownException();
            }

            // A reply shorter than size cannot hold all fields and is rejected; a longer reply is
            // accepted and its trailing bytes go unread.
            if (buffer.Length < size)
                throw new FBParameterCheckException();

            Read(buffer);
		}

        public override void Write()
        {
            ErrorCode returnCode;
            // Zero-filled buffer of exactly size bytes; the fields' bytes together must fit, and
            // uncovered bytes are sent as zero.
            byte[] tmpBuffer = new byte[(int)size];
            byte[] buffer;
            int index = 0;

            foreach (Element element in elements)
            {
                element.WriteData(out buffer);
                
                // Fields are packed with no gaps: a 1-byte field followed by an 8-byte one puts
                // the second at offset 1 and leaves index at 9.
                Array.Copy(buffer, 0, tmpBuffer, index, buffer.Length);
                index += buffer.Length;
            }            

            returnCode = (ErrorCode)nifb.nifWriteObject(parent.ud, name, tmpBuffer);

            // Write recognises a different code set from Read; codes such as E_NOT_FOUND or
            // E_OBJECT_ACCESS_DENIED are not listed here and end up as FBUnknownException.
            switch (returnCode)
            {
                case ErrorCode.E_OK:
                return; 

                case ErrorCode.E_INVALID_DESCRIPTOR:
                throw new FBInvalidDescriptorException();

                case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
                throw new FBSymbolFileNotFoundException();

                case ErrorCode.E_MULTIPLE:
                throw new FBMultipleException();

                case ErrorCode.E_OBJECT_ACCESS_UNSUPPORTED:
                throw new FBObjectAccessUnsupportedException();

                case ErrorCode.E_COMM_ERROR:
                throw new FBCommunicationErrorException();

                case ErrorCode.E_SM_NOT_OPERATIONAL:
                throw new FBSmNotOperationalException();

                case ErrorCode.E_PARAMETER_CHECK:
                throw new FBParameterCheckException();

                case ErrorCode.E_EXCEED_LIMIT:
                throw new FBExceedLimitException();

                case ErrorCode.E_WRONG_MODE_FOR_REQUEST:
                throw new FBWrongModeForRequestException();

                case ErrorCode.E_WRITE_IS_PROHIBITED:
                throw new FBWriteIsProhibitedException();

                case ErrorCode.E_DATA_NEVER_WRITABLE:
                throw new FBDataNeverWritableException();

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                throw new FBServerConnectionLostException();

                default:
                throw new FBUnknownException();
            } 
        }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(base.ToString());
			
            // Field texts are appended directly after the base text with no separator; a null
            // elements array prints only the base text.
            if (elements != null)
			    for (int i = 0; i < elements.Length; i++)
				    sb.Append(elements[i].ToString());

			return sb.ToString();
		}

        /// <summary>
        /// Scans the fields in order and returns the first whose Name equals name exactly; a
        /// missing name throws FBNotFoundException instead of returning null.
        /// </summary>
        public Element GetElementByName(string name)
		{
			Element element;

            if (name == null)
                throw new ArgumentNullException();

			foreach (Element tmp in elements)
			{
				if (tmp.Name == name)
				{
					element = tmp;
					return element;
				}
			}
			
			throw new FBNotFoundException();
		}

        public Element GetElementByIndex(int index)
		{
			// Rejects negative or too-large indexes with FBNotFoundException rather than letting
			// the array indexer throw.
			if (index < 0 || index >= elements.Length)
				throw new FBNotFoundException();

			return elements[index];
		}

        internal RecordParameter(nifObjTypeList_t TypeData)
		{
			type = ParameterType.ODT_RECORD;

			// Creates one field per allElems entry through Element.CreateInstance, keeping the
			// type data's order, which later fixes each field's byte offset.
			elements = new Element[TypeData.allElems.Length];
			for (int i = 0; i < elements.Length; i++)
				elements[i] = Element.CreateInstance(TypeData.allElems[i]);
        }
        
        internal override void SetElementName()
        {
            // Field i is named NIFB_NAME_SUBINDEX(name, i + 1), so sub-indexes run from 1: a
            // three-field record yields sub-indexes 1, 2 and 3.
            for (int i = 0; i < elements.Length; i++)
                elements[i].SetName(parent.ud, interMac.NIFB_NAME_SUBINDEX(name, i + 1));
        }

        internal override void Read(byte[] buffer)
        {
            // One scratch buffer, as long as the whole block, is reused for every field; each
            // field's bytes are copied to its start so ReadData always finds them at offset 0.
            byte[] element_buffer = new byte[buffer.Length];

            int start_index = 0;
            for (int i = 0; i < elements.Length; i++)
            {               
                // start_index moves forward by each field's Size, e.g. sizes 2 and 4 read from
                // offsets 0 and 2.
                Array.Copy(buffer, start_index, element_buffer, 0, elements[i].Size);
                start_index += elements[i].Size;

                elements[i].ReadData(element_buffer);
            }
        }
    }
}
