/*
 * Interprets an FMS response XML document held by the FdtXmlParser base. Callers can first ask
 * whether it carries a service error or a read response. They then take either the error, with its
 * class and code bytes packed into one hexadecimal string, or the read payload, converted from the
 * hex byteArray attribute into bytes. Missing elements are logged and give an empty string, false
 * or null.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the parsed Fms Response
	/// </summary>
	public class FFFMSResponse : FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFFMSResponse"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFFMSResponse(string schemaPath)
			: base(schemaPath)
		{

		}

		/// <summary>
		/// Gets the error code.
		/// </summary>
		/// <returns>Returns the error string.</returns>
		public string GetErrorCode()
		{
			// An empty string is returned for any missing element or attribute, and
			// FormattedErrorString also returns one for a value that will not parse. Empty
			// therefore means there is no usable error.
			string formattedErrorString = string.Empty;
			// The path is FmsServiceError, then CommonErrorType, then ErrorInfo, and the class and
			// code are attributes of ErrorInfo.
			XElement fmsServiceError = GetElement("fms:FmsServiceError");
			if (fmsServiceError == null)
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get fms:FmsServiceError element tree");
				return formattedErrorString;
			}
			XElement commonErrorType = GetElement("fms:CommonErrorType", fmsServiceError);
			if (commonErrorType == null)
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get fms:CommonErrorType element tree");
				return formattedErrorString;
			}
			XElement errorInfo = GetElement("fms:ErrorInfo", commonErrorType);
			if (errorInfo == null)
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get fms:ErrorInfo element tree");
				return formattedErrorString;
			}
			var errorClass = GetAttribute("errorClass", errorInfo);
			if (string.IsNullOrEmpty(errorClass))
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get errorClass attribute value");
				return formattedErrorString;
			}
			var errorCode = GetAttribute("errorCode", errorInfo);
			if (string.IsNullOrEmpty(errorCode))
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get errorCode attribute value");
				return formattedErrorString;
			}
			return FormattedErrorString(errorCode, errorClass);
		}

		public bool IsValidResponse()
		{
			bool isValid = true;
			// Only whether FmsServiceError is present decides the result. True does not prove a
			// read response exists, which IsReadResponse checks.
			if(GetElement("fms:FmsServiceError")!=null)
			{
				Log.Error("FFFMSResponse::GetResponseData:This is not a valid response, returning false");
				isValid = false;
			}
			return isValid;
		}

		/// <summary>
		/// Formatteds the error string.
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		/// <param name="errorClass">The error class.</param>
		/// <returns></returns>
		private string FormattedErrorString(string errorCode, string errorClass)
		{
			string returnString = string.Empty;
			byte errorCodeByteValue, errorClassByteValue;
			if (!Byte.TryParse(errorClass, out errorClassByteValue)) 
			{ 
				Log.Error("FFFMSResponse::FormattedErrorString:Failed to parse errorClass attribute value");
				return returnString;
			}
			if (!Byte.TryParse(errorCode, out errorCodeByteValue))
			{
				Log.Error("FFFMSResponse::FormattedErrorString:Failed to parse errorCode attribute value");
				return returnString;
			}
			// The class becomes the high byte and the code the low byte. For example, class 6 and
			// code 5 give 0x0605, written as "605". ToString("X") adds no padding, so class 0 and
			// code 10 give "A". A value above 255 fails Byte.TryParse and gives an empty string.
			return (errorClassByteValue << 8 | errorCodeByteValue).ToString("X");

		}

		/// <summary>
		/// Checks whether the response is a valid read response.
		/// </summary>
		/// <returns></returns>
		public bool IsReadResponse()
		{
			bool isReadResponse = false;
			XElement readResponse = GetElement("fms:FmsReadResponse");
			if (readResponse == null)
			{
				Log.Fatal("FFFMSResponse::IsReadResponse: Failed to get ReadResponse");
				return isReadResponse;
			}
			// True means only that an FmsReadResponse element exists. Its contents are not
			// checked.
			isReadResponse = true;

			return isReadResponse;
		}

		/// <summary>
		/// Gets the communication reference.
		/// </summary>
		/// <returns></returns>
		public string GetCommunicationReference()
		{
			string communicationReference = string.Empty;
			// Uses the communicationReference attribute on the ReadResponse element, with no
			// fftypes prefix.
			communicationReference = GetAttribute("communicationReference", "ReadResponse");
			if (string.IsNullOrEmpty(communicationReference))
			{
				Log.Error("FFFMSResponse::GetCommunicationReference: ReadResponse Failed,commReference attribute is NULL");
			}

			return communicationReference;
		}
		/// <summary>
		/// Gets the response data.
		/// </summary>
		/// <returns></returns>
		public byte[] GetResponseData()
		{
			byte[] responseData = null;
			XElement readResponse = GetElement("fms:FmsReadResponse");
			if (readResponse == null)
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get fms:FmsReadResponse element tree");
				return responseData;
			}

			// CommunicationData is looked up from the document root. The FmsReadResponse check
			// above only decides whether this step runs.
			XElement commData = GetElement("fdt:CommunicationData");
			if(commData==null)
			{
				Log.Error("FFFMSResponse::GetResponseData:Failed to get fdt:CommunicationData element, unable to retrieve the data");
				return responseData;
			}
			// byteArray must hold pairs of hex digits, so "0A1F" is read at indexes 0 and 2 into
			// 0x0A and 0x1F. An odd length makes the last Substring throw, and a non-hex pair
			// makes Convert.ToByte throw. An empty or missing value leaves the result null.
			string readByteArray = GetAttribute("byteArray", commData);
			if(!string.IsNullOrEmpty(readByteArray))
			{
				//Convert the hexadecimal String messages to byteArray
				responseData = Enumerable.Range(0, readByteArray.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(readByteArray.Substring(x, 2), 16)).ToArray();
			}


			// Null means no read response, no data element or no data, so callers must check for
			// null before using the array.
			return responseData;
		}
	}
}
