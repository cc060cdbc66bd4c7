namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Different types of connections supported by the device
    /// </summary>
    public enum XTERS232ConnectionType
    {
        /// <summary>
        /// The _SIM values name simulated links of the same kinds.
        /// </summary>
        NONE,
        RS_485,
        BEL_202,
        RS_485_SIM,
        BEL_202_SIM
    }
}
