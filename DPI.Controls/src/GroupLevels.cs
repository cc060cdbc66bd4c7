namespace SOLRELIO.Common
{
    /// <summary>
    /// User groups by the user level that an FDT frame hands to the DTM (ComDTM.UserLevel, the
    /// FDT user levels operator 1 to administrator 5); an observer (0) belongs to none.
    /// </summary>
    public enum GroupLevels
    {
        /// <summary>
        /// Values equal the FDT levels, so a level casts directly; 0 matches no member.
        /// </summary>
        Level_Operator = 1,
        Level_OperatorEngineer = 2,
        Level_TopLevelUser = 3,
        Level_SuperUser = 4,
        Level_Administrator = 5
    }
}
