using System;
using System.Linq;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the parsed FMSInitiateResponse document
	/// </summary>
	public class FFFMSInitiateResponse : FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFFMSInitiateResponse"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFFMSInitiateResponse(string schemaPath)
			: base(schemaPath)
		{
		}

		/// <summary>
		/// Gets the communication reference from FmsResponse.
		/// </summary>
		/// <returns></returns>
		public string GetCommunicationReference()
		{
			// A missing attribute is logged only at debug level, because the caller is expected to
			// decide whether an empty reference is an error.
			string communicationReference = GetAttribute("fftypes:communicationReference", "fms:FmsInitiateResponse");
			if (string.IsNullOrEmpty(communicationReference))
			{
				Log.Debug("FFFMSInitiateResponse::GetCommunicationReference:Communication Reference return empty");
			}
			return communicationReference;
		}

		/// <summary>
		/// Gets the OD/VFD Version
		/// </summary>
		/// <returns></returns>
		public string GetVersionOD()
		{
			// The value is returned as raw text; it is not parsed into a number here.
			string odVersion = GetAttribute("fftypes:versionOd", "fms:FmsInitiateResponse");
			if (string.IsNullOrEmpty(odVersion))
			{
				Log.Debug("FFFMSInitiateResponse::GetVersionOD:Version OD attribute return empty");
			}
			return odVersion;
		}

		/// <summary>
		/// Gets the Profile Number of Called device.
		/// </summary>
		/// <returns></returns>
		public string GetProfileNoCalled()
		{
			// Returns the attribute text as it is, which may be empty or null if the attribute is
			// absent.
			string profileNumberCalled = GetAttribute("profileNumberCalled", "fms:FmsInitiateResponse");
			if (string.IsNullOrEmpty(profileNumberCalled))
			{
				Log.Debug("FFFMSInitiateResponse::GetProfileNoCalled:ProfileNumberCalled attribute return empty");
			}
			return profileNumberCalled;
		}
	}
}
