using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the parsed Fms Send OD Request
	/// </summary>
	public class FFFMSSendODRequest: FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFFMSSendODRequest"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFFMSSendODRequest(string schemaPath)
			: base(schemaPath)
		{

		}

		/// <summary>
		/// Sets the Communication Reference
		/// </summary>
		/// <param name="communicationReference"></param>
		/// <returns></returns>
		public bool SetCommunicationReference(string communicationReference)
		{
			// The reference text is copied into the FmsGetOdRequest element exactly as given; it
			// is not validated here.
			bool isSuccessful = UpdateAttribute("fftypes:communicationReference", communicationReference,"fms:FmsGetOdRequest");
			if(!isSuccessful)
			{
				Log.Error("FFFMSSendODRequest::CommunicationReference:Failed to update the attribute fftypes:communicationReference, returning false");
			}
			return isSuccessful;
		}
	}
}
