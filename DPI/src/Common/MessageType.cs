namespace SOLRELIO.Common
{
    /// <summary> Specifies the icons that can be displayed in a message box. </summary>
    public enum MessageType
    {
        /// <summary> Warning message. </summary>
        messageExclamation = 0,

        /// <summary> Information message. </summary>
        messageInformation = 1,

        /// <summary> Query message. </summary>
        messageQuestion = 2,

        /// <summary> Stop message. </summary>
        messageStop = 3,
    }
}
