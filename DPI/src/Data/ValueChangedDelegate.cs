namespace SOLRELIO.Data
{
    /// <summary>
    /// Custom Delegate for Value Changed event
    /// </summary>
    public delegate void ValueChangedDelegate(object sender, ValueChangedEventArgs args);
}
