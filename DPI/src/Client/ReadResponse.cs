/*
 * Holds the result of a read: a status code, a collection of item value results and a diagnostic
 * info collection. All three are set by the constructor and can be replaced through the
 * properties. Disposing releases the value result collection and drops both collection references,
 * while Status stays readable afterwards.
 */
namespace SOLRELIO.Client
{
    public class ReadResponse : System.IDisposable
    {
        #region Private Fields
        private Common.StatusCode _StatusCode;
        private Data.ItemValueResultCollection _ValueResultCollection;
        private Common.DiagnosticInfoCollection _DiagnosticInfoColleciton;
        #endregion

        public Common.StatusCode Status
        {
            get
            {
                return this._StatusCode;
            }
            set
            {
                this._StatusCode = value;
            }
        }

        public Data.ItemValueResultCollection ResultCollection
        {
            get
            {
                return this._ValueResultCollection;
            }
            set
            {
                this._ValueResultCollection = value;
            }
        }

        public Common.DiagnosticInfoCollection DiagnosticInfoColleciton
        {
            get
            {
                return this._DiagnosticInfoColleciton;
            }
            set
            {
                this._DiagnosticInfoColleciton = value;
            }
        }
        #region Constructors

        /// <summary>
        /// Stores the arguments as given, without checks, so any of them may be null.
        /// </summary>
        public ReadResponse(Common.StatusCode statusCode, Data.ItemValueResultCollection valueResultCollection, Common.DiagnosticInfoCollection diagnosticInfoColleciton)
        {
            this._StatusCode = statusCode;
            this._ValueResultCollection = valueResultCollection;
            this._DiagnosticInfoColleciton = diagnosticInfoColleciton;
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to finalize this object once cleanup has run.
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the true path does work. Derived classes can override this to add their own
        /// cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // A null collection, or a second Dispose call after the field was cleared, skips
                // disposal. After disposal ResultCollection returns null.
                if (this._ValueResultCollection != null)
                {
                    _ValueResultCollection.Dispose();
                    _ValueResultCollection = null;
                }
                // The diagnostics collection is only released as a reference, not disposed.
                _DiagnosticInfoColleciton = null;
            }
        }
        #endregion

    }
}
