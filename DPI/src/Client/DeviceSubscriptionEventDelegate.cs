namespace SOLRELIO.Client
{
    /// <summary>
    /// Raised by a device data subscription.
    /// </summary>
    public delegate void DeviceSubscriptionEventDelegate(object sender, SubscriptionEvent eventArgs);
}
