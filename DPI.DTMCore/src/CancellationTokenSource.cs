namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents a token source that can signal to all callers, who have listened to the
    /// token issued by this source, that the token is cancelled
    /// </summary>
    public class CancellationTokenSource
    {
        /// <summary>
        /// Token that joins the source and the listener.
        /// </summary>
        CancellationToken _Token;

        /// <summary>
        /// Property to get the cancellation token
        /// </summary>
        public CancellationToken Token
        {
            get
            {
                return _Token;
            }
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        public CancellationTokenSource()
        {
            // A source always hands out the same token instance, so Cancel reaches every holder of
            // that token.
            _Token = new CancellationToken();
        }

        /// <summary>
        /// Sets the token associated with this source as cancelled
        /// </summary>
        public void Cancel()
        {
            // Cancellation is one way; neither this class nor the token offers a reset.
            _Token.Cancel();
        }
    }
}
