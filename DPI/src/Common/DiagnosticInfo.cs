/*
 * Carries a status code together with an optional namespace number, symbolic id, localized text
 * number, extra text, arbitrary data and a nested inner DiagnosticInfo. The constructors accept
 * either a StatusCode or a raw uint or int, and wrap the raw number in a new StatusCode. Each
 * constructor also gives the instance a fresh private Guid. The formatted text joins
 * AdditionalInfo to the inner instance's text, so the whole chain is rendered.
 */
using System;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{

	public class DiagnosticInfo : IFormattable
	{
		#region Private Members
		object _Data;
		#endregion

		#region Private Properties
		private Guid UID { get; set; }
		#endregion

		#region Public Members
		public string PropertyString { get; set; }
    	public string AdditionalInfo { get; set; }
    	public DiagnosticInfo InnerDiagnosticInfo { get; set; }
    	public StatusCode StatusCode { get; set; }
    	public int NamespaceUri { get; set; }
    	public int SymbolicId { get; set; }
    	public int LocalizedText { get; set; }
		
		public object Data
		{
			get { return _Data; }
			set { _Data = value; }
		}
		#endregion

		#region CTOR
		/// <summary>
		/// Only this constructor defaults the status to Good. The others set whatever status they
		/// are given.
		/// </summary>
		public DiagnosticInfo()
		{
			UID = Guid.NewGuid();
			StatusCode = StatusCode.Good;
		}

		public DiagnosticInfo(StatusCode statusCode, int nameSpaceUri, int symbolicId)
		{
			StatusCode = statusCode;
			NamespaceUri = nameSpaceUri;
			SymbolicId = symbolicId;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(StatusCode statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
		{
			AdditionalInfo = addtionalInfo;
			StatusCode = statusCode;
			NamespaceUri = nameSpaceUri;
			SymbolicId = symbolicId;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(uint statusCode, int nameSpaceUri, int symbolicId)
		{
			StatusCode = new StatusCode(statusCode);
			NamespaceUri = nameSpaceUri;
			SymbolicId = symbolicId;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(uint statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
		{
			StatusCode = new StatusCode(statusCode);
			NamespaceUri = nameSpaceUri;
			SymbolicId = symbolicId;
			AdditionalInfo = addtionalInfo;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(StatusCode statusCode)
		{
			StatusCode = statusCode;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(uint statusCode)
		{
			StatusCode = new StatusCode(statusCode);
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(StatusCode statusCode, string additionalInfo)
		{
			StatusCode = statusCode;
			AdditionalInfo = additionalInfo;
			UID = Guid.NewGuid();
		}

		public DiagnosticInfo(int statusCode, string additionalInfo)
		{
			// In an unchecked context a negative int wraps around, so -1 becomes 4294967295 before
			// it is wrapped.
			StatusCode = new StatusCode((uint)statusCode);
			AdditionalInfo = additionalInfo;
			UID = Guid.NewGuid();
		}
		#endregion

		#region Public Methods
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // An empty or null format (as string.Format and interpolation pass) gives the general
            // form; no other format is known.
            if (!String.IsNullOrEmpty(format))
            {
                throw new FormatException("Invalid format string");
            }
            // String.Format calls the inner instance's own formatter with a null format, so the
            // text recurses down the chain. A null inner gives nothing. For example, "a" with an
            // inner "b" that has no inner of its own gives "a:b:".
            return String.Format("{0}:{1}", AdditionalInfo, InnerDiagnosticInfo);
        }
		#endregion
	}
}
