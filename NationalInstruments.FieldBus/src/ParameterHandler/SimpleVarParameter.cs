/*
 * Models a fieldbus parameter that holds one simple variable, wrapped in a single Element made
 * from the first entry of the type data. Read fetches the parameter's bytes with
 * nifb.nifReadObject, turns every non-OK status into an exception, rejects a reply shorter than
 * size and then passes the whole buffer to the element. Write sends the element's own serialised
 * bytes unchanged through nifb.nifWriteObject, without padding them to size. The element carries
 * the parameter's own name, copied over by SetElementName.
 */
using System.Text;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus.ParameterHandler
{
	public class SimpleVarParameter : Parameter
    {
        /// <summary>
        /// Created in the constructor from allElems[0]; any further entries in the type data are
        /// not used.
        /// </summary>
        private Element element = null;

        public Element Element
        {
            get{return element;}
        }

        public override void Read()
        {
            ErrorCode returnCode;
            byte[] buffer;

            // The native status is an int cast to ErrorCode; buffer holds the variable's raw bytes
            // only when the call returns E_OK.
            returnCode = (ErrorCode)nifb.nifReadObject(parent.ud, name, out buffer);
            switch (returnCode)
            {
                // Only success leaves the switch; each known failure maps to its own exception and
                // any other code becomes FBUnknownException.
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

            // A reply shorter than size is refused before the element sees it; a longer one is
            // passed through whole.
            if (buffer.Length < size)
                throw new FBParameterCheckException();

            Read(buffer);
        }

        public override void Write()
        {
            ErrorCode returnCode;
            byte[ ] buffer;

            // Unlike the array and record types, the element's bytes are sent as they are, so
            // their length is set by the element, not by size.
            element.WriteData(out buffer);

            returnCode = (ErrorCode)nifb.nifWriteObject(parent.ud, name, buffer);

            // Write maps a different set of codes from Read; for example E_NOT_FOUND is not listed
            // here and is reported as FBUnknownException.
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

		/// <summary>
		/// Base description followed directly by the element's text, with no separator.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(base.ToString());
			sb.Append(element.ToString());

			return sb.ToString();
		}

		internal SimpleVarParameter(nifObjTypeList_t TypeData)
		{
			type = ParameterType.ODT_SIMPLEVAR;

            // Only the first allElems entry becomes the element, so the type data must hold at
            // least one entry.
            element = Element.CreateInstance(TypeData.allElems[0]);
        }

        internal override void SetElementName()
        {
            // The element takes the parameter's name unchanged, with no sub-index, because the
            // variable is the whole parameter.
            element.name = name;
        }

        internal override void Read(byte[] buffer)
        {
            // The whole buffer goes to the single element, with no slicing or offset.
            element.ReadData(buffer);
        }

    }
}
