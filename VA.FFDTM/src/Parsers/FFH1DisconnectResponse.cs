using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the Parsed Disconnect Response
	/// </summary>
	public class FFH1DisconnectResponse : FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFH1DisconnectResponse"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFH1DisconnectResponse(string schemaPath)
			: base(schemaPath)
		{
		}

		/// <summary>
		/// Gets the communication reference.
		/// </summary>
		/// <returns></returns>
		public string GetCommunicationReference()
		{
			string communicationReference = string.Empty;
			// An empty result is logged as an error, but it is still returned to the caller.
			communicationReference = GetAttribute("fftypes:communicationReference", "DisconnectResponse");
			if (string.IsNullOrEmpty(communicationReference))
			{
				Log.Error("FFH1DisconnectResponse::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
			}

			return communicationReference;
		}
		/// <summary>
		/// Gets the communication error.
		/// </summary>
		/// <returns></returns>
		public string GetCommunicationError()
		{
			string communicationError = string.Empty;
			communicationError = GetAttribute("communicationError", "fdt:CommunicationError");
			// A non-empty value means the host reported an error, so it is logged and then
			// returned to the caller.
			if (!string.IsNullOrEmpty(communicationError))
			{
				Log.Error("FFH1DisconnectResponse::GetCommunicationError: Failed to get communicationError in fdt:CommunicationError");
			}

			return communicationError;
		}
	}
}
