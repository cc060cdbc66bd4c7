namespace SOLRELIO.Client
{
    /// <summary>
    /// Raised before items are written.
    /// </summary>
    public delegate void BeforeWriteItemsEventDelegate(object source, WriteItemsEventArgs eventArgs);
}
