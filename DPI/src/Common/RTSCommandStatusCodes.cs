namespace SOLRELIO.Common
{
    /// <summary>
    /// Constaints class to RTS TBOS Command Statuscodes
    /// </summary>
    public static class RTSCommandStatusCodes
    {

        /// <summary>
        /// Status code for Done response.
        /// </summary>
        public const uint Done = 0;


        /// <summary>
        /// Status code for Active response.
        /// </summary>
        public const uint Active = 1;


        /// <summary>
        /// Status code for Error response.
        /// </summary>
        public const uint Error = 2;


    }
}
