namespace SOLRELIO.Common
{
    /// <summary> 
    /// Specifies the default button in the message box. 
    /// </summary>
    public enum MessageDefault
    {
        /// <summary> The Abort button is the default button. </summary>
        buttonAbort = 0,

        /// <summary> The Retry button is the default button.</summary>
        buttonRetry = 1,

        /// <summary> The Ignore button is the default button.</summary>
        buttonIgnore = 2,

        /// <summary> The OK button is the default button.</summary>
        buttonOk = 3,

        /// <summary> The Cancel button is the default button.</summary>
        buttonCancel = 4,

        /// <summary> The Yes button is the default button.</summary>
        buttonYes = 5,

        /// <summary> The No button is the default button.</summary>
        buttonNo = 6,
    }
}
