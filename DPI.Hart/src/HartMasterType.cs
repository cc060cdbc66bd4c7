namespace SOLRELIO.HART
{
    /// <summary>
    /// Role of this host on the HART loop; the numbers are those of the master type setting
    /// (0 primary, 1 secondary).
    /// </summary>
    public enum HartMasterType
    {
        /// <summary>
        /// These explicit values must stay 0 and 1 to match the setting.
        /// </summary>
        PrimaryMaster = 0,
        SecondaryMaster = 1
    }
}
