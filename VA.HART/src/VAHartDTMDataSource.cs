namespace PRINENOR.Hart
{
    using SOLRELIO.DTM;
    using SOLRELIO.Network;

    /// <summary>
    /// PRINENOR Hart DTM Data Source Class
    /// </summary>
    public class VAHartDTMDataSource : VAHartDataSource
    {
        #region Private Fields

        /// <summary>
        /// The DTM used to execute the channel queries.
        /// </summary>
        private DeviceDTMBase _Dtm = null;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="VAHartDTMDataSource" /> class.
        /// </summary>
        public VAHartDTMDataSource(DeviceDTMBase dtm)
        {
            // Set before the DTM is stored so shared DPI code treats the whole application as
            // running inside a DTM from this point on.
            SOLRELIO.Common.CurrentApplicationType.ISDTM = true;
            this._Dtm = dtm;
        }

        #endregion Public Methods

        /// <summary>
        /// This method executes a channel query operation.
        /// </summary>
        /// <param name="query">Query to be executed.</param>
        /// <returns>Asynchronous task object</returns>
        public override System.IAsyncResult ExecuteCommand(ChannelQuery query)
        {
            System.IAsyncResult retValue = null;

            // Without a DTM no query is sent and callers get null rather than a pending result, so
            // they must check the return before waiting on it.
            if (this._Dtm != null)
            {
                retValue = this._Dtm.ExecuteCommand(query);
            }

            return retValue;
        }
    }
}
