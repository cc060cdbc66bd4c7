namespace PRINENOR.Hart
{
    using SOLRELIO.Common;

    /// <summary>
    /// PRINENOR HART DTM Online DataSource class
    /// </summary>
    public class VAHartDTMOnlineDataSource : VAHartDataSource
    {
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="VAHartDTMOnlineDataSource" /> class.
        /// </summary>
        public VAHartDTMOnlineDataSource()
        {
            // Marks the application as a DTM host, as the DTM data source does, without holding
            // any DTM of its own.
            SOLRELIO.Common.CurrentApplicationType.ISDTM = true;
        }

	#endregion Public Methods
    }
}
