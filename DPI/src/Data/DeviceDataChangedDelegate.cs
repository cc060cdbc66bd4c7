namespace SOLRELIO.Data
{
    /// <summary>
    /// Event delegate used to send a batch of values from device to the FeatureManager
    /// </summary>
    /// <param name="collection"></param>
    public delegate void DeviceDataChangedDelegate(ItemValueResultCollection collection);
}
