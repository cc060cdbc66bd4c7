/*
 * Declares a named, disposable subscription over a set of items that callers add, remove and look
 * up by item name. Subscribe, Unsubscribe and Execute drive it, it reports through
 * DeviceSubscriptionEvent, and its values are read from ResultCollection, while Priority,
 * PublishingInterval, IncludeIf and several flags are settable alongside.
 */
namespace SOLRELIO.Client
{
    using System;
    using SOLRELIO.Data;

    /// <summary>
    /// A subscription to device data items.
    /// </summary>
    public interface IDeviceDataSubscription : IDisposable
    {
        string Name { get; }

        int PublishingInterval { get; set; }

        bool UpdateOneTime { get; set; }

        bool IsUpdatedOnce { get; set; }

        ItemValueResultCollection ResultCollection { get; }

        bool IsExpired { get; }

        bool IsActive { get; set; }

        int Priority { get; set; }

        string IncludeIf { get; set; }

        bool IsDORTATRO { get; set; }

        bool IsExceptional { get; set; }

        void Subscribe();

        void Unsubscribe();

        void AddItem(Item item);

        void AddItems(ItemCollection items);

        void RemoveItem(string itemName);

        void CheckAndRemoveItem(string itemName);

        bool ContainsItem(string itemName);

        event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;

        void Execute();

        string ToString();

        ItemCollection GetItems();
    }
}
