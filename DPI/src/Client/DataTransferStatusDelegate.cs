namespace SOLRELIO.Client
{
    /// <summary>
    /// Reports the progress of a data transfer.
    /// </summary>
    public delegate void DataTransferStatusDelegate(TransferEventArgs transferStatus);
}
