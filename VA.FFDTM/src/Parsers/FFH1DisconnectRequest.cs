using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the Parsed Disconnect Request
	/// </summary>
	public class FFH1DisconnectRequest : FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFH1DisconnectRequest"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFH1DisconnectRequest(string schemaPath)
			:base(schemaPath)
		{

		}

		/// <summary>
		/// Sets the Communication Reference
		/// </summary>
		/// <param name="communicationReference"></param>
		/// <returns></returns>
		public bool SetCommunicationReference(string communicationReference)
		{
			// The reference is stored as given; a false result means the DisconnectRequest
			// attribute could not be updated.
			bool isSuccessful = UpdateAttribute("fftypes:communicationReference", communicationReference, "DisconnectRequest");
			if(!isSuccessful)
			{
				Log.Error("FFH1DisconnectRequest::CommunicationReference:Failed to update the attribute fftypes:communicationReference, returning false");
			}
			return isSuccessful;
		}
	}
}
