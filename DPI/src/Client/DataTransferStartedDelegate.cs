namespace SOLRELIO.Client
{
    using System;

    /// <summary>
    /// Raised when a data transfer has started.
    /// </summary>
    public delegate void DataTransferStartedDelegate(EventArgs arg);
}
