/*
 * Holds the result of a write: a status code, a collection of per-item results and a diagnostic
 * info collection. All three are set by the constructor and can be swapped through the properties.
 * Dispose disposes the item result collection and clears both collection fields, but leaves Status
 * untouched.
 */
namespace SOLRELIO.Client
{
    public class WriteResponse : System.IDisposable
    {
        #region Private Fields
        private Common.StatusCode _StatusCode;
        private Data.ItemResultCollection _ResultCollection;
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

        public Data.ItemResultCollection ResultCollection
        {
            get
            {
                return this._ResultCollection;
            }
            set
            {
                this._ResultCollection = value;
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
        /// Assigns the arguments directly, with no null checks.
        /// </summary>
        public WriteResponse(Common.StatusCode statusCode, Data.ItemResultCollection results, Common.DiagnosticInfoCollection diagnosticInfoColleciton)
        {
            this._StatusCode = statusCode;
            this._ResultCollection = results;
            this._DiagnosticInfoColleciton = diagnosticInfoColleciton;
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization after the managed cleanup above.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released when the argument is false. Subclasses can override this and extend
        /// the cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The check lets Dispose run more than once safely, because the field is null
                // after the first pass. ResultCollection then returns null.
                if (this._ResultCollection != null)
                {
                    _ResultCollection.Dispose();
                    _ResultCollection = null;
                }
                // The diagnostics reference is cleared without calling any dispose method on it.
                _DiagnosticInfoColleciton = null;
            }
        }
        #endregion
    }

}
