/*
 * Models a fieldbus parameter of array type as an ordered list of Element objects, one per entry
 * of the type data it is built from. Read fetches the whole parameter as one byte block through
 * nifb.nifReadObject, turns any non-OK return code into a matching exception, rejects a block
 * shorter than size, and then slices the block into the elements in array order. Write runs the
 * other way: each element serialises itself, and the pieces are packed back to back into a
 * size-byte buffer and sent with nifb.nifWriteObject. SetElementName reads parent.ud and name, so
 * both must be set before it runs.
 */
using System;
using System.Text;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus.ParameterHandler
{
	public class ArrayParameter : Parameter, IElement
	{
        /// <summary>
        /// Filled once by the constructor; its order fixes each element's byte offset in both Read
        /// and Write.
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

            // The native call returns an int status that is cast to ErrorCode; on success buffer
            // holds the raw bytes of the whole parameter.
            returnCode = (ErrorCode)nifb.nifReadObject(parent.ud, name, out buffer);
            switch (returnCode)
            {
                // Only E_OK leaves the switch; every other code, including any not listed, ends in
                // an exception, so the length check below only runs after a successful read.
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

            // A block shorter than size is rejected; a longer one is accepted, and bytes past the
            // elements' combined Size are not read by the slicing.
            if (buffer.Length < size)
                throw new FBParameterCheckException();

            Read(buffer);
		}

        public override void Write()
        {
            ErrorCode returnCode;
            // The outgoing buffer is always size bytes; the elements' serialised bytes must fit
            // inside it, and any bytes they do not cover stay zero.
            byte[] tmpBuffer = new byte[(int)size];
            byte[] buffer;
            int index = 0;

            foreach (Element element in elements)
            {
                element.WriteData(out buffer);
                
                // Each element's bytes go right after the previous one's, e.g. pieces of 2 and 4
                // bytes land at offsets 0 and 2, leaving index at 6.
                Array.Copy(buffer, 0, tmpBuffer, index, buffer.Length);
                index += buffer.Length;
            }            

            returnCode = (ErrorCode)nifb.nifWriteObject(parent.ud, name, tmpBuffer);

            // The write path maps its own set of codes; E_NOT_FOUND, for example, is not listed
            // here and so surfaces as FBUnknownException.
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
			
            // Each element is printed on its own line after the base description; a null elements
            // array yields just the base text.
            if (elements != null)
			    for (int i = 0; i < elements.Length; i++)
				    sb.Append(elements[i].ToString() + "\n");

			return sb.ToString();
		}

        /// <summary>
        /// Linear search by exact, case-sensitive string equality; the first match wins, and no
        /// match throws FBNotFoundException rather than returning null.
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
			// Out-of-range indexes raise FBNotFoundException instead of the runtime's
			// IndexOutOfRangeException, matching GetElementByName.
			if (index < 0 || index >= elements.Length)
				throw new FBNotFoundException();

			return elements[index];
		}

        internal ArrayParameter(nifObjTypeList_t TypeData)
		{
			type = ParameterType.ODT_ARRAY;

			// One Element per entry of allElems, created by Element.CreateInstance in the same
			// order, so the type data decides both the element count and the byte layout.
			elements = new Element[TypeData.allElems.Length];
			for (int i = 0; i < elements.Length; i++)
				elements[i] = Element.CreateInstance(TypeData.allElems[i]);
        }
        
        /// <summary>
        /// Gives element i the name NIFB_NAME_SUBINDEX(name, i + 1), so numbering starts at 1: the
        /// first element gets sub-index 1, the third gets 3.
        /// </summary>
        internal override void SetElementName()
        {
            for (int i = 0; i < elements.Length; i++)
                elements[i].SetName(parent.ud, interMac.NIFB_NAME_SUBINDEX(name, i + 1));
        }

        internal override void Read(byte[] buffer)
        {
            // Scratch buffer sized to the whole block so it can hold any one element; each
            // element's bytes are copied to its start, so ReadData sees its own data at offset 0.
            byte[] element_buffer = new byte[buffer.Length];

            int start_index = 0;
            for (int i = 0; i < elements.Length; i++)
            {               
                // start_index advances by each element's Size, e.g. sizes 4, 4 and 2 are read from
                // offsets 0, 4 and 8.
                Array.Copy(buffer, start_index, element_buffer, 0, elements[i].Size);
                start_index += elements[i].Size;

                elements[i].ReadData(element_buffer);
            }
        }
    }
}
