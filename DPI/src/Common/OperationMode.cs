namespace SOLRELIO.Common
{
    ///<summary>
    ///Defines modes of operation
    ///</summary>
    public enum OperationMode
    {
        /// <summary>
        /// Offline mode
        /// </summary>
        Offline = 0,

        /// <summary>
        /// Online mode
        /// </summary>
        Online = 1,
    }
}
