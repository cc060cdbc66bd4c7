namespace SOLRELIO.Common
{
    /// <summary>
    /// Represents Application Types for running different mode of Application
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// It is for Working in Dortatro mode 
        /// </summary>
        DORTATRO = 1,

        /// <summary>
        /// It is for working in Solo mode
        /// </summary>
        SOLO,

        /// <summary>
        /// It is for working in DTM mode
        /// </summary>
        DTM,

        /// <summary>
        /// It is to updates other device files (DD, ddl and Xml ) through dortatro mode
        /// </summary>
        OFFLINE_UPDATEOTHERS,

        /// <summary>
        /// It is to updates self files (DD, ddl and Xml ) through solo mode
        /// </summary>
        OFFLINE_SOLO_UPDATESELF,

        /// <summary>
        /// It is to update self files(DD, ddl and Xml ) through dortatro mode
        /// </summary>
        OFFLINE_DORTATRO_UPDATESELF,

        /// <summary>
        /// It is to updates self files (DD, ddl and Xml ) through DTM mode
        /// </summary>
        OFFLINE_DTM_UPDATESELF
    }
}
