using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the parsed data for Read Response
	/// </summary>
	public class FFH1ReadResponse : FFFMSResponse
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFH1ReadResponse"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFH1ReadResponse(string schemaPath)
			: base(schemaPath)
		{

		}
	}
}
