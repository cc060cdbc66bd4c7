namespace SOLRELIO.Client
{
    using System;

    /// <summary>
    /// Raised when a data transfer has completed.
    /// </summary>
    public delegate void DataTransferCompletedDelegate(EventArgs arg);
}
