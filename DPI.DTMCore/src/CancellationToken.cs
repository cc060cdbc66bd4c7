namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class implements the  capability required by the requesting module to cancel the request.
    /// Gives an isolated implementation and sets the ground for the plan to move to .net 4.0
    /// </summary>
    public class CancellationToken
    {
        /// <summary>
        /// Locking object to implement thread safety
        /// </summary>
        private object _CancellationRequestedLock;

        /// <summary>
        /// Is the request cancelled?
        /// </summary>
        private bool _IsCancellationRequested;
            
        /// <summary>
        /// Property to get and set if the object is cancelled
        /// </summary>
        public bool IsCancellationRequested
        {
            get
            {
                // Reads and writes of the flag take the same lock, so a cancel set on one thread
                // is seen by others.
                lock (_CancellationRequestedLock)
                {
                    return _IsCancellationRequested;
                }
            }

            // The setter is private, so Cancel is the only way to change the flag and it can only
            // ever set it to true.
            private set
            {
                lock (_CancellationRequestedLock)
                {
                    _IsCancellationRequested = value;
                }
            }
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        public CancellationToken()
        {
            _CancellationRequestedLock = new object();
        }

        /// <summary>
        /// Sets the object as cancelled
        /// </summary>
        public void Cancel()
        {
            IsCancellationRequested = true;
        }
    }
}
