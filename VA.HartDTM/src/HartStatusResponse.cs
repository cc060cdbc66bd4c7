#region Namespaces
#endregion

namespace SOLRELIO.HartDTM
{
    /// <summary>
    /// Enumeration representing HART Status Response error types
    /// </summary>
    public enum CommunicationErrorType
    {
        /// <summary>
        /// Error categories in a HART status response. The numeric values are fixed, so keep them
        /// if members are added.
        /// </summary>
        noError = 0,

        abort = 1,

        invalidCommunicationReference = 2,

        noConnection = 3,

        noParallelServices = 4,

        noPendingRequest = 5,

        unknownError = 6,

        timeout = 7,

        dtmSpecific = 8,

        notSupportedFeature = 9,

        sequenceTimeExpired = 10,

        /// <summary>
        /// A busy error is distinct from timeout. Callers compare these codes by their numeric
        /// value.
        /// </summary>
        busy = 11
    }

    /// <summary>
    /// Enumeration representing HART Status Response (respnse type)values
    /// </summary>
    public enum HartStatusResponseType
    {
        /// <summary>
        /// Instance the HartStatusResponseType when the Response type is Unknown
        /// </summary>
        HartUnkownResponse = 0,

        /// <summary>
        /// Instance the HartStatusResponseType when the Response is HART Communication Status
        /// </summary>
        HartCommunicationStatus = 1,

        /// <summary>
        /// Instance the HartStatusResponseType when the Response is HART Command Status
        /// </summary>
        HartCommandResponse = 2
    }

}
