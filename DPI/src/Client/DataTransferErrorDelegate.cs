namespace SOLRELIO.Client
{
    using System;

    /// <summary>
    /// Raised when a data transfer fails.
    /// </summary>
    public delegate void DataTransferErrorDelegate(Exception exp, string errorMsg, EventArgs arg);
}
