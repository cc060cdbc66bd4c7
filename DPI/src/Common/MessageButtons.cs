namespace SOLRELIO.Common
{
    /// <summary> Specifies the configuration of the displayed message buttons. </summary>
    public enum MessageButtons
    {
        /// <summary> Provides an Abort, Retry, and Ignore button. </summary>
        buttonsAbortRetryIgnore = 0,

        /// <summary> Provides an OK button. </summary>
        buttonsOk = 1,

        /// <summary> Provides an OK and Cancel button. </summary>
        buttonsOkCancel = 2,

        /// <summary> Provides a Retry and Cancel button. </summary>
        buttonsRetryCancel = 3,

        /// <summary> Provides a Yes and No button. </summary>
        buttonsYesNo = 4,

        /// <summary> Provides a Yes, No and Cancel button. </summary>
        buttonsYesNoCancel = 5,
    }
}
